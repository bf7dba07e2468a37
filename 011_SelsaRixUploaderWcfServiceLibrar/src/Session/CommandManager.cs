/*
 * Static registry that runs upload commands and routes server events to them. Each Add method
 * wraps a command in a CommandInvoker and stores it by key under one shared lock, replacing any
 * earlier command with the same key. WaitUntilCompleted starts a snapshot of these commands in
 * batches, waits for each one to finish, then disposes and removes it. Catalog and custom object
 * commands report request ids through per-item reference monitors; GetReadyRequestIds drains those
 * ids.
 */
using SelsaRix.GarmeTia;
using SelsaRix.GarmeTia.Models.PusherEvent;
using SelsaRix.UploaderWcfServiceLibrary.Db;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelsaRix.InternalLogger;

namespace SelsaRix.UploaderWcfServiceLibrary.Session
{
    public static class CommandManager
    {     
        /// <summary>
        /// Largest number of commands started together in WaitUntilCompleted. For example, 25
        /// commands run as batches of 10, 10 and 5, and each batch finishes before the next starts.
        /// </summary>
        const int chunkSize = 10;
        private static readonly object locker = new object();

        /// <summary>
        /// Pending commands, keyed by source name or by the fixed keys links and views.
        /// </summary>
        private static readonly Dictionary<string, CommandInvoker> invokers = new Dictionary<string, CommandInvoker>();
        private static readonly List<CommandReferenceMonitor> referenceMonitorList = new List<CommandReferenceMonitor>();
        private static readonly List<string> requestIds = new List<string>();

        private static Action updateStatus;
        private static PusherClient pusher;
        /// <summary>
        /// Set only after connect, subscribe and listen all succeed; after an exception it stays
        /// false, so a later call tries again.
        /// </summary>
        private static bool pusherIsConnected;

        /// <summary>
        /// Registers the status update callback that is handed to newly added commands.
        /// The supplied provider is invoked under the manager's lock.
        /// </summary>
        public static void SetDataStatusProvider(Action saveDataStatusProvider)
        {
            // Setting null before adding leaves a single handler, so a second call replaces the
            // provider instead of chaining both.
            updateStatus = null;
            updateStatus += () =>
            {
                lock (locker)
                {
                    saveDataStatusProvider();
                }
            };
        }

        public static void InitPusherService(string appKey, string channelName, string eventName)
        {
            if( pusherIsConnected )
            {
                return;
            }
            try
            {
                pusher = new PusherClient(appKey, null);
                pusher.Connect();
                pusher.Subscribe(channelName);
                pusher.ListenForEvent(eventName, (data) =>
                {
                    // The payload is decoded twice: the outer event's Event field holds the import
                    // event as its own JSON text.
                    var pusherEvent = JSONSerializaer.Deserialize<PusherDataEvent>(data);
                    var importEvent = JSONSerializaer.Deserialize<ImportEvent>(pusherEvent.Event);
                    // Events are routed by transaction id to the first matching command; an event
                    // with no match is dropped. The dictionary is read here under the lock.
                    CommandInvoker target;
                    lock (locker)
                    {
                        target = invokers.FirstOrDefault(invoker => invoker.Value.GetTransactionId() == importEvent.Txnid).Value;
                    }
                    // Called outside the lock, so the handler's work does not block registering or
                    // removing commands.
                    target?.OnEvent(importEvent);
                });
                pusherIsConnected = true;
            }
            catch(Exception ex)
            {
                Log.Error(ex, $"CommandManager. Pusher init exception: {ex.Message}");
            }
        }
       
        public static void DisposePusherService()
        {
            try
            {
                // Any exception here is swallowed, including one from a pusher that was never
                // created; the flag is cleared regardless, so InitPusherService can connect again.
                pusher.Dispose();
            }
            catch
            { 
            }
            finally
            {
                pusherIsConnected = false;
            }
        }

        public static void AddCommandBom(GarmeTia.SelsaRixWebService api, UploadConfiguration configuration, UploadDataInfo source)
        {
            // The command keeps the updateStatus delegate current at this moment; a later
            // SetDataStatusProvider call does not reach it.
            CommandBom commandBom = new CommandBom(api, configuration, source, updateStatus);
            AddReceiver(source.name, commandBom);
        }

        public static void AddCommandCatalog(GarmeTia.SelsaRixWebService api, UploadConfiguration configuration, UploadDataInfo source, UploadFile[] uploadFiles, Func<UploadFilesRequest, bool> sendFilesProvider)
        {
            // Commands for the same source name share one reference monitor.
            // CompleteReferenceMonitor is passed in so the command can release its request ids
            // when done.
            CommandCatalog commandCatalog = new CommandCatalog(api, configuration, source, uploadFiles, updateStatus, AddReferenceMonitor(source.name), sendFilesProvider, CompleteReferenceMonitor, "ItemsDocument");
            AddReceiver(source.name, commandCatalog);
        }

