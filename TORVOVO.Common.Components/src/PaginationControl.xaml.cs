/*
 * Code-behind for a paging strip. Changes to the list selection scroll a neighbouring page button
 * into view so the strip follows the selection. Button clicks turn the clicked page number into a
 * DataPaginationViewModel index and run its go-to-page command.
 */
#nullable enable
using System;
using System.Linq;
using System.Windows.Controls;

namespace TORVOVO.Common.Components
{
    /// <summary>
    /// Interaction logic for PaginationControl.xaml
    /// </summary>
    public partial class PaginationControl : UserControl
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public PaginationControl()
        {
            this.InitializeComponent();
        }

        private void lstLabels_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // ensure current view model is still referenced
            DataPaginationViewModel? viewModel = this.paginationControl.DataContext as DataPaginationViewModel;
            PageButtonViewModel? pageItem = lstLabels.SelectedItem as PageButtonViewModel;
            if (viewModel == null || pageItem == null)
            {
                return;
            }

            PageButtonViewModel? nextOrPreviousPage = null;
            // For an item that is neither the first nor the last page, a neighbour is scrolled in
            // only when the item sits at or beyond an edge of the visible window. For example,
            // with six pages and window 0..3, selecting index 3 scrolls to page 5 (index 4).
            if (viewModel.PageItems.Last().Index != pageItem.Index && viewModel.PageItems.First().Index != pageItem.Index)
            {
                // scroll to next label if it is in the middle of view
                // then next ViewModel label would be out of scroll range.
                if (viewModel.LastVisibleIndex <= pageItem.Index)
                {
                    nextOrPreviousPage = viewModel.PageItems
                        .FirstOrDefault(x => x.ButtonPageNumber == pageItem.ButtonPageNumber + 1);
                }
                else if (viewModel.FirstVisibleIndex >= pageItem.Index)
                {
                    nextOrPreviousPage = viewModel.PageItems
                                .FirstOrDefault(x => x.ButtonPageNumber == pageItem.ButtonPageNumber - 1);
                }
            }
            else
            {
                // The first or last page has no neighbour past it, so the list scrolls to the item
                // itself.
                nextOrPreviousPage = pageItem;

            }

            if (nextOrPreviousPage != null)
            {
                lstLabels.ScrollIntoView(nextOrPreviousPage);
                // Any exception thrown while forcing the layout pass is caught and discarded.
                try
                {
                    this.lstLabels.UpdateLayout();
                }
                catch (Exception)
                {

                }
            }
        }
        private void lviBtn_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            var button = sender as System.Windows.Controls.Primitives.ToggleButton;
            if (button == null)
            {
                return;
            }
            // ensure current view model is still referenced
            var viewModel = this.paginationControl.DataContext as DataPaginationViewModel;
            var labelButtonViewModel = button.DataContext as PageButtonViewModel;
            if (viewModel == null || labelButtonViewModel == null)
            {
                return;
            }
            // Page numbers are 1-based and indexes 0-based, so the page 3 button sets index 2. The
            // setter notifies only when the value changes. GoToPageCommand then recomputes the
            // visible window and raises SelectedIndex either way.
            viewModel.SelectedIndex = labelButtonViewModel.ButtonPageNumber - 1;
            viewModel.GoToPageCommand.Execute(null);
        }
    }
}
