/*
 * Contract for session commands: a command receives ImportEvent notifications through OnEvent,
 * runs via Execute, reports a transaction id and a completion flag, and releases its resources in
 * DisposeResources.
 */
using SelsaRix.GarmeTia.Models.PusherEvent;
using System.Data.Entity;
using SelsaRix.GarmeTia;
using SelsaRix.UploaderWcfServiceLibrary.Db;
using SelsaRix.InternalLogger;
using SelsaRix.UploaderStorage;

namespace SelsaRix.UploaderWcfServiceLibrary.Session
{
    public interface ICommand
    {
        bool IsCompleted { get; }
        string TransactionId { get; }

        void OnEvent(ImportEvent eventObject);
        void Execute();
        void DisposeResources();
    }
}
