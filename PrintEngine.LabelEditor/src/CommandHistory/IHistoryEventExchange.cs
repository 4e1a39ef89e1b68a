using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using PrintEngine.UDF;

namespace PrintEngine.LabelEditor.CommandHistory
{
    /// <summary>
    /// None marks a change that neither adds nor removes entities.
    /// </summary>
    public enum HistoryChangeAction
    {
        /// <summary>Pushed a new history item onto the history stack.</summary>
        Push,
        /// <summary>Undid the current action.</summary>
        Undo,
        /// <summary>Redid an action.</summary>
        Redo,
        /// <summary>Cleared the undo stack.</summary>
        ClearUndo,
        /// <summary>Cleared the redo stack.</summary>
        ClearRedo,
        EntityAdd,
        EntityRemove,
        None
    }

    public class HistoryChangeArgs : EventArgs
    {
        public HistoryChangeAction Action { get; private set; }

        public HistoryChangeArgs(HistoryChangeAction action)
        {
            this.Action = action;
        }
    }

    public interface IHistoryItemEntities
    {
        ReadOnlyCollection<EntityBase> Entities { get; }
    }

    /// <summary>
    /// Reports the label numbers a history step touches.
    /// </summary>
    public interface IHistoryAffectedLabels
    {
        IEnumerable<int> GetAffectedLabels();
    }
}
