/*
 * Binds a bool target to an enum source. It reports true when the bound value equals the converter
 * parameter, and writes the parameter back only when the target turns true.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace SelsaRix.UI.UIHelpers
{
    public class EnumToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || parameter == null)
            {
                return false;
            }

            // Compares boxed values, so a string parameter never equals an enum value and the
            // parameter must be the enum value itself.
            return value.Equals(parameter);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || parameter == null)
            {
                return Binding.DoNothing;
            }

            // A target turning false leaves the source unchanged.
            if (!(bool)value)
            {
                return Binding.DoNothing;
            }

            return parameter;
        }
    }
}
