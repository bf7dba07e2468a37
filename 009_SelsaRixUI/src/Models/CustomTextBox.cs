using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace SelsaRix.UI.Models
{
    public class CustomTextBox : TextBox
    {
        /// <summary>
        /// The default of 700 ms matches the DefaultValue attribute on the property below.
        /// </summary>
        private Timer _timer = new Timer { Interval = 700 };

        /// <summary>
        /// Interval in millisecond to set txt to filter
        /// </summary>
        [DefaultValue(700)]
        [System.ComponentModel.Localizable(false)]
        public int TextChangedIventInterval
        {
            get => _timer.Interval;
            set => _timer.Interval = value;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public CustomTextBox()
        {
            _timer.Tick += (s, e) =>
            {
                // The base call raises TextChanged once, after the last keystroke plus the
                // interval.
                base.OnTextChanged(EventArgs.Empty);
                _timer.Stop();
            };
        }

        /// <summary>
        /// OnTextChange implementation with timer
        /// </summary>
        /// <param name="e"></param>
        protected override void OnTextChanged(EventArgs e)
        {
            // Each keystroke restarts the countdown, so typing "abc" quickly raises only one
            // event.
            _timer.Stop();
            _timer.Start();
        }
    }
}
