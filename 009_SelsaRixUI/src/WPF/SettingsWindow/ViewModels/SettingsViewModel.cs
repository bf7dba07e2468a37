/*
 * Drives the settings window and its login step. On Activate, SettingsViewModel authenticates and
 * checks whether the user's license allows File Manager options. For CAD systems that support it,
 * it may replace the shared configuration on the main view model with team settings fetched from
 * the API, merged with the user's own credentials and local flags. It then copies configuration
 * values into bindable properties and activates each child settings page with a SettingsEnabled
 * flag; saving writes the values back and saves every child. ValidationViewModel authorizes first
 * and marks the shared data so the later Auth call skips a second authorization.
 */
using SelsaRix.ConfigurationStore;
using SelsaRix.ConfigurationStore.Models;
using SelsaRix.GarmeTia;
using SelsaRix.GarmeTia.Models;
using SelsaRix.GarmeTia.Models.SelsaRixDocument;
using SelsaRix.GarmeTia.Models.User;
using SelsaRix.UI.WPF.Commands;
using SelsaRix.UI.WPF.SettingsWindow.SettignsViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using ConfigurationModel = SelsaRix.ConfigurationStore.Models.ConfigurationModel;
using Profile = SelsaRix.GarmeTia.Models.User.Profile;
using static SelsaRix.GarmeTia.Utils;

namespace SelsaRix.UI.WPF.SettingsWindow.ViewModels
{
    public class SettingsViewModel : ViewModelBase
    {
        protected MainWindowViewModel vm;
        /// <summary>
        /// Child pages in the order they are activated and saved; filled only by the
        /// MainWindowViewModel constructor.
        /// </summary>
        protected List<ViewModelBase> viewModels;

        #region Fields

        private bool enableBetaMode;

        private bool enableOk;

        private bool enableTeamSettingsCmd;

        private bool enableControls;
        private bool isAdvanced;

        private bool enableCloudSettings;
        #endregion

        #region Properties

        public string AddInVersionInfo => $"v {GetExtractorVersion()}";

        public string UserName { get; private set; }

        public bool ForceGenerateThumbnails { get; set; }

        /// <summary>
        /// True only in debug mode and for four CAD configuration types; it gates EnableBetaMode,
        /// so for any other case beta mode reads false and cannot be set.
        /// </summary>
        public bool BetaMode
        {
            get => vm.Configuration.DebugMode == 1 && 
                (vm.Configuration is ConfigurationModelSolidWorksAddIn || 
                vm.Configuration is ConfigurationModelInventor ||
                vm.Configuration is ConfigurationModelCreo ||
                vm.Configuration is ConfigurationModelNX
                );
        }

        /// <summary>
        /// All three must hold: beta mode is on, the license check in Activate allowed File Manager
        /// settings, and the control is visible for this configuration.
        /// </summary>
        public bool ShouldDisplayWMOptions => EnableBetaMode && WMEnableSettings && UIHelper.GetControlVisibility(vm.Configuration, ConfigurationControls.WorkspaceManagerOptions);

        public bool ShouldDisplaySwitchAppViewControls { get; set; }

        public string SwitchAppViewCmdTitle { get; set; }

        public string SwitchAppViewCmdTooltip { get; set; }

        public string AppEnvironment { get; private set; }

        /// <summary>
        /// Writes are dropped while BetaMode is false, and reads return false, so a stored true
        /// value stays hidden until debug mode and a supported CAD type apply.
        /// </summary>
        public bool EnableBetaMode
        {
            get
            {
                if (!BetaMode)
                    return false;
                return enableBetaMode;
            }
            set
            {
                if (!BetaMode)
                    return;
                enableBetaMode = value;
            }
        }

        /// <summary>
        /// Auth turns this off while authorization runs, and Activate may turn it off when team
        /// catalogs are unavailable and preview info exists.
        /// </summary>
        public bool EnableOk
        {
            get => enableOk;
            private set
            {
                enableOk = value;
                OnPropertyChanged("EnableOk");
            }
        }

