/*
 * Builds the read-only preview of a data import scheme. While observing, each data change to the
 * scheme reruns the load on a stripped clone, turns the resulting table into row item view models
 * and "[n]" column properties, and raises a Reset so bound views reload. The view model is its own
 * collection source and hands WPF a DataPreviewCollectionView through ICollectionViewFactory.
 * StartObserveScheme subscribes and loads once, and StopObserveScheme unsubscribes and empties the
 * preview, so the two are used as a pair. Load failures and sources with nothing selected clear
 * the preview and invoke the optional clear-source callback.
 */
using TORVOVO.Common.Components.Controls.LoadSchemeControl.Scheme;
using PrintEngine.UDF;
using PrintEngine.UDF.Databinding;
using Prism.Mvvm;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;

namespace TORVOVO.DataPipeline.App
{
    public class DataPreviewViewModel : BindableBase, IEnumerable<DataPreviewItemViewModel>, ICollectionViewFactory, INotifyCollectionChanged
    {

        private bool _isEmpty;

        private bool _hasErrors;

        /// <summary>
        /// Optional callback, null when the single-argument constructor is used; it is called with
        /// null whenever the preview is cleared because no source is set or loading failed.
        /// </summary>
        private readonly Action<object> _clearSourceCommand;

        public DataPreviewViewModel(DataImportScheme scheme)
        {
            Scheme = scheme;
        }

        public DataPreviewViewModel(DataImportScheme scheme, Action<object> action)
        {
            Scheme = scheme;
            _clearSourceCommand = action;
        }

        public ItemPropertyInfo[] ItemProperties { get; private set; }

        public bool IsEmpty
        {
            get { return this._isEmpty; }
            private set
            {
                if (this._isEmpty != value)
                {
                    this._isEmpty = value;
                    RaisePropertyChanged("IsEmpty");
                }
            }
        }

        public bool HasErrors
        {
            get { return this._hasErrors; }
            private set
            {
                if (this._hasErrors != value)
                {
                    this._hasErrors = value;
                    RaisePropertyChanged("HasErrors");
                }
            }
        }

        /// <summary>
        /// Null until the first RefreshData or ClearDataPreview, so enumerating before
        /// StartObserveScheme has run meets a null collection.
        /// </summary>
        public IReadOnlyCollection<DataPreviewItemViewModel> Data { get; private set; }

        public bool IsTextConversion { get; set; }

        protected DataImportScheme Scheme { get; private set; }

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        [SuppressMessage("Usage", "CA1716:Identifiers should not match keywords", Justification = "This is prism specific behavior.")]
        private void RaiseCollectionChanged()
        {
            var handler = CollectionChanged;
            // Reset tells listeners to re-read the whole collection instead of applying item-level
            // changes.
            if (handler != null)
                handler(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public virtual ICollectionView CreateView()
        {
            return new DataPreviewCollectionView(this);
        }

        public IEnumerator<DataPreviewItemViewModel> GetEnumerator()
        {
            return this.Data.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void StartObserveScheme()
        {
            Scheme.OnChanged += this.HandleSchemeChanged;
            Scheme.OnError += this.HandleShemeError;
            this.RefreshData();
        }

        public void StopObserveScheme()
        {
            Scheme.OnChanged -= this.HandleSchemeChanged;
            Scheme.OnError -= this.HandleShemeError;
            this.ClearDataPreview();
        }

        /// <summary>
        /// The preview works on a clone, so clearing sort, filter, duplicate removal, record
        /// selection and custom SQL (when a table is selected) leaves the user's scheme untouched
        /// while every raw row is shown.
        /// </summary>
        protected virtual DataImportScheme GetSchemeForDataPreview(DataImportScheme scheme)
        {
            var newScheme = (DataImportScheme)scheme.Clone();
            newScheme.SortCriteriaCollection = new SortCriteria[0];
            newScheme.FilterCriteriaCollection = new FilterCriteria[0];
            newScheme.ExcludeDuplicateRows = false;
            newScheme.UseAllRecords = true;
            newScheme.SelectedRecords.Clear();
            if (newScheme.SelectedTable != null)
            {
                newScheme.UseCustomSqlQuery = false;
                newScheme.CustomSqlQuery = string.Empty;
            }
            return newScheme;
        }

        protected virtual void FillSupportedProperties(UdfDataTable table, IList<ItemPropertyInfo> properties)
        {
            foreach (var p in table.TableInfo.Columns.Select(CreatePropertyInfo))
                properties.Add(p);
        }

        protected virtual DataPreviewItemViewModel CreateItem(UdfDataRow data, int index)
        {
            return new DataPreviewItemViewModel(data, index);
        }

        protected virtual void RefreshData()
        {
            try
            {
                // A load is attempted only when a table is selected or a custom SQL query is in
                // use; otherwise the preview is cleared.
                if (Scheme.SelectedTable != null || Scheme.UseCustomSqlQuery)
                {
                    try
                    {

                        var newScheme = GetSchemeForDataPreview(Scheme);
                        var table = newScheme.GetRecordsTable();
                        // GetSchemeForDataPreview in this class sets UseAllRecords to true, so the
                        // row range filter applies only when an override leaves it false.
                        if (!newScheme.UseAllRecords)
                            table.ApplyRowRangesFilter(newScheme.SelectedRecords);
                        var properties = new List<ItemPropertyInfo>();
                        FillSupportedProperties(table, properties);
                        this.ItemProperties = properties.ToArray();
                        // Select's index overload passes each row's position, so the first row
                        // becomes item 0.
                        this.Data = table.RowData.Select(this.CreateItem).ToArray();                        
                        SetupError(false);
                    }
                    catch (Exception)
                    {
                        // Any exception from the load marks HasErrors, empties the preview and
                        // calls the clear-source callback; the exception itself is dropped.
                        SetupError(true);
                        ClearDataPreview();
                        _clearSourceCommand?.Invoke(null);
                    }
                }
                else
                {
                    ClearDataPreview();
                    _clearSourceCommand?.Invoke(null);
                }
            }
            finally
            {
                // Runs on every path, so IsEmpty and the Reset notification always follow the
                // latest Data, including after a failure.
                this.IsEmpty = this.Data.Count == 0;
                RaiseCollectionChanged();
            }
        }

        private static ItemPropertyInfo CreatePropertyInfo(DataSourceColumnMetadata column, int index)
        {
            // Names each column by its position in brackets: the third column (index 2) becomes
            // "[2]". Used as a binding path, that selects DataPreviewItemViewModel's string
            // indexer, and the column metadata is kept as the descriptor.
            return new ItemPropertyInfo(string.Format(CultureInfo.InvariantCulture, "[{0}]", index), typeof(string), column);
        }

        private void ClearDataPreview()
        {
            this.ItemProperties = new ItemPropertyInfo[0];
            this.Data = new DataPreviewItemViewModel[0];
        }

        private void SetupError(bool hasErrors)
        {
            this.HasErrors = hasErrors;
        }

        private void HandleSchemeChanged(object sender, DataSchemeChangeEventArgs e)
        {
            // ChangeType is a flag set, and only changes that include the Data flag trigger a
            // reload.
            if (e.ChangeType.HasFlag(DataSchemeChangeType.Data))
                RefreshData();
        }

        private void HandleShemeError(object sender, DataSchemeErrorEventArgs e)
        {
            // Scheme errors only set the flag; the preview data stays as it is.
            SetupError(e.HasErrors);
        }
    }
}
