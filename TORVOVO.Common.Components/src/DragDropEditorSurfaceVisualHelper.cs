/*
 * Attaches WPF drag-and-drop handlers to the labels and shapes of the editor surface. While
 * something is dragged over a target, it decides whether that target shows an accepting or a
 * rejecting decorator and whether the drag gets the Move effect. Each time the surface reports
 * newly visible label surfaces, the handlers for those labels and their shapes are removed and
 * re-added. Label enter and leave events move the label-surface selection to the label under the
 * pointer, while shape enter, over and leave events add or clear decorators. The drop itself goes
 * to the delegate passed in; rules differ between consuming a template and updating a label, and
 * depend on the paid flag and the two allow-drop switches.
 */
using System;
using System.Linq;
using System.Windows;

using TORVOVO.Core;
using PrintEngine.LabelEditor;
using PrintEngine.LabelEditor.Decorators;
using PrintEngine.UDF;
using PrintEngine.LabelProperties;
using PrintEngine.Logging;
using PrintEngine.UDF.Extensions;

using TemplateShapes;

namespace TORVOVO.Common.Components
{

    /// <summary>
    /// Deals with the visual component of drag and drop events on the labels and shapes of the editor surface.
    /// </summary>
    public class DragDropEditorSurfaceVisualHelper : IDisposable
    {
        /// <summary>
        /// Kept for its EditorSurfaceView, which OnLabelDragLeave hit-tests; the surface itself is
        /// read from it once at construction.
        /// </summary>
        private readonly EditorControl _editorControl;
        private readonly EditorSurface _editorSurface;
        /// <summary>
        /// Switches OnShapeDragOver and GetIsDropableShape to the template-consumption rules.
        /// </summary>
        private readonly bool _isConsumingTemplate;

        /// <summary>
        /// Both allow-drop switches default to true and are read on every drag event, so a change
        /// applies to the next drag.
        /// </summary>
        public bool AllowDropOnBarcode
        {
            get => _allowDropOnBarcode;
            set => _allowDropOnBarcode = value;
        }

        public bool AllowDropOnGraphic
        {
            get => _allowDropOnGraphic;
            set => _allowDropOnGraphic = value;
        }

        /// <summary>
        /// When false, image shapes reject drops and get a rejecting decorator.
        /// </summary>
        public bool IsPaidApp { get; }

        private bool _allowDropOnBarcode = true;
        private bool _allowDropOnGraphic = true;

        /// <summary>
        /// The same delegate instance is attached and later removed, so removal in Dispose and
        /// AssignDragMethods matches what was added.
        /// </summary>
        private DragEventHandler _onDragDropHandler;

        /// <param name="editorControl">The control that represents and hosts the label editor.</param>
        /// <param name="isConsumingTemplate"> if consuming template we need to adjust what items are
        /// droppable most always the current shape should be considered for drop handling.</param>
        /// <param name="onDragDrop">event handler for drag drop event.</param>
        /// <param name="isPaidApp">is free or paid version of the app.</param>
        public DragDropEditorSurfaceVisualHelper(
            EditorControl editorControl,
            bool isConsumingTemplate,
            DragEventHandler onDragDrop,
            bool isPaidApp = true)
        {
            _editorControl = editorControl;
            _editorSurface = editorControl.EditorSurface;
            _onDragDropHandler = onDragDrop;
            _isConsumingTemplate = isConsumingTemplate;
            IsPaidApp = isPaidApp;
            // Handlers are assigned only when visibility changes, since the constructor does not
            // call AssignDragMethods itself.
            _editorSurface.OnVisibleLabelSurfacesChanged += EditorSurface_OnVisibleLabelSurfacesChanged;
        }

        /// <summary>
        /// Removes the drop delegate from every label and shape on all label surfaces and stops
        /// listening for visibility changes.
        /// </summary>
        public void Dispose()
        {
            foreach (var labelSurface in _editorSurface.GetLabelSurfaces())
            {
                foreach (var label in labelSurface.Labels)
                {
                    label.Drop -= _onDragDropHandler;

                    foreach (var shape in label.GetShapes())
                    {
                        ((ShapeBase)shape).Drop -= _onDragDropHandler;
                    }
                }
            }

            _editorSurface.OnVisibleLabelSurfacesChanged -= EditorSurface_OnVisibleLabelSurfacesChanged;
            _onDragDropHandler = null;
        }

