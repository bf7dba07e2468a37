using System.ComponentModel;

namespace SelsaRix.UI.ViewModels
{
    /// <summary>
    /// The "embedded browser not supported" view: the error the browser reported.
    /// </summary>
    public class NotSupportedViewModel : INotifyPropertyChanged
    {
        private string stackTrace;

        public event PropertyChangedEventHandler PropertyChanged;

        public string StackTrace
        {
            get => stackTrace;
            set
            {
                stackTrace = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(StackTrace)));
            }
        }
    }
}
