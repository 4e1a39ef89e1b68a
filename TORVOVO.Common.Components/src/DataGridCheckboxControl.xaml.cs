/*
 * Shows a data scheme's result table in a DataGrid whose first column is a checkbox bound to each
 * row's first data cell, with a header checkbox that checks or clears all rows. Assigning
 * DataScheme rebuilds every column: column 0 is the checkbox, followed by one read-only text
 * column per remaining table column. The check state lives as the strings "True"/"False" in
 * ColumnData[0].Text. Header and row clicks write it there, recompute the header state and raise
 * the bubbling CheckBoxChecked event. Row checkboxes are wired to CheckboxCommand on mouse
 * movement, once the grid has created their cell content.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using TORVOVO.Common.Components.Commands;
using PrintEngine.UDF;
using PrintEngine.UDF.Databinding;

namespace TORVOVO.Common.Components
{
    /// <summary>
    /// Interaction logic for DataGridCheckboxControl.xaml
    /// </summary>
    public partial class DataGridCheckboxControl : UserControl
    {
        /// <summary>
        /// Any change, including to null, clears and rebuilds the grid's columns and items source.
        /// </summary>
        public static readonly DependencyProperty DataSchemeProperty = DependencyProperty.Register("DataScheme", typeof(UdfDataScheme), typeof(DataGridCheckboxControl), new FrameworkPropertyMetadata(OnDataSchemeChanged));
        /// <summary>
        /// Defaults to Auto; a change is applied at once to every existing column, including the
        /// checkbox column.
        /// </summary>
        public static readonly DependencyProperty DefaultColumnWidthProperty = DependencyProperty.Register("DefaultColumnWidth", typeof(DataGridLength), typeof(DataGridCheckboxControl), new FrameworkPropertyMetadata(DataGridLength.Auto, OnDefaultColumnWidthChanged));
        /// <summary>
        /// Defaults to 30; a change is applied at once to every existing column.
        /// </summary>
        public static readonly DependencyProperty MinimumColumnWidthProperty = DependencyProperty.Register("MinimumColumnWidth", typeof(double), typeof(DataGridCheckboxControl), new FrameworkPropertyMetadata(30.0d, OnMinimumColumnWidthChanged));
        public static readonly DependencyProperty AutoFitProperty = DependencyProperty.Register("AutoFit", typeof(bool), typeof(DataGridCheckboxControl), new PropertyMetadata(true));
        /// <summary>
        /// Read only while columns are being built, so changing it later takes effect on the next
        /// DataScheme assignment.
        /// </summary>
        public static readonly DependencyProperty ShowCheckBoxColumnProperty = DependencyProperty.Register("ShowCheckBoxColumn", typeof(bool), typeof(DataGridCheckboxControl), new PropertyMetadata(false));
        /// <summary>
        /// Bubbles up after the header state has been recomputed from a header click or a row
        /// change.
        /// </summary>
        public static readonly RoutedEvent CheckBoxCheckedEvent = EventManager.RegisterRoutedEvent("CheckBoxChecked", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DataGridCheckboxControl));
        private Cursor _dropAllowedCursor;
        private Cursor _dropNotAllowedCursor;

        /// <summary>
        /// Pixel widths applied by position to the grid columns at the end of each rebuild; index 0
        /// is the checkbox column.
        /// </summary>
        public List<int> ColumnWidths;

        public DataGridCheckboxControl()
        {
            InitializeComponent();
            SelectAllCheckboxCommand = new RelayCommand(HeaderCheckboxSelected);
            CheckboxCommand = new RelayCommand(CheckboxSelected);
            // Starts as linked; adding text columns clears the flag so that OnGridMouseMove wires
            // the row checkboxes.
            CheckboxCommandLinked = true;
            ColumnWidths = new List<int>();
        }

        public UdfDataScheme DataScheme
        {
            get => (UdfDataScheme)GetValue(DataSchemeProperty);
            set => SetValue(DataSchemeProperty, value);
        }

        public DataGridLength DefaultColumnWidth
        {
            get => (DataGridLength)GetValue(DefaultColumnWidthProperty);
            set => SetValue(DefaultColumnWidthProperty, value);
        }

        public double MinimumColumnWidth
        {
            get => (double)GetValue(MinimumColumnWidthProperty);
            set => SetValue(MinimumColumnWidthProperty, value);
        }

        public bool AutoFit
        {
            get => (bool)GetValue(AutoFitProperty);
            set => SetValue(AutoFitProperty, value);
        }

        public bool ShowCheckBoxColumn
        {
            get => (bool)GetValue(ShowCheckBoxColumnProperty);
            set => SetValue(ShowCheckBoxColumnProperty, value);
        }

        public ICommand SelectAllCheckboxCommand { get; set; }

        public ICommand CheckboxCommand { get; set; }

        private CheckBox HeaderCheckbox { get; set; }

        private bool CheckboxCommandLinked { get; set; }

        public event RoutedEventHandler CheckBoxChecked
        {
            add => AddHandler(CheckBoxCheckedEvent, value);
            remove => RemoveHandler(CheckBoxCheckedEvent, value);
        }

        /// <summary>
        /// Only stores the widths; the grid uses them on the next DataScheme rebuild, so call this
        /// before assigning the scheme.
        /// </summary>
        public void ChangeColumnWidths(int[] columnWidths)
        {
            ColumnWidths = columnWidths.ToList();
        }

        /// <summary>
        /// Assigns widths by position. With widths {20, 100} and four columns, column 0 gets 20 and
        /// column 1 gets 100, and the last two keep their width. Widths beyond the column count are
        /// ignored.
        /// </summary>
        private void UpdateColumnWidths()
        {
            int k = 0;
            foreach (var item in ContentDataGrid.Columns)
            {
                if (k < ColumnWidths.Count)
                {
                    item.Width = ColumnWidths[k];
                    k++;
                }
            }
        }

        /// <summary>
        /// The parameter is the clicked row checkbox, set as CommandParameter in OnGridMouseMove;
        /// the header state is then recomputed from all rows.
        /// </summary>
        private void CheckboxSelected(object obj)
        {
            var isChecked = (obj as CheckBox).IsChecked.Value;
            UpdateHeaderCheckbox();
        }

        /// <summary>
        /// Runs as the header checkbox's command. The checkbox has already toggled by then, so its
        /// new state decides whether every row's first cell becomes "True" or "False".
        /// </summary>
        private void HeaderCheckboxSelected(object obj)
        {
            if (HeaderCheckbox.IsChecked == true)
            {
                foreach (var item in DataScheme.ResultTable.RowData)
                {
                    item.ColumnData.First().Text = bool.TrueString;
                }
            }
            else
            {
                foreach (var item in DataScheme.ResultTable.RowData)
                {
                    item.ColumnData.First().Text = bool.FalseString;
                }
            }

            // Setting the property to null and back raises two change callbacks, because assigning
            // the same instance would raise none. The rebuild makes the row checkboxes show the
            // new texts and creates a new header checkbox whose state comes from
            // GetTopCheckboxFromRows.
            var tempScheme = DataScheme;
            DataScheme = null;
            DataScheme = tempScheme;
            RaiseCheckBoxCheckedEvent();
        }

        private static void OnDataSchemeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var controller = (DataGridCheckboxControl)d;
            // Cleared first so that a null or non-scheme value leaves an empty grid with no
            // columns.
            controller.ContentDataGrid.ItemsSource = null;
            controller.ContentDataGrid.Columns.Clear();
            if (e.NewValue is UdfDataScheme)
            {
                var dataScheme = e.NewValue as UdfDataScheme;
                // Loads the table when it has not been filled yet, because ItemsSource and the
                // column loop below read ResultTable.
                if (dataScheme.ResultTable == null)
                {
                    dataScheme.RefreshData();
                }

                controller.ContentDataGrid.ItemsSource = dataScheme.ResultTable.RowData;

                var mandatoryTemplateColumn = new DataGridCheckBoxColumn();
                mandatoryTemplateColumn.Header = new CheckBox
                {
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center,
                    Command = controller.SelectAllCheckboxCommand,
                    Margin = new Thickness(6, 0, 0, 0)
                };
                var binding = new Binding(string.Format("ColumnData[0].Text", Array.Empty<object>()));
                mandatoryTemplateColumn.Binding = binding;

                controller.HeaderCheckbox = mandatoryTemplateColumn.Header as CheckBox;
                // The initial header state comes from the majority rule in GetTopCheckboxFromRows
                // rather than requiring all rows to be checked.
                controller.HeaderCheckbox.IsChecked = controller.GetTopCheckboxFromRows(dataScheme);

                // The column is added even when hidden, so the text columns always start at index
                // 1 and Columns[0] is always the checkbox column.
                if (controller.ShowCheckBoxColumn)
                {
                    mandatoryTemplateColumn.Visibility = Visibility.Visible;
                }
                else
                {
                    mandatoryTemplateColumn.Visibility = Visibility.Hidden;
                }
                controller.ContentDataGrid.Columns.Add(mandatoryTemplateColumn);

                // Starts at 1 because table column 0 holds the check state. A table with 3 columns
                // yields the checkbox plus two text columns bound to ColumnData[1] and
                // ColumnData[2].
                for (int i = 1; i < dataScheme.ResultTable.TableInfo.Columns.Count; i++)
                {
                    var dataContainerColumn = new DataGridTextColumn();
                    dataContainerColumn.Header = dataScheme.ResultTable.TableInfo.ColumnNames.ElementAt(i);
                    dataContainerColumn.Width = controller.DefaultColumnWidth;
                    dataContainerColumn.MinWidth = controller.MinimumColumnWidth;
                    dataContainerColumn.IsReadOnly = true;

                    binding = new Binding(string.Format("ColumnData[{0}].Text", i));
                    dataContainerColumn.Binding = binding;
                    controller.ContentDataGrid.Columns.Add(dataContainerColumn);
                    // Marks the row checkboxes as needing command wiring. With a one-column table
                    // the loop never runs and the flag keeps its previous value.
                    controller.CheckboxCommandLinked = false;
                }
            }

            // Runs last so stored widths override DefaultColumnWidth for the first
            // ColumnWidths.Count columns.
            controller.UpdateColumnWidths();
        }

        private void OnGridMouseUp(object sender, MouseEventArgs e)
        {
            UpdateHeaderCheckbox();
        }

        /// <summary>
        /// Grid item i is matched to RowData element i. A realized row checkbox writes its state
        /// into that row's first cell. Rows without cell content are counted from their stored
        /// text. The header is checked only if every row counts as true: 5 rows with 4 "True" give
        /// unchecked, and an empty table (0 == 0) gives checked.
        /// </summary>
        private void UpdateHeaderCheckbox()
        {
            if (DataScheme == null || HeaderCheckbox == null)
            {
                return;
            }

            var trueCounter = 0;
            for (int i = 0; i < ContentDataGrid.Items.Count; i++)
            {
                var dataContainer = ContentDataGrid.Items[i];
                var cBox = ContentDataGrid.Columns[0].GetCellContent(dataContainer) as CheckBox;


                if (cBox != null)
                {
                    if (cBox.IsChecked.Value)
                    {
                        DataScheme.ResultTable.RowData.ToArray()[i].GetData(0).Text = "True";
                        trueCounter++;
                    }
                    else
                    {
                        DataScheme.ResultTable.RowData.ToArray()[i].GetData(0).Text = "False";
                    }
                }
                else if (DataScheme.ResultTable.RowData.ToArray()[i].GetData(0).Text == "True")
                {
                    trueCounter++;
                }
            }

            if (trueCounter == DataScheme.ResultTable.RowData.Count())
            {
                HeaderCheckbox.IsChecked = true;
            }
            else
            {
                HeaderCheckbox.IsChecked = false;
            }

            RaiseCheckBoxCheckedEvent();
        }

        /// <summary>
        /// Checked when at least half of the rows, rounded down, are "True". With 5 rows the half
        /// is 2, so 2 true rows already give checked; with 0 rows, 0 is not below 0, so the result
        /// is checked.
        /// </summary>
        private bool GetTopCheckboxFromRows(UdfDataScheme scheme)
        {
            var answer = true;
            var counter = 0;

            foreach (var item in scheme.ResultTable.RowData)
            {
                if (item.ColumnData.First().Text == "True")
                {
                    counter++;
                }
            }
            var middle = DataScheme.ResultTable.RowData.Count() / 2;
            if (counter < middle)
            {
                answer = false;
            }
            else
            {
                answer = true;
            }
            return answer;
        }

        /// <summary>
        /// Acts only when the sender is a DataGridCell. Over the checkbox column it focuses and
        /// selects the cell, and the first time after a rebuild it wires each realized row checkbox
        /// to CheckboxCommand, passing the checkbox itself as the parameter.
        /// </summary>
        private void OnGridMouseMove(object sender, MouseEventArgs e)
        {
            var cell = sender as DataGridCell;
            if (cell != null)
            {
                if (cell.Column is DataGridCheckBoxColumn)
                {
                    if (!cell.IsFocused)
                    {
                        cell.Focus();
                    }

                    cell.IsSelected = true;

                    // Only checkboxes whose cells exist at this moment are wired; after that the
                    // flag stays true until the next rebuild clears it.
                    if (!CheckboxCommandLinked)
                    {
                        for (int i = 0; i < this.ContentDataGrid.Items.Count; i++)
                        {
                            var dataContainer = this.ContentDataGrid.Items[i];
                            var checkbox = this.ContentDataGrid.Columns[0].GetCellContent(dataContainer) as CheckBox;
                            if (checkbox != null)
                            {
                                checkbox.Command = CheckboxCommand;
                                checkbox.CommandParameter = checkbox;
                            }
                        }

                        CheckboxCommandLinked = true;
                    }
                }

                // Sets a local transparent background on any cell the mouse passes over, whatever
                // its column.
                cell.Background = Brushes.Transparent;
            }
        }

        private void RaiseCheckBoxCheckedEvent()
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(DataGridCheckboxControl.CheckBoxCheckedEvent);
            RaiseEvent(newEventArgs);
        }

        /// <summary>
        /// Overwrites the width of every current column, including any positional widths from
        /// ColumnWidths.
        /// </summary>
        private static void OnDefaultColumnWidthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var controller = (DataGridCheckboxControl)d;

            foreach (var item in controller.ContentDataGrid.Columns)
            {
                item.Width = (DataGridLength)e.NewValue;
            }
        }

        private static void OnMinimumColumnWidthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var controller = (DataGridCheckboxControl)d;

            foreach (var item in controller.ContentDataGrid.Columns)
            {
                item.MinWidth = (double)e.NewValue;
            }
        }
    }
}
