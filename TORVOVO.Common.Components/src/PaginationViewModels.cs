using PrintEngine.UI.Common;
using Prism.Mvvm;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;

namespace TORVOVO.Common.Components
{
    /// <summary>
    /// ViewModel for data pagination.
    /// </summary>
    public class DataPaginationViewModel : BindableBase
    {
        /// <summary>
        /// Upper limit on page buttons shown at once; with more pages than this, the window slides
        /// and hidden ranges show ellipses.
        /// </summary>
        private const int MaximumVisiblePageItems = 4;
        /// <summary>
        /// While true, SelectedIndex changes are stored but raise neither PropertyChanged nor
        /// SelectedIndexChanged.
        /// </summary>
        private bool _ignoreNotifications = false;
        private ObservableCollection<PageButtonViewModel> _pageItems = new ObservableCollection<PageButtonViewModel>();
        private int _selectedIndex;
        private int _firstVisibleIndex;
        private int _lastVisibleIndex;

        /// <summary>
        /// Gets or sets pagination items.
        /// </summary>
        public ObservableCollection<PageButtonViewModel> PageItems
        {
            get => _pageItems;
            set => _pageItems = value;
        }

        /// <summary>
        /// Event raised when content for pagination changes.
        /// </summary>
        public event EventHandler SelectedIndexChanged;

        /// <summary>
        /// Gets or sets current page index.
        /// </summary>
        public int SelectedIndex
        {
            get => _selectedIndex;
            set
            {
                if (value == _selectedIndex)
                {
                    return;
                }
                // The value is stored even while notifications are suppressed, so a later read
                // sees it.
                _selectedIndex = value;

                // We don't want to raise the notification when this value is set internally
                if (_ignoreNotifications)
                {
                    return;
                }

                RaisePropertyChanged(nameof(SelectedIndex));
                // PropertyChanged comes first so bound views update before SelectedIndexChanged
                // handlers run.
                OnSelectedIndexChanged();
            }
        }

        /// <summary>
        /// Sets current page index without raising the SelectedIndexChanged event.
        /// </summary>
        public void SetSelectedIndexNoNotify(int value)
        {
            if (value == _selectedIndex)
            {
                return;
            }
            // Unlike the setter, this path also moves the visible window. It still raises
            // PropertyChanged, but never SelectedIndexChanged.
            _selectedIndex = value;

            SetIndexes(value); 

            if (_ignoreNotifications)
            {
                return;
            }

            RaisePropertyChanged(nameof(SelectedIndex));
        }

        /// <summary>
        /// Gets currently selected page number.
        /// </summary>
        public int SelectedPageNumber => _selectedIndex + 1;

        internal int FirstVisibleIndex
        {
            get => _firstVisibleIndex;
            set => _firstVisibleIndex = value;
        }

        /// <summary>
        /// Gets or sets last visible number value of visible items
        /// </summary>
        public int LastVisibleIndex
        {
            get => _lastVisibleIndex;
            set => _lastVisibleIndex = value;
        }

        /// <summary>
        /// Command executed on previous page click.
        /// </summary>
        public ICommand PreviousPageCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Command executed on first page click.
        /// </summary>
        public ICommand FirstPageCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Command executed on next page click.
        /// </summary>
        public ICommand NextPageCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Command executed on last page click.
        /// </summary>
        public ICommand LastPageCommand
        {
            get;
            private set;
        }
        /// <summary>
        /// Command executed on go to page click.
        /// </summary>
        public ICommand GoToPageCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Constructor - creates commands.
        /// </summary>
        public DataPaginationViewModel()
        {
            this.PreviousPageCommand = new RelayCommand(PreviousPageExecute, PreviousPageCanExecute);
            this.FirstPageCommand = new RelayCommand(FirstPageExecute, FirstPageCanExecute);
            this.NextPageCommand = new RelayCommand(NextPageExecute, NextPageCanExecute);
            this.LastPageCommand = new RelayCommand(LastPageExecute, LastPageCanExecute);
            this.GoToPageCommand = new RelayCommand(GoToPageExecute);
        }

