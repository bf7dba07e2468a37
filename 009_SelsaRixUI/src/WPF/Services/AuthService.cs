/*
 * Signs a user in to the web service, either by login and password or through a company SSO page,
 * and then decides whether a license permits use. Authorize is the entry point: it checks
 * connectivity and routes to AuthSSO or Auth. Both show their own error dialogs and share
 * CheckIfAccessAllowed, so callers only see true or false. A successful sign-in leaves token and
 * login data on the view model's Api client and in the shared configuration, and only Auth runs
 * the license checks, recording the outcome in LicenseAvailable.
 */
using System;
using SelsaRix.UI.WPF.SettingsWindow;
using SelsaRix.ConfigurationStore.Models;
using SelsaRix.GarmeTia;
using SelsaRix.GarmeTia.Models.User;
using System.Linq;
using SelsaRix.GarmeTia.Models;
using Newtonsoft.Json;
using System.Windows;
using SelsaRix.UI.Forms;
using System.Collections.Generic;
using SelsaRix.UI.Properties;
using System.Windows.Forms;
using DialogResult = System.Windows.Forms.DialogResult;

namespace SelsaRix.UI.WPF.Services
{
    public class AuthService
    {
        /// <summary>
        /// Null until Auth reaches its license check; after that it is true only when a legacy
        /// license or an accepted license session was found.
        /// </summary>
        public bool? LicenseAvailable { get; set; }

        private readonly ConfigurationModel configuration;
        private readonly MainWindowViewModel vm;

        public AuthService(ConfigurationModel configuration, MainWindowViewModel vm)
        {
            this.configuration = configuration;
            this.vm = vm;
        }

        /// <summary>
        /// Returns false without contacting the service when no connection is available; every
        /// failure is reported by a dialog shown inside this class.
        /// </summary>
        public bool Authorize(ViewModelData authData)
        {
            if (!GarmeTia.Utils.CheckConnection(authData.Environment))
            {
                UIHelper.ShowWarningMessage("Cannot establish internet connection", "Connection Failure", false);
                return false;
            }

            if (authData.LoginWithSso)
            {
                // SSO replaces the view model's Api with a fresh client holding no credentials, so
                // later calls use the tokens obtained through the browser form.
                vm.Api = new SelsaRixWebService("", "", authData.Environment);
                var result = AuthSSO(authData.Environment, authData.SsoUrl, authData.Login);
                if (result)
                {
                    // Copies the login held by the client after SSO back into the form data and
                    // clears the password, which this path does not use.
                    authData.Login = vm.Api.Login;
                    authData.Password = String.Empty;
                }

                return result;
            }
            else
            {
                return Auth(authData.Login, authData.Password, authData.Environment);
            }
        }

        /// <summary>
        /// Takes the company id from the text after "company=": for "login?company=42" the split
        /// gives "login?" and "42", so the id is "42". Any address that yields anything other than
        /// exactly two non-empty parts fails before a dialog opens.
        /// </summary>
        private bool AuthorizeWithSSO(SelsaRixWebService api, string environment, string loginUrl1, string userlogin)
        {
            string[] loginUrl1Parts = loginUrl1.Split(new string[] { "company=" }, StringSplitOptions.RemoveEmptyEntries);
            if (loginUrl1Parts.Length != 2)
            {
                return false;
            }
            string companyId = loginUrl1Parts[1];
            api.Login = userlogin;
            return GarmeTia.Utils.AuthorizeWithSso(api, environment, companyId, (GarmeTia.Models.IdentityProvider companyProvider) =>
            {
                // Removes the base configuration type's full name from the runtime type name, so a
                // plain ConfigurationModel gives an empty string and a derived type whose full
                // name extends the base name gives only the extra suffix.
                var applicationType = configuration.GetType().ToString().Replace(typeof(ConfigurationModel).ToString(), string.Empty);
                AuthorizationForm form = new AuthorizationForm(companyProvider, (callback) => api.AuthorizeWithSso(companyProvider.SsoIdpId, callback, applicationType));
                // Runs when the browser flow posts the token back; expires_in seconds are added to
                // local time, so 3600 means one hour from now. The login is then saved to the
                // configuration with an empty password.
                form.OnHttpRequestReceived += (Form s, RequestBody args) =>
                {
                    var tokenJson = JsonConvert.DeserializeObject<AccessTokenInfo>(args.TokenJson);
                    var expirationTime = DateTime.Now.AddSeconds(tokenJson.expires_in);
                    api.SetTokenData(tokenJson.access_token, expirationTime, tokenJson.refresh_token, companyId, true);
                    configuration.UserLogin = api.Login;
                    configuration.UserPassword = string.Empty;
                };

                // Only a Yes result from the modal form counts as success; closing it any other
                // way returns false.
                var result = form.ShowDialog();
                if (result != DialogResult.Cancel && result == DialogResult.Yes)
                {
                    return true;
                }

                return false;
            }, true);
        }

