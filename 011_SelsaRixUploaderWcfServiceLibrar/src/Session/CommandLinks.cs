using System;
using System.Collections.Generic;
using System.Linq;
using SelsaRix.InternalLogger;
using SelsaRix.GarmeTia;
using SelsaRix.GarmeTia.Models.PusherEvent;

namespace SelsaRix.UploaderWcfServiceLibrary.Session
{
    /// <summary>
    /// Links each imported BOM to the imported catalogs its link pairs name (source names, matched
    /// against the session status entries). Runs after the imports, when the entries carry their ids.
    /// </summary>
    public class CommandLinks : CommandMetadata
    {
        private readonly UploaderLink uploaderLink;
        private readonly UploadDataStatus dataStatus;

        public CommandLinks(SelsaRixWebService api, UploaderLink uploaderLink, UploadDataStatus dataStatus, Action saveDataStatusProvider)
            : base(api, null, saveDataStatusProvider)
        {
            this.uploaderLink = uploaderLink;
            this.dataStatus = dataStatus;
        }

        public override void RunCommand()
        {
            try
            {
                foreach (var linkPair in uploaderLink?.linkPairs ?? new Dictionary<string, List<string>>())
                {
                    if (MetadataUploader.IsCancelled) return;
                    string bomId;
                    List<string> catalogIds;
                    lock (internalLocker)
                    {
                        bomId = dataStatus.data.FirstOrDefault(item => item.name == linkPair.Key)?.id;
                        catalogIds = dataStatus.data.Where(item => linkPair.Value?.Contains(item.name) == true && !string.IsNullOrEmpty(item.id))
                            .Select(item => item.id).ToList();
                    }

                    if (string.IsNullOrEmpty(bomId))
                    {
                        Log.Warn("CommandLinks.RunCommand(). '{0}' has no imported document to link.", linkPair.Key);
                        continue;
                    }

                    foreach (var catalogId in catalogIds)
                    {
                        bool linked = api.LinkBomToCatalog(bomId, catalogId);
                        Log.Info("CommandLinks.RunCommand(). BOM '{0}' linked to catalog '{1}': {2}", bomId, catalogId, linked);
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "CommandLinks.RunCommand(). Linking failed.");
            }
            finally
            {
                IsCompleted = true;
            }
        }

        public override void ExtractRemainingData(IReadOnlyList<DocumentResult> allImportedDocuments)
        {
        }
    }
}
