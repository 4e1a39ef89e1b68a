/*
 * Hosts the label editor's data source list, with a DataSourceControlViewModel as DataContext. The
 * view model is handed the EditorControl, which this control receives through value inheritance
 * from an ancestor. Each time the control becomes visible, the view model's items are cleared and
 * rebuilt from the editor surface's current label design, and double-clicking a row runs that
 * row's open command.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using PrintEngine.LabelEditor;

namespace TORVOVO.Common.Components
{
    /// <summary>
    /// Interaction logic for DataSourceControl.xaml
    /// </summary>
    public partial class DataSourceControl : UserControl
    {
        /// <summary>
        /// Registered in the static constructor with Inherits, so a value set on an ancestor
        /// element reaches this control without an explicit binding.
        /// </summary>
        public static readonly DependencyProperty EditorControlProperty;

        private DataSourceControlViewModel _dataSourceControlViewModel;
        private EditorControl _editorControl;

        static DataSourceControl()
        {
            EditorControlProperty = DependencyProperty.Register("EditorControl", typeof(EditorControl),
                                                                typeof(DataSourceControl),
                                                                new FrameworkPropertyMetadata(OnEditorControlChanged)
                                                                {
                                                                    Inherits = true
                                                                });
        }

        public DataSourceControl()
        {
            // Created before InitializeComponent so markup bindings already have their
            // DataContext.
            _dataSourceControlViewModel = new DataSourceControlViewModel();
            DataContext = _dataSourceControlViewModel;
            var dp = ContentProperty.GetMetadata(typeof(EditorControl));
            InitializeComponent();
        }

        public EditorControl EditorControl
        {
            get => (EditorControl)GetValue(EditorControlProperty);
            set => SetValue(EditorControlProperty, value);
        }

        /// <summary>
        /// Null values are not forwarded, so the view model keeps the last non-null editor.
        /// </summary>
        private static void OnEditorControlChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var dataSourceControl = (DataSourceControl) d;
            var editorControl = dataSourceControl.EditorControl;
            if (editorControl != null)
            {
                dataSourceControl._dataSourceControlViewModel.EditorControl = editorControl;
            }
        }

        private void Row_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Ignores double-clicks that do not come from a DataGridRow whose DataContext is a
            // DataSourceItemViewModel.
            if (!(sender is DataGridRow row))
            {
                return;
            }

            if (!(row.DataContext is DataSourceItemViewModel item))
            {
                return;
            }

            // Marked handled before the command check, so the event stops routing even when the
            // command cannot run.
            e.Handled = true;

            if (item.OpenDataSourceCommand.CanExecute(null))
            {
                item.OpenDataSourceCommand.Execute(null);
            }
        }

        /// <summary>
        /// Requires EditorControl and its EditorSurface to be set when the control turns visible;
        /// the list is cleared first so items from an earlier design do not remain.
        /// </summary>
        private void OnVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (IsVisible)
            {
                _dataSourceControlViewModel.ClearItems();
                _dataSourceControlViewModel.InitializeControlFromDesign(EditorControl.EditorSurface.LabelDesign);
            }
        }
    }
}
