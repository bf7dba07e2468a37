namespace SelsaRix.UI.ViewModels
{
    /// <summary>
    /// One tab: its header and the view model shown in it.
    /// </summary>
    public class TabItemViewModel
    {
        public string Name { get; set; }

        public object Content { get; set; }
    }
}
