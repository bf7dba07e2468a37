/*
 * Treats two BOM item properties as equal when their name fields match exactly (ordinal,
 * case-sensitive), so the hash also uses only the name; a null name hashes to 0.
 */
using System.Collections.Generic;

using static SelsaRix.GarmeTia.Models.BoMStructure.CommonBoMStructure.BoMDocument.Item;

namespace GalroZo.Source_Code.Comparers
{
    internal class AltiumBomPropertyComparer : IEqualityComparer<Property>
    {
        public bool Equals(Property x, Property y)
        {
            if (ReferenceEquals(x, y))
            {
                return true;
            }

            if (x is null || y is null)
            {
                return false;
            }

            return string.Equals(x.name, y.name);
        }

        public int GetHashCode(Property obj)
        {
            if(obj.name != null)
                return obj.name.GetHashCode();

            return 0;
        }
    }
}
