using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using PrintEngine.UDF.Databinding;
using TORVOVO.Presentation;

namespace TORVOVO.DataPipeline.App
{
    /// <summary>
    /// Provides services related to Import Scheme grid and to preview tables
    /// </summary>
    public static class DataImportSchemeGrid
    {
        /// <summary>
        /// Set on each generated column so header lookups and the mouse tracking can map a grid
        /// column back to its source metadata.
        /// </summary>
        public static readonly DependencyProperty DataColumnProperty =
            DependencyProperty.RegisterAttached("DataColumn", typeof(DataSourceColumnMetadata), typeof(DataImportSchemeGrid), new PropertyMetadata(null));

        /// <summary>
        /// Only changes trigger the callback, so setting true twice hooks the grid once, and false
        /// is only seen after a true.
        /// </summary>
        public static readonly DependencyProperty ShowDataImportColumnHeadersProperty =
            DependencyProperty.RegisterAttached("ShowDataImportColumnHeaders", typeof(bool), typeof(DataImportSchemeGrid), new PropertyMetadata(false, HandleShowDataImportColumnHeadersChanged));

        /// <summary>
        /// Set by the mouse handler; its change callback resolves the matching header element.
        /// </summary>
        public static readonly DependencyProperty SelectedDataColumnProperty =
            DependencyProperty.RegisterAttached("SelectedDataColumn", typeof(DataSourceColumnMetadata), typeof(DataImportSchemeGrid), new PropertyMetadata(null, HandleSelectedColumnChanged));

        /// <summary>
        /// Holds the column header element for the selected column, for use as a drag preview.
        /// </summary>
        public static readonly DependencyProperty DragDropPreviewVisualProperty =
            DependencyProperty.RegisterAttached("DragDropPreviewVisual", typeof(UIElement), typeof(DataImportSchemeGrid), new PropertyMetadata(null));

        /// <summary>
        /// Per-grid store for the ItemsChangedHandler, so the same instance can be detached later.
        /// </summary>
        private static readonly DependencyProperty ItemsChangeHandlerProperty =
            DependencyProperty.RegisterAttached("ItemsChangeHandler", typeof(ItemsChangedHandler), typeof(DataImportSchemeGrid), new PropertyMetadata(null));

        /// <summary>
        /// Private, holds the ActualWidth handler attached to a generated column so it can be removed.
        /// </summary>
        private static readonly DependencyProperty WidthChangedHandlerProperty =
            DependencyProperty.RegisterAttached("WidthChangedHandler", typeof(System.EventHandler), typeof(DataImportSchemeGrid), new PropertyMetadata(null));

        /// <summary>
        /// Assigning a state immediately applies its widths to existing bound columns; generated
        /// columns read it later.
        /// </summary>
        public static readonly DependencyProperty DataColumnVisualStateProperty =
            DependencyProperty.RegisterAttached("DataColumnVisualState", typeof(DataColumnVisualState), typeof(DataImportSchemeGrid), new PropertyMetadata(null, HandleDataColumnVisualStateChanged));

        public static DataColumnVisualState GetDataColumnVisualState(DependencyObject obj)
        {
            return (DataColumnVisualState)obj.GetValue(DataColumnVisualStateProperty);
        }

        public static void SetDataColumnVisualState(DependencyObject obj, DataColumnVisualState value)
        {
            obj.SetValue(DataColumnVisualStateProperty, value);
        }

        #region Drag & drop

        public static UIElement GetDragDropPreviewVisual(DependencyObject obj)
        {
            return (UIElement)obj.GetValue(DragDropPreviewVisualProperty);
        }

        public static void SetDragDropPreviewVisual(DependencyObject obj, UIElement value)
        {
            obj.SetValue(DragDropPreviewVisualProperty, value);
        }

        /// <summary>
        /// Gets the (readonly) column that is currently under the mouse cursor
        /// </summary>
        /// <remarks>
        /// This property is readonly
        /// </remarks>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static DataSourceColumnMetadata GetSelectedDataColumn(DependencyObject obj)
        {
            return (DataSourceColumnMetadata)obj.GetValue(SelectedDataColumnProperty);
        }

        /// <summary>
        /// Sets the (readonly) column that is currently under the mouse cursor
        /// </summary>
        /// <remarks>
        /// This property is readonly
        /// </remarks>
        /// <param name="obj"></param>
        public static void SetSelectedDataColumn(DependencyObject obj, DataSourceColumnMetadata value)
        {
            obj.SetValue(SelectedDataColumnProperty, value);
        }

        #endregion
        #region ShowDataImportColumnHeaders

        public static bool GetShowDataImportColumnHeaders(DependencyObject obj)
        {
            return (bool)obj.GetValue(ShowDataImportColumnHeadersProperty);
        }

        public static void SetShowDataImportColumnHeaders(DependencyObject obj, bool value)
        {
            obj.SetValue(ShowDataImportColumnHeadersProperty, value);
        }

        #endregion
        #region Get/Set DataColumn

        public static DataSourceColumnMetadata GetDataColumn(DependencyObject obj)
        {
            return (DataSourceColumnMetadata)obj.GetValue(DataColumnProperty);
        }

