using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using PrintEngine.LabelEditor.CommandHistory;
using PrintEngine.LabelProperties;
using PrintEngine.Renderers;
using PrintEngine.UDF;
using PrintEngine.UDF.Extensions;
using PrintEngine.Common.Framework;
using System.Windows.Forms;
using PrintEngine.Common.Framework.Extensions;
using PrintEngine.Logging;
using Size = System.Windows.Size;
using System.ComponentModel;

namespace PrintEngine.LabelEditor
{
    public partial class EditorSurface : VirtualizingPanel, IScrollInfo, INotifyPropertyChanged, IEditorSurface, IDisposable
    {

        /// <summary>
        /// Create Undo group for entity PropertiesChanged event
        /// </summary>
        /// <param name="historyItem"></param>
        /// <param name="entities"></param>
        /// <param name="updateValue"></param>
        private void PushUndoItemsOnPropertyChanged(
            PropertiesChangedHistoryItem historyItem,
            IEnumerable<EntityBase> entities,
            bool updateValue = true)
        {
            foreach (var entityBase in entities)
            {
                // Only rich text that is neither data bound nor barcode human readable text gets
                // the text box value merged into it; every other entity just records the given
                // history item.
                var entity = entityBase as RichTextEntity;
                // for non rich text, data bound or barcode human readable text only the given history item is recorded
                if (entity == null || entity.IsDataBound || BarcodeHumanReadableEntitiesHelper.IsHumanReadableText(entity))
                {
                    // A null history item is skipped, so an entity of this kind adds nothing to
                    // the undo stack.
                    if (historyItem != null)
                        this.PushUndoItem(historyItem);
                    continue;
                }

                // if editor shape is visible for editing, override value with what is being edited
                if (RichTextEditBox != null)
                {
                    if (updateValue)
                    {
                        // record old value so it can be restored to recreate undo item
                        var oldTextValue = entity.Value;

                        // Snapshot of the document currently in the edit box; it becomes the
                        // entity's new value below.
                        RichTextDocument editorText = RichTextEditBox.Document.Save();

                        // new undo/redo for when saved value is different than original
                        var associatedShape = GetShapesForEntity(entity).FirstOrDefault();
                        // An undo step is recorded when the text differs, the formatting differs,
                        // or any shape is still open for editing. Without an associated shape no
                        // undo step is recorded, but the value is still overwritten.
                        if (associatedShape != null && (oldTextValue.Text != editorText.Text || oldTextValue != editorText || FindOpenShapes().Count > 0))
                        {
                            PushUndoItem(new ShapeTextChangedHistoryItem(entity, oldTextValue, editorText, associatedShape.OwnerLabelNumber));
                        }

                        // Assigned after the history item is built so the item holds the value
                        // from before the edit.
                        entity.Value = editorText;
                    }
                    else
                    {
                        // Here the history item is pushed without a null check, unlike the branch
                        // above.
                        this.PushUndoItem(historyItem);
                    }
                }
            }
        }

