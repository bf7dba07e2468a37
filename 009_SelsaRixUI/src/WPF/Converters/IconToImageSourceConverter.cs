using System;
using System.Drawing;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace SelsaRix.UI.WPF.Converters
{
    /// <summary>
    /// Turns a System.Drawing.Icon (e.g. a resource icon) into a WPF ImageSource, for window icons.
    /// Anything else converts to null.
    /// </summary>
    [ValueConversion(typeof(Icon), typeof(System.Windows.Media.ImageSource))]
    public class IconToImageSourceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is Icon icon))
            {
                return null;
            }

            return Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