        /// <summary>
        /// Opens the browser-based second factor for a password sign-in that the service answered
        /// with an authentication challenge; the challenge is passed both to the form and to the
        /// library call.
        /// </summary>
        private bool AuthorizeWithMfa(string login, string password, string url, GarmeTia.Models.ApiAuthenticationException authenticationContent)
        {
            return GarmeTia.Utils.AuthorizeWithMfa(vm.Api, url, login, password, () =>
            {
                var environment = GarmeTia.Utils.GetAppUrlByApiUrl(url);
                AuthorizationForm form = new AuthorizationForm(login, environment, authenticationContent);
                // The form needs a free local TCP port to receive the token; without one the user
                // is told which ports to free and the step fails.
                if (!form.FreeTcpPortAvailable)
                {
                    var errorMessage =
                        "Unable to open required TCP ports. The following ports are already in use or unavailable: 3000, 9090, 9091, 9092.\n\n" +
                        "To resolve this issue:\n" +
                        " • Check if another application is already using these ports and stop it if possible.\n" +
                        " • Update your application’s configuration to use different, available ports.\n" +
                        " • Restart your system if the issue persists and no process appears to be using them.\n";

                    UIHelper.ShowMessage(vm.GetContainerWindowHandle(), errorMessage, "TCP ports not available", EMessageBoxIcon.Error, null, false);

                    return false;
                };

                form.OnHttpRequestReceived += (Form sender, RequestBody args) =>
                {
                    var tokenJson = JsonConvert.DeserializeObject<AccessTokenInfo>(args.TokenJson);
                    var expirationTime = DateTime.Now.AddSeconds(tokenJson.expires_in);
                    // Unlike the SSO handler, no company id is stored, the last flag is false, and
                    // the configuration's login fields are left untouched.
                    vm.Api.SetTokenData(tokenJson.access_token, expirationTime, tokenJson.refresh_token, null, false);
                };

                var result = form.ShowDialog();
                if (result != DialogResult.Cancel && result == DialogResult.Yes)
                {
                    return true;
                }

                return false;
            }, authenticationContent, true);
        }

