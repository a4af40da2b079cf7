/*
 * Base for v2 properties: each has an Id, a Name, an inherited flag and a Type that every subclass
 * supplies, and they are compared by value. Equals(object), the typed Equals, the hash and both
 * operators all rest on those same four fields, so equal properties hash alike.
 */
using System;
using System.Collections.Generic;

namespace MelbeRa.v2
{
    public abstract class BaseProperty : IEquatable<BaseProperty>
    {
        public abstract PropertyType Type { get; }
        public int Id { get; set; }
        public string Name { get; set; }
        public bool isInherited { get; set; }

        public override bool Equals(object obj)
        {
            return Equals(obj as BaseProperty);
        }

        public bool Equals(BaseProperty other)
        {
            // A null Name equals only another null Name. The overloaded != sends the null case to
            // the default comparer, which returns false without calling back into this method.
            return other != null &&
                   this.Id == other.Id &&
                   this.Name == other.Name &&
                   this.Type == other.Type &&
                   this.isInherited == other.isInherited;
        }

        public override int GetHashCode()
        {
            // The arithmetic wraps in the default unchecked context, and a null Name hashes to 0.
            int hashCode = -1331061556;
            hashCode = hashCode * -1521134295 + this.Id.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(this.Name);
            hashCode = hashCode * -1521134295 + this.Type.GetHashCode();
            hashCode = hashCode * -1521134295 + this.isInherited.GetHashCode();
            return hashCode;
        }

        public static bool operator ==(BaseProperty left, BaseProperty right)
        {
            return EqualityComparer<BaseProperty>.Default.Equals(left, right);
        }

        public static bool operator !=(BaseProperty left, BaseProperty right)
        {
            return !(left == right);
        }
    }
}
