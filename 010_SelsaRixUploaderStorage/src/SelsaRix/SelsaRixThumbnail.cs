/*
 * Turns an image file into a 300 by 300 PNG thumbnail and posts it to a SelsaRix import endpoint
 * for a BOM or custom object document. The constructor loads the context mapping once: fileNames
 * renames uploads by local path, and fileProjects can redirect an image to a project id whose rows
 * contain the file's source id. Upload refreshes the token under a lock, picks the target id and
 * name, encodes the image and hands it to SendImage. Share returns an empty string and
 * SetReferences does nothing.
 */
using SelsaRix.UploaderStorage.Models;

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;

using SelsaRix.InternalLogger;
using SelsaRix.GarmeTia;
using SelsaRix.GarmeTia.Models.ContextMapping;

namespace SelsaRix.UploaderStorage.SelsaRix
{

    public class SelsaRixThumbnail : IStorage
    {
        #region Fields and Properties

        private readonly SelsaRixThumbnailApi thumbnailApi;

        private readonly SelsaRixWebService api;

        private readonly Dictionary<string, string> fileNames;

        /// <summary>
        /// Null when the context mapping is missing; Upload checks for that before any lookup.
        /// </summary>
        private readonly Dictionary<string, List<ContextMappingFileProject>> fileProjects;

        #endregion

        #region IStorage implementation

        public EStorageType Type => EStorageType.SelsaRix;

        public SelsaRixThumbnail(string login, string password, string baseUrl)
        {
            thumbnailApi = new SelsaRixThumbnailApi(baseUrl);
            api = new SelsaRixWebService(login, password, thumbnailApi.GetClient());
            
            ContextMappingModel contextMapping = Utils.GetContextMapping();
            fileNames = contextMapping?.FileNames ?? new Dictionary<string, string>();
            fileProjects = contextMapping?.FileProjects;
        }

        public void Dispose()
        {

        }


        public string Share(IStorageFile sFile)
        {
            return string.Empty;
        }

        public string Upload(IStorageFile sFile, string projectName)
        {
            string path = sFile.FilePath;
            string bomDocument = sFile.BomId;

            Log.Debug("SelsaRix.Upload() path:'{0}'. bomDocument:'{1}'", path, bomDocument);

            string fileName = Path.GetFileName(path);
            string metadataFileName;
            if (fileNames.TryGetValue(path, out metadataFileName))
            {
                fileName = Path.GetFileName(metadataFileName);
            }
            
            // Any type other than "CustomObjectDocument" is sent as "bom", so SendImage receives
            // only these two values from here and custom objects take its default branch.
            string bomDocumentType = sFile.BomDocumentType != "CustomObjectDocument" ? "bom" : sFile.BomDocumentType;

            // Holding the lock shared through BaseApi keeps concurrent callers from checking and
            // refreshing the token at the same time.
            lock (Models.BaseApi.ApiLocker)
            {
                if (!api.IsTokenValid())
                {
                    thumbnailApi.SetAccessToken(api);
                }
            }

            // Example: fileName "A12_row7.png" splits into "A12" and "row7.png", the "A12_" prefix
            // is removed, sourceId becomes "row7", and the first project with a row whose SourceId
            // is "row7" supplies the target id; with no match the BOM id stays. Without an
            // underscore, the BOM id itself is taken as the prefix.
            if (fileProjects != null && fileProjects.TryGetValue(bomDocument, out var documentProjects))
            {
                var nameParts = fileName.Split(new[] { '_' }, 2);
                var fileNameWithoutPrefix = fileName.Replace((nameParts.Length > 1 ? nameParts[0] : bomDocument) + "_", string.Empty);
                var sourceId = Path.GetFileNameWithoutExtension(fileNameWithoutPrefix);
                bomDocument = documentProjects
                    .FirstOrDefault(project => project.Rows.Any(row => row.SourceId == sourceId))
                    ?.ProjectId
                    ?? bomDocument;
            }

            byte[] img;
            using (Bitmap originalImg = new Bitmap(path))
            {
                using (Image resizedImage = ImageHelper.TimAndResizeImage(originalImg, 300, 300))
                {
                    using (var ms = new MemoryStream())
                    {
                        resizedImage.Save(ms, ImageFormat.Png);

                        img = ms.ToArray();
                    }
                }
            }

            // The returned name is the mapped or original file name, prefix included; only the
            // target id was changed above.
            SendImage(bomDocumentType, bomDocument, fileName, img);

            return fileName;
        }

        public void SetReferences(IEnumerable<IStorageFile> references, Action<IStorageFile, bool> updateReferenceProvider)
        {
            // references aren’t currently supported with images
        }

        #endregion

        #region Utils

        /// <summary>
        /// Wraps the one image in a dictionary keyed by its name, the shape the import calls take,
        /// and picks the endpoint by document type.
        /// </summary>
        private void SendImage(string bomType, string bomId, string imageName,  byte[] img)
        {
            var dict = new Dictionary<string, byte[]> { [imageName] = img };

            switch (bomType)
            {
                case "catalog":
                    thumbnailApi.ImportPartCatalogThumbnails(api.Login, bomId, dict);
                    break;
                case "bom":
                    thumbnailApi.ImportBOMThumbnails(api.Login, bomId, dict);
                    break;
                default:
                    thumbnailApi.ImportCustomObjectThumbnails(api.Login, bomId, dict);
                    break;
            }
        }

        #endregion

    }
}
