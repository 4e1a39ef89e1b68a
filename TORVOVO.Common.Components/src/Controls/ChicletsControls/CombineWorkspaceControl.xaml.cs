/*
 * Handles drag-and-drop and double-clicks on a workspace of combine-field chiclets. Dragging an
 * existing chiclet reorders it: the IsDraggingOver flags on the workspace items choose where it
 * lands. Excel column drags and sequence drops instead build a new Column chiclet through
 * ProcessDroppedScheme, which also raises SchemeDropped with a new tracking id. The sequence
 * helper is found by reflection and kept in static fields, so the lookup runs at most once per
 * AppDomain. A double-click on a chiclet raises ChicletDoubleClicked and sets a flag that rejects
 * the next drag enter.
 */
using TORVOVO.Common.Components.ViewModels.AddressPartControl;
using TORVOVO.Common.Components.ViewModels.CombineWorkspace;
using TORVOVO.Common.ContextHelp;
using PrintEngine.Common;
using PrintEngine.UDF.Databinding;
using PrintEngine.UDF.Databinding.CombinedFields;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ViewModels.CombineWorkspace;

namespace TORVOVO.Common.Components.Controls.ChicletsControls
{
    /// <summary>
    /// Interaction logic for CombineWorkspaceControl.xaml
    /// </summary>
    public partial class CombineWorkspaceControl : UserControl
    {
        /// <summary>
        /// The tracking id in the tuple is the same string stored in the Tag of the item that was
        /// just added, so listeners can find that item.
        /// </summary>
        public event EventHandler<(UdfDataScheme scheme, int colIndex, string trackingId)> SchemeDropped;
        public event EventHandler<CombineFieldObjectViewModel> ChicletDoubleClicked;
        /// <summary>
        /// Data format name looked for on incoming drag data; the payload under it is read as
        /// dynamic, so no compile-time reference to its type is needed.
        /// </summary>
        private const string SequenceDropFormat = "TORVOVO.Sequence.App.DropSequenceViewModel";
        private const string SequenceHelperType = "TORVOVO.Sequence.App.UdfDataSchemeHelpers";
        /// <summary>
        /// Cached result of GetSequenceHelperMethod, shared by all instances.
        /// </summary>
        private static System.Reflection.MethodInfo _cachedSequenceHelperMethod;
        /// <summary>
        /// Set before the first lookup, so a failed lookup is never retried and later calls return
        /// null straight away.
        /// </summary>
        private static bool _isHelperLookupAttempted;
        /// <summary>
        /// One-shot flag set by a double-click on a chiclet and cleared by the next OnDragEnter.
        /// </summary>
        private bool _suppressDrag = false;

        public CombineWorkspaceControl()
        {
            InitializeComponent();
            this.MouseDoubleClick += CombineWorkspaceControl_MouseDoubleClick;
        }

        private void CombineWorkspaceControl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Walks up the visual tree from the element actually clicked, so a click on a text
            // block inside a chiclet template still reaches the chiclet's DataContext; the nearest
            // ancestor with a CombineFieldObjectViewModel wins.
            for (var d = e.OriginalSource as DependencyObject; d != null; d = System.Windows.Media.VisualTreeHelper.GetParent(d))
            {
                var elem = d as FrameworkElement;
                if (elem != null)
                {
                    var vm = elem.DataContext as CombineFieldObjectViewModel;
                    if (vm != null)
                    {
                        // A double-click can also start a drag, so this makes the following
                        // OnDragEnter refuse it.
                        _suppressDrag = true; 
                        ChicletDoubleClicked?.Invoke(this, vm);
                        e.Handled = true;
                        return;
                    }
                }
            }
            
            // A double-click that hits no chiclet clears any leftover flag.
            _suppressDrag = false;
        }

        /// <summary>
        /// Returns null when the DataContext is not an IBaseViewModel.
        /// </summary>
        protected IBaseViewModel ViewModel
        {
            get { return DataContext as IBaseViewModel; }
        }

        protected override void OnDragEnter(DragEventArgs e)
        {
            // Consumes the flag: this one drag enter is refused with no effect and the flag is
            // reset.
            if (_suppressDrag)
            {
                e.Effects = DragDropEffects.None;
                e.Handled = true;
                _suppressDrag = false;
                return;
            }

            base.OnDragEnter(e);

            // External payloads (an Excel column or a sequence) get a Move effect, and the empty
            // indicator is shown if the workspace has no items.
            if (e.Data.GetDataPresent(typeof(Column.ColumnDragData)) ||
                e.Data.GetDataPresent(SequenceDropFormat))
            {
                e.Effects = DragDropEffects.Move;
                e.Handled = true;
                CheckEmptyItems(e, true);
            }
            else
            {
                // Passing false means CheckEmptyItems only acts when the payload is a chiclet
                // being moved.
                CheckEmptyItems(e, false);
                CheckCanAppend();

                var dropData = GetDragDropData(e);
                if (dropData != null)
                {
                    // Hides the dragged chiclet while it is over the workspace; OnDragLeave and
                    // OnDrop make it visible again.
                    dropData.IsVisible = false;

                    // When no item is marked as the hover target, the last item is marked. OnDrop
                    // then finds it and inserts before it. For items A, B, C with none marked, C
                    // is flagged.
                    if (dropData.Editor.WorkspaceObjects.Items.All(item => !item.IsDraggingOver))
                    {
                        var lastElem = dropData.Editor.WorkspaceObjects.Items.LastOrDefault();
                        if (lastElem != null)
                            lastElem.IsDraggingOver = true;
                    }
                }
            }
        }