        /// <summary>
        /// Sets total number of pages in label desing. 
        /// If provided value is less than 1 sets default value (1)
        /// </summary>
        public void SetPageNumbers(int totalNumberOfPages)
        {
            if (totalNumberOfPages <= 0)
            {
                totalNumberOfPages = 1;
            }

            // Clearing and refilling the items can make the bound ListView write SelectedIndex, so
            // notifications are muted for the rebuild. The visible window is recalculated after
            // the items are refilled.
            _ignoreNotifications = true;

            PageItems.Clear();
            for (int i = 0; i < totalNumberOfPages; i++)
            {
                // Page numbers are one-based, so each item's Index equals its position in the
                // list.
                PageItems.Add(new PageButtonViewModel { ButtonPageNumber = i + 1 });
            }

            this.FirstVisibleIndex = 0;
            this.LastVisibleIndex = Math.Min(PageItems.Count, MaximumVisiblePageItems) - 1;
            this.SetIndexes(this.SelectedIndex);
            this.SetThreePointsButton();

            _ignoreNotifications = false;
        }

        private bool PreviousPageCanExecute(object commandParameter)
        {
            // Disabled on the first page; FirstPageCanExecute uses the same rule.
            if (this.SelectedPageNumber - 1 < 1)
            {
                return false;
            }

            return true;
        }

        private void PreviousPageExecute(object commandParameter)
        {
            // The window moves before SelectedIndex changes, so SelectedIndexChanged handlers
            // already see the new visible range.
            this.SetIndexes(this.SelectedIndex - 1);

            this.SelectedIndex -= 1;
        }

        private bool FirstPageCanExecute(object obj)
        {
            if (this.SelectedPageNumber - 1 < 1)
            {
                return false;
            }

            return true;
        }

        private void FirstPageExecute(object commandParameter)
        {
            this.SetIndexes(0);

            this.SelectedIndex = 0;
        }

        private bool NextPageCanExecute(object commandParameter)
        {
            // Disabled on the last page; LastPageCanExecute uses the same rule.
            if (this.SelectedPageNumber + 1 > this.PageItems.Count)
            {
                return false;
            }

            return true;
        }

        private void NextPageExecute(object commandParameter)
        {
            this.SetIndexes(this.SelectedIndex + 1);

            this.SelectedIndex += 1;
        }

        private bool LastPageCanExecute(object commandParameter)
        {
            if (this.SelectedPageNumber + 1 > this.PageItems.Count)
            {
                return false;
            }
            return true;
        }

        private void LastPageExecute(object commandParameter)
        {
            this.SetIndexes(this.PageItems.Count - 1);

            this.SelectedIndex = this.PageItems.Count - 1;
        }

        private void GoToPageExecute(object commandParameter)
        {
            // SelectedIndex was already set by the click handler; this only moves the window and
            // re-raises PropertyChanged so the ListView selection matches.
            SetIndexes(this.SelectedIndex);
            RaisePropertyChanged("SelectedIndex");
        }

