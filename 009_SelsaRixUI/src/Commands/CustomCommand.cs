using System;
using System.Windows.Input;

namespace SelsaRix.UI.Commands
{
    /// <summary>
    /// Parameterless command for view models outside this library (001, 002). The parameter WPF
    /// passes is ignored.
    /// </summary>
    public class CustomCommand : ICommand
    {
        private readonly Action execute;
        private readonly Func<bool> canExecute;

        public event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        public CustomCommand(Action execute, Func<bool> canExecute = null)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        public bool CanExecute(object parameter) => canExecute?.Invoke() ?? true;

        public void Execute(object parameter) => execute?.Invoke();
    }
}
