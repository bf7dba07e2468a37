/*
 * Talks to the SelsaRix web API for design files and custom objects, and checks local design files
 * against server data. The methods that need a token share one pattern: if Token is empty they
 * call GetToken(true) once, throw ArgumentNullException("token") if it is still empty, and put the
 * token in the query string. They then build a request with InitRequest or a direct RestRequest
 * and run it through ExecuteRequest or the shared _restClient. ShowConflictWarning joins a local
 * settings file with server custom objects to decide whether a local file conflicts with its
 * server row. The hub methods briefly swap BaseURL and restore it in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using RestSharp;
using SelsaRix.InternalLogger;
using SelsaRix.GarmeTia.Enums;
using SelsaRix.GarmeTia.Models.CustomObject;
using SelsaRix.GarmeTia.Models.SelsaRixDocument;
using SelsaRix.GarmeTia.Models.PusherEvent;
using SelsaRix.GarmeTia.Properties;

namespace SelsaRix.GarmeTia
{
    public partial class SelsaRixWebService
    {
        /// <summary>
        /// Determines whether to show conflict warning
        /// </summary>
        /// <param name="filePath">Local file path</param>
        /// <param name="configurationPath">configurationPath file path</param>
        /// <param name="userName">Local user name</param>
        /// <returns>is incoherent</returns>
        private bool ShowConflictWarning(string filePath, string configurationPath, string userName, out Tuple<string, string, ConflictReason> info)
        {
            // Start with an empty result so every early false return leaves info with null names
            // and ConflictReason.Invalid. Only the three true returns below replace it.
            info = Tuple.Create<string, string, ConflictReason>(null, null, ConflictReason.Invalid);
            try
            {
                // Each pair is (project id, local folder path) read from the settings file. Item2
                // may be null when the JSON entry has no folderPath.
                List<Tuple<string, string>> actualProjectFoldersSet;

                // Get SelsaRix project folders per user
                var directoryName = new FileInfo(configurationPath).Directory?.FullName;
                // A configuration path with no parent directory stops the check quietly. A missing
                // settings folder is treated as "no conflict", not as an error.
                if (string.IsNullOrEmpty(directoryName))
                {
                    Log.Warn("SelsaRixWebService. ShowConflictWarning(). Can't find SelsaRix folder");
                    return false;
                }
                
                // The settings folder is looked up by exact, case-sensitive name among the direct
                // subfolders of the configuration file's directory.
                var directory = new DirectoryInfo(directoryName).GetDirectories().FirstOrDefault(cadDirectory => cadDirectory.Name == "WorkspaceService");
                if (directory == null)
                {
                    Log.Warn("SelsaRixWebService. ShowConflictWarning(). Can't find File Manager folder");
                    return false;
                }

                // The same exact-name rule applies to the settings file inside that folder.
                var fileManagerSettings = directory.GetFiles().FirstOrDefault(file => file.Name == "SelsaRixSettings.json");
                if (fileManagerSettings == null)
                {
                    Log.Warn("SelsaRixWebService. ShowConflictWarning(). Can't find File Manager settings");
                    return false;
                }

                // Reads "projectFolders" as a map from user name to an array of objects with "id"
                // and optional "folderPath", turning each into an (id, path) tuple. A missing
                // "projectFolders" or "id" throws, and the catch below turns that into false.
                var projectFolders = JObject.Parse(File.ReadAllText(fileManagerSettings.FullName))["projectFolders"]
                    .ToObject<Dictionary<string, JArray>>()
                    .ToDictionary(kvp => kvp.Key, kvp => kvp.Value
                        .Select(jToken => new Tuple<string, string>(jToken["id"].ToString(), jToken["folderPath"]?.ToString()))
                        .ToList());

                // The lookup is by the exact userName key. A user with no entries, or an empty
                // list, gets no warning.
                if (!projectFolders.TryGetValue(userName, out actualProjectFoldersSet) || actualProjectFoldersSet.Count == 0)
                {
                    Log.Warn("SelsaRixWebService. ShowConflictWarning(). Can't find user's local dataset");
                    return false;
                }

                // If there are no SelsaRix folders on local machine - no warning.
                if (!actualProjectFoldersSet.Any(folderItem => !string.IsNullOrEmpty(folderItem.Item2) && (filePath.Contains(folderItem.Item2))))
                    return false;

                // Get SelsaRix document info per local file
                var fileName = new FileInfo(filePath).Name;
                // GetFilteredCustomObjects takes only the bare file name. Its results are then
                // kept only for projects whose Id appears in this user's folder list, so server
                // projects the user has no local folder for are never checked.
                var filteredProject = GetFilteredCustomObjects(fileName, true).Where(project => 
                    actualProjectFoldersSet.Any(folderItem => folderItem.Item1 == project.Id)).ToList();
                // With no matching projects there is nothing to compare against, so the result
                // stays "no conflict".
                if (filteredProject.Count == 0)
                    return false;
                
                // Projects are checked in order, and the first one that yields a conflict decides
                // both the return value and info. Later projects are not examined.
                foreach (var project in filteredProject)
                {
                    // Get action project folder item
                    var actualProjectFolderItem = actualProjectFoldersSet.FirstOrDefault(folderItem => folderItem.Item1 == project.Id);
                    // A project entry without a local folder path cannot be matched against
                    // filePath, so it is skipped.
                    if (string.IsNullOrEmpty(actualProjectFolderItem?.Item2))
                        continue;

                    // Get custom Filename, RelativeFilePath, LastModified and Hash property keys
                    var fileNamePropertyKey = project.Columns.FirstOrDefault(
                        column => column.Value.Name == "Filename").Key;
                    // Columns are found by display name, not by fixed key. If a column is absent,
                    // the key is the dictionary's default and the later TryGetValue leaves that
                    // value unset.
                    var relativePathPropertyKey = project.Columns.FirstOrDefault(
                        column => column.Value.Name == "Relative file path").Key;
                    var lastModifiedPropertyKey = project.Columns.FirstOrDefault(
                        column => column.Value.Name == "Date Modified").Key;
                    var hashPropertyKey = project.Columns.FirstOrDefault(
                        column => column.Value.Name == "Hash").Key;
                    var fileLockPropertyKey = project.Columns.FirstOrDefault(
                        column => column.Value.Name == "File Lock").Key;
                    var userNamePropertyKey = project.Columns.FirstOrDefault(
                        column => column.Value.Name == "User Name").Key;

                    // Get list of server files
                    var serverFiles = project.Data.Select(dataItem =>
                    {
                        // Each server row becomes (filename, relative path, last modified, hash,
                        // locked, lock user). A missing value comes back as the default from
                        // TryGetValue.
                        dataItem.Value.TryGetValue(fileNamePropertyKey, out var customFilename);
                        dataItem.Value.TryGetValue(relativePathPropertyKey, out var customRelativeFilePath);
                        dataItem.Value.TryGetValue(lastModifiedPropertyKey, out var customLastModified);
                        dataItem.Value.TryGetValue(hashPropertyKey, out var fileHash);
                        dataItem.Value.TryGetValue(fileLockPropertyKey, out var locked);
                        dataItem.Value.TryGetValue(userNamePropertyKey, out var lockUser);

                        // The lock flag is true only when the text is non-empty and
                        // Convert.ToBoolean reads it as true. Text other than a boolean throws,
                        // and the outer catch turns that into false for the whole check.
                        return Tuple.Create(customFilename, customRelativeFilePath, customLastModified, fileHash, !string.IsNullOrEmpty(locked) && Convert.ToBoolean(locked), lockUser);
                    }
                    ).Where(serverRow => !string.IsNullOrEmpty(serverRow.Item1) && !string.IsNullOrEmpty(serverRow.Item2) && !string.IsNullOrEmpty(serverRow.Item3)).ToList();

                    // Check that the local file exist in related project on the server
                    if (!serverFiles.Any())
                        continue;

                    // A row matches only when its file name equals the local name and folder plus
                    // relative path equals filePath, both case-insensitive. For example, folder
                    // C:\P with relative path \sub\a.dwg gives C:\P\sub\a.dwg. The relative path
                    // is appended as-is, so it must start with a separator.
                    var serverRowToCheck = serverFiles.FirstOrDefault(serverRow =>
                    {
                        // Plain string concatenation is used, not Path.Combine, so the separator
                        // has to come from the server value.
                        var projectFolderPath = actualProjectFolderItem.Item2 + serverRow.Item2;

                        var result = string.Equals(serverRow.Item1, fileName, StringComparison.CurrentCultureIgnoreCase) && string.Equals(filePath, projectFolderPath, StringComparison.CurrentCultureIgnoreCase);
                        // Only projects with a ParentId get a second chance when the first
                        // comparison fails. Top-level projects return the first result directly.
                        if (result || string.IsNullOrEmpty(project.ParentId))
                            return result;

                        // For child projects, only the last segment of the relative path is kept
                        // and placed directly under the folder. With the values above, that gives
                        // C:\P\a.dwg.
                        projectFolderPath = actualProjectFolderItem.Item2 + "\\" + Path.GetFileName(serverRow.Item2);
                        return string.Equals(serverRow.Item1, fileName, StringComparison.CurrentCultureIgnoreCase) && string.Equals(filePath, projectFolderPath, StringComparison.CurrentCultureIgnoreCase);
                    });
                    
                    // When no row points at this exact local path, this project produces no
                    // warning and the loop moves on.
                    if (serverRowToCheck != null)
                    {
                        // server date modified
                        var formattedServerDate = DateTime.ParseExact(serverRowToCheck.Item3.Replace(" UTC", string.Empty),
                            new[] { "MM/dd/yyyy hh:mm:ss tt", "M/d/yyyy h:mm:ss tt", "M/d/yyyy hh:mm:ss tt", "MM/dd/yyyy h:mm:ss tt" },
                            CultureInfo.InvariantCulture, DateTimeStyles.None);
                        // The parsed server time is rebuilt to whole seconds, dropping fractions
                        // and the DateTimeKind. The " UTC" suffix is removed before parsing, and
                        // the value is treated as UTC only by the comparison that follows. A time
                        // in none of the four formats throws and yields false.
                        var serverDateModified = new DateTime(formattedServerDate.Year, formattedServerDate.Month, formattedServerDate.Day, formattedServerDate.Hour,
                            formattedServerDate.Minute, formattedServerDate.Second);

                        // local date modified
                        var localDate = File.GetLastWriteTime(filePath).ToUniversalTime();
                        // The local write time is converted to UTC and cut to whole seconds in the
                        // same way, so the two values compare at the same precision.
                        var localDateModified = new DateTime(localDate.Year, localDate.Month, localDate.Day, localDate.Hour,
                            localDate.Minute, localDate.Second);

                        var isFileLocked = serverRowToCheck.Item5;
                        var fileLockUser = serverRowToCheck.Item6;
                        // The checks run in a fixed order: lock by another user, then required
                        // lock, then outdated content. A file locked by someone else is reported
                        // even if its content matches. The user comparison is exact and
                        // case-sensitive.
                        if (isFileLocked && fileLockUser != userName)
                        { 
                            info = Tuple.Create(project.Name, fileLockUser, ConflictReason.LockedByUser);
                            return true;
                        }

                        // When the design settings allow syncing only locked files, an unlocked
                        // row is a conflict. In that case the user slot of info is an empty
                        // string.
                        if ( GetDesignSettings().SyncOnlyLockedFiles && !isFileLocked)
                        {
                            info = Tuple.Create(project.Name, string.Empty, ConflictReason.LockRequired);
                            return true;
                        }

                        // Compare hash and date modified
                        var actualHash = Utils.GetFileHash(filePath);
                        var serverHash = serverRowToCheck.Item4;
                        // Outdated needs both a different hash and a server time strictly later
                        // than the local one. A local file that differs but is newer, or has the
                        // same second, is not reported.
                        if (actualHash != serverHash && DateTime.Compare(serverDateModified, localDateModified) > 0)
                        {
                            info = Tuple.Create(project.Name, string.Empty, ConflictReason.Outdated);
                            return true;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // Any failure while reading settings, querying or parsing is logged as a warning
                // only, and the method falls through to "no conflict".
                Log.Warn("SelsaRixWebService. ShowConflictWarning(). Exception: " + exception.Message);
            }

            return false;
        }

        /// <summary>
        /// Returns the items of one custom object. The id is appended to the GetCustomObject
        /// resource as "/{id}/items".
        /// </summary>
        public List<CustomObjectItem> GetCustomObjectItems(string customObjectId)
        {
            Log.Debug("SelsaRixWebService. GetCustomObjectItems(). Start");

            if (string.IsNullOrEmpty(Token))
            {
                GetToken(true);
            }

            // throw exception if token is null
            if (string.IsNullOrEmpty(Token))
            {
                throw new ArgumentNullException("token");
            }
            // The whole path, token included, is passed to AppendFormat as the format string, so
            // any braces in the id or token would be read as format items.
            var itemsString = new StringBuilder(Resources.API_v1_GetCustomObject)
                .AppendFormat("/" + customObjectId + "/items?token=" + Token);
            var request = InitRequest(itemsString.ToString(), Method.GET);
            return ExecuteRequest<List<CustomObjectItem>>(request);
        }

        /// <summary>
        /// Upload BOM on the SelsaRix web server
        /// </summary>
        /// <param name="json">Bom's JSON representation</param>
        /// <returns>Documents</returns>
        public List<SelsaRixDocument> ImportCustomObject(string json, string sourceName)
        {
            // Sends the JSON body to the v1 import resource and returns the documents that
            // ExecuteRequest deserializes from the response.
            Log.Debug("SelsaRixWebService. ImportCustomObject(). Start");

            // Empty JSON is rejected before any token work or network call.
            if (string.IsNullOrEmpty(json))
            {
                throw new ArgumentNullException("json");
            }

            if (string.IsNullOrEmpty(Token))
            {
                GetToken(true);
            }

            // throw exception if token is null
            if (string.IsNullOrEmpty(Token))
            {
                throw new ArgumentNullException("token");
            }
            // Arguments are swapped by index, so the resource comes first and the token second.
            // The request ends with a trailing "&".
            var endpoint = string.Format("{1}?token={0}&", Token, Resources.API_v1_ImportCustomObject);

            Log.Debug("SelsaRixWebService. ImportCustomObject(). JSON:'{0}'", json);
            var request = InitRequest(endpoint, Method.POST);
            request.AddParameter("application/json", json, ParameterType.RequestBody);
            // The second argument combines a fixed prefix with sourceName. The same
            // prefix-plus-identifier shape appears as a key in UpdateFileRefs. Response.Count is
            // read right after, so a null result here would throw.
            var response = ExecuteRequest<List<SelsaRixDocument>>(request, "ImportCustomObject_" + sourceName);
            Log.Debug("SelsaRixWebService. ImportCustomObject(). Response list count: '{0}'", response.Count);
            return response;
        }

        /// <summary>
        /// Upload BOM on the SelsaRix web server
        /// </summary>
        /// <param name="json">Bom's JSON representation</param>
        /// <returns>Documents</returns>
        public ImportEvent ImportCustomObjectAsync(string json, string sourceName)
        {
            // Same flow as ImportCustomObject, but it posts to the v2 import resource and returns
            // a single ImportEvent instead of a document list.
            Log.Debug("SelsaRixWebService. ImportCustomObjectAsync(). Start");

            if (string.IsNullOrEmpty(json))
            {
                throw new ArgumentNullException("json");
            }

            if (string.IsNullOrEmpty(Token))
            {
                GetToken(true);
            }

            // throw exception if token is null
            if (string.IsNullOrEmpty(Token))
            {
                throw new ArgumentNullException("token");
            }
            // Only the resource differs from the synchronous variant. The token and query shape
            // stay the same.
            var endpoint = string.Format("{1}?token={0}&", Token, Resources.API_v2_ImportCustomObject);

            Log.Debug("SelsaRixWebService. ImportCustomObjectAsync(). JSON: '{0}'", json);
            var request = InitRequest(endpoint, Method.POST);
            request.AddParameter("application/json", json, ParameterType.RequestBody);
            // The label prefix differs from the v1 call, so the two imports of the same source
            // stay distinguishable.
            return ExecuteRequest<ImportEvent>(request, "ImportCustomObjectAsync_" + sourceName);
        }

        /// <summary>
        /// Upload BOM images on the SelsaRix web server
        /// </summary>
        /// <param name="bomDocumentId">BOM catalog ID</param>
        /// <param name="thumbnails">Files paths with byte arrays</param>
        public void ImportBOMThumbnails(string bomDocumentId, IDictionary<string, byte[]> thumbnails)
        {
            // Unlike the JSON calls, the thumbnail uploads do not refresh Token first. They embed
            // whatever value it currently holds.
            Log.Info("SelsaRixWebService. ImportBOMThumbnails(). Login " + Login + ", CatalogId " + bomDocumentId + ".");
            // The endpoint is resource/catalogId/image with the token as the only query parameter.
            var endpoint = string.Format("{1}/{2}/image?token={0}", Token, Resources.API_v1_ImportBOM_EndPoint, bomDocumentId);
            ImportThumbnails(endpoint, thumbnails);
        }

        /// <summary>
        /// Upload Part Catalog images on the SelsaRix web server
        /// </summary>
        /// <param name="catalogId">Catalog ID</param>
        /// <param name="thumbnails">Files paths with byte arrays</param>
        public void ImportPartCatalogThumbnails(string catalogId, IDictionary<string, byte[]> thumbnails)
        {
            Log.Info("SelsaRixWebService. ImportPartCatalogThumbnails(). Login " + Login + ", CatalogId " + catalogId + ".");
            // Same shape as the BOM upload, under the part catalog resource.
            var endpoint = string.Format("{1}/{2}/image?token={0}", Token, Resources.API_v1_ImportPartCatalog_EndPoint, catalogId);
            ImportThumbnails(endpoint, thumbnails);
        }

        /// <summary>
        /// Upload custom object images on the SelsaRix web server
        /// </summary>
        /// <param name="customObjectId">Catalog ID</param>
        /// <param name="thumbnails">Files paths with byte arrays</param>
        public void ImportCustomObjectThumbnails(string customObjectId, IDictionary<string, byte[]> thumbnails)
        {
            Log.Info("SelsaRixWebService. ImportCustomObjectThumbnails(). Login " + Login + ", CustomObjectId " + customObjectId + ".");
            // The base here is the v1 custom-object import resource, with the id and "/image"
            // appended.
            var endpoint = string.Format("{1}/{2}/image?token={0}", Token, Resources.API_v1_ImportCustomObject, customObjectId);
            ImportThumbnails(endpoint, thumbnails);
        }

        /// <summary>
        /// Upload images by provided endpoint on the SelsaRix web server 
        /// </summary>
        /// <param name="endPoint">SelsaRix API endpoint</param>
        /// <param name="thumbnails">Files paths with byte arrays</param>
        private void ImportThumbnails(string endPoint, IDictionary<string, byte[]> thumbnails)
        {
            // A null or empty map means no request is made at all.
            if (thumbnails == null || !thumbnails.Any())
            {
                return;
            }

            Log.Debug("SelsaRixWebService. ImportThumbnails(). Start. thumbnails count:'{0}'", thumbnails.Count);

            // Images go out in requests of at most 20 files. For 45 thumbnails the loop runs start
            // = 0, 20 and 40, with end = 20, 40 and 45, so three requests are sent and the last
            // carries 5 files.
            var thumbnailsBatchSize = 20; // size of img batch

            for (var start = 0; start < thumbnails.Count; start += thumbnailsBatchSize)
            {
                var end = Math.Min(thumbnails.Count, start + thumbnailsBatchSize);

                // Create request
                var request = new RestRequest(endPoint, Method.POST);
                // Each request is built fresh per batch, so files from one batch never leak into
                // the next.
                request.AddParameter("contentType", "image/png");

                string body = string.Empty;
                for (int i = start; i < end; i++)
                {
                    // image name is without directory
                    var thumbnail = thumbnails.ElementAt(i);
                    var fileName = Path.GetFileName(thumbnail.Key);
                    // body is only a comma-separated list of bare file names for the log lines.
                    // The request content is the attached files.
                    body += fileName + ",";
                    // Every file goes under the same form field "file". The uploaded name is the
                    // full key, URL-escaped, while the log shows only the name without
                    // directories.
                    request.AddFile("file", thumbnail.Value, Uri.EscapeDataString(thumbnail.Key), "image/png");
                    Log.Debug("SelsaRixWebService. ImportThumbnails(). File added to request. fileName:'{0}'", fileName);
                }

                // Safe url for info log
                var safeResource = Regex.Replace(request.Resource, "token=[^& ]*", "token=...");
                var url = $"{request.Method}:{_restClient.BaseUrl}{safeResource}";

                Log.Debug("SelsaRixWebService. ImportThumbnails(). Execution. url:'" + url + "'. body:'" + body + "'.");
                // ExecuteAsync does not wait. The method returns once all batches are queued, and
                // results appear only in the callback's debug log. Errors are neither thrown nor
                // returned to the caller.
                _restClient.ExecuteAsync(request, (restResponse) =>
                {
                    Log.Debug(
                               $"SelsaRixWebService. ImportThumbnails(). Response. url:'{url}'. body:'{body}'. status:'{restResponse.StatusCode}'. response:'{restResponse.Content}'");
                });
            }
        }

        /// <summary>
        /// GetHubIds from A360 documents
        /// </summary>
        /// <param name="token">The token.</param>
        /// <returns></returns>
        public List<string> GetHubIds(string token, string baseUrl = null)
        {
            // BaseURL is swapped for this call only. The finally block puts the previous value
            // back even when the request throws.
            var restBase = BaseURL;
            if (baseUrl != null)
                BaseURL = baseUrl;
            var request = new RestRequest("/project/v1/hubs", Method.GET)
            {
                RequestFormat = DataFormat.Json
            };
            request.AddHeader("Accept", "application/json");
            request.AddHeader("Authorization", "Bearer " + token);
            try
            {
                // ExecuteRequest with a null label returns the raw response text, which is scanned
                // with a regex instead of being parsed as JSON.
                var responseString = ExecuteRequest(request, null);

                // The pattern matches only the exact sequence "type":"hubs","id":"..." with no
                // whitespace and with type before id. Hubs written in any other shape are not
                // collected.
                var resRex = "\"type\":\"hubs\",\"id\":\"([^\"]*)\"";
                var matches = Regex.Matches(responseString, resRex);
                var hubIdsList = new List<string>();
                foreach (var mathItem in matches)
                {
                    var id = ((Match) mathItem).Groups[1].Value;
                    hubIdsList.Add(id);
                }

                // Ids come back in the order they appear in the response. No matches gives an
                // empty list.
                return hubIdsList;
            }
            finally
            {
                BaseURL = restBase;
            }
        }

        /// <summary>
        /// Check if projects exists in A360 Hub
        /// </summary>
        /// <param name="accessToken"></param>
        /// <param name="projectName"></param>
        /// <param name="baseUrl"></param>
        /// <returns></returns>
        public bool ProjectExistInA360(string accessToken, string projectName, string baseUrl = null)
        {
            // The hub list and every hub query use the fixed host and project name "SelsaRix". The
            // projectName and baseUrl arguments are not read here.
            var hubIdsList = GetHubIds(accessToken, "https://developer.api.autodesk.com");
            foreach (var hubId in hubIdsList)
            {
                // Stops at the first hub that reports a matching project. If no hub matches,
                // including when there are no hubs, the result is false.
                if (ProjectExistInHub(hubId, "SelsaRix", accessToken, "https://developer.api.autodesk.com"))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Check if project exits in HUB
        /// </summary>
        /// <param name="hubId"></param>
        /// <param name="projectName"></param>
        /// <param name="token"></param>
        /// <param name="baseUrl"></param>
        /// <returns></returns>
        public bool ProjectExistInHub(string hubId, string projectName, string token, string baseUrl = null)
        {
            // Same temporary BaseURL swap as GetHubIds, restored in finally.
            var restBase = BaseURL;
            if (baseUrl != null)
                BaseURL = baseUrl;
            var request =
                new RestRequest("/project/v1/hubs/" + hubId + "/projects",
                    Method.GET);
            request.RequestFormat = DataFormat.Json;
            request.AddHeader("Accept", "application/json");
            request.AddHeader("Authorization", "Bearer " + token);
            // The server is asked to filter projects by name through the filter[attributes.name]
            // query parameter.
            request.AddQueryParameter("filter[attributes.name]", projectName);
            try
            {
                var responseString = ExecuteRequest(request, null);

                var resRex = "\"name\":\"([^\"]*)\"";
                var matches = Regex.Matches(responseString, resRex);

                // Only the first "name" value found anywhere in the response text is compared,
                // case-insensitively in the invariant culture. An empty match set returns false
                // after BaseURL is restored.
                if (matches.Count != 0)
                {
                    return matches[0].Groups[1].Value.Equals(projectName, StringComparison.InvariantCultureIgnoreCase);
                }
            }
            finally
            {
                BaseURL = restBase;
            }

            return false;
        }

        /// <summary>
        /// Posts design-file links for one inventory id. It returns true only when
        /// ExecuteRequest&lt;object&gt; yields null, and false after any exception.
        /// </summary>
        public bool UpdateDesignFileRef(string inventoryId, string json)
        {
            // The log tag names UpdateFileRefs, so these log lines share that name with the method
            // below.
            Log.Debug("SelsaRixWebService. UpdateFileRefs(). Start");

            if (string.IsNullOrEmpty(Token))
            {
                GetToken(true);
            }

            // throw exception if token is null
            if (string.IsNullOrEmpty(Token))
            {
                throw new ArgumentNullException("token");
            }

            try
            {
                // The inventory id fills the first format slot of the SetObjectRefs resource. The
                // token is then added as the only query parameter.
                var endpoint = new StringBuilder()
                    .AppendFormat(Resources.API_v1_SetObjectRefs_EndPoint, inventoryId)
                    .AppendFormat("?token={0}", Token);

                var request = InitRequest(endpoint.ToString(), Method.POST);
                request.AddParameter("application/json", json, ParameterType.RequestBody);
                var content = ExecuteRequest<object>(request);
                // A non-null deserialized body counts as failure here, so success depends on the
                // response having no content to deserialize.
                return content == null;
            }
            catch (Exception request)
            {
                // Failures are logged with the exception message and swallowed. Callers see only
                // false, never the exception.
                Log.Error(
                    "SelsaRixWebService.UpdateDesignFileRef(). Failed to create design item links, status '{0}'",
                    request.Message);
            }
            return false;
        }

        /// <summary>
        /// Update file refs in BOM document
        /// </summary>
        /// <param name="bomDocumentId">Bom document ID</param>
        /// <param name="bomDocumentType">Document type</param>
        /// <param name="json">Updated data as a JSON string</param>
        /// <exception cref="ArgumentNullException">thrown if token is empty and unable to get it from server</exception>
        /// <returns>Returns true if status is ok, otherwise false</returns>
        public bool UpdateFileRefs(string bomDocumentId, string bomDocumentType, string json)
        {
            Log.Debug("SelsaRixWebService. UpdateFileRefs(). Start");

            if (string.IsNullOrEmpty(Token))
            {
                GetToken(true);
            }

            // throw exception if token is null
            if (string.IsNullOrEmpty(Token))
            {
                throw new ArgumentNullException("token");
            }

            // Get endpoint by Bom document type
            string endpointType;
            // Picks the URL segment from the document type name. For example,
            // "ItemsDocumentParent" gives "inventory", and any unlisted type, including null,
            // falls back to "document".
            switch (bomDocumentType)
            {
                case "ItemsDocument":
                case "ItemsDocumentParent":
                    endpointType = "inventory";
                    break;
                case "CustomObjectDocument":
                    endpointType = "customobject/design";
                    break;
                default:
                    endpointType = "document";
                    break;
            }

            // The segment and id fill the first two slots of the UpdateFileRefs resource. The
            // token is appended afterwards.
            var endpoint = string.Format(Resources.API_v1_UpdateFileRefs_EndPoint, endpointType, bomDocumentId);
            var resource = string.Format("{1}?token={0}", Token, endpoint);

            Log.Debug("SelsaRixWebService. UpdateFileRefs(). JSON: {0}", json);

            //http://stackoverflow.com/questions/385930/post-request-with-urlparameter-and-body
            var request = new RestRequest(resource, Method.POST);
            // The request is built directly rather than through InitRequest, with explicit JSON
            // headers and the JSON as raw body.
            request.AddHeader("Content-Type", "application/json");
            request.AddHeader("Accept", "application/json");
            request.AddParameter("application/json", json, ParameterType.RequestBody);

            var status = false;
            try
            {
                // _restClient.Execute is called directly, so status handling happens here instead
                // of in ExecuteRequest.
                var response = _restClient.Execute(request);
                Log.Info($"SelsaRixWebService. UpdateFileRefs(). Status Code: {response.StatusCode}");
                switch (response.StatusCode)
                {
                    // Only 201 and 200 count as success. Every other code, including other 2xx
                    // codes, goes to the error path.
                    case HttpStatusCode.Created:
                    case HttpStatusCode.OK:
                        status = true;
                        break;
                    default:
                        // The failing status is recorded under "UpdateFileRefs_" plus the document
                        // id. TryAdd leaves an existing entry for the same key unchanged.
                        ExceptionStatusCodes.TryAdd("UpdateFileRefs_" + bomDocumentId, (int)response.StatusCode);
                        // HandleDefaultError gets the response and the resource. If it returns
                        // normally, status stays false.
                        HandleDefaultError(response, resource);
                        break;
                }
            }
            catch (Exception e)
            {
                // Exceptions from the call or from error handling are logged and rethrown, unlike
                // UpdateDesignFileRef, which swallows them.
                Log.Error(e, $"SelsaRixWebService. UpdateFileRefs(). Exception.");
                throw;
            }

            Log.Debug($"SelsaRixWebService. UpdateFileRefs(). bomDocumentId: " + bomDocumentId);
            return status;
        }

        /// <summary>
        /// Get design file LastModified from server
        /// </summary>
        /// <param name="fileId">Design file ID</param>
        /// <returns>Returns the file's last modified value</returns>
        /// <exception cref="ArgumentNullException">thrown if token is empty and unable to get it from server</exception>
        public string GetFileLastModified(string fileId)
        {
            // Same token guard as the other calls. A token that is still empty after
            // GetToken(true) throws before any request is made.
            Log.Trace("SelsaRixWebService. GetFileLastModified(). Start.");

            if (string.IsNullOrEmpty(Token))
            {
                GetToken(true);
            }

            // throw exception if token is null
            if (string.IsNullOrEmpty(Token))
            {
                throw new ArgumentNullException("token");
            }

            // The file id and token are joined into the format string and end with "&". As with
            // GetCustomObjectItems, braces in them would be read by AppendFormat.
            var endpoint = new StringBuilder(Resources.API_v2_FileEndpoint)
                .AppendFormat("/lastmodified/" + fileId + "?token=" + Token + "&");
            var request = InitRequest(endpoint.ToString(), Method.GET);
            // Error handling is turned on explicitly, and the response body is deserialized as a
            // string and returned unchanged.
            return ExecuteRequest<string>(request, skipErrorHandling: false);
        }

    }
}
