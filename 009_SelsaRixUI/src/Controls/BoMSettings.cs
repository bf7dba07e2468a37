/*
 * Loads connection and BOM options from Configuration into the controls, signs the user in, and
 * writes the values back on save. FillFormData has to run first: it sets the login mode, fills the
 * fields, attaches the combo and checkbox handlers, starts a background update check and tries a
 * sign-in. Sign-in takes one of two branches, chosen by Configuration.SSOSignIn. One uses a user
 * name and password, with a dialog fallback when an ApiAuthenticationException is thrown. The
 * other uses SSO with a company id read from a login URL. The login mode is also held in the text
 * of lblSignInWithSso, which GetIfSsoIsUsed reads back. SaveFormData detaches the two handlers
 * that FillFormData attached.
 */
using SelsaRix.ConfigurationStore;
using SelsaRix.ConfigurationStore.Enums;
using SelsaRix.ConfigurationStore.Models;
using SelsaRix.GarmeTia;
using SelsaRix.GarmeTia.Enums;
using SelsaRix.GarmeTia.Models;
using SelsaRix.GarmeTia.Models.User;
using SelsaRix.UI.Forms;
using SelsaRix.UI.Properties;
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace SelsaRix.UI.Controls
{
    public partial class BoMSettings : BaseControl
    {
        /// <summary>
        /// True while an SSO sign-in is running. A second CheckSelsaRixAuthorization call in that
        /// time, such as one from a Validated event, returns false and does not start another SSO
        /// flow. The flag is reset on the success path, the failure path and in every catch of the
        /// SSO branch.
        /// </summary>
        private bool ssoLoginInProgress = false;
        public BoMSettings()
        {
            InitializeComponent();
        }

        public override void FillFormData()
        {
            // Runs before the fields are filled so the right set of login controls is already
            // visible.
            InitLoginArea();
            //fill url
            if (!string.IsNullOrEmpty(Configuration.UrlApi))
            {
                // The configured URL replaces the default text only when it is non-empty.
                this.txtSelsaRixURL.Text = Configuration.UrlApi;
            }
            // make equal toDebugMode field value
            this.txtSelsaRixURL.ReadOnly = !(1 == Configuration.DebugMode); 

            // fill user name and password
            if (!string.IsNullOrEmpty(Configuration.UserLogin))
            {
                this.txtUserName.Text = Configuration.UserLogin;
            }
            if (!string.IsNullOrEmpty(Configuration.UserPassword))
            {
                this.txtPassword.Text = Configuration.UserPassword;
            }
            if (!string.IsNullOrEmpty(Configuration.SsoUrl))
            {
                this.txtSsoUrl.Text = Configuration.SsoUrl;
            }

            // fill version
            this.lblVersion.Text = "v " + Utils.GetExtractorVersion();
            // fill heirarchy type
            var visible = GetControlVisibility(ConfigurationControls.BOMtype);
            // The BOM type controls are disabled, not hidden, when GetControlVisibility returns
            // false.
            cbBomType.Enabled = visible;
            lblBOMtype.Enabled = visible;

            // DisplayMember "Key" shows each name and ValueMember "Value" holds the EBOMType. The
            // selected item is the entry whose Value equals Configuration.BOMtype.
            var list = EnumHelper<EBOMType>.GetNamedValues().ToList();
            cbBomType.DisplayMember = "Key";
            cbBomType.ValueMember = "Value";
            cbBomType.DataSource = list;
            cbBomType.SelectedItem = list.FirstOrDefault(f => f.Value == Configuration.BOMtype);
            // The handler is attached only after DataSource and SelectedItem are set, so the
            // initial binding does not write into Configuration.
            cbBomType.SelectedValueChanged += onSelectedBOMTypeChanged;

            // This handler is attached before Checked is set, so the assignment below can call
            // SetSendThumbnailStatus. That only writes the same value back: with SendThumbnails
            // false, Checked becomes true and !Checked gives false again.
            cbSendThumbnails.CheckedChanged += onCheckedChanged;
            var showControl = GetControlVisibility(ConfigurationControls.SendImages);
            cbSendThumbnails.Visible = showControl;
            // The checkbox reads "Do Not Send Images", so its state is the inverse of
            // SendThumbnails.
            cbSendThumbnails.Checked = !Configuration.SendThumbnails;

            // The panel stays shown when either the BOM type controls or the thumbnail checkbox
            // are in use.
            grBomType.Enabled = grBomType.Visible = showControl || visible;

            // Runs on a thread-pool thread and is not awaited. Any UI change is marshalled back
            // inside ChekForPluginUpdates.
            Task.Run(ChekForPluginUpdates);            

            // Tries a sign-in with the values just filled in. The result is discarded; problems
            // show up in errorProvider1 or in message boxes.
            CheckSelsaRixAuthorization();
        }

        public override bool SaveFormData()
        {
            // The URL is checked for the https prefix before authorization. If either check fails,
            // false is returned and nothing is written to Configuration.
            var url = txtSelsaRixURL.Text.Trim();
            if (!Utils.CheckHTTPSURL(txtSelsaRixURL.Text.Trim()))
            {
                ShowValidationErrorMessage(lblUserName.Text, "Please check, it must begin from the 'https://' prefix");
                return false;
            }
            // errMsg is non-null only on the errorProvider paths and the final password-branch
            // catch. Paths that already showed a message box leave it null, so no second box
            // appears.
            if (!CheckSelsaRixAuthorization(out var errMsg)) //show validation error
            {
                if (errMsg != null)
                    UIHelper.ShowErrorMessage(errMsg,"Validation error", showTechSupportLabel: false, returnFromInvoke: true);
                return false;
            }
            // The toggle label and Configuration.SSOSignIn are set together in
            // lblSignInWithSso_Click, so both should give the same mode here.
            Configuration.SSOSignIn = GetIfSsoIsUsed();
            Configuration.UrlApi = url;
            // In SSO mode the login comes from Api.Login, set by a successful SSO sign-in, and the
            // stored password is cleared.
            Configuration.UserLogin = !Configuration.SSOSignIn ? txtUserName.Text.Trim() : Api.Login;
            Configuration.UserPassword = !Configuration.SSOSignIn ? txtPassword.Text.Trim() : String.Empty;
            Configuration.SsoUrl = txtSsoUrl.Text.Trim();
            SetConfigBomType();
            SetSendThumbnailStatus();

            // Each FillFormData call attaches these handlers once, and this removes one attachment
            // of each. Later combo or checkbox changes stop writing into Configuration until
            // FillFormData runs again.
            cbBomType.SelectedValueChanged -= onSelectedBOMTypeChanged;
            cbSendThumbnails.CheckedChanged -= onCheckedChanged;

            OnConfigChanged?.Invoke(Configuration);
            return true;
        }

        /// <summary>
        /// Overload that drops the message, used on load and by the Validated handlers.
        /// </summary>
        private bool CheckSelsaRixAuthorization()
        {
            return CheckSelsaRixAuthorization(out _);
        }

        /// <summary>
        /// Clears old label errors, checks the fields required by the current mode, then signs in
        /// through the SSO branch or the password branch.
        /// </summary>
        private bool CheckSelsaRixAuthorization(out string errMsg)
        {
            errMsg = null;

            errorProvider1.SetError(lblUserName, errMsg);
            errorProvider1.SetError(lblPassword, errMsg);

            // In SSO mode only the SSO URL field is required; the user name and password checks
            // below are skipped.
            if (Configuration.SSOSignIn && string.IsNullOrEmpty(this.txtSsoUrl.Text))
            {
                errMsg = "URL is not set.";
                errorProvider1.SetError(lblSsoUrl, errMsg);
                return false;
            }

            // This check is skipped in SSO mode, where txtUserName is hidden.
            if (string.IsNullOrWhiteSpace(this.txtUserName.Text) && (!Configuration.SSOSignIn))
            {
                errMsg = "Username is not set.";
                errorProvider1.SetError(lblUserName, errMsg);
                return false;
            }
            errorProvider1.SetError(lblUserName, "");

            if (string.IsNullOrWhiteSpace(this.txtPassword.Text) && (!Configuration.SSOSignIn))
            {
                errMsg = "Password is not set.";
                errorProvider1.SetError(lblPassword, errMsg);
                return false;
            }

            var url = this.txtSelsaRixURL.Text.Trim();
            var login = this.txtUserName.Text.Trim();
            var pass = this.txtPassword.Text.Trim();

            if (Configuration.SSOSignIn && ssoLoginInProgress)
                return false;
            if (Configuration.SSOSignIn)
            {
                ssoLoginInProgress = true;
                // SSO uses a new service object with empty credentials. The shared Api is replaced
                // by it only after a successful sign-in and access check.
                var api = new GarmeTia.SelsaRixWebService(string.Empty, string.Empty, url);

                try
                {
                    var environment = url;
                    // AuthorizeWithSSO returns false without contacting the service when no
                    // company id can be read from the SSO URL.
                    if (AuthorizeWithSSO(api, environment, this.txtSsoUrl.Text))
                    {
                        ssoLoginInProgress = false;
                        if (!CheckIfAccessAllowed(api))
                        {
                            return false;
                        }
                        // On success, the resolved login is shown in the disabled SSO user name
                        // box. Then the settings are stored and the listeners are notified.
                        txtSsoUserName.Text = api.Login;
                        Configuration.SsoUrl = this.txtSsoUrl.Text;
                        Configuration.SSOSignIn = true;
                        Configuration.UrlApi = url;
                        Configuration.UserLogin = api.Login;
                        Configuration.UserPassword = api.Password;
                        Api = api;
                        setter?.Invoke(api);
                        OnConfigChanged?.Invoke(Configuration);
                        RefreshAllControls?.Invoke();
                        LoginChanged?.Invoke();
                        return true;
                    }
                    else
                    {
                        ssoLoginInProgress = false;
                        UIHelper.ShowErrorMessage("Failed to authorize", "Authorization Error", showTechSupportLabel: true, returnFromInvoke: true);
                        return false;
                    }
                }
                catch (APILicenseException)
                {
                    ssoLoginInProgress = false;
                    var productName = ConfigurationHelper.GetSourceProductName(Configuration);
                    // The license dialog is shown only while the parent form is visible; otherwise
                    // the method just returns false.
                    if (ParentForm.Visible)
                    {
                        var str = GetSelsaRixUrl("/trial-sign-up");
                        UIHelper.ShowLicenseError(ParentForm, str, "[SelsaRix]: License Required");
                    }
                    return false;
                }
                catch (APIException)
                {
                    ssoLoginInProgress = false;
                    UIHelper.ShowErrorMessage("Failed to login using SSO URL provided. Most probably entered URL is not correct.\n\nPlease, make sure that SSO URL is correct and try again.", "Authorization failure", showTechSupportLabel: true, returnFromInvoke: true);
                    return false;
                }
                catch (Exception ex)
                {
                    ssoLoginInProgress = false;
                    UIHelper.ShowErrorMessage(ex.Message + "\n" + ex.Message, "Authorization Error", showTechSupportLabel: true, returnFromInvoke: true);
                    return false;
                }
            }
            else
            {


                // The password branch works on the shared Api instance rather than a new one.
                try
                {
                    // The client description has the form "Name: <CAD system display name>,
                    // Version: <extractor version>".
                    var res = Api.Authorize(login, pass, url
                        , $"Name: {ConfigurationHelper.GetCadSystemDisplayName(Configuration)}" +
                        $", Version: {Utils.GetExtractorVersion()}");

                    var user = Api.GetUserProfileInfo();
                    if (!CheckIfAccessAllowed(Api))
                    {
                        return false;
                    }

                    // Only the first license is examined. If it is DESIGN_TEAM_LICENSE and it is
                    // the only license, sign-in is refused and the license dialog is shown. With
                    // two or more licenses it goes on.
                    string license = user?.Licenses?.FirstOrDefault();
                    if (!string.IsNullOrEmpty(license) 
                        && license.Equals("DESIGN_TEAM_LICENSE", StringComparison.InvariantCultureIgnoreCase)
                        && user != null)
                    {
                        if (user.Licenses?.Count == 1)
                        {
                            var str = GetSelsaRixUrl("/trial-sign-up");
                            UIHelper.ShowLicenseError(ParentForm, str, "[SelsaRix]: License Required");
                            return false;
                        }
                    }

                    //save only string
                    bool changed = !string.Equals(login, Configuration.UserLogin, StringComparison.InvariantCultureIgnoreCase); //strings are same ?

                    // Configuration is written only when the login differs from the stored one,
                    // ignoring case. Typing "User@x" when "user@x" is stored counts as unchanged,
                    // and a new password or URL with the same login is not written here.
                    if (res && changed)
                    {
                        Configuration.UrlApi = url;
                        Configuration.UserLogin = login;
                        Configuration.UserPassword = pass;
                        RefreshAllControls?.Invoke();
                        // SaveFormData calls this method again and signs in again.
                        // Configuration.UserLogin now equals the login, so changed is false on
                        // that pass and the recursion stops after one level.
                        SaveFormData();
                    }
                    LoginChanged?.Invoke();
                    return true;
                }
                catch (APILicenseException)
                {
                    var productName = ConfigurationHelper.GetSourceProductName(Configuration);
                    if (ParentForm.Visible)
                    {
                        var str = GetSelsaRixUrl("/trial-sign-up");
                        UIHelper.ShowLicenseError(ParentForm, str, "[SelsaRix]: License Required");
                    }
                    return false;
                }
                catch (Exception ex)
                {
                    // Captures the URL and login for the local MFAFunc below.
                    var ui = new { url, login };

                    // Any exception other than ApiAuthenticationException is reported as a wrong
                    // login or password. An ApiAuthenticationException starts the dialog-based
                    // flow below instead.
                    if (!(ex is ApiAuthenticationException authenticationContent))
                    {
                        UIHelper.ShowErrorMessage(Resources.msg_IncorrectLoginOrPassword,
                            "Authorization Error",
                            showTechSupportLabel: false,
                            returnFromInvoke: true);
                        return false;
                    }

                    try
                    {


                        // show authorization form
                        bool MFAFunc()
                        {

                            // The dialog opens at the app URL derived from the API URL. When it
                            // receives the token JSON, the token is stored on Api with an expiry
                            // of now plus expires_in seconds, so 3600 gives one hour from now.
                            var appUrl = Utils.GetAppUrlByApiUrl(ui.url);
                            var authForm = new AuthorizationForm(ui.login, appUrl, authenticationContent);
                            authForm.OnHttpRequestReceived += (sender, args) =>
                            {
                                var accessTokenInfo = JsonConvert.DeserializeObject<AccessTokenInfo>(args.TokenJson);
                                var tokenExpiryDate = DateTime.Now.AddSeconds(accessTokenInfo.expires_in);
                                Api.SetTokenData(accessTokenInfo.access_token, tokenExpiryDate, accessTokenInfo.refresh_token);
                            };
                            var dialogResult = authForm.ShowDialog();
                            // Only DialogResult.Yes counts as success; every other result returns
                            // false.
                            if (dialogResult != DialogResult.Cancel && dialogResult == DialogResult.Yes)
                                return true;
                            return false;
                        }



                        // MFAFunc is passed as the callback that shows the authorization dialog.
                        bool res = Utils.AuthorizeWithMfa(Api, url, login, pass, MFAFunc, authenticationContent, true);
                        if (res)
                        {
                            // The access check runs only after a successful sign-in. A false res
                            // skips it and falls through to return false.
                            if (!CheckIfAccessAllowed(Api))
                            {
                                return false;
                            }
                        }

                        //save only string
                        bool changed = !string.Equals(login, Configuration.UserLogin, StringComparison.InvariantCultureIgnoreCase); //strings are same ?


                        if (res && changed)
                        {
                            Configuration.UrlApi = url;
                            Configuration.UserLogin = login;
                            Configuration.UserPassword = pass;
                            RefreshAllControls?.Invoke();
                            SaveFormData();
                        }
                        LoginChanged?.Invoke();
                        return res;
                    }
                    catch (APILicenseException)
                    {
                        var productName = ConfigurationHelper.GetSourceProductName(Configuration);
                        if (ParentForm.Visible)
                        {
                            var str = GetSelsaRixUrl("/trial-sign-up");
                            UIHelper.ShowLicenseError(ParentForm, str, "[SelsaRix]: License Required");     
                        }
                        return false;
                    }
                    catch (Exception)
                    {
                        // ex here is the outer exception, the ApiAuthenticationException, so
                        // SaveFormData shows its message. The labels get mismatch hints.
                        errMsg = ex.Message;
                        errorProvider1.SetError(lblUserName, "The login does not match password. Please try again.");
                        errorProvider1.SetError(lblPassword, "The password does not match login. Please try again.");
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// Shows an access-denied message naming the CAD system when access is refused. Any
        /// exception from the check returns false without a message.
        /// </summary>
        private bool CheckIfAccessAllowed(SelsaRixWebService api)
        {
            try
            {
                if (!Utils.CheckIfAccessAllowed(api))
                {
                    UIHelper.ShowMessage(null, string.Format(Resources.messageAccessDenied, ConfigurationHelper.GetCadSystemDisplayName(Configuration)), Resources.captionAccessDenied, EMessageBoxIcon.Error);
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {

            }
            return false;
        }

        /// <summary>
        /// Asks the service for plugin info for this CAD system. It returns early when the version
        /// is empty or the source product is Altium or Inventor. Any failure, including a version
        /// string that Version cannot parse, ends the check silently.
        /// </summary>
        private void ChekForPluginUpdates()
        {
            try
            {
                var cadSystem = ConfigurationHelper.GetCadSystemName(Configuration);
                var res = Api.GetPluginInfo(cadSystem);
                if (string.IsNullOrEmpty(res?.Version) || res.SourceProduct.Equals("Altium") || res.SourceProduct.Equals("Inventor"))
                {
                    return;
                }
                var currentVersions = Assembly.GetExecutingAssembly().GetName().Version;
                if (new Version(res.Version) > currentVersions)
                {
                    if (this.InvokeRequired)
                    {
                        this.Invoke(new Action( ()=>
                        {
                            // The download link is kept in Tag for lblUpdateLink_Click to read.
                            lblUpdateLink.Tag = res.DownloadLink;
                            lblUpdateLink.Visible = true;
                        }));
                    }
                    else
                    {
                        lblUpdateLink.Tag = res.DownloadLink;
                        lblUpdateLink.Visible = true;
                    }
                }
            }
            catch(Exception ex) 
            {
            }
        }

        /// <summary>
        /// Leaving any login field re-runs the full check, so each field exit can trigger a network
        /// sign-in or an SSO dialog.
        /// </summary>
        private void txtSsoUrl_Validated(object sender, EventArgs e)
        {
            CheckSelsaRixAuthorization();
        }

        private void txtUserName_Validated(object sender, EventArgs e)
        {
            CheckSelsaRixAuthorization();
        }

        private void txtPassword_Validated(object sender, EventArgs e)
        {
            CheckSelsaRixAuthorization();
        }

        private string GetSelsaRixUrl(params string[] querry)
        {
            var baseUrl = new StringBuilder(txtSelsaRixURL.Text);

            // Change API to BoM
            baseUrl.Replace("://api", "://bom");

            for (int i = 0; i < querry.Length; i++)
                baseUrl.Append(querry[i]);

            return baseUrl.ToString();
        }

        private void lblCreateAccount_Click(object sender, EventArgs e)
        {
            var cadSystem = ConfigurationHelper.GetCadSystemName(Configuration);
            // The CAD system name is URL-encoded before being appended as the query value.
            var openUrl = GetSelsaRixUrl("/sign-up?cadSystem=", Utils.UrlEncode(cadSystem));
            // UseShellExecute lets the URL open in the default browser. Disposing the Process
            // object afterwards only releases the handle.
            using (var process = new System.Diagnostics.Process())
            {
                process.StartInfo = new System.Diagnostics.ProcessStartInfo(openUrl);
                process.StartInfo.UseShellExecute = true;
                process.Start();
            }
        }

        /// <summary>
        /// The label text names the mode a click switches to, and the click swaps the two sets of
        /// login controls. Configuration.SSOSignIn changes at once, before any save, so the next
        /// authorization check already uses the new mode.
        /// </summary>
        private void lblSignInWithSso_Click(object sender, EventArgs e)
        {
            if (lblSignInWithSso.Text.Equals("Sign-In with SSO"))
            {
                Configuration.SSOSignIn = true;
                lblSignInWithSso.Text = "Sign-In with Login/Password";
                lblUserName.Visible = false;
                lblPassword.Visible = false;
                txtUserName.Visible = false;
                txtPassword.Visible = false;
                lblSsoUrl.Visible = true;
                txtSsoUrl.Visible = true;
                lblSsoUserName.Visible = true;
                txtSsoUserName.Visible = true;
            }
            else
            {
                Configuration.SSOSignIn = false;
                lblSignInWithSso.Text = "Sign-In with SSO";
                lblSsoUrl.Visible = false;
                txtSsoUrl.Visible = false;
                lblSsoUserName.Visible = false;
                txtSsoUserName.Visible = false;
                lblUserName.Visible = true;
                lblPassword.Visible = true;
                txtUserName.Visible = true;
                txtPassword.Visible = true;
            }
        }

        private void lblForgotPassword_Click(object sender, EventArgs e)
        {
            var userName = txtUserName.Text.Trim();
            // The typed user name is sent URL-encoded as the email query value.
            var openUrl = GetSelsaRixUrl("/password-recovery-request?email=", Utils.UrlEncode(userName));
            using (var process = new System.Diagnostics.Process())
            {
                process.StartInfo = new System.Diagnostics.ProcessStartInfo(openUrl);
                process.StartInfo.UseShellExecute = true;
                process.Start();
            }
        }

        private void lblUpdateLink_Click(object sender, EventArgs e)
        {
            // Tag is set only by ChekForPluginUpdates. Until then the cast yields null and the
            // click does nothing.
            var link = (string)lblUpdateLink.Tag;
            if (!string.IsNullOrEmpty(link))
            {
                using (var process = new System.Diagnostics.Process())
                {
                    process.StartInfo = new System.Diagnostics.ProcessStartInfo(link);
                    process.StartInfo.UseShellExecute = true;
                    process.Start();
                }
            }
        }

        private void onSelectedBOMTypeChanged(object sender, EventArgs e)
        {
            SetConfigBomType();
        }

        private void onCheckedChanged(object sender, EventArgs e)
        {
            SetSendThumbnailStatus();
        }

        private void SetConfigBomType()
        {
            // SelectedValue is null when nothing is selected, and the stored BOM type is then left
            // unchanged.
            if (cbBomType.SelectedValue != null)
            {
                Configuration.BOMtype = (EBOMType)cbBomType.SelectedValue;
            }
        }
        private void SetSendThumbnailStatus()
        {
            // Inverted because the checkbox means "do not send".
            Configuration.SendThumbnails = !cbSendThumbnails.Checked;
        }

        private bool AuthorizeWithSSO(SelsaRixWebService api, string environment, string loginUrl1)
        {
            var elements = loginUrl1.Split(new string[] { "company=" }, StringSplitOptions.RemoveEmptyEntries);
            if (elements.Length != 2)
            {
                return false;
            }
            var companyId = elements[1];
            return Utils.AuthorizeWithSso(api, environment, companyId, (IdentityProvider companyProvider) =>
            {
                // The full name of ConfigurationModel is removed from the runtime type name of
                // Configuration. If the runtime type is ConfigurationModel itself, applicationType
                // is empty.
                var applicationType = Configuration.GetType().ToString().Replace(typeof(ConfigurationModel).ToString(), string.Empty);
                //open web page of the authorization
                var authForm = new AuthorizationForm(companyProvider, (callback) => api.AuthorizeWithSso(companyProvider.SsoIdpId, callback, applicationType));

                // save auth response
                authForm.OnHttpRequestReceived += (sender, args) =>
                {
                    var accessTokenInfo = JsonConvert.DeserializeObject<AccessTokenInfo>(args.TokenJson);

                    var tokenExpiryDate = DateTime.Now.AddSeconds(accessTokenInfo.expires_in);

                    // The token is stored with the company id, then the API login is copied into
                    // Configuration and the stored password is set empty.
                    api.SetTokenData(accessTokenInfo.access_token, tokenExpiryDate, accessTokenInfo.refresh_token, companyId, true);

                    Configuration.UserLogin = api.Login;
                    Configuration.UserPassword = String.Empty;
                };

                var dialogResult = authForm.ShowDialog();
                // As in the password flow, only DialogResult.Yes counts as success.
                if (dialogResult != DialogResult.Cancel && dialogResult == DialogResult.Yes)
                    return true;
                return false;

            }, true);
        }

        private bool GetIfSsoIsUsed()
        {
            // The mode is read from the toggle label, ignoring case. "Sign-In with Login/Password"
            // is shown while SSO is the active mode.
            return lblSignInWithSso.Text.Equals("Sign-In with Login/Password", StringComparison.InvariantCultureIgnoreCase);
        }

        private void InitLoginArea()
        {
            // The label is set to the opposite text and the click handler then flips it back. The
            // final text, field visibility and Configuration.SSOSignIn therefore all match the
            // stored SSOSignIn value.
            if (Configuration.SSOSignIn)
            {
                lblSignInWithSso.Text = "Sign-In with SSO";
            }
            else
            {
                lblSignInWithSso.Text = "Sign-In with Login/Password";
            }
            //InitLoginArea
            lblSignInWithSso_Click(null, EventArgs.Empty);
        }

    }
}
