namespace TORVOVO.Common.Components
{
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;

    using System.Windows.Input;
    using TORVOVO.Common.Components.Controls;
    using TORVOVO.Common.DataModel;
    using PrintEngine.UDF.Databinding;
    using PrintEngine.Logging;

    /// <summary>
    /// Interaction logic for DataGridControl.xaml
    /// </summary>
    public partial class DataGridControl : System.Windows.Controls.UserControl
    {
        #region Members

        /// <summary>
        /// A dependency property for DataScheme
        /// </summary>
        public static readonly DependencyProperty DataSchemeProperty =
            DependencyProperty.Register("DataScheme", typeof(UdfDataScheme), typeof(DataGridControl),
                new FrameworkPropertyMetadata(OnDataSchemeChanged));

        /// <summary>
        /// A dependency property for DefaultColumnWidth
        /// </summary>
        public static readonly DependencyProperty DefaultColumnWidthProperty =
            DependencyProperty.Register("DefaultColumnWidth", typeof(DataGridLength), typeof(DataGridControl),
                new FrameworkPropertyMetadata(DataGridLength.Auto, OnDefaultColumnWidthChanged));

        /// <summary>
        /// A dependency property for MinimumColumnWidth
        /// </summary>
        public static readonly DependencyProperty MinimumColumnWidthProperty =
            DependencyProperty.Register("MinimumColumnWidth", typeof(double), typeof(DataGridControl),
                new FrameworkPropertyMetadata(30.0, OnMinimumColumnWidthChanged));

        /// <summary>
        /// A dependency property for AutoFit
        /// </summary>
        public static readonly DependencyProperty AutoFitProperty =
            DependencyProperty.Register("AutoFit", typeof(bool), typeof(DataGridControl), new PropertyMetadata(true));

        /// <summary>
        /// The cursor for to be used when drop is allowed
        /// </summary>
        private Cursor _dropAllowedCursor = null;

        /// <summary>
        /// The cursor for to be used when drop is not allowed
        /// </summary>
        private Cursor _dropNotAllowedCursor = null;

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the Template DataScheme.
        /// </summary>
        public UdfDataScheme DataScheme
        {
            get { return (UdfDataScheme)GetValue(DataSchemeProperty); }
            set { SetValue(DataSchemeProperty, value); }
        }

        /// <summary>
        /// Gets or sets the width of the default column.
        /// </summary>
        public System.Windows.Controls.DataGridLength DefaultColumnWidth
        {
            get { return (System.Windows.Controls.DataGridLength)GetValue(DefaultColumnWidthProperty); }
            set { SetValue(DefaultColumnWidthProperty, value); }
        }

        /// <summary>
        /// Gets or sets the width of the minimum column.
        /// </summary>
        public double MinimumColumnWidth
        {
            get { return (double)GetValue(MinimumColumnWidthProperty); }
            set { SetValue(MinimumColumnWidthProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [auto fit].
        /// </summary>
        public bool AutoFit
        {
            get { return (bool)GetValue(AutoFitProperty); }
            set { SetValue(AutoFitProperty, value); }
        }

        #endregion

        #region Ctor

        /// <summary>
        /// Initializes a new instance of the <see cref="DataGridControl"/> class.
        /// </summary>
        public DataGridControl()
        {
            InitializeComponent();
        }

        #endregion

        #region Implementation

        /// <summary>
        /// Called when [data scheme changed].
        /// </summary>
        /// <param name="d">The d.</param>
        /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private static void OnDataSchemeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var __obj = (DataGridControl)d;
            __obj.ContentDataGrid.ItemsSource = null;
            __obj.ContentDataGrid.Columns.Clear();

            // Any non-UdfDataScheme value, including null, leaves the grid empty because it was
            // cleared above.
            if (e.NewValue is UdfDataScheme)
            {
                UdfDataScheme __newValue = e.NewValue as UdfDataScheme;

                if (__newValue.ResultTable == null)
                {
                    // Results are loaded on demand; ResultTable is assumed to be set after
                    // RefreshData.
                    __newValue.RefreshData();
                }

                // The source is set before the columns are added; each column binds by index into
                // ColumnData, so column i must line up with ColumnNames position i.
                __obj.ContentDataGrid.ItemsSource = __newValue.ResultTable.RowData;

                for (int __i = 0; __i < __newValue.ResultTable.TableInfo.Columns.Count; __i++)
                {
                    System.Windows.Controls.DataGridTextColumn __newColumn = new DataGridTextColumn() { Header = __newValue.ResultTable.TableInfo.ColumnNames.ElementAt(__i), Width = __obj.DefaultColumnWidth, MinWidth = __obj.MinimumColumnWidth };

                    // Example: the third column binds to ColumnData[2].Text.
                    System.Windows.Data.Binding __binding = new System.Windows.Data.Binding(string.Format("ColumnData[{0}].Text", __i));
                    __newColumn.Binding = __binding;
                    
                    __obj.ContentDataGrid.Columns.Add(__newColumn);
                }
            }
        }

        /// <summary>
        /// Called when [default column width changed].
        /// </summary>
        /// <param name="d">The d.</param>
        /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private static void OnDefaultColumnWidthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var __obj = (DataGridControl)d;

            foreach (System.Windows.Controls.DataGridColumn __col in __obj.ContentDataGrid.Columns)
            {
                // Only columns that already exist are updated; columns made later read
                // DefaultColumnWidth when they are created.
                __col.Width = (DataGridLength)e.NewValue;
            }
        }

        /// <summary>
        /// Called when [minimum column width changed].
        /// </summary>
        /// <param name="d">The d.</param>
        /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private static void OnMinimumColumnWidthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var __obj = (DataGridControl)d;

            foreach (System.Windows.Controls.DataGridColumn __col in __obj.ContentDataGrid.Columns)
            {
                __col.MinWidth = (double)e.NewValue;
            }
        }

