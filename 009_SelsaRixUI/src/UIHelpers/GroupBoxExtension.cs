/*
 * Defines a RightCornerHeader string attached property that any UIElement can carry for its
 * template to read. It defaults to an empty string rather than null, so a binding sees null only
 * if null is set explicitly.
 */
using System.Windows;

namespace SelsaRix.UI.UIHelpers
{
    public static class GroupBoxExtension
    {
        public static readonly DependencyProperty RightCornerHeaderProperty =
            DependencyProperty.RegisterAttached(
                "RightCornerHeader",
                typeof(string),
                typeof(GroupBoxExtension),
                new FrameworkPropertyMetadata(string.Empty));

        public static void SetRightCornerHeader(UIElement element, string value)
        {
            element.SetValue(RightCornerHeaderProperty, value);
        }

        public static string GetRightCornerHeader(UIElement element)
        {
            return (string)element.GetValue(RightCornerHeaderProperty);
        }
    }
}
