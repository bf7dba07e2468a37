/*
 * Adapts a CommandMetadata to ICommand and lets CommandInvoker drive it through that interface.
 * The invoker passes run, event, completion, transaction-id and dispose calls to its command.
 * HandleCommand passes each of them on to the wrapped receiver.
 */
using SelsaRix.GarmeTia.Models.Session;
using SelsaRix.UploaderWcfServiceLibrary.Session;
using SelsaRix.GarmeTia.Models.PusherEvent;

namespace SelsaRix.UploaderWcfServiceLibrary.Session
{
    public class HandleCommand : ICommand
    {
        private readonly CommandMetadata commandReceiver;
        /// <summary>
        /// A null receiver reads as not completed and gives a null transaction id.
        /// </summary>
        public bool IsCompleted => commandReceiver?.IsCompleted ?? false;
        public string TransactionId => commandReceiver?.TransactionId;

        public HandleCommand(CommandMetadata receiver)
        {

            commandReceiver = receiver;
        }

        public void OnEvent(ImportEvent eventObject)
        {
            commandReceiver.OnEvent(eventObject);
        }

        public void Execute()
        {
            commandReceiver.RunCommand();
        }

        public void DisposeResources()
        {
            commandReceiver.DisposeResources();
        }
    }

    public class CommandInvoker
    {
        /// <summary>
        /// The invoker holds one command for its lifetime and only works through the ICommand
        /// members.
        /// </summary>
        private readonly ICommand command;

        public CommandInvoker(ICommand command)
        {
            this.command = command;
        }

        public bool IsCompleted()
        {
            return command.IsCompleted;
        }

        public string GetTransactionId()
        {
            return command.TransactionId;
        }

        public void OnEvent(ImportEvent eventObject)
        {
            command.OnEvent(eventObject);
        }

        public void RunCommand()
        {
            command.Execute();
        }

        public void DisposeCommand()
        {
            command.DisposeResources();
        }
    }
}