        public static void SetDataColumn(DependencyObject obj, DataSourceColumnMetadata value)
        {
            obj.SetValue(DataColumnProperty, value);
        }

        #endregion
        #region Get/Set ItemsChangeHandler

        private static ItemsChangedHandler GetItemsChangeHandler(DependencyObject obj)
        {
            return (ItemsChangedHandler)obj.GetValue(ItemsChangeHandlerProperty);
        }

        private static void SetItemsChangeHandler(DependencyObject obj, ItemsChangedHandler value)
        {
            obj.SetValue(ItemsChangeHandlerProperty, value);
        }

        #endregion

        #region Private stuff

        private static void HandleAutoGeneratedColumns(
            object sender, 
            DataGridAutoGeneratingColumnEventArgs e)
        {
            // DataSourceColumnMetadata rely on empty constructor (bad, I know) so it's best
            // to just identify the object by its pointer and not by a hashed value and 
            // not by its property  ("Name")
            var dpd = DependencyPropertyDescriptor.FromProperty(DataGridColumn.ActualWidthProperty, typeof(DataGridColumn));
            // Null when the sender is not a DataGrid; sorting and width restore are then skipped.
            var grid = sender as DataGrid;
            // The property name is the key for both stored widths and sort descriptions.
            var propName = e.PropertyName;
            var column = e.PropertyDescriptor as DataSourceColumnMetadata;

            if (column != null)
            {
                e.Column.Header = column.Name;
                e.Column.IsReadOnly = true;
                // Minimum of 30 keeps a column from being dragged down to nothing.
                e.Column.MinWidth = 30;

                SetDataColumn(e.Column, column);

                // Fires on every ActualWidth change and records the column's Width under the
                // property name. The handler is removed before columns are regenerated, and it reads
                // the visual state at call time, so a state replaced later still receives updates.
                System.EventHandler widthHandler = (s, a) =>
                {
                    var gridColumn = (DataGridColumn)s;
                    var visualState = GetDataColumnVisualState(grid);
                    if (visualState != null)
                    {
                        visualState.SetColumnWidth(propName, gridColumn.Width);
                    }
                };
                // The listener fires on each ActualWidth change and stores Width, not ActualWidth,
                // so Auto or Star settings are kept as set.
                dpd.AddValueChanged(e.Column, widthHandler);
                // Kept on the column so ItemsChangedHandler can unhook this exact delegate before
                // regeneration.
                e.Column.SetValue(WidthChangedHandlerProperty, widthHandler);

                // Copying sorting from the bound list to the new data grid columns
                if (grid != null)
                {
                    var currentSortDescription = grid.Items.SortDescriptions.FirstOrDefault(x => x.PropertyName == propName);
                    // SortDescription is a struct, so when nothing matches FirstOrDefault returns
                    // a default whose PropertyName is null.
                    if (currentSortDescription.PropertyName != null)
                    {
                        e.Column.SortDirection = currentSortDescription.Direction;
                    }
                }

            }

            // A column with no stored width gets the 100-pixel default from the state, so
            // regenerating resets unrecorded columns to 100.
            if (grid != null)
            {
                var visualState = GetDataColumnVisualState(grid);
                if (visualState != null)
                {
                    e.Column.Width = visualState.GetColumnWidth(propName);
                }
            }
        }


        /// <summary>
        /// Handles changes for the SelectedDataColumn property
        /// </summary>
        /// <remarks>
        /// This property is used to establish a way for the 
        /// preview stuff (in TORVOVO.DataPipeline.App.MappingMethod.Combined.EditCombinedMappingsView to be able
        /// to tell the column under the cursor)
        /// </remarks>
        private static void HandleSelectedColumnChanged(
            DependencyObject d, 
            DependencyPropertyChangedEventArgs e)
        {
            // Only DataGrids react; the header is matched by comparing each header column's
            // DataColumn metadata with the new value using ==.
            var dataGrid = d as DataGrid;
            if (dataGrid != null)
            {
                var element = dataGrid.GetChild<DataGridColumnHeader>(
                    x =>
                        x.Column != null && GetDataColumn(x.Column) ==
                        (DataSourceColumnMetadata)e.NewValue);

                SetDragDropPreviewVisual(dataGrid, element);
            }
        }

        /// <summary>
        /// Handles changes for the ShowDataImportColumnHeadersProperty 
        /// property.
        /// </summary>
        private static void HandleShowDataImportColumnHeadersChanged(
            DependencyObject d, 
            DependencyPropertyChangedEventArgs e)
        {
            var grid = d as DataGrid;
            if (grid != null)
            {
                // Enabling hooks three things, and disabling undoes them in reverse: items
                // handler, mouse move, then column generation.
                if ((bool)e.NewValue)
                {
                    // Attaching the event handler so that we can 
                    // regenerate column visibility
                    grid.AutoGeneratingColumn += HandleAutoGeneratedColumns;

                    // Setting drag and drop stuff
                    grid.PreviewMouseMove += HandlePreviewMouseMove;

                    var handler = new ItemsChangedHandler(grid);
                    handler.Attach();
                    SetItemsChangeHandler(grid, handler);
                }
                else
                {
                    // Relies on the handler stored when the value went to true.
                    GetItemsChangeHandler(grid).Detach();
                    grid.PreviewMouseMove -= new MouseEventHandler(HandlePreviewMouseMove);
                    grid.AutoGeneratingColumn -= HandleAutoGeneratedColumns;

                }
            }
        }

