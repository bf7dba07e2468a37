namespace SelsaRix.Monitor.DataModel.WPF.MonitorMode
{
    /// <summary>
    /// One row of the data tab: a document sent by a session (BOM, catalog, view or project).
    /// MetadataName is the full name the service reports; rows are matched to the service's items by it.
    /// </summary>
    public class MetadataTable : CommonModel
    {
        private string status;
        private string statusDetails;
        private string date;

        public string Type { get; set; }

        public string Name { get; set; }

        public string MetadataName { get; set; }

        public string Status
        {
            get => status;
            set
            {
                status = value;
                OnPropertyChanged(nameof(Status));
            }
        }

        public string StatusDetails
        {
            get => statusDetails;
            set
            {
                statusDetails = value;
                OnPropertyChanged(nameof(StatusDetails));
            }
        }

        public string Date
        {
            get => date;
            set
            {
                date = value;
                OnPropertyChanged(nameof(Date));
            }
        }
    }
}
