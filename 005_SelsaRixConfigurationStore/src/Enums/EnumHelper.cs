using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace SelsaRix.ConfigurationStore.Enums
{
    public static class EnumHelper
    {
        /// <summary>
        /// The Display name of the member, or the member name when it has none.
        /// </summary>
        public static string GetDisplayName(this Enum value)
        {
            var attribute = GetAttribute<DisplayAttribute>(value);
            return attribute?.DisplayName ?? value.ToString();
        }

        /// <summary>
        /// The Description of the member, falling back to its display name.
        /// </summary>
        public static string GetAlternativeDisplayName(this Enum value)
        {
            return GetAttribute<DescriptionAttribute>(value)?.Description ?? GetDisplayName(value);
        }

        internal static T GetAttribute<T>(Enum value) where T : Attribute
        {
            var field = value.GetType().GetField(value.ToString());
            return field?.GetCustomAttribute<T>(false);
        }
    }

    public static class EnumHelper<T> where T : struct, Enum
    {
        /// <summary>
        /// Display name and value of each visible member, in declaration order.
        /// </summary>
        public static IEnumerable<KeyValuePair<string, T>> GetNamedValues()
        {
            return Enum.GetValues(typeof(T)).Cast<T>()
                .Where(v => EnumHelper.GetAttribute<DisplayAttribute>((Enum)(object)v)?.Visibility ?? true)
                .Select(v => new KeyValuePair<string, T>(EnumHelper.GetDisplayName((Enum)(object)v), v));
        }

        /// <summary>
        /// Matches a member name or display name, ignoring case; on failure value is default(T).
        /// </summary>
        public static bool TryGetByName(string name, out T value)
        {
            value = default(T);
            if (string.IsNullOrEmpty(name))
                return false;
            foreach (T member in Enum.GetValues(typeof(T)))
            {
                if (string.Equals(member.ToString(), name, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(EnumHelper.GetDisplayName((Enum)(object)member), name, StringComparison.OrdinalIgnoreCase))
                {
                    value = member;
                    return true;
                }
            }
            return false;
        }
    }
}
