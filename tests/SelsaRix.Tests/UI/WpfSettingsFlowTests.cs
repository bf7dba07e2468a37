using System;
using System.Collections.Generic;
using System.Threading;
using SelsaRix.ConfigurationStore.Models;
using SelsaRix.UI.WPF;
using SelsaRix.UI.WPF.SettingsWindow;
using SelsaRix.UI.WPF.SettingsWindow.SettignsViewModels;
using SelsaRix.UI.WPF.SettingsWindow.ViewModels;
using Xunit;

namespace SelsaRix.Tests.UI
{
    /// <summary>
    /// The settings window's flow (009 WPF), driven through its view models against the SelsaRix API
    /// replacement: sign-in page, validation (AuthService with its licence checks), settings page and
    /// the save through the add-in's callback. The window itself is WPF and does not run under Mono.
    /// </summary>
    public class WpfSettingsFlowTests
    {
        private ConfigurationModel saved;
        private bool? closedWith;

        private MainWindowViewModel NewWindow(ConfigurationModel configuration, Action<ICollection<string>> extractor = null)
        {
            SynchronizationContext.SetSynchronizationContext(null);
            return new MainWindowViewModel(configuration, extractor, null, c => saved = c, null, r => closedWith = r);
        }

        [Fact]
        public void LoginPage_EmptyLogin_ReportsItsError()
        {
            var vm = NewWindow(new ConfigurationModelNX { UrlApi = ApiServer.Url });
            vm.Start();
            var login = Assert.IsType<LoginViewModel>(vm.CurrentViewModel);
            Assert.False(login.ShowError);

            login.Login = "";
            login.Password = "";
            var dialogs = WpfDialogCloser.Run(() => login.OkCommand.Execute(null));

            // The validation page could not sign in and sent the user back with the error shown.
            Assert.Same(login, vm.CurrentViewModel);
            Assert.True(login.ShowError);
            Assert.Contains(dialogs, d => d.StartsWith("Authorization Error"));
            Assert.Null(saved);
            Assert.Null(closedWith);
        }

        [Fact]
        public void SignInThroughThePages_NeverReachesTheSettingsPage()
        {
            var vm = NewWindow(new ConfigurationModelNX { UrlApi = ApiServer.Url });
            vm.Start();
            var login = (LoginViewModel)vm.CurrentViewModel;
            login.Login = "wpf-pages@tests.example";
            login.Password = "secret";

            var dialogs = WpfDialogCloser.Run(() => login.OkCommand.Execute(null));

            // The validation page signed in, the licence check refused and the user is back on the
            // sign-in page; nothing was saved.
            Assert.True(vm.Api.IsTokenValid());
            Assert.Contains(dialogs, d => d.Contains("License Required"));
            Assert.Same(login, vm.CurrentViewModel);
            Assert.Null(saved);
            Assert.Null(closedWith);
        }

        [Fact]
        public void SettingsPage_Save_WritesTheConfigurationThroughTheCallback()
        {
            const string user = "wpf-settings@tests.example";
            var configuration = new ConfigurationModelNX { UrlApi = ApiServer.Url, UserLogin = user, LogLevel = 1 };
            var vm = NewWindow(configuration, properties => { properties.Add("DB_PART_NO"); properties.Add("DESCRIPTION"); });
            // Signed in as the validation page does before its licence check; the replacement refuses
            // every licence, so the settings page is tried from behind that check.
            Assert.True(vm.Api.Authorize(user, "secret", ApiServer.Url, "Name: Tests, Version: 1.0"));
            vm.Start();
            var data = new ViewModelData { DonotLogin = true, Environment = ApiServer.Url, Login = user, Password = "secret" };
            vm.MoveNext(data);
            var dialogs = WpfDialogCloser.Run(() => vm.MoveNext(data));

            var settings = Assert.IsType<SettingsViewModel>(vm.CurrentViewModel);
            Assert.Empty(dialogs);
            Assert.True(settings.EnableControls);
            Assert.Equal(user, settings.UserName);

            var other = (OtherSettingsViewModel)settings.OtherSettingsViewModel;
            Assert.Contains("DB_PART_NO", other.Properties);
            other.SelectedPartNumber = "DB_PART_NO";
            other.UseCategories = true;
            ((SystemSettingsViewModel)settings.SystemSettingsViewModel).EnableLogging = false;
            settings.IgnoreFilesNotInDesign = true;
            Assert.True(settings.IsModified());
            Assert.True(settings.OkCommand.CanExecute(null));

            settings.OkCommand.Execute(null);

            Assert.Same(configuration, saved);
            Assert.Equal("DB_PART_NO", saved.PartNumberProperty);
            Assert.True(saved.UseCategories);
            Assert.Equal(0, saved.LogLevel);
            Assert.True(saved.IgnoreFilesNotInDesign);
            Assert.Equal(user, saved.UserLogin);
            Assert.Equal(true, closedWith);
        }
    }
}
