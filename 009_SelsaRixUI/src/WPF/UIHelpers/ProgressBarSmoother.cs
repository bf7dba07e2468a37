using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace SelsaRix.UI.WPF.UIHelpers
{
    /// <summary>
    /// Provides smooth value-transition behavior for a <see cref="ProgressBar"/> by exposing a
    /// custom attached property that redirects value updates through an interpolated animation.
    /// </summary>
    /// <remarks>
    /// The attached property <see cref="SmoothValueProperty"/> must be used in place of the
    /// standard <see cref="ProgressBar.ValueProperty"/> wherever smooth transitions are required.
    /// When the bound value changes, the handler starts a <see cref="DoubleAnimation"/> that
    /// drives the underlying <see cref="ProgressBar.ValueProperty"/> over the configured
    /// duration using a quartic ease-out function, producing a fast initial response that
    /// decelerates toward the target value.
    /// </remarks>
    internal class ProgressBarSmoother
    {
        /// <summary>
        /// Backing attached property that intercepts value updates so they can be animated
        /// rather than applied immediately.
        /// </summary>
        public static readonly DependencyProperty SmoothValueProperty =
            DependencyProperty.RegisterAttached("SmoothValue", typeof(double), typeof(ProgressBarSmoother),
                new PropertyMetadata(0.0, OnSmoothValueChanged));

        /// <summary>
        /// Gets the current smooth value associated with the specified dependency object.
        /// </summary>
        /// <param name="obj">The dependency object from which to read the attached property.</param>
        /// <returns>The current smooth value as a <see cref="double"/>.</returns>
        public static double GetSmoothValue(DependencyObject obj)
        {
            return (double)obj.GetValue(SmoothValueProperty);
        }

        /// <summary>
        /// Sets the smooth value on the specified dependency object. The value change is
        /// intercepted by <see cref="OnSmoothValueChanged"/> and animated into the underlying
        /// <see cref="ProgressBar.ValueProperty"/>.
        /// </summary>
        /// <param name="obj">The dependency object on which to set the attached property.</param>
        /// <param name="value">The target value to animate toward.</param>
        public static void SetSmoothValue(DependencyObject obj, double value)
        {
            obj.SetValue(SmoothValueProperty, value);
        }

        /// <summary>
        /// Property-changed callback that interpolates the underlying progress bar value when a
        /// new smooth value is provided, instead of assigning it immediately.
        /// </summary>
        /// <remarks>
        /// A <see cref="DoubleAnimation"/> is created from the previous value to the new value
        /// over a fixed duration of 500 ms, eased with a <see cref="QuarticEase"/> function in
        /// ease-out mode for a fast beginning that decelerates into the target value. The
        /// animation is then started against the <see cref="ProgressBar.ValueProperty"/> of the
        /// supplied dependency object, which is expected to be a <see cref="ProgressBar"/>.
        /// </remarks>
        /// <param name="d">The dependency object whose property value changed.</param>
        /// <param name="e">Event data containing the old and new property values.</param>
        private static void OnSmoothValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The animation starts from the last bound value, not the value currently shown. An
            // update that arrives mid-animation therefore jumps to the previous target before
            // easing on.
            var oldValue = (double)e.OldValue;
            var newValue = (double)e.NewValue;

            // Ease-out quartic gives most of the movement early. For example, at 250 ms, half the
            // duration, about 94% of the distance is covered.
            var quarticEase = new QuarticEase { EasingMode = EasingMode.EaseOut };
            var fastCurve = quarticEase;

            // Анимация на 500 мс, чтобы хватало времени для "быстрого старта"
            var animation = new DoubleAnimation(oldValue, newValue, TimeSpan.FromMilliseconds(500))
            {
                EasingFunction = fastCurve
            };

            // Any other element type is silently ignored. The attached value is still stored on
            // it.
            var progressBar = d as ProgressBar;
            // Starting a new animation on the same property replaces the running one, so rapid
            // updates do not queue up. While the animation holds the property, local assignments
            // to Value have no visible effect.
            progressBar?.BeginAnimation(ProgressBar.ValueProperty, animation);
        }
    }
}
