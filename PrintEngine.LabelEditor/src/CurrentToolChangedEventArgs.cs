/*
 * Reports a tool change with the new tool and, when known, the previous one; the one-argument
 * constructor leaves OldTool null.
 */
using System;

namespace PrintEngine.LabelEditor
{
    public class CurrentToolChangedEventArgs : EventArgs
    {
        public ITool NewTool { get; private set; }
        public ITool OldTool { get; private set; }

        public CurrentToolChangedEventArgs(ITool newTool)
        {
            this.NewTool = newTool;
            this.OldTool = null;
        }

        public CurrentToolChangedEventArgs(ITool newTool, ITool oldTool)
        {
            this.NewTool = newTool;
            this.OldTool = oldTool;
        }
    }
}
