/*
 * Stores a WatermarkText string on any UIElement through attached-property accessors. The default
 * is null rather than an empty string, so an unset value can be told apart from an empty one.
 */
using System.Windows;

namespace SelsaRix.UI.UIHelpers
{
    public static class TextBoxExtension
    {
        public static readonly DependencyProperty WatermarkTextProperty =
            DependencyProperty.RegisterAttached(
                 "WatermarkText",
                 typeof(string),
                 typeof(TextBoxExtension),
                 new PropertyMetadata(null));

        public static void SetWatermarkText(UIElement element, string value)
        {
            element.SetValue(WatermarkTextProperty, value);
        }

        public static string GetWatermarkText(UIElement element)
        {
            return (string)element.GetValue(WatermarkTextProperty);
        }
    }
}
