// Written for the build: the delete and cut commands a label editor hands to its host; both act
// on the selection of the editor surface they are given.
using System;
using System.Windows.Input;
using PrintEngine.LabelEditor;

namespace TORVOVO.Common.Components
{
    public static class LabelEditorCommands
    {
        public abstract class EditorSurfaceCommand : ICommand
        {
            public EditorSurface EditorSurface { get; set; }

            public event EventHandler CanExecuteChanged
            {
                add { CommandManager.RequerySuggested += value; }
                remove { CommandManager.RequerySuggested -= value; }
            }

            public abstract bool CanExecute(object parameter);

            public abstract void Execute(object parameter);
        }

        /// <summary>Deletes the selected objects.</summary>
        public class DeleteCommand : EditorSurfaceCommand
        {
            public override bool CanExecute(object parameter)
            {
                return EditorSurface != null && EditorSurface.CanDeleteSelectedObjects();
            }

            public override void Execute(object parameter)
            {
                if (CanExecute(parameter))
                {
                    EditorSurface.DeleteSelectedObjects();
                }
            }
        }

        /// <summary>Cuts the selected objects to the clipboard.</summary>
        public class CutCommand : EditorSurfaceCommand
        {
            public override bool CanExecute(object parameter)
            {
                return EditorSurface != null && EditorSurface.CanCutToClipboard();
            }

            public override void Execute(object parameter)
            {
                EditorSurface?.CutToClipboard();
            }
        }
    }
}
