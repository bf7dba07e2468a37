/*
 * Uploads a local file into a fixed remote project and returns a web link to it, making every
 * remote call through A360Api. Upload resolves the project named SelsaRix once per instance and
 * caches it in _projectHash. It then finds or creates a subfolder named after the caller's
 * projectName, caching that in _itemHash, and either creates a new item or adds a version to an
 * item of the same name. The resulting link and a slash-joined storage id are written back onto
 * the IStorageFile, and Share later returns that link.
 */
using SelsaRix.InternalLogger;
using SelsaRix.UploaderStorage.A360.Models;
using SelsaRix.UploaderStorage.A360.Models.Folder;
using SelsaRix.UploaderStorage.A360.Models.Hub;
using SelsaRix.UploaderStorage.A360.Models.Project;
using SelsaRix.UploaderStorage.Models;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using SelsaRix.GarmeTia;

namespace SelsaRix.UploaderStorage.A360
{
    public class A360Storage : IStorage, System.IDisposable
    {
        /// <summary>
        /// Filled in at the end of Upload: the hub and project parts come from the decoded project
        /// id, and the last two parts are Base64 of the folder id and of the item reference.
        /// </summary>
        private const string URL_TEMPLATE = "https://myhub.autodesk360.com/{httpHubId}/g/projects/{httpProjectId}/data/{base64FolderId}/{base64FileId}";
        /// <summary>
        /// Set only after a successful project lookup; once set, every later Upload on this
        /// instance reuses it without calling the service.
        /// </summary>
        A360Project _projectHash;
        private readonly A360Api _api;
        public EStorageType Type
        {
            get
            {
                return EStorageType.A360;
            }
        }
        /// <summary>
        /// Folders that GetFolder found or created, keyed by the root folder id and the folder name
        /// joined with an underscore.
        /// </summary>
        private readonly QueueDictionary<string, A360Item> _itemHash = new QueueDictionary<string, A360Item>(10);
        #region Constructors
        public A360Storage(CloudConfiguration config)
        {
            _api = new A360Api(config.access_token);
        }

        #endregion

        #region Methods

        public void Dispose()
        {
            //Empty
        }

        /// <summary>
        /// Returns the link that Upload stored on the file; nothing is requested from the service.
        /// </summary>
        public string Share(IStorageFile sFile)
        {
            return sFile.StorageLink;
        }

