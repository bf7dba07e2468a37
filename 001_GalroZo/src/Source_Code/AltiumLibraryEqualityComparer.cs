/*
 * Two libraries count as equal when their GetId strings match exactly, so hash sets of libraries
 * keep one entry per id; null equals only null.
 */
using System;
using System.Collections.Generic;

namespace GalroZo.Source_Code
{
    class AltiumLibraryEqualityComparer: IEqualityComparer<IAltiumLibrary>
    {
        public bool Equals(IAltiumLibrary x, IAltiumLibrary y)
        {
            if (ReferenceEquals(x, y))
            {
                return true;
            }

            if (x == null || y == null)
            {
                return false;
            }

            return String.Equals(x.GetId(), y.GetId());
        }

        public int GetHashCode(IAltiumLibrary obj)
        {
            return obj.GetId().GetHashCode();
        }
    }
}
