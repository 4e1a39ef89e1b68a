/*
 * Answers questions about selected and open shapes on the label editing surface, and applies
 * line-mode (stacked text zone) settings such as vertical justification and rotation to the
 * selected labels. Queries walk the realized LabelSurface children and each Label's
 * SelectionGroup. The line-mode getters read zone containers in each region's LabelContents and
 * return a value only when all matching zones agree. Setters close open shapes first, then change
 * data inside DeclareChangeBlock scopes and push undo items for each changed zone or text entity.
 * The file also covers dirty tracking, filling rows and zoom-to-fit layout, default font fitting,
 * template cleanup before save, and helpers that raise events.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.TextFormatting;
using System.Windows.Threading;
using PrintEngine.Renderers;
using PrintEngine.Renderers.AutoFit;
using PrintEngine.UDF;
using PrintEngine.LabelProperties;
using PrintEngine.LabelPartsDB;
using PrintEngine.LabelEditor.CommandHistory;
using PrintEngine.LabelEditor.Event_Args;
using PrintEngine.Common.Framework.Extensions;


namespace PrintEngine.LabelEditor
{
    public partial class EditorSurface : VirtualizingPanel, IScrollInfo, INotifyPropertyChanged, IDisposable, IEditorSurface
    {
        /// <summary>
        /// Clears the per-label flag only on surfaces that are currently realized in
        /// InternalChildren; labels without a surface are tracked by the single
        /// m_offscreenLabelsDirty flag, which is reset here too.
        /// </summary>
        public void ClearDirtyBit()
        {
            foreach (LabelSurface surface in InternalChildren.OfType<LabelSurface>())
            {
                foreach (Label label in surface.Labels)
                {
                    label.DirtyBit = false;
                }
            }
            m_offscreenLabelsDirty = false;
        }

        /// <summary>
        /// Sets only the flag for labels without a surface; no realized Label's DirtyBit is
        /// changed.
        /// </summary>
        public void SetDirtyBit()
        {
            m_offscreenLabelsDirty = true;
        }

        /// <summary>
        /// Only records the requested direction in a field; no zoom is computed in this method.
        /// </summary>
        public void ZoomToFitWindow(ZoomToFitWindowDirection zoomToFitDirection)
        {
            m_doZoomToFitWindow = zoomToFitDirection;
        }

        /// <summary>
        /// The row count is the larger of the rows the viewport can hold and the rows needed for
        /// the longest region's content. DisplayRowCount only ever grows here.
        /// </summary>
        public void AddLabelRowsToFillScreen(bool showPartialRowAtBottom)
        {
            //set DisplayRowCount so that enough labels are going to be displayed to fill the screen
            Size childrenSize = GetChildSize();
            // Child size is measured before zoom, so the layout transform is applied to compare it
            // with the viewport in screen units.
            Rect rect = LayoutTransform.TransformBounds(new Rect(childrenSize));
            double height = m_viewport.Height;
            int rows = 0;
            // Example: a viewport 600 high with rows 250 high gives Ceiling(2.4)=3 rows when a
            // partial row is allowed, or Floor(2.4)=2 when it is not.
            if (showPartialRowAtBottom)
            {
                rows = (int)Math.Ceiling(height / rect.Height);
            }
            else
            {
                rows = (int)Math.Floor(height / rect.Height);
            }

            //for each loaded design
            int longestRegionContentValue = 0;
            if (LabelDesign != null)
            {
                foreach (Region region in LabelDesign.Regions)
                {
                    int labelQty = region.LabelContents.GetPrintableLabelQty();
                    // Integer division plus one. For example, 10 printable labels with 3 across
                    // gives 10/3+1 = 4 rows, so there is always one row beyond the filled ones.
                    int displayRowCalcValue = labelQty / region.PageProperties.HorizontalQty + 1;
                    longestRegionContentValue = Math.Max(longestRegionContentValue, displayRowCalcValue);
                }
            }
            rows = Math.Max(rows, longestRegionContentValue);

            // Never shrinks DisplayRowCount, so rows the user already scrolled to or added stay in
            // place.
            if (rows > DisplayRowCount)
            {
                DisplayRowCount = rows;
            }

            // Template labels are added only after the row count is final, and scroll info is
            // updated last so the scroll extent reflects the new rows.
            if (LabelDesign != null && LabelDesign.TemplateRegions.Count > 0)
                this.AddTemplateLabels();

            UpdateScrollInfo();
        }

        /// <summary>
        /// A null region means no region filter, so selections from every region on every realized
        /// surface are returned.
        /// </summary>
        public IList<IShape> GetSelectedShapes()
        {
            return GetSelectedShapesInRegion(null);
        }

        public IShape GetFirstShape(int labelNumber)
        {
            // this functionality is only useful in line mode.
            // otherwise, this behavior is very unpredictable
            if (!IsLineMode)
                return null;

            // Returns null when the label number has no realized surface.
            LabelSurface labelSurface = GetLabelSurfaceFromLabelNumberInternal(labelNumber);
            if (labelSurface == null)
                return null;
            
            foreach (Label currentLabel in labelSurface.Labels)
            {
                foreach (object child in currentLabel.Children)
                {
                    // Only the first StackedTextShape found on the surface is considered. Its line
                    // open for editing wins, then the first line with non-empty text, then its
                    // first line, or null if it has no lines.
                    if (child is StackedTextShape)
                    {
                        StackedTextShape stackedText = child as StackedTextShape;
                        int openShapeIndex = stackedText.CurrentLineOpenForEditing;
                        if (openShapeIndex >= 0)
                            return stackedText.GetTextShape(openShapeIndex);
                        foreach (IShape shape in stackedText.Shapes)
                        {
                            if (!string.IsNullOrEmpty((shape.LabelEntity as RichTextEntity).Value.Text))
                                return shape;
                        }

                        return stackedText.Shapes.FirstOrDefault();
                    }
                }
            }
            return null;
        }

        public IList<IShape> GetSelectedShapesInRegion(Region region)
        {
            List<IShape> selectedShapes = new List<IShape>();
            foreach (LabelSurface surface in InternalChildren.OfType<LabelSurface>())
            {
                foreach (Label label in surface.Labels)
                {
                    // When a region is given, labels of other regions on the same surface are
                    // skipped.
                    if (region != null && label.Region != region)
                        continue;

                    foreach (IShape shape in label.SelectionGroup.Shapes)
                    {
                        selectedShapes.Add(shape);
                    }
                }
            }
            return selectedShapes;
        }

        public IList<IShape> GetSelectedShapesOnLabelSurface(LabelSurface labelSurface)
        {
            List<IShape> selectedShapes = new List<IShape>();
            foreach (Label label in labelSurface.Labels)
            {
                foreach (IShape shape in label.SelectionGroup.Shapes)
                {
                    selectedShapes.Add(shape);
                }
            }
            return selectedShapes;
        }

        public IList<IShape> GetSelectedShapesOnLabelNumber(int labelNumber)
        {
            LabelSurface surface = GetLabelSurfaceFromLabelNumberInternal(labelNumber);

            return GetSelectedShapesOnLabelSurface(surface);
        }

        /// <summary>
        /// ORs every selected surface without stopping early, and returns false when no surfaces
        /// are selected.
        /// </summary>
        public bool HasObjectOpenForEditing()
        {
            bool result = false;
            foreach (LabelSurface surface in SelectedLabelSurfaces)
            {
                result |= surface.HasObjectOpenForEditing();
            }

            return result;
        }

        /// <summary>
        /// The editor counts as open only while it is bound to a RichTextShape, not merely when the
        /// edit box exists.
        /// </summary>
        public bool IsTextEditorOpenForEditing()
        {
            if (RichTextEditBox != null && RichTextEditBox.RichTextShape != null)
                return true;
            return false;
        }

        public bool TextEditorHasValue()
        {
            if (!IsTextEditorOpenForEditing())
                return false;
            // Whitespace-only text is trimmed to empty, so it counts as no value.
            if (RichTextEditBox != null && RichTextEditBox.RichTextShape != null && !String.IsNullOrEmpty(this.RichTextEditBox.PlainText.Trim()))
                return true;
            return false;
        }

        /// <summary>
        /// Runs only when the feature flag is set, part info exists, and a default font size is
        /// defined. It then fits a sample rich text entity built from the default properties to the
        /// part.
        /// </summary>
        public void CheckIfDefaultFontSizeFits()
        {
            if (!this.CheckDefaultFontSizeFitsWhenPartChanges)
                return;
            if (this.PartInfo == null)
                return;
            if (!DefaultProperties.FontProperties.FontSize.HasValue)
                return;
            // The sample entity comes from the free-form rich text tool, so it is measured with
            // the same renderer that real text would use.
            EntityBase sampleEntity = EntityFactory.GetLabelObject(FreeFormRichTextTool.ToolGuid);

            IRenderer renderer = RendererFactory.GetRenderer(sampleEntity.TypeId);
            RichTextEntity richText = sampleEntity as RichTextEntity;
            ITextRenderer textRenderer = renderer as ITextRenderer;
            if (richText == null || textRenderer == null)
                return;

            DefaultProperties.Apply(richText);
            richText.Position = new Point(0, 0);
            richText.Value.Text = "Wg";   // calc height set autofit units here.

            Size textSize;
            // In standard orientation with auto repeat length, the part height is fitted to the
            // text instead of the text to the part. For example, a measured height of 0.25 inch is
            // stored as 2500.
            if (CanAutoUpdateRepeatLength() && PartInfo.OutputOrientation == LabelOutputOrientation.Standard)
            {
                textSize = textRenderer.Measure(richText);
                PartInfo.Height = (int)Math.Ceiling(textSize.Height.DotsToInches() * 10000d);
            }
            else
            {
                // The width of 1000 leaves the width loose, so only the height limits the fit. A
                // part height of 5000 gives 5000/10000*96 = 48 units.
                double width = 1000d;
                double height = PartInfo.Height / 10000d * 96d;
                // In Reference orientation the part's width is used as the limiting height.
                if (PartInfo.OutputOrientation == LabelOutputOrientation.Reference)
                {
                    height = PartInfo.Width / 10000d * 96d;
                }

                var autofitStatus = textRenderer.AutoFitTextToBounds(richText, new Size(width, height));

                if (AutoFitResultHelper.IsFontSizeChanged(autofitStatus))
                {
                    // the default properties font size is set from the autofit result
                    double fontsizeAdjustedPoints = richText.Value.Paragraphs.First().Runs.First().Font.Size;
                    // The autofit size is in 96-per-inch units and is converted to points. For
                    // example, 16 becomes 16/96*72 = 12.
                    fontsizeAdjustedPoints = ((fontsizeAdjustedPoints / 96d) * 72d);
                    DefaultProperties.FontProperties.FontSize = fontsizeAdjustedPoints;
                }
            }
        }

        /// <summary>
        /// Returns the single vertical alignment shared by the zones considered. It returns null
        /// when there is no zone or the alignments differ, and outside line mode.
        /// </summary>
        public VerticalAlignment? GetLineModeVerticalJustification()
        {
            if (!this.IsLineMode)
                return null;

            bool searchAll = true;
            // Only when exactly one label surface is selected and it holds selected shapes is the
            // search limited to zones that contain a selected child. Otherwise every zone on every
            // selected label counts.
            if (this.SelectedLabelSurfaceNumbers.Count == 1)
            {
                LabelSurface surface = this.SelectedLabelSurfaces.First();
                // If there are any selected shapes, only search selected shapes
                int totalSelected = 0;
                foreach (Label l in surface.Labels)
                {
                    totalSelected += l.SelectionGroup.Shapes.Count;
                }
                if (totalSelected > 0)
                    searchAll = false;
            }

            List<VerticalAlignment> justifyBottom = new List<VerticalAlignment>();
            foreach (int label in this.SelectedLabelSurfaceNumbers)
            {
                foreach (Region region in this.Regions)
                {
                    if (searchAll)
                    {
                        LabelContent content = region.LabelContents.Find(label);
                        if (content != null)
                        {
                            foreach (ZoneContainerEntity container in content.LabelEntities.OfType<ZoneContainerEntity>())
                            {
                                justifyBottom.Add(container.VerticalAlignment);
                            }
                        }
                    }
                    else
                    {
                        LabelContent content = region.LabelContents.Find(label);
                        if (content != null)
                        {
                            foreach (ZoneContainerEntity container in content.LabelEntities.OfType<ZoneContainerEntity>())
                            {
                                foreach (EntityBase childEntity in container.LabelEntities)
                                {
                                    if (SelectionManager.IsEntitySelectedOnLabel(childEntity, label, region))
                                    {
                                        // A zone is added once for each selected child, so
                                        // duplicates are expected and are removed by the Distinct
                                        // call below.
                                        justifyBottom.Add(container.VerticalAlignment);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            IEnumerable<VerticalAlignment> orientations = justifyBottom.Distinct();
            if (orientations.Count() != 1)
                return null;

            return orientations.First();
        }

        /// <summary>
        /// Closes open shapes before changing data, then records each zone's old and new alignment
        /// as a separate undo item inside one change block.
        /// </summary>
        public void SetLineModeVerticalJustification(VerticalAlignment alignment)
        {
            if (!this.IsLineMode)
                return;
            this.CloseOpenShapes();
            using (DeclareChangeBlock())
            {
                using (SelectionManager.WatchChanges())
                {
                    // Linked-entity recording wraps only the data changes; UDF labels are updated
                    // after recording ends but while selection changes are still being watched.
                    using (LinkedEntityChangeRecorder.RecordChanges())
                    {
                        foreach (Region region in this.Regions)
                        {
                            foreach (int label in this.SelectedLabelSurfaceNumbers)
                            {
                                foreach (Guid zoneId in this.GetSelectedZoneIds(region, label))
                                {
                                    StackedTextHelper sth = new StackedTextHelper(region, label, zoneId);
                                    ZoneContainerEntity zone = sth.Zone;
                                    VerticalAlignment oldAlignment = zone.VerticalAlignment;
                                    SetVerticalAlignment(sth, alignment, LinkedEntityChangeRecorder);

                                    PushUndoItem(new ChangeLineModeVerticalAlignmentHistoryItem(zone, oldAlignment, alignment));
                                }
                            }
                        }
                    }
                    this.UpdateLabelsToUdf();
                }
            }
        }

        public void SetVerticalAlignment(StackedTextHelper helper, VerticalAlignment alignment, RecordLinkedEntityChanges recorder)
        {
            if (helper.TextObjects.Count() > 0 && recorder != null)
            {
                int minLine = helper.TextObjects.Min(x => x.LineNumber);
                if (minLine > 0)
                {
                    // Top-level text entities need to start from LineNumber 0
                    List<RichTextEntity> textObjects = helper.TextObjects.ToList();
                    foreach (RichTextEntity rte in textObjects)
                    {
                        RichTextEntity entityToReduceLineNumbers = rte;
                        // rte may already be owned by more than one container! You may only
                        // call ShiftLineNumbers if its parent zone is exclusive,
                        // or if the text is unlinked.
                        if (helper.Region.IsLabelEntityLinked(rte))
                        {
                            // A linked text entity is split off for this label first, so the shift
                            // does not change the copies on other labels or zones.
                            entityToReduceLineNumbers = recorder.SplitRichText(helper.Region, rte, helper.LabelNumber, true);
                        }
                        entityToReduceLineNumbers.LineNumber -= minLine;
                        
                        // Create undo items for each new entity
                        // Set up a dictionary. old line number to new line number
                        Dictionary<int, int> LineChanges = new Dictionary<int, int>();
                        // The undo map goes from old to new line number, for example 4 to 2 when
                        // minLine is 2. Each entity gets its own undo item.
                        LineChanges.Add(entityToReduceLineNumbers.LineNumber + minLine, entityToReduceLineNumbers.LineNumber);
                        PushUndoItem(new ChangeTextLineNumberHistoryItem(helper.Region, helper.LabelNumber, helper.ZoneId, LineChanges));
                    }
                }
            }
            helper.SetVerticalAlignment(alignment);
        }

        /// <summary>
        /// Mirrors GetLineModeVerticalJustification but collects zone rotation angles. It returns
        /// null for no zones, mixed angles, or when not in line mode.
        /// </summary>
        public double? GetLineModeRotation()
        {
            if (!this.IsLineMode)
                return null;

            bool searchAll = true;
            if (this.SelectedLabelSurfaceNumbers.Count == 1)
            {
                LabelSurface surface = this.SelectedLabelSurfaces.First();
                // If there are any selected shapes, only search selected shapes
                int totalSelected = 0;
                foreach (Label l in surface.Labels)
                {
                    totalSelected += l.SelectionGroup.Shapes.Count;
                }
                if (totalSelected > 0)
                    searchAll = false;
            }

            List<double> rotationAngles = new List<double>();
            foreach (int label in this.SelectedLabelSurfaceNumbers)
            {
                foreach (Region region in this.Regions)
                {
                    if (searchAll)
                    {
                        LabelContent content = region.LabelContents.Find(label);
                        if (content != null)
                        {
                            foreach (ZoneContainerEntity container in content.LabelEntities.OfType<ZoneContainerEntity>())
                            {
                                rotationAngles.Add(container.Rotation);
                            }
                        }
                    }
                    else
                    {
                        LabelContent content = region.LabelContents.Find(label);
                        if (content != null)
                        {
                            foreach (ZoneContainerEntity container in content.LabelEntities.OfType<ZoneContainerEntity>())
                            {
                                foreach (EntityBase childEntity in container.LabelEntities)
                                {
                                    if (SelectionManager.IsEntitySelectedOnLabel(childEntity, label, region))
                                    {
                                        rotationAngles.Add(container.Rotation);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Distinct compares doubles exactly, so angles that differ by a tiny fraction count as
            // different and give null.
            IEnumerable<double> orientations = rotationAngles.Distinct();
            if (orientations.Count() != 1)
                return null;

            return orientations.First();
        }

        public void RecalculateAutosizePositions()
        {
            // Iterates over a list snapshot of the surfaces rather than the live sequence while
            // each surface updates its shapes.
            foreach (LabelSurface surface in GetLabelSurfaces().ToList())
            {
                surface.UpdateAutoSizeShapePositions();
            }
        }

        public void ClearAutosizePositions()
        {
            foreach (LabelSurface surface in GetLabelSurfaces().ToList())
            {
                surface.ResetAutoSizeShapePositions();
            }
        }

        /// <summary>
        /// Sets the same absolute angle on stacked text zones. Selected label numbers without a
        /// realized surface are changed at data level, while realized surfaces are changed through
        /// their shapes.
        /// </summary>
        public void SetLineModeRotation(double angle, SpecificSide sides)
        {
            if (!this.IsLineMode)
                return;
            this.CloseOpenShapes();

            // use only selected if only one label surface is selected
            // and the label surface contains at least one selected
            // shape
            bool searchAll = true;
            if (this.SelectedLabelSurfaceNumbers.Count == 1)
            {
                // Same rule as the getters: one selected surface that has any selected shape
                // limits the change to the zones of those shapes.
                searchAll = !this.SelectedLabelSurfaces.First().Labels.Any(label => label.SelectionGroup.Shapes.Any());
            }

            using (this.SelectionChangedController.SuppressSelectionChanged())
            using (DeclareChangeBlock())
            {
                IEnumerable<LabelSurface> surfaces = SelectedLabelSurfaces;
                // Numbers of the selected surfaces that exist, used to find selected label numbers
                // that have no surface object.
                int[] surfaceNumbers = surfaces.Select(x => x.LabelSurfaceNumber).ToArray();

                // search for all templated objects on all other surfaces
                foreach (Region region in this.Regions)
                {
                    // SpecificSide.First limits the change to the first region.
                    // SpecificSide.Second limits it to the last region, but only when there are
                    // exactly two regions; otherwise every region is used.
                    if (sides != SpecificSide.First || region == this.Regions.First())
                    {
                        if (sides != SpecificSide.Second || this.Regions.Count() != 2 || region == this.Regions.Last())
                        {
                            // Only label numbers without a matching surface are handled here, so
                            // no zone is rotated twice by both loops.
                            foreach (int label in SelectedLabelSurfaceNumbers.Except(surfaceNumbers))
                            {
                                foreach (Guid zoneId in this.GetSelectedZoneIds(region, label))
                                {
                                    StackedTextHelper sth = new StackedTextHelper(region, label, zoneId);

                                    ZoneContainerEntity textEntity = sth.Zone;
                                    double angleBefore = sth.Rotation;

                                    sth.SetRotation(angle);

                                    // With auto repeat length, the zone length is resized after
                                    // rotating so the content still fits.
                                    if (CanAutoUpdateRepeatLength())
                                        sth.SizeLengthToFitContent();

                                    PushUndoItem(new RotatedGroupHistoryItem(textEntity, angleBefore, sth.Rotation));
                                }

                            }
                        }
                    }
                }

                foreach (LabelSurface surface in surfaces)
                {
                    foreach (Label label in surface.Labels)
                    {
                        if (sides != SpecificSide.First || label.Region == this.Regions.First())
                        {
                            if (sides != SpecificSide.Second || this.Regions.Count() != 2 || label.Region == this.Regions.Last())
                            {
                                List<IStackedTextShape> objects;
                                if (searchAll)
                                {
                                    objects = label.GetShapes().OfType<IStackedTextShape>().ToList();
                                }
                                else
                                {
                                    // A selected shape or its parent group may be the stacked
                                    // text. Both are checked, and Distinct keeps each stacked
                                    // shape once.
                                    objects = label.SelectionGroup.Shapes
                                        .SelectMany(shape => new IShape[] { shape, shape.ParentGroup })
                                        .OfType<IStackedTextShape>()
                                        .Distinct()
                                        .ToList();
                                }

                                foreach (IStackedTextShape stackedTextShape in objects)
                                {
                                    double oldRotation = stackedTextShape.Rotation;
                                    // Rotate takes a relative change, so the delta is computed
                                    // from the current rotation. C# % keeps the sign of the left
                                    // side: 90 from 270 gives -180.
                                    double rotationDelta = (angle - oldRotation) % 360;
                                    stackedTextShape.Rotate(rotationDelta);

                                    if (CanAutoUpdateRepeatLength() && stackedTextShape.SizeLengthToFitContent())
                                        surface.InvalidateVisual();

                                    // Each label on the surface is re-measured after every rotated
                                    // shape, because rotation can change the label's layout size.
                                    surface.Labels.ToList().ForEach(x =>
                                    {
                                        x.InvalidateMeasure();
                                    });

                                    PushUndoItem(new RotatedGroupHistoryItem(stackedTextShape.LabelEntity as ZoneContainerEntity, oldRotation, stackedTextShape.Rotation));
                                }

                                // Marks the label dirty even when no stacked shapes matched.
                                label.DirtyBit = true;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs only while a template is being edited. It removes empty text, handles font sizes in
        /// non-line mode, trims blank trailing label contents, and then re-renders.
        /// </summary>
        public void PrepareToSaveTemplate()
        {
            if (!this.IsEditingTemplate)
                return;

            foreach (Region region in LabelDesign.Regions)
            {
                foreach (LabelContent labelContent in region.LabelContents.ToList())
                {
                    // In line mode, empty text lines are removed from their zones by zone id. The
                    // pairs are copied to a list first so the collection is not changed while the
                    // query reads it.
                    if (this.IsLineMode)
                    {
                        // Remove empty text strings from stacked text.
                        labelContent.LabelEntities.OfType<ZoneContainerEntity>()
                             .SelectMany(z => z.LabelEntities.OfType<RichTextEntity>(), (z, r) => new { z, r })
                             .Where(a => String.IsNullOrEmpty(a.r.Value.Text))
                             .Select(a => new { a.z.ZoneId, r = a.r })
                             .ToList()
                             .ForEach(e =>
                             {
                                 region.RemoveLabelEntity(e.r, labelContent.LabelNumber, e.ZoneId, true);
                             });
                    }
                    else
                    {
                        // Delete all empty text strings
                        // Zones are skipped so the text children of zones are not deleted
                        labelContent.LabelEntities.GetNonContainerEntities().OfType<RichTextEntity>().Where(r => String.IsNullOrEmpty(r.Value.Text))
                        .ToList().ForEach(r =>
                        {
                            region.RemoveLabelEntity(r, labelContent.LabelNumber, true, false);
                        });
                        // Encode font sizes in text
                        labelContent.LabelEntities.GetNonContainerEntities().OfType<RichTextEntity>()
                        .ToList()
                        .ForEach(e =>
                        {
                            PrepareFontSizeInRichTextTemplate(e);
                        });
                    }
                }

                // Remove any blank trailing label contents
                foreach (LabelContent labelContent in region.LabelContents.Skip(1).Reverse().ToArray())
                {
                    if (!labelContent.IsEmpty)
                        break;
                    region.LabelContents.Remove(labelContent);
                }
            }

            // we modified the templates after we applied them, so this one step renders it again
            this.UpdateLabelsToUdf();
        }

        public bool IsLabelVisible(int labelNumber)
        {
            // The viewport rect is in zoomed screen space; the inverse transform maps it back to
            // layout space, where the view reports which labels are visible.
            Rect bounds = LayoutTransform.Inverse.TransformBounds(new Rect(m_offset, m_viewport));
            return View.GetVisibleChildren(bounds).Contains(labelNumber);
        }

        /// <summary>
        /// Invalidates this panel and the current editor surface view so both measure again.
        /// </summary>
        public void RefreshView()
        {
            this.InvalidateMeasure();
            
            // some actions require a rebuild of the current view
            // without causing a new measure call to the child control.
            if (ToolBase.CurrentEditorSurfaceView != null)
            {
                ToolBase.CurrentEditorSurfaceView.InvalidateMeasure();
            }
        }

        public void RaiseAskAppIfSingleClickSelectOrOpenObjectEventArgs(AskAppIfSingleClickSelectOrOpenObjectEventArgs args)
        {
            if (AskAppIfSingleClickSelectOrOpenObject != null)
                AskAppIfSingleClickSelectOrOpenObject(this, args);
        }

        public void RaisePreviewShapeCreatedEvent()
        {
            // Raised with null event args.
            if (PreviewShapeCreated != null)
                PreviewShapeCreated(this, null);
        }

        public void RaiseLabelsUpdatedToUdfEvent()
        {
            if (LabelsUpdatedToUdf != null)
                LabelsUpdatedToUdf(this, EventArgs.Empty);
        }

        /// <summary>
        /// The event args are created only when there is a subscriber.
        /// </summary>
        public void RaiseLabelDeletedEvent(int labelIndex)
        {
            if (LabelDeleted != null)
            {
                LabelDeletedEventArgs ldea = new LabelDeletedEventArgs(labelIndex);
                LabelDeleted(this, ldea);
            }
        }
        
        public void RaiseFrameEntityColorChangedEvent(Color colorToChangeTo)
        {
            if (FrameEntityColorChanged != null)
            {
                ObjectChangedEventArgs e = new ObjectChangedEventArgs(colorToChangeTo, null);

                FrameEntityColorChanged(this, e);
            }
        }

        /// <summary>
        /// Editing is closed before removal, which happens at data level using the shape's region
        /// and entity rather than the visual shape.
        /// </summary>
        public void DeleteShape(Label label, ShapeBase shape, bool deleteAllLinkedToDataItem)
        {
            if (shape.IsOpenForEditing)
            {
                shape.CloseEditing();
            }

            this.DeleteShapeAtDataLevel(shape.Region, shape.LabelEntity, deleteAllLinkedToDataItem);
        }

        /// <summary>
        /// A lazy iterator: selection is read as the caller enumerates, so changing selection
        /// during enumeration affects the result.
        /// </summary>
        public IEnumerable<IShape> GetSelectedLinkedShapes()
        {
            foreach (LabelSurface labelSurface in this.SelectedLabelSurfaces)
            {
                foreach (Label label in labelSurface.Labels)
                {
                    foreach (IShape shape in label.SelectionGroup.Shapes)
                    {
                        // Ensure Valid Data-bound Object
                        if (shape.IsValidDataBoundObject)
                            yield return shape;
                        else if (label.Region.GetLabelEntityLabelCount(shape.LabelEntity) > 1)
                        {
                            // Ad-hoc or Unbound but appears on multiple labels
                            yield return shape;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets ZoomFactor so the union of the given labels fits the viewport minus scrollbar
        /// space. It does nothing when the viewport is no larger than the scrollbar.
        /// </summary>
        public void ZoomToFitLabels(IEnumerable<int> labels, ZoomToFitWindowDirection direction)
        {
            if (m_viewport.Width <= SystemParameters.VerticalScrollBarWidth ||
                m_viewport.Height <= SystemParameters.HorizontalScrollBarHeight)
                return;

            int hZoomFactor = 100;
            int vZoomFactor = 100;
            Size label = GetChildSize();
            // Rect.Empty combined with Union grows to the bounding box of all labels; with no
            // labels the rect stays empty and both factors stay 100.
            Rect labelRect = Rect.Empty;
            
            foreach (var labelIdx in labels)
            {
                labelRect.Union(new Rect(View.CalcLabelOffset(labelIdx, () => label), label));
            }
            
            // Example: a viewport 817 wide minus a 17-wide scrollbar gives 800; labels 400 wide
            // give a factor of (800/400)*100 = 200 before clamping.
            Size visibleSize = new Size(m_viewport.Width - SystemParameters.VerticalScrollBarWidth,
                m_viewport.Height - SystemParameters.HorizontalScrollBarHeight);

            // Get zoom factors for both width and height that will allow the labels to fit inside the visible area.
            if (m_viewport.Width != 0 && labelRect.Width != 0 && !Double.IsInfinity(m_viewport.Width))
                hZoomFactor = (int)((visibleSize.Width / labelRect.Width) * 100);

            if (m_viewport.Height != 0 && labelRect.Height != 0 && !Double.IsInfinity(m_viewport.Height))
                vZoomFactor = (int)((visibleSize.Height / labelRect.Height) * 100);

            // Ensure factors stay within range.
            if (hZoomFactor < MinimumZoomFactor)
                hZoomFactor = MinimumZoomFactor;
            if (hZoomFactor > MaximumZoomFactor)
                hZoomFactor = MaximumZoomFactor;
            if (vZoomFactor < MinimumZoomFactor)
                vZoomFactor = MinimumZoomFactor;
            if (vZoomFactor > MaximumZoomFactor)
                vZoomFactor = MaximumZoomFactor;

            // Depending on the requested direction, use the width, height, or minimum of the two to set zoom.
            if (direction == ZoomToFitWindowDirection.Width)
                ZoomFactor = hZoomFactor;
            else if (direction == ZoomToFitWindowDirection.Height)
                ZoomFactor = vZoomFactor;
            else
                ZoomFactor = ((hZoomFactor < vZoomFactor) ? hZoomFactor : vZoomFactor);
            
            InvalidateMeasure();
        }
    }
}
