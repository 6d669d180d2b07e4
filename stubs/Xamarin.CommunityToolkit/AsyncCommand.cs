// Stands in for Xamarin.CommunityToolkit AsyncCommand<T>: a command that runs a Task.
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Xamarin.CommunityToolkit.ObjectModel
{
    public class AsyncCommand<T> : ICommand
    {
        private readonly Func<T, Task> _execute;

        public AsyncCommand(Func<T, Task> execute)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
        }

        public event EventHandler CanExecuteChanged
        {
            add
            {
            }
            remove
            {
            }
        }

        public bool CanExecute(object parameter) => true;

        public Task ExecuteAsync(T parameter) => _execute(parameter);

        // As a bound command it is fired and forgotten: the Task runs on and its failure stays in it.
        public void Execute(object parameter) => ExecuteAsync(parameter is T value ? value : default);
    }
}
