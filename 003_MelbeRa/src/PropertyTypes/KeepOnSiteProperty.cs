/*
 * Marks a file to be kept on site under a given name; it carries no value, only the name and the
 * inherited and implied flags. Equality and the hash use the name, the flags, CanBeRemoved and
 * PropertyType. Names follow the same leading-'#' rule as attributes and labels.
 */
using System.Collections.Generic;
using System;

namespace MelbeRa.PropertyTypes
{
    public class KeepOnSiteProperty : MetadataProperty, INameSeletionMetadataProperty, IEquatable<KeepOnSiteProperty>
    {
        public KeepOnSiteProperty(string fileName, string name, bool isInherited = false, bool isImplied = false) : base(fileName, name, isInherited, isImplied)
        {
        }

        public override METADATA_PROPERTY_TYPE PropertyType => METADATA_PROPERTY_TYPE.KEEPONSITE;

        // Implemented IEquatable<> and EqualityComparer to enable .Contains() usage
        public override bool Equals(object obj)
        {
            // The as cast makes any other type compare unequal, including a label or keyword with
            // identical fields.
            return Equals(obj as KeepOnSiteProperty);
        }

        public bool Equals(KeepOnSiteProperty other)
        {
            return other != null &&
                   Name == other.Name &&
                   IsInherited == other.IsInherited &&
                   IsImplied == other.IsImplied &&
                   CanBeRemoved == other.CanBeRemoved &&
                   PropertyType == other.PropertyType;
        }

        public override int GetHashCode()
        {
            int hashCode = -1461912482;
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Name);
            hashCode = hashCode * -1521134295 + IsInherited.GetHashCode();
            hashCode = hashCode * -1521134295 + IsImplied.GetHashCode();
            hashCode = hashCode * -1521134295 + CanBeRemoved.GetHashCode();
            hashCode = hashCode * -1521134295 + PropertyType.GetHashCode();
            return hashCode;
        }

        public override bool IsValidMetadataName(string name)
        {
            // "#x" fails and "x#" passes; null and "" fail before the first character is read.
            return !string.IsNullOrEmpty(name) && !name.ToCharArray()[0].Equals('#');
        }
    }

}
