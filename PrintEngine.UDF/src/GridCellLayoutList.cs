/*
 * Presents a read-only copy of the inclusive slice FirstIndex..LastIndex of an observable list of
 * doubles, and keeps it in step when source items inside that slice are replaced. Any change made
 * from outside throws NotSupportedException. Only the constructor, the Source setter and the
 * replace handler may edit the list, and each does so by raising a counter around its work.
 * Dispose detaches the list from the source's change event.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace PrintEngine.UDF
{
    public class GridCellLayoutList : ObservableCollection<double>, IDisposable
    {
        /// <summary>
        /// Above zero while an internal edit runs; every overridden mutator checks it.
        /// </summary>
        private int _innerOperationCounter;

        private ObservableCollection<double> _source;

        public GridCellLayoutList(ObservableCollection<double> source, int firstIndex, int lastIndex)
        {
            _innerOperationCounter++;
            _source = source;
            FirstIndex = firstIndex;
            LastIndex = lastIndex;
            _source.CollectionChanged += SourceCollectionChanged;

            // The slice must lie inside the source; for example, indexes 2 to 4 copy three values.
            for (int i = FirstIndex; i <= LastIndex; i++)
            {
                Add(_source[i]);
            }
            _innerOperationCounter--;
        }

        private void SourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            // Only replacements inside the slice are mirrored, so with FirstIndex 2 a change at
            // source index 3 updates item 1. Other kinds of source change leave the copy as it is.
            if ((args.Action == NotifyCollectionChangedAction.Replace) && (args.NewStartingIndex >= FirstIndex) && (args.NewStartingIndex <= LastIndex))
            {
                _innerOperationCounter++;
                this[args.NewStartingIndex - FirstIndex] = (double)args.NewItems[0];
                _innerOperationCounter--;
            }
        }

        protected override void ClearItems()
        {
            if (IsInnerOperation)
            {
                base.ClearItems();
                return;
            }
            throw new NotSupportedException();
        }

        protected override void InsertItem(int index, double item)
        {
            if (IsInnerOperation)
            {
                base.InsertItem(index, item);
                return;
            }
            throw new NotSupportedException();
        }

        protected override void MoveItem(int oldIndex, int newIndex)
        {
            if (IsInnerOperation)
            {
                base.MoveItem(oldIndex, newIndex);
                return;
            }
            throw new NotSupportedException();
        }

        protected override void RemoveItem(int index)
        {
            if (IsInnerOperation)
            {
                base.RemoveItem(index);
                return;
            }
            throw new NotSupportedException();
        }

        protected override void SetItem(int index, double item)
        {
            if (IsInnerOperation)
            {
                base.SetItem(index, item);
                return;
            }
            throw new NotSupportedException();
        }

        public int FirstIndex { get; private set; }

        public int LastIndex { get; private set; }

        internal ObservableCollection<double> Source
        {
            get => _source;
            set
            {
                // Moves the subscription to the new source and rebuilds the slice over the same
                // indexes.
                _innerOperationCounter++;
                if (_source != null)
                {
                    _source.CollectionChanged -= SourceCollectionChanged;
                }
                _source = value;
                _source.CollectionChanged += SourceCollectionChanged;
                Clear();
                for (int i = FirstIndex; i <= LastIndex; i++)
                {
                    Add(_source[i]);
                }

                _innerOperationCounter--;
            }
        }

        private bool IsInnerOperation => _innerOperationCounter > 0;

        public void Dispose()
        {
            // Unsubscribing stops the source from updating this list after disposal.
            _source.CollectionChanged -= SourceCollectionChanged;
        }

        public GridCellLayoutList Clone(ObservableCollection<double> source)
        {
            // The copy follows the given source, not this list's source.
            return new GridCellLayoutList(source, FirstIndex, LastIndex);
        }
    }
}
