/*
 * Wraps a parameterless action and an optional availability check as a WPF command; controls bound
 * to it re-evaluate availability whenever WPF's command manager suggests a requery.
 */
using System;
using System.Windows.Input;

namespace SelsaRix.UI.WPF.Commands
{
    public class Command : ICommand
    {
        private readonly Action execute;
        private readonly Func<bool> canExecute;

        public event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        public Command(Action execute, Func<bool> canExecute = null)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        /// <summary>
        /// Both members ignore the parameter; with no check supplied the command is always enabled.
        /// </summary>
        public bool CanExecute(object parameter) => canExecute?.Invoke() ?? true;
        public void Execute(object parameter) => execute?.Invoke();
    }
}
