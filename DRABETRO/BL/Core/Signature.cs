/*
 * Value-equality key for a set of dynamic properties: signatures are equal when names and types
 * match position by position.
 */
using System.Linq.Dynamic.Core;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DRABETRO.BL.Core
{
    internal class Signature : IEquatable<Signature>
    {
        public DynamicProperty[] properties;
        public int hashCode;

        public Signature(IEnumerable<DynamicProperty> properties)
        {

            this.properties = properties.ToArray();
            hashCode = 0;
            foreach (DynamicProperty p in properties)
            {
                // XOR ignores order, so (A,B) and (B,A) get the same hash, while Equals compares
                // by position and finds them unequal.
                hashCode ^= p.Name.GetHashCode() ^ p.Type.GetHashCode();
            }
        }

        public override int GetHashCode()
        {
            return hashCode;
        }

        public override bool Equals(object obj)
        {
            if (!(obj is Signature))
            {
                return false;
            }
            return Equals((Signature)obj);
        }

        public bool Equals(Signature other)
        {
            if (properties.Length != other.properties.Length)
                return false;
            for (int i = 0; i < properties.Length; i++)
            {
                if (properties[i].Name != other.properties[i].Name ||
                    properties[i].Type != other.properties[i].Type)
                    return false;
            }
            return true;
        }
    }
}