        public string Upload(IStorageFile sFile, string projectName)
        {
            string reference = sFile.FilePath;
            A360Project project = GetSelsaRixProject();

            string rootFolderId = project.Relationships?.RootFolder?.Data?.Id;

            //Get target folder
            A360Item folder = GetFolder(project.Id, rootFolderId, projectName);

            Log.Debug("A360Storage.Upload(). SelsaRix project has been received. hubName:'{0}'. hubId:'{1}'. rootFolderId:'{2}'. filePath:'{3}'.", project.Attributes?.Name, project.Id, rootFolderId, reference);

            // The existing-item lookup runs before the new storage object is created, and only the
            // first item with a matching display name decides between creating an item and adding
            // a version.
            string fileName = Path.GetFileName(reference);
            //Get item with the same name
            A360Item item = _api.GetContent(project.Id, folder.Id, "items:autodesk.core:File", fileName).FirstOrDefault();
            //New file storage file
            A360Item storageFile = _api.CreateFileStorage(project.Id, folder.Id, fileName);
            //Upload data
            using (FileStream fs = File.Open(reference, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                using (BinaryReader br = new BinaryReader(fs))
                {
                    // Reads the whole file into memory in one call; FileShare.ReadWrite allows the
                    // file to stay open for writing elsewhere while it is read.
                    byte[] bytes = br.ReadBytes((int)fs.Length);
                    _api.UploadFile(storageFile.Id, bytes);
                };
            };
            string fileResult;
            //Create or update item
            if (item == null)
            {
                //Create item
                item = _api.CreateNewFileVersion(storageFile.Id, project.Id, folder.Id, fileName);
                // A new item's reference is Base64 of its item id, with no version query.
                fileResult = Utils.Base64Encode(item.Id);
            }
            else
            {
                A360Item version = _api.UpdateFileVersion(storageFile.Id, project.Id, item.Id, fileName);
                //Receive url
                fileResult = Utils.Base64Encode(version.Relationships.Item.Data.Id);
                // An existing item's reference also names the version, e.g. version 3 appends
                // ?version=3.
                fileResult += string.Format("?version={0}", version.Attributes.VersionNumber);
            }

            // Drops the first two characters of the project id and Base64-decodes the rest to
            // reach the hub and project parts.
            string decodeProject = project.Id.Substring(2);
            decodeProject = Utils.Base64Decode(decodeProject);
            Log.Debug("A360Storage.Upload() Project Id decoded. id:'{0}'. result:'{1}'", project.Id, decodeProject);

            const string PATTERN = @":(.*)#(.*)$";
            // The greedy groups split at the first colon and the last hash: a decoded x:h1#p1
            // gives hubId h1 and projectId p1. When there is no match, the method logs and throws,
            // even though the file has already been uploaded and versioned by then.
            Regex rgx = new Regex(PATTERN, RegexOptions.IgnoreCase);
            var matches = rgx.Matches(decodeProject);
            if (matches.Count == 0)
            {
                Log.Error("A360Storage.Upload() Incorrect projectId:'{0}'", decodeProject);
                throw new ApiException("Incorrect projectId: '{0}'", decodeProject);
            }
            string hubId = matches[0].Groups[1].Value;
            string projectId = matches[0].Groups[2].Value;
            string encondeFolder = Utils.Base64Encode(folder.Id);
            //Url template. new version
            //https://myhub.autodesk360.com/{httpHubId}/g/projects/{httpProjectId}/data/{base64FolderId}/{base64FileId}

            string resultFileUrl = new StringBuilder(URL_TEMPLATE)
                .Replace("{httpHubId}", hubId)
                .Replace("{httpProjectId}", projectId)
                .Replace("{base64FolderId}", encondeFolder)
                .Replace("{base64FileId}", fileResult)
                .ToString();

            sFile.StorageId = hubId + "/" + projectId + "/" + encondeFolder + "/" + fileResult;
            sFile.StorageLink = resultFileUrl;

            Log.Debug("A360Storage.Upload() Link created. file:'{0}'. url:'{1}'", fileName, resultFileUrl);

            return resultFileUrl;
        }


        /// <summary>
        /// Setting references to files.
        /// </summary>
        /// <param name="references">The references, files.</param>
        /// <param name="updateReferenceProvider">optional parameter, callback.</param>
        public void SetReferences(IEnumerable<IStorageFile> references, System.Action<IStorageFile, bool> updateReferenceProvider)
        {
            //Empty
        }
        /// <summary>
        /// Finds the project named "SelsaRix" and keeps it for the lifetime of this instance; a
        /// missing project throws.
        /// </summary>
        private A360Project GetSelsaRixProject()
        {
            //Get hub
            //GetProject
            //Return
            if (_projectHash != null)
            {
                Log.Trace("A360Storage.GetSelsaRixProject(). Project has been found in hash. id:'{0}'. name:'{1}'", _projectHash.Id, _projectHash.Attributes.Name);
                return _projectHash;
            }

            // A null or empty hub list throws before any project is searched.
            List<A360Hub> hubs = _api.GetHubs();
            if (hubs == null || hubs.Count == 0)
            {
                throw new ApiException("No hubs defined");
            }
            Log.Debug("A360Storage.GetSelsaRixProject(). Hubs has been received. count:'{0}'.", hubs.Count);
            //Move first "PersonalHub" to first item
            A360Hub phub = hubs.FirstOrDefault(h => "hubs:autodesk.a360:PersonalHub".Equals(h?.Attributes?.Extension?.Type));
            // The personal hub, if present, is moved to the front so it is searched first; the
            // other hubs keep their order.
            if (phub != null)
            {
                hubs.Remove(phub);
                hubs.Insert(0, phub);
            }
            A360Project result = null;
            foreach (A360Hub hub in hubs)
            {
                // The server-side name filter is backed by an exact, case-sensitive comparison
                // here, and the first hub that yields a match wins.
                result = _api.GetProjects(hub.Id, "SelsaRix").FirstOrDefault(p => "SelsaRix".Equals(p?.Attributes?.Name));
                if (result != null)
                {
                    Log.Debug("SelsaRix project has been founded in hubName:'{0}'.hubId:'{1}'. nubTyep:'{2}'", hub.Attributes?.Name, hub.Id, hub.Type);
                    break;
                }
            }

            // When no hub has the project, the exception leaves _projectHash null, so the next
            // call searches again.
            _projectHash = result ?? throw new ApiException("SelsaRix project is not defined");
            return result;
        }

        private A360Item GetFolder(string projectId, string rootFolderId, string name)
        {
            Log.Debug("A360Storage.GetFolder() Start. projectId:'{0}'. rootFolderId:'{1}'. name:'{2}'", projectId, rootFolderId, name);
            A360Item result = null;
            // Key example: root r1 and name Plans give r1_Plans, so folders with the same name
            // under different roots stay apart.
            string name_ = string.Format("{0}_{1}", rootFolderId, name);
            if (_itemHash.TryGetValue(name_, out result))
            {
                Log.Trace("A360Storage.GetFolder(). Folder has been found in hash. id:'{0}'. name:'{1}'", result.Id, result.Attributes.Name);
                return result;
            }

            // An existing folder of that name is looked up first; a new one is created only when
            // there is no match, so repeated uploads reuse the same folder.
            result = _api.GetContent(projectId, rootFolderId, "folders:autodesk.core:Folder", name).FirstOrDefault();

            if (result == null)
            {
                result = _api.CreateNewFolder(projectId, rootFolderId, name);
                if (result == null)
                {
                    throw new ApiException("Cannot create folder:'{0}'", name);
                }
            }
            // Only folders that were found or created are cached; a failed creation throws before
            // this point and caches nothing.
            _itemHash.Add(name_, result);

            Log.Debug("A360Storage.GetFolder() Finished. projectId:'{0}'. rootFolderId:'{1}'. name:'{2}'", projectId, rootFolderId, name);
            return result;
        }
        #endregion
    }
}
