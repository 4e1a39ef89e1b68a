/*
 * A WPF data grid of FileItem rows with a select-all check box and click-to-toggle rows. Changing
 * the select-all box sets IsChecked on every file. Toggling one file, by its check box or by
 * clicking a cell outside the first column, updates IsAllSelected through CheckIsAllSelected: it
 * becomes false as soon as any file is unchecked, and true once every file is checked. The
 * _isCheckedChanging flag is shared state. It is set while CheckIsAllSelected writes
 * IsAllSelected, and while it is set SelectAllCheckBoxChanged returns early, so updating the
 * summary state is not pushed back onto all files.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using TORVOVO.Common.Components;

namespace TORVOVO.BatchPrint.App
{
    /// <summary>
    /// Interaction logic for FilesDataGridUserControl.xaml
    /// </summary>
    public partial class FilesDataGridUserControl : UserControl
    {


        /// <summary>
        /// AddOwner reuses UnitsDependentControl's property identifier, so bindings and styles
        /// written against that property also apply to this control.
        /// </summary>
        public static readonly DependencyProperty UnitOfMeasureProperty =
            UnitsDependentControl.UnitOfMeasureProperty.AddOwner(typeof(FilesDataGridUserControl));
        

        public static readonly DependencyProperty IsAllSelectedProperty =
                        DependencyProperty.Register("IsAllSelected", typeof(bool), typeof(FilesDataGridUserControl));

        /// <summary>
        /// True only during CheckIsAllSelected. For example, with three checked files, unchecking
        /// one sets IsAllSelected false; if that unchecks the select-all box, this flag stops the
        /// other two files from being unchecked too.
        /// </summary>
        private bool _isCheckedChanging;

        public FilesDataGridUserControl()
        {
            this.InitializeComponent();
        }

        public PrintEngine.LabelEditor.RulerUnit UnitOfMeasure
        {
            get { return (PrintEngine.LabelEditor.RulerUnit)GetValue(UnitOfMeasureProperty); }
            set { SetValue(UnitOfMeasureProperty, value); }
        }

        public bool IsAllSelected
        {
            get
            {
                return (bool)GetValue(IsAllSelectedProperty);
            }
            set
            {
                SetValue(IsAllSelectedProperty, value);
            }
        }

        private void SelectAllCheckBoxChanged(object sender, RoutedEventArgs e)
        {
            if (_isCheckedChanging)
            {
                return;
            }

            var chb = (CheckBox)sender;
            // GetFiles returns a fresh list, so the loop works on a snapshot of the grid's current
            // FileItem rows.
            GetFiles().ForEach(
                x =>
                {
                    x.IsChecked = chb.IsChecked.Value;
                }
                );
        }

        private void FileCheckedChanged(object sender, RoutedEventArgs e)
        {
            var chb = (CheckBox)sender;

            CheckIsAllSelected(chb.IsChecked.Value);
        }

        private void GridMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Hit-tests at the click position to find the visual under the mouse, then looks up
            // the enclosing row and cell from it.
            var hitResult = VisualTreeHelper.HitTest(dataGrid, e.GetPosition(dataGrid));
            var row = hitResult.VisualHit.GetParentOfType<DataGridRow>();
            var cell = hitResult.VisualHit.GetParentOfType<DataGridCell>();
            // Clicks in the first displayed column, on non-file rows or outside any cell are
            // ignored. For example, a click on the second column of a FileItem row toggles that
            // file.
            if (cell != null && row != null && cell.Column.DisplayIndex != 0 && row.Item is FileItem)
            {
                var file = row.Item as FileItem;
                file.IsChecked = !file.IsChecked;

                CheckIsAllSelected(file.IsChecked);
            }
        }

        private void CheckIsAllSelected(bool itemCheckedState)
        {
            _isCheckedChanging = true;
            // Any unchecked file means not all are selected, so no scan is needed.
            if (!itemCheckedState)
            {
                this.IsAllSelected = false;
            }
            else if (!this.IsAllSelected)
            {
                if (this.GetFiles().All(x => x.IsChecked))
                {
                    this.IsAllSelected = this.GetFiles().All(x => x.IsChecked);
                }
            }

            _isCheckedChanging = false;
        }

        private List<FileItem> GetFiles()
        {
            // OfType keeps only FileItem entries, dropping any other grid items, such as a
            // new-item placeholder row.
            return dataGrid.Items.OfType<FileItem>().ToList();
        }
    }
}
