/*
 * Implements the history item interface with Undo and Redo that do nothing.
 */
using PrintEngine.UDF;

namespace PrintEngine.LabelEditor.CommandHistory
{
    public class AddCounterHistoryItem : IHistoryItem
    {
        public void Undo()
        {
        }

        public void Redo()
        {
        }
    }
}