        public bool EnableTeamSettingsCmd
        {
            get => enableTeamSettingsCmd;
            set
            {
                enableTeamSettingsCmd = value;
                OnPropertyChanged(nameof(EnableTeamSettingsCmd));
            }
        }

        /// <summary>
        /// Set in Activate when a non-admin receives team settings; it hides the switch-view
        /// controls and is cleared again by SaveViewModelData.
        /// </summary>
        public bool TeamSettingsAcquired { get; set; }

        public bool EnableControls
        {
            get => enableControls;
            set
            {
                enableControls = value;
                OnPropertyChanged("EnableControls");
            }
        }
        /// <summary>
        /// Notifies only on a real change; Activate also raises the notification itself, so
        /// bindings refresh even when the value did not change.
        /// </summary>
        public bool IsAdvanced
        {
            get => isAdvanced;
            set
            {
                if (isAdvanced != value)
                {
                    isAdvanced = value;
                    OnPropertyChanged("IsAdvanced");
                }
            }
        }

        public bool TeamSettingsEnabled { get; set; }

        public bool IgnoreFilesNotInDesign { get; set; }

        public bool RunWorkspaceManagerSeparately { get; set; }

        /// <summary>
        /// Each read creates a new Command; OkCommand uses OnAllowSave as its can-execute check.
        /// </summary>
        public ICommand CloseCommand => new Command(vm.Close);

        public ICommand OkCommand => new Command(OnSaveCommand, OnAllowSave);

        public ICommand SwitchAppViewCommand => new Command(OnSwitchAppView);

        public ViewModelBase PropertyFilterViewModel { get; protected set; }
        public ViewModelBase IncludeConfigPropertyViewModel { get; protected set; }

        public ViewModelBase CloudSettings { get; protected set; }
        public ViewModelBase SystemSettingsViewModel { get; protected set; }
        public ViewModelBase BomSettingsViewModel { get; protected set; }    
        public ViewModelBase CatSettingsViewModel { get; protected set; }
        public ViewModelBase OtherSettingsViewModel { get; protected set; }

        /// <summary>
        /// Solid Edge shows the include-configuration page instead of the property filters; this
        /// flag and EnablePropertyFilters are always opposite.
        /// </summary>
        public bool EnableIncludeConfigViewModel => vm.Configuration is ConfigurationModelSolidEdge;

        public bool EnablePropertyFilters => !(vm.Configuration is ConfigurationModelSolidEdge);

        public ConfigurationModel Config { get; set; }

        public bool WMEnableSettings { get; set; }
        public string WMSettingsTitle { get; set; }

        public string WMSettingsToolTip { get; set; }

        public bool EnableCloudSettings
        {
            get => enableCloudSettings;
            set
            {
                enableCloudSettings = value;
                OnPropertyChanged(nameof(EnableCloudSettings)); 
            }
        }
        #endregion

        #region Constructors

        public SettingsViewModel() { }

        /// <summary>
        /// Creates the seven child pages against the same main view model; the list fixes their
        /// order for Activate and SaveViewModelData.
        /// </summary>
        public SettingsViewModel(MainWindowViewModel vm) 
        {
            this.vm = vm;
            this.Config = this.vm.Configuration;
            this.BomSettingsViewModel = new BomSettingsViewModel(this.vm);
            this.IncludeConfigPropertyViewModel = new IncludeConfigPropertyView(this.vm);
            this.PropertyFilterViewModel = new PropertiesFilterViewModel(this.vm);
            this.CatSettingsViewModel = new CatalogSettingsViewModel(this.vm);
            this.OtherSettingsViewModel = new OtherSettingsViewModel(this.vm);
            this.CloudSettings = new CloudSettingsViewModel(this.vm);
            this.SystemSettingsViewModel = new SystemSettingsViewModel(this.vm);
            this.viewModels = new List<ViewModelBase>() { BomSettingsViewModel, IncludeConfigPropertyViewModel, PropertyFilterViewModel, CatSettingsViewModel, OtherSettingsViewModel, CloudSettings, SystemSettingsViewModel };
        }

