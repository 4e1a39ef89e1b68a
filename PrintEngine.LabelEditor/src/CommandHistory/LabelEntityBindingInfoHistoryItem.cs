/*
 * Declares an entity type that has only a parameterless constructor, and an unbind history item
 * whose Undo and Redo change nothing.
 */
using System.Windows;
using PrintEngine.UDF;
using System.Windows.Forms;
using PrintEngine.UDF.Databinding;

namespace PrintEngine.LabelEditor.CommandHistory
{
    public class LabelEntityBindingInfoEntity
    {
        public LabelEntityBindingInfoEntity()
        {
        }        
    }

    public class LabelEntityUnbindHistoryItem : IHistoryItem
    {
        public void Undo()
        {
        }

        public void Redo()
        {
        }
    }
}
