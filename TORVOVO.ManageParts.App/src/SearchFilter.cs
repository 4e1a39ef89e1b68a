/*
 * Abstract base for search filters that installs a predicate as the filter of the WPF default
 * collection view over Items; an item is shown only when every predicate in Conditions accepts it,
 * so subclasses add their criteria to Conditions. Each criterion setter raises PropertyChanged and
 * queues a view refresh on the dispatcher. IsRefreshEnabled lets Reset change several criteria and
 * refresh only once.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows.Data;
using System.Windows.Threading;
using TORVOVO.ManageParts.App.ViewModels;
using PrintEngine.LabelPartsDB;

namespace TORVOVO.ManageParts.App
{
    /// <summary>
    /// The generic search filter for collections
    /// </summary>
    /// <typeparam name="TContext">any class</typeparam>
    public abstract class SearchFilter<TContext> : ApplicationViewModel, ISearchFilter where TContext : class
    {
        #region fields
        private string _partName;
        private string _height;
        private string _width;
        private LabelFamilyInfo _partTypeInfo;
        private PrinterTypeInfo _printer;
        #endregion

        #region properties
        /// <summary>
        /// Combined with AND in FilterPredicate; an empty list accepts every item, because
        /// TrueForAll is true when there are no elements.
        /// </summary>
        protected List<Predicate<TContext>> Conditions { get; set; }

        protected IEnumerable<TContext> Items { get; set; }

        protected bool IsRefreshEnabled { get; set; }

        protected SortDescriptionCollection SortDescriptions { get; set; }

        public string PartName
        { 
            get => _partName;
            set
            {
                _partName = value;
                RaisePropertyChanged();
                RefreshView();
            }
        }

        public string Height
        {
            get => _height;
            set
            {
                _height = value;
                RaisePropertyChanged();
                RefreshView();
            }
        }

        public string Width
        {
            get => _width;
            set
            {
                _width = value;
                RaisePropertyChanged();
                RefreshView();
            }
        }

        public LabelFamilyInfo PartTypeInfo
        {
            get => _partTypeInfo;
            set
            {
                _partTypeInfo = value;
                RaisePropertyChanged();
                RefreshView();
            }
        }

        public PrinterTypeInfo Printer
        {
            get => _printer;
            set
            {
                _printer = value;
                RaisePropertyChanged();
                RefreshView();
            }
        }
        #endregion

        #region methods
        /// <summary>
        /// Being async void, the refresh runs on the dispatcher at Background priority, after
        /// pending input and rendering, and callers do not wait for it; nothing is queued while
        /// IsRefreshEnabled is false.
        /// </summary>
        public async void RefreshView()
        {
            if (!IsRefreshEnabled) return;

            await Dispatcher.InvokeAsync(() =>
            {
                var view = CollectionViewSource.GetDefaultView(Items);
                view?.Refresh();
            }, DispatcherPriority.Background).Task
            .ConfigureAwait(false);
        }

        /// <summary>
        /// The filter is removed and refreshes are disabled while the criteria are cleared, so the
        /// setters queue nothing; then the predicate is reinstalled, the view refreshes once, and
        /// an empty property name tells bindings that every property changed.
        /// </summary>
        public virtual void Reset()
        {
            SetFilter(null);
            IsRefreshEnabled = false;
            PartName = string.Empty;
            Width = null;
            Height = null;
            IsRefreshEnabled = true;
            SetFilter(FilterPredicate);
            RefreshView();
            RaisePropertyChanged(string.Empty);
        }
        #endregion

        protected SearchFilter(IEnumerable<TContext> items)
        {
            Items = items;
            Conditions = new List<Predicate<TContext>>();
            SortDescriptions = new SortDescriptionCollection();
            SetFilter(new Predicate<object>(FilterPredicate));
            IsRefreshEnabled = true;
        }

        /// <summary>
        /// A null filter removes filtering, and the view's sort descriptions are replaced by those
        /// in SortDescriptions; when Items has no default view, for example when Items is null,
        /// nothing changes.
        /// </summary>
        protected void SetFilter(Predicate<object> filter)
        {
            var view = CollectionViewSource.GetDefaultView(Items);
            if (view == null) return;

            view.Filter = filter;
            view.SortDescriptions.Clear();
            if (SortDescriptions != null)
            {
                foreach (var desc in SortDescriptions)
                {
                    view.SortDescriptions.Add(desc);
                }
            }
        }

        /// <summary>
        /// Objects that are not TContext are hidden.
        /// </summary>
        private bool FilterPredicate(object obj)
        {
            if (!(obj is TContext context))
            {
                return false;
            }

            return Conditions.TrueForAll(condition => condition(context));
        }
    }
}
