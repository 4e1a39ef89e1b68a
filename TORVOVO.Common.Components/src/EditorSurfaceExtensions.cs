/*
 * Extension methods for the label editor surface that apply default font and rich text properties,
 * zoom to fit, find the label, side, shape or zone overlap of an entity, and push template and
 * combined-field values onto the entities that copy them. Combined-field refreshes share one path:
 * find the data-bound entities on a label whose scheme uses the combine-fields editor, write
 * edited or source values into the SerializedCombinedField entries, join them with
 * ParseCombinedFields, apply the string to a barcode through BarcodeLayoutHelper or to rich text
 * through SetRichTextValue, and spread it to non-unique copies with
 * UpdateCombinedFieldTemplateEntity. Each public refresh call creates its own barcode density
 * cache and passes it to every barcode update it makes, so cached densities last for one call
 * only. Entity values are always changed before the matching UpdateShapes call, so shapes are
 * redrawn from values that are already updated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Media;
using TORVOVO.Core.Application;
using PrintEngine.BuildUDF;
using PrintEngine.Common;
using PrintEngine.LabelEditor;
using PrintEngine.LabelPartsDB;
using PrintEngine.LabelProperties;
using PrintEngine.Renderers;
using PrintEngine.UDF;
using PrintEngine.UDF.Databinding;
using PrintEngine.UDF.Databinding.CombinedFields;
using TORVOVO.Core.Extensions;
using PrintEngine.Common.Framework.Extensions;

namespace TORVOVO.Common.Components
{
    /// <summary>
    /// Provides extensions to the EditorSurface class.
    /// </summary>
    public static class EditorSurfaceExtensions
    {
        /// <summary>
        /// Sets the default properties of the editor surface to the values of those in the template object.
        /// </summary>
        public static void SetEditorSurfaceDefaultProperties(
            this EditorSurface editorSurface,
            IDictionary<EntityBase, IEntityProperties> state)
        {
            ExceptionHelper.EnsureArgumentNotNull(editorSurface, nameof(editorSurface));
            ExceptionHelper.EnsureArgumentNotNull(state, nameof(state));

            // Only entries whose value is a CompositeLabelEntityProperties count, and the keys are
            // never read. Entries are applied in dictionary enumeration order, so if two entries
            // both set, for example, FontSize, the one enumerated last decides the default.
            foreach (var pair in state)
            {
                if (pair.Value is CompositeLabelEntityProperties compositeEntityProperties)
                {
                    // Each font member is optional. Only members that carry a value replace the
                    // surface default, so a template that sets only Bold leaves the default
                    // family, size, italic and underline as they were.
                    if (compositeEntityProperties.Get(typeof(FontProperties)) is FontProperties fontProperties)
                    {
                        // A null or empty family name counts as unset, the same way a null
                        // nullable member does below.
                        if (!string.IsNullOrEmpty(fontProperties.FontFamily))
                        {
                            editorSurface.DefaultProperties.FontProperties.FontFamily = fontProperties.FontFamily;
                        }

                        // For example, FontSize null keeps the current default size, while
                        // FontSize 12 replaces it.
                        if (fontProperties.FontSize.HasValue)
                        {
                            editorSurface.DefaultProperties.FontProperties.FontSize = fontProperties.FontSize;
                        }

                        if (fontProperties.Bold.HasValue)
                        {
                            editorSurface.DefaultProperties.FontProperties.Bold = fontProperties.Bold;
                        }

                        if (fontProperties.Italic.HasValue)
                        {
                            editorSurface.DefaultProperties.FontProperties.Italic = fontProperties.Italic;
                        }

                        if (fontProperties.Underline.HasValue)
                        {
                            editorSurface.DefaultProperties.FontProperties.Underline = fontProperties.Underline;
                        }
                    }

                    // Rich text defaults follow the same partial-override rule: height adjustment
                    // and line spacing change only when the template gives them a value.
                    if (compositeEntityProperties.Get(typeof(RichTextProperties)) is RichTextProperties richTextProperties)
                    {
                        if (richTextProperties.HeightAdjustment.HasValue)
                        {
                            editorSurface.DefaultProperties.RichTextProperties.HeightAdjustment =
                                richTextProperties.HeightAdjustment;
                        }

                        if (richTextProperties.LineSpacing.HasValue)
                        {
                            editorSurface.DefaultProperties.RichTextProperties.LineSpacing =
                                richTextProperties.LineSpacing;
                        }
                    }

                    // The whole visual tree under the surface is invalidated so every element
                    // redraws with the new defaults. This runs once per composite entry, so three
                    // composite entries walk the tree three times.
                    ForAllInVisualTree(editorSurface, x => { x.InvalidateVisual(); });
                }
            }
        }

        /// <summary>
        /// Builds the list of zero-based label indices to fit, zooms so they fit in both
        /// directions, then adds label rows to fill the visible area.
        /// </summary>
        public static void ZoomFitToPage(this EditorSurface editorSurface)
        {
            PrintEngine.Common.ExceptionHelper.EnsureArgumentNotNull(editorSurface, nameof(editorSurface));

            List<int> shownLabels = new List<int>();
            // With no PartInfo the list stays empty and ZoomToFitLabels gets no indices at all.
            if (editorSurface.PartInfo != null)
            {
                int labelsCount = editorSurface.GetPrintableLabelsCount();
                // A count of zero is raised to one so label index 0 is still fitted. For example,
                // 0 printable labels gives [0] and 3 gives [0, 1, 2].
                labelsCount = labelsCount == 0 ? 1 : labelsCount;
                for (int i = 0; i < labelsCount; i++)
                {
                    shownLabels.Add(i);
                }
            }

            editorSurface.ZoomToFitLabels(shownLabels, ZoomToFitWindowDirection.Both);
            // Rows are added after the zoom has changed, in the same order and with the same false
            // argument as ZoomFitToWidth.
            editorSurface.AddLabelRowsToFillScreen(false);
        }

        /// <summary>
        /// Fits the zoom to the window width only, then fills the screen with label rows as
        /// ZoomFitToPage does.
        /// </summary>
        public static void ZoomFitToWidth(this EditorSurface editorSurface)
        {
            PrintEngine.Common.ExceptionHelper.EnsureArgumentNotNull(editorSurface, nameof(editorSurface));

            editorSurface.ZoomToFitWindowExecute(ZoomToFitWindowDirection.Width);
            editorSurface.AddLabelRowsToFillScreen(false);
        }

        /// <summary>
        /// Gets the label.
        /// </summary>
        /// <param name="editorSurface">The editor surface.</param>
        /// <param name="entity">The entity.</param>
        /// <returns>The label for <paramref name="entity"/>.</returns>
        public static Label GetLabelForEntity(this EditorSurface editorSurface, EntityBase entity)
        {
            // A null entity returns null at once. The side index is worked out before the region
            // search, and a result of -1 (entity on no label surface) is mapped to side 0 when the
            // label is fetched.
            if (entity != null)
            {
                int sideIndex = GetSideIndex(editorSurface, entity);

                // Regions are searched in design order and the first region that holds the entity
                // decides the result. The membership test uses GetNonContainerEntities rather than
                // the region's LabelEntities list.
                foreach (var region in editorSurface.LabelDesign.Regions)
                {
                    if (region.LabelEntities.GetNonContainerEntities().Contains(entity))
                    {
                        // The label number is the first entry of the Labels collection of the
                        // entity's label content. First() throws InvalidOperationException if that
                        // collection is empty.
                        var labelNumber = region.LabelContents.FindLabelEntity(entity).Labels.First();

                        return editorSurface.GetLabel(labelNumber, sideIndex == -1 ? 0 : sideIndex);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the label.
        /// </summary>
        /// <param name="editorSurface">The editor surface.</param>
        /// <param name="entity">The entity.</param>
        /// <returns>The label for <paramref name="entity"/>.</returns>
        public static Label GetLabelForEntityFromTemplateRegion(this EditorSurface editorSurface, EntityBase entity)
        {
            // Works like GetLabelForEntity, except that it searches the design's TemplateRegions
            // instead of its Regions. It returns null for a null entity or when no template region
            // holds the entity.
            if (entity != null)
            {
                int sideIndex = GetSideIndex(editorSurface, entity);

                foreach (var region in editorSurface.LabelDesign.TemplateRegions)
                {
                    if (region.LabelEntities.GetNonContainerEntities().Contains(entity))
                    {
                        var labelNumber = region.LabelContents.FindLabelEntity(entity).Labels.First();

                        return editorSurface.GetLabel(labelNumber, sideIndex == -1 ? 0 : sideIndex);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the list of label entities linked to the currently selected shapes.
        /// </summary>
        /// <param name="editorSurface">The editor surface.</param>
        /// <returns>A list of label entities linked to the currently selected shapes.</returns>
        public static IList<EntityBase> GetSelectedEntities(this EditorSurface editorSurface)
        {
            // Only direct Children of the surface that are LabelSurface are searched. Results come
            // in surface, label, then shape order, and nothing is de-duplicated, so an entity
            // selected on two labels appears twice.
            ExceptionHelper.EnsureArgumentNotNull(editorSurface, nameof(editorSurface));

            var result = new List<EntityBase>();
            var labelSurfaces = editorSurface.Children.OfType<LabelSurface>();
            foreach (var labelSurface in labelSurfaces)
            {
                foreach (var label in labelSurface.Labels)
                {
                    foreach (var shape in label.SelectionGroup.Shapes)
                    {
                        // Shapes that are selected but have no label entity are left out.
                        if (shape.IsSelected && shape.LabelEntity != null)
                        {
                            result.Add(shape.LabelEntity);
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the position within a surface's Labels list of the first label whose region
        /// holds the entity, scanning the surfaces in order. The counter restarts for each surface,
        /// so the result is a position inside one surface, not a running total across surfaces. The
        /// result is -1 when no label matches.
        /// </summary>
        public static int GetSideIndex(this EditorSurface editorSurface, EntityBase entity)
        {
            ExceptionHelper.EnsureArgumentNotNull(editorSurface, nameof(editorSurface));

            var sides = editorSurface.GetLabelSurfaces();

            foreach (var side in sides)
            {
                for (int i = 0; i < side.Labels.Count; i++)
                {
                    if (side.Labels[i].Region.LabelEntities.GetNonContainerEntities().Contains(entity))
                    {
                        return i;
                    }
                }
            }

            return -1;
        }

        /// <summary>
        /// Unlike the lookups above, this tests region.LabelEntities directly instead of
        /// GetNonContainerEntities. It returns the first label number recorded for the entity's
        /// content, or -1 when no region lists the entity.
        /// </summary>
        public static int GetLabelIndex(this EditorSurface editorSurface, EntityBase entity)
        {
            ExceptionHelper.EnsureArgumentNotNull(editorSurface, nameof(editorSurface));
            ExceptionHelper.EnsureArgumentNotNull(entity, nameof(entity));

            foreach (var region in editorSurface.LabelDesign.Regions)
            {
                if (region.LabelEntities.Contains(entity))
                {
                    return region.LabelContents.FindLabelEntity(entity).FindFirstLabelNbr();
                }
            }

            return -1;
        }

        /// <summary>
        /// Finds the label through GetLabel from the entity's parent region and the label number,
        /// then looks for the shape that contains the entity. In line mode the entity's shape sits
        /// inside a stacked text shape, so the children of each IStackedTextShape are searched
        /// instead of the label's top-level shapes.
        /// </summary>
        public static IShape GetEntityShape(this EditorSurface editorSurface, EntityBase entity, int labelNumber)
        {
            Label label = EditorSurfaceExtensions.GetLabel(entity, editorSurface, labelNumber);

            IShape entityShape = null;
            if (editorSurface.IsLineMode)
            {
                // The search stops at the first stacked shape whose children hold the entity.
                // Later stacked shapes are not checked.
                foreach (IStackedTextShape shape in label.GetShapes().OfType<IStackedTextShape>())
                {
                    entityShape = shape.Shapes.FirstOrDefault(s => s.ContainsLabelEntity(entity));
                    if (entityShape != null)
                    {
                        break;
                    }
                }
            }
            else
            {
                // Outside line mode only the label's top-level shapes are checked, and the first
                // shape that contains the entity wins.
                entityShape = label.GetShapes().FirstOrDefault(s => s.ContainsLabelEntity(entity));
            }

            // Make sure the rendered bounds are updated for the shape (it's very important for the RichText) 
            if (entityShape != null)
            {
                ((UIElement)entityShape).UpdateLayout();
            }

            // The result is null when no shape holds the entity. In that case no layout update is
            // run.
            return entityShape;
        }

        /// <summary>
        /// Determines whether [is shape in zone bounds] [the specified editor surface].
        /// </summary>
        /// <param name="editorSurface">The editor surface.</param>
        /// <param name="shape">The shape.</param>
        /// <returns>
        ///   <c>true</c> if [is shape in zone bounds] [the specified editor surface]; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsShapeInZoneBounds(this EditorSurface editorSurface, IShape shape)
        {
            ExceptionHelper.EnsureArgumentNotNull(editorSurface, nameof(editorSurface));
            ExceptionHelper.EnsureArgumentNotNull(shape, nameof(shape));

            // The label is found from the shape's own entity region and owner label number. The
            // test uses the rotated bounds in dots, so a rotated shape is judged by its rotated
            // footprint.
            Label label = EditorSurfaceExtensions.GetLabel(shape.LabelEntity, editorSurface, shape.OwnerLabelNumber);
            return label.IsInsidePrintableZoneCompletely(shape.RotatedBoundsInDots);
        }

        /// <summary>
        /// Gets the intersection of a shape with a zone bounds. 
        /// </summary>
        /// <param name="editorSurface">The editor surface.</param>
        /// <param name="shape">The shape.</param>
        /// <returns>Returns intersection rectangle of a shape with a zone bounds.</returns>
        /// <remarks>
        /// In the case of more than 2-rectangle intersections returns the rectangle with maximum area.
        /// </remarks>
        public static Rect GetShapeIntersectionWithItsZone(this EditorSurface editorSurface, IShape shape)
        {
            ExceptionHelper.EnsureArgumentNotNull(editorSurface, nameof(editorSurface));
            ExceptionHelper.EnsureArgumentNotNull(shape, nameof(shape));

            Label label = EditorSurfaceExtensions.GetLabel(shape.LabelEntity, editorSurface, shape.OwnerLabelNumber);
            // Only zones of type ClearZone are considered. Each one is intersected with the
            // shape's rotated bounds in dots, and the sequence is evaluated lazily by the loop
            // below.
            var zoneIntersections =
                label.Zones.Where(z => z.Type == ZoneType.ClearZone).Select(z => Rect.Intersect(z.BoundsRect, shape.RotatedBoundsInDots));
            // Keeps the largest-area overlap. Because the test is strictly greater-than, the first
            // of two equal areas is kept. For example, overlaps of 10x5 (area 50) and 4x20 (area
            // 80) return the 4x20 rectangle.
            double area = 0;
            Rect result = Rect.Empty;
            foreach (var intersection in zoneIntersections)
            {
                // Empty intersections are skipped, so a shape that overlaps no clear zone gets
                // Rect.Empty back.
                if (!intersection.IsEmpty && intersection.Width * intersection.Height > area)
                {
                    result = intersection;
                    area = intersection.Width * intersection.Height;
                }
            }

            return result;
        }

        /// <summary>
        /// Gets a Label from the editor surface
        /// </summary>
        /// <param name="entity"> Label Entity </param>
        /// <param name="editorSurface"> Editor Surface instance </param>
        /// <param name="labelNumber"> Label number </param>
        public static Label GetLabel(EntityBase entity, EditorSurface editorSurface, int labelNumber)
        {
            // The label surface is chosen by label number. The label is then the first one on that
            // surface whose Region compares equal (==) to the entity's ParentRegion, or null when
            // none does.
            return editorSurface.GetLabelSurfaceFromLabelNumber(labelNumber).Labels
              .FirstOrDefault(l => l.Region == entity.ParentRegion);
        }

        /// <summary>
        /// Runs the specified action for each element in the visual tree of the <paramref name="element"/>, including <paramref name="element"/>.
        /// Also it is a kind of depth-first approach to visit all UIElements. At each UIElement the <paramref name="action"/> is applied.
        /// </summary>
        /// <param name="element">The root element.</param>
        /// <param name="action">The action.</param>
        /// <remarks>Also see Stackoverflow http://stackoverflow.com/a/712071 </remarks>
        private static void ForAllInVisualTree(UIElement element, Action<UIElement> action)
        {
            // The action runs on a parent before its children, which is a pre-order depth-first
            // walk. The recursion goes as deep as the visual tree.
            action(element);
            var childCount = System.Windows.Media.VisualTreeHelper.GetChildrenCount(element);
            for (var i = 0; i < childCount; i++)
            {
                // A child that is not a UIElement is skipped together with its whole subtree,
                // because the walk only recurses into UIElement children.
                if (System.Windows.Media.VisualTreeHelper.GetChild(element, i) is UIElement child)
                {
                    ForAllInVisualTree(child, action);
                }
            }
        }

        /// <summary>
        /// Opens the first line entity for text edit on the specified label.
        /// </summary>
        /// <param name="editorSurface">The editor surface that contains the label.</param>
        /// <param name="labelNumber">The one-based label number.</param>
        public static void OpenFirstLineOnLabel(this EditorSurface editorSurface, int labelNumber)
        {
            // Outside line mode the method returns without selecting a surface or opening
            // anything.
            if (!editorSurface.IsLineMode)
            {
                return;
            }

            // The label surface is selected first. The side index passed to GetLabel is the
            // position of ActiveRegion within Regions.
            editorSurface.SelectLabelSurface(labelNumber);
            var label = editorSurface.GetLabel(labelNumber, editorSurface.Regions.ToList().IndexOf(editorSurface.ActiveRegion));
            if (label != null)
            {
                // Only the first stacked text shape on the label is opened. If the label has none,
                // nothing happens.
                var stackedShape = label.GetShapes().OfType<IStackedTextShape>()
                    .FirstOrDefault();
                stackedShape?.OpenFirstLineForEdit();
            }
        }

        /// <summary>
        /// Updates RichText entities on labels with the value of Hint text. (Used in "Line Mode" Only)
        /// </summary>
        /// <param name="editorSurface">The editor surface</param>
        /// <param name="templateEntity">The template entity that contains the new value</param>
        public static void UpdateRichTextTemplateEntities(
            this EditorSurface editorSurface,
            RichTextEntity templateEntity)
        {
            // Walks the top-level entities of every region. A zone container is not matched
            // itself; its child entities are checked instead, while other entities are matched
            // directly.
            foreach (var region in editorSurface.LabelDesign.Regions)
            {
                for (int i = 0; i < region.LabelEntities.Count; i++)
                {
                    var currentEntity = region.LabelEntities[i];
                    if (currentEntity is ZoneContainerEntity)
                    {
                        for (int j = 0; j < ((ZoneContainerEntity)currentEntity).LabelEntities.Count; j++)
                        {
                            var richTextEntity = (RichTextEntity)((ZoneContainerEntity)currentEntity).LabelEntities[j];
                            // A child is updated only if it was made from this template (its
                            // TemplateObjectId equals the template ID) and it is neither unique
                            // nor data-bound.
                            if (richTextEntity.TemplateObjectId == templateEntity.ID &&
                                richTextEntity != null && !richTextEntity.IsUnique && !richTextEntity.IsDataBound)
                            {
                                // Each matching child gets the result of Clone() on the template
                                // value instead of the template's own instance.
                                richTextEntity.Value = templateEntity.Value.Clone();
                                // Mirror-linked entities are updated only when the child is
                                // editable and has a mirror-link key.
                                if (!richTextEntity.IsReadOnly && richTextEntity.HasMirrorLinkedEntitiesKey())
                                {
                                    richTextEntity.UpdateValueForMirrorLinkedEntities();
                                }

                                // Need to update the wire mark shape's text since the RichTextEnity's
                                // Value is treated as the Wire ID, not as the Wire Mark Text.
                                foreach (IStackedTextShape curShape in editorSurface.GetShapesForStackedTextEntity(currentEntity))
                                {
                                    // Every shape of the container is cast to the concrete
                                    // StackedTextShape, because IsWiremarkMode, UpdateWireMarkText
                                    // and Draw are used from that type.
                                    var stackedTextShape = (StackedTextShape)curShape;
                                    if (stackedTextShape.IsWiremarkMode)
                                    {
                                        // In wire-mark mode, the rich text shape whose entity has
                                        // the same line number as the updated child is the one
                                        // whose wire-mark text is refreshed.
                                        var richTextShape = stackedTextShape.Shapes.FirstOrDefault(x => (x.LabelEntity as RichTextEntity).LineNumber == richTextEntity.LineNumber) as RichTextShape;
                                        stackedTextShape.UpdateWireMarkText(richTextShape);
                                    }

                                    // Draw runs for every stacked shape of the container, whether
                                    // it is in wire-mark mode or not.
                                    stackedTextShape.Draw();
                                }
                            }
                        }
                    }
                    else if (currentEntity.TemplateObjectId == templateEntity.ID && currentEntity is RichTextEntity &&
                             !((RichTextEntity)currentEntity).IsUnique && !((RichTextEntity)currentEntity).IsDataBound)
                    {
                        ((RichTextEntity)region.LabelEntities[i]).Value = templateEntity.Value.Clone();

                        currentEntity.TemplateObjectId = templateEntity.ID;
                        // Top-level rich text entities are redrawn through UpdateShapes one entity
                        // at a time here. The barcode variant below instead collects all changed
                        // entities into one call.
                        var updateShapes = new List<EntityBase>{ currentEntity };
                        editorSurface.UpdateShapes(updateShapes);
                    }
                }
            }
        }

        /// <summary>
        /// Updates Barcode entities on labels with the value of Hint text. (Used in "Line Mode" Only)
        /// </summary>
        /// <param name="editorSurface">The editor surface</param>
        /// <param name="templateEntity">The template entity that contains the new value</param>
        public static void UpdateBarcodeTemplateEntities(this EditorSurface editorSurface, BarcodeEntity templateEntity)
        {
            // Only top-level region entities are checked; unlike the rich text variant, zone
            // containers are not searched. The match rule is the same: made from this template,
            // not unique and not data-bound.
            Design design = editorSurface.LabelDesign;

            List<EntityBase> updateShapes = new List<EntityBase>();

            foreach (Region region in design.Regions)
            {
                for (int i = 0; i < region.LabelEntities.Count; i++)
                {
                    EntityBase currentEntity = region.LabelEntities[i];
                    // The template's barcode Value is assigned directly, without a Clone() call.
                    if (currentEntity.TemplateObjectId == templateEntity.ID && currentEntity is BarcodeEntity &&
                        !((BarcodeEntity)currentEntity).IsUnique && !((BarcodeEntity)currentEntity).IsDataBound)
                    {
                        ((BarcodeEntity)region.LabelEntities[i]).Value = templateEntity.Value;
                        currentEntity.TemplateObjectId = templateEntity.ID;

                        // The human-readable entities linked to the changed barcode are refreshed
                        // from its new value. The returned entities are added to the redraw batch
                        // together with the barcode.
                        var humanReadableEntities = BarcodeHumanReadableEntitiesHelper.UpdateValueForHumanReadableEntities((BarcodeEntity)region.LabelEntities[i]);
                        foreach (var updatedEntity in humanReadableEntities)
                        {
                            var entity = (EntityBase)updatedEntity;
                            entity.TemplateObjectId = entity.TemplateObjectId;
                        }

                        updateShapes.Add(currentEntity);
                        updateShapes.AddRange(humanReadableEntities);
                    }
                }
            }

            // One UpdateShapes call redraws every changed barcode and its human-readable entities.
            // If nothing matched, the list is empty.
            editorSurface.UpdateShapes(updateShapes);
        }

        /// <summary>
        /// Updates RichText entities on labels when there is a change in its Hint text or Object Name
        /// </summary>
        /// <param name="editorSurface">The editor surface</param>
        /// <param name="entityBase">The template entity that contains the new value</param>
        public static void UpdateMirroredEntitiesWithHintOrObjectNameText(
            this EditorSurface editorSurface,
            EntityBase entityBase)
        {
            // Only rich text entities have mirrors here; any other entity type returns at once.
            if (!(entityBase is RichTextEntity))
            {
                return;
            }

            var entity = entityBase as RichTextEntity;
            // Mirrors are the rich text entities in the same region whose mirror-link IDs include
            // this entity's ID. ToArray takes the full list before any text is changed.
            var mirroredEntities = entity.ParentRegion
                .LabelEntities.GetNonContainerEntities().OfType<RichTextEntity>().Where(e => e.GetMirrorLinkedEntityIds().Contains(entity.ID)).ToArray();

            foreach (var richTextEntity in mirroredEntities)
            {
                // For a template entity that is a placeholder or has a pick list, the mirror's
                // text is cleared and the hint becomes its template prompt. For a template entity
                // without either, the hint text becomes the visible text.
                if (entity.IsTemplate)
                {
                    if (entity.IsPlaceholderOrHasPickList())
                    {
                        richTextEntity.Value.Text = string.Empty;
                        var hintText = entity.HintText?.Text ?? string.Empty;
                        TemplateObjectHelper.SetTemplatePrompt(richTextEntity, hintText);
                    }
                    else
                    {
                        // A missing hint gives empty text rather than null.
                        richTextEntity.Value.Text = entity.HintText != null ? entity.HintText.Text : string.Empty;
                    }
                }
                else
                {
                    // A non-template entity just copies its current text to each mirror. Only
                    // Value.Text is assigned, and the rest of the mirror's Value is left as it
                    // was.
                    richTextEntity.Value.Text = entity.Value.Text;
                }
            }
        }

        /// <summary>
        /// Recomputes combined fields after a manual rich text shape is edited. Every
        /// combine-fields entity on the same label number whose scheme is in multiSchemes gets the
        /// combined-field entries that refer to the edited entity updated. The joined result is
        /// then applied to that entity, or to its template and the template's copies.
        /// </summary>
        public static void RefreshCombinedFieldsForManualRichText(
            EditorSurface editorSurface,
            List<UdfDataScheme> multiSchemes,
            ShapeBase shapeBase)
        {
            // Stores a cache of each barcodes valid density readings stored in a dictionary that 
            // has the following form: new Dictionary<Tuple<int, BarcodeType>, double[]>()
            // Where:
            // Key = Tuple<BarcodeHeightInDots, BarcodeType>
            // - ex: Tuple<256, BarcodeType.Code128Normal>
            // Value = double[] of valid densities
            // - ex: [1, 1.9] - Start at 1 end at 1.9
            var validDensityValuesCache = new Dictionary<Tuple<int, BarcodeType>, double[]>();

            foreach (Region region in editorSurface.Regions)
            {
                // Each region is searched for the content with the shape's OwnerLabelNumber, so
                // only the edited label is refreshed. Regions without that label are skipped.
                LabelContent content = region.LabelContents.Find(shapeBase.OwnerLabelNumber);

                if (content != null)
                {
                    foreach (EntityBase entity in content.LabelEntities)
                    {
                        // Entities that do not implement IDataBoundEntity are ignored. Unlike the
                        // source-data refresh, IsDataBound is not checked here.
                        var dataBoundEntity = entity as IDataBoundEntity;
                        if (dataBoundEntity != null)
                        {
                            var scheme = editorSurface.LabelDesign.GetDataScheme(dataBoundEntity.DataSchemeId);
                            // The scheme must exist, use the combine-fields editor, be one of the
                            // passed multiSchemes and have a MultiSchemeAdapter. Otherwise the
                            // entity is left unchanged.
                            if (scheme != null && scheme.EditorId == ApplicationConstants.COMBINE_FIELDS_TOOL)
                            {
                                if (multiSchemes.Contains(scheme))
                                {
                                    var multiAdapter = scheme.DataAdapter as MultiSchemeAdapter;
                                    if (multiAdapter != null)
                                    {
                                        var templateEntity = shapeBase.LabelEntity.GetTemplateEntity<RichTextEntity>();

                                        // Without a template, the entries keyed by the edited
                                        // entity's own ID are used. With a template, the entries
                                        // keyed by the template's TemplateObjectId are used.
                                        IEnumerable<SerializedCombinedField> combinedFields =
                                            templateEntity == null ?
                                                multiAdapter.CombineFields?.Where(s => s.LabelEntityId == shapeBase.LabelEntity.ID) :
                                                multiAdapter.CombineFields?.Where(s => s.LabelEntityId == templateEntity.TemplateObjectId);

                                        // If the TemplateObjectId lookup finds nothing, the
                                        // template's own ID is tried. For example, a template with
                                        // ID t1 and TemplateObjectId t0 first tries entries keyed
                                        // t0, then entries keyed t1.
                                        if (templateEntity != null && !combinedFields.Any())
                                        {
                                            combinedFields =
                                            multiAdapter.CombineFields?.Where(s => s.LabelEntityId == templateEntity.ID);
                                        }

                                        // The edited entity's IsUnique, value and label number are
                                        // written into the template's entries. Both this call and
                                        // the ParseCombinedFields call below add one to the label
                                        // number, so the stored LabelNumber matches the number
                                        // used to pick unique values.
                                        if (templateEntity != null)
                                        {
                                            SetUniqueValueForCombinedFields(
                                                multiAdapter.CombineFields,
                                                templateEntity.TemplateObjectId,
                                                shapeBase.LabelEntity,
                                                shapeBase.OwnerLabelNumber + 1);
                                        }

                                        foreach (var combinedField in combinedFields)
                                        {
                                            // A new list is made for each entry, so every matching
                                            // entry ends with its own UpdateShapes call.
                                            List<EntityBase> updatedEntities = new List<EntityBase>();
                                            IEnumerable<RichTextEntity> humanReadableEntities = Enumerable.Empty<RichTextEntity>();

                                            // If the shape has text, that text feeds the entry.
                                            // Otherwise the entry gets the hint or object name,
                                            // and the other branch below handles it.
                                            if ((shapeBase as RichTextShape).HasValue())
                                            {
                                                combinedField.Value = (shapeBase as RichTextShape)?.Value.Clone().Text;
                                                // All of the adapter's entries are joined, not only
                                                // the matching ones. The edited entry's new value
                                                // therefore takes its place among the other fields.
                                                string parsedManualEntry = ParseCombinedFields(
                                                    editorSurface,
                                                    multiAdapter.CombineFields,
                                                    shapeBase.LabelEntity,
                                                    content.LabelNumber + 1);

                                                // A barcode with a template has the string applied
                                                // to the template first.
                                                // UpdateCombinedFieldTemplateEntity then copies it
                                                // to the template's non-unique copies, and the
                                                // template's human-readable entities are refreshed.
                                                if (entity is BarcodeEntity)
                                                {
                                                    var bkEntity = entity as BarcodeEntity;
                                                    var templateBarcode = bkEntity?.GetTemplateEntity<BarcodeEntity>();
                                                    if (templateBarcode != null)
                                                    {
                                                        BarcodeLayoutHelper.ApplyCombinedFieldBarcodeValue(
                                                            templateBarcode,
                                                            parsedManualEntry,
                                                            validDensityValuesCache);

                                                        UpdateCombinedFieldTemplateEntity(
                                                            editorSurface,
                                                            templateBarcode,
                                                            validDensityValuesCache);

                                                        humanReadableEntities =
                                                            BarcodeHumanReadableEntitiesHelper.UpdateValueForHumanReadableEntities(templateBarcode);

                                                        // Each human-readable entity is spread to its
                                                        // copies. UpdateHumanReadableText on the barcode
                                                        // runs once per human-readable entity.
                                                        foreach (RichTextEntity richTextEntity in humanReadableEntities)
                                                        {
                                                            UpdateCombinedFieldTemplateEntity(editorSurface, richTextEntity, validDensityValuesCache);
                                                            UpdateHumanReadableText(editorSurface, bkEntity);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // A barcode without a template gets the string
                                                        // applied to itself, and its own human-readable
                                                        // entities are refreshed.
                                                        BarcodeLayoutHelper.ApplyCombinedFieldBarcodeValue(
                                                            bkEntity,
                                                            parsedManualEntry,
                                                            validDensityValuesCache);

                                                        humanReadableEntities =
                                                            BarcodeHumanReadableEntitiesHelper.UpdateValueForHumanReadableEntities(bkEntity);
                                                    }
                                                }
                                                else
                                                {
                                                    // For rich text, the template is updated when there
                                                    // is one, then auto-fitted and spread to its copies.
                                                    // Otherwise the entity itself is updated.
                                                    var richTextEntity = entity?.GetTemplateEntity<RichTextEntity>();
                                                    if (richTextEntity != null)
                                                    {
                                                        SetRichTextValue(
                                                            richTextEntity,
                                                            parsedManualEntry);

                                                        if (richTextEntity.AutoFit)
                                                        {
                                                            // Auto-fit converts the entity's width and height
                                                            // from inches to dots and fits the new text into
                                                            // that size.
                                                            var renderer = new RichTextRenderer();
                                                            renderer.AutoFitTextToBounds(
                                                                richTextEntity,
                                                                new Size(
                                                                    richTextEntity.Width.InchesToDots(),
                                                                    richTextEntity.Height.InchesToDots()));
                                                        }

                                                        UpdateCombinedFieldTemplateEntity(editorSurface, richTextEntity);
                                                    }
                                                    else
                                                    {
                                                        var bkEntity = entity as RichTextEntity;
                                                        SetRichTextValue(
                                                            bkEntity,
                                                            parsedManualEntry);

                                                        if (bkEntity.AutoFit)
                                                        {
                                                            var renderer = new RichTextRenderer();
                                                            renderer.AutoFitTextToBounds(
                                                                bkEntity,
                                                                new Size(
                                                                    bkEntity.Width.InchesToDots(),
                                                                    bkEntity.Height.InchesToDots()));
                                                        }
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // With no text on the shape, the entry gets the
                                                // hint, the object name or the first pick-list
                                                // value, in that order, from
                                                // GetHintOrObjectNameText.
                                                combinedField.Value = GetHintOrObjectNameText(
                                                        editorSurface,
                                                        (RichTextEntity)shapeBase.LabelEntity);

                                                // No label number is passed, so the default 0
                                                // applies, and an entry's UniqueValue is used only
                                                // when its LabelNumber is 0.
                                                string parsedManualEntry = ParseCombinedFields(
                                                    editorSurface,
                                                    multiAdapter.CombineFields,
                                                    shapeBase.LabelEntity);

                                                // In this branch a barcode is changed only when it
                                                // has a template, and its human-readable entities
                                                // are taken from the entity rather than the
                                                // template.
                                                if (entity is BarcodeEntity)
                                                {
                                                    var bkEntity = entity as BarcodeEntity;
                                                    var templateBarcode = bkEntity?.GetTemplateEntity<BarcodeEntity>();
                                                    if (templateBarcode != null)
                                                    {
                                                        BarcodeLayoutHelper.ApplyCombinedFieldBarcodeValue(
                                                            templateBarcode,
                                                            parsedManualEntry,
                                                            validDensityValuesCache);

                                                        UpdateCombinedFieldTemplateEntity(
                                                            editorSurface,
                                                            templateBarcode,
                                                            validDensityValuesCache);

                                                        humanReadableEntities =
                                                            BarcodeHumanReadableEntitiesHelper.UpdateValueForHumanReadableEntities(
                                                                (BarcodeEntity) entity);
                                                    }
                                                }
                                                else
                                                {
                                                    // Rich text is changed only through its template
                                                    // here. There is no auto-fit, and nothing is set
                                                    // when the entity has no template.
                                                    var textEntity =
                                                        (entity as RichTextEntity)?.GetTemplateEntity<RichTextEntity>();
                                                    if (textEntity != null)
                                                    {
                                                        SetRichTextValue(
                                                            textEntity,
                                                            parsedManualEntry);

                                                        UpdateCombinedFieldTemplateEntity(editorSurface, textEntity);
                                                    }
                                                }
                                            }

                                            // The entity is always redrawn, together with any
                                            // human-readable entities the barcode path collected.
                                            updatedEntities.Add(entity);
                                            if (humanReadableEntities.Count() > 0)
                                            {
                                                updatedEntities.AddRange(humanReadableEntities);
                                            }

                                            editorSurface.UpdateShapes(updatedEntities);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Recomputes combined fields after a manual barcode shape is edited. It follows the same
        /// label, scheme and adapter filters as the rich text variant, but the template entities
        /// come from a ManualEnterTemplateBarcodeShape and only the first of them is used.
        /// </summary>
        public static void RefreshCombinedFieldsForManualBarcodeShape(
            EditorSurface editorSurface,
            List<UdfDataScheme> multiSchemes,
            ShapeBase shapeBase)
        {
            // Stores a cache of each barcodes valid density readings stored in a dictionary that 
            // has the following form: new Dictionary<Tuple<int, BarcodeType>, double[]>()
            // Where:
            // Key = Tuple<BarcodeHeightInDots, BarcodeType>
            // - ex: Tuple<256, BarcodeType.Code128Normal>
            // Value = double[] of valid densities
            // - ex: [1, 1.9] - Start at 1 end at 1.9
            var validDensityValuesCache = new Dictionary<Tuple<int, BarcodeType>, double[]>();

            foreach (Region region in editorSurface.Regions)
            {
                LabelContent content = region.LabelContents.Find(shapeBase.OwnerLabelNumber);

                if (content != null)
                {
                    foreach (EntityBase entity in content.LabelEntities)
                    {
                        var dataBoundEntity = entity as IDataBoundEntity;
                        if (dataBoundEntity != null)
                        {
                            var scheme = editorSurface.LabelDesign.GetDataScheme(dataBoundEntity.DataSchemeId);
                            if (scheme != null && scheme.EditorId == ApplicationConstants.COMBINE_FIELDS_TOOL)
                            {
                                if (multiSchemes.Contains(scheme))
                                {
                                    var multiAdapter = scheme.DataAdapter as MultiSchemeAdapter;
                                    if (multiAdapter != null)
                                    {
                                        var templateEntity =
                                            (shapeBase as TORVOVO.Common.Components.Shapes.ManualEnterTemplateBarcodeShape)?.GetTemplateEntities();

                                        // An empty or missing template list selects entries by the
                                        // shape entity's ID. Otherwise entries are selected by the
                                        // first template's TemplateObjectId, and unlike the rich
                                        // text variant there is no fallback to the template's own
                                        // ID.
                                        IEnumerable<SerializedCombinedField> combinedFields =
                                            templateEntity == null || templateEntity.Count == 0 ?
                                                multiAdapter.CombineFields?.Where(s => s.LabelEntityId == shapeBase.LabelEntity.ID) :
                                                multiAdapter.CombineFields?.Where(s => templateEntity != null && s.LabelEntityId == templateEntity.FirstOrDefault().TemplateObjectId);

                                        // Unique values are stored with OwnerLabelNumber + 1,
                                        // which matches the content.LabelNumber + 1 passed to
                                        // ParseCombinedFields below.
                                        if (templateEntity != null && templateEntity.Count > 0)
                                        {
                                            SetUniqueValueForCombinedFields(
                                                multiAdapter.CombineFields,
                                                templateEntity.FirstOrDefault().TemplateObjectId,
                                                shapeBase.LabelEntity,
                                                shapeBase.OwnerLabelNumber + 1);
                                        }

                                        foreach (var combinedField in combinedFields)
                                        {
                                            // The entry value comes from a manual-entry barcode
                                            // shape first, then from a plain BarcodeShape. Any
                                            // other shape type leaves the entry's Value as it was.
                                            if (shapeBase is TORVOVO.Common.Components.Shapes.ManualEnterTemplateBarcodeShape manualEnterTemplateBarcodeShape)
                                            {
                                                combinedField.Value = manualEnterTemplateBarcodeShape.Value;
                                            }
                                            else if(shapeBase is PrintEngine.LabelEditor.BarcodeShape barcode)
                                            {
                                                combinedField.Value = barcode.Value;
                                            }

                                            string parsedManualEntry = ParseCombinedFields(
                                                        editorSurface,
                                                        multiAdapter.CombineFields,
                                                        shapeBase.LabelEntity,
                                                        content.LabelNumber + 1);

                                            // A barcode target gets the string on its template,
                                            // which is then spread to the copies, or on itself
                                            // when it has no template. Human-readable text is
                                            // refreshed from the entity itself in both cases.
                                            if (entity is BarcodeEntity)
                                            {
                                                var bkEntity = entity as BarcodeEntity;
                                                var templateBarcode = bkEntity?.GetTemplateEntity<BarcodeEntity>();
                                                if (templateBarcode != null)
                                                {
                                                    BarcodeLayoutHelper.ApplyCombinedFieldBarcodeValue(
                                                        templateBarcode,
                                                        parsedManualEntry,
                                                        validDensityValuesCache);

                                                    UpdateCombinedFieldTemplateEntity(
                                                        editorSurface,
                                                        templateBarcode,
                                                        validDensityValuesCache);
                                                }
                                                else
                                                {
                                                    BarcodeLayoutHelper.ApplyCombinedFieldBarcodeValue(
                                                        bkEntity,
                                                        parsedManualEntry,
                                                        validDensityValuesCache);
                                                }

                                                // If the base line entity is a barcode and there are human readable portion to the barcode, update them immediately.
                                                UpdateHumanReadableText(
                                                    editorSurface,
                                                    bkEntity);
                                            }
                                            else
                                            {
                                                // A rich text target is set and auto-fitted through
                                                // its template when it has one, and otherwise on
                                                // itself. Entities that are neither barcode nor rich
                                                // text are only redrawn.
                                                var richTextEntity = entity as RichTextEntity;
                                                if (richTextEntity != null)
                                                {
                                                    var templateRichText =
                                                        richTextEntity?.GetTemplateEntity<RichTextEntity>();
                                                    if (templateRichText != null)
                                                    {
                                                        SetRichTextValue(
                                                            templateRichText,
                                                            parsedManualEntry);

                                                        if (templateRichText.AutoFit)
                                                        {
                                                            var renderer = new RichTextRenderer();
                                                            renderer.AutoFitTextToBounds(
                                                                templateRichText,
                                                                new Size(
                                                                    templateRichText.Width.InchesToDots(),
                                                                    templateRichText.Height.InchesToDots()));
                                                        }

                                                        UpdateCombinedFieldTemplateEntity(editorSurface, templateRichText);
                                                    }
                                                    else
                                                    {
                                                        var bkEntity = richTextEntity as RichTextEntity;
                                                        SetRichTextValue(
                                                            bkEntity,
                                                            parsedManualEntry);

                                                        if (bkEntity.AutoFit)
                                                        {
                                                            var renderer = new RichTextRenderer();
                                                            renderer.AutoFitTextToBounds(
                                                                bkEntity,
                                                                new Size(
                                                                    bkEntity.Width.InchesToDots(),
                                                                    bkEntity.Height.InchesToDots()));
                                                        }
                                                    }
                                                }
                                            }

                                            // Only the target entity is redrawn here.
                                            // Human-readable entities were already redrawn by
                                            // UpdateHumanReadableText.
                                            editorSurface.UpdateShapes(new List<EntityBase> { entity });
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Check if current job has error
        /// </summary>
        /// <param name="editorSurface">The editor surface or source of combine field</param>
        /// <param name="isCheckUnsupportedObject">If true, returns true if unsupported object scheme exists</param>
        /// <returns> Returns true if current job has error </returns>
        public static bool PrintJobHasError(
            this EditorSurface editorSurface,
            bool isCheckUnsupportedObject)
        {
            bool hasError = false;

            // With isCheckUnsupportedObject true, the result is true without running any checks.
            if (isCheckUnsupportedObject)
            {
                hasError = true;
            }
            else
            {
                // Checks label indices 0 to count-1. Any stops at the first label with an
                // out-of-bounds object, a barcode error or a fixed rich text bounds problem. For
                // example, a count of 3 checks 0, 1 and 2, and a count of 0 returns false.
                hasError = Enumerable.Range(
                    0,
                    editorSurface.GetPrintableLabelsCount()).Any(labelIndex =>
                    editorSurface.CheckForOutOfBoundsObjects(labelIndex).Any() ||
                    editorSurface.CheckForBarcodeErrors(labelIndex).Any() ||
                    editorSurface.CheckFixedRichTextForBounds(labelIndex, true).Any());
            }

            return hasError;
        }

        /// <summary>
        /// Refreshes the combined fields.
        /// </summary>
        public static void RefreshCombinedFieldsWhenSourceDataIsApplied(this EditorSurface editorSurface)
        {
            // Walks every label content of every region and refreshes each bound combined-field
            // entity from the source entities on the same label. Before each refresh it repairs
            // missing scheme IDs in the adapter entries.
            Design deisgn = editorSurface.LabelDesign;

            // Stores a cache of each barcodes valid density readings stored in a dictionary that 
            // has the following form: new Dictionary<Tuple<int, BarcodeType>, double[]>()
            // Where:
            // Key = Tuple<BarcodeHeightInDots, BarcodeType>
            // - ex: Tuple<256, BarcodeType.Code128Normal>
            // Value = double[] of valid densities
            // - ex: [1, 1.9] - Start at 1 end at 1.9
            var validDensityValuesCache = new Dictionary<Tuple<int, BarcodeType>, double[]>();

            foreach (Region region in deisgn.Regions)
            {
                foreach (LabelContent label in region.LabelContents)
                {
                    int currentLabelNumber = label.LabelNumber;
                    foreach (EntityBase entity in label.LabelEntities)
                    {
                        // Unbound data entities are skipped. Entities that do not implement
                        // IDataBoundEntity pass with a null reference, which IsCombinedField turns
                        // into false.
                        var dataBoundEntity = entity as IDataBoundEntity;
                        if (dataBoundEntity != null && !dataBoundEntity.IsDataBound)
                        {
                            continue;
                        }

                        if (IsCombinedField(editorSurface, dataBoundEntity))
                        {
                            var scheme = editorSurface.LabelDesign.GetDataScheme(dataBoundEntity.DataSchemeId);

                            var multiSchemeAdapter = scheme.DataAdapter as MultiSchemeAdapter;

                            // Entries are grouped by LabelEntityId, and only groups with more than
                            // one entry are repaired. These repairs change the adapter's own
                            // entries, so they remain after this call.
                            foreach (var combineField in multiSchemeAdapter?.CombineFields
                                                            .GroupBy(x => x.LabelEntityId))
                            {
                                if (combineField.Count() > 1)
                                {
                                    foreach (var field in combineField)
                                    {
                                        // A scheme-type entry with an empty SchemeId takes the
                                        // SchemeId of the first entry in its group that has one.
                                        // It takes that entry's SchemeIndex too when its own index
                                        // is negative. For example, A (empty, -1) with B (s1, 2)
                                        // becomes A (s1, 2). If no entry in the group has an ID, A
                                        // keeps an empty ID and its old index.
                                        if (field.SchemeId == Guid.Empty &&
                                            field.Type == CombinedFieldObjectType.Scheme)
                                        {
                                            var validSchemeItem = combineField
                                                                    .FirstOrDefault(
                                                                            k => k.SchemeId != Guid.Empty);
                                            field.SchemeId = validSchemeItem?.SchemeId ?? Guid.Empty;

                                            if (field.SchemeIndex < 0)
                                            {
                                                field.SchemeIndex = validSchemeItem?.SchemeIndex ?? field.SchemeIndex;
                                            }
                                        }
                                    }
                                }
                            }

                            // LabelNumber is stamped on the result of Clone() rather than on the
                            // adapter's entries, so each label gets entries marked with its own
                            // number.
                            SerializedCombinedFields combinedFields =
                                (scheme.DataAdapter as MultiSchemeAdapter)?.CombineFields.Clone();

                            foreach (var field in combinedFields)
                            {
                                field.LabelNumber = label.LabelNumber;
                            }

                            // The label is looked up again by number and refreshed only if its
                            // number is no greater than the region's last printable label number.
                            LabelContent currentLabel =
                            region.LabelContents.FirstOrDefault(lc => lc.LabelNumber == currentLabelNumber);
                            int lastPrintableLabel = region.LabelContents.GetLastPrintableLabelNbr();

                            if (currentLabel != null
                                && currentLabel.LabelNumber <= lastPrintableLabel)
                            {
                                UpdateCombinedFieldFromSourceObject(
                                    editorSurface,
                                    currentLabel,
                                    combinedFields,
                                    entity,
                                    validDensityValuesCache);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Refreshes the combined fields for a specific label.
        /// </summary>
        /// <param name="editorSurface">The editor surface or source of combine field</param>
        /// <param name="currentLabel">The current label where the combine field resides</param>
        /// <param name="combinedFields">All fields that are combined with the source object</param>
        /// <param name="entity">The source of the combine fields the object being combined to</param>
        /// <param name="validDensityValuesCache">
        ///     Stores a cache of each barcodes valid density readings stored in a dictionary.
        /// </param>
        private static void UpdateCombinedFieldFromSourceObject(
            EditorSurface editorSurface,
            LabelContent currentLabel,
            SerializedCombinedFields combinedFields,
            EntityBase entity,
            IDictionary<Tuple<int, BarcodeType>, double[]> validDensityValuesCache)
        {
            // Update the child entities to the data source of its source object
            foreach (EntityBase e in currentLabel.LabelEntities)
            {
                // A data entity is skipped if it is unbound, or if it is itself a combined field
                // whose scheme has no AdvancedImport sub-scheme. Plain bound entities and
                // advanced-import combined fields go on to be sources.
                var dataBoundEntity = e as IDataBoundEntity;
                if ((dataBoundEntity != null && !dataBoundEntity.IsDataBound)
                    || (IsCombinedField(editorSurface, dataBoundEntity)
                        && !CheckIfChildSchemeIsAdvanceImport(editorSurface, dataBoundEntity)))
                {
                    // skip instance of a data entity that is not bound
                    continue;
                }

                // Only placeholder or pick-list entities other than the target entity are used as
                // sources.
                if (e.IsPlaceholderOrHasPickList() && !(entity.ID == e.ID))
                {
                    // The source must have a template with a non-empty TemplateObjectId. Its
                    // entries are found by that ID first and by the template's own ID if that
                    // finds nothing.
                    var template = e.GetTemplateEntity<EntityBase>();
                    if (template != null && !template.TemplateObjectId.Equals(Guid.Empty))
                    {
                        IEnumerable<SerializedCombinedField> combinedFieldsOfEntity = combinedFields?.Where(s => s.LabelEntityId == template.TemplateObjectId);

                        if (!combinedFieldsOfEntity.Any())
                        {
                            combinedFieldsOfEntity = combinedFields?.Where(s => s.LabelEntityId == template.ID);
                        }

                        foreach (var combinedField in combinedFieldsOfEntity)
                        {
                            // A barcode source writes its Value, and any other source writes its
                            // rich text Text. The value goes to UniqueValue for unique entries and
                            // to Value otherwise.
                            var barcodeEntity = e as BarcodeEntity;
                            if (barcodeEntity != null)
                            {
                                if (combinedField.IsUnique)
                                {
                                    combinedField.UniqueValue = barcodeEntity.Value;
                                }
                                else
                                {
                                    combinedField.Value = barcodeEntity.Value;
                                }
                            }
                            else
                            {
                                if (combinedField.IsUnique)
                                {
                                    combinedField.UniqueValue = (e as RichTextEntity).Value.Text;
                                }
                                else
                                {
                                    combinedField.Value = (e as RichTextEntity).Value.Text;
                                }
                            }

                            // The entries were stamped with this same label number, so unique
                            // entries match here without the +1 offset the manual refreshes use.
                            string parsedManualEntry = ParseCombinedFields(
                                        editorSurface,
                                        combinedFields,
                                        e,
                                        currentLabel.LabelNumber);

                            // A barcode target gets the joined string, then only the
                            // human-readable entities in the current label content are refreshed
                            // and redrawn.
                            if (entity is BarcodeEntity)
                            {
                                BarcodeEntity barcode = entity as BarcodeEntity;
                                BarcodeLayoutHelper.ApplyCombinedFieldBarcodeValue(
                                    barcode,
                                    parsedManualEntry,
                                    validDensityValuesCache);

                                var updatedEntities =
                                    BarcodeHumanReadableEntitiesHelper.UpdateValueForHumanReadableEntitiesInCurrentLabelContent(
                                        barcode);

                                editorSurface.UpdateShapes(updatedEntities);
                            }
                            else
                            {
                                // A rich text target gets the string and is auto-fitted when it
                                // has AutoFit set. Targets of any other type are left unchanged.
                                RichTextEntity entityToUpdate = entity as RichTextEntity;
                                if (entityToUpdate != null)
                                {
                                    SetRichTextValue(entityToUpdate, parsedManualEntry);
                                    if (entityToUpdate.AutoFit)
                                    {
                                        var renderer = new RichTextRenderer();
                                        renderer.AutoFitTextToBounds(
                                            entityToUpdate,
                                            new Size(
                                                entityToUpdate.Width.InchesToDots(),
                                                entityToUpdate.Height.InchesToDots()));
                                    }
                                }
                            }
                        }

                        // The target is redrawn once for each source entity, after all of that
                        // source's entries have been applied.
                        editorSurface.UpdateShapes(new List<EntityBase> { entity });
                    }
                }
            }
        }

        /// <summary>
        /// Determines whether the bindable entity has a data scheme set to combine fields tool, and is a combined field.
        /// </summary>
        /// <param name="editorSurface">The editor surface or source of combine field.</param>
        /// <param name="entity">The entity to check.</param>
        /// <returns>Returns true if the bindable entity has a data scheme set to combine fields tool, ortherwise false.</returns>
        public static bool IsCombinedField(this EditorSurface editorSurface, IDataBoundEntity entity)
        {
            if (entity == null)
            {
                return false;
            }

            // The scheme is looked up by the entity's DataSchemeId. The result is true only when a
            // scheme exists and its EditorId is the combine-fields constant.
            UdfDataScheme scheme = editorSurface.LabelDesign.GetDataScheme(entity.DataSchemeId);

            if (scheme != null)
            {
                if (scheme.EditorId == ApplicationConstants.COMBINE_FIELDS_TOOL)
                {
                    return true;
                }
            }

            return false;
        }
        /// <summary>
        /// Parses the combine fields.
        /// </summary>
        /// <param name="editorSurface">The editor surface or source of combine field.</param>
        /// <param name="combineFields">List of combine fields to be parsed</param>
        /// <param name="entityBase">The entity the combine fields are parsed for.</param>
        /// <param name="labelNumber">The label number used to pick unique values.</param>
        /// <returns>A string containing all combine fields parsed. Returns empty string if no combine fields are found.</returns>
        private static string ParseCombinedFields(
            this EditorSurface editorSurface,
            SerializedCombinedFields combineFields,
            EntityBase entityBase,
            int labelNumber = 0)
        {
            // Entries are appended in list order with no separator. An empty list gives an empty
            // string.
            StringBuilder parsedCombinedFieldMessage = new StringBuilder();
            foreach (var combineField in combineFields)
            {
                // An entry is skipped when the entity comes from a template, the entry's Value
                // still equals its Description (ignoring case), and the entity is not a
                // placeholder or pick-list entity.
                if (entityBase.TemplateObjectId != Guid.Empty
                    && string.Equals(combineField.Description, combineField.Value, StringComparison.InvariantCultureIgnoreCase)
                    && !entityBase.IsPlaceholderOrHasPickList())
                {
                    continue;
                }

                // A unique entry gives its UniqueValue only on its own label and only when that
                // value is not blank. Otherwise its Value is appended. For example, entries "A-",
                // unique "7" on label 2, and "-Z" give "A-7-Z" on label 2, and on other labels the
                // middle entry's Value is used.
                if (combineField.IsUnique && combineField.LabelNumber == labelNumber
                    && !string.IsNullOrWhiteSpace(combineField.UniqueValue))
                {
                    parsedCombinedFieldMessage.Append(combineField.UniqueValue);
                    continue;
                }

                parsedCombinedFieldMessage.Append(combineField.Value);
            }

            return parsedCombinedFieldMessage.ToString();
        }

        /// <summary>
        /// Gets the hint or object name text value for the Manual Enty Text Tool.
        /// Hint has the higher priority.
        /// </summary>
        /// <param name="editorSurface">The editor surface or source of combine field.</param>
        /// <param name="entityBase">The entity being queried.</param>
        /// <returns>Returns the Hint text or Object name. Returns Empty String if nothing is found.</returns>
        public static string GetHintOrObjectNameText(
            this EditorSurface editorSurface,
            EntityWithDynamicProperties entityBase)
        {
            // The template prompt wins. If it is blank, a non-blank Name is used next, and then
            // the first item in the Value of the first pick-list entry. If all are blank, the
            // prompt is returned as fetched.
            string templatePrompt = TemplateObjectHelper.GetTemplatePrompt(entityBase);
            var pickList = TemplateObjectHelper.GetPickList(entityBase);

            if (string.IsNullOrWhiteSpace(TemplateObjectHelper.GetTemplatePrompt(entityBase)) && !string.IsNullOrWhiteSpace(entityBase?.Name))
            {
                templatePrompt = entityBase.Name;
            }
            else if (string.IsNullOrWhiteSpace(TemplateObjectHelper.GetTemplatePrompt(entityBase)) && pickList.Any())
            {
                templatePrompt = pickList.FirstOrDefault().Value?.FirstOrDefault();
            }

            return templatePrompt;
        }

        /// <summary>
        /// Sets the unique value for combined fields that use the child entity, so that it updates tits unique values in combine fields list.
        /// This will be helpful when saving a template, the unique value will be applied to the new generated templates.
        /// </summary>
        /// <param name="combineFields">List of combine fields to be parsed</param>
        /// <param name="templateObjectId">The Template Object Id</param>
        /// <param name="entityBase">The data entity</param>
        /// <param name="labelNumber"> Label Number where data entity resides </param>
        public static void SetUniqueValueForCombinedFields(SerializedCombinedFields combineFields, Guid templateObjectId, EntityBase entityBase, int labelNumber)
        {
            // Only entries keyed by templateObjectId are changed. The Where is evaluated lazily
            // when the branch below loops over it.
            IEnumerable<SerializedCombinedField> combinedFields = combineFields.Where(s => s.LabelEntityId == templateObjectId);

            // For a barcode, its IsUnique, Value and the label number are copied into each entry.
            // For rich text, the Text is copied instead. Any other entity type leaves the entries
            // unchanged.
            var entities = entityBase as BarcodeEntity;
            if (entities != null)
            {
                foreach (var combinedField in combinedFields)
                {
                    combinedField.IsUnique = entities.IsUnique;
                    combinedField.UniqueValue = entities.Value;
                    combinedField.LabelNumber = labelNumber;
                }
            }
            else
            {
                var richTextEntities = entityBase as RichTextEntity;
                if (richTextEntities != null)
                {
                    foreach (var combinedField in combinedFields)
                    {
                        combinedField.IsUnique = richTextEntities.IsUnique;
                        combinedField.UniqueValue = richTextEntities.Value.Text;
                        combinedField.LabelNumber = labelNumber;
                    }
                }
            }
        }

        /// <summary>
        /// Determines whether the label contains a bindable entity
        /// </summary>
        /// <param name="editorSurface">The editor surface or source of combine field.</param>
        /// <returns>Returns true if the label contains a bindable entity, otherwise false.</returns>
        public static bool LabelContainsCombinedFields(this EditorSurface editorSurface)
        {
            // The result is true when any data scheme has a MultiSchemeAdapter, whatever its
            // EditorId.
            List<UdfDataScheme> multiSchemes =
                editorSurface.LabelDesign.GetDataSchemes(x => x.DataAdapter is MultiSchemeAdapter).ToList();

            if (multiSchemes != null && multiSchemes.Any())
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Updates the combined field template entity.
        /// </summary>
        /// <param name="editorSurface">The editor surface or source of combine field.</param>
        /// <param name="templateEntity">The template entity</param>
        /// <param name="validDensityValuesCache">
        ///     Stores a cache of each barcodes valid density readings stored in a dictionary.
        /// </param>
        private static void UpdateCombinedFieldTemplateEntity(
            this EditorSurface editorSurface,
            EntityBase templateEntity,
            IDictionary<Tuple<int, BarcodeType>, double[]> validDensityValuesCache = null)
        {
            // Spreads a barcode or rich text template value to its copies. The copies are the
            // top-level entities of all regions whose TemplateObjectId equals the template's ID
            // and which are not unique; unlike UpdateRichTextTemplateEntities, data-bound copies
            // are included.
            Design design = editorSurface.LabelDesign;

            var templateBarcode = templateEntity as BarcodeEntity;
            var templateRichText = templateEntity as RichTextEntity;

            foreach (Region region in design.Regions)
            {
                for (int i = 0; i < region.LabelEntities.Count; i++)
                {
                    EntityBase currentEntity = region.LabelEntities[i];
                    // When the template is not a barcode, templateBarcode?.ID is null, and
                    // comparing a Guid with a null Guid? gives false. As a result only the branch
                    // for the template's own type can match.
                    if (currentEntity.TemplateObjectId == templateBarcode?.ID && currentEntity is BarcodeEntity &&
                        !((BarcodeEntity)currentEntity).IsUnique)
                    {
                        // A barcode copy gets the template value through the layout helper with
                        // the caller's density cache, then its human-readable entities are
                        // refreshed.
                        BarcodeLayoutHelper.ApplyCombinedFieldBarcodeValue(
                            (BarcodeEntity)currentEntity,
                            templateBarcode.Value,
                            validDensityValuesCache);

                        currentEntity.TemplateObjectId = templateBarcode.ID;

                        // Need to update human readable text on all mirrored linked entities
                        BarcodeHumanReadableEntitiesHelper.UpdateValueForHumanReadableEntities(
                            (BarcodeEntity)currentEntity);
                    }

                    if (currentEntity.TemplateObjectId == templateRichText?.ID && currentEntity is RichTextEntity &&
                             !((RichTextEntity)currentEntity).IsUnique)
                    {
                        ((RichTextEntity)region.LabelEntities[i]).Value = templateRichText.Value.Clone();
                        // A rich text copy receives the result of Clone() on the template value.
                        currentEntity.TemplateObjectId = templateRichText.ID;
                    }

                    // UpdateShapes runs for every top-level entity visited, matched or not. For
                    // example, two regions of five entities each give ten calls.
                    editorSurface.UpdateShapes(new List<EntityBase> { currentEntity });
                }
            }
        }

        /// <summary>
        /// Update HumanReadable text.
        /// </summary>
        /// <param name="editorSurface">The editor surface or source of combine field.</param>
        /// <param name="barcode">The barcode to update from.</param>
        public static void UpdateHumanReadableText(EditorSurface editorSurface, BarcodeEntity barcode)
        {
            // Nothing happens for a barcode without human-readable entities. A redraw runs only
            // when the update returns at least one entity.
            if (barcode.HasHumanReadableEntities())
            {
                // Need to update human readable text on all mirrored linked entities
                var updatedEntities = BarcodeHumanReadableEntitiesHelper.UpdateValueForHumanReadableEntities(
                    barcode);

                if (updatedEntities != null && updatedEntities.Any())
                {
                    editorSurface.UpdateShapes(updatedEntities);
                }
            }
        }

        /// <summary>
        /// Checks whether the combined field scheme contains an advanced import scheme.
        /// </summary>
        /// <param name="editorSurface">The editor surface or source of combine field.</param>
        /// <param name="dataBoundEntity"> The data bound entity where data scheme is a combine field </param>
        /// <returns>A boolean true if the scheme  is advance import.</returns>
        private static bool CheckIfChildSchemeIsAdvanceImport(EditorSurface editorSurface, IDataBoundEntity dataBoundEntity)
        {
            // A null entity, a missing scheme, or an adapter that is not a MultiSchemeAdapter with
            // sub-schemes gives false. The result is true when a sub-scheme's EditorId is
            // "AdvancedImport".
            if (dataBoundEntity == null)
            {
                return false;
            }

            UdfDataScheme scheme = editorSurface.LabelDesign.GetDataScheme(dataBoundEntity.DataSchemeId);
            if (scheme == null)
            {
                return false;
            }

            var multiSchemeAdapter = scheme.DataAdapter as MultiSchemeAdapter;
            if (multiSchemeAdapter != null && multiSchemeAdapter.Schemes.Any())
            {
                if (multiSchemeAdapter.Schemes.Any(s => s.EditorId == "AdvancedImport"))
                { 
                    return true; 
                }
            }

            return false;
        }


        /// <summary>
        ///  Set the value of a rich text entity with its combined string value
        /// </summary>
        /// <param name="richTextEntity">The rich text entity to update</param>
        /// <param name="combinedFieldString">The new rich text string value</param>
        private static void SetRichTextValue(RichTextEntity richTextEntity, string combinedFieldString)
        {
            // A null entity is ignored, so callers may pass the result of an as-cast.
            if (richTextEntity == null)
            {
                return;
            }

            // The new document carries only the text. The entity's properties are saved before it
            // is assigned and put back after.
            var newRichTextDocument = new RichTextDocument
            {
                Text = combinedFieldString
            };

            // Save/Apply properties to be ensure that SideIndex is applied.
            var propStorage = new PropertiesStorage();
            // LoadFrom must run before the new document is assigned so it captures the entity's
            // existing properties. ApplyTo must run after it so those properties are restored onto
            // the entity that now holds the new document.
            propStorage.LoadFrom(richTextEntity);
            richTextEntity.Value = newRichTextDocument;
            propStorage.ApplyTo(richTextEntity);
        }
    }
}