        #endregion

        #region Methods

        public override void Activate(ViewModelData viewModelData)
        {
            // Resets the per-activation flags first, so values from an earlier opening of the
            // window do not carry over.
            EnableControls = true;
            EnableTeamSettingsCmd = false;
            TeamSettingsAcquired = false;
            EnableCloudSettings = true;

            // On failure the method returns before any child page is activated.
            if (!Auth(viewModelData))
            {
                // Reset login because the login failed.
                vm.LogOut();
                return;
            }

            // Open in forbidden state, if proper license is unavailable.
            WMSettingsTitle = vm.Configuration is ConfigurationModelSolidWorksAddIn ? $"File Manager" : $"File Manager options";
            WMEnableSettings = true;
            WMSettingsToolTip = null;
            // GetUserProfile returns null after showing a warning if the request fails; the same
            // profile feeds both the license check and IsTeamAdmin.
            Profile profile = GetUserProfile();
            // A seat-based license without PLM availability disables File Manager settings and
            // replaces the title and tooltip with the license notice.
            if (IsSeatBasedLicense(profile) &&
                !IsPlmLicenseAvailable(profile))
            {
                WMSettingsTitle = vm.Configuration is ConfigurationModelSolidWorksAddIn ? $"File Manager | Company License required" : $"File Manager options | Company License required";
                WMEnableSettings = false;
                WMSettingsToolTip = "Purchase Company License to enable File Manager related settings.";
            }

            // The && short-circuit means the team option is fetched from the API only for the five
            // CAD types IsTeamSettingsSupported accepts; a failed fetch yields false.
            TeamSettingsEnabled = IsTeamSettingsSupported() && UseTeamSettingsForCadEnabled(viewModelData);

            if (TeamSettingsEnabled)
            {
                EnableTeamSettingsCmd = IsTeamAdmin(profile);

                // Null when the API call fails, returns nothing, or the CAD type has no
                // team-settings model.
                var teamSettings = GetTeamSettings(vm.Configuration);

                if (teamSettings != null)
                {
                    // The fetched model is the team's shared configuration, so the user's
                    // credentials, environment, SSO choice and several local values are copied
                    // into it before it replaces the local configuration.
                    teamSettings.UserLogin = viewModelData.Login;
                    teamSettings.UserPassword = viewModelData.Password;
                    teamSettings.UrlApi = viewModelData.Environment;

                    teamSettings.SSOSignIn = viewModelData.LoginWithSso;
                    teamSettings.SsoUrl = viewModelData.SsoUrl;
                    teamSettings.IgnoreFilesNotInDesign = vm.Configuration.IgnoreFilesNotInDesign;
                    teamSettings.FpId = vm.Configuration.FpId;
                    teamSettings.LicenseSessionEnabled = vm.Configuration.LicenseSessionEnabled;

                    teamSettings.SelsaRixInInnerBrowser = vm.Configuration.SelsaRixInInnerBrowser;

                    // For non-admins the team's cloud flag decides: off disables the cloud page,
                    // on falls back to the user's own local choice; an admin keeps the team value
                    // as fetched.
                    if (!EnableTeamSettingsCmd && !teamSettings.CloudSettingsEnabled)
                    {
                        EnableCloudSettings = false;
                    }

                    if(!EnableTeamSettingsCmd && teamSettings.CloudSettingsEnabled)
                    {
                        // Apply local user config instead of team default
                        teamSettings.CloudSettingsEnabled = vm.Configuration.CloudSettingsEnabled;
                    }

                    // From here on vm.Configuration is the team model, and all later reads in this
                    // method and in the child pages see it.
                    vm.Configuration = teamSettings;

                    // Non-admins get read-only settings; if GetInvalidCatalogNames reports
                    // catalogs, a warning lists them, and OK is disabled when preview info exists.
                    if (!EnableTeamSettingsCmd)
                    {
                        EnableControls = false;
                        TeamSettingsAcquired = true;
                        var invalidCatalogNames = GetInvalidCatalogNames(vm.CatalogsService.GetCatalogs(), vm.Configuration);
                        if (invalidCatalogNames.Any())
                        {
                            UIHelper.ShowWarningMessage(string.Format(Properties.Resources.msg_CatalogIsNotAvailable, string.Join(", ", invalidCatalogNames)), Properties.Resources.msg_CatalogIsNotAvailableTitle);
                            if (vm.GetPreviewInfo() != null)
                            {
                                EnableOk = false;
                            }
                        }
                    }

                    // Applies the team's QuickStart choice to the main window at once; the null
                    // check skips the call when no handler is set.
                    vm.SwitchAppView?.Invoke(vm.Configuration.QuickStartEnabled);
                }
                else if (!EnableTeamSettingsCmd)
                {
                    // reset state
                    TeamSettingsEnabled = false;
                }
            }

            // Reads QuickStartEnabled as loaded or as delivered by team settings, before it is
            // overwritten below from UIHelper.AppInQuickStartMode; QuickStart locks the controls
            // for every type except the SolidWorks add-in.
            if (!(vm.Configuration is ConfigurationModelSolidWorksAddIn) && vm.Configuration.QuickStartEnabled)
            {
                EnableControls = false;
            }

            IgnoreFilesNotInDesign = vm.Configuration.IgnoreFilesNotInDesign;
            OnPropertyChanged(nameof(IgnoreFilesNotInDesign));

            AppEnvironment = GetAppEnvironment(viewModelData);
            OnPropertyChanged(nameof(AppEnvironment));

            UserName = viewModelData.Login;
            OnPropertyChanged(nameof(UserName));

            EnableBetaMode = vm.Configuration.EnableBetaMode;
            OnPropertyChanged(nameof(EnableBetaMode));

            // The application's current mode replaces the stored value, and the title, IsAdvanced
            // and tooltip below all follow it; in QuickStart mode, for example, the button offers
            // Advanced mode.
            vm.Configuration.QuickStartEnabled = UIHelper.AppInQuickStartMode;
            SwitchAppViewCmdTitle = vm.Configuration.QuickStartEnabled ? Properties.Resources.lblAdvancedMode : Properties.Resources.lblQuickStartMode;
            OnPropertyChanged(nameof(SwitchAppViewCmdTitle));

            IsAdvanced = !vm.Configuration.QuickStartEnabled;
            OnPropertyChanged(nameof(IsAdvanced));

            SwitchAppViewCmdTooltip = vm.Configuration.QuickStartEnabled ? Properties.Resources.tooltipAdvancedMode : Properties.Resources.tooltipQuickStartMode;
            OnPropertyChanged(nameof(SwitchAppViewCmdTooltip));

            RunWorkspaceManagerSeparately = vm.Configuration.RunWorkspaceManagerSeparately;
            OnPropertyChanged(nameof(RunWorkspaceManagerSeparately));

            // These three were assigned earlier without notification, so they are announced here
            // together.
            OnPropertyChanged(nameof(WMEnableSettings));
            OnPropertyChanged(nameof(WMSettingsTitle));
            OnPropertyChanged(nameof(WMSettingsToolTip));

            if (vm.Configuration is ConfigurationModelSolidWorksAddIn)
            {
                ForceGenerateThumbnails = (vm.Configuration as ConfigurationModelSolidWorksAddIn).ForceGenerateThumbnails;
                OnPropertyChanged(nameof(ForceGenerateThumbnails));
            }

            // Hidden when team settings were acquired or when opened from the preview window; in
            // either case the tooltip is replaced with the preview-window explanation.
            ShouldDisplaySwitchAppViewControls = !TeamSettingsAcquired && !UIHelper.InPreviewWindowContext;
            if (!ShouldDisplaySwitchAppViewControls)
            {
                SwitchAppViewCmdTooltip = $"This option is not available when Settings are opened from Preview Window.\nIn order to switch app view, open Settings from SelsaRix ribbon and click on Switch App View button.";
            }
            OnPropertyChanged(nameof(ShouldDisplaySwitchAppViewControls));

            // Set before the loop so each child's Activate receives the final EnableControls value
            // in the shared data.
            viewModelData.SettingsEnabled = EnableControls;
            foreach (var viewModel in viewModels)
            {
                viewModel.Activate(viewModelData);
            }
        }

