/*
 * Adds a typed Value to the v2 base property and makes it part of equality and hashing.
 * Equals(object) accepts only a ValueProperty<T> of the same T, so a plain BaseProperty, or a
 * ValueProperty<int> compared with a ValueProperty<string>, is never equal. The typed Equals first
 * runs the base comparison and then compares Value with the default comparer for T.
 */
using System.Collections.Generic;
using System;

namespace MelbeRa.v2
{
    public abstract class ValueProperty<T> : BaseProperty, IValueProperty<T>, IEquatable<ValueProperty<T>>
    {
        public T Value { get; set; }

        public override bool Equals(object obj)
        {
            return Equals(obj as ValueProperty<T>);
        }

        public bool Equals(ValueProperty<T> other)
        {
            return other != null &&
                   base.Equals(other) &&
                   this.Id == other.Id &&
                   this.Name == other.Name &&
                   this.Type == other.Type &&
                   this.isInherited == other.isInherited &&
                   EqualityComparer<T>.Default.Equals(this.Value, other.Value);
        }


        public override int GetHashCode()
        {
            int hashCode = -1165950100;
            hashCode = hashCode * -1521134295 + base.GetHashCode();
            hashCode = hashCode * -1521134295 + this.Id.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(this.Name);
            hashCode = hashCode * -1521134295 + this.Type.GetHashCode();
            hashCode = hashCode * -1521134295 + this.isInherited.GetHashCode();
            // The base hash is folded in at the top and each field is added again, so equal
            // objects still hash equal; a null Value contributes 0.
            hashCode = hashCode * -1521134295 + EqualityComparer<T>.Default.GetHashCode(this.Value);
            return hashCode;
        }

        public static bool operator ==(ValueProperty<T> left, ValueProperty<T> right)
        {
            return EqualityComparer<ValueProperty<T>>.Default.Equals(left, right);
        }

        public static bool operator !=(ValueProperty<T> left, ValueProperty<T> right)
        {
            return !(left == right);
        }
    }
}
