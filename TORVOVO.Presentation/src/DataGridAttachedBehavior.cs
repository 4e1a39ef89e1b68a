/*
 * An attached property that, when true on a DataGrid, scrolls the grid so its selected item is in
 * view after each selection change. Setting it false stops this.
 */
using System.Windows;
using System.Windows.Controls;

namespace TORVOVO.Presentation
{
    public static class DataGridAttachedBehavior
    {
        #region ScrollToSelectedRow attached property

        public static readonly DependencyProperty ScrollToSelectedRowProperty = DependencyProperty.RegisterAttached("ScrollToSelectedRow", typeof(bool), typeof(DataGridAttachedBehavior), new PropertyMetadata(OnScrollToSelectedRowPropertyChanged));

        public static bool GetScrollToSelectedRow(DataGrid dataGrid)
        {
            return (bool)dataGrid.GetValue(ScrollToSelectedRowProperty);
        }

        public static void SetScrollToSelectedRow(DataGrid dataGrid, bool value)
        {
            dataGrid.SetValue(ScrollToSelectedRowProperty, value);
        }

        /// <summary>
        /// The callback runs only when the value actually changes, so each true pairs with one
        /// subscription and the following false removes it.
        /// </summary>
        private static void OnScrollToSelectedRowPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var dataGrid = (DataGrid)d;

            if (e.Property == ScrollToSelectedRowProperty)
            {
                if ((bool)e.NewValue)
                {
                    dataGrid.SelectionChanged += OnSelectionChanged;
                }
                else
                {
                    dataGrid.SelectionChanged -= OnSelectionChanged;
                }
            }
        }

        /// <summary>
        /// Scrolls only while something is selected, so clearing the selection leaves the scroll
        /// position alone. A change whose first added item is itself a DependencyObject is not
        /// scrolled; a change that adds nothing still scrolls to the current selection.
        /// </summary>
        private static void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var dataGrid = (DataGrid)sender;

            if (dataGrid.SelectedItem != null)
            {
                if (e.AddedItems.Count > 0)
                {
                    if (e.AddedItems[0] is DependencyObject)
                    {
                        return;
                    }
                }

                dataGrid.ScrollIntoView(dataGrid.SelectedItem);
            }
        }

        #endregion
    }
}
