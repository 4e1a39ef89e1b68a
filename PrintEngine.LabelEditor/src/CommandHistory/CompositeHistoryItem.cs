/*
 * Groups several history items so they undo and redo as one step: children run forward on Redo and
 * backward on Undo. The editor surface is passed to every child that takes one. It is read back
 * only when all of those children share one surface. Affected label numbers are gathered from
 * whichever children report them.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using PrintEngine.Logging;

namespace PrintEngine.LabelEditor.CommandHistory
{
    [System.Serializable]    
    [System.Diagnostics.DebuggerDisplay("History Items Count = {Count}")]
    internal class CompositeHistoryItem : IHistoryItemEx, IHistoryAffectedLabels
    {
        #region Private Members

        private readonly IList<IHistoryItem> _historyItems;
        #endregion
        #region Constructors

        public CompositeHistoryItem()
        {
            _historyItems = new List<IHistoryItem>();
        }

        public CompositeHistoryItem(IEnumerable<IHistoryItem> items)
        {
            // The given items are copied into a new list, so later changes to the caller's
            // sequence do not reach this group.
            _historyItems = new List<IHistoryItem>(items);
        }

        #endregion

        #region Public Properties

        public ReadOnlyCollection<IHistoryItem> HistoryItems
        {
            get { return new ReadOnlyCollection<IHistoryItem>(_historyItems); }
        }


        public int Count
        {
            get { return _historyItems.Count; }
        }        

        #endregion

        #region Public Methods

        public void Add(IHistoryItem historyItem)
        {
            _historyItems.Add(historyItem);
        }


        public void Clear()
        {
            _historyItems.Clear();
        }
        #endregion



        public IEditorSurface EditorSurface
        {
            get
            {
                // SingleOrDefault yields null when no child carries a surface and throws when
                // children hold two or more distinct surfaces. The debug message therefore covers
                // only the empty or single-null case.
                var surfaces = _historyItems.OfType<IHistoryItemEx>().Select(x => x.EditorSurface).Distinct();
                var result = surfaces.SingleOrDefault();
                if (result == null)
                    ProxyLogger.Instance.DebugFormat("CompositeHistoryItem has {0} items which lack a single valid editor surface.", _historyItems.Count);

                return result;
            }
            set
            {
                foreach (var item in _historyItems.OfType<IHistoryItemEx>())
                {
                    item.EditorSurface = value;
                }
            }
        }

        #region Implementation of IHistoryItem

        public void Undo()
        {
            // This Reverse is LINQ's and leaves the stored order unchanged. Undoing last-to-first
            // lets each child see the state that its own Redo left.
            foreach (IHistoryItem item in _historyItems.Reverse())
                item.Undo();
        }

        public void Redo()
        {
            foreach (IHistoryItem item in _historyItems)
                item.Redo();
        }

        #endregion

        IEnumerable<int> IHistoryAffectedLabels.GetAffectedLabels()
        {
            // Numbers are concatenated as reported, so a label touched by two children appears
            // twice.
            return _historyItems.OfType<IHistoryAffectedLabels>().SelectMany(x => x.GetAffectedLabels());
        }
    }
}
