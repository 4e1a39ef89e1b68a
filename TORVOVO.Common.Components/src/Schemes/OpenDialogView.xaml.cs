/*
 * Code-behind for a grid of FileItemViewModel rows whose DataContext is expected to be a
 * LoadSchemeViewModel. On its first Loaded event it makes sure a descending LastSaved sort exists
 * and shows that direction on the matching column header. Mouse presses are caught in
 * PreviewMouseDown to run custom check and selection rules, calling UnholdSelection and
 * HoldSelection on the view model around them. The select-all and per-row checkbox handlers share
 * the _checkBoxesChanging flag, so Checked and Unchecked events raised by their own changes are
 * ignored.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TORVOVO.Presentation;

namespace TORVOVO.Common.Components.Schemes
{
    /// <summary>
    /// Interaction logic for OpenDialogView.xaml
    /// </summary>
    public partial class OpenDialogView : UserControl
    {
        /// <summary>
        /// Registered with a null default and no change callback. The handlers below read
        /// ItemsDataGrid.ItemsSource and ViewModel.ItemsSource instead.
        /// </summary>
        public static readonly DependencyProperty ItemsSourceProperty =
           DependencyProperty.Register("ItemsSource", typeof(System.Collections.IEnumerable), typeof(OpenDialogView), new PropertyMetadata(null));

        private const string DEFAULT_SORT_COLUMN = "LastSaved";

        public System.Collections.IEnumerable ItemsSource
        {
            get { return (System.Collections.IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        /// <summary>
        /// Resolves to null when the DataContext is not a LoadSchemeViewModel. Only
        /// SetDataGridSorting checks for that; the mouse and checkbox handlers dereference it
        /// directly.
        /// </summary>
        private LoadSchemeViewModel ViewModel => this.DataContext as LoadSchemeViewModel;
        /// <summary>
        /// Set while a handler is changing checkboxes in bulk. The Checked and Unchecked events
        /// those changes raise then return at once instead of cascading.
        /// </summary>
        private bool _checkBoxesChanging = false;

        public OpenDialogView()
        {
            InitializeComponent();

            // Removing the handler before adding it leaves at most one subscription.
            ItemsDataGrid.PreviewMouseDown -= DataGrid_OnPreviewMouseDown;
            ItemsDataGrid.PreviewMouseDown += DataGrid_OnPreviewMouseDown;
            Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            SetDataGridSorting();

            // Unsubscribing means the default sort is applied only on the first load, not each
            // time the control is loaded again into the visual tree.
            Loaded -= OnLoaded;
        }

        #region Sorting

        private void SetDataGridSorting()
        {
            var sortDescriptions = ViewModel?.SortDescriptions;
            if (sortDescriptions == null)
            {
                return;
            }

            // SortDescription is a struct, so when nothing matches, FirstOrDefault returns a
            // default value whose PropertyName is null. The check below uses that to detect
            // absence. Example: an empty list gets ("LastSaved", Descending) added.
            var lastSavedSorting = sortDescriptions.FirstOrDefault(item => item.PropertyName == DEFAULT_SORT_COLUMN);

            if (lastSavedSorting.PropertyName == null)
            {
                lastSavedSorting = new SortDescription(DEFAULT_SORT_COLUMN, ListSortDirection.Descending);
                sortDescriptions.Add(lastSavedSorting);
            }

            var lastSavedColumn = ItemsDataGrid.Columns.FirstOrDefault(item => item.SortMemberPath == DEFAULT_SORT_COLUMN);
            if (lastSavedColumn == null)
            {
                return;
            }

            // Setting the column's SortDirection only draws the header arrow; the actual ordering
            // comes from the sort description. An existing ascending LastSaved sort is therefore
            // shown as ascending.
            lastSavedColumn.SortDirection = lastSavedSorting.Direction;
        }

        #endregion Sorting

        #region Mass item selection

        /// <summary>
        /// Three paths: a press inside a row's checkbox, a Ctrl+press, and a plain press. A press
        /// whose source is not a FrameworkElement, or is not on a FileItemViewModel row, only
        /// releases the hold.
        /// </summary>
        private void DataGrid_OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            FrameworkElement item;
            item = e.OriginalSource as FrameworkElement;
            if (item == null)
            {
                ViewModel.UnholdSelection();
                return;
            }

            if (!(item.DataContext is FileItemViewModel))
            {
                ViewModel.UnholdSelection();
                return;
            }

            FileItemViewModel model = (FileItemViewModel)item.DataContext;

            // Selection is toggled first and then the check. Example: an unselected, unchecked row
            // becomes selected, then checked. Marking the event handled stops the DataGrid from
            // applying its own selection.
            if (UIHelper.FindAncestor<CheckBox>(item) != null)
            {
                model.IsSelected = !model.IsSelected;
                model.IsChecked = !model.IsChecked;
                e.Handled = true;
                ViewModel.SelectedItem = model;

                // Once the clicked row is selected, every row that is selected or checked is set
                // to both, so the two flags line up across the grid.
                if (model.IsSelected)
                {
                    foreach (var m in ItemsDataGrid.ItemsSource)
                    {
                        FileItemViewModel vm = m as FileItemViewModel;
                        if (vm != null)
                        {
                            if (vm.IsSelected || vm.IsChecked)
                            {
                                vm.IsChecked = true;
                                vm.IsSelected = true;
                            }
                        }
                    }
                }

                ViewModel.UnholdSelection();
                return;
            }

            // Ctrl+press toggles only the selection. Every row that is still selected is then
            // checked, and rows that were deselected keep their current check state.
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                model.IsSelected = !model.IsSelected;

                e.Handled = true;
                ViewModel.SelectedItem = model;
                foreach (var m in ItemsDataGrid.ItemsSource)
                {
                    FileItemViewModel vm = m as FileItemViewModel;
                    if (vm != null)
                    {
                        if (vm.IsSelected)
                        {
                            vm.IsChecked = true;
                        }
                    }
                }

                ViewModel.UnholdSelection();
                return;
            }

            // A plain press while the grid has no selected items does nothing here. The event is
            // not handled, so the DataGrid processes the press normally.
            if (ItemsDataGrid.SelectedItems.Count < 1)
            {
                return;
            }

            // The plain path releases the hold first, toggles both flags, lines rows up as in the
            // checkbox path, and calls HoldSelection at the end. It leaves e.Handled unset, so the
            // DataGrid still processes the press as well.
            ViewModel.UnholdSelection();
            model.IsSelected = !model.IsSelected;
            model.IsChecked = !model.IsChecked;
            ViewModel.SelectedItem = model;

            if (model.IsSelected)
            {
                foreach (var m in ItemsDataGrid.ItemsSource)
                {
                    FileItemViewModel vm = m as FileItemViewModel;
                    if (vm != null)
                    {
                        if (vm.IsSelected || vm.IsChecked)
                        {
                            vm.IsChecked = true;
                            vm.IsSelected = true;
                        }
                    }
                }
            }

            ViewModel.HoldSelection();
        }

        /// <summary>
        /// Returns without changes when the list is empty. Each item is cast to FileItemViewModel,
        /// so any other item type throws. Because the IsChecked setter also selects, every row ends
        /// up both checked and selected.
        /// </summary>
        private void SelectAllCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            if (_checkBoxesChanging) return;
            if (ViewModel.ItemsSource.Count <= 0) return;

            _checkBoxesChanging = true;
            foreach (FileItemViewModel file in ViewModel.ItemsSource)
            {
                file.IsChecked = true;
            }
            ViewModel.CheckAllFilesIsChecked = true;
            _checkBoxesChanging = false;
        }

        /// <summary>
        /// Clears both flags on every row. The selection part has no effect on rows whose HoldDrag
        /// is true.
        /// </summary>
        private void SelectAllCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            if (_checkBoxesChanging) return;
            if (ViewModel.ItemsSource.Count <= 0) return;

            _checkBoxesChanging = true;
            foreach (FileItemViewModel file in ViewModel.ItemsSource)
            {
                file.IsChecked = false;
                file.IsSelected = false;
            }
            ViewModel.CheckAllFilesIsChecked = false;
            _checkBoxesChanging = false;
        }

        /// <summary>
        /// A row's checkbox change asks the view model to recompute the select-all state. The guard
        /// skips this while select-all itself is changing rows.
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            if (_checkBoxesChanging) return;

            _checkBoxesChanging = true;
            ViewModel.CheckAllCheckbox();
            _checkBoxesChanging = false;
        }

        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            if (_checkBoxesChanging) return;

            _checkBoxesChanging = true;
            ViewModel.CheckAllCheckbox();
            _checkBoxesChanging = false;
        }
        #endregion Mass item selection
    }
}