        /// <summary>
        /// Any exception from Authorize leaves loginResult false, so the handlers that only show a
        /// message still end in a false return at the check after the try block.
        /// </summary>
        private bool Auth(string login, string password, string url)
        {
            var loginResult = false;
            try
            {
                loginResult = vm.Api.Authorize(login, password, url,
                    "Name: " + configuration.GetCadSystemDisplayName() +
                    ", Version: " + GarmeTia.Utils.GetExtractorVersion());

                if (!CheckIfAccessAllowed(vm.Api))
                    return false;
            }
            catch (APITooManyFaileldLoginAttempts ex)
            {
                UIHelper.ShowMessage(vm.GetContainerWindowHandle(), ex.Message, "Authorization Error", EMessageBoxIcon.Exclamation);
            }
            catch (APITrialExpiredException ex)
            {
                UIHelper.ShowMessage(vm.GetContainerWindowHandle(), ex.Message, "Authorization Error", EMessageBoxIcon.Exclamation);
            }
            catch (APILicenseException)
            {
                UIHelper.ShowLicenseError(vm.GetContainerWindowHandle(), GetTrialLink(), "[SelsaRix]: License Required", null);
                return false;
            }
            catch (Exception ex)
            {
                // Only an authentication challenge leads to the second-factor step; any other
                // failure is reported as a wrong login or password.
                var apiAuthenticationException = ex as ApiAuthenticationException;
                if (apiAuthenticationException == null)
                {
                    UIHelper.ShowMessage(vm.GetContainerWindowHandle(),
                        Resources.msg_IncorrectLoginOrPassword,
                        "Authorization Error", EMessageBoxIcon.Error, null, false);
                    return false;
                }

                try
                {
                    loginResult = AuthorizeWithMfa(login, password, url, apiAuthenticationException);
                    if (loginResult)
                    {
                        // A completed second factor still has to pass the access check; failing
                        // either step shows the invalid-code message.
                        loginResult = CheckIfAccessAllowed(vm.Api);
                    }

                    if (!loginResult)
                    {
                        var message = Resources.InvalidMFAError;
                        UIHelper.ShowMessage(vm.GetContainerWindowHandle(),
                            message,
                            "Authorization Error", EMessageBoxIcon.Error, null, false);
                    }
                }
                catch (APITrialExpiredException exMfa)
                {
                    UIHelper.ShowMessage(vm.GetContainerWindowHandle(), exMfa.Message, "Authorization Error", EMessageBoxIcon.Exclamation);
                }
                catch (APITooManyFaileldLoginAttempts exMfa)
                {
                    UIHelper.ShowMessage(vm.GetContainerWindowHandle(), exMfa.Message, "Authorization Error", EMessageBoxIcon.Exclamation);
                }
                catch (APILicenseException)
                {
                    UIHelper.ShowLicenseError(vm.GetContainerWindowHandle(), GetTrialLink(), "[SelsaRix]: License Required", null);
                }
                catch (Exception)
                {
                    UIHelper.ShowMessage(vm.GetContainerWindowHandle(),
                        Resources.msg_IncorrectLoginOrPassword,
                        "Authorization Error", EMessageBoxIcon.Error, null, false);
                }
            }

            if (!loginResult)
            {
                return false;
            }

            //Check license
            try
            {
                var profileInfo = vm.Api.GetUserProfileInfo();
                string firstLicense = profileInfo?.Licenses?.FirstOrDefault();
                // An account whose only license is the design team license, matched ignoring case,
                // is refused; that license plus any other one continues to the checks below.
                if (!string.IsNullOrEmpty(firstLicense))
                {
                    if (firstLicense.Equals("DESIGN_TEAM_LICENSE", StringComparison.InvariantCultureIgnoreCase) &&
                        profileInfo != null)
                    {
                        if (profileInfo.Licenses?.Count == 1)
                        {
                            UIHelper.ShowLicenseError(vm.GetContainerWindowHandle(), GetTrialLink(), "[SelsaRix]: License Required", null);
                            return false;
                        }
                    }
                }

                // A legacy license grants access at once, without seat or session handling.
                LicenseAvailable = GarmeTia.Utils.IsLegacyLicense(profileInfo);
                if (LicenseAvailable == true)
                {
                    return true;
                }

                if (GarmeTia.Utils.IsSeatBasedLicense(profileInfo))
                {
                    // A seat counts as available from the profile and configuration, or when the
                    // user accepts the seat warning, which appears only if the first check fails.
                    var seatAvailable = GarmeTia.Utils.IsSeatAvailable(configuration, profileInfo) ||
                                        UIHelper.ShowSeatLicenseWarning(vm.GetContainerWindowHandle(), vm.Api, profileInfo,
                                            configuration, null, null);
                    if (!seatAvailable)
                    {
                        // With no seat, an open license session is deleted on the server and its
                        // id and enabled flag are cleared in the configuration.
                        if (configuration.LicenseSessionEnabled)
                        {
                            vm.Api.DeleteSession(false, configuration.FpId, configuration.GetCadSystemDisplayName());
                            configuration.FpId = null;
                            configuration.LicenseSessionEnabled = false;
                        }

                        return false;
                    }

                    LicenseAvailable =
                        GarmeTia.Utils.CheckLicenseSession(vm.Api, vm.Configuration, (string message) =>
                        {
                            if (!string.IsNullOrEmpty(message))
                            {
                                return UIHelper.ShowYesNoDialog(vm.GetContainerWindowHandle(), message,
                                    "[SelsaRix]: Active Session Detected",
                                    "&Force Sign Out", "&Cancel", "");
                            }

                            UIHelper.ShowWarningMessage(
                                "This SelsaRix session has been signed out from another device.",
                                "Warning",
                                true);
                            return false;
                        });
                }

                // A profile with neither a legacy nor a seat-based license ends here with false,
                // since the legacy check already set LicenseAvailable to false.
                return LicenseAvailable == true;
            }
            catch (Exception)
            {
                // Any failure while reading the profile or checking licenses denies sign-in
                // without a message.
                return false;
            }
        }