        /// <summary>
        /// Copies local values back into vm.Configuration, which may be the team model substituted
        /// in Activate.
        /// </summary>
        public override bool SaveViewModelData()
        {
            TeamSettingsAcquired = false;

            if (vm.Configuration is ConfigurationModelSolidWorksAddIn)
            {
                (vm.Configuration as ConfigurationModelSolidWorksAddIn).ForceGenerateThumbnails = ForceGenerateThumbnails;
            }

            vm.Configuration.UserLogin = UserName;
            vm.Configuration.EnableBetaMode = EnableBetaMode;
            vm.Configuration.IgnoreFilesNotInDesign = IgnoreFilesNotInDesign;
            vm.Configuration.RunWorkspaceManagerSeparately = RunWorkspaceManagerSeparately;
            vm.Configuration.WMEnableSettings = WMEnableSettings;

            var isModified = true;

            foreach (var viewModel in viewModels)
            {
                // The non-short-circuiting &= runs every child's SaveViewModelData even after one
                // returns false; the result is true only if every child returns true.
                isModified &= viewModel.SaveViewModelData();
            }

            return isModified;
        }

        /// <summary>
        /// Compares only the SolidWorks thumbnail option and two flags against the configuration;
        /// child pages and the other fields are not consulted.
        /// </summary>
        public override bool IsModified()
        {
            if ((vm.Configuration as ConfigurationModelSolidWorksAddIn) is ConfigurationModelSolidWorksAddIn cm &&
                cm.ForceGenerateThumbnails != ForceGenerateThumbnails)
            {
                return true;
            }

            return vm.Configuration.IgnoreFilesNotInDesign != IgnoreFilesNotInDesign ||
                vm.Configuration.RunWorkspaceManagerSeparately != RunWorkspaceManagerSeparately;
        }

