using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using SelsaRix.GarmeTia;
using SelsaRix.InternalLogger;
using SelsaRix.UploaderStorage.ForgeOss.Model;
using SelsaRix.UploaderStorage.Models;

namespace SelsaRix.UploaderStorage.ForgeOss
{
    /// <summary>
    /// The 3D-view storage. Files go to a Forge OSS bucket of the SelsaRix document, with a Forge token
    /// the SelsaRix API hands out for the account. Each upload of a source is a new object
    /// "{sourceId}-v{n}-{fileName}", so the links of earlier uploads stay valid. The link is the
    /// model URN, set once the SelsaRix API has accepted the model's translation (SetReferences).
    /// </summary>
    public class ForgeOssStorage : IStorage
    {
        private const string FORGE_SCOPE = "data:read data:write bucket:create bucket:read";

        private readonly SelsaRixWebService _api;
        private readonly ForgeOssApi _ossApi;
        private readonly string _bucketKey;
        /// <summary>
        /// The last version number in the bucket per source id.
        /// </summary>
        private readonly Dictionary<string, int> _itemVersions = new Dictionary<string, int>();
        private DateTime _ossTokenExpiresAt = DateTime.MinValue;
        private bool _bucketChecked;

        public EStorageType Type => EStorageType.ForgeSelsaRix;

        public ForgeOssStorage(string login, string password, string url, string documentId)
        {
            _api = new SelsaRixWebService(login, password, url);
            _ossApi = new ForgeOssApi();
            _bucketKey = Regex.Replace(("selsarix-" + documentId).ToLowerInvariant(), "[^-_.a-z0-9]", "-");
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Reads from the bucket the last uploaded version of each source, so the next upload of a
        /// source gets the next number.
        /// </summary>
        public void GetItemVersions(List<string> sourceIds)
        {
            PrepareBucket();
            foreach (string sourceId in sourceIds.Select(id => id ?? string.Empty).Distinct())
            {
                string prefix = ObjectPrefix(sourceId);
                int version = _ossApi.GetObjects(_bucketKey, prefix)
                    .Select(o => int.TryParse(new string(o.ObjectKey.Substring(prefix.Length).TakeWhile(char.IsDigit).ToArray()), out int n) ? n : 0)
                    .DefaultIfEmpty(0).Max();
                lock (_itemVersions)
                {
                    _itemVersions[sourceId] = version;
                }
                Log.Debug("ForgeOssStorage.GetItemVersions(). bucket:'{0}'. sourceId:'{1}'. version:'{2}'", _bucketKey, sourceId, version);
            }
        }

        /// <summary>
        /// Returns the OSS object id, which becomes the file's StorageId.
        /// </summary>
        public string Upload(IStorageFile sFile, string projectName)
        {
            PrepareBucket();
            string sourceId = sFile.SourceId ?? string.Empty;
            bool known;
            lock (_itemVersions)
            {
                known = _itemVersions.ContainsKey(sourceId);
            }
            if (!known)
            {
                GetItemVersions(new List<string> { sourceId });
            }

            int version;
            lock (_itemVersions)
            {
                version = _itemVersions[sourceId] + 1;
                _itemVersions[sourceId] = version;
            }

            string objectKey = ObjectPrefix(sourceId) + version + "-" + Safe(Path.GetFileName(sFile.FilePath));
            byte[] content;
            using (var fs = File.Open(sFile.FilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var ms = new MemoryStream())
            {
                fs.CopyTo(ms);
                content = ms.ToArray();
            }

            ForgeOssObject ossObject = _ossApi.UploadObject(_bucketKey, objectKey, content);
            Log.Debug("ForgeOssStorage.Upload(). file:'{0}'. objectId:'{1}'", sFile.FilePath, ossObject.ObjectId);
            return ossObject.ObjectId;
        }

        /// <summary>
        /// No link yet: the view exists only after the translation is requested in SetReferences.
        /// </summary>
        public string Share(IStorageFile sFile)
        {
            return null;
        }

        /// <summary>
        /// Asks the SelsaRix API to translate each uploaded model for the viewer. An assembly's
        /// references are the uploaded files whose parent is the assembly's source. A file whose
        /// translation was accepted gets its URN as link.
        /// </summary>
        public void SetReferences(IEnumerable<IStorageFile> references, Action<IStorageFile, bool> updateReferenceProvider)
        {
            List<IStorageFile> files = references.Where(f => !string.IsNullOrEmpty(f.StorageId)).ToList();
            foreach (IStorageFile file in files)
            {
                bool success = false;
                try
                {
                    lock (BaseApi.ApiLocker)
                    {
                        if (!_api.IsTokenValid())
                        {
                            _api.GetToken(true);
                        }
                    }

                    string modelUrn = ToUrn(file.StorageId);
                    List<string> parts = files.Where(f => f != file && !string.IsNullOrEmpty(file.SourceId) && file.SourceId == f.ParentId)
                        .Select(f => ToUrn(f.StorageId)).ToList();
                    string jobId = _api.PostForgeTranslationRequest(modelUrn, JsonConvert.SerializeObject(parts));
                    success = !string.IsNullOrEmpty(jobId);
                    if (success)
                    {
                        file.StorageLink = modelUrn;
                    }
                    Log.Debug("ForgeOssStorage.SetReferences(). Translation requested. urn:'{0}'. parts:'{1}'. job:'{2}'", modelUrn, parts.Count, jobId);
                }
                catch (Exception e)
                {
                    Log.Error(e, "ForgeOssStorage.SetReferences(). Translation request failed. storageId:'{0}'", file.StorageId);
                }

                updateReferenceProvider?.Invoke(file, success);
            }
        }

        /// <summary>
        /// Gets a Forge token (again when it is about to expire) and makes the document's bucket once.
        /// </summary>
        private void PrepareBucket()
        {
            lock (BaseApi.ApiLocker)
            {
                if (DateTime.Now.AddMinutes(1) >= _ossTokenExpiresAt)
                {
                    if (!_api.IsTokenValid())
                    {
                        _api.GetToken(true);
                    }

                    var forgeToken = _api.GetForgeToken(FORGE_SCOPE);
                    if (string.IsNullOrEmpty(forgeToken?.access_token))
                    {
                        throw new ApiException("No Forge token for account '{0}'", _api.Login);
                    }
                    _ossApi.SetToken(forgeToken.access_token);
                    _ossTokenExpiresAt = DateTime.Now.AddSeconds(forgeToken.expires_in);
                }
            }

            if (!_bucketChecked)
            {
                if (!_ossApi.BucketExists(_bucketKey))
                {
                    _ossApi.CreateBucket(_bucketKey);
                    Log.Debug("ForgeOssStorage.PrepareBucket(). Bucket created. bucket:'{0}'", _bucketKey);
                }
                _bucketChecked = true;
            }
        }

        private static string ObjectPrefix(string sourceId)
        {
            return Safe(sourceId) + "-v";
        }

        private static string Safe(string text)
        {
            return Regex.Replace(text ?? string.Empty, @"[^\w.-]", "_");
        }

        /// <summary>
        /// The viewer's model URN: the object id in URL-safe Base64 without padding.
        /// </summary>
        private static string ToUrn(string objectId)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(objectId)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }
    }
}
