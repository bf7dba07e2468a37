using System.ComponentModel;

namespace SelsaRix.UI.WPF
{
    /// <summary>
    /// Base of the WPF view models: change notification plus the page life cycle the settings
    /// window drives (Activate when a page is shown, SaveViewModelData when it is saved).
    /// </summary>
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public abstract void Activate(ViewModelData viewModelData);

        public abstract bool SaveViewModelData();

        /// <summary>
        /// Whether the page holds changes not yet written to the configuration.
        /// </summary>
        public virtual bool IsModified()
        {
            return false;
        }

        /// <summary>
        /// Whether the page may be left (saved or closed) in its current state.
        /// </summary>
        public virtual bool AllowExit()
        {
            return true;
        }
    }
}
