/*
 * Represents a label chosen by name on a file, with no value of its own. Names must be non-empty
 * and must not start with '#'. Equality covers the name, the inherited and implied flags,
 * CanBeRemoved and PropertyType, so lists can match labels by value.
 */
using System.Collections.Generic;
using System;

namespace MelbeRa.PropertyTypes
{
    public class LabelProperty : MetadataProperty, INameSeletionMetadataProperty, IEquatable<LabelProperty>
    {
        public LabelProperty(string fileName, string name, bool isInherited = false, bool isImlied = false) : base(fileName, name, isInherited, isImlied)
        {
        }

        public override METADATA_PROPERTY_TYPE PropertyType => METADATA_PROPERTY_TYPE.LABEL;

        // Implemented IEquatable<> and EqualityComparer to enable .Contains() usage
        public override bool Equals(object obj)
        {
            return Equals(obj as LabelProperty);
        }

        public bool Equals(LabelProperty other)
        {
            return other != null &&
                   Name == other.Name &&
                   IsInherited == other.IsInherited &&
                   IsImplied == other.IsImplied &&
                   CanBeRemoved == other.CanBeRemoved &&
                   PropertyType == other.PropertyType;
        }

        /// <summary>
        /// Uses the same seed and field order as keywords and keep-on-site markers, so for the same
        /// name and flags their hashes differ only through PropertyType; Equals still tells the
        /// types apart.
        /// </summary>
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

        /// <summary>
        /// A name of "#urgent" is rejected, while "urgent#" is accepted.
        /// </summary>
        public override bool IsValidMetadataName(string name)
        {
            // it's almost impossible that you will need a label name starting with a #, whereas you might need tags like '#name#', so its acceptable
            return !string.IsNullOrEmpty(name) && !name.ToCharArray()[0].Equals('#');
        }
    }

}
