/*
 * Scales a percentage to a width, using the maximum width stored in the Tag of the ProgressBar
 * passed as the converter parameter. It returns 0 when either is missing.
 */
using System;
using System.Windows.Controls;
using System.Windows.Data;

namespace SelsaRix.UI.UIHelpers
{
    public class ProgressToWidthConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (parameter is ProgressBar progressBar && progressBar.Tag is double maximum)
            {
                // For example, 40 with a Tag of 250 gives 100.
                return (double)value * maximum / 100;
            }

            return 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
