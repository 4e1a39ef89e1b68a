/*
 * Hosts the list of element-string rows (ElementStringViewModel items) in a GS1 barcode builder,
 * and handles two kinds of drag and drop on it: reordering rows within the list and dropping
 * outside data onto a row. A left-button press records the source row and start point, a mouse
 * move past the system drag threshold starts DoDragDrop, and the drag-over handlers mark the row
 * under the pointer through the attached IsDragTarget property. On drop, data in one of the
 * external formats goes to HandleExternalDrop, which selects the target row and runs a view-model
 * command, while a dragged row goes to DragAndDropComplete, which moves it within the bound
 * ObservableCollection. Instance fields hold the drag state between events, and a static
 * reflection cache holds the sequence helper method for every instance.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using TORVOVO.Common.Components;
using TORVOVO.Common.Components.Commands;
using System.Collections.ObjectModel;
using PrintEngine.UDF.DataAdapters.DataAdapters;
using TORVOVO.Common.Components.Controls.GS1BarcodeDialog.View;
using System.ComponentModel;
using System.Reflection;

namespace TORVOVO.Common.Components
{
    /// <summary>
    /// Interaction logic for ElementStringsControl.xaml
    /// </summary>
    public partial class ElementStringsControl : VELMENIXUserControl
    {
        /// <summary>
        /// These string formats, with ColumnDragData and plain text, decide whether a drop is
        /// external, both in IsExternalDrop and in the check at the top of OnDropControl.
        /// </summary>
        private const string SequenceDropFormat = "TORVOVO.Sequence.App.DropSequenceViewModel";
        private const string SequenceHelperType = "TORVOVO.Sequence.App.UdfDataSchemeHelpers";
        private const string CombineDropFormat = "TORVOVO.Common.Components.CombinedFields.CombineDropViewModel";
        /// <summary>
        /// Static cache shared by every instance of the control. Once the lookup flag is set, a
        /// failed lookup is never retried, so GetSequenceHelperMethod returns null from then on.
        /// </summary>
        private static MethodInfo _cachedSequenceHelperMethod = null;
        private static bool _isHelperLookupAttempted = false;
        /// <summary>
        /// Attached flag placed on the ListBoxItem under the pointer during a drag so that item
        /// templates can react to it. Only UpdateDragTarget sets it to true and ClearDragTarget
        /// resets it, so at most one item carries it at a time.
        /// </summary>
        public static readonly DependencyProperty IsDragTargetProperty =
            DependencyProperty.RegisterAttached("IsDragTarget", typeof(bool), typeof(ElementStringsControl), new PropertyMetadata(false));

        /// <summary>
        /// Pointer position at the left-button press, taken relative to the root
        /// (GetPosition(null)). OnPreviewMouseMove compares later positions against it.
        /// </summary>
        private Point _dragStartPoint;

        private GS1BarcodeBuilderViewModel ViewModel => DataContext as GS1BarcodeBuilderViewModel;

        /// <summary>
        /// Row that received the press. It stays set only until a drag starts or the mouse is
        /// released, so moves over other rows cannot start a drag.
        /// </summary>
        private ListBoxItem _dragSourceItem;
        /// <summary>
        /// Row currently flagged with IsDragTarget, kept so the flag can be removed when the
        /// pointer moves away or the drag ends.
        /// </summary>
        private ListBoxItem _dragTargetItem;

        public static bool GetIsDragTarget(DependencyObject obj) =>
            (bool)obj.GetValue(IsDragTargetProperty);

        public static void SetIsDragTarget(DependencyObject obj, bool value) =>
            obj.SetValue(IsDragTargetProperty, value);

        public ElementStringsControl()
        {
            InitializeComponent();
            // Registered with handledEventsToo set to true so these handlers still run when a
            // child element inside a row, such as a TextBox, has already marked DragOver or Drop
            // as handled.
            ValueControlsListBox.AddHandler(DragDrop.DragOverEvent,
                new DragEventHandler(OnDragOverControl), true);

            ValueControlsListBox.AddHandler(DragDrop.DropEvent,
                new DragEventHandler(OnDropControl), true);
        }

        private void OnDropControl(object sender, DragEventArgs e)
        {
            // External formats are checked first, so any data object carrying one of them is
            // treated as an external drop, even if it also holds a row. The highlight is cleared
            // on both paths.
            if (e.Data.GetDataPresent(typeof(ColumnDragData)) ||
                e.Data.GetDataPresent(SequenceDropFormat) ||
                e.Data.GetDataPresent(CombineDropFormat) ||
                e.Data.GetDataPresent(DataFormats.StringFormat))
            {
                HandleExternalDrop(sender, e);
                ClearDragTarget();
                return;
            }

            DragAndDropComplete(sender, e);
            ClearDragTarget();
        }

        private void OnDragOverControl(object sender, DragEventArgs e)
        {
            if (IsExternalDrop(e.Data) || e.Data.GetDataPresent(typeof(ElementStringViewModel)))
            {
                // Move is offered only when the drag source allows it. Otherwise None is set,
                // which DragAndDropSetTargetCursor turns into the no-drop cursor.
                e.Effects = (e.AllowedEffects & DragDropEffects.Move) == DragDropEffects.Move
                    ? DragDropEffects.Move
                    : DragDropEffects.None;
                UpdateDragTarget(e.OriginalSource as DependencyObject);
                e.Handled = true;
                return;
            }

            ClearDragTarget();
            e.Effects = DragDropEffects.None;
            e.Handled = true;
        }

        private void OnPreviewDragOverControl(object sender, DragEventArgs e)
        {
            // Tunnelling version of the drag-over check. It sets the effect but does not mark the
            // event handled and does not set the highlight; the bubbling handler does that.
            if (IsExternalDrop(e.Data) || e.Data.GetDataPresent(typeof(ElementStringViewModel)))
            {
                e.Effects = (e.AllowedEffects & DragDropEffects.Move) == DragDropEffects.Move
                    ? DragDropEffects.Move
                    : DragDropEffects.None;
                return;
            }

            ClearDragTarget();
            e.Effects = DragDropEffects.None;
        }

        private void OnPreviewDragLeaveControl(object sender, DragEventArgs e)
        {
            ClearDragTarget();
        }

        private void OnPreviewDropControl(object sender, DragEventArgs e)
        {
            // Runs the full drop routing during the tunnelling phase, then marks the event
            // handled.
            OnDropControl(sender, e);
            ClearDragTarget();
            e.Handled = true;
        }

        private static bool IsExternalDrop(IDataObject data)
        {
            return data.GetDataPresent(typeof(ColumnDragData)) ||
                   data.GetDataPresent(SequenceDropFormat) ||
                   data.GetDataPresent(CombineDropFormat) ||
                   data.GetDataPresent(DataFormats.StringFormat);
        }

        private void UpdateDragTarget(DependencyObject source)
        {
            // Walks up from the element under the pointer to its row. A null result (empty space)
            // clears the old highlight without setting a new one. The early return for the same
            // row avoids toggling the property on every DragOver event.
            var target = FindVisualParent<ListBoxItem>(source);
            if (ReferenceEquals(_dragTargetItem, target))
            {
                return;
            }

            ClearDragTarget();
            _dragTargetItem = target;
            if (_dragTargetItem != null)
            {
                SetIsDragTarget(_dragTargetItem, true);
            }
        }

        private void ClearDragTarget()
        {
            if (_dragTargetItem == null)
            {
                return;
            }

            SetIsDragTarget(_dragTargetItem, false);
            _dragTargetItem = null;
        }

        private void OnGiveFeedback(object sender, GiveFeedbackEventArgs e)
        {
            DragAndDropSetTargetCursor(sender, e);
        }

        private void OnMouseEnter(object sender, MouseEventArgs e)
        {
            DragAndDropSetHandCursor(sender, e);
        }

        private void OnMouseLeftButtonDownClearAll(object sender, MouseButtonEventArgs e)
        {
            ElementStringsClear(sender, e);
        }

        private void OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Releasing the button abandons a pending drag, so a later move without a new press
            // does nothing.
            _dragSourceItem = null;
            ClearDragTarget();
            ReleaseMouseCapture();
        }

        private void OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The pressed row becomes the selected element string right away, before any drag
            // starts, so a plain click also selects it.
            _dragSourceItem = sender as ListBoxItem;
            _dragStartPoint = e.GetPosition(null);

            if (ViewModel != null && ViewModel.ElementStringsVM != null)
            {
                var source = e.OriginalSource as DependencyObject;
                var draggedItem = FindVisualParent<ListBoxItem>(source)?.DataContext as ElementStringViewModel;
                if (draggedItem != null)
                {
                    ViewModel.ElementStringsVM.SelectedElementStringItem = draggedItem;
                }
            }
        }

        private void OnPreviewMouseMove(object sender, MouseEventArgs e)
        {
            // Only respond to mouse move events from the source item that was clicked
            var item = sender as ListBoxItem;
            if (item == null || !ReferenceEquals(_dragSourceItem, item))
            {
                return;
            }

            if (e.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }

            var currentPosition = e.GetPosition(null);
            // A drag starts once either axis moves beyond the system minimum. For example, with a
            // horizontal minimum of 4, moving from X=100 to X=105 gives 5 > 4 and starts a drag,
            // while X=104 does not.
            var dragThresholdReached = 
                Math.Abs(currentPosition.X - _dragStartPoint.X) > SystemParameters.MinimumHorizontalDragDistance ||
                Math.Abs(currentPosition.Y - _dragStartPoint.Y) > SystemParameters.MinimumVerticalDragDistance;

            if (!dragThresholdReached)
            {
                return;
            }

            // Clear the drag source item and perform the drag
            DragAndDropStart(item, e);
            // DoDragDrop blocks until the drop finishes. Clearing the source afterwards means a
            // new press is needed before the next drag.
            _dragSourceItem = null;
        }

        public void ScrollToTop()
        {
            // Deferred at Loaded priority so it runs after pending layout and item generation. The
            // container lookup is still null-checked because the first row's ListBoxItem may not
            // exist yet.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (ValueControlsListBox == null || ValueControlsListBox.Items.Count == 0)
                    return;

                // ensure layout is complete
                ValueControlsListBox.UpdateLayout();

                // Ensure the first item is selected so it appears highlighted,
                // then bring it into view
                var firstItem1 = ValueControlsListBox.Items[0];
                ValueControlsListBox.SelectedIndex = 0;
                ValueControlsListBox.ScrollIntoView(firstItem1);
                var firstContainer = ValueControlsListBox.ItemContainerGenerator.ContainerFromIndex(0) as ListBoxItem;
                if (firstContainer != null)
                    firstContainer.BringIntoView();
            }), System.Windows.Threading.DispatcherPriority.Loaded);
        }

        private void HandleExternalDrop(object sender, DragEventArgs args)
        {
            var listBox = sender as ListBox;
            if (listBox == null)
            {
                return;
            }

            var source = args.OriginalSource as DependencyObject;
            // The target row comes first from the event's original source, then from a hit test at
            // the drop point when the drop landed on empty space between rows.
            var targetItem = FindVisualParent<ListBoxItem>(source);

            // If drop coordinates are in empty space, try hit-testing the listbox at drop point
            if (targetItem == null)
            {
                var pos = args.GetPosition(listBox);
                var hit = VisualTreeHelper.HitTest(listBox, pos);
                if (hit != null)
                {
                    targetItem = FindVisualParent<ListBoxItem>(hit.VisualHit);
                }
            }

            if (targetItem != null)
            {
                var elementString = targetItem.DataContext as ElementStringViewModel;
                if (elementString != null)
                {
                    string droppedText = string.Empty;

                    // Both view models are pointed at the target row before any command runs, so
                    // the drop commands act on that row.
                    if (ViewModel?.ElementStringsVM != null)
                    {
                        ViewModel.ElementStringsVM.SelectedElementStringItem = elementString;
                    }

                    if (ViewModel?.DataSourcesVM != null)
                    {
                        ViewModel.DataSourcesVM.SelectedElementStringItem = elementString;
                    }

                    // Formats are tried in a fixed order: column data, sequence, combine, then
                    // plain text. Only the first match is used.
                    if (args.Data.GetDataPresent(typeof(ColumnDragData)))
                    {
                        var dropData = args.Data.GetData(typeof(ColumnDragData));
                        ViewModel?.DataSourcesVM?.ExcelImportDataDropCommand?.Execute(dropData);
                    }
                    else if (args.Data.GetDataPresent(SequenceDropFormat))
                    {
                        var dropData = args.Data.GetData(SequenceDropFormat);
                        var dropScheme = GetSequenceDataScheme(dropData);
                        ViewModel?.DataSourcesVM?.SequenceDataDropCommand?.Execute(dropScheme);
                    }
                    else if (args.Data.GetDataPresent(CombineDropFormat))
                    {
                        var dropData = args.Data.GetData(CombineDropFormat);
                        droppedText = ExtractCombineFieldText(dropData);
                        ViewModel?.DataSourcesVM?.CombineFieldsDataDropCommand?.Execute(droppedText);
                    }
                    else if (args.Data.GetDataPresent(DataFormats.StringFormat))
                    {
                        droppedText = args.Data.GetData(DataFormats.StringFormat) as string;
                        ViewModel?.DataSourcesVM?.DateTimeDataDropCommand?.Execute(droppedText);
                    }

                    // Only the combine and plain-text branches fill droppedText. Column and
                    // sequence drops rely solely on their commands, and a null or empty text
                    // leaves the row's value unchanged.
                    if (!string.IsNullOrEmpty(droppedText))
                    {
                        elementString.UserValue = droppedText;
                        elementString.UserValueValidCommand?.Execute(elementString);
                    }
                }
            }

            // Marked handled even when no target row was found, so the drop is consumed either
            // way.
            args.Handled = true;
        }

        /// <summary>
        /// The dynamic chain yields null if any step is null. A runtime binding error, for example
        /// from a missing member, is caught and turns into an empty string. Either result makes
        /// HandleExternalDrop skip writing UserValue.
        /// </summary>
        private string ExtractCombineFieldText(dynamic dropData)
        {
            try
            {
                return dropData?.Editor?.SelectedPreview?.TextPreviewContent;
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Returns null when there is no editor, when the helper method cannot be found, when the
        /// invocation throws, or when the result is not a UdfDataScheme.
        /// </summary>
        private PrintEngine.UDF.Databinding.UdfDataScheme GetSequenceDataScheme(dynamic dropData)
        {
            if (dropData == null || dropData.Editor == null)
            {
                return null;
            }

            var editor = dropData.Editor;

            // Use reflection to call the Sequence.App helper without taking a compile-time reference.
            var method = GetSequenceHelperMethod();
            if (method != null)
            {
                try
                {
                    // The null target makes this a static call, with the editor and a null second
                    // argument.
                    return method.Invoke(null, new object[] { editor, null }) as PrintEngine.UDF.Databinding.UdfDataScheme;
                }
                catch (Exception)
                {
                }
            }

            return null;
        }

        /// <summary>
        /// Lookup order: first the assembly-qualified name through Type.GetType, then a scan of the
        /// assemblies already loaded into the AppDomain by simple name. Any exception during the
        /// lookup, such as an ambiguous overload from GetMethod, leaves the cache null.
        /// </summary>
        private MethodInfo GetSequenceHelperMethod()
        {
            if (_cachedSequenceHelperMethod != null)
            {
                return _cachedSequenceHelperMethod;
            }

            if (_isHelperLookupAttempted)
            {
                return null;
            }

            _isHelperLookupAttempted = true;

            try
            {
                var helperType = Type.GetType($"{SequenceHelperType}, TORVOVO.Sequence.App");
                if (helperType == null)
                {
                    helperType = AppDomain.CurrentDomain.GetAssemblies()
                        .FirstOrDefault(asm => asm.GetName().Name == "TORVOVO.Sequence.App")?.GetType(SequenceHelperType);
                }

                if (helperType != null)
                {
                    _cachedSequenceHelperMethod = helperType.GetMethod("GenerateUdfDataScheme");
                }
            }
            catch (Exception)
            {
            }

            return _cachedSequenceHelperMethod;
        }

        private void ElementStringsClear(object sender, MouseButtonEventArgs e)
        {
            TextBlock tb = sender as TextBlock;
            // The command parameter is the clicked TextBlock's data context, or null when the
            // sender is not a TextBlock.
            ViewModel?.ElementStringsVM.ElementStringsClearCommand.Execute(tb?.DataContext);
        }

        private void DragAndDropComplete(object sender, DragEventArgs args)
        {
            ListBox lb = sender as ListBox;
            if (lb == null)
            {
                return;
            }

            ObservableCollection<ElementStringViewModel> ec =
                (ObservableCollection<ElementStringViewModel>)lb.ItemsSource;

            // With zero or one row there is nothing to reorder.
            if (ec == null || ec.Count <= 1)
            {
                return;
            }

            ElementStringViewModel es = args.Data.GetData(typeof(ElementStringViewModel)) as ElementStringViewModel;
            if (es == null)
            {
                return;
            }

            // The top half of the target row means "place above it" and the bottom half means
            // "place below it". The index adjustments account for the removal that happens before
            // the insert.
            int oldIdx = ec.IndexOf(es);

            // Find drop point
            // Position relative to ListBox
            var pos = args.GetPosition(lb);
            var hit = VisualTreeHelper.HitTest(lb, pos);

            if (hit != null)
            {
                var targetItem = FindVisualParent<ListBoxItem>(hit.VisualHit);

                if (targetItem != null)
                {
                    int newIdx = lb.ItemContainerGenerator.IndexFromContainer(targetItem);

                    var relative = args.GetPosition(targetItem);

                    // Example with A,B,C,D at indexes 0 to 3. Dragging A (old 0) onto the top half
                    // of C (new 2): since 2 >= 0+2, newIdx becomes 1; removing A gives B,C,D, and
                    // inserting at 1 gives B,A,C,D. Dropping on the top half of the row just below
                    // the dragged one is a no-op.
                    if (relative.Y < targetItem.ActualHeight / 2)
                    {
                        if (newIdx == oldIdx + 1)
                        {
                            ViewModel.ElementStringsVM.SetAboveBelowTextBlockVisibility(null, false);
                            return;
                        }

                        if (newIdx >= oldIdx + 2)
                        {
                            newIdx--;
                        }
                    }
                    else
                    {
                        // Example: dragging D (old 3) onto the bottom half of A (new 0): since 3
                        // >= 0+2, newIdx becomes 1; removing D gives A,B,C, and inserting at 1
                        // gives A,D,B,C. Dropping on the bottom half of the row just above the
                        // dragged one is a no-op.
                        if (oldIdx == newIdx + 1)
                        {
                            ViewModel.ElementStringsVM.SetAboveBelowTextBlockVisibility(null, false);
                            return;
                        }

                        if (oldIdx >= newIdx + 2)
                        {
                            newIdx++;
                        }
                    }

                    ec.RemoveAt(oldIdx);
                    ec.Insert(newIdx, es);
                    // Called after each change of order so the view model recomputes from the new
                    // sequence.
                    ViewModel.GetSelectedElementStringsText();
                }

                else
                {
                    // A drop on a point inside the list but outside any row moves the dragged row
                    // to the end.
                    ec.RemoveAt(oldIdx);
                    ec.Add(es);
                    ViewModel.GetSelectedElementStringsText();
                }
            }

            else
            {
                ec.RemoveAt(oldIdx);
                ec.Add(es);
                ViewModel.GetSelectedElementStringsText();
            }

            // Hides the above/below indicator that DragAndDropStart showed for the dragged row.
            ViewModel.ElementStringsVM.SetAboveBelowTextBlockVisibility(null, false);
        }

        private void DragAndDropSetHandCursor(object sender, MouseEventArgs e)
        {
            var lbi = sender as ListBoxItem;

            if (lbi == null)
            {
                return;
            }

            var pos = e.GetPosition(lbi);
            var hit = VisualTreeHelper.HitTest(lbi, pos);

            if (hit != null)
            {
                // The hand cursor is set only when the pointer is not inside a TextBox, so text
                // fields keep their own cursor.
                var textBox = FindVisualParent<TextBox>(hit.VisualHit);

                if (textBox == null)
                {
                    lbi.Cursor = Cursors.Hand;
                }
            }
        }

        private void DragAndDropSetTargetCursor(object sender, GiveFeedbackEventArgs e)
        {
            // Cross shows that a move is allowed and No shows that it is not. Handled suppresses
            // the default drag cursors.
            if (e.Effects.HasFlag(DragDropEffects.Move))
            {
                Mouse.SetCursor(Cursors.Cross);
            }

            else
            {
                Mouse.SetCursor(Cursors.No);
            }

            e.Handled = true;
        }

        private void DragAndDropStart(object sender, MouseEventArgs e)
        {
            ListBoxItem lbi = sender as ListBoxItem;
            if (lbi == null)
            {
                return;
            }

            ElementStringViewModel esVM = lbi.DataContext as ElementStringViewModel;

            if (esVM != null)
            {
                ViewModel.ElementStringsVM.SelectedElementStringItem = esVM;
            }

            // The hit test uses the pointer position at the time of the move that crossed the
            // threshold, not the press point.
            var pos = e.GetPosition(lbi);
            var hit = VisualTreeHelper.HitTest(lbi, pos);

            if (hit != null && DataContext is GS1BarcodeBuilderViewModel)
            {
                var textBox = FindVisualParent<TextBox>(hit.VisualHit);

                var button = FindVisualParent<Button>(hit.VisualHit);

                // Presses inside a TextBox or a Button never start a drag, so editing and clicking
                // still work. The indicator is shown before the blocking DoDragDrop call, and the
                // row's data context is what DragAndDropComplete later reads back.
                if (textBox == null && button == null)
                {
                    ElementStringViewModel elementStringVm = lbi.DataContext as ElementStringViewModel;

                    ViewModel.ElementStringsVM.SetAboveBelowTextBlockVisibility(elementStringVm, true);
                    DragDrop.DoDragDrop(lbi, lbi.DataContext, DragDropEffects.Move);
                }

                else if (textBox != null)
                {
                    //update GS1 Barcode Builder ViewModel for incompatible application identifiers
                    ElementStringControl elmString = FindVisualParent<ElementStringControl>(hit.VisualHit);
                    if (elmString != null)
                    {
                        // For a press inside a TextBox, the enclosing element string control's
                        // index text is recorded on the builder view model instead of starting a
                        // drag.
                        ViewModel.ApplicationIdentifierIndex = elmString.IndexTextBlock.Text;
                    }
                }
            }
        }

        private T FindVisualParent<T>(DependencyObject child) where T : DependencyObject
        {
            // The search starts at the parent, so the child itself is never returned even if it is
            // a T. The result is null when the root is reached without a match.
            var parent = VisualTreeHelper.GetParent(child);
            while (parent != null && !(parent is T))
            {
                parent = VisualTreeHelper.GetParent(parent);
            }

            return parent as T;
        }
    }
}
