namespace SelsaRix.Monitor.DataModel.WPF.MonitorMode.MainForm
{
    /// <summary>
    /// One row of the files tab: a file in the uploader's queue. FullFileName is the path the service
    /// reports; rows are matched to the service's files by it.
    /// </summary>
    public class FileTable : CommonModel
    {
        private string status;
        private string date;

        public string Storage { get; set; }

        public string FileName { get; set; }

        public string FullFileName { get; set; }

        public string Status
        {
            get => status;
            set
            {
                status = value;
                OnPropertyChanged(nameof(Status));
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
