/*
 * Converts enum values to their display names for WPF bindings, and converts a display name back
 * to a member of the target enum type without regard to case.
 */
using System;
using SelsaRix.ConfigurationStore.Enums;
using System.Windows.Data;

namespace SelsaRix.UI.WPF.Converters
{
    /// <inheritdoc />
	[ValueConversion(typeof(Enum), typeof(string))]
    public class EnumToDisplayAttributeConverter : IValueConverter
    {
        /// <inheritdoc/>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is Enum val)
            {
                return EnumHelper.GetDisplayName(val);
            }

            return null;
        }

        /// <inheritdoc/>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only target types whose direct base type is Enum go on to the lookup. A nullable
            // enum target has ValueType as its base, so it returns null here.
            if (targetType.BaseType != typeof(Enum))
            {
                return null;
            }

            var strValue = value as string;

            // The first member whose display name matches the string, ignoring case, is returned.
            // An unmatched string returns null.
            foreach (Enum item in Enum.GetValues(targetType))
            {
                if (item is Enum enumItem && String.Equals(EnumHelper.GetDisplayName(enumItem), strValue, StringComparison.InvariantCultureIgnoreCase))
                {
                    return enumItem;
                }
            }

            return null;
        }
    }
}
