/*
 * Represents a free-form keyword on a file with no value. It accepts any non-empty name, including
 * ones that start with '#'. It compares and hashes by name, the inherited and implied flags,
 * CanBeRemoved and PropertyType, which are the same fields labels and keep-on-site markers use.
 */
using System.Collections.Generic;
using System;

namespace MelbeRa.PropertyTypes
{
    public class KeywordProperty : MetadataProperty, IAdHocMetadataProperty, IEquatable<KeywordProperty>
    {
        public KeywordProperty(string fileName, string name, bool isInherited = false, bool isImlied = false) : base(fileName, name, isInherited, isImlied)
        {
        }

        public override METADATA_PROPERTY_TYPE PropertyType => METADATA_PROPERTY_TYPE.KEYWORD;

        public override bool Equals(object obj)
        {
            // Narrowing with as keeps a LabelProperty with the same name and flags from counting
            // as equal.
            return Equals(obj as KeywordProperty);
        }

        public bool Equals(KeywordProperty other)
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
            // Only null and "" are rejected, so "#tag#" and " " are both valid keyword names.
            return name != null && !name.Equals("");
        }
    }

}
