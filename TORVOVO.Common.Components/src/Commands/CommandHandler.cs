// Written for the build: the typed command that the batch-print view models (save, open, delete and
// about pages) bind their buttons to: PrintEngine.UI.Common's RelayCommand that hands the command parameter, as T, to
// its action, and asks its predicate whether it may run.
using System;
using System.ComponentModel;
using PrintEngine.UI.Common;

namespace TORVOVO.Common.Components.Commands
{
    public class CommandHandler<T> : RelayCommand
    {
        public CommandHandler(Action<T> execute, Func<object, bool> canExecute)
            : base(execute == null ? null : new Action<object>(p => execute(ToParameter(p))), canExecute == null ? null : new Predicate<object>(canExecute))
        {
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
