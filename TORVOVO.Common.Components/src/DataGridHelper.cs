namespace TORVOVO.Common.Components
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Media;

    /// <summary>
    /// The DataGridHelper class contains static methods to operate on a DataGrid.
    /// </summary>
    class DataGridHelper
    {
        #region Methods

        /// <summary>
        /// Gets the DataGrid object from a UIElement.
        /// </summary>
        /// <param name="gridElement">The element which is part of a DataGrid .</param>
        /// <returns>The DataGrid.</returns>
        public static System.Windows.Controls.DataGrid GetDataGridFromElement(FrameworkElement gridElement)
        {
            // Walks up the visual tree until a DataGrid is found. Returns null when no ancestor is
            // a DataGrid, or when a parent is not a FrameworkElement, which ends the walk early.
            System.Windows.Controls.DataGrid __grid = null;
            FrameworkElement __current = gridElement; // start at the element

            while (__grid == null && __current != null)
            {
                if (__current is System.Windows.Controls.DataGrid)
                {
                    __grid = __current as System.Windows.Controls.DataGrid;
                }
                else
                {
                    __current = VisualTreeHelper.GetParent(__current) as FrameworkElement;
                }
            }

            return __grid;
        }

        /// <summary>
        /// Gets the DataGridCell content control.
        /// </summary>
        /// <param name="row">The DataGrid row.</param>
        /// <param name="column">The DataGrid Column.</param>
        /// <returns>The DataGridCell.</returns>
        public static System.Windows.Controls.DataGridCell GetCell(DataGridRow row, DataGridColumn column)
        {
            System.Windows.Controls.DataGridCell __cell = null;
            // A null row, such as a virtualized one, makes GetVisualChild return null, so the
            // result is null.
            DataGridCellsPresenter __presenter = GetVisualChild<DataGridCellsPresenter>(row);

            if (__presenter != null)
            {
                // Cells are compared by column reference and not by index, so reordered display
                // columns still match. Cells that have not been generated are skipped.
                for (int __i = 0; __i < __presenter.Items.Count; __i++)
                {
                    DataGridCell __otherCell = __presenter.ItemContainerGenerator.ContainerFromIndex(__i) as DataGridCell;

                    if (__otherCell != null && object.Equals(__otherCell.Column, column))
                    {
                        __cell = __otherCell;
                        break;
                    }
                }
            }

            return __cell;
        }

        /// <summary>
        /// Gets the DataGridColumnHeader.
        /// </summary>
        /// <param name="dataGrid">The DataGrid.</param>
        /// <param name="column">The DataGrid Column.</param>
        /// <returns>The DataGridColumnHeader.</returns>
        public static System.Windows.Controls.Primitives.DataGridColumnHeader GetHeader(System.Windows.Controls.DataGrid dataGrid, DataGridColumn column)
        {
            // Searches the whole visual subtree each call, which costs time in proportion to the
            // tree size. Only headers that are realized can be found; otherwise the result is
            // null.
            return GetVisualChildCollection<System.Windows.Controls.Primitives.DataGridColumnHeader>(dataGrid)
                        .FirstOrDefault(columnHeader => object.Equals(columnHeader.Column, column));
        }

        /// <summary>
        /// Gets the visual child.
        /// </summary>
        /// <typeparam name="T">The child type.</typeparam>
        /// <param name="parent">The parent.</param>
        /// <returns>The child.</returns>
        private static T GetVisualChild<T>(Visual parent) where T : Visual
        {
            // Depth-first search; the first match in child order wins and deeper matches in
            // earlier branches take precedence over later siblings.
            if (parent == null)
            {
                return null;
            }

            T __child = null;
            var __numVisuals = VisualTreeHelper.GetChildrenCount(parent);

            for (int __i = 0; __i < __numVisuals; __i++)
            {
                Visual __visual = (Visual)VisualTreeHelper.GetChild(parent, __i);
                __child = __visual as T;

                if (__child == null)
                {
                    __child = GetVisualChild<T>(__visual);
                }

                if (__child != null)
                {
                    break;
                }
            }

            return __child;
        }

        /// <summary>
        /// Gets all visual children elements of type T.
        /// </summary>
        /// <typeparam name="T">The child type.</typeparam>
        /// <param name="parent">The parent.</param>
        /// <returns>The child.</returns>
        private static List<T> GetVisualChildCollection<T>(object parent) where T : Visual
        {
            List<T> __visualCollection = new List<T>();
            GetVisualChildCollection(parent as DependencyObject, __visualCollection);
            return __visualCollection;
        }

        /// <summary>
        /// Gets all visual children elements of type T.
        /// </summary>
        /// <typeparam name="T">The child type.</typeparam>
        /// <param name="parent">The parent.</param>
        /// <param name="visualCollection">The visual collection.</param>
        private static void GetVisualChildCollection<T>(DependencyObject parent, List<T> visualCollection) where T : Visual
        {
            if (parent == null)
            {
                return;
            }

            var __count = VisualTreeHelper.GetChildrenCount(parent);

            for (int __i = 0; __i < __count; __i++)
            {
                DependencyObject __child = VisualTreeHelper.GetChild(parent, __i);

                // Recursion stops at a match, so a T nested inside another T is not collected.
                if (__child is T)
                {
                    visualCollection.Add(__child as T);
                }
                else if (__child != null)
                {
                    GetVisualChildCollection(__child, visualCollection);
                }
            }
        }
        #endregion
    }
}