        /// <summary>
        /// Sets visible part of pagination with a spot with navigate index
        /// </summary>
        /// <param name="navigateLabelIndex">index of the label</param>
        private void SetIndexes(int navigateLabelIndex)
        {
            // An index with no matching page item leaves the window and the ellipsis markers
            // unchanged.
            if (!this.PageItems.Any(x => x.Index == navigateLabelIndex))
            {
                return;
            }

            // Above four pages the view shows a sliding window from FirstVisibleIndex to
            // LastVisibleIndex; at four or fewer, every page stays visible.
            if (this.PageItems.Count > MaximumVisiblePageItems)
            {
                // Reaching the left edge makes the target the first visible index. When it is not
                // page one, the right edge sits two past it unless that nears the end. Example: 10
                // pages, window 5..8, target 4: 4+3=7 is below 9, so the window becomes 4..6.
                if (this.FirstVisibleIndex >= navigateLabelIndex)
                {
                    if (navigateLabelIndex != this.PageItems.First().Index)
                    {
                        this.LastVisibleIndex = (navigateLabelIndex + MaximumVisiblePageItems - 1) < this.PageItems.Last().Index ? (navigateLabelIndex + MaximumVisiblePageItems - 2) : this.PageItems.Last().Index;
                    }
                    else
                    {
                        this.LastVisibleIndex = navigateLabelIndex + MaximumVisiblePageItems - 1;
                    }
                    this.FirstVisibleIndex = navigateLabelIndex;
                }

                // This mirrors the left-edge case on the right. Example: 10 pages, window 0..3,
                // target 3: 3-3=0 is not above 0, so the window becomes 0..3.
                if (this.LastVisibleIndex <= navigateLabelIndex)
                {
                    if (navigateLabelIndex != this.PageItems.Last().Index)
                    {
                        this.FirstVisibleIndex = (navigateLabelIndex - MaximumVisiblePageItems + 1) > this.PageItems.First().Index ? (navigateLabelIndex - MaximumVisiblePageItems + 2) : this.PageItems.First().Index;
                    }
                    else
                    {
                        this.FirstVisibleIndex = navigateLabelIndex - MaximumVisiblePageItems + 1;
                    }
                    this.LastVisibleIndex = navigateLabelIndex;
                }
            }
            else
            {
                this.LastVisibleIndex = this.PageItems.Last().Index;
                // With few pages the window always spans every item, so no ellipsis is shown.
                this.FirstVisibleIndex = 0;
            }

            this.SetThreePointsButton();
        }

        private void SetThreePointsButton()
        {
            // Old markers are cleared first, because the window may have moved away from them.
            foreach (var item in this.PageItems.Where(x => x.IsThreePointsItem))
            {
                item.IsThreePointsItem = false;
            }

            if (this.PageItems.Any(x => x.Index < this.FirstVisibleIndex))
            {
                // Only the hidden page nearest the window on each side shows "...", and the other
                // hidden pages keep their numbers.
                this.PageItems.Where(x => x.Index < this.FirstVisibleIndex).OrderByDescending(x => x.Index).First().IsThreePointsItem = true;
            }

            if (this.PageItems.Any(x => x.Index > this.LastVisibleIndex))
            {
                this.PageItems.Where(x => x.Index > this.LastVisibleIndex).OrderBy(x => x.Index).First().IsThreePointsItem = true;
            }
        }

        /// <summary>
        /// Raises the SelectedIndexChanged event.
        /// </summary>
        protected void OnSelectedIndexChanged()
        {
            SelectedIndexChanged?.Invoke(this, new EventArgs());
        }
    }

    /// <summary>
    /// ViewModel for individual page button.
    /// </summary>
    public class PageButtonViewModel : BindableBase
    {
        private int _buttonPageNumber;
        private bool _isThreePointsItem;

        /// <summary>
        /// Gets or sets Page number that should be shown on pagination button.
        /// </summary>
        public int ButtonPageNumber
        {
            // Changing the number also changes Index, which raises no notification of its own.
            get => _buttonPageNumber;
            set
            {
                _buttonPageNumber = value;
                RaisePropertyChanged(nameof(ButtonPageNumber));
            }
        }

        /// <summary>
        /// Gets page index (value representing page in paginated list).
        /// </summary>
        public int Index => this._buttonPageNumber - 1;

        /// <summary>
        /// Gets or sets whether or not button represents ellipsis placeholder.
        /// </summary>
        public bool IsThreePointsItem
        {
            get => _isThreePointsItem;
            set
            {
                _isThreePointsItem = value;
                RaisePropertyChanged(nameof(IsThreePointsItem));
            }
        }
    }
}
