// Stand-in for the Prism library (Prism.Commands, Prism.Mvvm), which no package registry here
// serves: only the members that miraLor calls.
using System.ComponentModel;
using System.Windows.Input;

namespace Prism.Commands
{
    /// <summary>
    /// ICommand that hands its CommandParameter, as T, to the action and can always execute.
    /// </summary>
    public class DelegateCommand<T> : ICommand
    {
        private readonly Action<T> _execute;

        public DelegateCommand(Action<T> execute)
        {
            _execute = execute;
        }

        public event EventHandler? CanExecuteChanged { add { } remove { } }
        public bool CanExecute(object? parameter) => true;
        public void Execute(object? parameter) => _execute((T)parameter!);
    }

    /// <summary>
    /// ICommand that runs an action with no parameter and can always execute.
    /// </summary>
    public class DelegateCommand : DelegateCommand<object?>
    {
        public DelegateCommand(Action execute) : base(_ => execute()) { }
    }
}

namespace Prism.Mvvm
{
    /// <summary>
    /// Base for view models that raise PropertyChanged.
    /// </summary>
    public abstract class BindableBase : INotifyPropertyChanged
    {
#pragma warning disable CS0067 // a view model that raises PropertyChanged declares its own event
        public event PropertyChangedEventHandler? PropertyChanged;
#pragma warning restore CS0067
    }
}
