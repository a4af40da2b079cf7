/*
 * Models a named attribute with a typed value on a file, and accepts a name only when it is
 * non-empty and does not begin with '#'. It renders its value for an update expression. It
 * compares by name, flags, type and value, so collections can find matching attributes.
 */
using System.Collections.Generic;
using System;

namespace MelbeRa.PropertyTypes
{
    public class AttributeProperty<T> : KeyValueMetadataProperty<T>, IUpdateValueExpression, INameSeletionMetadataProperty, IEquatable<AttributeProperty<T>>
    {
        public AttributeProperty(string fileName, string name, T value, bool isInherited = false, bool isImlied = false, bool isOverridden = false) : base(fileName, name, value, isInherited, isImlied, isOverridden)
        {
        }

        public override METADATA_PROPERTY_TYPE PropertyType => METADATA_PROPERTY_TYPE.ATTRIBUTE;

        public override bool IsValidMetadataName(string name)
        {
            // Only the first character is checked: "#color" is rejected, while "color#" and "c"
            // are accepted. Null or "" fail before indexing, so [0] never runs on an empty array.
            return !string.IsNullOrEmpty(name) && !name.ToCharArray()[0].Equals('#');
        }

        public virtual string UpdateValueExpression()
        {
            if (Value is string || typeof(T) == typeof(string))
            {
                // Strings are quoted with each ' doubled, so a Value of "Ann's" yields 'Ann''s' and a null
                // string yields ''; any other value uses its ToString, so 5 yields 5.
                return string.Format("'{0}'", (Value as string)?.Replace("'", "''"));
            }
            else
            {
                // For another reference-type T, a null Value ends up here, where ToString throws
                // NullReferenceException.
                return Value.ToString();
            }
        }


        public override bool Equals(object obj)
        {
            return Equals(obj as AttributeProperty<T>);
        }

        public bool Equals(AttributeProperty<T> other)
        {
            return other != null &&
                   Name == other.Name &&
                   IsInherited == other.IsInherited &&
                   IsImplied == other.IsImplied &&
                   CanBeRemoved == other.CanBeRemoved &&
                   PropertyType == other.PropertyType &&
                   EqualityComparer<T>.Default.Equals(Value, other.Value) &&
                   IsOverridden == other.IsOverridden &&
                   CanBeRemoved == other.CanBeRemoved;
        }

        public override int GetHashCode()
        {
            int hashCode = -1857045755;
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Name);
            hashCode = hashCode * -1521134295 + IsInherited.GetHashCode();
            hashCode = hashCode * -1521134295 + IsImplied.GetHashCode();
            hashCode = hashCode * -1521134295 + CanBeRemoved.GetHashCode();
            hashCode = hashCode * -1521134295 + PropertyType.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<T>.Default.GetHashCode(Value);
            hashCode = hashCode * -1521134295 + IsOverridden.GetHashCode();
            hashCode = hashCode * -1521134295 + CanBeRemoved.GetHashCode();
            return hashCode;
        }
    }
}
