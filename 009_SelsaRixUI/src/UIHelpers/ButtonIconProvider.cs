/*
 * Defines four attached properties that let a template read an icon object, an ImageSource and two
 * visibility flags from any UIElement. Each registration is paired with static GetX/SetX
 * accessors, which is the naming pattern WPF needs to resolve attached-property syntax in XAML.
 * The two flags have opposite defaults, icon shown and image hidden, so an element that sets
 * neither flag shows the icon slot.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SelsaRix.UI.UIHelpers
{
    /// <summary>
    /// Provides ability to set Icon or ImageSource ad use it with converters
    /// </summary>
    public static class ButtonIconProvider
    {
        /// <summary>
        /// Typed as object so that any value, not only an image, can be attached. It defaults to
        /// null.
        /// </summary>
        public static readonly DependencyProperty IconProperty =
            DependencyProperty.RegisterAttached(
                "Icon",
                typeof(object),
                typeof(ButtonIconProvider),
                new PropertyMetadata(null));

        public static void SetIcon(UIElement element, object value)
        {
            element.SetValue(IconProperty, value);
        }

        public static object GetIcon(UIElement element)
        {
            return element.GetValue(IconProperty);
        }


        /// <summary>
        /// Registered as ImageSource, so SetValue rejects a value of any other type. It defaults to
        /// null.
        /// </summary>
        public static readonly DependencyProperty ImageSourceProperty =
            DependencyProperty.RegisterAttached(
                "ImageSource",
                typeof(ImageSource),
                typeof(ButtonIconProvider),
                new PropertyMetadata(null)
            );

        public static void SetImageSource(UIElement element, ImageSource value)
        {
            element.SetValue(ImageSourceProperty, value);
        }

        public static ImageSource GetImageSource(UIElement element)
        {
            return (ImageSource)element.GetValue(ImageSourceProperty);
        }


        /// <summary>
        /// Defaults to true, so the icon counts as visible unless an element turns it off.
        /// </summary>
        public static readonly DependencyProperty IsIconVisibleProperty =
            DependencyProperty.RegisterAttached(
                "IsIconVisible",
                typeof(bool),
                typeof(ButtonIconProvider),
                new PropertyMetadata(true)
            );

        public static void SetIsIconVisible(UIElement element, bool value)
        {
            element.SetValue(IsIconVisibleProperty, value);
        }

        public static bool GetIsIconVisible(UIElement element)
        {
            return (bool)element.GetValue(IsIconVisibleProperty);
        }


        /// <summary>
        /// Defaults to false, the opposite of IsIconVisible, so the image counts as visible only
        /// where it is explicitly enabled.
        /// </summary>
        public static readonly DependencyProperty IsImageVisibleProperty =
            DependencyProperty.RegisterAttached(
                "IsImageVisible",
                typeof(bool),
                typeof(ButtonIconProvider),
                new PropertyMetadata(false)
            );

        public static void SetIsImageVisible(UIElement element, bool value)
        {
            element.SetValue(IsImageVisibleProperty, value);
        }

        public static bool GetIsImageVisible(UIElement element)
        {
            return (bool)element.GetValue(IsImageVisibleProperty);
        }
    }
}
