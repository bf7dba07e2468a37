using Microsoft.Win32;
using Newtonsoft.Json;
using SelsaRix.ConfigurationStore;
using SelsaRix.ConfigurationStore.Models;
using SelsaRix.Dashboard;
using SelsaRix.InternalLogger;
using SelsaRix.GarmeTia;
using SelsaRix.GarmeTia.Models;
using SelsaRix.Serializer;
using SelsaRix.Serializer.Model;
using SelsaRix.UI;
using SelsaRix.UI.Forms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Windows.Forms;

namespace SelsaRix.Importer.Helpers
{
    /// <summary>
    /// Static helpers shared by the importer for entity properties, license sessions, catalogs, the
    /// uploader service and sign-in.
    /// </summary>
    public class Utils
    {
        public static string GetDescriptionFromEntity(ICADEntity entity)
        {
            return GetPropertyValueFromEntity(entity, "Description");
        }

        /// <summary>
        /// Returns empty string for a null entity but null when the serializer context throws, so
        /// callers see two different "no part number" values.
        /// </summary>
        public static string GetPartNumberFromEntity(ICADEntity entity, SerializerContext serializerContext)
        {
            if (entity == null)
            {
                Log.Warn("Utils.GetPartNumberFromEntity(). Entity is null.");
                return string.Empty;
            }
            try
            {
                // Part number comes from the serializer context, not from an entity property.
                var partNumber = serializerContext.GetName(entity);
                Log.Info("Utils.GetPartNumberFromEntity(). Part number for entity '{0}' is '{1}'", entity.Name, partNumber);
                return partNumber;
            }
            catch(Exception ex)
            {
                Log.Warn("Utils.GetPartNumberFromEntity(). Failed to get part number for entity '{0}' with message: '{1}'", entity.Name, ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Get property's value from CADEntity by it's name
        /// </summary>
        /// <param name="entity">CADEntity that classified by it's properties</param>
        /// <param name="propertyName">Name of property</param>
        /// <returns>The value of property if it's found in properties of CADEntity. Otherwise, empty string would be returned.</returns>
        public static string GetPropertyValueFromEntity(ICADEntity entity, string propertyName)
        {
            if (entity == null)
            {
                Log.Warn("Utils.GetPropertyFromEntity(). Entity is null.");
                return string.Empty;
            }
           
            Log.Info("Utils.GetPropertyFromEntity(). Trying to get property from entity '{0}' with property name '{1}'", entity.Name, propertyName);
            // Property names match case-insensitively and the first match wins; a missing
            // property, null property list or null value all yield an empty string.
            var res = entity.Properties?.FirstOrDefault(p => string.Equals(p.Name, propertyName, StringComparison.OrdinalIgnoreCase)
            )?.Value?.ToString() ?? string.Empty;
            return res;
        }

        /// <summary>
        /// Handle license availability when activate license.
        /// In case the license is available, save user password to the actual config object.
        /// In case the license is not available, we need to remove the user password and the fpId property from actual config.
        /// </summary>
        /// <param name="licenseAvailable">Is license available or not</param>
        /// <param name="actualConfig">The actual configuration object which has been activated existing license session</param>
        /// <param name="tempConfig">The new temp configuration object which has been forcely activate license session</param>
        /// <param name="saveConfigChanges">An action will be invoked with saving actual config changes</param>
        public static void HandleLicenseActivation(bool licenseAvailable, ConfigurationModel actualConfig, ConfigurationModel tempConfig, Func<ConfigurationModel, bool> saveConfigChanges)
        {
            // Password, fpId and session flag are copied or cleared together so the saved config
            // never keeps a password without an active session.
            if (licenseAvailable)
            {
                // Save updated password to disk if the license was successfully activated
                actualConfig.UserPassword = tempConfig.UserPassword;
                actualConfig.FpId = tempConfig.FpId;
                actualConfig.LicenseSessionEnabled = tempConfig.LicenseSessionEnabled;
            }
            else
            {
                actualConfig.FpId = null;
                actualConfig.LicenseSessionEnabled = false;
                actualConfig.UserPassword = null;
            }
            // The boolean result of the save delegate is ignored.
            saveConfigChanges.Invoke(actualConfig);
        }

        /// <summary>
        /// Check whether Work management license is available or not.
        /// Return TRUE if the license is available
        /// Return FALSE if the license is not available
        /// </summary>
        /// <param name="configuration">Toolkit configuration</param>
        /// <returns>TRUE if the license is allocated</returns>
        public static bool IsWMLicenseAvailable(ConfigurationModel configuration)
        {
            try
            {
                // A missing config, missing api or any failure counts as available, so only a
                // seat-based profile can report the license as unavailable.
                if (configuration == null)
                {
                    return true;
                }
                var api = GarmeTia.Utils.GetApi(configuration, AuthFlowCallback);
                if (api == null)
                {
                    return true;
                }
                var profile = api.GetUserProfileInfo();
                if (GarmeTia.Utils.IsSeatBasedLicense(profile))
                {
                    return GarmeTia.Utils.IsPlmLicenseAvailable(profile);
                }
            }
            catch (Exception ex)
            {
                Log.Warn("Utils.IsWMLicenseAvailable(). Failed to determine availability of FM license: '{0}'", ex.Message);
            }
            return true;
        }

        /// <summary>
        /// Delete fpId from api and remove fpId from config
        /// </summary>
        /// <param name="configuration"></param>
        /// <param name="save"></param>
        public static void DeleteLicenseSession(ConfigurationModel configuration, Action<ConfigurationModel> save)
        {
            try
            {
                // Any exception from deletion or from saving is swallowed, so a failed delete
                // leaves the config unsaved without notice.
                GarmeTia.Utils.DeleteLicenseSession(GarmeTia.Utils.GetApi(configuration, AuthFlowCallback), configuration);
                save(configuration);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Check on catalogs.
        /// If catalogs from teamSettings are not listed in catalogs returned from API,
        /// show error message and return false.
        /// </summary>
        public static bool TeamSettingsCatalogExist(UIDashboard dashboard, ConfigurationModel teamSettings)
        {
            // Shows one warning listing every invalid catalog, comma-separated, before returning
            // false.
            var invalidCatalogs = GarmeTia.Utils.GetInvalidCatalogNames(dashboard.GetCatalogs(), teamSettings);
            if (invalidCatalogs.Any())
            {
                UIHelper.ShowWarningMessage(string.Format(SelsaRix.UI.Properties.Resources.msg_CatalogIsNotAvailable, string.Join(", ", invalidCatalogs)), 
                    SelsaRix.UI.Properties.Resources.msg_CatalogIsNotAvailableTitle, false);
                return false;
            }
            return true;            
        }

        /// <summary>
        /// Returns name of SelsaRix uploader service
        /// </summary>
        /// <returns></returns>
        public static string GetSelsaRixUploaderServiceName()
        {
            try
            {
                // Reads the logon account ("startname") of the background uploader Windows
                // service, not its display name; null if the service or value is absent.
                var service = new ManagementObject("Win32_Service.Name='SelsaRixBackgroundUploader'");
                var currentAccount = service["startname"];
                return currentAccount?.ToString();
            }
            catch(Exception ex)
            {
                Log.Error("Extractor.GetSelsaRixUploaderServiceName(). Failed to get name of uploader service with message " + ex.Message + ".");
            }
            return null;
        }

        /// <summary>
        /// Flaten root node and the whole tree
        /// </summary>
        public static List<ICADEntity> GetFlatHierarchy(ICADEntity root, bool includeRoot = true)
        {
            // A null root yields an empty list even when includeRoot is true.
            var flatList = new List<ICADEntity>();
            if (root == null)
            {
                return flatList;
            }
            if (includeRoot)
            {
                flatList.Add(root);
            }
            // Depth-first, pre-order: each child is followed immediately by its own descendants.
            GetFlatHierarchyHelper(root, flatList);
            return flatList;
        }

        /// <summary>
        /// Flaten the list item of root node
        /// </summary>
        public static List<ICADEntity> GetFirstLevelItems(ICADEntity root, bool includeRoot)
        {
            // Unlike GetFlatHierarchy, root is not null-checked and its Items must not be null.
            var flatList = new List<ICADEntity>();

            if (includeRoot)
            {
                flatList.Add(root);
            }

            foreach (var item in root.Items)
            {
                flatList.Add(item.Entity);
            }
            return flatList;
        }

        /// <summary>
        /// No cycle guard: an entity that contains itself recurses until the stack overflows.
        /// </summary>
        private static void GetFlatHierarchyHelper(ICADEntity root, List<ICADEntity> flatList)
        {
            if (root == null)
            {
                return;
            }
            if (root.Items == null || root.Items.Count() == 0)
            {
                return;
            }
            foreach (var item in root.Items)
            {
                // Shared sub-entities are added once per occurrence, so the list can hold
                // duplicates.
                flatList.Add(item.Entity);
                GetFlatHierarchyHelper(item.Entity, flatList);
            }
        }

        /// <summary>
        /// Shows a modal sign-in dialog; returns true only when the dialog ends with
        /// DialogResult.Yes.
        /// </summary>
        public static bool AuthFlowCallback(SelsaRixWebService api, ConfigurationModel configuration, object arg, ApiAuthenticationException authenticationContent)
        {
            AuthorizationForm authForm;
            if (arg is IdentityProvider provider)
            {
                // temp solution: split company, we could create new api object
                //  just for authentication, configuration parameter is from sdk
                //  root project, and it probably doesn't contain Url and Company
                //  parameters for enterprise authentication. We need to update
                //  sdk here, but it's more complex than update sdk on Cloud side. 
                var strs = configuration.SsoUrl.Split(new[] { "company=" }, StringSplitOptions.RemoveEmptyEntries);
                if (strs.Length != 2)
                {
                    return false;
                }
                string companyId = strs[1];
                // Derives the application type as the concrete configuration type's full name with
                // the base ConfigurationModel name removed.
                string applicationType = configuration.GetType().ToString().Replace(typeof(ConfigurationModel).ToString(), string.Empty);
                authForm = new AuthorizationForm(provider, callback => api.AuthorizeWithSso(provider.SsoIdpId, callback, applicationType));
                authForm.OnHttpRequestReceived += (s, args) =>
                {
                    // invoke when enterprise user logins through the web page 
                    // redirected back to our vault.
                    // login with SpfAccessInfoAppcloction will receive 
                    // Username, Nonce, Claims, CallBackUrl, logics are 
                    // covered in RequestBody class. 
                    // args.TokenJson also contains these information,
                    // this is compatible with current webpage, might be removed in
                    // the future

                    var spfAccessInfo = JsonConvert.DeserializeObject<AccessTokenInfo>(args.TokenJson);
                    // Expiry is computed in local time from expires_in seconds at the moment the
                    // token arrives.
                    var expireTime = DateTime.Now.AddSeconds(spfAccessInfo.expires_in);

                    api.SetTokenData(spfAccessInfo.access_token, expireTime, spfAccessInfo.refresh_token, companyId, true);

                    configuration.UserLogin = api.Login;
                    // SSO sign-in stores no password; the login is taken from the api after the
                    // token is set.
                    configuration.UserPassword = string.Empty;

                };
            }
            else
            {
                var appUrl = GarmeTia.Utils.GetAppUrlByApiUrl(configuration.UrlApi);
                authForm = new AuthorizationForm(configuration.UserLogin, appUrl, authenticationContent);
                authForm.OnHttpRequestReceived += (sender, args) =>
                {
                    var spfAccessInfo = JsonConvert.DeserializeObject<AccessTokenInfo>(args.TokenJson);
                    var expireTime = DateTime.Now.AddSeconds(spfAccessInfo.expires_in);
                    // Non-SSO tokens are stored without a company id.
                    api.SetTokenData(spfAccessInfo.access_token, expireTime, spfAccessInfo.refresh_token, null, false);
                };
            }

            // Only Yes is success; Cancel and every other result return false.
            switch (authForm.ShowDialog())
            {
                case DialogResult.Cancel:
                    return false;

                case DialogResult.Yes:
                    return true; 

                default:
                    return false;
            }
        }
    }
}
