/*
 * Collects history items pushed while a change block is open into one composite entry. The
 * composite is created by the first Begin and pushed to the base history by the End that leaves no
 * caller with an open level. Nesting is counted per caller id, and pushes made outside any block
 * go straight to the base history.
 */
using System.Collections.Generic;

namespace PrintEngine.LabelEditor.CommandHistory
{
    public class CompositeUndoHistory : UndoHistory
    {
        #region Private Properties

        private CompositeHistoryItem _currentHistoryItem;
        internal CompositeHistoryItem CurrentHistoryItem
        {
            get { return _currentHistoryItem; }
            private set { _currentHistoryItem = value; }
        }

        #endregion

        #region Constructors

        public CompositeUndoHistory(EditorSurface editorSurface)
            : base(editorSurface)
        { }

        #endregion


        #region Private Methods

        private bool IsTopOfNesting
        {
            get { return _nestingDepthsBuffer.Count == 0; }
        }

        private void AddNestingLevel(object levelOwnerId)
        {
            int currentNestingLevel;
            // A missing key leaves the out value at 0, so the first Begin for a caller stores 1.
            _nestingDepthsBuffer.TryGetValue(levelOwnerId, out currentNestingLevel);
            _nestingDepthsBuffer[levelOwnerId] = currentNestingLevel + 1;
        }

        private void LeaveNestingLevel(object levelOwnerId)
        {
            int currentNestingLevel;
            // Ending for a caller with no open level changes no count, yet EndChangeBlock still
            // closes the block if no other caller holds one.
            if (!_nestingDepthsBuffer.TryGetValue(levelOwnerId, out currentNestingLevel))
            {
                return;
            }

            --currentNestingLevel;
            if (currentNestingLevel == 0)
            {
                _nestingDepthsBuffer.Remove(levelOwnerId);
                return;
            }

            _nestingDepthsBuffer[levelOwnerId] = currentNestingLevel;
        }

        #endregion


        #region Public Methods

        public void BeginChangeBlock()
        {
            BeginChangeBlock(DefaultNestingLevelId);
        }

        public void BeginChangeBlock(object callerId)
        {
            if (CurrentHistoryItem == null)
            {
                CurrentHistoryItem = new CompositeHistoryItem();
            }

            AddNestingLevel(callerId);
        }

        public void EndChangeBlock()
        {
            EndChangeBlock(DefaultNestingLevelId);
        }

        /// <summary>
        /// Example: Begin(A), Begin(B), End(A) keeps the block open because B is still counted.
        /// End(B) then empties the buffer and pushes the composite.
        /// </summary>
        public void EndChangeBlock(object callerId)
        {
            LeaveNestingLevel(callerId);
            if (IsTopOfNesting)
            {
                var closedBlock = CurrentHistoryItem;
                // Cleared before pushing so the Push below reaches the base history instead of
                // adding the block to itself. A block with no items is dropped.
                CurrentHistoryItem = null;
                if (closedBlock != null && closedBlock.Count > 0)
                {
                    Push(closedBlock);
                }
            }
        }

        public void ClearChangeBlock()
        {
            CurrentHistoryItem.Clear();
        }

        public bool HasOpenChangeBlock(object callerId)
        {
            return _nestingDepthsBuffer.ContainsKey(callerId);
        }

        #endregion

        #region History Methods
        /// <summary>
        /// Declared with new, so only calls made through a CompositeUndoHistory reference are
        /// gathered into an open block. Calls through an UndoHistory reference reach the base
        /// method directly.
        /// </summary>
        public new void Push(IHistoryItem historyItem)
        {
            if (CurrentHistoryItem == null)
            {
                base.Push(historyItem);
            }
            else
            {
                CurrentHistoryItem.Add(historyItem);
            }
        }
        #endregion

        /// <summary>
        /// One static key shared by the parameterless Begin and End overloads, so all such calls
        /// nest together.
        /// </summary>
        private static readonly object DefaultNestingLevelId = new object();
        private readonly System.Collections.Generic.Dictionary<object, int> _nestingDepthsBuffer = new System.Collections.Generic.Dictionary<object, int>();
    }
}
