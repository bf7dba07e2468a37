using System.ComponentModel;
using System.Windows.Input;
using System.Windows.Media;

namespace SelsaRix.UI.ViewModels
{
    /// <summary>
    /// One command button of a menu (the Monitor's toolbar): text, icon glyph, colours and whether
    /// it can be used now.
    /// </summary>
    public class MenuItemModel : INotifyPropertyChanged
    {
        private bool isEnabled = true;

        public event PropertyChangedEventHandler PropertyChanged;

        public string Id { get; set; }

        public string Name { get; set; }

        public ICommand Command { get; set; }

        public Brush Background { get; set; }

        /// <summary>
        /// The icon: a glyph of the icon font, drawn in IconForeground.
        /// </summary>
        public string Icon { get; set; }

        public Brush IconForeground { get; set; }

        public bool IsEnabled
        {
            get => isEnabled;
            set
            {
                isEnabled = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsEnabled)));
            }
        }
    }
}