        /// <summary>
        /// Hands the admin flag to the main view model before asking it to save.
        /// </summary>
        private void OnSaveCommand()
        {
            vm.EnableTeamSettings = EnableTeamSettingsCmd;
            vm.SaveViewModelData();
        }

        /// <summary>
        /// Cloud settings are checked first; when OtherSettingsViewModel is null, only the cloud
        /// check counts.
        /// </summary>
        protected virtual bool OnAllowSave()
        {
            if (CloudSettings.AllowExit())
            {
                if (OtherSettingsViewModel != null)
                {
                    return OtherSettingsViewModel.AllowExit();
                }
                return true;
            }
            return false;
        }

        private void OnSwitchAppView()
        {
            // Toggles the mode and updates every dependent display value, then tells the main
            // window; for non-SolidWorks configurations the controls are enabled only in Advanced
            // mode.
            vm.Configuration.QuickStartEnabled = !vm.Configuration.QuickStartEnabled;
            IsAdvanced = !vm.Configuration.QuickStartEnabled;
            SwitchAppViewCmdTitle = vm.Configuration.QuickStartEnabled ? Properties.Resources.lblAdvancedMode : Properties.Resources.lblQuickStartMode;
            OnPropertyChanged(nameof(SwitchAppViewCmdTitle));
            SwitchAppViewCmdTooltip = vm.Configuration.QuickStartEnabled ? Properties.Resources.tooltipAdvancedMode : Properties.Resources.tooltipQuickStartMode;
            OnPropertyChanged(nameof(SwitchAppViewCmdTooltip));
            vm.SwitchAppView(vm.Configuration.QuickStartEnabled);

            if (!(vm.Configuration is ConfigurationModelSolidWorksAddIn))
            {
                EnableControls = !vm.Configuration.QuickStartEnabled;
            }

            // The import button on the system page follows EnableControls; the lookup tolerates
            // that page being absent from the list.
            var systemSettings = viewModels.FirstOrDefault(s => s is SystemSettingsViewModel) as SystemSettingsViewModel;
            if (systemSettings != null)
            {
                systemSettings.IsImportButtonEnabled = EnableControls;
            }

            RunMonitorBalloonTip($"{(vm.Configuration.QuickStartEnabled ? "QuickStart" : "Advanced")} mode has been activated.");

            // Inventor and NX save immediately after switching, through the same path as the OK
            // button.
            if (vm.Configuration is ConfigurationModelInventor || vm.Configuration is ConfigurationModelNX)
            {
                OnSaveCommand();
            }
        }

