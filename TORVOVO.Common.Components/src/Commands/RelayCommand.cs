// Written for the build: the command that this assembly's view models import from
// TORVOVO.Common.Components.Commands. It is PrintEngine.UI.Common.RelayCommand (execute with
// its parameter, optional can-execute predicate, requery through the CommandManager) under this name.
using System;

namespace TORVOVO.Common.Components.Commands
{
    public class RelayCommand : PrintEngine.UI.Common.RelayCommand
    {
        public RelayCommand(Action<object> execute, Predicate<object> canExecute = null)
            : base(execute, canExecute)
        {
        }
    }
}
