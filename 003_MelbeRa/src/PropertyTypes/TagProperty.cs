/*
 * Represents an ad-hoc tag that holds a typed value on a file, and allows any non-empty name.
 * Equality and hashing take in the name, flags, CanBeRemoved, PropertyType, Value and
 * IsOverridden. Two tags with the same name but different values or override state are therefore
 * distinct entries in a collection.
 */
using System.Collections.Generic;
using System;

namespace MelbeRa.PropertyTypes
{
    public class TagProperty<T> : KeyValueMetadataProperty<T>, IAdHocMetadataProperty, IEquatable<TagProperty<T>>
    {
        public TagProperty(string fileName, string name, T value, bool isInherited = false, bool isImlied = false, bool isOverridden = false) : base(fileName, name, value, isInherited, isImlied, isOverridden)
        {
        }

        public override METADATA_PROPERTY_TYPE PropertyType => METADATA_PROPERTY_TYPE.TAG;

        public override bool Equals(object obj)
        {
            return Equals(obj as TagProperty<T>);
        }

        public bool Equals(TagProperty<T> other)
        {
            return other != null &&
                   Name == other.Name &&
                   IsInherited == other.IsInherited &&
                   IsImplied == other.IsImplied &&
                   CanBeRemoved == other.CanBeRemoved &&
                   PropertyType == other.PropertyType &&
                   EqualityComparer<T>.Default.Equals(Value, other.Value) &&
                   IsOverridden == other.IsOverridden;
        }

        public override int GetHashCode()
        {
            int hashCode = -425030159;
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Name);
            hashCode = hashCode * -1521134295 + IsInherited.GetHashCode();
            hashCode = hashCode * -1521134295 + IsImplied.GetHashCode();
            hashCode = hashCode * -1521134295 + CanBeRemoved.GetHashCode();
            hashCode = hashCode * -1521134295 + PropertyType.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<T>.Default.GetHashCode(Value);
            hashCode = hashCode * -1521134295 + IsOverridden.GetHashCode();
            return hashCode;
        }

        public override bool IsValidMetadataName(string name)
        {
            // Unlike attributes, a leading '#' is allowed here, so "#name#" passes; only null and
            // "" fail.
            return name != null && !name.Equals("");
        }
    }
}
