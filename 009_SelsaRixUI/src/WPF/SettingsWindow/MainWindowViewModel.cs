using SelsaRix.ConfigurationStore.Models;
using SelsaRix.GarmeTia;
using SelsaRix.GarmeTia.Models.PartNumberDocument;
using SelsaRix.UI.WPF.Services;
using SelsaRix.UI.WPF.SettingsWindow.ViewModels;
using System;
using System.Collections.Generic;

namespace SelsaRix.UI.WPF.SettingsWindow
{
    /// <summary>
    /// Drives the settings window: the pages (sign-in, validation, settings) in order, the web
    /// service and services they share, and the save through the callback the add-in hands in.
    /// It holds no WPF objects; the window gives it its handle and a way to close itself.
    /// </summary>
    public class MainWindowViewModel : ViewModelBase
    {
        private readonly List<ViewModelBase> pages;
        private readonly LoginViewModel loginViewModel;
        private readonly ISettingsPreviewInfo previewInfo;
        private readonly Action<ConfigurationModel> saveSettings;
        private readonly Func<IntPtr> getWindowHandle;
        private readonly Action<bool?> closeWindow;
        private int currentPage;
        private ViewModelBase currentViewModel;

        public ConfigurationModel Configuration { get; set; }

        public SelsaRixWebService Api { get; set; }

        public AuthService AuthSevice { get; }

        public CatalogsService CatalogsService { get; }

        /// <summary>
        /// Fills a collection with the property names of the open CAD model.
        /// </summary>
        public Action<ICollection<string>> PropertiesExtractor { get; }

        /// <summary>
        /// Switches the add-in between QuickStart (true) and Advanced view.
        /// </summary>
        public Action<bool> SwitchAppView { get; set; }

        public ViewModelBase CurrentViewModel
        {
            get => currentViewModel;
            private set
            {
                currentViewModel = value;
                OnPropertyChanged(nameof(CurrentViewModel));
            }
        }

        #region Results read by the caller after the window closes

        public bool PreviewContextResult { get; set; }
        public bool GeneratePartNumbers { get; set; }
        public bool ResolveLightweightComponents { get; set; }
        public bool EnableTeamSettings { get; set; }
        public PartNumberPattern PNPattern { get; set; }

        #endregion

        public event EventHandler<BOMTemplate> OnFilterChanged;

        /// <param name="closeOnLogin">The sign-in window: a successful sign-in saves and closes
        /// instead of opening the settings page.</param>
        public MainWindowViewModel(ConfigurationModel configuration,
            Action<ICollection<string>> propertiesExtractor,
            ISettingsPreviewInfo previewInfo,
            Action<ConfigurationModel> saveSettings,
            Func<IntPtr> getWindowHandle,
            Action<bool?> closeWindow,
            bool closeOnLogin = false)
        {
            Configuration = configuration;
            PropertiesExtractor = propertiesExtractor;
            this.previewInfo = previewInfo;
            this.saveSettings = saveSettings;
            this.getWindowHandle = getWindowHandle;
            this.closeWindow = closeWindow;
            SwitchAppView = quickStart => UIHelper.AppInQuickStartMode = quickStart;

            Api = new SelsaRixWebService(configuration.UserLogin, configuration.UserPassword, configuration.UrlApi);
            AuthSevice = new AuthService(configuration, this);
            CatalogsService = new CatalogsService(this);

            loginViewModel = new LoginViewModel(this);
            pages = new List<ViewModelBase>
            {
                loginViewModel,
                new ValidationViewModel(this) { CloseWhenLogin = closeOnLogin }
            };
            if (!closeOnLogin)
            {
                // The SolidWorks page adds the preview options to the common settings.
                pages.Add(configuration is ConfigurationModelSolidWorksAddIn
                    ? new SWSettingsViewModel(this)
                    : new SettingsViewModel(this));
            }
        }

        /// <summary>
        /// Shows the sign-in page. Stored credentials sign in at once.
        /// </summary>
        public void Start()
        {
            GoTo(0, new ViewModelData());
            if (Utils.IsLoggedIn(Configuration))
            {
                loginViewModel.OnOk();
            }
        }

        public ISettingsPreviewInfo GetPreviewInfo()
        {
            return previewInfo;
        }

        public IntPtr GetContainerWindowHandle()
        {
            return getWindowHandle?.Invoke() ?? IntPtr.Zero;
        }

        /// <summary>
        /// Keeps what the current page holds and opens the next page with the given data.
        /// </summary>
        public void MoveNext(ViewModelData viewModelData)
        {
            CurrentViewModel?.SaveViewModelData();
            GoTo(Math.Min(currentPage + 1, pages.Count - 1), viewModelData);
        }

        public void MovePrev(ViewModelData viewModelData)
        {
            GoTo(Math.Max(currentPage - 1, 0), viewModelData);
        }

        /// <summary>
        /// Activates the current page again, e.g. after settings were imported.
        /// </summary>
        public override void Activate(ViewModelData viewModelData)
        {
            CurrentViewModel.Activate(viewModelData);
            if (viewModelData.RefreshSettingsView)
            {
                OnPropertyChanged(nameof(CurrentViewModel));
            }
        }

        /// <summary>
        /// Writes the current page into Configuration without closing.
        /// </summary>
        public bool SaveViewModel()
        {
            return CurrentViewModel.SaveViewModelData();
        }

        /// <summary>
        /// Saves the configuration through the add-in's callback (and as team settings when the
        /// team admin asked for it) and closes the window.
        /// </summary>
        public override bool SaveViewModelData()
        {
            if (!SaveViewModel())
            {
                return false;
            }

            saveSettings?.Invoke(Configuration);
            if (EnableTeamSettings)
            {
                Utils.SaveTeamSettings(Api, Configuration);
            }

            closeWindow?.Invoke(true);
            return true;
        }

        public override bool IsModified()
        {
            return CurrentViewModel?.IsModified() ?? false;
        }

        /// <summary>
        /// Ends the licence session, forgets the password and clears the sign-in page.
        /// </summary>
        public void LogOut()
        {
            Utils.DeleteLicenseSession(Api, Configuration);
            Configuration.UserPassword = string.Empty;
            loginViewModel.Reset();
        }

        /// <summary>
        /// Signs out and goes back to the sign-in page (change user).
        /// </summary>
        public void ResetSettings()
        {
            LogOut();
            GoTo(0, new ViewModelData());
        }

        public void Close()
        {
            closeWindow?.Invoke(false);
        }

        /// <summary>
        /// Raises OnFilterChanged; the property filter page calls it when its BOM template changes.
        /// </summary>
        public void FilterChanged(BOMTemplate template)
        {
            OnFilterChanged?.Invoke(this, template);
        }

        private void GoTo(int page, ViewModelData viewModelData)
        {
            currentPage = page;
            CurrentViewModel = pages[page];
            CurrentViewModel.Activate(viewModelData);
        }
    }
}