        /// <summary>
        /// Sets selected drag and drop item and starts drag and drop process
        /// </summary>
        private static void HandlePreviewMouseMove(object sender, MouseEventArgs e)
        {
            // Updating currently dragged column
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                // Tracking runs only while the left button is up, so the selected column stays
                // fixed once a drag begins.
                var grid = sender as DataGrid;
                if (grid != null)
                {
                    var hitTestResult = VisualTreeHelper.HitTest(grid, e.GetPosition(grid));
                    if (hitTestResult != null && hitTestResult.VisualHit != null)
                    {
                        DataGridColumn column = null;
                        // A hit inside a cell gives that cell's column.
                        var dgCell = hitTestResult.VisualHit.FindAncestor<DataGridCell>();
                        if (dgCell != null)
                        {
                            column = dgCell.Column;
                        }

                        // Checked after the cell, so a header hit takes precedence.
                        var dgColumnHeader = hitTestResult.VisualHit.FindAncestor<DataGridColumnHeader>();
                        if (dgColumnHeader != null)
                        {
                            column = dgColumnHeader.Column;
                        }

                        // Null when the pointer is over neither a cell nor a header, or the column
                        // has no metadata, which clears the selection.
                        var dataColumn = column != null ? GetDataColumn(column) : null;
                        DataImportSchemeGrid.SetSelectedDataColumn(grid, dataColumn);
                    }
                }
            }

            // Drag and drop
            if (Mouse.LeftButton == MouseButtonState.Pressed &&
                !e.Handled &&
                e.OriginalSource is DataGridColumnHeader)
            {
                // Reached only for a left-button move that began on a column header and was not
                // already handled.
                var grid = (DependencyObject)sender;
                var dragController = DragDropController.GetDragSourceController(grid);
                if (dragController != null && dragController.CanStartDrag(grid))
                {
                    IDataObject dataObject;
                    DragDropEffects effect;

                    // The controller fills the data object and allowed effects; the event is then
                    // marked handled so the grid's own drag behaviour does not run, and DoDragDrop
                    // blocks until the drop ends.
                    dragController.StartDragDrop(grid, out dataObject, out effect);

                    // Prevent regular drag and drop
                    e.Handled = true;

                    // Start custom drag and drop operation
                    DragDrop.DoDragDrop(grid, dataObject, effect);
                }
            }
        }

        /// <summary>
        /// Handles changes for the DataColumnVisualState property.
        /// </summary>
        private static void HandleDataColumnVisualStateChanged(
            DependencyObject d, 
            DependencyPropertyChangedEventArgs e)
        {
            // A null new state leaves the current widths as they are.
            var grid = d as DataGrid;
            if (grid != null)
            {
                var visualState = e.NewValue as DataColumnVisualState;
                if (visualState != null)
                {
                    // Initializing columns
                    foreach (var column in grid.Columns.OfType<DataGridBoundColumn>())
                    {
                        // Assumes each bound column uses a Binding; the path, such as "Name", is
                        // the key SetColumnWidth stored.
                        var path = ((Binding)column.Binding).Path.Path;
                        column.Width = visualState.GetColumnWidth(path);
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Watches one grid's Items and rebuilds its generated columns whenever the collection
        /// changes.
        /// </summary>
        private class ItemsChangedHandler
        {
            private DataGrid _grid;

            public ItemsChangedHandler(DataGrid grid)
            {
                _grid = grid;
            }

            /// <summary>
            /// Attach and Detach must be paired on the same instance, since each adds or removes
            /// this object's method.
            /// </summary>
            public void Attach()
            {
                ((System.Collections.Specialized.INotifyCollectionChanged)_grid.Items).CollectionChanged += HandleCollectionChanged;
            }

            public void Detach()
            {
                ((System.Collections.Specialized.INotifyCollectionChanged)_grid.Items).CollectionChanged -= HandleCollectionChanged;
            }

            private void HandleCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
            {
                // Removing the width listeners first stops columns that are about to be discarded
                // from writing widths into the shared state.
                var dpd = DependencyPropertyDescriptor.FromProperty(DataGridColumn.ActualWidthProperty, typeof(DataGridColumn));
                foreach (var column in _grid.Columns)
                {
                    var widthHandler = (System.EventHandler)column.GetValue(WidthChangedHandlerProperty);
                    if (widthHandler != null)
                    {
                        dpd.RemoveValueChanged(column, widthHandler);
                        column.ClearValue(WidthChangedHandlerProperty);
                    }
                }

                // Reset autogenerated columns
                _grid.AutoGenerateColumns = false;
                // Turning AutoGenerateColumns off drops the generated columns and turning it back
                // on regenerates them, which reruns HandleAutoGeneratedColumns for each one.
                _grid.AutoGenerateColumns = true;
            }
        }
    }
}
