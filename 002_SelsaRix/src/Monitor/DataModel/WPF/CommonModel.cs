using System.ComponentModel;

namespace SelsaRix.Monitor.DataModel.WPF
{
    /// <summary>
    /// Base of the Monitor's view models and rows: raises PropertyChanged for the bindings.
    /// </summary>
    public class CommonModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
