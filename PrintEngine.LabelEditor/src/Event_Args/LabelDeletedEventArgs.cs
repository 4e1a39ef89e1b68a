using System;

namespace PrintEngine.LabelEditor.Event_Args
{
    /// <summary>
    /// Custom arguments class to send down label information whenever
    /// a label is deleted.
    /// </summary>
    public class LabelDeletedEventArgs : EventArgs
    {
        #region Properties
        #region LabelIndex
        /// <summary>
        /// Gets the index of the label which was deleted.
        /// </summary>
        public int LabelIndex { get; private set; }
        #endregion
        #endregion

        #region Constructors

        /// <summary>
        /// The index is stored as given; no range check is made.
        /// </summary>
        public LabelDeletedEventArgs(int lblIndex)
        {
            LabelIndex = lblIndex;
        } 
        #endregion
    }
}
