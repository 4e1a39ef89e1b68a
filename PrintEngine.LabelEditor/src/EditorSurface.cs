/*
 * Implements copy, cut and paste on the label editor surface by sorting the selection or clipboard
 * contents into one of three cases: plain or rich text, whole labels, or individual label objects.
 * Cut copies first and then deletes what was copied; paste first checks the clipboard with
 * CanPasteFromClipboard and then runs every change inside one DeclareChangeBlock. For each entity
 * it creates, the paste pushes a CreateShapeHistoryItem onto the undo history. It then syncs
 * labels with AddLabelsToMatchUdf and UpdateLabelsToUdf and selects the new shapes. The paste
 * methods return false when pasted content falls outside the target label's page area; they do not
 * return false when nothing was pasted.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;
using PrintEngine.BarcodeLibrary;
using PrintEngine.Common;
using PrintEngine.Common.Framework.Extensions;
using PrintEngine.DataProviders;
using PrintEngine.LabelEditor.CommandHistory;
using PrintEngine.LabelPartsDB;
using PrintEngine.Logging;
using PrintEngine.Renderers;
using PrintEngine.Serialization;
using PrintEngine.UDF;
using PrintEngine.UDF.Extensions;
using PrintEngine.UDF.Logic;
using RectExtensions = PrintEngine.Common.Framework.Extensions.RectExtensions;

namespace PrintEngine.LabelEditor
{
    /// <summary>
    /// The visual presentation of a label layout and some tools to create and edit shapes with the mouse.
    /// </summary>
    public partial class EditorSurface : VirtualizingPanel, IScrollInfo, INotifyPropertyChanged, IEditorSurface, IDisposable
    {
        #region Constants

        private const double ShapeNudgeDelta = 0.01;
        public const string InitializationUndoHistoryBlockKey = "RichTextShapeCreation";

        #endregion

        #region Dependency properties

        public static readonly DependencyProperty LabelSurfaceViewTypeProperty;
        public static readonly DependencyProperty LabelViewRotationProperty;
        public static readonly DependencyProperty ShowLinerProperty;
        public static readonly DependencyProperty ZoomFactorProperty;
        public static readonly DependencyProperty ShowGridProperty;
        public static readonly DependencyProperty SnapToGridProperty;
        public static readonly DependencyProperty SnapSpacingProperty;
        public static readonly DependencyProperty SnapToObjectsProperty;

        public static readonly DependencyProperty ViewTypeProperty;
        public static readonly DependencyProperty MinimumZoomFactorProperty;
        public static readonly DependencyProperty MaximumZoomFactorProperty;
        public static readonly DependencyProperty LastUsedDateTimeExpressionProperty;
        public static readonly DependencyProperty RefreshDateTimeBeforePrintedProperty;
        public static readonly DependencyProperty RefreshDateTimeWhenOpenedProperty;
        public static readonly DependencyProperty AutoSizeLabelProperty;
        public static readonly DependencyProperty ShowAutosizeTicksProperty;
        public static readonly DependencyProperty LinerColorProperty;

        #endregion

        #region Event handlers

        private EventHandler<EventArgs> _activeRegionChanged;

        #endregion

        private readonly FindAndReplaceHelper _findAndReplaceHelper;

        #region Fields

        /// <summary>
        /// The offset of the visible rectangle that would naturally place the label up against the left and top ruler.
        /// </summary>
        private Point m_offset;

        private LabelSurface _measureEtalon;

        public static string stringTag;

        #region Constants

        public static int DefaultZoomFactor = 3;

        #endregion

        #endregion

        private int m_HorzLabelCount = 1;
        private int m_VertLabelCount = 1;
        private Region m_Region;
        private bool m_IsLineMode;
        private bool m_AllowResizeLabelOnAutoSize = true;
        private bool m_ChangeSingleLabelSize = false;
        private bool m_offscreenLabelsDirty = false;
        private ZoomToFitWindowDirection m_doZoomToFitWindow = ZoomToFitWindowDirection.Unset;
        private bool m_UseRowCopies = false;
        private bool _canEditTextEntity;
        private bool _isDuplicateEnds;
        private bool _isRotateEnds;

        /// <summary>
        /// Tells if the currently selected objects can be cut to the clipboard.
        /// </summary>
        public bool CanCutToClipboard()
        {
            // Cut is possible whenever the selection maps to some clipboard type, the same test
            // CanCopyToClipboard uses.
            return GetSelectedItemClipboardType() != ClipboardTypes.None;
        }

        /// <summary>
        /// Tells if the currently selected objects can be copied to the clipboard.
        /// </summary>
        public bool CanCopyToClipboard()
        {
            return GetSelectedItemClipboardType() != ClipboardTypes.None;
        }

        /// <summary>
        /// Gets a bitmask field of ClipboardTypes that indicates what items in the clipboard the currently selected objects can be copied as.
        /// </summary>
        public ClipboardTypes GetSelectedItemClipboardType()
        {
            // Objects take precedence over labels: the label case is considered only when
            // CanCopySelectedObjectsToClipboard fails. For example, a selected label with no
            // copyable objects in line mode yields LineModeLabel, while any copyable selected
            // object yields whatever type that call wrote into item.
            ClipboardTypes item = ClipboardTypes.None;
            if (!CanCopySelectedObjectsToClipboard(out item) && CanCopySelectedLabelToClipboard())
                item = IsLineMode ? ClipboardTypes.LineModeLabel : ClipboardTypes.Label;
            return item;
        }

        /// <summary>
        /// Cuts the selected objects to the clipboard.
        /// </summary>
        public void CutToClipboard()
        {
            // The type is read again after the guard, and the default branch returns early, so
            // SetDirtyBit is reached only after something was actually deleted.
            if (!CanCutToClipboard()) return;
            ClipboardTypes type = GetSelectedItemClipboardType();
            switch (type)
            {
                case ClipboardTypes.Label:
                case ClipboardTypes.LineModeLabel:
                    // The copy has to run before the delete, because CopyToClipboard works out the
                    // clipboard type and the objects to copy from the current selection, which the
                    // deletion removes.
                    CopyToClipboard();
                    DeleteLabels();
                    break;

                case ClipboardTypes.LabelObjects:
                    CopyToClipboard();
                    // Object cuts delete only the selected objects, splitting them where they are
                    // linked, and leave the labels themselves in place.
                    DeleteSelectedObjectsAndSplitIfLinked();
                    break;

                default:
                    return;
            }

            // SetDirty before LabelCollection CollectionChanged is fired
            if (type != ClipboardTypes.None)
            {
                SetDirtyBit();
            }
        }

        /// <summary>
        /// Copies the selected objects to the clipboard.
        /// </summary>
        public void CopyToClipboard()
        {
            if (!CanCopyToClipboard()) return;
            ClipboardTypes clipboardType = GetSelectedItemClipboardType();
            IList<CopiedLabelObject> dataToCopy;

            switch (clipboardType)
            {
                case ClipboardTypes.Label:
                case ClipboardTypes.LineModeLabel:
                    // Whole-label copies call GetLabelObjectsToCopy with false and object copies
                    // call it with true. The stored type is worked out again from IsLineMode,
                    // which is the same test GetSelectedItemClipboardType used to choose it.
                    dataToCopy = GetLabelObjectsToCopy(false);
                    ClipboardHelper.CopyDataToClipboard(IsLineMode ? ClipboardTypes.LineModeLabel : ClipboardTypes.Label, dataToCopy);
                    break;

                case ClipboardTypes.LabelObjects:
                    dataToCopy = GetLabelObjectsToCopy(true);
                    ClipboardHelper.CopyDataToClipboard(ClipboardTypes.LabelObjects, dataToCopy);
                    break;
            }
        }

        /// <summary>
        /// Tells if the clipboard is in a paste-able state.
        /// </summary>
        public bool CanPasteFromClipboard()
        {
            bool canPasteFromClipboard = false;

            // Pasting needs at least one selected label surface to paste into.
            if (SelectedLabelSurfaceNumbers.Count == 0) return canPasteFromClipboard;

            ClipboardTypes clipboardType = ClipboardHelper.GetClipboardContentType();
            if (clipboardType == ClipboardTypes.None) return canPasteFromClipboard;

            // Whole-label pastes are refused on a design with template regions unless the template
            // itself is being edited. Object and text pastes still go through.
            if (!IsEditingTemplate && LabelDesign != null && LabelDesign.TemplateRegions.Count > 0)
            {
                if (clipboardType == ClipboardTypes.Label ||
                    clipboardType == ClipboardTypes.LineModeLabel)
                {
                    // don't allow pasting to a template label
                    // since the template label contents will disappear when printing
                    return canPasteFromClipboard;
                }
            }

            // Any text-type clipboard content can be pasted, with no further check of the design.
            if (ClipboardHelper.IsClipboardTypeText(clipboardType))
            {
                canPasteFromClipboard = true;
            }
            else if (clipboardType == ClipboardTypes.LabelObjects ||
                clipboardType == ClipboardTypes.LineModeLabel ||
                clipboardType == ClipboardTypes.Label)
            {
                IList<CopiedLabelObject> copiedLabelObjects;
                try
                {
                    // Content that cannot be deserialized is logged and reported as not pasteable
                    // rather than thrown to the caller.
                    copiedLabelObjects = ClipboardHelper.GetDataFromClipboard(clipboardType) as IList<CopiedLabelObject>;
                }
                catch (System.Runtime.Serialization.SerializationException ex)
                {
                    ProxyLogger.Instance.Error(ex);
                    return false;
                }

                // Have the number of regions been used for copied label objects
                // be less than or equal to the number of regions in the current label design?
                if (LabelDesign != null)
                {
                    // Counts the distinct LayoutIndex values among the copied objects. For
                    // example, objects from layouts 0 and 1 give 2, so the paste is allowed when
                    // the design has 2 or more regions. A null list gives null, which keeps the
                    // result false.
                    var region = copiedLabelObjects?
                        .Select(x => x.LayoutIndex)?
                        .Distinct()?
                        .Count();
                    var regionCount = this.LabelDesign.Regions.Count;
                    if (region != null &&
                        (regionCount.Equals(region) ||
                        regionCount > region.Value))
                    {
                        if (!IsLineMode)
                        {
                            canPasteFromClipboard = true;
                        }
                        else
                        {
                            // In line mode only rich text entities can be pasted; a single object
                            // of any other kind blocks the whole paste.
                            canPasteFromClipboard = copiedLabelObjects.All(x => x.LabelObject is RichTextEntity);
                        }
                    }
                }
            }

            return canPasteFromClipboard;
        }

        /// <summary>
        /// Pastes the objects in the clipboard to the editor surface.
        /// </summary>
        public bool PasteFromClipboard()
        {
            // success starts true, so a paste that is refused by the guard below still returns
            // true; it turns false only when pasted content lands outside the page area.
            bool success = true;

            if (!CanPasteFromClipboard()) return success;

            using (DeclareChangeBlock())
            {
                // The clipboard type is read again here because the switch needs the exact value,
                // including the combined Text | RichText flags.
                ClipboardTypes clipboardType = ClipboardHelper.GetClipboardContentType();

                switch (clipboardType)
                {
                    case ClipboardTypes.Text:
                    case ClipboardTypes.RichText:
                    case ClipboardTypes.Text | ClipboardTypes.RichText:
                        // The text target is the label for ActiveRegion on the first selected
                        // surface.
                        Label label = SelectedLabelSurfaces.First().GetLabelForRegion(ActiveRegion);
                        bool handled = false;

                        // In line mode, when exactly one rich text shape is selected and open for
                        // editing, the text goes straight into its edit box and no new entity is
                        // created.
                        if (IsLineMode)
                        {
                            var labelSurface = SelectedLabelSurfaces.First();
                            var onlyLabel = labelSurface.GetLabelForRegion(ActiveRegion);
                            if (onlyLabel.SelectionGroup.Shapes.Count == 1)
                            {
                                var shape = onlyLabel.SelectionGroup.Shapes[0] as IRichTextShape;
                                if (shape != null && shape.IsOpenForEditing)
                                {
                                    shape.RichTextEditBox.Paste();
                                    handled = true;
                                }
                            }
                        }

                        if (!handled)
                        {
                            // A new rich text entity is made from the free-form rich text tool's
                            // id. Its parent region is set before Initialize, and the default
                            // properties are applied after it.
                            EntityBase entity = EntityFactory.GetLabelObject(FreeFormRichTextTool.ToolGuid);
                            entity.ParentRegion = ActiveRegion;
                            entity.Initialize();
                            DefaultProperties.Apply(entity);

                            var richTextEntity = entity as RichTextEntity;
                            if (richTextEntity != null)
                            {
                                // RTF is preferred whenever the RichText flag is set, including
                                // the combined Text | RichText case. It is loaded into a
                                // FlowDocument, saved back and has its line spacings coerced
                                // before being stored as the entity value.
                                if ((clipboardType & ClipboardTypes.RichText) == ClipboardTypes.RichText)
                                {
                                    var rtfContent = ClipboardHelper.GetDataFromClipboard(ClipboardTypes.RichText).ToString();
                                    var flowDocument = new FlowDocument();
                                    flowDocument.LoadRtf(rtfContent);
                                    var document = flowDocument.Save();
                                    document.CoerceLineSpacings();
                                    richTextEntity.Value = document;
                                }
                                else
                                {
                                    var txtContent = ClipboardHelper.GetDataFromClipboard(ClipboardTypes.Text).ToString();
                                    richTextEntity.Value.Text = txtContent;
                                }

                                // Assign the line number if we're on a linked line.
                                if (IsLineMode)
                                {
                                    var shapes = label.SelectionGroup.Shapes.OfType<IRichTextShape>();
                                    if (shapes.Count() > 0)
                                    {
                                        var existingLineNumber = shapes.Min(x => x.UdfRichText.LineNumber);
                                        richTextEntity.LineNumber = existingLineNumber;
                                    }
                                    else
                                    {
                                        richTextEntity.LineNumber = 0;
                                    }
                                }
                            }

                            Guid? zoneId = null;
                            if (IsLineMode)
                            {
                                // In line mode the entity is added to the first zone of the label,
                                // and that zone id is also recorded in the undo item.
                                zoneId = label.Zones.First().Id;
                                ActiveRegion.AddLabelEntity(entity, label.LabelNumber, zoneId.Value);
                            }
                            else
                            {
                                ActiveRegion.AddLabelEntity(entity, label.LabelNumber);
                            }

                            PushUndoItem(new CreateShapeHistoryItem(IsLineMode, ActiveRegion, entity,
                                label.LabelNumber, zoneId, true));

                            if (IsLineMode)
                            {
                                // After a line-mode paste, duplicate lines are removed; a separate
                                // undo entry is pushed only when at least one line was deleted.
                                var deletedLines = LabelContentHelper.DeleteDuplicateLines(new EntityBase[] { entity });
                                if (deletedLines.Count > 0) PushUndoItem(new DeleteSelectionHistoryItem(deletedLines));
                            }

                            // Only the target label's own number is passed as the range, so only
                            // that label is updated.
                            UpdateLabelsToUdf(label.LabelNumber, label.LabelNumber);

                            // For continuous parts in line mode, the stacked string holding the
                            // zone may be resized to fit the new content when automatic
                            // repeat-length updates are allowed. When it is resized, the owning
                            // surface is redrawn.
                            if (zoneId != null && PartInfo.IsContinuous)
                            {
                                // Need to make sure the Paste item is in a stacked string.
                                var stackedString = label.GetShapes().OfType<StackedTextShape>().First(s => s.ZoneId.Equals(zoneId.Value));
                                if (stackedString != null)
                                {
                                    var pasteShape = stackedString.Shapes.OfType<RichTextShape>().First(r => r.UdfRichText == entity);
                                    if (CanAutoUpdateRepeatLength() && stackedString.SizeLengthToFitContent())
                                    {
                                        var labelSurface = label.ParentLabelSurface as LabelSurface;
                                        if (labelSurface != null)
                                        {
                                            labelSurface.InvalidateVisual();
                                        }
                                    }
                                }
                            }

                            // Check if pasted item is outside the label's printable area. If so, move to (0,0)
                            Rect entityBoundsDots = new Rect(entity.Position.X, entity.Position.Y, entity.Width, entity.Height);
                            Rect printableArea = new Rect(0, 0, label.ActualWidth, label.ActualHeight).DotsToInches();

                            if (!printableArea.Contains(entityBoundsDots))
                            {
                                success = false;
                                // The entity is moved to the origin after it has already been
                                // added and recorded for undo, and the false result tells the
                                // caller that the position was changed.
                                entity.Position = new Point(0, 0);
                            }

                            // Each shape rendering the new entity is asked to select itself, so
                            // the pasted text ends up selected.
                            foreach (var shapeToSelect in GetShapesForEntity(entity))
                            {
                                shapeToSelect.RaiseSelectionRequest();
                            }
                        }
                        break;

                    case ClipboardTypes.Label:
                    case ClipboardTypes.LineModeLabel:
                        var entities = new List<EntityBase>();
                        // Whole-label pastes collect the entities they create into this list so
                        // they can be selected after the labels have been synced with the UDF.
                        success = PasteClipboardShapesFromMultipleLabels(clipboardType, IsLineMode, entities);
                        AddLabelsToMatchUdf();
                        UpdateLabelsToUdf();
                        // Selection-changed notifications are suppressed while each new shape is
                        // selected one by one.
                        using (this.SelectionChangedController.SuppressSelectionChanged())
                        {
                            foreach (var entity in entities)
                            {
                                foreach (var shapeToSelect in GetShapesForEntity(entity))
                                {
                                    shapeToSelect.RaiseSelectionRequest();
                                }
                            }
                        }

                        break;

                    case ClipboardTypes.LabelObjects:
                        if (!IsLineMode)
                        {
                            // Outside line mode the current selection is cleared first, so that
                            // only the pasted objects end up selected.
                            DeselectAllShapes();
                        }

                        var createEntities = new List<EntityBase>();
                        success = PasteClipboardShapesFromSingleLabel(clipboardType, IsLineMode, createEntities);
                        AddLabelsToMatchUdf();
                        UpdateLabelsToUdf();
                        using (this.SelectionChangedController.SuppressSelectionChanged())
                        {
                            foreach (var entity in createEntities)
                            {
                                // Pasted objects are reset to be movable with resize pattern 0,
                                // and rich text loses any stored justification bounds, whatever
                                // the copied originals had.
                                entity.CanMove = true;
                                entity.ResizePattern = 0;
                                if (entity is RichTextEntity)
                                    (entity as RichTextEntity).TextJustificationBounds = Rect.Empty;
                                foreach (var shapeToSelect in GetShapesForEntity(entity))
                                {
                                    shapeToSelect.RaiseSelectionRequest();
                                }
                            }
                        }
                        break;
                }

                // SetDirty before LabelCollection CollectionChanged is fired
                if (clipboardType != ClipboardTypes.None)
                {
                    SetDirtyBit();
                }
            }

            return success;
        }
        /// <summary>
        /// Pastes whole copied labels. It inserts one new label for each distinct copied label
        /// number, shifted so that the smallest copied number lands on the first label of the
        /// lowest-numbered selected surface, and then adds each object to the matching label.
        /// Returns false if any object's bounds exceed the target page. Objects that do not fit are
        /// not moved.
        /// </summary>
        private bool PasteClipboardShapesFromMultipleLabels(
            ClipboardTypes clipboardType,
            bool lineMode,
            List<EntityBase> createdEntities)
        {
            IList<CopiedLabelObject> copiedLabelObjects = ClipboardHelper.GetDataFromClipboard(clipboardType) as IList<CopiedLabelObject>;

            // Clone the copied label objects so we don't align their line numbers, later, if this method is run multiple times or called by a macro.
            var localCopiedLablObjects = new List<CopiedLabelObject>();
            foreach (var copiedLbl in copiedLabelObjects)
            {
                // Every object is cloned first, and the clones are what get new IDs and are added
                // to regions.
                localCopiedLablObjects.Add(copiedLbl.Clone());
            }


            if (copiedLabelObjects == null || copiedLabelObjects.Count == 0)
            {
                // there was nothing to paste
                return true;
            }

            bool success = true;

            // Check that the label part is the same or is a subset of the target file
            var groupCount = localCopiedLablObjects.GroupBy(o => o.LayoutIndex).Count();
            var designRegionCount = Regions.Count();
            if (groupCount > designRegionCount)
            {
                throw new LabelPartMismatchException("The label part for the copied label(s) does not match the label part for the existing file.");
            }

            // The pasted labels start from the lowest selected surface number, whichever surfaces
            // are selected.
            int selectedLabelSurfaceNumber = SelectedLabelSurfaceNumbers.Min();
            LabelSurface labelSurface = GetLabelSurfaceFromLabelNumber(selectedLabelSurfaceNumber);

            if (labelSurface != null)
            {
                // Each clone gets a fresh ID so that the pasted objects never share an identity
                // with existing ones.
                localCopiedLablObjects.ToList().ForEach(clipboardObj =>
                {
                    clipboardObj.LabelObject.ID = Guid.NewGuid();
                });

                int minLabelNumber = localCopiedLablObjects.Select(o => o.LabelNumber).Min();
                // The offset maps copied numbering onto the target. For example, copied labels 3
                // and 4 pasted onto a surface whose first label is 10 give an offset of 7, so
                // labels 10 and 11 are inserted.
                int offsetLabelNumber = labelSurface.Labels.First().LabelNumber - minLabelNumber;

                List<int> ids = localCopiedLablObjects
                    .Select(x => x.LabelNumber)
                    .Distinct()
                    .ToList();
                // The numbers are sorted ascending so the labels are inserted in order.
                ids.Sort();
                foreach (int labelNumber in ids)
                {
                    InsertLabel(labelNumber + offsetLabelNumber, false);
                }

                var indexGroups = localCopiedLablObjects.GroupBy(o => o.LayoutIndex);

                foreach (CopiedLabelObject clipboardObj in localCopiedLablObjects)
                {
                    int layoutIndex = clipboardObj.LayoutIndex;

                    if (clipboardObj.LayoutIndex > labelSurface.Labels.Count - 1)
                    {
                        // The LayoutIndex value was either incorrectly set or the copied label set belongs to another file.
                        // To be safe, use 0 instead.
                        layoutIndex = 0;
                    }

                    Label labelToPasteIn;
                    if(indexGroups.Count() == 1)
                    {
                        // We are intentionally ignoring the original LayoutIndex value.
                        // It was likely systematically incremented for every region for a LinkedToIndex part
                        // even though it should be the same region regardless.
                        // So just paste the data into the first region.
                        labelToPasteIn = labelSurface.GetLabelForRegion(ActiveRegion);
                    }
                    else
                    {
                        labelToPasteIn = labelSurface.Labels[layoutIndex];
                    }

                    // Each object's label number is shifted by the same offset that was used for
                    // the inserted labels.
                    int labelNumber = clipboardObj.LabelNumber + offsetLabelNumber;

                    Guid? zoneId = null;
                    if (zoneId.HasValue)
                        labelToPasteIn.Region.AddLabelEntity(clipboardObj.LabelObject, labelNumber, labelNumber, zoneId.Value);
                    else
                        labelToPasteIn.Region.AddLabelEntity(clipboardObj.LabelObject, labelNumber, labelNumber);

                    clipboardObj.LabelObject.ParentRegion = labelToPasteIn.Region;
                    // The target label's automatic repeat length is rechecked after each object is
                    // added.
                    CheckAutoRepeatLengthForLabels(new int[] { labelToPasteIn.LabelNumber }, true);

                    // The bounds come from the entity's renderer. They are converted from dots to
                    // inches and then adjusted for the parent's rotation before the fit test.
                    Rect entityBoundsInches = RendererFactory.GetRenderer(clipboardObj.LabelObject.TypeId).CalculateBounds(clipboardObj.LabelObject, true).DotsToInches();

                    UpdateEntityBoundsWithParentRotation(clipboardObj.LabelObject, ref entityBoundsInches);

                    // The page size of the target label, converted from dots to inches, is the
                    // area the object must fit inside.
                    Rect printableArea = new Rect(0, 0, labelToPasteIn.CurrentPageSize.Width, labelToPasteIn.CurrentPageSize.Height).DotsToInches();
                    if (lineMode)
                    {
                        // when pasting in line mode the position is ignored, so the pasted item's bounds are checked at 0,0
                        entityBoundsInches = new Rect(0, 0, entityBoundsInches.Width, entityBoundsInches.Height);
                    }
                    // This fit test uses ContainsWithRound, while the text paste uses plain
                    // Contains.
                    if (!printableArea.ContainsWithRound(entityBoundsInches))
                    {
                        success = false;
                    }

                    createdEntities.Add(clipboardObj.LabelObject);
                    PushUndoItem(new CreateShapeHistoryItem(IsLineMode, labelToPasteIn.Region, clipboardObj.LabelObject, labelNumber, zoneId, true));

                    // In line mode, duplicate lines are checked against all copied objects on
                    // every pass of the loop, not just against the current object.
                    if (lineMode)
                    {
                        var deletedLines = LabelContentHelper.DeleteDuplicateLines(labelToPasteIn.Region,
                            localCopiedLablObjects.Select(x => x.LabelObject));
                        if (deletedLines.Count > 0) PushUndoItem(new DeleteSelectionHistoryItem(deletedLines));
                    }
                }
            }

            return success;
        }


        /// <summary>
        /// Pastes individual label objects into every selected surface. Single-layout copies go
        /// into the ActiveRegion label, and multi-layout copies go into the label at each
        /// LayoutIndex. Each object gets a new ID before pasting, and so does each direct child of
        /// a group. Returns false if any call to PasteClipboardShapesForSameSideOfLabel reports a
        /// failure.
        /// </summary>
        private bool PasteClipboardShapesFromSingleLabel(
            ClipboardTypes clipboardType,
            bool lineMode,
            List<EntityBase> createdEntities
           )
        {
            var copiedLabelObjects = ClipboardHelper.GetDataFromClipboard(clipboardType) as IList<CopiedLabelObject>;
            // A clipboard that holds no object list counts as a successful paste of nothing.
            if (copiedLabelObjects == null)
            {
                // there was nothing to paste
                return true;
            }

            bool success = true;

            copiedLabelObjects.ToList().ForEach(clipboardObj =>
            {
                // Only the direct children of a group get new IDs; entities nested more deeply are
                // not visited here.
                clipboardObj.LabelObject.ID = Guid.NewGuid();
                if (clipboardObj.LabelObject is GroupEntity)
                {
                    GroupEntity groupEntity = clipboardObj.LabelObject as GroupEntity;
                    if (groupEntity.EntityList != null)
                    {
                        foreach (EntityBase ent in groupEntity.EntityList)
                        {
                            ent.ID = Guid.NewGuid();
                        }
                    }
                }
            });

            // If copying from a splittable object in line mode, don't paste it to multiple labels 
            bool firstPasteWasSuccessful = true;

            // With one surface selected, objects spanning several labels trigger the
            // PasteLinkedObjects event. Its result decides whether they are pasted across their
            // whole range. With no handler attached, the ranges are kept as copied.
            if (SelectedLabelSurfaceNumbers.Count == 1)
            {
                if (copiedLabelObjects.Any(labelObject =>
                    labelObject.LabelRange.Labels.Count() > 1))
                {
                    // paste to all the labels in the label range
                    if (PasteLinkedObjects != null)
                    {
                        firstPasteWasSuccessful = PasteLinkedObjects(this, EventArgs.Empty);
                    }

                    // if they say no, then they don't want to paste to all labels in the label range
                    // paste to only one label
                    if (!firstPasteWasSuccessful)
                    {
                        // Resetting the range to label 0 alone limits the paste to a single label.
                        foreach (var copiedLabelObject in copiedLabelObjects)
                        {
                            copiedLabelObject.LabelRange = new LabelRange();
                            copiedLabelObject.LabelRange.AddLabel(0);
                        }
                    }
                }
            }
            else if (SelectedLabelSurfaceNumbers.Count > 1)
            {
                // paste to only one label
                foreach (var copiedLabelObject in copiedLabelObjects)
                {
                    // When several surfaces are selected, linked ranges are always narrowed to
                    // label 0, whatever the copied range was.
                    copiedLabelObject.LabelRange = new LabelRange();
                    copiedLabelObject.LabelRange.AddLabel(0);
                }
            }

            var entitiesToPasteInFirstLabelSurface = new EntityCollection();

            // In line mode, copied objects whose zones are incompatible abort the paste with
            // LabelPartMismatchException before anything is added.
            if (IsLineMode && AreZonesIncompatibleForLineModePasting(copiedLabelObjects))
            {
                throw new LabelPartMismatchException("The label part for the copied label(s) does not match the label part for the existing file.");
            }

            // Get a list of groups of copied entities based on LayoutIndexes.
            var indexGroups = copiedLabelObjects.GroupBy(o => o.LayoutIndex);

            var zoneLineNumbers = new Dictionary<Guid, int>();
            if (lineMode)
            {
                // find line numbers of selected items
                foreach (var stackedTextShape in
                    SelectedLabelSurfaces.First().GetLabelForRegion(ActiveRegion).GetShapes().OfType<StackedTextShape>())
                {
                    // Each stacked text shape's target line is the line open for editing. If none
                    // is open it is the first of its selected lines, and otherwise it is 0.
                    // Dictionary.Add throws if two stacked shapes share a ZoneId.
                    var lineNumber = stackedTextShape.CurrentLineOpenForEditing;
                    if (lineNumber == -1)
                    {
                        var sel = stackedTextShape.SelectedLineNumbers;
                        if (sel.Count() > 0)
                        {
                            lineNumber = sel.First();
                        }
                    }
                    if (lineNumber < 0)
                    {
                        lineNumber = 0;
                    }
                    zoneLineNumbers.Add(stackedTextShape.ZoneId, lineNumber);
                }
            }

            foreach (LabelSurface selectedLabelSurface in SelectedLabelSurfaces)
            {
                // If there is only one group of copied objects, match the LayoutIndex and paste all the entities to the
                // same matching label, otherwise, paste each group of copied objects to the matching LayoutIndex.
                if (indexGroups.Count() == 1)
                {
                    // In the single-group case every surface receives ListExtensions.Clone of the
                    // copied list, while the multi-group branch passes the groups themselves. The
                    // same entitiesToPasteInFirstLabelSurface collection is shared across every
                    // surface.
                    var labelToPasteIn = selectedLabelSurface.GetLabelForRegion(ActiveRegion);

                    success &= PasteClipboardShapesForSameSideOfLabel(
                        lineMode,
                        createdEntities,
                                                PrintEngine.UDF.Extensions.ListExtensions.Clone(copiedLabelObjects),
                        entitiesToPasteInFirstLabelSurface,
                        labelToPasteIn,
                        zoneLineNumbers);
                }
                else
                {
                    // The label part for the copied label(s) needs to be a subset of the label part for the existing file.
                    int copiedLabelCount = indexGroups.Max(g => g.Key) + 1;
                    // For example, groups with keys 0 and 2 give copiedLabelCount 3, so a surface
                    // with only 2 labels throws.
                    int selectedLabelCount = selectedLabelSurface.Labels.Count;
                    // Each LayoutIndex group is pasted into the label at that index on this
                    // surface. A LayoutIndex past the last label would index past the end, so the
                    // paste is refused instead.
                    if (copiedLabelCount > selectedLabelCount)
                    {
                        throw new LabelPartMismatchException("The label part for the copied label(s) does not match the label part for the existing file.");
                    }

                    // success is combined with &=, so a single failing group makes the whole paste
                    // return false, while the remaining groups are still pasted.
                    foreach (var labelObjectGroup in indexGroups)
                    {
                        var labelToPasteIn = selectedLabelSurface.Labels[labelObjectGroup.Key];
                        success &= PasteClipboardShapesForSameSideOfLabel(
                            lineMode,
                            createdEntities,
                            labelObjectGroup,
                            entitiesToPasteInFirstLabelSurface,
                            labelToPasteIn,
                            zoneLineNumbers);
                    }
                }
            }
            // One UDF update runs after all surfaces have been pasted, and PasteFromClipboard then
            // calls UpdateLabelsToUdf again.
            UpdateLabelsToUdf();
            return success;
        }
    }
}