        /// <summary>
        /// In debug mode, shows the lower-cased API environment name derived from the login
        /// environment; otherwise it is empty.
        /// </summary>
        private string GetAppEnvironment(ViewModelData vmData) => vm.Configuration.DebugMode == 1 ? GetApiEnvironment(vmData.Environment).ToString().ToLower() : string.Empty;

        /// <summary>
        /// Returns true without contacting the server when login is skipped, or when
        /// ValidationViewModel has just authorized; that flag is consumed, so the next activation
        /// authorizes again.
        /// </summary>
        private bool Auth(ViewModelData viewModelData)
        {
            if (viewModelData.DonotLogin)
            {
                return true;
            }

            if (viewModelData.LoggedInOnValidationPage)
            {
                EnableOk = true;
                viewModelData.LoggedInOnValidationPage = false;
                return true;
            }

            try
            {
                // OK stays disabled while authorization runs; finally re-enables it whether
                // Authorize returns true, returns false or throws, and an exception still
                // propagates into Activate.
                EnableOk = false;
                return vm.AuthSevice.Authorize(viewModelData);
            }
            finally
            {
                EnableOk = true;
            }
        }

        private bool UseTeamSettingsForCadEnabled(ViewModelData vmData)
        {
            try
            {
                // A missing response or missing data counts as disabled; a failure shows a warning
                // and also yields false.
                return vm.Api.GetTeamDataInfo(vmData.Login)?.data?.enableIntegrationSettingsAutoUsage ?? false;
            }
            catch (Exception ex)
            {
                UIHelper.ShowWarningMessage("Failed to retrieve team settings option info\n " + ex.Message, "Team settings retrieval error");
            }

            return false;
        }

        private Profile GetUserProfile()
        {
            try
            {
                return vm.Api.GetUserProfileInfo();
            }
            catch (Exception ex)
            {
                UIHelper.ShowWarningMessage("Failed to retrieve profile info with message\n " + ex.Message, "Profile retrieval error");
            }

            return null;
        }

        /// <summary>
        /// A null profile, which GetUserProfile returns after a failure, means not an admin.
        /// </summary>
        private bool IsTeamAdmin(Profile profile) 
        {
            try
            {
                return profile?.TeamAdmin ?? false;
            }
            catch (Exception ex)
            {
                UIHelper.ShowWarningMessage("Failed to retrieve profile info with message\n " + ex.Message, "Profile retrieval error");
            }

            return false;
        }

