/*
 * Lets a handler refuse splitting a linked object; the flag starts true, so splitting stays
 * allowed unless a handler clears it.
 */
using System;

namespace PrintEngine.LabelEditor
{
    public class AskAppSplitLinkedObjectArgs : EventArgs
    {
        public bool EnableSplitLinkedObject
        {
            get { return m_EnableSplitLinkedObject; } 
            set { m_EnableSplitLinkedObject = value; }
        }
        private bool m_EnableSplitLinkedObject = true;
    }
}
