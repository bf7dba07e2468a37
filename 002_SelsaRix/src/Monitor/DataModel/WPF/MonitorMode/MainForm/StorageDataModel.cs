using System.Collections.ObjectModel;
using System.ComponentModel;

namespace SelsaRix.Monitor.DataModel.WPF.MonitorMode.MainForm
{
    public class StorageDataModel : CommonModel, INotifyPropertyChanged
    {
        /// <summary>
        /// Created once and never replaced, so bindings to it stay valid.
        /// </summary>
        public ObservableCollection<FileTable> FileRows { get; } = new ObservableCollection<FileTable>();
    }
}
