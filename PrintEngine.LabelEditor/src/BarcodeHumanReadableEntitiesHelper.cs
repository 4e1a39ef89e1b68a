/*
 * Keeps the free human-readable (HRI) rich-text entities that belong to barcodes in step with the
 * barcode data on a label design. A barcode names its free texts by ID in HumanReadableEntities,
 * and that ID list is the only link between them. The methods here create those texts when the
 * barcode's location is Forced and fill them with text. They auto-fit the text with a font-size
 * floor for GS1 barcodes, remove the texts with undo items, and rebuild the ID links after paste,
 * template expansion or a surface swap. Display text comes from CreateTextRenderer and then
 * GetHumanReadableTextToDisplay, which tries GS1 formatting first and falls back to the barcode
 * encoder plus a mask. Creation must come after the location is set to Forced, because
 * CreateFreeHumanReadableText refuses any other location.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using PrintEngine.BarcodeLibrary;
using PrintEngine.BarcodeLibrary.Renderer;
using PrintEngine.BuildUDF;
using PrintEngine.Common.Framework.Extensions;
using PrintEngine.LabelEditor.CommandHistory;
using PrintEngine.LabelProperties;
using PrintEngine.Logging;
using PrintEngine.Renderers;
using PrintEngine.UDF;
using PrintEngine.UDF.Databinding;
using BarcodeProperties = PrintEngine.LabelProperties.BarcodeProperties;

namespace PrintEngine.LabelEditor
{
    public static class BarcodeHumanReadableEntitiesHelper
    {
        /// <summary>
        /// Placeholder character that CreateFormattedText measures when the barcode gives no
        /// display text. A new free text entity therefore still gets a nonzero width and height
        /// from the measurement.
        /// </summary>
        private static readonly char GOOD_SHAPE_CHAR_FOR_RICHTEXT_SIZE = 'W';
        /// <summary>
        /// Floor for free GS1 HRI font sizes, in dots: 4 points passed through PointsToDots.
        /// IsAtOrBelowMinimumHriFontSize compares against it, and EnforceMinimumHriFontSize writes
        /// it into every font level below it.
        /// </summary>
        private static readonly double MIN_HRI_TEXT_FONT_SIZE = 4d.PointsToDots();

        /// <summary>
        /// Computes the display text once and writes it into every free HRI entity of this barcode
        /// and of its object copies. Each entity then gets layout rules, vertical text and
        /// auto-fit. It returns every entity it touched, or an empty list when the barcode has no
        /// HRI links, so callers can redraw the matching shapes.
        /// </summary>
        public static IEnumerable<RichTextEntity> UpdateValueForHumanReadableEntities(this BarcodeEntity barcodeEntity)
        {
            List<RichTextEntity> listHumanReadableEntities = new List<RichTextEntity>();

            if(barcodeEntity.HasHumanReadableEntities() == false)
            {
                return listHumanReadableEntities;
            }

            // GetHumanReadableTextToDisplay returns an empty string when this renderer or the
            // barcode is null, or when adjusting or encoding the data throws.
            TextRenderer textRenderer = CreateTextRenderer(barcodeEntity);

            // The text is built from this barcode only, so the copies' entities collected below
            // receive this barcode's text rather than one built from their own values.
            string text = GetHumanReadableTextToDisplay(barcodeEntity, textRenderer);

            //Update referencial HumanReadableEntities
            List<RichTextEntity> listEntities = barcodeEntity.GetAllHumanReadableEntities() as List<RichTextEntity>;

            //Get Object copies for HumanReadableEntities
            IEnumerable<EntityBase> copies = barcodeEntity.GetRelatedEntities();
            // Object copies own separate HRI entities. Their lists are appended to listEntities so
            // that one loop updates the source's and the copies' texts alike.
            if(copies != null && copies.Any())
            {
                //Grab all entities
                foreach(BarcodeEntity copiedBarcodeEntity in copies.OfType<BarcodeEntity>())
                {
                    listEntities.AddRange(copiedBarcodeEntity.GetAllHumanReadableEntities());
                }
            }
            // The text renderer is looked up on the first entity that reaches the resize step,
            // then reused for later entities in the loop.
            ITextRenderer renderer = null;

            foreach(RichTextEntity humanReadableEntity in listEntities)
            {
                // Layout rules run before the text and the fit, so wrap, AutoFit and
                // DisableMultiLine already match the barcode type. For GS1 barcodes this turns
                // AutoFit on, so the branch below always runs for them.
                ApplyFreeHumanReadableLayoutRules(barcodeEntity, humanReadableEntity);

                // Vertical entities first get the plain text. VerticalizeText then produces a new
                // document from it, which replaces Value.
                humanReadableEntity.Value.Text = text;
                if(humanReadableEntity.IsVerticalInputEnabled)
                    humanReadableEntity.Value = humanReadableEntity.Value.VerticalizeText();

                // For GS1 free HRI, the font is first raised to the floor. If the smallest size
                // was already at or below the floor before raising, fitting is skipped and only
                // the metrics are refreshed. For example, a run below MIN_HRI_TEXT_FONT_SIZE makes
                // isAlreadyAtMinFontSize true: all sizes are raised and the else branch re-syncs
                // bounds. Non-GS1 entities always go through fitting.
                if(humanReadableEntity.AutoFit)
                {
                    bool isGs1FreeHumanReadableText = barcodeEntity.ShouldEnforceGs1FreeHriMinFontSize();
                    // This can only be true for GS1 free HRI, because the && stops before the size
                    // check for every other barcode.
                    bool isAlreadyAtMinFontSize = isGs1FreeHumanReadableText && humanReadableEntity.IsAtOrBelowMinimumHriFontSize();

                    if(isGs1FreeHumanReadableText)
                    {
                        humanReadableEntity.EnforceMinimumHriFontSize();
                    }

                    if(!isAlreadyAtMinFontSize)
                    {
                        // The lookup gives null when the factory returns something that is not an
                        // ITextRenderer. In that case GS1 entities still get their metrics
                        // re-synced in the else-if below, and other entities are left as they are.
                        renderer = renderer ?? RendererFactory.GetRenderer(humanReadableEntity.TypeId) as ITextRenderer;
                        // The fit target is the entity's current box, with Width and Height
                        // converted from inches to dots.
                        System.Windows.Size textSize = new System.Windows.Size(humanReadableEntity.Width.InchesToDots(),
                            humanReadableEntity.Height.InchesToDots());

                        if(renderer != null)
                        {
                            renderer.AutoFitTextToBounds(humanReadableEntity, textSize);

                            // EnforceMinimumHriFontSize only ever raises sizes, so running it
                            // after the fit brings back up any size the fit set below the floor.
                            if(isGs1FreeHumanReadableText)
                            {
                                //AutoFitTextToBounds writes font size directly without updating the
                                //entity's internal metrics cache, so explicitly re-sync Width/Height.
                                humanReadableEntity.EnforceMinimumHriFontSize();
                                CommonTextHelper.UpdateTextEntityMetrics(humanReadableEntity);
                            }
                        }
                        else if(isGs1FreeHumanReadableText)
                        {
                            CommonTextHelper.UpdateTextEntityMetrics(humanReadableEntity);
                        }
                    }
                    else
                    {
                        //RichTextRenderer reads physical dimensions from Value.Bounds.Width/Height
                        //during rendering even when DisableMultiLine is true, so these MUST be
                        //updated even when the font-resize step is skipped. Stale bounds from a
                        //previous high-quality-print cice cause the HRI label to render at the
                        //wrong vertical size (usually appearing square instead of a wide strip).
                        CommonTextHelper.UpdateTextEntityMetrics(humanReadableEntity);
                    }
                }

                // Entities with AutoFit off are returned too; they received only the layout rules
                // and the new text.
                listHumanReadableEntities.Add(humanReadableEntity);
            }
            return listHumanReadableEntities;
        }

        /// <summary>
        /// Updates a single HRI entity: the first of this barcode's own entities whose label
        /// contents match the barcode's contents. Object copies are not visited, and no renderer is
        /// cached across entities. The returned list holds zero or one entity.
        /// </summary>
        public static IEnumerable<RichTextEntity> UpdateValueForHumanReadableEntitiesInCurrentLabelContent(this BarcodeEntity barcodeEntity)
        {
            List<RichTextEntity> listHumanReadableEntities = new List<RichTextEntity>();

            if(barcodeEntity.HasHumanReadableEntities() == false)
            {
                return listHumanReadableEntities;
            }

            TextRenderer textRenderer = CreateTextRenderer(barcodeEntity);

            string text = GetHumanReadableTextToDisplay(barcodeEntity, textRenderer);

            //Update referencial HumanReadableEntities
            IEnumerable<RichTextEntity> humanReadableEntities = barcodeEntity.GetAllHumanReadableEntities();
            if(humanReadableEntities.Count() > 0)
            {
                IEnumerable<LabelContent> barcodeLabelContents = barcodeEntity.Contents;

                // Match rule: the same number of contents, and no content of the entity missing
                // from the barcode's. With barcode contents {A,B}, an entity on {B,A} matches. One
                // on {A} fails the count, and one on {A,C} fails the Except check.
                RichTextEntity humanReadableEntity = humanReadableEntities.Where(
                        he => he.Contents.Count() == barcodeLabelContents.Count() &&
                              !he.Contents.Except(barcodeEntity.Contents).Any()
                    )
                    .FirstOrDefault();

                if(humanReadableEntity != null)
                {
                    // Same order as the loop in the first variant: layout rules, then the text,
                    // then vertical conversion, then the fit.
                    ApplyFreeHumanReadableLayoutRules(barcodeEntity, humanReadableEntity);

                    humanReadableEntity.Value.Text = text;

                    if(humanReadableEntity.IsVerticalInputEnabled)
                        humanReadableEntity.Value = humanReadableEntity.Value.VerticalizeText();

                    if(humanReadableEntity.AutoFit)
                    {
                        bool isGs1FreeHumanReadableText = barcodeEntity.ShouldEnforceGs1FreeHriMinFontSize();
                        bool isAlreadyAtMinFontSize = isGs1FreeHumanReadableText && humanReadableEntity.IsAtOrBelowMinimumHriFontSize();

                        if(isGs1FreeHumanReadableText)
                        {
                            humanReadableEntity.EnforceMinimumHriFontSize();
                        }

                        if(!isAlreadyAtMinFontSize)
                        {
                            // In this variant a renderer lookup that fails skips the fit, and
                            // there is no metrics re-sync for GS1 entities on that path.
                            if(RendererFactory.GetRenderer(humanReadableEntity.TypeId) is ITextRenderer renderer)
                            {
                                System.Windows.Size textSize = new System.Windows.Size(humanReadableEntity.Width.InchesToDots(),
                                    humanReadableEntity.Height.InchesToDots());
                                renderer.AutoFitTextToBounds(humanReadableEntity, textSize);

                                if(isGs1FreeHumanReadableText)
                                {
                                    //AutoFitTextToBounds writes font size directly without updating the
                                    //entity's internal metrics cache, so explicitly re-sync Width/Height.
                                    humanReadableEntity.EnforceMinimumHriFontSize();
                                    CommonTextHelper.UpdateTextEntityMetrics(humanReadableEntity);
                                }
                            }
                        }
                        else
                        {
                            //Already at min font size - text did not change, renderer still reads
                            //Value.Bounds.Width/Height which may be stale, so just resync metrics.
                            CommonTextHelper.UpdateTextEntityMetrics(humanReadableEntity);
                        }
                    }

                    listHumanReadableEntities.Add(humanReadableEntity);
                }
            }

            return listHumanReadableEntities;
        }

        /// <summary>
        /// True only for a non-null barcode whose HRI is placed as free text (Forced) and whose
        /// type is a GS1 type. This is the condition that switches on the font-size floor in both
        /// update variants.
        /// </summary>
        public static bool ShouldEnforceGs1FreeHriMinFontSize(this BarcodeEntity barcodeEntity)
        {
            return barcodeEntity != null &&
                   barcodeEntity.HumanReadableLocation == PositionPoint.Forced &&
                   barcodeEntity.BarcodeType.IsGs1TypeBarcode();
        }

        /// <summary>
        /// Finds the owning barcode by scanning the text's own region. A text without a parent
        /// region, or one no barcode there lists, gives false.
        /// </summary>
        public static bool IsGs1FreeHumanReadableText(this RichTextEntity richTextEntity)
        {
            BarcodeEntity barcodeEntity = richTextEntity.GetAssociatedBarcodeEntity();
            return barcodeEntity != null && barcodeEntity.ShouldEnforceGs1FreeHriMinFontSize();
        }

        //Tolerance is intentionally tighter than the rounding noise that
        //SetFontToFreeText can introduce (e.g. 4.0005 from a float round-trip through
        //Pt → inches → points).
        public static bool IsAtOrBelowMinimumHriFontSize(this RichTextEntity richTextEntity)
        {
            // Takes the smallest size over the document, paragraph and run fonts, so a single
            // small run is enough to return true. A text with no fonts or no value gets
            // double.MaxValue from GetSmallestFontSize and returns false.
            return GetSmallestFontSize(richTextEntity) <= MIN_HRI_TEXT_FONT_SIZE + 0.001d;
        }

        /// <summary>
        /// Raises each font level (document, each paragraph, each run) that is below the floor to
        /// exactly the floor. Larger sizes and null fonts are left alone, and a null entity or
        /// value does nothing. Width and Height are not touched, which is why callers follow it
        /// with UpdateTextEntityMetrics.
        /// </summary>
        public static void EnforceMinimumHriFontSize(this RichTextEntity richTextEntity)
        {
            if(richTextEntity?.Value == null)
            {
                return;
            }

            double minFontSize = MIN_HRI_TEXT_FONT_SIZE;
            if(richTextEntity.Value.Font != null && richTextEntity.Value.Font.Size < minFontSize)
            {
                richTextEntity.Value.Font.Size = minFontSize;
            }

            foreach(RichTextParagraph paragraph in richTextEntity.Value.Paragraphs)
            {
                if(paragraph.Font != null && paragraph.Font.Size < minFontSize)
                {
                    paragraph.Font.Size = minFontSize;
                }

                foreach(RichTextRun run in paragraph.Runs)
                {
                    if(run.Font != null && run.Font.Size < minFontSize)
                    {
                        run.Font.Size = minFontSize;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first barcode in the same region whose HumanReadableEntities contains this
        /// text's ID. Barcodes in other regions are not searched, and a text without a region gives
        /// null.
        /// </summary>
        public static BarcodeEntity GetAssociatedBarcodeEntity(this RichTextEntity richTextEntity)
        {
            if(richTextEntity?.ParentRegion == null)
            {
                return null;
            }

            return richTextEntity.ParentRegion.LabelEntities.OfType<BarcodeEntity>().FirstOrDefault(barcode => barcode.HumanReadableEntities.Contains(richTextEntity.ID));
        }

        /// <summary>
        /// Overload for data-bound entities. It forwards to the barcode variant, which includes
        /// object copies, and returns an empty list for anything that is not a barcode.
        /// </summary>
        public static IEnumerable<RichTextEntity> UpdateValueForHumanReadableEntities(this IDataBoundEntity dataBoundEntity)
        {
            IEnumerable<RichTextEntity> listHumanReadableEntities = new List<RichTextEntity>();
            BarcodeEntity barcodeEntity = dataBoundEntity as BarcodeEntity;

            if(barcodeEntity == null)
            {
                return listHumanReadableEntities;
            }

            listHumanReadableEntities = barcodeEntity.UpdateValueForHumanReadableEntities();
            return listHumanReadableEntities;
        }

        /// <summary>
        /// Same forwarding as the data-bound overload, for any entity base; a non-barcode gives an
        /// empty list.
        /// </summary>
        public static IEnumerable<RichTextEntity> UpdateValueForHumanReadableEntities(this EntityBase entityBase)
        {
            IEnumerable<RichTextEntity> listHumanReadableEntities = new List<RichTextEntity>();

            BarcodeEntity barcodeEntity = entityBase as BarcodeEntity;

            if(barcodeEntity == null)
            {
                return listHumanReadableEntities;
            }

            listHumanReadableEntities = barcodeEntity.UpdateValueForHumanReadableEntities();
            return listHumanReadableEntities;
        }

        /// <summary>
        /// Refreshes the HRI text and then hands the changed entities to the surface so their
        /// shapes redraw. It does nothing without a surface, and skips UpdateShapes when no entity
        /// was updated.
        /// </summary>
        public static void UpdateValueForHumanReadableEntities(this BarcodeShape barcodeShape, EditorSurface editorSurface)
        {
            if(editorSurface == null)
            {
                return;
            }

            IEnumerable<RichTextEntity> listHumanReadableEntities = (barcodeShape.LabelEntity as BarcodeEntity).UpdateValueForHumanReadableEntities();

            if(listHumanReadableEntities.Count() > 0)
            {
                editorSurface.UpdateShapes(listHumanReadableEntities);
            }
        }

        /// <summary>
        /// Shape entry point: it unwraps the barcode entity and returns quietly when there is no
        /// surface or the shape is not a barcode.
        /// </summary>
        public static void AddFreeHumanReadableText(this BarcodeShape shape, EditorSurface editorSurface, PositionPoint oldPositionPoint)
        {
            if(editorSurface == null)
            {
                return;
            }

            BarcodeEntity barcodeEntity = shape.LabelEntity as BarcodeEntity;
            if(barcodeEntity == null)
            {
                return;
            }

            barcodeEntity.AddFreeHumanReadableText(editorSurface, oldPositionPoint);
        }

        /// <summary>
        /// Creates free HRI text using one of four strategies: linked barcode, object-copied
        /// barcode, unbound barcode, or barcode bound to a data scheme. Afterwards the texts this
        /// barcode lists get create-shape undo items, and the labels are written back to the UDF.
        /// CreateFreeHumanReadableText returns null for a barcode that already has HRI links or is
        /// not Forced, so those barcodes are passed over.
        /// </summary>
        public static void AddFreeHumanReadableText(this BarcodeEntity barcodeEntity, EditorSurface editorSurface, PositionPoint oldPositionPoint)
        {
            if(barcodeEntity == null)
            {
                return;
            }

            if(barcodeEntity.IsLinked())
            {
                // A linked barcode gets one entity, created on its first label. The same entity is
                // then added to every other label the barcode is on, instead of one entity being
                // created per label.
                LabelContent firstLabelContent = barcodeEntity.Contents.FirstOrDefault();
                if(firstLabelContent != null)
                {
                    barcodeEntity.CreateFreeHumanReadableText(firstLabelContent.LabelNumber, Guid.Empty, oldPositionPoint);

                    barcodeEntity.ReplicateHumanReadableEntitiesToBarcodeEntityLabels();
                }
            }
            else if(barcodeEntity.IsEntityObjectCopied())
            {
                //Get number of Object copies already created
                var sourceTemplateItems = ObjectCopiesHelper.GetRelatedEntities(editorSurface.LabelDesign, barcodeEntity);
                var regions = editorSurface.Regions;
                Guid schemeId = Guid.Empty;

                // One set ID is shared by the originating barcode's HRI text and every copy's HRI
                // text, stamped as ObjectCopiedSetIdKey. The layout type read from the barcode is
                // stamped next to it, so the group can be recognised later.
                var objCopiedId = Guid.NewGuid();
                //Setup for this ie. originating Barcode
                var humanRead = barcodeEntity.Contents.FirstOrDefault();
                if(humanRead != null)
                {
                    // Object-copy HRI texts are created with an empty scheme ID; the set ID
                    // property, not the data scheme, ties them together.
                    var hr = (EntityWithDynamicProperties) barcodeEntity.CreateFreeHumanReadableText(humanRead.LabelNumber, schemeId, oldPositionPoint);
                    var objCopiedType = "";
                    barcodeEntity.GetObjectCopiedLayoutType(out objCopiedType);
                    if(hr != null)
                    {
                        hr.SetProperty("ObjectCopiedSetIdKey", objCopiedId.ToString());
                        hr.SetProperty("ObjectCopyLayoutType", objCopiedType.ToString());
                    }

                    //This is an OC layout so every copied one will get the propety settings AND they will all be the original true parent
                    foreach(var barcode in sourceTemplateItems.OfType<BarcodeEntity>())
                    {
                        var hrcontent = barcode.Contents.FirstOrDefault();
                        if(hrcontent != null)
                        {
                            hr = (EntityWithDynamicProperties) barcode.CreateFreeHumanReadableText(hrcontent.LabelNumber, schemeId, oldPositionPoint);
                            if(hr != null)
                            {
                                hr.SetProperty("ObjectCopiedSetIdKey", objCopiedId.ToString());
                                hr.SetProperty("ObjectCopyLayoutType", objCopiedType.ToString());
                            }
                        }
                    }
                }
            }
            else if(barcodeEntity.DataSchemeId.Equals(Guid.Empty))
            {
                //Place Free text ONLY on this barcode label content
                var humanRead = barcodeEntity.Contents.FirstOrDefault();
                if(humanRead != null)
                {
                    barcodeEntity.CreateFreeHumanReadableText(humanRead.LabelNumber, Guid.Empty, oldPositionPoint);
                }
            }
            else //Multi batch
            {
                // Every barcode in any region bound to the same data scheme gets its own HRI text
                // on its first label. All of them carry one fresh scheme ID rather than the
                // barcode's data scheme ID.
                Guid newSchemeToTie = Guid.NewGuid();
                var schemeId = barcodeEntity.DataSchemeId;
                foreach(var region in editorSurface.Regions)
                {
                    // ToList takes a snapshot of the matching barcodes before any new entity is
                    // added to the region.
                    foreach(var barcode in region.LabelEntities.OfType<BarcodeEntity>().Where(en => en.DataSchemeId.Equals(schemeId)).ToList())
                    {
                        if(barcode != null)
                        {
                            var humanRead = barcode.Contents.FirstOrDefault();
                            if(humanRead != null)
                            {
                                barcode.CreateFreeHumanReadableText(humanRead.LabelNumber, newSchemeToTie, oldPositionPoint);
                            }
                        }
                    }
                }
            }

            // Undo items are pushed only for the texts this barcode lists. This runs after every
            // branch, including those where creation returned null, in which case the barcode's
            // existing links are what gets recorded.
            AddFreeHumanReadableEntitiesToUndoStack(barcodeEntity, editorSurface);
            editorSurface.UpdateLabelsToUdf();
        }

        /// <summary>
        /// Default overload: the new entity is also added to the region on the given label.
        /// </summary>
        public static EntityBase CreateFreeHumanReadableText(this BarcodeEntity barcodeEntity, int labelNumber, Guid schemeId, PositionPoint oldPositionPoint)
        {
            return CreateFreeHumanReadableText(barcodeEntity, labelNumber, schemeId, true, oldPositionPoint);
        }

        /// <summary>
        /// Returns null without creating anything when the barcode is null, already links any HRI
        /// text, is not Forced, or no formatted text can be built. On success the entity is linked
        /// into HumanReadableEntities and optionally added to the region. It is then filled with
        /// the real text and fitted through the object-copy-aware update.
        /// </summary>
        public static EntityBase CreateFreeHumanReadableText(this BarcodeEntity barcodeEntity, int labelNumber, Guid schemeId, bool isIncludeInRegion, PositionPoint oldPositionPoint)
        {
            if(barcodeEntity == null)
            {
                return null;
            }

            // Only one creation per barcode: a second call after a successful one returns null
            // because the link list is no longer empty.
            if(barcodeEntity.HumanReadableEntities.Count > 0)
            {
                return null;
            }

            if(!barcodeEntity.HumanReadableLocation.Equals(PositionPoint.Forced))
            {
                return null;
            }

            TextRenderer textRenderer = CreateTextRenderer(barcodeEntity);

            if(textRenderer == null)
            {
                return null;
            }

            // The measured text sets the new entity's starting size. The real display text, which
            // may be GS1 formatted, is written later by the update call.
            FormattedText formattedText = CreateFormattedText(barcodeEntity, textRenderer);
            if(formattedText == null)
            {
                return null;
            }

            EntityBase humanReadableEntity = CreateFreeTextEntity(barcodeEntity, formattedText, labelNumber, schemeId, isIncludeInRegion, oldPositionPoint);

            // Runs after the entity has been linked, so the update pass finds it through the
            // barcode's ID list.
            barcodeEntity.UpdateValueForHumanReadableEntities();

            return humanReadableEntity;
        }

        /// <summary>
        /// Collects the linked HRI texts of every barcode in the list. Non-barcode entries are
        /// ignored, and null input or input with no barcodes gives an empty list.
        /// </summary>
        public static List<EntityBase> GetHumanReadableTextAssociatedToEntityList(List<EntityBase> entityBaseList)
        {
            List<EntityBase> HRtextEntities = new List<EntityBase>();

            if(entityBaseList == null)
            {
                return HRtextEntities;
            }

            List<BarcodeEntity> barcodes = entityBaseList.OfType<BarcodeEntity>().ToList();

            if(barcodes.Count == 0)
            {
                return HRtextEntities;
            }

            foreach(var barcode in barcodes)
            {
                if(barcode.HasHumanReadableEntities())
                {
                    var humanReadableEntities = barcode.GetAllHumanReadableEntities();

                    HRtextEntities.AddRange(humanReadableEntities);
                }
            }

            return HRtextEntities;
        }

        /// <summary>
        /// Removes the HRI texts of the shape's entity, passing this surface so that the removal
        /// pushes undo items.
        /// </summary>
        public static void RemoveHumanReadableText(this BarcodeShape barcodeShape, EditorSurface editorSurface)
        {
            RemoveFreeHumanReadableEntities(barcodeShape.LabelEntity, editorSurface);
        }

        /// <summary>
        /// Removal without a surface: regions come from the entity's own design and no undo items
        /// are pushed. The statically typed barcode selects the single-barcode overload, so other
        /// barcodes in a data scheme are not touched.
        /// </summary>
        public static void RemoveHumanReadableText(this IDataBoundEntity dataBoundEntity)
        {
            BarcodeEntity barcodeEntity = dataBoundEntity as BarcodeEntity;

            if(barcodeEntity == null)
            {
                return;
            }

            RemoveFreeHumanReadableEntities(barcodeEntity, null);
        }

        /// <summary>
        /// Deletes every linked HRI text from each label it is on, then clears the barcode's ID
        /// list. If any deletion throws, hasUndoItem is set and both the list-change undo item and
        /// the clearing are skipped. Texts deleted before the failure keep their delete undo items.
        /// </summary>
        public static void RemoveFreeHumanReadableEntities(this BarcodeEntity barcodeEntity, EditorSurface editorSurface)
        {
            if(!barcodeEntity.HasHumanReadableEntities())
            {
                return;
            }

            bool hasUndoItem = false;
            try
            {
                foreach(RichTextEntity humanReadableEntity in barcodeEntity.GetAllHumanReadableEntities())
                {
                    RemoveEntityFromLabel(editorSurface, humanReadableEntity);
                }
            }
            catch
            {
                hasUndoItem = true;
            }
            finally
            {
                if(!hasUndoItem)
                {
                    if(editorSurface != null)
                    {
                        // Records the change from the current ID list to an empty one. It is
                        // pushed after the per-label delete items and before the list is cleared.
                        BarcodeHumanReadableEntitiesChangedHistoryItem barcodeHumanReadableEntitiesChangedHistoryItem = new BarcodeHumanReadableEntitiesChangedHistoryItem(barcodeEntity, barcodeEntity.HumanReadableEntities, new List<Guid>());

                        editorSurface.PushUndoItem(barcodeHumanReadableEntitiesChangedHistoryItem);
                    }

                    barcodeEntity.HumanReadableEntities.Clear();
                }
            }
        }

        /// <summary>
        /// Default: removal spreads to every barcode sharing the data scheme.
        /// </summary>
        public static void RemoveFreeHumanReadableEntities(this EntityBase entity, EditorSurface editorSurface)
        {
            RemoveFreeHumanReadableEntities(entity, editorSurface, true);
        }

        /// <summary>
        /// There are three cases. An object-copied barcode removes its own and its copies' HRI
        /// texts. An unbound barcode, or isRemoveAllInScheme false without copies, uses the
        /// single-barcode removal. A scheme-bound barcode with isRemoveAllInScheme true clears
        /// every barcode in the scheme across the surface's regions. Labels are written to the UDF
        /// at the end in every case.
        /// </summary>
        public static void RemoveFreeHumanReadableEntities(this EntityBase entity, EditorSurface editorSurface, bool isRemoveAllInScheme)
        {
            BarcodeEntity barcodeEntity = entity as BarcodeEntity;
            if(barcodeEntity == null)
            {
                return;
            }

            if(barcodeEntity.DataSchemeId.Equals(Guid.Empty) || !isRemoveAllInScheme)
            {
                if(barcodeEntity.IsEntityObjectCopied())
                {
                    // labelNumbers lists labels to keep: RemoveHRTextFromBarcodeEntity removes a
                    // text only from labels not in it. With isRemoveAllInScheme true the list is
                    // empty, every label goes and the ID lists are cleared. With false the
                    // barcode's own labels are spared and the links stay. For example, a barcode
                    // on {1,2} with a text on {1,2,3} loses the text only on label 3.
                    var labelNumbers = new List<int>();
                    var sourceBarcodeEntities = barcodeEntity.GetRelatedEntities().OfType<BarcodeEntity>();
                    if(!isRemoveAllInScheme)
                    {
                        labelNumbers = barcodeEntity.Contents.Select(c => c.LabelNumber).Distinct().ToList();
                    }

                    barcodeEntity.RemoveHRTextFromBarcodeEntity(editorSurface, labelNumbers);
                    foreach (var obj in sourceBarcodeEntities)
                    {
                        obj.RemoveHRTextFromBarcodeEntity(editorSurface, labelNumbers);
                        if (isRemoveAllInScheme) obj.HumanReadableEntities.Clear();
                    }
                    
                    if(isRemoveAllInScheme) barcodeEntity.HumanReadableEntities.Clear();
                    
                }
                else
                {
                    barcodeEntity.RemoveFreeHumanReadableEntities(editorSurface);
                }
                
            }
            else //Apply to all within scheme
            {
                // Every barcode in any region with this data scheme ID, including this one, goes
                // through the single-barcode removal and pushes its own undo items.
                var schemeId = barcodeEntity.DataSchemeId;
                foreach(var region in editorSurface.Regions)
                {
                    foreach(var barcode in region.LabelEntities.OfType<BarcodeEntity>().Where(en => en.DataSchemeId.Equals(schemeId)).ToList())
                    {
                        barcode.RemoveFreeHumanReadableEntities(editorSurface);
                    }
                }
            }

            editorSurface.UpdateLabelsToUdf();
        }

        /// <summary>
        /// True when the shape holds a rich text that a barcode in the text's own region lists;
        /// non-text shapes give false.
        /// </summary>
        public static bool IsHumanReadableText(this IShape shape)
        {
            RichTextEntity richTextEntity = shape.LabelEntity as RichTextEntity;

            if(richTextEntity == null)
            {
                return false;
            }

            return IsHumanReadableText(richTextEntity);
        }

        /// <summary>
        /// Only barcodes in the text's parent region are searched.
        /// </summary>
        public static bool IsHumanReadableText(this RichTextEntity richTextEntity)
        {
            var barcodeEntities = richTextEntity.ParentRegion.LabelEntities.OfType<BarcodeEntity>();
            return IsHumanReadableText(richTextEntity, barcodeEntities);
        }

        /// <summary>
        /// Same check against a caller-supplied barcode list, which lets callers search beyond the
        /// text's own region.
        /// </summary>
        public static bool IsHumanReadableText(this IShape shape, IEnumerable<BarcodeEntity> barcodeEntitiesList)
        {
            RichTextEntity richTextEntity = shape.LabelEntity as RichTextEntity;

            if(richTextEntity == null)
            {
                return false;
            }

            return IsHumanReadableText(richTextEntity, barcodeEntitiesList);
        }

        /// <summary>
        /// Applies the surface's default barcode properties to the HRI location, for the original
        /// label only. Other labels, non-barcodes or missing defaults leave the barcode unchanged,
        /// and a null default location keeps the barcode's own.
        /// </summary>
        public static void UpdateBarcodeEntityHumanReadableTextPosition(EditorControl editor, EntityBase entity, bool isOriginalLabel)
        {
            if(!isOriginalLabel)
            {
                return;
            }

            BarcodeEntity barcodeEntity = entity as BarcodeEntity;
            if(barcodeEntity == null)
            {
                return;
            }

            BarcodeProperties barcodeProperties = GetBarcodePropertiesDefault(editor);

            if(barcodeProperties == null)
            {
                return;
            }

            barcodeEntity.HumanReadableLocation = barcodeProperties.HumanReadableLocation ?? barcodeEntity.HumanReadableLocation;

            // For these five 2D types any location other than Forced becomes None, so they end up
            // with either free HRI text or none at all.
            if(barcodeEntity.BarcodeType == BarcodeType.QR || barcodeEntity.BarcodeType == BarcodeType.MaxiCode || barcodeEntity.BarcodeType == BarcodeType.PDF417 || barcodeEntity.BarcodeType == BarcodeType.MicroPDF417 ||
                barcodeEntity.BarcodeType == BarcodeType.Aztec)
            {
                if(barcodeEntity.HumanReadableLocation != PositionPoint.Forced)
                {
                    barcodeEntity.HumanReadableLocation = PositionPoint.None;
                }
            }
        }

        /// <summary>
        /// After a text is cloned, every barcode in the first region whose first linked ID is the
        /// original's is pointed at the clone. The whole list is replaced with the single clone ID.
        /// Only the first ID is compared, so a barcode that links the original at a later position
        /// is left as is.
        /// </summary>
        public static void UpdateBarcodeEntityWithHumanReadableText(EntityBase OriginalTextEntity, EntityBase clonedTextEntity, Region firstRegion)
        {
            foreach(BarcodeEntity barcodeEntity in firstRegion.LabelEntities.OfType<BarcodeEntity>().Where(c => c.HasHumanReadableEntities()))
            {
                if(barcodeEntity.HumanReadableEntities.FirstOrDefault() == OriginalTextEntity.ID)
                {
                    barcodeEntity.HumanReadableEntities.Clear();
                    barcodeEntity.HumanReadableEntities.Add(clonedTextEntity.ID);
                }
            }
        }

        /// <summary>
        /// True when any selected rich-text shape is linked by some barcode on the surface; both
        /// loops stop at the first hit.
        /// </summary>
        public static bool IsFreeTextSelected(EditorSurface surface)
        {
            bool isFreeTextSelected = false;
            var selectedRichTexts = surface.GetSelectedShapes()?.OfType<RichTextShape>().Select(s => s.LabelEntity.ID);
            foreach(Region region in surface.Regions)
            {
                foreach(List<Guid> textList in region.LabelEntities.OfType<BarcodeEntity>().Select(b => b.HumanReadableEntities))
                {
                    // Each check reassigns the flag, so the breaks are what keep a true from being
                    // overwritten by a later barcode's false.
                    isFreeTextSelected = selectedRichTexts.Any(t => textList.Contains(t));
                    if(isFreeTextSelected)
                    {
                        break;
                    }
                }

                if(isFreeTextSelected)
                {
                    break;
                }
            }

            return isFreeTextSelected;
        }

        /// <summary>
        /// Returns the Forced barcodes, across all surface regions, that link any rich text in the
        /// list. Non-text entries are ignored, and a barcode is added once even when it links
        /// several of them.
        /// </summary>
        public static IEnumerable<BarcodeEntity> GetBarcodeEntitiesAssociatedWithEntityList(EditorSurface editorSurface, List<EntityBase> entities)
        {
            List<BarcodeEntity> barcodeList = new List<BarcodeEntity>();

            if(editorSurface == null || entities == null || entities.Count.Equals(0))
            {
                return barcodeList;
            }

            // This query is deferred, so it is re-evaluated over entities for every Exists check
            // below.
            IEnumerable<Guid> selectedEntitiesGuids = entities.OfType<RichTextEntity>().Select(s => s.ID);

            foreach(Region region in editorSurface.Regions)
            {
                foreach(BarcodeEntity barcodeEntity in region.LabelEntities.OfType<BarcodeEntity>())
                {
                    if(barcodeEntity.HumanReadableLocation.Equals(PositionPoint.Forced))
                    {
                        if(barcodeEntity.HumanReadableEntities.Exists(t => selectedEntitiesGuids.Contains(t)))
                        {
                            barcodeList.Add(barcodeEntity);
                        }
                    }
                }
            }

            return barcodeList;
        }

        /// <summary>
        /// Switches each barcode's HRI location and drops its links to free text. When a surface is
        /// given, two undo items are pushed per barcode: the property change, and the HRI list
        /// change. The free text entities themselves are not removed here. Without a location (their
        /// free text was deleted) the barcodes are left with no human-readable text.
        /// </summary>
        public static void UpdateBarcodesTextPosition(EditorSurface editorSurface, List<BarcodeEntity> barcodes, PositionPoint positionPoint = PositionPoint.None)
        {
            if(barcodes == null)
            {
                return;
            }

            if(barcodes.Count.Equals(0))
            {
                return;
            }

            foreach(var barcode in barcodes)
            {
                // Both undo items are pushed before the barcode changes, so each captures the old
                // location and the old ID list. Without a surface the change is applied with no
                // history.
                if(editorSurface != null)
                {
                    Dictionary<EntityBase, IEntityProperties> oldPropertiesDic = new Dictionary<EntityBase, IEntityProperties>
                    {
                        {
                            barcode,
                            new BarcodeProperties
                            {
                                HumanReadableLocation = barcode.HumanReadableLocation
                            }
                        }
                    };

                    Dictionary<EntityBase, IEntityProperties> newPropertiesDic = new Dictionary<EntityBase, IEntityProperties>
                    {
                        {
                            barcode,
                            new BarcodeProperties
                            {
                                HumanReadableLocation = positionPoint
                            }
                        }
                    };

                    PropertiesChangedHistoryItem propertiesChangedHistoryItem = new PropertiesChangedHistoryItem(editorSurface, new[] {barcode}, oldPropertiesDic, newPropertiesDic);
                    editorSurface.PushUndoItem(propertiesChangedHistoryItem);

                    BarcodeHumanReadableEntitiesChangedHistoryItem barcodeHumanReadableEntitiesChangedHistoryItem = new BarcodeHumanReadableEntitiesChangedHistoryItem(barcode, barcode.HumanReadableEntities, new List<Guid>());

                    editorSurface.PushUndoItem(barcodeHumanReadableEntitiesChangedHistoryItem);
                }

                barcode.HumanReadableLocation = positionPoint;
                // A new list is assigned instead of clearing the old one, so the old list object,
                // handed to the history item above, still holds the previous IDs.
                barcode.HumanReadableEntities = new List<Guid>();
            }
        }

        /// <summary>
        /// Chooses prototypes to clone for this barcode's HRI texts. When there are several
        /// prototypes, the first RichTextEntity whose DataColumn equals the barcode's is cloned for
        /// each link. If nothing has been collected yet, the prototype with the linked ID is cloned
        /// instead. With two links and a matching column, both iterations add a clone of the same
        /// prototype, giving two entries.
        /// </summary>
        public static IEnumerable<EntityBase> GetHumanReadablePrototypeList(this EntityBase entityBase, IEnumerable<EntityBase> defaultHumanReadablePrototypes)
        {
            List<EntityBase> humanReadablePrototypeList = new List<EntityBase>();

            if(defaultHumanReadablePrototypes == null || !(entityBase is BarcodeEntity barcodeEntity))
            {
                return humanReadablePrototypeList;
            }

            foreach(var entityId in barcodeEntity.HumanReadableEntities)
            {
                // Count() enumerates the prototypes once per linked ID.
                if(defaultHumanReadablePrototypes.Count() > 1)
                {
                    int dataColumn = barcodeEntity.DataColumn;
                    RichTextEntity textEntity = defaultHumanReadablePrototypes.Cast<RichTextEntity>().FirstOrDefault(e => e.DataColumn == dataColumn);
                    if(textEntity != null)
                    {
                        humanReadablePrototypeList.Add(textEntity.Clone());
                    }
                }

                if(humanReadablePrototypeList.Count == 0)
                {
                    EntityBase hrEntity = defaultHumanReadablePrototypes.FirstOrDefault(prototype => prototype.ID == entityId);

                    if(hrEntity != null)
                    {
                        humanReadablePrototypeList.Add(hrEntity.Clone());
                    }
                }
            }

            return humanReadablePrototypeList;
        }

        /// <summary>
        /// Replaces the barcode's HRI links with fresh clones of the prototypes, placed on
        /// labelNumber in the barcode's region, then refreshes their text and fit. An empty
        /// prototype list returns before the clear, so the existing links stay.
        /// </summary>
        public static void AddHumanReadableEntitiesPrototypes(this EntityBase entityBase, IEnumerable<EntityBase> humanReadableEntityPrototypeList, int labelNumber,
            bool hasDefaultEntityProtoType = true)
        {
            if(!(entityBase is BarcodeEntity barcode))
            {
                return;
            }

            if(humanReadableEntityPrototypeList.Count() == 0)
            {
                return;
            }

            barcode.HumanReadableEntities.Clear();
            foreach(EntityBase entity in humanReadableEntityPrototypeList)
            {
                EntityBase clonedEntity = entity.Clone();

                if(!hasDefaultEntityProtoType)
                {
                    // Without a default prototype, each clone is moved to the barcode's left edge,
                    // directly below it (Y plus the barcode height).
                    clonedEntity.Position = new Point(entityBase.Position.X, entityBase.Position.Y + entityBase.Height);
                }

                entityBase.ParentRegion.AddLabelEntity(clonedEntity, labelNumber);
                barcode.HumanReadableEntities.Add(clonedEntity.ID);
            }

            barcode.UpdateValueForHumanReadableEntities();
        }

        /// <summary>
        /// Sets the layout manager's default prototype from the first data-bound entity of the
        /// scheme, but only when that entity is a Forced barcode. Regions are scanned in order, and
        /// the first region with any bound entity decides the outcome. A non-qualifying entity
        /// there ends the search with nothing set; a qualifying one is set and the method returns.
        /// Layouts across zones skip this entirely.
        /// </summary>
        public static void SetupPrototypeOnBarcodeWithHumanReadableEntities(this UdfDataScheme udfDataScheme, Design design, bool isLayoutAcrossZones)
        {
            if(isLayoutAcrossZones)
            {
                return;
            }

            foreach(Region region in design.Regions)
            {
                IEnumerable<IDataBoundEntity> dataBoundEntities = region.GetDataAllBoundEntites(udfDataScheme.SchemeId).Cast<IDataBoundEntity>();
                if(dataBoundEntities.Count() > 0)
                {
                    IDataBoundEntity dataBoundEntity = dataBoundEntities.FirstOrDefault();

                    if(dataBoundEntity == null)
                    {
                        break;
                    }

                    BarcodeEntity barcodeEntity = dataBoundEntity as BarcodeEntity;

                    if(barcodeEntity == null || !barcodeEntity.HumanReadableLocation.Equals(PositionPoint.Forced))
                    {
                        break;
                    }

                    udfDataScheme.LayoutManager.SetDefaultEntityProtoType(barcodeEntity);
                    return;
                }
            }
        }

        /// <summary>
        /// After a paste, maps each Forced barcode's HRI IDs from the originals to their copies
        /// through OriginalEntityID. IDs whose text was not among the copied objects are dropped,
        /// so a barcode copied without its text ends with an empty list. Non-Forced barcodes keep
        /// their lists unchanged.
        /// </summary>
        public static void RestoreHumanReadableEntitiesLinkInCopiedLabelObject(IList<CopiedLabelObject> copiedLabelObject)
        {
            if(copiedLabelObject == null)
            {
                return;
            }

            var copiedEntitiesList = copiedLabelObject.Select(col => col.LabelObject);
            List<BarcodeEntity> barcodeList = copiedEntitiesList.OfType<BarcodeEntity>().ToList();

            if(barcodeList.Count == 0)
            {
                return;
            }

            foreach(BarcodeEntity barcodeEntity in barcodeList)
            {
                if(barcodeEntity.HumanReadableLocation == PositionPoint.Forced)
                {
                    List<Guid> humanReadableEntitiesIds = new List<Guid>();

                    foreach(Guid humanReadableEntityId in barcodeEntity.HumanReadableEntities)
                    {
                        CopiedLabelObject matchHumanReadableEntity = copiedLabelObject.FirstOrDefault(col => col.OriginalEntityID == humanReadableEntityId);

                        if(matchHumanReadableEntity != null)
                        {
                            humanReadableEntitiesIds.Add(matchHumanReadableEntity.LabelObject.ID);
                        }
                    }

                    barcodeEntity.HumanReadableEntities = humanReadableEntitiesIds;
                }
            }
        }

        /// <summary>
        /// Finds the shapes of HRI texts linked by barcodes among the given shapes, kept only on
        /// the input shapes' labels. For example, a barcode shape selected on label 2 yields its
        /// text's shape on label 2 but not the one on label 1.
        /// </summary>
        public static IList<IShape> GetHumanReadableShapeTextAssociatedWithShapeList(EditorSurface editorSurface, IList<IShape> shapes)
        {
            List<IShape> shapeList = new List<IShape>();

            if(editorSurface == null || shapes == null)
            {
                return shapeList;
            }

            List<EntityBase> entityList = shapes.Select(s => s.LabelEntity).ToList();
            // ToList never returns null, so this guard does not trigger; empty input falls through
            // to an empty result.
            if(entityList == null)
            {
                return shapeList;
            }

            var humanReadableTextAssociatedToBarcode = GetHumanReadableTextAssociatedToEntityList(entityList);

            foreach(EntityBase entity in humanReadableTextAssociatedToBarcode)
            {
                IEnumerable<IShape> shapeHumanReadableAsociated = editorSurface.GetShapesForEntity(entity);
                shapeList.AddRange(shapeHumanReadableAsociated);
            }

            if(shapeList.Count > 0)
            {
                IEnumerable<int> labelNumbers = shapes.Select(s => s.OwnerLabelNumber);
                shapeList = shapeList.Where(hrt => labelNumbers.Contains(hrt.OwnerLabelNumber)).ToList();
            }

            return shapeList;
        }

        /// <summary>
        /// The reverse direction: shapes of Forced barcodes that link a rich text among the given
        /// shapes, also kept only on the input shapes' labels.
        /// </summary>
        public static IList<IShape> GetBarcodesShapesAssociatedWithShapeList(EditorSurface editorSurface, IList<IShape> shapes)
        {
            List<IShape> shapeList = new List<IShape>();

            if(editorSurface == null || shapes == null)
            {
                return shapeList;
            }

            List<EntityBase> entityList = shapes.Select(s => s.LabelEntity).ToList();
            if(entityList == null)
            {
                return shapeList;
            }

            var barcodesShapesAssociated = GetBarcodeEntitiesAssociatedWithEntityList(editorSurface, entityList);

            foreach(BarcodeEntity entity in barcodesShapesAssociated)
            {
                IEnumerable<IShape> shapeBarcodesAsociated = editorSurface.GetShapesForEntity(entity);
                shapeList.AddRange(shapeBarcodesAsociated);
            }

            if(shapeList.Count > 0)
            {
                IEnumerable<int> labelNumbers = shapes.Select(s => s.OwnerLabelNumber);
                shapeList = shapeList.Where(bc => labelNumbers.Contains(bc.OwnerLabelNumber)).ToList();
            }

            return shapeList;
        }

        /// <summary>
        /// True when any given shape's entity is a rich text linked by a Forced barcode anywhere on
        /// the surface.
        /// </summary>
        public static bool AreSelectedShapesTiedToBarcodeEntities(EditorSurface editorSurface, IList<IShape> shapes)
        {
            if(editorSurface == null || shapes == null)
            {
                return false;
            }

            List<EntityBase> entityList = shapes.Select(s => s.LabelEntity).ToList();
            if(entityList == null)
            {
                return false;
            }

            var listBarcodes = GetBarcodeEntitiesAssociatedWithEntityList(editorSurface, entityList).ToList();

            if(listBarcodes.Count > 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the first Forced barcode, searching region by region, that links this shape's
        /// entity, or null when there is none.
        /// </summary>
        public static BarcodeEntity GetBarcodeShapesAssociatedWithRichTextShape(EditorSurface editorSurface, IShape shape)
        {
            if(editorSurface == null || shape == null)
            {
                return null;
            }

            foreach(Region region in editorSurface.Regions)
            {
                foreach(BarcodeEntity barcodeEntity in region.LabelEntities.OfType<BarcodeEntity>())
                {
                    if(barcodeEntity.HumanReadableLocation.Equals(PositionPoint.Forced))
                    {
                        if(barcodeEntity.HumanReadableEntities.Contains(shape.LabelEntity.ID))
                        {
                            return barcodeEntity;
                        }
                    }
                }
            }

            return null;
        }


        /// <summary>
        /// Selects each shape by entity ID on its own owner label, so a pair of barcode and HRI
        /// shapes can be selected together.
        /// </summary>
        public static void SelectShapeInListAssociatedWithBarcodeOrHumanReadableObject(EditorSurface editorSurface, IList<IShape> shapes)
        {
            if(editorSurface == null || shapes == null)
            {
                return;
            }

            foreach(IShape shape in shapes)
            {
                editorSurface.SelectShapeOnLabel(shape.LabelEntity.ID, shape.OwnerLabelNumber);
            }
        }

        /// <summary>
        /// Rebuilds links by visual equivalence rather than by ID when a surface is replaced. Each
        /// old barcode with HRI links is matched to the first visually equivalent entity on the new
        /// surface, and its texts are matched the same way. Texts with no equivalent are dropped,
        /// and barcodes with no equivalent are skipped.
        /// </summary>
        public static void RebuildBarcodeHumanReadableEntitiesRelations(EditorSurface oldEditorSurface, EditorSurface newEditorSurface)
        {
            List<BarcodeEntity> oldBarcodes = oldEditorSurface.GetAllBarcodesWithHumanReadableEntities();
            if(oldBarcodes.Count() <= 0)
            {
                return;
            }

            List<EntityBase> newEntities = newEditorSurface.GetAllEntities();

            foreach(BarcodeEntity oldBarcodeEntity in oldBarcodes)
            {
                EntityBase newBarcodeEntity = oldBarcodeEntity.GetEntityVisuallyEquivalent(newEntities);
                if(newBarcodeEntity != null)
                {
                    oldBarcodeEntity.ReplicateHumanReadableRelation(newBarcodeEntity, newEntities);
                }
            }
        }

        /// <summary>
        /// Shape overload; it returns a materialized list from the object-copy-aware barcode
        /// update.
        /// </summary>
        public static IEnumerable<RichTextEntity> UpdateValueForHumanReadableEntities(this ShapeBase shape)
        {
            List<RichTextEntity> listHumanReadableEntities = new List<RichTextEntity>();

            BarcodeEntity barcodeEntity = shape.LabelEntity as BarcodeEntity;

            if(barcodeEntity == null)
            {
                return listHumanReadableEntities;
            }

            listHumanReadableEntities = barcodeEntity.UpdateValueForHumanReadableEntities().ToList();
            return listHumanReadableEntities;
        }

        /// <summary>
        /// True for barcode shapes whose HRI is drawn as part of the barcode itself, meaning any
        /// location other than None and Forced (free text).
        /// </summary>
        public static bool HasTextInsideOfShape(this IShape shape)
        {
            if(!(shape is BarcodeShape))
            {
                return false;
            }

            BarcodeShape barcodeShape = shape as BarcodeShape;

            if(barcodeShape == null)
            {
                return false;
            }

            return (barcodeShape.HumanReadableLocation != PositionPoint.None && barcodeShape.HumanReadableLocation != PositionPoint.Forced);
        }

        /// <summary>
        /// False both for non-barcode shapes and for the same five 2D types that
        /// UpdateBarcodeEntityHumanReadableTextPosition limits to Forced or None.
        /// </summary>
        public static bool IsNot2DBarcode(this IShape shape)
        {
            BarcodeShape barcodeShape = shape as BarcodeShape;

            if(barcodeShape == null)
            {
                return false;
            }

            return barcodeShape.BarcodeType != BarcodeType.PDF417 && barcodeShape.BarcodeType != BarcodeType.MicroPDF417 &&
                   barcodeShape.BarcodeType != BarcodeType.QR && barcodeShape.BarcodeType != BarcodeType.MaxiCode &&
                   !(barcodeShape.BarcodeType == BarcodeType.Aztec);
        }

        /// <summary>
        /// Same matching as the surface rebuild, but from the design's template regions to its
        /// regions, using visual equivalence within the design.
        /// </summary>
        public static void RebuildBarcodeHumanReadableEntitiesRelationsTemplateToOriginalRegions(Design design)
        {
            List<BarcodeEntity> oldBarcodes = design.GetAllBarcodesWithHumanReadableEntitiesInTemplateRegions();
            if(oldBarcodes.Count() <= 0)
            {
                return;
            }

            List<EntityBase> entities = design.GetAllEntitiesInRegions();

            foreach(BarcodeEntity oldBarcodeEntity in oldBarcodes)
            {
                EntityBase newBarcodeEntity = oldBarcodeEntity.GetEntityVisuallyEquivalent(entities);
                if(newBarcodeEntity != null)
                {
                    oldBarcodeEntity.ReplicateHumanReadableRelation(newBarcodeEntity, entities);
                }
            }
        }

        /// <summary>
        /// After template items are created, links each new barcode to the new texts made from its
        /// template's HRI texts, matching on TemplateObjectId. When none of the linked texts was
        /// created, the new barcode keeps its current list.
        /// </summary>
        public static void ConnectBarcodeWithHumandReadableEntities(List<EntityBase> listSourceTemplateItems, List<CreatedEntity> listCreatedTemplateItems)
        {
            IEnumerable<BarcodeEntity> barcodesList = listSourceTemplateItems.OfType<BarcodeEntity>();

            if(barcodesList.Count() <= 0)
            {
                return;
            }

            foreach(BarcodeEntity barcode in barcodesList)
            {
                if(barcode.HasHumanReadableEntities())
                {
                    CreatedEntity createdBarcodeEntity = listCreatedTemplateItems.FirstOrDefault(lce => lce.LabelEntity.TemplateObjectId == barcode.ID);

                    if(createdBarcodeEntity != null)
                    {
                        BarcodeEntity newBarcodeEntity = createdBarcodeEntity.LabelEntity as BarcodeEntity;

                        if(newBarcodeEntity != null)
                        {
                            List<Guid> newHumanReadableEntities = new List<Guid>();
                            foreach(Guid entityId in barcode.HumanReadableEntities)
                            {
                                CreatedEntity matchHumanReadableEntity = listCreatedTemplateItems.FirstOrDefault(lce => lce.LabelEntity.TemplateObjectId == entityId);

                                if(matchHumanReadableEntity != null)
                                {
                                    newHumanReadableEntities.Add(matchHumanReadableEntity.LabelEntity.ID);
                                }
                            }

                            if(newHumanReadableEntities.Count > 0)
                            {
                                newBarcodeEntity.HumanReadableEntities = newHumanReadableEntities;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Entity overload: rich texts are checked against the barcodes of their own region, and
        /// anything else gives false.
        /// </summary>
        public static bool IsHumanReadableText(this EntityBase entityBase)
        {
            RichTextEntity richTextEntity = entityBase as RichTextEntity;

            if(richTextEntity == null)
            {
                return false;
            }

            var barcodeEntities = richTextEntity.ParentRegion.LabelEntities.OfType<BarcodeEntity>();
            return IsHumanReadableText(richTextEntity, barcodeEntities);
        }

        /// <summary>
        /// Rebuilds HRI text for every region barcode created from a template barcode, found by
        /// TemplateObjectId. Each instance's links are cleared, and each template text is cloned
        /// onto all of the instance's labels. Each clone is filled with the instance's raw Value,
        /// not the masked or GS1 text from GetHumanReadableTextToDisplay.
        /// </summary>
        public static void RegenerateHumanReadableText(Design design)
        {
            if(design == null)
            {
                return;
            }

            List<BarcodeEntity> oldBarcodes = design.GetAllBarcodesWithHumanReadableEntitiesInTemplateRegions();
            if(oldBarcodes.Count() <= 0)
            {
                return;
            }

            List<EntityBase> entities = design.GetAllEntitiesInRegions();

            foreach(BarcodeEntity barcode in oldBarcodes)
            {
                IEnumerable<RichTextEntity> newHumanReadableEntities = barcode.GetAllHumanReadableEntities();
                if(newHumanReadableEntities.Count() > 0)
                {
                    var barcodesList = entities.Where(ne => ne.TemplateObjectId == barcode.ID).ToList();
                    foreach(EntityBase entity in barcodesList)
                    {
                        BarcodeEntity newBarcode = entity as BarcodeEntity;
                        newBarcode.HumanReadableEntities.Clear();

                        List<int> labelNumbers = entity.Contents.Select(c => c.LabelNumber).ToList();
                        foreach(RichTextEntity newHREntity in newHumanReadableEntities)
                        {
                            EntityBase newEntity = newHREntity.Clone();

                            RichTextEntity entityRich = newEntity as RichTextEntity;
                            // The clone's TemplateObjectId points back to the template text it
                            // came from.
                            entityRich.TemplateObjectId = newHREntity.ID;
                            entityRich.Value.Text = newBarcode.Value;
                            // Fixed size is turned off before the fit, so AutoFitEntity is allowed
                            // to resize the clone.
                            entityRich.IsFixedSize = false;
                            if(entityRich.AutoFit)
                            {
                                AutoFitEntity(entityRich);
                            }

                            entity.ParentRegion.AddLabelEntity(newEntity, labelNumbers);
                            newBarcode.HumanReadableEntities.Add(entityRich.ID);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Minimum over the document, paragraph and run font sizes, ignoring null fonts. For
        /// example, document 10, paragraph 8 and one run at 3 give 3. double.MaxValue signals that
        /// there is no value or no font at all.
        /// </summary>
        private static double GetSmallestFontSize(RichTextEntity richTextEntity)
        {
            if(richTextEntity?.Value == null)
            {
                return double.MaxValue;
            }

            double smallestFontSize = double.MaxValue;

            if(richTextEntity.Value.Font != null)
            {
                smallestFontSize = Math.Min(smallestFontSize, richTextEntity.Value.Font.Size);
            }

            foreach(RichTextParagraph paragraph in richTextEntity.Value.Paragraphs)
            {
                if(paragraph.Font != null)
                {
                    smallestFontSize = Math.Min(smallestFontSize, paragraph.Font.Size);
                }

                foreach(RichTextRun run in paragraph.Runs)
                {
                    if(run.Font != null)
                    {
                        smallestFontSize = Math.Min(smallestFontSize, run.Font.Size);
                    }
                }
            }

            return smallestFontSize;
        }

        /// <summary>
        /// The mask is the barcode's template when set, otherwise the library default for its type,
        /// location and value. The typeface and size come from the barcode font, so measurement
        /// matches the barcode's own text.
        /// </summary>
        private static TextRenderer CreateTextRenderer(BarcodeEntity entity)
        {
            if(entity == null)
            {
                return null;
            }

            PositionPoint position = entity.HumanReadableLocation;
            string value = entity.Value;
            string mask = string.IsNullOrEmpty(entity.Template) ? PrintEngine.BarcodeLibrary.BarcodeProperties.GetDefaultMask(entity.BarcodeType, position, value) : entity.Template;
            UdfFont font = entity.Font;
            Typeface typeface = CommonBarcodeRenderer.CreateTypeface(font);
            return new TextRenderer(mask, typeface, position, 0, font.Size);
        }

        /// <summary>
        /// Measures the HRI text with the renderer's typeface and size. An empty result, including
        /// a failed encode, is replaced by the placeholder character so the measured size is never
        /// zero width.
        /// </summary>
        private static FormattedText CreateFormattedText(BarcodeEntity entity, TextRenderer textRenderer)
        {
            string text = GetHumanReadableTextToDisplay(entity, textRenderer);

            if(string.IsNullOrEmpty(text))
            {
                text = GOOD_SHAPE_CHAR_FOR_RICHTEXT_SIZE.ToString();
            }

            FormattedText formattedText =
                new FormattedText(text, CultureInfo.CurrentCulture, System.Windows.FlowDirection.LeftToRight, textRenderer.Typeface, textRenderer.FontSize, System.Windows.Media.Brushes.Transparent);

            return formattedText;
        }

        /// <summary>
        /// Builds and places the new free text. Print flags, color, rotation and font come from the
        /// barcode, and the size is the measured text converted from dots to inches. X centres the
        /// text on the barcode: a barcode at X 1 inch and 2 inches wide, with a 1 inch text, gives
        /// 1 + (2 - 1) / 2 = 1.5. The vertical position depends on the previous location.
        /// </summary>
        private static EntityBase CreateFreeTextEntity(BarcodeEntity barcodeEntity, FormattedText formattedText, int labelNumber, Guid schemeId, bool isIncludeInRegion,
            PositionPoint oldPositionPoint)
        {
            formattedText.TextAlignment = TextAlignment.Center;
            Size size = new Size(formattedText.Width, formattedText.Height);

            RichTextEntity entity = MakeCoreEntities.CreateRichText(barcodeEntity.ParentRegion, barcodeEntity.Position);

            entity.ParentRegion = barcodeEntity.ParentRegion;
            entity.CanMove = true;
            entity.CanSelect = true;
            entity.CanResize = true;
            // Marked read-only; its text is rewritten from the barcode by the update methods.
            entity.IsReadOnly = true;
            entity.CanPrint = barcodeEntity.CanPrint;
            entity.CanShowOnScreen = barcodeEntity.CanPrint;
            entity.DataSchemeId = schemeId;

            entity.Value = new RichTextDocument {Text = formattedText.Text};
            // The barcode font is applied at the document, paragraph and run levels, so no level
            // keeps the default font.
            SetFontToFreeText(entity.Value, barcodeEntity.Font);

            entity.ForeColor = barcodeEntity.ForeColor;
            entity.Rotation = barcodeEntity.Rotation;

            ApplyFreeHumanReadableLayoutRules(barcodeEntity, entity);

            // Previous location BottomMiddle sets Y to the barcode top minus the text height. Any
            // other location sets Y to the barcode top plus its height.
            if(oldPositionPoint.Equals(PositionPoint.BottomMiddle))
            {
                Point newPosition = new Point(barcodeEntity.GetBounds().X + (barcodeEntity.GetBounds().Width - size.Width.DotsToInches()) / 2,
                    barcodeEntity.GetBounds().Top - size.Height.DotsToInches());

                entity.Position = newPosition;
            }
            else
            {
                Point newPosition = new Point(barcodeEntity.GetBounds().X + (barcodeEntity.GetBounds().Width - size.Width.DotsToInches()) / 2,
                    barcodeEntity.GetBounds().Top + barcodeEntity.GetBounds().Height);

                entity.Position = newPosition;
            }

            entity.Width = size.Width.DotsToInches();
            entity.Height = size.Height.DotsToInches();

            if(isIncludeInRegion)
            {
                barcodeEntity.ParentRegion.AddLabelEntity(entity, labelNumber);
            }

            // The ID is linked even when isIncludeInRegion is false, so the barcode refers to the
            // text whether or not it was added to a label.
            barcodeEntity.HumanReadableEntities.Add(entity.ID);

            return entity;
        }

        /// <summary>
        /// Adjusts the data through the library, tries GS1 formatting, and otherwise encodes the
        /// data and applies the mask. Any exception gives an empty string, which the update loops
        /// write into the text as is.
        /// </summary>
        private static string GetHumanReadableTextToDisplay(BarcodeEntity barcodeEntity, TextRenderer textRenderer)
        {
            if(barcodeEntity == null || textRenderer == null)
            {
                return string.Empty;
            }

            string textMask = textRenderer.TextMask;
            CheckDigitAlgorithm checkDigitAlgorithm = barcodeEntity.CheckDigitAlgorithm;

            try
            {
                // AdjustData may change both the check-digit algorithm and the mask through ref,
                // and the adjusted mask is what is applied below. Encoding uses the adjusted
                // check-digit algorithm as well.
                string data = PrintEngine.BarcodeLibrary.BarcodeProperties.AdjustData(barcodeEntity.BarcodeType, ref checkDigitAlgorithm, barcodeEntity.Value, ref textMask);
                if(TryGetFormattedGs1HriText(barcodeEntity, data, out string gs1HumanReadableText))
                {
                    return gs1HumanReadableText;
                }

                BarcodeModel barcodeModel = BarcodeEncoder.GetEncoder(barcodeEntity.BarcodeType).Encode(data, checkDigitAlgorithm);
                return GetMaskedTextToDisplay(textMask, textRenderer, barcodeModel);
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Produces the HRI string for a GS1 barcode using the configured spacing and multi-line
        /// options. Builds a full display string via Gs1BuilderService.BuildString and returns it only when the
        /// build succeeds; otherwise returns false so the caller falls back to the existing behavior.
        /// </summary>
        private static bool TryGetFormattedGs1HriText(BarcodeEntity barcodeEntity, string barcodeValue, out string humanReadableText)
        {
            humanReadableText = string.Empty;

            if(barcodeEntity == null || !barcodeEntity.BarcodeType.IsGs1TypeBarcode())
            {
                return false;
            }

            var builderService = new Syranex.GS1.Services.Gs1BuilderService();
            var gs1Type = barcodeEntity.BarcodeType.ToGs1BarcodeType().GetValueOrDefault();

            // Spaces on by default; multi-line defaults ON unless explicitly false.
            bool spacesInHri = !barcodeEntity.ContainsBooleanPropertyKey("IsGs1HriIncludeSpaces") || barcodeEntity.GetBoolProperty("IsGs1HriIncludeSpaces");
            bool gs1HriMultiline = !barcodeEntity.ContainsBooleanPropertyKey("IsGs1HriMultiline") || barcodeEntity.GetBoolProperty("IsGs1HriMultiline");
            // Including spaces selects the Healthcare spacing mode; excluding them selects
            // Standard.
            var spacingMode = spacesInHri ? Syranex.GS1.Models.Gs1HriSpacingMode.Healthcare : Syranex.GS1.Models.Gs1HriSpacingMode.Standard;

            Syranex.GS1.Models.Gs1StringParseResult parseResult = builderService.ParseString(barcodeValue, gs1Type);

            // Only NotGs1String is rejected; other parse statuses still proceed to the build, and
            // a build that fails or returns no data falls back too.
            if(parseResult.Status == Syranex.GS1.Models.Gs1StringParseStatus.NotGs1String)
            {
                return false;
            }

            var parsedElements = parseResult.Elements.ToList();

            // The multi-line flag is the same property ApplyFreeHumanReadableLayoutRules reads for
            // DisableMultiLine. A multi-line GS1 string therefore goes into an entity that allows
            // multiple lines.
            Syranex.GS1.Models.Gs1StringBuildResult buildResult = builderService.BuildString(parsedElements,
                gs1Type,
                Syranex.GS1.Models.Gs1StringBuildMode.HumanReadable,
                false,
                null,
                spacingMode,
                gs1HriMultiline);

            if(buildResult == null || !buildResult.IsValid || string.IsNullOrEmpty(buildResult.Data))
            {
                return false;
            }

            humanReadableText = buildResult.Data;
            return true;
        }

        /// <summary>
        /// GS1 barcodes get wrapping off, AutoFit on, and DisableMultiLine from the
        /// IsGs1HriMultiline property, which defaults to multi-line. Other barcodes only have
        /// DisableMultiLine cleared; their wrap and AutoFit settings stay as they are. The early
        /// return keeps that last line from undoing the GS1 setting.
        /// </summary>
        private static void ApplyFreeHumanReadableLayoutRules(BarcodeEntity barcodeEntity, RichTextEntity richTextEntity)
        {
            if(barcodeEntity == null || richTextEntity == null)
            {
                return;
            }

            if(barcodeEntity.BarcodeType.IsGs1TypeBarcode())
            {
                richTextEntity.IsWrapText = false;
                richTextEntity.AutoFit = true;

                bool isGs1HriMultiline = !barcodeEntity.ContainsBooleanPropertyKey("IsGs1HriMultiline") || barcodeEntity.GetBoolProperty("IsGs1HriMultiline");
                richTextEntity.DisableMultiLine = !isGs1HriMultiline;
                return;
            }

            richTextEntity.DisableMultiLine = false;
        }

        /// <summary>
        /// An empty mask is replaced by the library default built from the text and check digit.
        /// The chosen mask is also stored on the renderer as a side effect. The masked pieces are
        /// joined with two spaces, so "123" and "456" become "123  456". If the mask is empty or
        /// gives no pieces, the model's HumanReadableText is returned unchanged.
        /// </summary>
        private static string GetMaskedTextToDisplay(string textMask, TextRenderer textRenderer, BarcodeModel barcodeModel)
        {
            string displayText = barcodeModel.HumanReadableText;

            if(textMask == "")
            {
                textRenderer.TextMask = BarcodeRenderer.CreateDefaultMask(barcodeModel.HumanReadableText, barcodeModel.CheckDigit);
            }
            else
            {
                textRenderer.TextMask = textMask;
            }

            if(textRenderer.TextMask.Length > 0)
            {
                string[] textSubstrings = textRenderer.MaskAndSplitText(barcodeModel.HumanReadableText, barcodeModel.CheckDigit);

                if(textSubstrings.Length > 0)
                {
                    displayText = string.Empty;

                    foreach(string substring in textSubstrings)
                    {
                        if(displayText.Length > 0)
                        {
                            displayText = $"{displayText}  ";
                        }

                        displayText = displayText + substring;
                    }
                }
            }

            return displayText;
        }

        /// <summary>
        /// The new barcode's list is cleared before the old texts are counted. An old barcode with
        /// no resolvable texts therefore leaves the new one with an empty list.
        /// </summary>
        private static void ReplicateHumanReadableRelation(this BarcodeEntity oldBarcodeEntity, EntityBase newBarcodeEntity, List<EntityBase> newEntities)
        {
            BarcodeEntity newBarcode = newBarcodeEntity as BarcodeEntity;
            if(newBarcode == null)
            {
                return;
            }

            newBarcode.HumanReadableEntities.Clear();
            IEnumerable<RichTextEntity> newHumanReadableEntities = oldBarcodeEntity.GetAllHumanReadableEntities();
            if(newHumanReadableEntities.Count() <= 0)
            {
                return;
            }

            foreach(RichTextEntity humanReadableEntity in newHumanReadableEntities)
            {
                EntityBase newHumanReadableEntity = humanReadableEntity.GetEntityVisuallyEquivalent(newEntities);
                if(newHumanReadableEntity != null)
                {
                    newBarcode.HumanReadableEntities.Add(newHumanReadableEntity.ID);
                }
            }
        }

        /// <summary>
        /// Linear scan in list order: the first visually equivalent entity wins, and null means no
        /// match.
        /// </summary>
        private static EntityBase GetEntityVisuallyEquivalent(this EntityBase entityBase, List<EntityBase> entityList)
        {
            EntityBase equivalentEntity = null;
            foreach(EntityBase entity in entityList)
            {
                if(entityBase.IsVisuallyEquivalent(entity))
                {
                    equivalentEntity = entity;
                    break;
                }
            }

            return equivalentEntity;
        }

        private static BarcodeProperties GetBarcodePropertiesDefault(EditorControl editor)
        {
            return editor.EditorSurface?.DefaultProperties?.BarcodeProperties;
        }

        /// <summary>
        /// Stops at the first barcode whose list contains the entity's ID; an empty barcode list
        /// gives false.
        /// </summary>
        private static bool IsHumanReadableText(this EntityBase entity, IEnumerable<BarcodeEntity> barcodeEntitiesList)
        {
            bool isHumanReadableEntity = false;

            foreach(BarcodeEntity barcodeEntity in barcodeEntitiesList)
            {
                isHumanReadableEntity = barcodeEntity.HumanReadableEntities.Contains(entity.ID);

                if(isHumanReadableEntity)
                {
                    break;
                }
            }

            return isHumanReadableEntity;
        }


        /// <summary>
        /// Removes the entity from every label number its contents mention.
        /// </summary>
        private static void RemoveEntityFromLabel(EditorSurface editorSurface, EntityBase entityToDelete)
        {
            List<int> labelNumbers = entityToDelete.Contents.Select(c => c.LabelNumber).ToList();
            RemoveEntityFromLabels(editorSurface, entityToDelete, labelNumbers);
        }

        /// <summary>
        /// Tries every region for each label. With a surface, one delete undo item is pushed per
        /// region and label pair. Without a surface, the entity's design regions are used and
        /// nothing is recorded.
        /// </summary>
        private static void RemoveEntityFromLabels(EditorSurface editorSurface, EntityBase entityToDelete, IEnumerable<int> labelNumbers)
        {
            IEnumerable<Region> regions = editorSurface != null ? editorSurface.Regions : entityToDelete.ParentRegion.OwnerDesign.Regions;

            foreach(Region region in regions)
            {
                foreach(int labelNumber in labelNumbers)
                {
                    region.RemoveLabelEntity(entityToDelete, labelNumber, false, false);
                    if(null != editorSurface)
                    {
                        DeleteSelectionHistoryItem item = new DeleteSelectionHistoryItem(new DeletedEntity(entityToDelete, region, labelNumber));
                        editorSurface.PushUndoItem(item);
                    }
                }
            }
        }

        /// <summary>
        /// Removes each linked text from its labels, except the listed ones. The barcode's ID list
        /// is not changed here; the callers clear it when they need to.
        /// </summary>
        private static void RemoveHRTextFromBarcodeEntity(this BarcodeEntity barcodeEntity, EditorSurface editorSurface, IEnumerable<int> labelNumbers)
        {
            if(!barcodeEntity.HasHumanReadableEntities())
            {
                return;
            }

            foreach(RichTextEntity humanReadableEntity in barcodeEntity.GetAllHumanReadableEntities())
            {
                List<int> sourceTemplateLabelNumbers = humanReadableEntity.Contents.Select(c => c.LabelNumber).ToList().Except(labelNumbers).ToList();
            
                RemoveEntityFromLabels(editorSurface, humanReadableEntity, sourceTemplateLabelNumbers);
            }
        }

        /// <summary>
        /// Adds each linked text to every label the barcode is on, passing the same entity instance
        /// for the whole label set.
        /// </summary>
        private static void ReplicateHumanReadableEntitiesToBarcodeEntityLabels(this BarcodeEntity barcodeEntity)
        {
            IEnumerable<RichTextEntity> humanReadableEntities = barcodeEntity.GetAllHumanReadableEntities();
            if(humanReadableEntities.Count() > 0)
            {
                List<int> associatedLabelNumbers = barcodeEntity.Contents.Select(c => c.LabelNumber).ToList();
                foreach(RichTextEntity humanReadableEntity in humanReadableEntities)
                {
                    barcodeEntity.ParentRegion.AddLabelEntity(humanReadableEntity, associatedLabelNumbers);
                }
            }
        }

        /// <summary>
        /// Copies the family, size, bold and italic of the barcode font into the document font and
        /// into every paragraph and run font.
        /// </summary>
        private static void SetFontToFreeText(RichTextDocument value, UdfFont font)
        {
            value.Font.FontFamily = font.FontFamily;
            value.Font.Size = font.Size;
            value.Font.Bold = font.Bold;
            value.Font.Italic = font.Italic;

            foreach(RichTextParagraph paragraph in value.Paragraphs)
            {
                paragraph.Font.FontFamily = font.FontFamily;
                paragraph.Font.Size = font.Size;
                paragraph.Font.Bold = font.Bold;
                paragraph.Font.Italic = font.Italic;

                foreach(RichTextRun run in paragraph.Runs)
                {
                    run.Font.FontFamily = font.FontFamily;
                    run.Font.Size = font.Size;
                    run.Font.Bold = font.Bold;
                    run.Font.Italic = font.Italic;
                }
            }
        }

        /// <summary>
        /// Collects the label entities that report HRI links, region by region and in order.
        /// </summary>
        private static List<BarcodeEntity> GetAllBarcodesWithHumanReadableEntities(IEnumerable<Region> regions)
        {
            List<BarcodeEntity> barcodes = new List<BarcodeEntity>();
            foreach(Region region in regions)
            {
                foreach(EntityBase labelEntity in region.LabelEntities)
                {
                    if(labelEntity.HasHumanReadableEntities())
                    {
                        BarcodeEntity newBarcodeEntity = labelEntity as BarcodeEntity;
                        barcodes.Add(newBarcodeEntity);
                    }
                }
            }

            return barcodes;
        }

        private static List<BarcodeEntity> GetAllBarcodesWithHumanReadableEntities(this EditorSurface editorSurface)
        {
            return GetAllBarcodesWithHumanReadableEntities(editorSurface.Regions);
        }

        /// <summary>
        /// Flattens the entities of all the given regions into one list, used as the pool for
        /// visual-equivalence matching.
        /// </summary>
        private static List<EntityBase> GetAllEntities(IEnumerable<Region> regions)
        {
            List<EntityBase> barcodes = new List<EntityBase>();
            foreach(Region region in regions)
            {
                foreach(EntityBase labelEntity in region.LabelEntities)
                {
                    barcodes.Add(labelEntity);
                }
            }

            return barcodes;
        }

        private static List<EntityBase> GetAllEntities(this EditorSurface editorSurface)
        {
            return GetAllEntities(editorSurface.Regions);
        }

        /// <summary>
        /// Template regions hold the source barcodes whose HRI links are mapped onto the design's
        /// regions.
        /// </summary>
        private static List<BarcodeEntity> GetAllBarcodesWithHumanReadableEntitiesInTemplateRegions(this Design design)
        {
            return GetAllBarcodesWithHumanReadableEntities(design.TemplateRegions);
        }

        private static List<EntityBase> GetAllEntitiesInRegions(this Design design)
        {
            return GetAllEntities(design.Regions);
        }

        /// <summary>
        /// Pushes one create-shape undo item per linked text per label, with the zone looked up
        /// from the region's label contents. Without a surface or without links, nothing is pushed.
        /// </summary>
        private static void AddFreeHumanReadableEntitiesToUndoStack(this BarcodeEntity barcodeEntity, EditorSurface editorSurface)
        {
            if(editorSurface == null)
            {
                return;
            }

            IEnumerable<RichTextEntity> humanReadableEntities = barcodeEntity.GetAllHumanReadableEntities();

            if(humanReadableEntities.Count() == 0)
            {
                return;
            }

            foreach(RichTextEntity humanReadableEntity in humanReadableEntities)
            {
                Region region = humanReadableEntity.ParentRegion;
                Guid? zoneId = region.LabelContents.FindZoneIdByLabelEntity(humanReadableEntity);

                foreach(int labelNumber in humanReadableEntity.Contents.Select(c => c.LabelNumber).ToList())
                {
                    editorSurface.PushUndoItem(new CreateShapeHistoryItem(editorSurface.IsLineMode, region, humanReadableEntity, labelNumber, zoneId, true));
                }
            }
        }

        /// <summary>
        /// Re-renders the entity so that AutoFitText runs and updates
        /// Width/Height to match the current font size.
        /// </summary>
        private static void AutoFitEntity(RichTextEntity entity)
        {
            // Exceptions are logged and swallowed, so a failed fit leaves the clone at its cloned
            // size and the regeneration carries on.
            try
            {
                RichTextRenderer renderer = new RichTextRenderer();
                System.Windows.Size bounds = new System.Windows.Size(entity.Width.InchesToDots(), entity.Height.InchesToDots());
                renderer.AutoFitTextToBounds(entity, bounds);
            }
            catch (Exception ex)
            {
                ProxyLogger.Instance.Error(ex);
            }
        }
    }
}
