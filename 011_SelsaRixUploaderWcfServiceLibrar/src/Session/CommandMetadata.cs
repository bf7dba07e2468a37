using System;
using System.Collections.Generic;
using SelsaRix.GarmeTia;
using SelsaRix.GarmeTia.Models.PusherEvent;

namespace SelsaRix.UploaderWcfServiceLibrary.Session
{
    /// <summary>
    /// Base of the session commands. A command runs once (RunCommand), may receive import events for
    /// its TransactionId (OnEvent) and reports its end through IsCompleted; CommandManager then
    /// calls DisposeResources.
    /// </summary>
    public abstract class CommandMetadata
    {
        /// <summary>
        /// One lock for all commands: they change entries of the same session status list, which
        /// saveDataStatus writes out.
        /// </summary>
        protected static readonly object internalLocker = new object();

        private readonly object eventLocker = new object();

        protected readonly SelsaRixWebService api;
        protected readonly UploadConfiguration configuration;
        protected Action saveDataStatus;

        public bool IsCompleted { get; protected set; }
        public string TransactionId { get; protected set; }

        protected CommandMetadata(SelsaRixWebService api, UploadConfiguration configuration, Action saveDataStatusProvider)
        {
            this.api = api;
            this.configuration = configuration;
            saveDataStatus += saveDataStatusProvider;
        }

        public virtual void RunCommand()
        {
            IsCompleted = true;
        }

        public virtual void DisposeResources()
        {
            saveDataStatus = null;
        }

        /// <summary>
        /// An event of a transaction still running (Active, Pending, Anticipated) is only passed on;
        /// the first final one hands the imported documents to the command and completes it.
        /// </summary>
        public virtual void OnEvent(ImportEvent eventObject)
        {
            lock (eventLocker)
            {
                if (IsCompleted || !IsFinal(eventObject?.Status))
                {
                    return;
                }

                var documents = eventObject.Documents ?? new List<DocumentResult>();
                OnEventCompleted(documents);
                ExtractRemainingData(documents);
                IsCompleted = true;
            }
        }

        public abstract void ExtractRemainingData(IReadOnlyList<DocumentResult> allImportedDocuments);

        protected virtual void OnEventCompleted(List<DocumentResult> documentResults)
        {
        }

        protected static bool IsFinal(string status)
        {
            return !string.IsNullOrEmpty(status)
                && !status.Equals("Active", StringComparison.OrdinalIgnoreCase)
                && !status.Equals("Pending", StringComparison.OrdinalIgnoreCase)
                && !status.Equals("Anticipated", StringComparison.OrdinalIgnoreCase);
        }
    }
}