        /// <summary>
        /// Handles the PreviewMouseEvent event
        /// </summary>
        /// <param name="sender">The control that raises the event</param>
        /// <param name="e">A MouseEventArgs</param>
        private void HandlePreviewMouseMove(object sender, MouseEventArgs e)
        {
            // The preview pass only handles header drags, because the DataGrid may handle the
            // later bubbling MouseMove for headers itself.
            if (Mouse.LeftButton == MouseButtonState.Pressed && !e.Handled && e.OriginalSource is DataGridColumnHeader)
            {
                this.OnGridMouseMove(sender, e);
            }
        }

        /// <summary>
        /// Handles the MouseMove event
        /// </summary>
        /// <param name="sender">The control that raised the event</param>
        /// <param name="e">A MouseEventArgs</param>
        private void HandleMouseEvent(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed && !e.Handled)
            {
                this.OnGridMouseMove(sender, e);
            }
        }

        /// <summary>
        /// The OnMouseMove handler
        /// </summary>
        /// <param name="sender">The sender</param>
        /// <param name="e">The event</param>
        private void OnGridMouseMove(object sender, MouseEventArgs e)
        {
            // Selection is cleared on every move, even when no drag starts.
            ContentDataGrid.UnselectAllCells();

            // The header is found from the sender, then from the original source, and finally from
            // the grid's current column.
            if (e.LeftButton != MouseButtonState.Pressed || e.Handled)
            {
                return;
            }

            DataGridColumnHeader __header = sender as DataGridColumnHeader;

            if (__header == null)
            {
                DataGridCell __cell = sender as DataGridCell;

                if (__cell != null)
                {
                    DataGridColumn __column = __cell.Column;
                    __header = DataGridHelper.GetHeader(this.ContentDataGrid, __column);
                }
                else if (e.OriginalSource is DataGridColumnHeader)
                {
                    __header = e.OriginalSource as DataGridColumnHeader;
                }
                else if (sender is DataGrid)
                {
                    var __column = ((DataGrid)sender).CurrentColumn;
                    __header = DataGridHelper.GetHeader(this.ContentDataGrid, __column);
                }
            }

            if (__header == null || __header.Content == null)
            {
                return;
            }

            string __columnTitle = __header.Content.ToString();
            
            // The scheme is cloned so the drop target gets a copy that later changes to this
            // control do not affect. This throws when DataScheme is null.
            var __columnDragData = new ColumnDragData { DataScheme = this.DataScheme.Clone(), AutoFit = this.AutoFit, ColumnTitle = __columnTitle };

            // Create the cursors
            __header.GiveFeedback += this.DragSourceGiveFeedback;
            // The header template must contain an element named ContentBorder; the cursors are
            // images made from it.
            var __contentBorder = (Border)__header.Template.FindName("ContentBorder", __header);
            this._dropAllowedCursor = CursorHelper.CreateCursor(__contentBorder, DragDropEffects.Move);
            this._dropNotAllowedCursor = CursorHelper.CreateCursor(__contentBorder, DragDropEffects.None);

            // Mark the event as handled and start dragging the column data
            e.Handled = true;
            try
            {
                // DoDragDrop blocks until the drop completes or is cancelled, so the cleanup below
                // runs only after the drag has ended.
                System.Windows.DragDrop.DoDragDrop(__header, __columnDragData, DragDropEffects.Move);
            }
            catch (NullReferenceException __ex)
            {
                ProxyLogger.Instance.Error("An error occurred when dragging and dropping.", __ex);
            }

            // Dispose the cursors, and then remove the source
            // give feedback delegate and references to the cursors
            if (this._dropAllowedCursor != null)
            {
                // Cursors are disposed after each drag and set to null so GiveFeedback falls back
                // to the default cursors.
                this._dropAllowedCursor.Dispose();
            }

            if (this._dropNotAllowedCursor != null)
            {
                this._dropNotAllowedCursor.Dispose();
            }

            this._dropAllowedCursor = null;
            this._dropNotAllowedCursor = null;
            // The handler is removed so repeated drags from the same header do not stack handlers.
            __header.GiveFeedback -= this.DragSourceGiveFeedback;
        }

        /// <summary>
        /// Feedback for drag sources
        /// </summary>
        /// <param name="s">The sender</param>
        /// <param name="e">The event</param>
        private void DragSourceGiveFeedback(object s, GiveFeedbackEventArgs e)
        {
            // When you don't do this, the adorner isn't fixed to a certain location but seems fixed to the dropsource
            if (this._dropAllowedCursor != null && this._dropNotAllowedCursor != null)
            {
                // Only Move counts as drop allowed, matching the single effect offered to
                // DoDragDrop.
                var __cursorToUse = e.Effects == DragDropEffects.Move ?
                   this._dropAllowedCursor : this._dropNotAllowedCursor;
                e.UseDefaultCursors = false;
                Mouse.SetCursor(__cursorToUse);
            }
            else
            {
                e.UseDefaultCursors = true;
            }
            
            // Handled stops GiveFeedback from travelling further so the custom cursor is not
            // overridden.
            e.Handled = true;
        }

        #endregion
    }
}
