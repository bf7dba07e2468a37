using System.ComponentModel;

namespace SelsaRix.UI.ViewModels
{
    /// <summary>
    /// The BOM task pane: which view it shows.
    /// </summary>
    public class ContainerViewModel : INotifyPropertyChanged
    {
        private object currentView;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// A WPF control (a TaskPaneTemplate or the WebComponentView).
        /// </summary>
        public object CurrentView
        {
            get => currentView;
            set
            {
                currentView = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CurrentView)));
            }
        }
    }
}