        /// <summary>
        /// Chooses the concrete model type from the configuration's runtime type; any other type
        /// gets null, which matches the five types IsTeamSettingsSupported accepts.
        /// </summary>
        private ConfigurationModel GetTeamSettings(ConfigurationModel config)
        {
            ConfigurationModel teamSettings = null;

            if (config is ConfigurationModelSolidWorksAddIn)
            {
                teamSettings = GetTeamSettings<ConfigurationModelSolidWorksAddIn>();
            }
            else if (config is ConfigurationModelInventor)
            {
                teamSettings = GetTeamSettings<ConfigurationModelInventor>();
            }
            else if (config is ConfigurationModelCreo)
            {
                teamSettings = GetTeamSettings<ConfigurationModelCreo>();
            }
            else if (config is ConfigurationModelAltium)
            {
                teamSettings = GetTeamSettings<ConfigurationModelAltium>();
            }
            else if (config is ConfigurationModelAutoCADElectrical)
            {
                teamSettings = GetTeamSettings<ConfigurationModelAutoCADElectrical>();
            }

            return teamSettings;
        }

        private bool IsTeamSettingsSupported()
        {
            return
                vm.Configuration is ConfigurationModelSolidWorksAddIn ||
                vm.Configuration is ConfigurationModelInventor ||
                vm.Configuration is ConfigurationModelCreo ||
                vm.Configuration is ConfigurationModelAltium ||
                vm.Configuration is ConfigurationModelAutoCADElectrical;
        }

        /// <summary>
        /// Requests team settings by the CAD system's display name and unwraps settings and
        /// SelsaRixConfig; a null at any step, or an exception, gives null, the exception after a
        /// warning.
        /// </summary>
        private T GetTeamSettings<T>() where T : ConfigurationModel, new()
        {
            try
            {
                return vm.Api.GetTeamSettings<T>(ConfigurationHelper.GetCadSystemDisplayName(vm.Configuration))?.settings?.SelsaRixConfig;
            }
            catch (Exception ex)
            {
                UIHelper.ShowWarningMessage("Failed to retrieve team setting from SelsaRix.\n"+ ex.Message, "Settings retrieval failure");
            }

            return null;
        }

        #endregion
    }

    /// <summary>
    /// Login page: it authorizes, then either saves (when CloseWhenLogin is set) or moves to the
    /// next page; a failure moves back.
    /// </summary>
    public class ValidationViewModel : ViewModelBase
    {
        private readonly MainWindowViewModel vm;

        private string message;
        public string Message
        {
            get => message;
            set
            {
                message = value;
                OnPropertyChanged(nameof(Message));
            }
        }

        public bool CloseWhenLogin { get; set; }

        public ValidationViewModel(MainWindowViewModel vm)
        {
            this.vm = vm;
        }

        public override bool SaveViewModelData()
        {
            return true;
        }

        public override void Activate(ViewModelData viewModelData)
        {
            // With CloseWhenLogin set, authorization runs even if DonotLogin is set, and success
            // saves instead of advancing.
            if (CloseWhenLogin)
            {
                if (AuthorizeHelper(viewModelData))
                {
                    vm.SaveViewModelData();
                }

                return;
            }

            // Skipping login leaves the page where it is without authorizing.
            if (viewModelData.DonotLogin)
            {
                return;
            }

            if (!AuthorizeHelper(viewModelData))
            {
                return;
            }

            vm.MoveNext(viewModelData);
        }

        private bool AuthorizeHelper(ViewModelData viewModelData)
        {
            Message = "Authorizing into selsarix";
            var authorized = vm.AuthSevice.Authorize(viewModelData);
            // The license check comes before the authorization result: no license logs out and
            // goes back with empty data, so no error message is passed.
            if (vm.AuthSevice.LicenseAvailable == false)
            {
                vm.LogOut();
                vm.MovePrev(new ViewModelData());
                return false;
            }

            if (!authorized)
            {
                // Wrong credentials go back with an error message and the error flag set.
                vm.MovePrev(new ViewModelData()
                {
                    ErrMessage = "Error occurred while logging in. Incorrect username or password",
                    ErrOccured = true
                });
                return false;
            }

            // Tells SettingsViewModel.Auth that this login already succeeded, so it does not
            // authorize a second time.
            viewModelData.LoggedInOnValidationPage = true;
            return true;
        }
    }
}
