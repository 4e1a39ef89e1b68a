namespace TORVOVO.Common.Components
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;

    /// <summary>
    /// The DataGridBehavior class provides methods to enable additional behavior properties for DataGrid.
    /// </summary>
    public static class DataGridBehavior
    {
        #region Properties

        /// <summary>
        /// HighlightColumn property to highlight a datagrid column
        /// </summary>
        public static readonly DependencyProperty HighlightColumnProperty = DependencyProperty.RegisterAttached(
            "HighlightColumn", 
            typeof(bool), 
            typeof(DataGridBehavior), 
            new FrameworkPropertyMetadata(false, OnHighlightColumnPropertyChanged));

        /// <summary>
        /// IsCellHighlighted property, true if a datagrid cell is highlighted or if the column header is highlighted
        /// </summary>
        public static readonly DependencyProperty IsCellHighlightedProperty = DependencyProperty.RegisterAttached("IsCellHighlighted", typeof(bool), typeof(DataGridBehavior), new UIPropertyMetadata(false));

        /// <summary>
        /// Gets the HighlightColumn property
        /// </summary>
        /// <param name="obj">DataGrid</param>
        /// <returns>HighlightCell value</returns>
        public static bool GetHighlightColumn(DependencyObject obj)
        {
            return (bool)obj.GetValue(HighlightColumnProperty);
        }

        /// <summary>
        /// Sets the HighlightColumn property.
        /// </summary>
        /// <param name="obj">DataGrid</param>
        /// <param name="value">HighlightCell value</param>
        public static void SetHighlightColumn(DependencyObject obj, bool value)
        {
            obj.SetValue(HighlightColumnProperty, value);
        }

        /// <summary>
        /// Gets the IsCellHighlighted property
        /// </summary>
        /// <param name="obj">DataGrid cell or column header</param>
        /// <returns>IsCellHighlighted value</returns>
        public static bool GetIsCellHighlighted(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsCellHighlightedProperty);
        }

        /// <summary>
        /// Sets the IsCellHighlighted property.
        /// </summary>
        /// <param name="obj">DataGrid cell or column header</param>
        /// <param name="value">IsCellHighlighted value</param>
        public static void SetIsCellHighlighted(DependencyObject obj, bool value)
        {
            obj.SetValue(IsCellHighlightedProperty, value);
        }

        #endregion

        #region Implementations
        /// <summary>
        /// A change on one cell or header is copied to the header and to every generated cell of
        /// the same column, so the whole column looks highlighted.
        /// </summary>
        private static void OnHighlightColumnPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            DataGridCell __cell = sender as DataGridCell;

            if (__cell != null)
            {
                // Cells not yet attached to a grid's visual tree are skipped.
                DataGrid __dataGrid = DataGridHelper.GetDataGridFromElement(__cell);

                if (__dataGrid == null)
                {
                    return;
                }

                DataGridColumn __cellColumn = __cell.Column;
                
                DataGridColumnHeader __header = DataGridHelper.GetHeader(__dataGrid, __cellColumn);

                if (__header != null)
                {
                    __header.SetValue(IsCellHighlightedProperty, e.NewValue);
                }

                // Rows that are virtualized have no container, so ContainerFromIndex returns null
                // and GetCell returns null. Those rows are skipped and do not pick up the
                // highlight when they are created later.
                for (int __i = 0; __i < __dataGrid.Items.Count; __i++)
                {
                    DataGridCell __otherCell = DataGridHelper.GetCell(__dataGrid.ItemContainerGenerator.ContainerFromIndex(__i) as DataGridRow, __cellColumn);
                    
                    if (__otherCell != null)
                    {
                        __otherCell.SetValue(IsCellHighlightedProperty, e.NewValue);
                    }
                }

                // Stops here so the header branch below does not also run for a cell.
                return;
            }

            DataGridColumnHeader __columnHeader = sender as DataGridColumnHeader;

            if (__columnHeader != null)
            {
                // Unlike the cell branch, a null grid is not checked here, so a detached header
                // throws at Items.
                DataGrid __dataGrid = DataGridHelper.GetDataGridFromElement(__columnHeader);
                DataGridColumn __cellColumn = __columnHeader.Column;

                __columnHeader.SetValue(IsCellHighlightedProperty, e.NewValue);

                for (int __i = 0; __i < __dataGrid.Items.Count; __i++)
                {
                    DataGridCell __otherCell = DataGridHelper.GetCell(__dataGrid.ItemContainerGenerator.ContainerFromIndex(__i) as DataGridRow, __cellColumn);

                    if (__otherCell != null)
                    {
                        __otherCell.SetValue(IsCellHighlightedProperty, e.NewValue);
                    }
                }
            }
        }
        #endregion
    }
}