        /// <summary>
        /// Rich text whose label entity cannot be selected blocks drops on drag enter and drag
        /// over.
        /// </summary>
        public bool IsRichTextNotAllowDrop(ShapeBase shape)
        {
            return shape is RichTextShape && !shape.LabelEntity.CanSelect;
        }

        private void EditorSurface_OnVisibleLabelSurfacesChanged(
            object sender,
            VisibleLabelSurfacesChangedEventArgs e) => AssignDragMethods(e.VisibleItemIndices);

        /// <summary>
        /// Each handler is removed before it is added, so a surface that becomes visible again does
        /// not receive a second copy. Indices that map to no label surface are skipped.
        /// </summary>
        private void AssignDragMethods(System.Collections.Generic.ICollection<int> visibleItemIndices)
        {
            foreach (var itemIndex in visibleItemIndices)
            {
                var ls = _editorSurface.GetLabelSurfaceFromLabelNumber(itemIndex);

                if (ls != null)
                {
                    foreach (var label in ls.Labels)
                    {
                        // remove any previous handlers that might be present
                        label.DragEnter -= OnLabelDragEnter;
                        label.DragLeave -= OnLabelDragLeave;
                        label.Drop -= _onDragDropHandler;

                        // assign handlers.
                        label.DragEnter += OnLabelDragEnter;
                        label.DragLeave += OnLabelDragLeave;
                        label.Drop += _onDragDropHandler;
                        // The label and each shape must have AllowDrop set to raise these drag
                        // events.
                        label.AllowDrop = true;

                        foreach (var shape in label.GetShapes())
                        {
                            var s = ((ShapeBase)shape);

                            s.DragEnter -= OnShapeDragEnter;
                            s.DragLeave -= OnShapeDragLeave;
                            s.DragOver -= OnShapeDragOver;
                            s.Drop -= _onDragDropHandler;

                            s.DragEnter += OnShapeDragEnter;
                            s.DragLeave += OnShapeDragLeave;
                            s.DragOver += OnShapeDragOver;
                            s.Drop += _onDragDropHandler;
                            s.AllowDrop = true;
                        }
                    }
                }
            }
        }

        #region Edit layout event methods

        /// <summary>
        /// Leaves only the label under the pointer selected by clearing other selected label
        /// surfaces first; the label itself never accepts the drop.
        /// </summary>
        private void OnLabelDragEnter(object sender, DragEventArgs e)
        {
            var curr = sender as Label;
            if (_editorSurface.SelectedLabelSurfaces.Any(x =>
                curr != null && x.LabelSurfaceNumber != curr.LabelNumber))
            {
                _editorSurface.DeselectAllLabelSurfaces();
            }

            _editorSurface.SelectLabelSurface(curr.LabelNumber);
            e.Effects = DragDropEffects.None;
            e.Handled = true;
        }

