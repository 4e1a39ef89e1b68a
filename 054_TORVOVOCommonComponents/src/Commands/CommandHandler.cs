// Written for the build: the typed command that the batch-print view models (save, open, delete and
// about pages) bind their buttons to: it hands the command parameter, as T, to its action, and asks
// its predicate whether it may run (requeried through the CommandManager).
using System;
using System.ComponentModel;
using System.Windows.Input;

namespace TORVOVO.Common.Components.Commands
{
    public class CommandHandler<T> : ICommand
    {
        private readonly Action<T> _execute;
        private readonly Func<object, bool> _canExecute;

        public CommandHandler(Action<T> execute, Func<object, bool> canExecute)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            _execute(ToParameter(parameter));
        }

        private static T ToParameter(object parameter)
        {
            if (parameter == null)
            {
                return default(T);
            }

            if (parameter is T value)
            {
                return value;
            }

            // A parameter written in XAML arrives as text ("True" for a bool?).
            return (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFrom(parameter);
        }
    }
}
