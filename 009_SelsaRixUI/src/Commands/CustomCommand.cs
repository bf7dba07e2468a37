using System;

namespace SelsaRix.UI.Commands
{
    /// <summary>
    /// The parameterless WPF.Commands.Command under the name the view models outside this library
    /// (001, 002) use.
    /// </summary>
    public class CustomCommand : WPF.Commands.Command
    {
        public CustomCommand(Action execute, Func<bool> canExecute = null) : base(execute, canExecute)
        {
        }
    }
}
