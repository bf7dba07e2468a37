/*
 * Backs the login page of the settings window. Activate loads the environment, credentials, SSO
 * address and SSO flag from the parent's shared configuration and shows an error if the incoming
 * data reports one. OK passes the edited values to the parent's MoveNext, and SaveViewModelData
 * writes them back into that same configuration. The other commands open browser pages for sign-up
 * or password recovery, or export logs.
 */
using SelsaRix.ConfigurationStore.Models;
using SelsaRix.GarmeTia;
using SelsaRix.UI.WPF.Commands;
using System;
using System.Diagnostics;
using System.Windows.Input;

namespace SelsaRix.UI.WPF.SettingsWindow.ViewModels
{
    public class LoginViewModel : ViewModelBase
    {
        /// <summary>
        /// Parent view model: it owns the Configuration read and written here and receives the
        /// MoveNext navigation calls.
        /// </summary>
        private readonly MainWindowViewModel vm;
        public string Password { get; set; }
        public string Login { get; set; }
        public string Environment { get; set; }
        public string SsoUrl { get; set; }
        public bool IsSso { get; set; }
        /// <summary>
        /// Read-only. SaveViewModelData writes it back as 1 or 0, so this page only round-trips the
        /// stored debug flag and never changes it.
        /// </summary>
        public bool IsDebugMode => vm.Configuration.DebugMode == 1;
        public string AddInVersionInfo
        {
            get =>"v "+ Utils.GetExtractorVersion();
        }
        public bool ShowError { get; private set; }
        /// <summary>
        /// A new Command is built each time one of these command properties is read.
        /// </summary>
        public ICommand CloseCommand
        {
            get => new Command(vm.Close);
        }
        public ICommand OkCommand
        {
            get => new Command(OnOk);
        }
        public ICommand CreateAccCommand
        {
            get => new Command(OnCreateAccount);
        }
        public ICommand ForgotPasswordCommand
        {
            get => new Command(OnForgotPassword);
        }
        public ICommand ExportLogsCommand
        {
            get => new Command(OnExportLogs);
        }
        public LoginViewModel(MainWindowViewModel vm)
        {
            this.vm = vm;
        }
        public void OnOk()
        {
            // Cleared and announced before moving on, so an error banner from an earlier attempt
            // disappears. Activate shows it again only if the incoming data reports ErrOccured.
            ShowError = false;
            OnPropertyChanged(nameof(ShowError));
            if (!IsSso)
            {
                vm.MoveNext(new ViewModelData { Environment = Environment, Login = Login, Password = Password, LoginWithSso = false, SsoUrl = SsoUrl });
            }
            else
            {
                // In SSO mode the typed login and password are replaced by empty strings, so only
                // the environment and the SSO address go forward.
                vm.MoveNext(new ViewModelData { Environment = Environment, Login = string.Empty, Password = string.Empty, LoginWithSso = true, SsoUrl = SsoUrl });
            }
        }
        private void OnForgotPassword()
        {
            // A null login becomes an empty string, and surrounding spaces are trimmed before URL
            // encoding, so " name " is sent as "name".
            var email = Login?.Trim()??string.Empty;
            var url = Utils.GetSelsaRixUrl(Environment,"/password-recovery-request?email=",Utils.UrlEncode(email));
            using (var process = new Process())
            {
                // UseShellExecute makes the OS open the URL with its default handler instead of
                // trying to run it as an executable.
                process.StartInfo = new ProcessStartInfo(url)
                {
                    UseShellExecute = true
                };
                process.Start();
            }
        }
        private void OnCreateAccount()
        {
            var cadSystem=ConfigurationHelper.GetCadSystemName(vm.Configuration);
            var url = Utils.GetSelsaRixUrl(Environment, "/sign-up?cadSystem=",Utils.UrlEncode(cadSystem));
            using (var process = new Process())
            {
                process.StartInfo = new ProcessStartInfo(url)
                {
                    UseShellExecute = true
                };
                process.Start();
            }
        }
        private void OnExportLogs()
        {
            // A temporary SystemSettingsViewModel is created only to reuse its ExportLogs.
            var systemSettingsViewModel = new SettignsViewModels.SystemSettingsViewModel(this.vm);
            systemSettingsViewModel.ExportLogs();
        }

        public override void Activate(ViewModelData viewModelData)
        {
            ShowError = false;
            // An empty stored API address falls back to a fixed default endpoint.
            Environment = string.IsNullOrEmpty(vm.Configuration.UrlApi) ? "https://api.cloudservice.example" : vm.Configuration.UrlApi;
            Login = vm.Configuration.UserLogin;
            // An empty stored password becomes null. SaveViewModelData maps null back to an empty
            // string, and Reset also uses null.
            Password = string.IsNullOrEmpty(vm.Configuration.UserPassword) ? null : vm.Configuration.UserPassword;
            SsoUrl = vm.Configuration.SsoUrl;
            IsSso = vm.Configuration.SSOSignIn;
            if (viewModelData.ErrOccured)
            {
                ShowError = true;
            }
            // Raised whether or not ErrOccured was set, so the banner also hides when there is no
            // error.
            OnPropertyChanged(nameof(ShowError));
        }
        public override bool SaveViewModelData()
        {
            vm.Configuration.UrlApi = Environment;
            vm.Configuration.UserLogin = Login;
            vm.Configuration.UserPassword = Password == null ? string.Empty : Password;
            vm.Configuration.SsoUrl = SsoUrl;
            vm.Configuration.SSOSignIn = IsSso;
            vm.Configuration.DebugMode = IsDebugMode ? 1 : 0;
            return true;
        }
        /// <summary>
        /// Clears only the password and the SSO flag, and raises no change notification. The other
        /// fields keep their values until the next Activate reloads them.
        /// </summary>
        public void Reset()
        {
            Password = null;
            IsSso = false;
        }
    }
}