        /// <summary>
        /// Marks the configuration as an SSO sign-in before the attempt, then requires both the SSO
        /// flow and the access check to succeed.
        /// </summary>
        private bool AuthSSO(string env, string ssoUrl, string userLogin)
        {
            try
            {
                configuration.SSOSignIn = true;
                if (!AuthorizeWithSSO(vm.Api, env, ssoUrl, userLogin))
                {
                    UIHelper.ShowMessage(vm.GetContainerWindowHandle(), Resources.InvalidSSOError, "Authorization Error", EMessageBoxIcon.Error, null, false);
                    return false;
                }

                return CheckIfAccessAllowed(vm.Api);
            }
            catch (APILicenseException)
            {
                UIHelper.ShowLicenseError(vm.GetContainerWindowHandle(), GetTrialLink(), "[SelsaRix]: License Required", null);
            }
            catch (APITooManyFaileldLoginAttempts ex)
            {
                UIHelper.ShowMessage(vm.GetContainerWindowHandle(), ex.Message, "Authorization Error", EMessageBoxIcon.Exclamation);
            }
            catch (Exception)
            {
                UIHelper.ShowMessage(vm.GetContainerWindowHandle(),
                    Resources.msg_SSOAuthFailed, 
                    "Authorization Error", EMessageBoxIcon.Error, null, false);
            }

            return false;
        }

        /// <summary>
        /// True only when the library confirms access; a denial shows the access-denied message
        /// with a support contact, and an exception returns false silently.
        /// </summary>
        private bool CheckIfAccessAllowed(SelsaRixWebService api)
        {
            try
            {
                if (!GarmeTia.Utils.CheckIfAccessAllowed(api))
                {
                    var emails = new List<Tuple<string, string>>()
                    {
                        new Tuple<string, string>("support@vendor.example","support@vendor.example"),
                    }; 
                    UIHelper.ShowMessage(
                        vm.GetContainerWindowHandle(),
                        string.Format(Resources.messageAccessDenied, configuration.GetSourceProductName()),
                        Resources.captionAccessDenied, EMessageBoxIcon.Error, emails);

                    return false;
                }

                return true;
            }
            catch (Exception)
            {
                // ignored
            }

            return false;
        }

        /// <summary>
        /// Builds the trial sign-up address from the configured API URL; on any failure an empty
        /// string is passed to the license dialogs.
        /// </summary>
        private string GetTrialLink()
        {
            try
            {
                return GarmeTia.Utils.GetSelsaRixUrl(vm.Configuration.UrlApi, "/trial-sign-up");
            }
            catch (Exception)
            {
                // ignored
            }

            return string.Empty;
        }
    }
}
