using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using SelsaRix.InternalLogger;
using SelsaRix.GarmeTia;
using SelsaRix.GarmeTia.Models.Command;
using SelsaRix.GarmeTia.Models.PusherEvent;
using SelsaRix.GarmeTia.Models.Session;

namespace SelsaRix.UploaderWcfServiceLibrary.Session
{
    /// <summary>
    /// Imports one source (a JSON file: a BOM, a catalog or a custom object, by source.type) with the
    /// asynchronous import and waits for its transaction: a push event when the pusher service is
    /// connected, else the transaction status read every few seconds. The documents created are kept
    /// in importedInstances and the first one's id in source.id. A source whose file is gone was
    /// imported by an earlier run of the session, so only its remaining work is left.
    /// </summary>
    public abstract class CommandInstance : CommandMetadata
    {
        private const int StatusPollMilliseconds = 2000;

        protected readonly UploadDataInfo source;
        protected readonly List<DocumentResult> importedInstances = new List<DocumentResult>();
        private string finalStatus;

        protected CommandInstance(SelsaRixWebService api, UploadConfiguration configuration, UploadDataInfo source, Action saveDataStatusProvider)
            : base(api, configuration, saveDataStatusProvider)
        {
            this.source = source;
        }

        public override void RunCommand()
        {
            if (!File.Exists(source.name))
            {
                Log.Info("CommandInstance.RunCommand(). Source '{0}' is already imported. id:'{1}'", source.name, source.id);
                IsCompleted = true;
                return;
            }

            try
            {
                SetState(DataStatus.InProgress, null);
                var json = File.ReadAllText(source.name);
                var sourceName = Path.GetFileNameWithoutExtension(source.name);
                ImportEvent importEvent;
                switch (source.type)
                {
                    case DataType.Catalog:
                        importEvent = api.ImportPartCatalogAsync(json, sourceName);
                        break;
                    case DataType.Project:
                        importEvent = api.ImportCustomObjectAsync(json, sourceName);
                        break;
                    default:
                        importEvent = api.ImportBOMAsync(json, sourceName);
                        break;
                }

                TransactionId = importEvent?.Txnid;
                Log.Info("CommandInstance.RunCommand(). Import of '{0}' queued. transaction:'{1}'. status:'{2}'", source.name, TransactionId, importEvent?.Status);
                if (string.IsNullOrEmpty(TransactionId))
                {
                    SetState(DataStatus.Failed, "The import was not accepted");
                    IsCompleted = true;
                    return;
                }

                while (!IsCompleted)
                {
                    OnEvent(importEvent);
                    if (IsCompleted)
                    {
                        break;
                    }

                    Thread.Sleep(StatusPollMilliseconds);
                    importEvent = api.GetImportStatus(TransactionId);
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "CommandInstance.RunCommand(). Import of '{0}' failed.", source.name);
                SetState(DataStatus.InternalError, CommandMessages.CommandFailedWithMessage(e.Message));
                IsCompleted = true;
            }
        }

        public override void OnEvent(ImportEvent eventObject)
        {
            if (!IsCompleted && !IsFinal(eventObject?.Status) && Enum.TryParse(eventObject?.Status, true, out DataStatus running))
            {
                SetState(running, null);
            }

            finalStatus = eventObject?.Status;
            base.OnEvent(eventObject);
        }

        /// <summary>
        /// A completed import with documents leaves the source Created; its files are still to be
        /// sent. Other final states (Error, Warning, SourceVersionChanged...) are kept as the server
        /// named them.
        /// </summary>
        protected override void OnEventCompleted(List<DocumentResult> documentResults)
        {
            importedInstances.AddRange(documentResults);
            var root = documentResults.FirstOrDefault(document => string.IsNullOrEmpty(document.ParentId)) ?? documentResults.FirstOrDefault();
            lock (internalLocker)
            {
                source.id = root?.Id ?? source.id;
            }

            if (!Enum.TryParse(finalStatus, true, out DataStatus state) || state == DataStatus.Completed)
            {
                SetState(documentResults.Count > 0 ? DataStatus.Created : DataStatus.Failed, documentResults.Count > 0 ? "Success" : "No document was created");
            }
            else
            {
                SetState(state, "The import ended with the status " + finalStatus);
            }
        }

        protected void SetState(DataStatus state, string toolTip)
        {
            lock (internalLocker)
            {
                source.state = state;
                source.toolTip = toolTip ?? source.toolTip;
                source.dateAdded = DateTime.Now.Ticks;
                saveDataStatus?.Invoke();
            }
        }
    }
}
