using System.Collections.Generic;

namespace PrintEngine.LabelEditor.CommandHistory
{
    /// <summary>
    /// This interface is used by any class wanting to expose the LabelNumbers that
    /// will be affected by an Undo/Redo operation.
    /// </summary>
    public interface IHistoryAffectedLabels
    {
        /// <summary>
        /// Gets the affected labels.
        /// </summary>
        /// <returns></returns>
        IEnumerable<int> GetAffectedLabels();
    }
}
