/*
 * Wraps the service's design-related REST endpoints. Each call first makes sure a token exists,
 * builds a URL from a resource base plus a query string that carries the token, and passes the
 * RestRequest from InitRequest to ExecuteRequest for deserialisation. GetDesignProjectId links
 * local and server state: it reads the per-user folder map from a settings JSON near the
 * configuration, asks GetFilteredCustomObjects for server documents with the same file name, and
 * matches their rows against the local path. The two warning methods turn the tuple from the other
 * ShowConflictWarning overload into message text. ChangeLockState and GetAutodesk2LeggedToken send
 * JSON bodies, and the latter briefly replaces the shared BaseURL.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using SelsaRix.InternalLogger;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SelsaRix.ConfigurationStore.Models;
using SelsaRix.GarmeTia.Properties;
using RestSharp;
using RestSharp.Authenticators;

namespace SelsaRix.GarmeTia
{
    public partial class SelsaRixWebService
    {
        /// <summary>
        /// Returns the server documents whose file name matches fileName; with onlyDesign the query
        /// is narrowed to design documents. The list comes straight from ExecuteRequest, and
        /// GetDesignProjectId later filters it by project id.
        /// </summary>
        public List<Models.SelsaRixDocument.SelsaRixDocument> GetFilteredCustomObjects(string fileName, bool onlyDesign = true)
        {
            Log.Debug($"SelsaRixWebService. GetFilteredCustomObjects(). Start");
            // The token is fetched lazily on first use. If GetToken still leaves it empty, the
            // call stops with ArgumentNullException instead of sending a request without a token.
            // Every public request method in this file repeats this guard.
            if (String.IsNullOrEmpty(Token))
                GetToken();                                                      
            if (String.IsNullOrEmpty(Token))
                throw new ArgumentNullException("token");

            // The file name goes through Utils.UrlEncode so that characters such as spaces or
            // ampersands don't break the query string.
            StringBuilder builder = new StringBuilder(Resources.API_v1_GetCustomObject).AppendFormat("/design/find?fileName=" + Utils.UrlEncode(fileName) + "&token=" + Token);
            var isDesign = true;
            // A bool formats as "True", so the query ends with &isDesign=True. When onlyDesign is
            // false the parameter is left out entirely rather than sent as False.
            if (onlyDesign)
                builder.AppendFormat("&isDesign={0}", isDesign);

            RestRequest request = InitRequest(builder.ToString());
            var result = ExecuteRequest<List<Models.SelsaRixDocument.SelsaRixDocument>>(request);
            return result;
        }

        public string GetDesignRootId(string projectId)
        {
            Log.Debug($"SelsaRixWebService. GetDesignRootId(). Start");
            if (String.IsNullOrEmpty(Token))
                GetToken();
            if (String.IsNullOrEmpty(Token))
                throw new ArgumentNullException("token");

            // The project id is placed in the query as given, and ExecuteRequest is called with
            // two extra arguments that differ from the other getters; the result is returned as a
            // plain string id.
            StringBuilder builder = new StringBuilder(Resources.API_v1_GetGraphCustomObject).AppendFormat("/design-root?documentId=" + projectId + "&token=" + Token);
            RestRequest request = InitRequest(builder.ToString());
            var customObjectId = ExecuteRequest<string>(request, null, true);
            return customObjectId;
        }

        public Models.CustomObject.DesignTreeModel GetDesignTreeModel(string customObjectId = null)
        {
            Log.Debug($"SelsaRixWebService. GetDesignTreeModel(). Start");
            if (String.IsNullOrEmpty(Token))
                GetToken();
            if (String.IsNullOrEmpty(Token))
                throw new ArgumentNullException("token");

            // Without an id, only the token is sent; a non-empty customObjectId is added as
            // rootDocumentId.
            StringBuilder builder = new StringBuilder(Resources.API_v1_GetDesignTreeView).AppendFormat("?token=" + Token);
            if (!string.IsNullOrEmpty(customObjectId))
                builder.AppendFormat("&rootDocumentId={0}", customObjectId);
            RestRequest request = InitRequest(builder.ToString());

            // Unlike the other getters, failures here are logged and swallowed. Callers get a
            // model with an empty Documents list, so they can iterate it without a null check but
            // can't tell an error from an empty tree.
            try
            {
                var result = ExecuteRequest<Models.CustomObject.DesignTreeModel>(request);
                return result;
            }
            catch (Exception e)
            {
                Log.Error(e, "SelsaRixWebService. GetDesignTreeModel(). Failed to get design tree model for custom object '{0}'.", customObjectId);
                return new Models.CustomObject.DesignTreeModel { Documents = new List<Models.CustomObject.DesignTreeDocument>() };
            }
        }

        public List<Models.SelsaRixGraph.GraphNode> GetAllGraphCustomObjects(bool onlyDesign = true)
        {
            Log.Debug($"SelsaRixWebService. GetAllGraphCustomObjects(). Start");
            if (String.IsNullOrEmpty(Token))
                GetToken();
            if (String.IsNullOrEmpty(Token))
                throw new ArgumentNullException("token");

            StringBuilder builder =
                new StringBuilder(Resources.API_v1_GetGraphCustomObjects).AppendFormat("?token=" + Token);

            // As in GetFilteredCustomObjects, isDesign=True is appended only when onlyDesign is
            // set.
            if (onlyDesign)
                builder.AppendFormat("&isDesign={0}", onlyDesign);

            RestRequest request = InitRequest(builder.ToString());
            var result = ExecuteRequest<List<Models.SelsaRixGraph.GraphNode>>(request);
            return result;
        }

        public List<Models.CustomObject.LockStatusDesign> GetAllLockStatuses(bool onlyDesign = true)
        {
            Log.Debug(string.Format($"SelsaRixWebService. GetAllLockStatuses(). Start"));
            if (String.IsNullOrEmpty(Token))
                GetToken();
            if (String.IsNullOrEmpty(Token))
                throw new ArgumentNullException("token");

            // Lock statuses come from a /lockstatus sub-path of the custom-objects resource,
            // optionally limited to design documents.
            StringBuilder builder =
                new StringBuilder(Resources.API_v1_GetCustomObjects).AppendFormat("/lockstatus?token=" + Token);
            if (onlyDesign)
                builder.AppendFormat("&isDesign={0}", onlyDesign);

            RestRequest request = InitRequest(builder.ToString());
            var result = ExecuteRequest<List<Models.CustomObject.LockStatusDesign>>(request);
            return result;
        }

        public Models.SelsaRixDocument.SelsaRixDocument GetCustomObject(string customObjectId, bool saveExceptionId = false)
        {
            Log.Debug($"SelsaRixWebService. GetCustomObject(). Start");
            if (String.IsNullOrEmpty(Token))
                GetToken();
            if (String.IsNullOrEmpty(Token))
                throw new ArgumentNullException("token");

            StringBuilder builder = new StringBuilder(Resources.API_v1_GetCustomObject).AppendFormat("/" + customObjectId + "?token=" + Token);
            RestRequest request = InitRequest(builder.ToString());
            // With saveExceptionId set, a key built from the id is handed to ExecuteRequest (id 42
            // gives GetCustomObject_42); otherwise an empty string is passed.
            var result = ExecuteRequest<Models.SelsaRixDocument.SelsaRixDocument>(request, saveExceptionId: saveExceptionId ? $"GetCustomObject_{customObjectId}" : string.Empty);
            return result;
        }

        public Models.SelsaRixDocument.SelsaRixDocument GetCustomObjectItemVersions(string customObjectId, string itemId, string itemSourceId)
        {
            Log.Debug($"SelsaRixWebService. GetCustomObjectItemVersions(). Start");
            if (String.IsNullOrEmpty(Token))
                GetToken();
            if (String.IsNullOrEmpty(Token))
                throw new ArgumentNullException("token");

            // The item and source ids are URL-encoded, while customObjectId is inserted into the
            // path as given. This is a GET on the merged revisions of one item.
            StringBuilder builder = new StringBuilder(Resources.API_v1_GetCustomObject).AppendFormat("/" + customObjectId + "/revisions/item/merged?itemId=" + Utils.UrlEncode(itemId) + "&itemSourceId=" + Utils.UrlEncode(itemSourceId) + "&token=" + Token);
            RestRequest request = InitRequest(builder.ToString());
            var result = ExecuteRequest<Models.SelsaRixDocument.SelsaRixDocument>(request);
            return result;
        }
        public Models.SelsaRixDocument.SelsaRixDocument CreateCustomObjectItemVersion(string customObjectId, string itemId, string itemSourceId)
        {
            Log.Debug($"SelsaRixWebService. CreateCustomObjectItemVersion(). Start");
            if (String.IsNullOrEmpty(Token))
                GetToken();
            if (String.IsNullOrEmpty(Token))
                throw new ArgumentNullException("token");

            // Same item and source parameters as GetCustomObjectItemVersions, but a POST to
            // /revision/item, returning the document the server sends back.
            StringBuilder builder = new StringBuilder(Resources.API_v1_GetCustomObject).AppendFormat("/" + customObjectId + "/revision/item?itemId=" + Utils.UrlEncode(itemId) + "&itemSourceId=" + Utils.UrlEncode(itemSourceId) + "&token=" + Token);
            RestRequest request = InitRequest(builder.ToString(), Method.POST);
            var result = ExecuteRequest<Models.SelsaRixDocument.SelsaRixDocument>(request);
            return result;
        }
        public DocumentContainer GetCustomObjectMetadata(string customObjectId)
        {
            Log.Debug($"SelsaRixWebService. CreateCustomObjectItemVersion(). Start");
            if (String.IsNullOrEmpty(Token))
                GetToken();
            if (String.IsNullOrEmpty(Token))
                throw new ArgumentNullException("token");

            // Fetches the metadata of one custom object and deserialises it into a
            // DocumentContainer.
            StringBuilder builder = new StringBuilder(Resources.API_v1_GetCustomObject).AppendFormat("/" + customObjectId + "/metadata?&token=" + Token);
            RestRequest request = InitRequest(builder.ToString());
            var result = ExecuteRequest<DocumentContainer>(request);
            return result;
        }

        public Models.CustomObject.DesignSettings GetDesignSettings()
        {
            Log.Debug($"SelsaRixWebService. GetDesignSettings(). Start");
            if (String.IsNullOrEmpty(Token))
                GetToken();
            if (String.IsNullOrEmpty(Token))
                throw new ArgumentNullException("token");

            // The settings come from a fixed /design/settings path; only the token varies.
            var designProjectInfoForHeaderUsages = new StringBuilder(Resources.API_v1_GetCustomObject).AppendFormat("/design/settings?token=" + Token);
            RestRequest request = InitRequest(designProjectInfoForHeaderUsages.ToString());
            var designProjectSettings = ExecuteRequest<Models.CustomObject.DesignSettings>(request);
            return designProjectSettings;
        }

        /// <summary>
        /// Obtains an access token from a different host. The host is picked by whether the current
        /// base URL contains apidev or apistage, falling back to a third host, and the service
        /// token is sent as a query parameter.
        /// </summary>
        public Models.AccessTokenInfo GetAutodesk2LeggedToken()
        {
            Log.Debug("SelsaRixWebService. GetAutodesk2LeggedToken(). Start");
            if (String.IsNullOrEmpty(Token))
                GetToken();
            if (String.IsNullOrEmpty(Token))
                throw new ArgumentNullException("token");

            // BaseURL is instance state, so the original value is kept and put back in finally,
            // even when the request throws, so that later calls on this instance use the usual
            // host again.
            var originalBaseUrl = BaseURL;
            try
            {
                if(originalBaseUrl.Contains("apidev"))
                    BaseURL = "https://fusiondev.example";
                else if(originalBaseUrl.Contains("apistage"))
                    BaseURL = "https://fusionstage.example";
                else
                    BaseURL = "https://fusion.example";

                StringBuilder builder = new StringBuilder("/api/selsarix/autodesk/viewer/token?selsarixToken=" + Token);
                RestRequest request = InitRequest(builder.ToString(), Method.POST);
                // The body is a JSON object with a scopes array of four data and bucket
                // permissions.
                request.AddParameter("application/json", Utils.ToJSON(new { scopes = new[] { "data:read", "data:write", "bucket:create","bucket:read" } }), ParameterType.RequestBody);
                return ExecuteRequest<Models.AccessTokenInfo>(request);
            }
            catch (Exception ex)
            {
                // Errors are only logged. Control then falls through to the default return, so
                // callers get the type's default value instead of an exception.
                Log.Error("SelsaRixWebService. GetAutodesk2LeggedToken(). Exception: " + ex.Message);
            }
            finally
            {
                BaseURL = originalBaseUrl;
            }

            return default(Models.AccessTokenInfo);
        }
        /// <summary>
        /// Produces the warning text shown before saving. The out overload decides whether there is
        /// a conflict and supplies a tuple (folder name, lock owner, reason); this method only maps
        /// the reason to a message. It returns false with an empty message when no conflict is
        /// reported or the reason is Invalid or unrecognised.
        /// </summary>
        public bool ShowConflictWarning(string filePath, string configurationPath, string userName, out string warningMessage)
        {
            Log.Info($"SelsaRixWebService. ShowConflictWarning(). Started. filePath: {filePath}; configurationPath: {configurationPath}; userName: {userName}");

            warningMessage = string.Empty;

            if (!ShowConflictWarning(filePath, configurationPath, userName, out Tuple<string, string, Enums.ConflictReason> conflictInfo))
                return false;

            // Item1 fills the Design Folder name in each message, and Item2, the lock owner, is
            // used only for LockedByUser.
            switch (conflictInfo.Item3)
            {
                case Enums.ConflictReason.Outdated:
                    warningMessage = $"You are saving a file that is not up-to-date with the server version. You will not be able to Smart Sync the changes to the [{conflictInfo.Item1}] Design Folder.\nAre you sure you want to continue?";
                    return true;
                case Enums.ConflictReason.LockedByUser:
                    warningMessage = $"You are saving a file that is currently locked by [{conflictInfo.Item2}]. You will not be able to Smart Sync the changes to the [{conflictInfo.Item1}] Design Folder.\nAre you sure you want to continue?";
                    return true;
                case Enums.ConflictReason.LockRequired:
                    warningMessage = $"You are saving a file that has not been locked by you. You will not be able to Smart Sync the changes to the [{conflictInfo.Item1}] Design Folder.\nAre you sure you want to continue?";
                    return true;
                case Enums.ConflictReason.Invalid:
                default:
                    return false;
            }
        }

        /// <summary>
        /// Same mapping as ShowConflictWarning, but worded for opening a file to edit it. These
        /// messages contain no line break before the question, unlike the \n in the save variant.
        /// </summary>
        public bool ShowConflictWarningOnEdit(string filePath, string configurationPath, string userName, out string warningMessage)
        {
            Log.Info($"SelsaRixWebService. ShowConflictWarningOnEdit(). Started. filePath: {filePath}; configurationPath: {configurationPath}; userName: {userName}");

            warningMessage = string.Empty;

            if (!ShowConflictWarning(filePath, configurationPath, userName, out Tuple<string, string, Enums.ConflictReason> conflictInfo))
                return false;

            switch (conflictInfo.Item3)
            {
                case Enums.ConflictReason.Outdated:
                    warningMessage = $@"You are attempting to edit a file that is not up-to-date with the server version. You will not be able to Smart Sync the changes to the [{conflictInfo.Item1}] Design Folder. Are you sure you want to continue?";
                    return true;
                case Enums.ConflictReason.LockedByUser:
                    warningMessage = $@"You are attempting to edit a file that is currently locked by [{conflictInfo.Item2}]. You will not be able to Smart Sync the changes to the [{conflictInfo.Item1}] Design Folder. Are you sure you want to continue?";
                    return true;
                case Enums.ConflictReason.LockRequired:
                    warningMessage = $@"You are attempting to edit a file that has not been locked by you. You will not be able to Smart Sync the changes to the [{conflictInfo.Item1}] Design Folder. Are you sure you want to continue?";
                    return true;
                case Enums.ConflictReason.Invalid:
                default:
                    return false;
            }
        }

        /// <summary>
        /// Sends a single PATCH that sets the lock status of several files in a design project.
        /// Each tuple is (sourceId, status), so ("a1", s) becomes an item with sourceId "a1" and
        /// status s. Returns (true, "") when the reply holds at least one item, (false, "") for an
        /// empty reply, and (false, message) on any exception.
        /// </summary>
        public Tuple<bool, string> ChangeLockState(string designProjectId, List<Tuple<string, string>> files)
        {
            Log.Debug($"SelsaRixWebService.ChangeLockState(). Start");
            if (String.IsNullOrEmpty(Token))
                GetToken();
            if (String.IsNullOrEmpty(Token))
                throw new ArgumentNullException("token");

            // The URI comes from formatting the resource template with the project id.
            string uri = string.Format(Resources.API_v1_MultiUpdateLockStatus, designProjectId);
            RestRequest request = InitRequest(uri, Method.PATCH);
            // Unlike the other calls in this file, the token is sent here as a Bearer header.
            request.AddHeader("Authorization", "Bearer " + Token);
            var items = new Models.Design.LockStatusItems()
            {
                items = files.Select(s => new Models.Design.LockStatusItem()
                {
                    sourceId = s.Item1,
                    status = s.Item2
                }).ToArray()
            };

            request.AddParameter("application/json", Utils.ToJSON(items), ParameterType.RequestBody);
            try
            {
                var options = ExecuteRequest<Models.Design.LockStatusItems>(request);
                // A null reply, or a reply without items, makes this line throw. The catch below
                // then turns it into (false, message).
                return new Tuple<bool, string>(options.items.Length > 0, string.Empty);
            }
            catch (Exception ex)
            {
                Log.Error("SelsaRixWebService.ChangeLockState(). Failed to change lock status, message '{0}'", ex.Message);
                return new Tuple<bool, string>(false, ex.Message);
            }

        }
        /// <summary>
        /// Works out which design project, relative server path and version belong to a local file.
        /// Returns null when the WorkspaceService folder, the settings file, the user's folder list
        /// or any matching project is missing. Otherwise it returns a tuple whose parts stay null
        /// if no row matched or an exception cut the search short.
        /// </summary>
        public Tuple<string, string, string> GetDesignProjectId(string filePath, string configurationPath,
            string userName, DirectoryInfo workspaceManagerDirectory = null)
        {
            string designProjectId = null;
            string relativeFilePath = null;
            string version = null;

            try
            {
                // When no directory is passed, WorkspaceService is looked up as a subfolder of the
                // directory that holds the configuration file.
                if (workspaceManagerDirectory == null)
                {
                    var configBackslashIndex = new FileInfo(configurationPath).Directory?.FullName;

                    if (string.IsNullOrEmpty(configBackslashIndex))
                    {
                        Log.Warn($"SelsaRixWebService. GetDesignProjectId(). Can't find SelsaRix folder");
                        return null;
                    }

                    var workspaceServiceDirectory =
                        new DirectoryInfo(configBackslashIndex).GetDirectories()
                            .FirstOrDefault(cadDirectory => cadDirectory.Name == "WorkspaceService");
                    if (workspaceServiceDirectory == null)
                    {
                        Log.Warn($"SelsaRixWebService. GetDesignProjectId(). Can't find File Manager folder");
                        return null;
                    }

                    workspaceManagerDirectory = workspaceServiceDirectory;
                }

                var workspaceManagerSettingsFile =
                    workspaceManagerDirectory.GetFiles()
                        .FirstOrDefault(file => file.Name == "SelsaRixSettings.json");
                if (workspaceManagerSettingsFile == null)
                {
                    Log.Warn($"SelsaRixWebService. GetDesignProjectId(). Can't find File Manager settings");
                    return null;
                }

                // Expected shape: projectFolders maps each user name to an array of {id,
                // folderPath}. Each entry becomes (id, folderPath), with a null path when
                // folderPath is absent. A missing projectFolders or id makes this throw, which
                // ends in the catch below.
                var projectFolders = JObject.Parse(System.IO.File.ReadAllText(workspaceManagerSettingsFile.FullName))["projectFolders"]
                    .ToObject<Dictionary<string, JArray>>()
                    .ToDictionary(kvp => kvp.Key,
                        kvp => kvp.Value.Select(jToken => new Tuple<string, string>(jToken["id"].ToString(), jToken["folderPath"]?.ToString())).ToList());
                // An unknown user or an empty folder list both stop the search.
                if (!projectFolders.TryGetValue(userName, out var actualProjectFoldersSet) || actualProjectFoldersSet.Count == 0)
                {
                    Log.Warn($"SelsaRixWebService. GetDesignProjectId(). Can't find user's local dataset");
                    return null;
                }

                // Only the bare file name is sent to the server; the full path is compared
                // afterwards.
                var fileName = new FileInfo(filePath).Name;
                var actualProjects =
                    GetFilteredCustomObjects(fileName)
                        .Where(project => actualProjectFoldersSet.Any(projectFolderItem => projectFolderItem.Item1 == project.Id))
                        .ToList();
                if (actualProjects.Count == 0)
                    return null;

                // Every matching project is checked, and a later match overwrites an earlier one,
                // so with several matches the last project in the server's order wins.
                foreach (var project in actualProjects)
                {
                    var actualProjectFolderItem = actualProjectFoldersSet.FirstOrDefault(projectFolderItem => projectFolderItem.Item1 == project.Id);
                    // Projects without a local folder path can't be matched against filePath and
                    // are skipped.
                    if (string.IsNullOrEmpty(actualProjectFolderItem?.Item2))
                        continue;

                    // Column keys are looked up by display name because row values are keyed by
                    // column key.
                    var fileNamePropertyKey = project.Columns.FirstOrDefault(column => column.Value.Name == "Filename").Key;
                    var relativePathPropertyKey = project.Columns.FirstOrDefault(column => column.Value.Name == "Relative file path").Key;
                    var lastModifiedPropertyKey = project.Columns.FirstOrDefault(column => column.Value.Name == "Date Modified").Key;
                    var versionPropertyKey = project.Columns.FirstOrDefault(column => column.Value.Name == "Version").Key;

                    // Rows without a file name, relative path or modified date are dropped; the
                    // version may still be empty.
                    var actualProjectData = project.Data.Select(dataItem =>
                    {
                        dataItem.Value.TryGetValue(fileNamePropertyKey, out var dataRowFileName);
                        dataItem.Value.TryGetValue(relativePathPropertyKey, out var dataRowRelativePath);
                        dataItem.Value.TryGetValue(lastModifiedPropertyKey, out var dataRowLastModified);
                        dataItem.Value.TryGetValue(versionPropertyKey, out var dataRowVersion);
                        return new { FileName = dataRowFileName, RelativePath = dataRowRelativePath, LastModified = dataRowLastModified, Version = dataRowVersion };
                    }).Where(serverRow => !string.IsNullOrEmpty(serverRow.FileName) && !string.IsNullOrEmpty(serverRow.RelativePath) && !string.IsNullOrEmpty(serverRow.LastModified)).ToList();

                    if (actualProjectData.Count == 0)
                        continue;

                    var serverVersion = actualProjectData.FirstOrDefault(serverRow =>
                    {
                        // The relative path is appended without a separator, so it has to start
                        // with a backslash. For example, folder C:\Work\P1 plus \Parts\a.prt gives
                        // C:\Work\P1\Parts\a.prt, which must equal filePath, ignoring case.
                        var realPath = $@"{actualProjectFolderItem.Item2}{serverRow.RelativePath}";
                        var firstCondition = string.Equals(serverRow.FileName, fileName,
                                                 StringComparison.CurrentCultureIgnoreCase) &&
                                             string.Equals(filePath, realPath,
                                                 StringComparison.CurrentCultureIgnoreCase);
                        // A project without ParentId is matched only on the full relative path.
                        // For a project with a parent, a second try places the file directly under
                        // the folder: in the same example it compares against C:\Work\P1\a.prt.
                        if (firstCondition ||
                            string.IsNullOrEmpty(project.ParentId))
                            return firstCondition;

                        realPath = $@"{actualProjectFolderItem.Item2}\{Path.GetFileName(serverRow.RelativePath)}";
                        return string.Equals(serverRow.FileName, fileName,
                                   StringComparison.CurrentCultureIgnoreCase) &&
                               string.Equals(filePath, realPath,
                                   StringComparison.CurrentCultureIgnoreCase);
                    });

                    if (serverVersion != null)
                    {
                        designProjectId = project.Id;
                        relativeFilePath = serverVersion.RelativePath;
                        version = serverVersion.Version;
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged as warnings, and whatever was found before the failure is
                // still returned.
                Log.Warn($"SelsaRixWebService.GetDesignProjectId(). Exception: {ex.Message}");
            }

            return new Tuple<string, string, string>(designProjectId, relativeFilePath, version);
        }
    }
}
