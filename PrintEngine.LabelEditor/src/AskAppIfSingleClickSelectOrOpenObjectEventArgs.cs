/*
 * Carries the clicked shape to the host so the host can decide whether a single click selects or
 * opens it. SelectObject and OpenObject read and write one flag, which starts as select.
 */
using System;

namespace PrintEngine.LabelEditor
{
    public class AskAppIfSingleClickSelectOrOpenObjectEventArgs : EventArgs
    {
        public bool SelectObject
        {
            get { return m_SelectObject; }
            set { m_SelectObject = value; }
        }

        public bool OpenObject
        {
            get { return !SelectObject; }
            set { m_SelectObject = !value; }
        }

        private bool m_SelectObject = true;

        public IShape Shape { get; private set; }

        public AskAppIfSingleClickSelectOrOpenObjectEventArgs(IShape shape)
        {
            this.Shape = shape;
        }
    }
}