        protected override void OnDragLeave(DragEventArgs e)
        {
            base.OnDragLeave(e);

            // Collapsed on leave whatever the payload.
            AddToEmptyIndicator.Visibility = Visibility.Collapsed;

            var dropData = GetDragDropData(e);
            if (dropData != null)
                dropData.IsVisible = true;
        }

        protected override void OnDrop(DragEventArgs e)
        {
            base.OnDrop(e);
            var dropData = GetDragDropData(e);

            if (dropData != null)
            {
                // Clears the moved chiclet's own hover flag so it cannot be picked as its own
                // target.
                dropData.IsDraggingOver = false;
                dropData.IsVisible = true;
                // The first flagged item is the target; with none flagged, the chiclet is added at
                // the workspace end.
                var lastDraggingOverItem = ViewModel.WorkspaceObjects.Items.FirstOrDefault(item => item.IsDraggingOver);

                if (lastDraggingOverItem == null)
                {
                    dropData.AddToWorkspace();
                }
                else
                {
                    dropData.InsertBefore(lastDraggingOverItem);
                }

                AddToEmptyIndicator.Visibility = Visibility.Collapsed;
                // Returning here keeps a chiclet drop out of the column and sequence branches
                // below.
                return;
            }
            else if (e.Data.GetDataPresent(typeof(Column.ColumnDragData)))
            {
                var dragData = e.Data.GetData(typeof(Column.ColumnDragData)) as Column.ColumnDragData;
                if (dragData != null)
                {
                    HandleExcelDrop(dragData);
                }

                e.Handled = true;
                AddToEmptyIndicator.Visibility = Visibility.Collapsed;
            }

            // Checked on its own, not as part of the else chain above.
            if (e.Data.GetDataPresent(SequenceDropFormat))
            {
                dynamic dropViewModel = e.Data.GetData(SequenceDropFormat);
                HandleSequenceDrop(dropViewModel);

                e.Handled = true;
                AddToEmptyIndicator.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Turns a sequence payload into a UdfDataScheme through the reflected helper, then adds it
        /// like any other dropped scheme.
        /// </summary>
        private void HandleSequenceDrop(dynamic dropData)
        {
            if (dropData == null || dropData.Editor == null)
            {
                return;
            }

            var sequenceViewModel = dropData?.Editor;

            UdfDataScheme scheme = null;
            string textToShow = "Sequence";
            // scheme is still null here, so editorId always starts as "Sequence".
            string editorId = scheme?.EditorId ?? "Sequence";

            var method = GetSequenceHelperMethod();
            if (method != null)
            {
                try
                {
                    // The helper is called as a static method with the sequence editor and a null
                    // second argument; any exception is swallowed and leaves scheme null.
                    scheme = method.Invoke(null, new object[] { sequenceViewModel, null }) as UdfDataScheme;
                }
                catch (Exception) { }
            }

            if (scheme != null)
            {
                editorId = scheme.EditorId ?? "Sequence";
                // The label is the text of the first cell of the first result row; an empty table
                // or empty text keeps "Sequence".
                if (scheme.ResultTable != null && scheme.ResultTable.RowCount > 0)
                {
                    var row = scheme.ResultTable.GetRow(0);
                    if (row != null && row.ColumnData.Any())
                    {
                        var docData = row.GetData(0);
                        if (docData != null && !string.IsNullOrEmpty(docData.Text))
                        {
                            textToShow = docData.Text;
                        }
                    }
                }
            }
            else
            {
                try
                {
                    if (sequenceViewModel?.SelectedPreview != null)
                    {
                        textToShow = sequenceViewModel.SelectedPreview.Text;
                    }
                }
                catch { }
            }

            ProcessDroppedScheme(scheme, textToShow, editorId, 0);
        }

        /// <summary>
        /// Finds the static GenerateUdfDataScheme method through reflection so this assembly needs
        /// no reference to the sequence assembly.
        /// </summary>
        private System.Reflection.MethodInfo GetSequenceHelperMethod()
        {

            if (_cachedSequenceHelperMethod != null)
                return _cachedSequenceHelperMethod;

            if (_isHelperLookupAttempted)
                return null;

            _isHelperLookupAttempted = true;

            try
            {
                // Tries the assembly-qualified name first, then falls back to scanning the
                // assemblies already loaded into the AppDomain.
                var helperType = Type.GetType($"{SequenceHelperType}, TORVOVO.Sequence.App");

                if (helperType == null)
                {
                    helperType = AppDomain.CurrentDomain.GetAssemblies()
                        .FirstOrDefault(asm => asm.GetName().Name == "TORVOVO.Sequence.App")?
                        .GetType(SequenceHelperType);
                }

                if (helperType != null)
                {
                    // Looks the method up by name alone; an ambiguous or failed lookup throws, is
                    // caught, and leaves the cache null.
                    _cachedSequenceHelperMethod = helperType.GetMethod("GenerateUdfDataScheme");
                }
            }
            catch (Exception)
            {

            }

            return _cachedSequenceHelperMethod;
        }

        /// <summary>
        /// Matches the dragged column title against the scheme's columns to pick the column index
        /// and a preview value from row 0.
        /// </summary>
        private void HandleExcelDrop(dynamic dropData)
        {
            if (dropData == null || dropData.DataScheme == null)
            {
                return;
            }

            var scheme = dropData.DataScheme as UdfDataScheme;
            string textToShow = dropData.ColumnTitle;

            string editorId = scheme?.EditorId ?? "ExcelImport";

            // Defaults used when no column matches: the title itself and index 0.
            string recordValue = textToShow;
            int colIndex = 0;

            if (scheme != null && !string.IsNullOrEmpty(textToShow))
            {
                var columns = scheme.Columns;
                int foundIndex = -1;
                int index = 0;
                string searchText = textToShow.Trim();

                foreach (var c in columns)
                {
                    // Comparison trims both sides and ignores case. A title " Name " matches a
                    // column "name" at index 2, giving colIndex 2 and row 0's text for that
                    // column.
                    if (string.Equals(c.Name?.Trim(), searchText, StringComparison.OrdinalIgnoreCase))
                    {
                        foundIndex = index;
                        break;
                    }
                    index++;
                }

                if (foundIndex >= 0)
                {
                    colIndex = foundIndex;
                    var doc = scheme.GetRecordValue(foundIndex, 0);

                    if (doc != null && !string.IsNullOrEmpty(doc.Text))
                    {
                        recordValue = doc.Text;
                    }
                }
            }

            ProcessDroppedScheme(scheme, recordValue, editorId, colIndex);
        }

        /// <summary>
        /// Adds a Column chiclet for the scheme and announces it. A null scheme adds nothing and
        /// raises no event.
        /// </summary>
        private void ProcessDroppedScheme(UdfDataScheme scheme, string textToShow, string editorId, int colIndex)
        {
            if (scheme == null) return;

            var trackingId = Guid.NewGuid().ToString();

            var newItem = new CombineFieldObjectViewModel(
                ViewModel,
                CombinedFieldObjectType.Column,
                textToShow,
                textToShow,
                false,
                scheme,
                editorId
            );

            // The tracking id goes in Tag so the SchemeDropped tuple can be matched to this item.
            newItem.Tag = trackingId;
            // The item is added before the event is raised, so listeners already see it in
            // WorkspaceObjects.
            ViewModel.WorkspaceObjects.Add(newItem);
            SchemeDropped?.Invoke(this, (scheme, colIndex, trackingId));
        }

        /// <summary>
        /// Returns null unless the payload is a chiclet being moved within a workspace.
        /// </summary>
        private CombineFieldObjectViewModel GetDragDropData(DragEventArgs e)
        {
            if (!e.Data.GetDataPresent(typeof(CombineFieldObjectViewModel)))
                return null;

            return e.Data.GetData(typeof(CombineFieldObjectViewModel)) as CombineFieldObjectViewModel;
        }

        /// <summary>
        /// For internal drags it only acts when the payload is a chiclet; it also returns early
        /// without a ViewModel.
        /// </summary>
        private void CheckEmptyItems(DragEventArgs e, bool isExternalDrop)
        {
            if (!isExternalDrop && GetDragDropData(e) == null)
                return;

            if (ViewModel == null)
                return;

            if (!ViewModel.WorkspaceObjects.Items.Any())
            {
                AddToEmptyIndicator.Visibility = Visibility.Visible;
            }
            else
            {
                AddToEmptyIndicator.Visibility = Visibility.Collapsed;
            }
        }

        private void CheckEmptyItems(DragEventArgs e)
        {
            CheckEmptyItems(e, false);
        }

        /// <summary>
        /// Sets CanAppend on the last item when no item is marked as hover target, or when the last
        /// item is marked and reports IsLastElement. It never sets CanAppend to false, and does
        /// nothing on an empty workspace.
        /// </summary>
        private void CheckCanAppend()
        {
            var lastElem = ViewModel.WorkspaceObjects.Items.LastOrDefault();
            if (lastElem != null)
            {
                if (ViewModel.WorkspaceObjects.Items.All(item => !item.IsDraggingOver))
                {
                    lastElem.CanAppend = true;
                    return;
                }
            }

            if (lastElem != null && lastElem.IsDraggingOver && lastElem.IsLastElement)
            {
                lastElem.CanAppend = true;
            }
        }

    }
}
