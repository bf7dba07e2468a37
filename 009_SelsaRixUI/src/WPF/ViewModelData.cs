namespace SelsaRix.UI.WPF
{
    /// <summary>
    /// What one settings page hands to the next when the window moves between them: the sign-in
    /// data and the flags that tell the next page how to activate.
    /// </summary>
    public class ViewModelData
    {
        public string Environment { get; set; }
        public string Login { get; set; }
        public string Password { get; set; }
        public string SsoUrl { get; set; }
        public bool LoginWithSso { get; set; }

        /// <summary>
        /// Activate without signing in again (the settings were only re-read, e.g. after import).
        /// </summary>
        public bool DonotLogin { get; set; }
        public bool RefreshSettingsView { get; set; }
        public bool SettingsEnabled { get; set; }
        public bool LoggedInOnValidationPage { get; set; }

        public bool ErrOccured { get; set; }
        public string ErrMessage { get; set; }
    }
}
