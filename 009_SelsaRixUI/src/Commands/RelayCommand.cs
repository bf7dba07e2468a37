using System;
using System.Windows.Input;

namespace SelsaRix.UI.Commands
{
    /// <summary>
    /// Command that passes its parameter, cast to T, to the action and the predicate.
    /// </summary>
    public class RelayCommand<T> : ICommand
    {
        private readonly Action<T> execute;
        private readonly Func<T, bool> canExecute;

        /// <summary>
        /// Re-query is driven by WPF's CommandManager, like WPF.Commands.Command.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        public RelayCommand(Action<T> execute, Func<T, bool> canExecute = null)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        /// <summary>
        /// A null parameter becomes default(T); with no predicate the command is always enabled.
        /// </summary>
        public bool CanExecute(object parameter) => canExecute?.Invoke(parameter is T value ? value : default(T)) ?? true;

        public void Execute(object parameter) => execute?.Invoke(parameter is T value ? value : default(T));
    }
}