        public static void AddCommandCustomObject(GarmeTia.SelsaRixWebService api, UploadConfiguration configuration, UploadDataInfo source, UploadFile[] uploadFiles, Func<UploadFilesRequest, bool> sendFilesProvider)
        {
            CommandCustomObject commandCustomObject = new CommandCustomObject(api, configuration, source, uploadFiles, updateStatus, AddReferenceMonitor(source.name), sendFilesProvider, CompleteReferenceMonitor);
            AddReceiver(source.name, commandCustomObject);
        }

        public static void AddCommandLinks(GarmeTia.SelsaRixWebService api, UploaderLink uploaderLink, UploadDataStatus dataStatus)
        {
            CommandLinks commandLinks = new CommandLinks(api, uploaderLink, dataStatus, updateStatus);
            // Fixed key: registering links again before the first command finishes replaces the
            // pending command.
            AddReceiver("links", commandLinks);
        }

        public static void AddCommandViews(GarmeTia.SelsaRixWebService api, UploadConfiguration configuration, UploadDataStatus dataStatus)
        {
            CommandViews commandViews = new CommandViews(api, configuration, dataStatus, updateStatus);
            AddReceiver("views", commandViews);
        }

        private static void AddReceiver(string key, CommandMetadata receiver)
        {
            CommandInvoker invoker = new CommandInvoker(new HandleCommand(receiver));
            lock (locker)
            {
                invokers[key] = invoker;
            }
        }

        public static bool CommandExists(string key)
        {
            lock (locker)
            {
                return invokers.ContainsKey(key);
            }
        }

        public static void WaitUntilCompleted()
        {
            IEnumerable<KeyValuePair<string, CommandInvoker>> invokersCopy;
            lock (locker)
            {
                // Copies the dictionary under the lock, so commands added during this call are not
                // started by it.
                invokersCopy = new Dictionary<string, CommandInvoker>(invokers);
            }
            for (int i = 0; i < invokersCopy.Count(); i = i + chunkSize)
            {
                // Cancellation is checked only between batches; on cancel, every command still
                // registered is dropped and the method returns.
                if ( MetadataUploader.IsCancelled )
                {
                    lock (locker)
                    {
                        invokers.Clear();
                    }
                    return;
                }
                var tasks = invokersCopy.Skip(i).Take(chunkSize).ToArray().Select( (chunkItem) =>
                {
                    Task task = Task.Run(async () =>
                    {
                        chunkItem.Value.RunCommand();
                        // After starting the command, this loop polls once per second until the
                        // command reports completion.
                        while (!chunkItem.Value.IsCompleted())
                        {
                            await Task.Delay(1000);
                        }
                        RemoveCommand(chunkItem.Key);
                    });
                    return task;
                }).ToArray();
                // If any task in the batch faults, WaitAll throws an AggregateException and the
                // later batches are not started.
                Task.WaitAll(tasks);
            }
        }

        /// <summary>
        /// Copies and clears the ids in one lock, so each id is returned to exactly one caller.
        /// </summary>
        public static List<string> GetReadyRequestIds()
        {
            List<string> ids;
            lock (locker)
            {
                ids = requestIds.ToList();
                requestIds.Clear();
            }
            return ids;
        }

        private static void RemoveCommand(string key)
        {
            lock (locker)
            {
                invokers[key].DisposeCommand();
                invokers.Remove(key);
            }
        }

        /// <summary>
        /// Returns the existing monitor for this item name, or creates and registers a new one.
        /// </summary>
        private static CommandReferenceMonitor AddReferenceMonitor(string key)
        {
            lock (locker)
            {
                CommandReferenceMonitor commandReferenceMonitor = referenceMonitorList.FirstOrDefault(referenceMonitorItem => referenceMonitorItem.ItemName == key);
                if (commandReferenceMonitor != null)
                {
                    return commandReferenceMonitor;
                }
                commandReferenceMonitor = new CommandReferenceMonitor() { ItemName = key };
                referenceMonitorList.Add(commandReferenceMonitor);
                return commandReferenceMonitor;
            }
        }

        /// <summary>
        /// Moves the monitor's request ids into the ready list and forgets the monitor; an unknown
        /// name, including a second call for the same name, does nothing.
        /// </summary>
        private static void CompleteReferenceMonitor(string key)
        {
            lock (locker)
            {
                var commandReferenceMonitor = referenceMonitorList.FirstOrDefault(referenceMonitorItem => referenceMonitorItem.ItemName == key);
                if (commandReferenceMonitor == null)
                {
                    return;
                }
                requestIds.AddRange(commandReferenceMonitor.RequestIds);
                referenceMonitorList.Remove(commandReferenceMonitor);
            }
        }
    }
}
