// Written for the build: the typed command that the apps import from TORVOVO.Common.Components.Commands.
// It is PrintEngine.UI.Common.RelayCommand<T> under this name, as RelayCommand is.
using System;

namespace TORVOVO.Common.Components.Commands
{
    public class RelayCommand<T> : PrintEngine.UI.Common.RelayCommand<T>
    {
        public RelayCommand(Action<T> execute, Predicate<T> canExecute = null)
            : base(execute, canExecute)
        {
        }
    }
}
