/*
 * Adapts a delegate and an optional predicate to ICommand for WPF bindings; without a predicate
 * the command is always executable, and WPF's CommandManager decides when controls re-check it.
 */
using System;
using System.Windows.Input;

namespace miraLor.Dashboard.Utility
{
    public class RelayCommand : ICommand
    {
        private readonly Action<object> _execute;
        private readonly Predicate<object> _canExecute;

        public RelayCommand(Action<object> execute, Predicate<object> canExecute = null)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public bool CanExecute(object parameter) => _canExecute?.Invoke(parameter) ?? true;
        public void Execute(object parameter) => _execute(parameter);
        public event EventHandler CanExecuteChanged
        {
            // Handlers are forwarded to RequerySuggested, so CanExecute is re-queried on WPF's own
            // input and focus triggers rather than on demand.
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }
    }
}
