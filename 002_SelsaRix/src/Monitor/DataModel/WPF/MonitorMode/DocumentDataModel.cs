using SelsaRix.UI;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Collections.Concurrent;
using Match = System.Text.RegularExpressions.Match;

namespace SelsaRix.Monitor.DataModel.WPF.MonitorMode
{
    public class DocumentDataModel : CommonModel, INotifyPropertyChanged
    {
        #region Constructor

        public DocumentDataModel()
        {
        }

        #endregion Constructor

        #region Data Manipulation

        /// <summary>
        /// Created once and never replaced, so bindings to it stay valid.
        /// </summary>
        public ObservableCollection<MetadataTable> MetadataRows { get; } = new ObservableCollection<MetadataTable>();
       
        #endregion Data Manipulation

    }
}
