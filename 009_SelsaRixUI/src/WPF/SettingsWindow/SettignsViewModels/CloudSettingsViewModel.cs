using SelsaRix.ConfigurationStore.Enums;
using System.Collections.Generic;
using System.Linq;

namespace SelsaRix.UI.WPF.SettingsWindow.SettignsViewModels
{
    /// <summary>
    /// Whether CAD and drawing files are sent to a cloud storage, and to which one.
    /// </summary>
    public class CloudSettingsViewModel : ViewModelBase
    {
        private readonly MainWindowViewModel vm;

        public bool CloudSettingsEnabled { get; set; }

        public ECloudType SelectedCloudType { get; set; }

        /// <summary>
        /// The storages offered: those whose display attribute is visible.
        /// </summary>
        public List<KeyValuePair<string, ECloudType>> CloudTypes => EnumHelper<ECloudType>.GetNamedValues().ToList();

        public bool SendCadFiles { get; set; }

        public bool SendDrawingFiles { get; set; }

        public CloudSettingsViewModel(MainWindowViewModel vm)
        {
            this.vm = vm;
        }

        public override void Activate(ViewModelData viewModelData)
        {
            CloudSettingsEnabled = vm.Configuration.CloudSettingsEnabled;
            SelectedCloudType = vm.Configuration.CloudType;
            SendCadFiles = vm.Configuration.CloudSendCadFiles;
            SendDrawingFiles = vm.Configuration.CloudSendDrawingFiles;
            OnPropertyChanged(string.Empty);
        }

        public override bool SaveViewModelData()
        {
            vm.Configuration.CloudSettingsEnabled = CloudSettingsEnabled;
            vm.Configuration.CloudType = SelectedCloudType;
            vm.Configuration.CloudSendCadFiles = SendCadFiles;
            vm.Configuration.CloudSendDrawingFiles = SendDrawingFiles;
            return true;
        }

        public override bool IsModified()
        {
            return vm.Configuration.CloudSettingsEnabled != CloudSettingsEnabled
                || vm.Configuration.CloudType != SelectedCloudType
                || vm.Configuration.CloudSendCadFiles != SendCadFiles
                || vm.Configuration.CloudSendDrawingFiles != SendDrawingFiles;
        }

        /// <summary>
        /// Sending to the cloud needs a storage to send to.
        /// </summary>
        public override bool AllowExit()
        {
            return !CloudSettingsEnabled || SelectedCloudType != ECloudType.Undefined;
        }
    }
}