        /// <summary>
        /// Is barcode size adjustment required if rotation is changed
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        private bool AdjustBarcodeSize(AppChangedPropertiesEventArgs e)
        {
            // Line mode never reports a barcode resize.
            if (IsLineMode)
            {
                return false; // if the barcode entity is for a line simulation then nothing doing
            }

            var barcodeEntities = e.Entities
                .Where(x => !x.IsTemplate)
                .OfType<BarcodeEntity>();
            foreach (var barcodeEntity in barcodeEntities)
            {
                // Previous and new states are applied to separate clones, so the live entity is
                // not touched while they are compared.
                var previousEntity = barcodeEntity.Clone() as BarcodeEntity;
                e.PreviousState[barcodeEntity].ApplyTo(previousEntity);
                var newEntity = barcodeEntity.Clone() as BarcodeEntity;
                e.NewState[barcodeEntity].ApplyTo(newEntity);
                // Returns on the first barcode whose density, value or font differs. Template
                // entities are never checked.
                if (previousEntity.Density != newEntity.Density ||
                    previousEntity.Value != newEntity.Value ||
                    previousEntity.Font != newEntity.Font)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Some entities that are rotated do not have their visual geometry correctly adjusted when
        /// their properties are changed, if that's the case then we try to determine if we need to adjust the position
        /// just like we do when they are rotated
        /// </summary>
        private bool AdjustRotatedEntityPosition(AppChangedPropertiesEventArgs e)
        {
            var adjustmentRequired = false;

            // Check if TextBox editor is open, and if so bail out...
            if (IsTextEditorOpenForEditing())
            {
                return false;
            }

            if (IsLineMode)
            {
                return false; // if the entity is for a line simulation then nothing doing
            }

            var rotatedEntities = e.Entities.Where(x => !x.IsTemplate);
            foreach (var entity in rotatedEntities)
            {
                // fixed size rich text is excluded from rotation point compensation
                var richText = entity as RichTextEntity;
                // Fixed size rich text keeps its position unchanged.
                if (richText != null && richText.IsFixedSize)
                    continue;

                var previousEntity = entity.Clone();
                e.PreviousState[entity].ApplyTo(previousEntity);
                var newEntity = entity.Clone();
                e.NewState[entity].ApplyTo(newEntity);

                // Two cases count here: the rotation itself changed, or an entity that was already
                // rotated changed its properties while its position stayed the same. An entity
                // that was moved is left where the move put it.
                if (previousEntity.Rotation != newEntity.Rotation ||
                    (previousEntity.Rotation != 0 && previousEntity.Position == newEntity.Position))
                {
                    // entity has been rotated or an already rotated item changed without being moved, update rotated point

                    // first determine the distance that needs to be translated by rotating both old and new position and determining the difference in X/Y
                    // old position
                    var originalPosition = entity.Position;

                    // The renderer is looked up by type id so bounds come from that entity type's
                    // own geometry.
                    var renderer = RendererFactory.GetRenderer(entity.TypeId);

                    // The label view rotation is applied after the entity rotation, so both
                    // top-left points are compared in screen orientation.
                    var rotateTransform = new RotateTransform(this.LabelViewRotation);

                    // determine the rotation point of the old vs. new position
                    var previousBounds = Rect.Empty;
                    // When the data can't be rendered, a 1x1 inch box at the entity position
                    // stands in for the bounds, so a point can still be computed.
                    if (renderer.IsDataValid(previousEntity))
                    {
                        previousBounds = renderer.CalculateBounds(previousEntity, noPadding: false);
                    }
                    else
                    {
                        previousBounds = new Rect(previousEntity.Position, new Size(1, 1)).InchesToDots();
                    }

                    // With a Free anchor the entity rotates about its top-left corner; for any
                    // other anchor it rotates about the centre of its bounds.
                    var previousRotationPoint = previousEntity.RotationAnchor == PositionPoint.Free
                        ? previousBounds.TopLeft
                        : previousBounds.GetCenter();

                    // This is the top-left of the rotated bounds before the change.
                    var previousRelativeTopLeft = new TransformGroup
                    {
                        Children =
                                    {
                                        new RotateTransform(previousEntity.Rotation, previousRotationPoint.X, previousRotationPoint.Y),
                                        rotateTransform
                                    }
                    }.TransformBounds(previousBounds).TopLeft;

                    Rect newBounds;
                    // Same fallback as for the previous state: a 1x1 inch box at the entity
                    // position.
                    if (renderer.IsDataValid(newEntity))
                    {
                        newBounds = renderer.CalculateBounds(newEntity, noPadding: false);
                    }
                    else
                    {
                        newBounds = new Rect(newEntity.Position, new Size(1, 1)).InchesToDots();
                    }

                    var newRotationPoint = newEntity.RotationAnchor == PositionPoint.Free
                        ? newBounds.TopLeft
                        : newBounds.GetCenter();

                    // This is the top-left of the rotated bounds after the change.
                    var newRelativeTopLeft = new TransformGroup
                    {
                        Children =
                                    {
                                        new RotateTransform(newEntity.Rotation, newRotationPoint.X, newRotationPoint.Y),
                                        rotateTransform
                                    }
                    }.TransformBounds(newBounds).TopLeft;

                    // inverse rotation to convert the point back to the UDF coordinate system - the rotate adjustment handles
                    // the correct screen rotation and position

                    // the vector we need is the difference between the transformed & inverse transformed values
                    var vector = (rotateTransform.Inverse.Transform(previousRelativeTopLeft) - rotateTransform.Inverse.Transform(newRelativeTopLeft))
                        / 96d;

                    // A zero vector means the visible corner did not move, so no position change
                    // or undo step is made.
                    if (vector != default(Vector))
                    {
                        // apply to the new position, this will be translated by the udf renderers after
                        entity.Position = new Point(originalPosition.X + vector.X, originalPosition.Y + vector.Y);

                        // record the move for undo
                        PushUndoItem(
                            new MoveSelectionHistoryItem(
                                new MovedEntity(entity, originalPosition, entity.Position), this));

                        // Stays true if any entity was shifted, even when others were left alone.
                        adjustmentRequired = true;
                    }
                }
            }
            return adjustmentRequired;
        }

        private StackedTextShape FindStackedTextShape(Guid zoneId, int labelNumber, Region region)
        {
            var surface = GetLabelSurfaceFromLabelNumberInternal(labelNumber);
            // Returns null if the label number has no surface, or if no label matches the region.
            if (surface == null)
                return null;
            var label = surface.GetLabelForRegion(region);
            if (label == null)
                return null;

            // Find the associated StackedTextShape
            return (from shape in label.GetShapes().OfType<StackedTextShape>()
                    where shape.ZoneId == zoneId
                    select shape).FirstOrDefault();
        }

        #region Event Handlers

        private void SelectionChanged(object source, RoutedEventArgs args)
        {
            OnSelectionChanged();
            // Marked handled so the routed event stops bubbling past the surface.
            args.Handled = true;
        }

        private void ReloadProperties(object source, RoutedEventArgs args)
        {
            SelectionProperties.Reload();
            // Marked handled so the routed event stops bubbling past the surface.
            args.Handled = true;
        }

        private void EditorSurface_LayoutUpdated(object sender, EventArgs e)
        {
            // Zooming waits until measure is valid, because sizes taken before layout finishes
            // would be wrong.
            if (m_doZoomToFitWindow != ZoomToFitWindowDirection.None && IsMeasureValid == true)
            {
                ZoomToFitWindowDirection directions = m_doZoomToFitWindow;
                // The request is cleared before zooming. The zoom itself triggers another layout
                // pass, and this keeps that pass from zooming again.
                m_doZoomToFitWindow = ZoomToFitWindowDirection.None;

                this.ZoomToFitWindowExecute(directions);
            }
        }

        /// <summary>
        /// Track when the bound items call us to indicate that we have more or less items to show
        /// </summary>
        /// <param name="source"></param>
        /// <param name="args"></param>
        private void DrawObjectAddRemoved(object source, RoutedEventArgs args)
        {
            // The order matters here: visuals, then labels matching the document, then a redraw.
            SetAllPrintableVisuals();
            AddLabelsToMatchUdf();
            RefreshView();
        }

        private void HandleBase_GetZoomFactor(object source, GetZoomFactorEventArgs args)
        {
            args.ZoomFactor = this.ZoomFactor;
        }

        /// <summary>
        /// Provides value as defined by the associated 'Layout Style' instead of as defined directly by UDF objects.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="args"></param>
        private void Label_QueryValueInLabelStyle(object source, QueryValueInLabelStyleEventArgs args)
        {
            args.Value = PropertyHelper.GetValueInLabelStyle(this, args.Property);
        }

        private void RichTextShape_StartOpenForEditing(object source, RichTextStartOpenForEditingEventArgs args)
        {
            args.RichTextEditBox = RichTextEditBox;

            // These casts throw if the selection holds other property types. Both property sets
            // are pointed at the edit box so formatting edits reach the text being typed.
            var fp = (FontProperties)SelectionProperties.FontProperties;
            var rp = (RichTextProperties)SelectionProperties.RichTextProperties;
            fp.RichTextBox = RichTextEditBox;
            rp.RichTextBox = RichTextEditBox;

            // With no border, padding or margin, the edit box text lines up with the rendered
            // shape text.
            RichTextEditBox.BorderThickness = new Thickness(0);
            RichTextEditBox.Padding = new Thickness(0);
            RichTextEditBox.Margin = new Thickness(0);

            // Don't allow new lines for single line entities or when multi line input is disabled
            if (IsLineMode || args.DisableMultiLine)
            {
                RichTextEditBox.AcceptsReturn = false;  // don't allow new lines

                if (AppHasCustomPaste)
                {
                    // Clearing the paste gestures removes Ctrl+V system wide, not just for this
                    // box. They are added back when editing closes.
                    ApplicationCommands.Paste.InputGestures.Clear();
                }
            }
            else
            {
                RichTextEditBox.AcceptsReturn = true;
            }

            // If no label matches the region, the edit box is not placed in any label.
            foreach (var item in GetLabelSurfaceFromLabelNumber(args.LabelNumber).Labels)
            {
                if (item.Region == args.Region)
                {
                    // Check if richtext editing box has parent
                    if (RichTextEditBox.HasVisualParent)
                    {
                        // Check for null or some funky stuff will happen when undoing
                        var parent = RichTextEditBox.Parent as Label;
                        if (parent != null)
                        {
                            // The box is detached first because a WPF element can have only one
                            // visual parent. Adding it to another label without this step throws.
                            parent.Children.Remove(RichTextEditBox);
                        }
                    }
                    item.AddVisualToLabel(RichTextEditBox);
                    // Keep reference to parent label
                    RichTextEditBox.ParentLabel = item;
                    break;
                }
            }

        }

        private void RichTextShape_StartCloseEditing(object source, RoutedEventArgs args)
        {
            var fp = (FontProperties)SelectionProperties.FontProperties;
            var rp = (RichTextProperties)SelectionProperties.RichTextProperties;

            // These references are cleared so later property edits no longer write into the edit
            // box.
            fp.RichTextBox = null;
            rp.RichTextBox = null;

            if (AppHasCustomPaste)
            {
                // This adds back the Ctrl+V gesture cleared on open. A close without a matching
                // open, or two closes in a row, adds a duplicate.
                ApplicationCommands.Paste.InputGestures.Add(new KeyGesture(Key.V, ModifierKeys.Control));
            }
        }

        private void ShapeBase_GetIEditorSurface(object source, GetIEditorSurfaceEventArgs args)
        {
            args.EditorSurface = this;
        }

        private void RichTextEditBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (SelectionProperties != null &&
                SelectionProperties.RichTextProperties != null)
            {
                // vertical input can only be toggled while the text holds at most one line break
                if (!((RichTextProperties)SelectionProperties.RichTextProperties).IsVerticalInputEnabled.GetValueOrDefault() &&
                    ((RichTextProperties)SelectionProperties.RichTextProperties).RichTextBox == RichTextEditBox)
                {
                    // IndexOf equals LastIndexOf when there is zero or one line break. For
                    // example, with no break both return -1, so the toggle is allowed. With two
                    // breaks the indexes differ, so it is not.
                    var text = RichTextEditBox.PlainText;
                    ((RichTextProperties)SelectionProperties.RichTextProperties).CanToggleVerticalInput = text.IndexOf(Environment.NewLine) == text.LastIndexOf(Environment.NewLine);
                }
            }
        }

        #endregion

        #region Helper Methods

        private void RaiseShapeTextChangedEventWithoutRichTextEditBox(
            RichTextShape richTextShape,
            AppChangedPropertiesEventArgs e,
            CompositeLabelEntityProperties previousCLEP,
            CompositeLabelEntityProperties newCLEP)
        {
            // Shapes with no parent group are skipped, because the event is raised on the parent
            // group.
            if (richTextShape.ParentGroup == null)
                return;

            var prevRTP = (previousCLEP.Get(typeof(RichTextProperties)) as RichTextProperties);
            var newRTP = (newCLEP.Get(typeof(RichTextProperties)) as RichTextProperties);
            var prevFP = (previousCLEP.Get(typeof(FontProperties)) as FontProperties);
            var newFP = (newCLEP.Get(typeof(FontProperties)) as FontProperties);

            var entity = richTextShape.UdfRichText;
            var previousEntity = entity.Clone() as RichTextEntity;
            var newEntity = entity.Clone() as RichTextEntity;

            // A property set that is missing leaves that clone with the entity's current values.
            if (prevRTP != null) prevRTP.ApplyTo(previousEntity);
            if (prevFP != null) prevFP.ApplyTo(previousEntity);
            if (newRTP != null) newRTP.ApplyTo(newEntity);
            if (newFP != null) newFP.ApplyTo(newEntity);

            var previousValue = previousEntity.Value;
            var newValue = newEntity.Value;
            var region = entity.ParentRegion;

            // if the actual Text has changed, then the Editing TextBox must be closed
            var isTextChanged = previousValue.Text != newValue.Text;

            // if the Text hasn't changed, but the LabelEntityProperty has, then there was a LabelEntityProperties
            // Text formatting change that should be reflected in the Editing TextBox
            var isLabelEntityPropertyChanged = !isTextChanged && previousValue != newValue;

            if (isTextChanged || isLabelEntityPropertyChanged)
            {
                var args = new ShapeTextChangedEventArgs(Label.ShapeTextChangedEvent, richTextShape, entity, region,
                                previousValue, newValue, isTextChanged, isLabelEntityPropertyChanged, richTextShape.OwnerLabelNumber);

                ((ShapeBase)richTextShape.ParentGroup).RaiseEvent(args);
            }

            else
            {

                // If nothing changed in the text, both the undo and redo snapshots carry the
                // entity's current document. Undo and redo then restore only the non-text
                // properties.
                var
                    clonedPreviousCLEP =
                        (CompositeLabelEntityProperties)previousCLEP.Clone();

                // Clones keep later edits to the entity value from changing the stored snapshots.
                clonedPreviousCLEP.RichTextDocument = entity.Value.Clone();

                var
                    clonedNewCLEP =
                        (CompositeLabelEntityProperties)newCLEP.Clone();

                clonedNewCLEP.RichTextDocument = entity.Value.Clone();

                IDictionary<EntityBase, IEntityProperties>
                    undoDict = new Dictionary<EntityBase, IEntityProperties>();

                undoDict.Add(entity, clonedPreviousCLEP);

                IDictionary<EntityBase, IEntityProperties>
                    redoDict = new Dictionary<EntityBase, IEntityProperties>();

                redoDict.Add(entity, clonedNewCLEP);

                var propChagedItem = new PropertiesChangedHistoryItem(this, new List<EntityBase>() { entity },undoDict, redoDict);

                PushUndoItem(propChagedItem);

            }

        }



        #endregion

    }
}