        /// <summary>
        /// Deselects the source only when the pointer has moved onto a different label; leaving
        /// into empty space keeps the selection.
        /// </summary>
        private void OnLabelDragLeave(object sender, DragEventArgs e)
        {
            var source = sender as Label;

            // figure out if I am over another label now...
            var target = EditorSurfaceView.HitTestLabel(
                _editorControl.EditorSurfaceView,
                e.GetPosition(_editorControl.EditorSurfaceView));

            if ((target != null) && (!source.Equals(target)))
            {
                _editorSurface.DeselectLabelSurface(source.LabelNumber);
                e.Effects = DragDropEffects.None;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Clears the shape's selection and selection group, then shows a decorator chosen by
        /// GetIsDropableShape. Stacked text, and rich text or images whose entity cannot be
        /// selected, return before any decorator is added. The effect on enter is always None.
        /// </summary>
        private void OnShapeDragEnter(object sender, DragEventArgs e)
        {
            var eventShape = sender as ShapeBase;

            if (eventShape != null)
            {
                eventShape.Deselect();
                eventShape.SelectionGroup = null;

                if (eventShape is StackedTextShape ||
                    IsRichTextNotAllowDrop(eventShape) ||
                    IsImageNotAllowDrop(eventShape))
                {
                    e.Effects = DragDropEffects.None;
                    e.Handled = true;
                    return;
                }

                if (GetIsDropableShape(eventShape))
                {
                    eventShape.AddDragDropDecorator(true);
                }
                else
                {
                    eventShape.AddDragDropDecorator(false);
                }
            }

            e.Effects = DragDropEffects.None;
            e.Handled = true;
        }


        /// <summary>
        /// Clears the decorators that drag enter or drag over added.
        /// </summary>
        private void OnShapeDragLeave(object sender, DragEventArgs e)
        {
            var eventShape = sender as ShapeBase;
            eventShape?.DeleteDecorators();
            e.Effects = DragDropEffects.None;
            e.Handled = true;
        }

        /// <summary>
        /// Runs on every drag-over: the effect starts as None and becomes Move only where a branch
        /// allows it, and that is the effect the drag source sees.
        /// </summary>
        private void OnShapeDragOver(object sender, DragEventArgs e)
        {
            e.Effects = DragDropEffects.None;

            var eventShape = sender as ShapeBase;
            if (eventShape == null)
            {
                e.Handled = true;
                return;
            }

            // For stacked text the decision is made per line under the pointer; -1 means no line
            // was hit, so the effect stays None.
            if (eventShape is StackedTextShape stackedText)
            {
                var hitPoint = e.GetPosition(stackedText);

                stackedText.CurrentHoveredOverLine = stackedText.GetLineNumberByLocation(hitPoint);

                if (stackedText.CurrentHoveredOverLine != -1)
                {
                    var richText = stackedText.GetTextShape(stackedText.CurrentHoveredOverLine);

                    if (_isConsumingTemplate)
                    {
                        // only show drag drop on template labels that can data bind and are not Date/Time
                        if (richText != null)
                        {
                            var dateTime = richText.IsDateTimeObject(_editorSurface.LabelDesign);
                            var shouldBeDecorated = richText.CanDataBind && !dateTime && !richText.LabelEntity.HasPickList();
                            // The decorator appears only for placeholders, pick-list lines or
                            // lines with text, and accepts only bindable, non-date/time lines
                            // without a pick list; Move also needs a template entity.
                            if (richText.LabelEntity.IsPlaceholder() ||
                                richText.LabelEntity.HasPickList() ||
                                richText.Value.Text != string.Empty)
                            {
                                stackedText.AddDragDropDecorator(shouldBeDecorated);

                                e.Effects = richText.LabelEntity.IsTemplate &&
                                            richText.CanDataBind &&
                                            !dateTime
                                    ? DragDropEffects.Move
                                    : DragDropEffects.None;
                            }
                        }
                    }
                    else
                    {
                        // Outside template consumption every line that is hit accepts the drop.
                        stackedText.AddDragDropDecorator(true);
                        e.Effects = DragDropEffects.Move;
                    }
                }
            }
            else if (eventShape is RichTextShape)
            {
                // since we come from general thing (rt/barcode) we need to go through the BarcodeEntity selection
                // this is most restrictive
                if (BarcodeHumanReadableEntitiesHelper.IsHumanReadableText(eventShape))
                {
                    // A barcode's human-readable text gets a rejecting decorator and no effect.
                    eventShape.AddDragDropDecorator(false);
                    e.Effects = DragDropEffects.None;
                    e.Handled = true;
                    return;
                }

                // same behavior in all cases
                e.Effects = IsRichTextNotAllowDrop(eventShape) ? DragDropEffects.None : DragDropEffects.Move;
            }
            else if (eventShape is BarcodeShape)
            {
                // With barcode drops switched off, a rejecting decorator is shown.
                if (!AllowDropOnBarcode)
                {
                    eventShape.AddDragDropDecorator(false);
                    e.Effects = DragDropEffects.None;
                    e.Handled = true;
                    return;
                }

                // AllowModifyNonTemplateItems, resolved through the service locator on each
                // drag-over, marks the label-update case, in which any barcode accepts the drop.
                bool isLabelUpdateScenario = BWServiceLocator.Current.GetInstance<TORVOVO.Common.Components.CustomApp.ParentApplicatonCapabilities>().AllowModifyNonTemplateItems;
                if (isLabelUpdateScenario)
                {
                    eventShape.AddDragDropDecorator(true);
                }
                else if (!isLabelUpdateScenario
                         && !eventShape.IsLocked
                         && eventShape.CanPrint
                         && eventShape.CanDataBind
                         && eventShape.CanSelect)
                {
                    // Within the barcode branch, a shape that is also template text with a pick
                    // list gets a rejecting decorator.
                    if (eventShape is TemplateTextShape shape
                        && shape.HasPickList)
                    {
                        eventShape.AddDragDropDecorator(false);
                    }
                    else
                    {
                        eventShape.AddDragDropDecorator(true);
                    }
                }
                else
                {
                    // A barcode that failed the checks above keeps the effect None.
                    e.Handled = true;
                    return;
                }

                e.Effects = DragDropEffects.Move;
            }
            else if (eventShape is ImageShape)
            {
                // Images reject drops in the unpaid app or when graphic drops are off. During
                // template consumption only placeholders accept; in the update case the decorator
                // accepts and the effect depends on whether the entity can be selected.
                if (!IsPaidApp || !AllowDropOnGraphic)
                {
                    eventShape.AddDragDropDecorator(false);
                    e.Effects = DragDropEffects.None;

                }
                else if (_isConsumingTemplate)
                {
                    // label consumption case
                    if (eventShape.LabelEntity.IsPlaceholder())
                    {
                        eventShape.AddDragDropDecorator(true);
                        e.Effects = DragDropEffects.Move;
                    }
                    else
                    {
                        eventShape.AddDragDropDecorator(false);
                        e.Effects = DragDropEffects.None;
                    }
                }
                else
                {
                    // label update scenario
                    eventShape.AddDragDropDecorator(true);
                    e.Effects = IsImageNotAllowDrop(eventShape) ? DragDropEffects.None : DragDropEffects.Move;
                }
            }

            e.Handled = true;
        }

        // Same shapes as OnShapeDragEnter
        private bool GetIsDropableShape(IShape shape)
        {
            //  Stack has own logic for being a target and Image has its own logic
            if (shape is StackedTextShape)
            {
                // OnShapeDragEnter returns before calling this for stacked text, so this result is
                // only reached from other callers.
                return true;
            }

            // DT case
            if (!_isConsumingTemplate
                && shape.CanDataBind
                && shape is RichTextShape)
            {
                // In the update case, bindable rich text is droppable unless it is a barcode's
                // human-readable text.
                var ishrt = BarcodeHumanReadableEntitiesHelper.IsHumanReadableText(shape);
                return !ishrt || !ishrt;
            }

            // Barcode drops being switched off takes precedence over the data-bind checks below.
            if (shape is BarcodeShape && !AllowDropOnBarcode)
            {
                return false;
            }

            // Selectable images follow the same rules as in OnShapeDragOver: rejected in the
            // unpaid app or with graphic drops off, and during template consumption only
            // placeholders qualify.
            if (shape is ImageShape && shape.CanSelect)
            {
                if (!IsPaidApp || !AllowDropOnGraphic)
                {
                    return false;
                }

                if (_isConsumingTemplate)
                {
                    if (shape.LabelEntity.IsPlaceholder())
                    {
                        return true;
                    }

                    return false;
                }

                return true;
            }

            // label consuming case for must a rich text and barcode.
            if (_isConsumingTemplate
                && !shape.IsLocked
                && shape.CanPrint
                && shape.CanDataBind
                && shape.CanSelect)
            {
                return !(shape is TemplateTextShape shapeRT && shapeRT.HasPickList) && !(shape is BarcodeShape);
            }

            // no shape I have listed is present return false.
            return false;
        }

        /// <summary>
        /// Images whose label entity cannot be selected block drops on drag enter; in the update
        /// case on drag over they get an accepting decorator but the effect None.
        /// </summary>
        private bool IsImageNotAllowDrop(ShapeBase shape)
        {
            return shape is ImageShape && !shape.LabelEntity.CanSelect;
        }

        #endregion
    }
}
