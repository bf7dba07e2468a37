/*
 * Maps an EElementType value to the Value of its EnumMember attribute through reflection, and
 * returns null when the member has no such attribute.
 */
using System;
using System.Linq;

namespace SelsaRix.UploaderStorage.Onshape.Models.Element
{
    public static class EnumHelper
    {
        public static string GetValue(this EElementType type)
        {
            var attributes = typeof(EElementType).GetField(type.ToString()).GetCustomAttributes(typeof(System.Runtime.Serialization.EnumMemberAttribute), false)
                                          as System.Runtime.Serialization.EnumMemberAttribute[];

            if ((null != attributes) && (0 < attributes.Count()))
                return attributes[0].Value;

            return null;
        }
    }
}
