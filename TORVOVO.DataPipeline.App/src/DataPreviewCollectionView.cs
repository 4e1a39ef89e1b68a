/*
 * Presents a DataPreviewViewModel's rows to WPF as a CollectionView. Count, lookup and index
 * queries are answered from the view model's Data snapshot, and its ItemProperties are exposed so
 * a bound grid can build one column per entry.
 */
using TORVOVO.DataPipeline.App.DataMapping;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;

namespace TORVOVO.DataPipeline.App
{
    public class DataPreviewCollectionView : CollectionView, IItemProperties
    {
        public DataPreviewCollectionView(DataPreviewViewModel viewModel)
            : base(viewModel)
        {
            ViewModel = viewModel;
        }

        public ReadOnlyCollection<ItemPropertyInfo> ItemProperties
        {
            get { return new ReadOnlyCollection<ItemPropertyInfo>(ViewModel.ItemProperties); }
        }

        protected DataPreviewViewModel ViewModel { get; private set; }

        public override int Count
        {
            // Reports no items while a refresh is deferred.
            get { return IsRefreshDeferred ? 0 : ViewModel.Data.Count; }
        }

        public override bool IsEmpty
        {
            get { return ViewModel.IsEmpty; }
        }

        public override int IndexOf(object item)
        {
            if (!IsRefreshDeferred)
            {
                // Pairs each row with its position and matches by reference rather than Equals, so
                // an equal but distinct object yields -1, as does a deferred refresh.
                var element = ViewModel.Data.Select((x, i) => new { element = x, index = i })
                    .FirstOrDefault(x => ReferenceEquals(x.element, item));
                if (element != null)
                    return element.index;
            }
            return -1;
        }

        public override object GetItemAt(int index)
        {
            return index >= 0 && index < ViewModel.Data.Count ? ViewModel.Data.ElementAt(index) : null;
        }
    }

}
