/*
 * Stores local files on Google Drive under a SelsaRix/<projectName> folder pair, using a
 * GoogleDriveApi built from the configuration's access token. Upload resolves both folders through
 * GetOrCreateFolder, which checks the _itemHash cache by name, then searches, then creates, and
 * caches what it gets. It then overwrites the first same-named file in the project folder or
 * uploads a new one, and returns that file's WebViewLink. Share hands back the file's StorageId
 * unchanged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SelsaRix.InternalLogger;
using SelsaRix.UploaderStorage.Models;
using RestSharp;
namespace SelsaRix.UploaderStorage.GoogleDrive {
	public class GoogleDriveStorage : IStorage, IDisposable {
		private readonly GoogleDriveApi _api;
		public EStorageType Type { get { return EStorageType.GoogleDrive; } }
		/// <summary>
		/// Folders are cached by name alone, so once a name is stored, later calls on this instance
		/// return it without asking the API, whatever parent they pass.
		/// </summary>
		private QueueDictionary<string, Models.GoogleDriveFile> _itemHash = new QueueDictionary<string, Models.GoogleDriveFile>(10);
		public GoogleDriveStorage(CloudConfiguration config) {
			_api = new GoogleDriveApi(config.access_token);
		}
		public void Dispose() {
		}
		public string Share(IStorageFile sFile) {
			return sFile.StorageId;
		}
		/// <summary>
		/// Example: projectName "Alpha" and FilePath "C:\x\report.pdf" resolve SelsaRix, then Alpha
		/// inside it, then look for "report.pdf" in Alpha. A blank or whitespace projectName throws
		/// before any API call.
		/// </summary>
		public string Upload(IStorageFile sFile, string projectName) {
			if (string.IsNullOrWhiteSpace(projectName)) {
				Log.Error("GoogleDriveStorage.Upload(). projectName is empty:'{0}'", projectName);
				throw new ArgumentNullException("projectName cannot be null");
			}
			// Order matters: the project folder needs the root folder's Id as its parent.
			var selsarixFolder = GetOrCreateFolder("SelsaRix");
			var selsarixSubFolder = GetOrCreateFolder(projectName, selsarixFolder.Id);
			var filePath = sFile.FilePath;
			Models.GoogleDriveFile file;
			var googleFileName = Path.GetFileName(filePath);
			var netwareFoldersList = _api.GetFiles(googleFileName, selsarixSubFolder.Id);
			// FileShare.ReadWrite lets the open succeed while other handles have the file open for
			// reading or writing.
			using (var stream = File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			using (var reader = new BinaryReader(stream)) {
				// The whole file is read into one byte array and sent in a single call.
				var content = reader.ReadBytes((int)stream.Length);
				// Any match means update; when several files share the name, only the first one
				// listed is overwritten.
				if (netwareFoldersList?.Files != null && netwareFoldersList.Files.Count > 0) {
					var fileId = netwareFoldersList.Files[0].Id;
					file = _api.UpdateFile(content, googleFileName, fileId);
					Log.Debug("GoogleDriveStorage.Upload(). File has been updated. name:'{0}'. link:'{1}'", file.Name, file.WebViewLink);
				} else {
					file = _api.UploadFile(content, googleFileName, selsarixSubFolder.Id);
					Log.Debug("GoogleDriveStorage.Upload(). File has been uploaded. name:'{0}'. link:'{1}'", file.Name, file.WebViewLink);
				}
			}
			return file.WebViewLink;
		}
		private Models.GoogleDriveFile GetOrCreateFolder(string folderName, string parentId = null) {
			Models.GoogleDriveFile folder = null;
			// On a cache hit, parentId is only logged, not checked.
			if (_itemHash.TryGetValue(folderName, out folder)) {
				Log.Trace("GoogleDriveStorage.GetOrCreateFolder(). Folder has been found in hash. name:'{0}'. parent:'{1}'", folderName, parentId);
				return folder;
			} else {
				var netwareFoldersList = _api.GetFolders(folderName, parentId);
				if (netwareFoldersList != null && netwareFoldersList.Files != null && netwareFoldersList.Files.Count > 0) {
					folder = netwareFoldersList.Files[0];
					Log.Debug("GoogleDriveStorage.GetOrCreateFolder(). Folder has been get from API. name:'{0}'. parent:'{1}'", folderName, parentId);
				}
				// Still null when the search returned nothing, no Files list, or an empty list.
				if (folder == null) {
					folder = _api.CreateFolder(folderName, parentId);
					Log.Debug("GoogleDriveStorage.GetOrCreateFolder(). Folder has been created. name:'{0}'. id:'{1}'", folder.Name, folder.Id);
				}
				// Found and created folders are cached alike, so the next call for this name skips
				// both search and create.
				_itemHash.Add(folderName, folder);
				return folder;
			}
		}
		public void SetReferences(IEnumerable<IStorageFile> sFile, Action<IStorageFile, bool> updateReferenceProvider) {
		}
	}
}
