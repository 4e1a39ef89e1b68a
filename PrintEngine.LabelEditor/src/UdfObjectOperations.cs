using PrintEngine.LabelEditor.CommandHistory;
using PrintEngine.Renderers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using PrintEngine.Common.Framework.Extensions;
using PrintEngine.DataProviders;
using PrintEngine.LabelPartsDB;
using PrintEngine.Logging;
using PrintEngine.Renderers.AutoFit;
using PrintEngine.UDF;
using PrintEngine.UDF.Extensions;

namespace PrintEngine.LabelEditor
{
    /// <summary>
    /// Class that create an extra functionality for manipulating UDF objects
    /// </summary>
    public class UdfObjectOperations
    {
        #region  Fields

        /// <summary>
        /// Start index in substring for validation zone name
        /// </summary>
        public static int START_STRING_SUBINDEX_TO_VALIDATE_ZONE_NAME = 0;

        /// <summary>
        /// Length of substring for validation zone name
        /// </summary>
        public static int SIZE_STRING_SUBINDEX_TO_VALIDATE_ZONE_NAME = 4;

        #endregion

        #region Public Methods

        /// <summary>
        /// Creates template items for new labels from design.TemplateRegions
        /// </summary>
        /// <param name="design">Design which contains template regions with template entities</param>
        /// <param name="startLabelNumber">Start label number to add items</param>
        /// <param name="endLabelNumber">End label number to add items</param>
        /// <param name="lineMode">Indicates wether to copy text entities linked by lines</param>
        /// <returns>Collection with all entities that was added to label.</returns>
        public static IList<object> AddTemplateItemsToNewLabels(Design design, int startLabelNumber, int endLabelNumber, bool lineMode)
        {
            // An empty list is passed because the caller has no need for the labels that were
            // modified.
            return AddTemplateItemsToNewLabels(design, startLabelNumber, endLabelNumber, lineMode, new List<int>());
        }

        /// <summary>
        /// Creates label contents for new labels when the design has template regions
        /// </summary>
        /// <param name="design">
        /// Design which contains template regions with template entities
        /// </param>
        /// <param name="startLabelNumber">Start label number to add items</param>
        /// <param name="endLabelNumber">End label number to add items</param>
        /// <param name="lineMode">
        /// Indicates wether to copy text entities linked by lines
        /// </param>
        /// <param name="modifiedLabels">
        /// Collection with all labels we updated with templates
        /// </param>
        /// <returns>
        /// Collection with all entities that was added to label.
        /// </returns>
        public static IList<object> AddTemplateItemsToNewLabels(Design design, int startLabelNumber, int endLabelNumber, bool lineMode, List<int> modifiedLabels)
        {
            List<object> createdObjects = new List<object>();
            if (design.TemplateRegions == null || design.Regions == null)
            {
                return createdObjects;
            }

            int templateCount = design.TemplateRegions.Count();
            // When either collection is empty, nothing is created.
            int regionsCount = Math.Min(design.Regions.Count, templateCount);
            if (templateCount == 0 || regionsCount == 0)
            {
                return createdObjects;
            }

            // A value of -1 from LastPrintableLabelNbr is taken to mean that no template label
            // holds items.
            var maxLabelToFinish = design.TemplateRegions.Select(l => l.LabelContents.LastPrintableLabelNbr).Max();
            if (maxLabelToFinish + 1 == 0) //no items in design
            {
                return createdObjects;
            }

            // The contents are created directly, so the returned list is always empty and
            // modifiedLabels is never filled.
            UdfLabelContentHelper.CreateLabelContentsForData(design, startLabelNumber, endLabelNumber, true);

            return createdObjects;
        }

        /// <summary>
        /// Creates zones from template and creates clone entities from template and adds them to new zones
        /// </summary>
        /// <param name="region">Parent Region</param>
        /// <param name="entitiesToAdd">Collection of Items to add with descents</param>
        /// <param name="labelNumber">Label number to add</param>
        /// <returns>Returns list of CreatedEntity class</returns>
        private static List<CommandHistory.CreatedEntity> CreateNewZonesAndEntitiesFromTemplate(
          Region region,
          List<EntityBase> entitiesToAdd,
          int labelNumber)
        {
            List<CommandHistory.CreatedEntity> listCreatedTemplateItems = new List<CommandHistory.CreatedEntity>();
            List<EntityBase> listSourceTemplateItems = new List<EntityBase>();

            foreach (var item in entitiesToAdd)
            {
                if (item is ZoneContainerEntity zoneContainer)
                {
                    // The container is copied empty, and its children are cloned one by one below
                    // so each child is recorded with the zone ID.
                    var container = zoneContainer.CreateCopyWithoutEntities();
                    container.ParentRegion = region;
                    container.TemplateObjectId = zoneContainer.ID;
                    container.IsTemplate = true;
                    region.AddLabelEntity(container, labelNumber, labelNumber);

                    foreach (var entity in zoneContainer.LabelEntities)
                    {
                        var entityClone = entity.Clone();
                        entityClone.ParentRegion = region;
                        entityClone.TemplateObjectId = entity.ID;
                        entityClone.IsTemplate = true;
                        region.AddLabelEntity(entityClone, labelNumber, zoneContainer.ZoneId);
                        listCreatedTemplateItems.Add(new CommandHistory.CreatedEntity(region, entityClone, labelNumber, zoneContainer.ZoneId));
                        listSourceTemplateItems.Add(entity);
                    }
                }
                else
                {
                    var clone = item.Clone();
                    clone.ParentRegion = region;
                    clone.TemplateObjectId = item.ID;
                    clone.IsTemplate = true;
                    region.AddLabelEntity(clone, labelNumber, labelNumber);
                    // Top-level items are recorded with a null zone. Zone containers themselves
                    // are not recorded; only their children are.
                    listCreatedTemplateItems.Add(new CommandHistory.CreatedEntity(region, clone, labelNumber, null));
                    listSourceTemplateItems.Add(item);
                }
            }

            // Both linking steps depend on the source and created lists being in the same order.
            ConnectMirroredEntities(listSourceTemplateItems, listCreatedTemplateItems);

            BarcodeHumanReadableEntitiesHelper.ConnectBarcodeWithHumandReadableEntities(listSourceTemplateItems, listCreatedTemplateItems);

            return listCreatedTemplateItems;
        }

        /// <summary>
        /// Connect mirrored entities by links MirrorLinksToEntities dynamic properties
        /// </summary>
        /// <param name="listSourceTemplateItems">List of source template entities</param>
        /// <param name="listCreatedTemplateItems">List of created template items</param>
        private static void ConnectMirroredEntities(List<EntityBase> listSourceTemplateItems, List<CommandHistory.CreatedEntity> listCreatedTemplateItems)
        {
            // Returns early when no source entity carries mirror links.
            if (!listSourceTemplateItems.Any(e => e.HasMirrorLinkedEntitiesKey()))
            {
                return;
            }

            int index = 0;
            // index walks both lists in step. The created list must have the same order and length
            // as the source list, as CreateNewZonesAndEntitiesFromTemplate builds them.
            foreach (var sourceTemplateEntity in listSourceTemplateItems)
            {
                if (!(sourceTemplateEntity is RichTextEntity sourceRichText))
                {
                    index++;
                    continue;
                }

                var mirroredEntityId = sourceRichText.GetMirrorLinkedEntityIds().FirstOrDefault();
                if (!sourceRichText.IsReadOnly)
                {
                    // Linking happens only while the clone still carries the source's original
                    // link. Once the clone has been relinked to its partner, the same pair is not
                    // processed again.
                    if (listCreatedTemplateItems[index].LabelEntity is RichTextEntity richTextCreated
                       && richTextCreated.GetMirrorLinkedEntityIds().FirstOrDefault() == mirroredEntityId)
                    {
                        var mirroredEntityIndex = listSourceTemplateItems.IndexOf(listSourceTemplateItems.FirstOrDefault(e => e.ID == mirroredEntityId));
                        if (mirroredEntityIndex >= 0)
                        {
                            if (listCreatedTemplateItems[mirroredEntityIndex].LabelEntity is RichTextEntity mirroredEntityCreated)
                            {
                                // Each pair of clones is linked in both directions to the other
                                // clone's new ID, so they no longer point at the template
                                // entities.
                                richTextCreated.SetProperty("MirrorLinksToEntities", mirroredEntityCreated.ID.ToString());
                                mirroredEntityCreated.SetProperty("MirrorLinksToEntities", richTextCreated.ID.ToString());
                            }
                        }
                    }
                }

                index++;
            }
        }

        /// <summary>
        /// Finds template object by id inside template regions and returns clone of this object
        /// </summary>
        /// <param name="design">UDF design</param>
        /// <param name="templateObjectId">Object id with Guid type</param>
        /// <returns>Cloned template object in UDF entity subtype</returns>
        public static EntityBase FindAndCloneTemplateObjectById(Design design, Guid templateObjectId)
        {
            foreach (var templateRegion in design.TemplateRegions)
            {
                var templateObject =
                  templateRegion.LabelEntities.FirstOrDefault(x => x.ID == templateObjectId);
                if (templateObject != null)
                {
                    return templateObject.Clone();
                }
            }

            // Throws InvalidOperationException when no template region holds the ID. Callers must
            // be sure the ID exists.
            throw new InvalidOperationException("No template object found");
        }

        /// <summary>
        /// Creates Zone items from region by label number
        /// </summary>
        /// <param name="region">UDF region</param>
        /// <param name="labelNumber">Label number</param>
        /// <param name="partInfo">Label part info</param>
        /// <returns>Collection of zones built from label part info</returns>
        public static List<ZoneItem> CreateZones(PrintEngine.UDF.Region region, int labelNumber, LabelPartInfo partInfo)
        {
            List<ZoneItem> zones = new List<ZoneItem>();
            // The part info is cloned so the height changes below never touch the caller's part
            // info.
            LabelPartInfo info = partInfo.Clone();
            var labelContent = region.LabelContents.Find(labelNumber);
            // A label number with no content yields an empty list, not a default zone.
            if (labelContent == null)
            {
                return zones;
            }

            if (info.IsContinuous && labelContent != null)
            {
                if (labelContent.OverrideLabelLength != null)
                {
                    info.Height = labelContent.OverrideLabelLength.Value;

                    // Only zones that spanned the whole original part height are stretched to the
                    // override length. Shorter zones keep their own height.
                    foreach (LabelPartsDB.LabelZoneInfo zoneInfo in info.Zones)
                    {
                        if (zoneInfo.Height == partInfo.Height)
                        {
                            zoneInfo.Height = info.Height;
                        }
                    }
                }
            }

            zones = info.Zones.Select(zoneInfo => new ZoneItem(zoneInfo, info, false)).ToList();

            // A part without zone definitions becomes one zone covering the whole part.
            if (info.Zones.Count == 0)
            {
                var z = new ZoneItem(info);
                if (labelContent != null)
                {
                    if (labelContent.OverrideLabelLength != null)
                    {
                        z.UpdateFromPartInfo(info, labelContent.OverrideLabelLength.Value);
                    }
                }

                zones.Add(z);
            }

            return zones;
        }

        /// <summary>
        /// Creates Zone items from region by label number,
        /// limiting the zone height to the maximum label length
        /// </summary>
        /// <param name="region">UDF region</param>
        /// <param name="labelNumber">Label number</param>
        /// <param name="partInfo">Label part info</param>
        /// <param name="maxLabelLength">Maximum label length, 0 for no limit</param>
        /// <returns>Collection of zones built from label part info</returns>
		public static List<ZoneItem> CreateZonesWithMaxLength(PrintEngine.UDF.Region region, int labelNumber, LabelPartInfo partInfo, double maxLabelLength)
        {
            List<ZoneItem> zones = new List<ZoneItem>();
            LabelPartInfo partInfoClone = partInfo.Clone();
            var labelContent = region.LabelContents.Find(labelNumber);
            if (labelContent == null)
            {
                return zones;
            }

            // The null check on labelContent always passes here because of the earlier return.
            if (partInfoClone.IsContinuous && labelContent != null)
            {
                if (labelContent.OverrideLabelLength != null)
                {
                    partInfoClone.Height = labelContent.OverrideLabelLength.Value;

                    // On a continuous part with an override length, every zone takes the override
                    // height, capped at the maximum length.
                    foreach (LabelZoneInfo zoneInfo in partInfoClone.Zones)
                    {
                        // maxLabelLength is in inches, while zone heights are in thousandths. For
                        // example, 2.5 becomes 2500. A value of 0 means no limit.
                        if (maxLabelLength != 0d && partInfoClone.Height > (int)(maxLabelLength * 1000))
                        {
                            zoneInfo.Height = (int)(maxLabelLength * 1000);
                        }
                        else
                        {
                            zoneInfo.Height = partInfoClone.Height;
                        }
                    }
                }
            }

            zones = partInfoClone.Zones.Select(zoneInfo => new ZoneItem(zoneInfo, partInfoClone, false)).ToList();

            if (partInfoClone.Zones.Count == 0)
            {
                var z = new ZoneItem(partInfoClone);
                if (labelContent != null)
                {
                    if (labelContent.OverrideLabelLength != null)
                    {
                        z.UpdateFromPartInfo(partInfoClone, labelContent.OverrideLabelLength.Value);
                    }
                }

                zones.Add(z);
            }

            return zones;
        }

        /// <summary>
        /// Finds closest zone bounds to the point location
        /// </summary>
        /// <param name="entityRect">Entity rect</param>
        /// <param name="zones">List of zones</param>
        /// <returns>
        /// Closest zone to the point
        /// </returns>
        public static Guid GetClosestZone(Rect entityRect, IEnumerable<ZoneItem> zones)
        {
            Guid id = Guid.Empty;
            // The first print zone always replaces this starting minimum, since any real distance
            // is smaller.
            double deltaMin = Double.MaxValue;
            foreach (var zone in zones)
            {
                if (zone.Type != ZoneType.PrintZone)
                {
                    continue;
                }

                // The entity's top-left point must lie strictly inside the zone, so a point
                // exactly on a zone edge falls through to the distance test.
                if (zone.BoundsRect.X < entityRect.X && zone.BoundsRect.X + zone.BoundsRect.Width > entityRect.X
                    && zone.BoundsRect.Y < entityRect.Y && zone.BoundsRect.Y + zone.BoundsRect.Height > entityRect.Y)
                {
                    return zone.Id;
                }

                // Otherwise zones are ranked by the distance between centres. For example, an
                // offset of 3 and 4 dots gives a distance of 5.
                double deltaX = entityRect.GetCenter().X - zone.BoundsRect.GetCenter().X;
                double deltaY = entityRect.GetCenter().Y - zone.BoundsRect.GetCenter().Y;
                double sqX = Math.Pow(deltaX, 2);
                double sqY = Math.Pow(deltaY, 2);
                double absDelta = Math.Sqrt(sqX + sqY);
                if (absDelta < deltaMin)
                {
                    id = zone.Id;
                    deltaMin = absDelta;
                }
            }

            // Guid.Empty is returned when the sequence holds no print zones.
            return id;
        }


        /// <summary>
        /// Obtains object's width and scale value to fit in zone
        /// </summary>
        /// <param name="region">Region of object</param>
        /// <param name="labelObject">UDF label object</param>
        /// <param name="labelNumber">Label number</param>
        /// <param name="cache">to store result of text measuring</param>
        /// <returns>
        /// List of object width and scale value
        /// </returns>
        public static AutoFitResult AutoSizeFixedRichTextEntity(Region region, EntityBase labelObject, int labelNumber, IDictionary<string, IList<AutoFitData>> cache)
        {
            return AutoFitEngine.Instance.AutoSizeFixedRichTextEntity(region, labelObject, labelNumber, cache);
        }

        /// <summary>
        /// Adds Background image to template region in center of the region
        /// </summary>
        /// <param name="templateRegion">Template region</param>
        /// <param name="backgroundImage">Image file name</param>
        /// <returns>Image entity with background image</returns>
        internal static ImageEntity AddBackgroundImageToTemplate(Region templateRegion, string backgroundImage)
        {
            var imageEntity = UdfObjectCreationHelper.CreateImageObject(templateRegion, backgroundImage);
            imageEntity.SetProperty("IsPrePrintedImage", true);
            imageEntity.Width = templateRegion.PageProperties.SubLabelWidth;
            imageEntity.Height = templateRegion.PageProperties.SubLabelHeight;

            // In landscape, the image is rotated 90 degrees about the origin and then shifted. For
            // example, width 4 and height 2 give a shift of (-1, 1), which places the rotated
            // image back over the label.
            imageEntity.Resize(1, 1);
            if (templateRegion.PageProperties.PageOrientation == PageOrientation.Landscape)
            {
                imageEntity.Rotate(new Point(0, 0), 90);
                double labelWidth = templateRegion.PageProperties.SubLabelWidth / 2;
                double labelHeight = templateRegion.PageProperties.SubLabelHeight / 2;
                double tempx = labelHeight - labelWidth;
                double tempy = labelWidth - labelHeight;
                imageEntity.Position = new Point(tempx, tempy);
            }

            imageEntity.SizeType = SizingType.Fill;
            imageEntity.CanMove = false;
            imageEntity.CanPrint = false;
            imageEntity.CanSelect = false;
            imageEntity.IsTemplate = true;
            var widthDif = Math.Abs(imageEntity.Width - imageEntity.OriginalBitmapWidth);
            var heightDif = Math.Abs(imageEntity.Height - imageEntity.OriginalBitmapHeight);
            // If the image size is within 1/16 of the bitmap size in both directions, Crop is used
            // instead of Fill so the pixels are not resampled.
            const double eps = 1.0 / 16; // round to one single Dot at 300 dpi
            if (widthDif < eps && heightDif < eps)
            {
                imageEntity.SizeType = SizingType.Crop;
            }

            // A template with no labels stores the image on label 0. Otherwise the same image
            // instance is added to every existing label.
            if (templateRegion.LabelContents.Count == 0)
            {
                templateRegion.AddLabelEntity(imageEntity, 0, 0);
            }
            else
            {
                foreach (var labelContent in templateRegion.LabelContents)
                {
                    templateRegion.AddLabelEntity(imageEntity, labelContent.LabelNumber);
                }
            }

            return imageEntity;
        }

        /// <summary>
        /// Set all regions and templates Additional sizes - label length, heigth and width from label part info
        /// </summary>
        /// <param name="regionCollection">UDF Regions</param>
        /// <param name="partInfo">Part info to get sizes from</param>
        internal static void AdjustLayoutSizes(RegionCollection regionCollection, LabelPartInfo partInfo)
        {
            foreach (var region in regionCollection)
            {
                partInfo.UpdateRegionFromPartInfo(region, false);
            }
        }

        /// <summary>
        /// Used for design update when switch from one part to another.
        /// Adds additional layout and template, adds background image, changes sizes etc.
        /// </summary>
        /// <param name="design">Design to update</param>
        /// <param name="partInfo">Part information to build design from</param>
        /// <param name="backgroundImage">Background image</param>
        internal static void UpdateDesignFromNewPart(Design design, LabelPartInfo partInfo, string backgroundImage)
        {
            // Old preprinted images are removed first, so switching parts never leaves two
            // background images.
            RemoveBackgroundImageFromDesign(design);

            // A double-sided part gets a second region. Moving to a single-sided part drops the
            // second one, so at most two regions are expected.
            if (partInfo.IsDoubleSided && design.Regions.Count < 2)
            {
                UdfObjectCreationHelper.CreateRegionAndAddToDesign(design, partInfo, string.Empty);
            }
            else if (!partInfo.IsDoubleSided && design.Regions.Count > 1)
            {
                design.Regions.RemoveAt(1);
            }

            AdjustLayoutSizes(design.Regions, partInfo);
            AdjustLayoutSizes(design.TemplateRegions, partInfo);

            // The background image is added after resizing, so it takes the new sub-label size.
            AddBackgroundImageToDesign(design, partInfo, backgroundImage);
        }

        /// <summary>
        /// Checks all rich text entities bounds and compares their position to zones locations.
        /// </summary>
        /// <param name="retValue">Method call result. List of entities which are out of zones bounds</param>
        /// <param name="labelNumber">Label number</param>
        /// <param name="labelContent">Label to check for out of zones bounds</param>
        /// <param name="region">Region to find the zones in</param>
        /// <param name="partInfo">Part, zone information</param>
        /// <param name="isLineMode">Indicates wether check lines</param>
        /// <param name="MaxLabelLength">
        /// Maximum label length limiting the zone height, 0 for no limit
        /// </param>
        internal static void CheckLabelContentsForBounds(IList<EntityErrorState> retValue, int labelNumber, PrintEngine.UDF.LabelContent labelContent, PrintEngine.UDF.Region region, LabelPartInfo partInfo, bool isLineMode, double MaxLabelLength = 0)
        {
            // A null label produces no errors.
            if (labelContent != null)
            {
                // Zones are built with the maximum length limit, so continuous parts are checked
                // against the clipped height.
                var zones = CreateZonesWithMaxLength(region, labelNumber, partInfo, MaxLabelLength);
                foreach (EntityBase entity in labelContent.LabelEntities.GetNonContainerEntities())
                {
                    if (entity is RichTextEntity || entity is BarcodeEntity)
                    {
                        var renderer = RendererFactory.GetRenderer(entity.TypeId);
                        Rect bounds;
                        try
                        {
                            bounds = renderer.CalculateBounds(entity, true);
                        }
                        catch (Exception ex)
                        {
                            ProxyLogger.Instance.Error(ex);
                            bounds = new Rect(entity.Position.X, entity.Position.Y, entity.Width, entity.Height);
                        }

                        // For an entity inside a zone container, the bounds computed above are
                        // replaced by unclipped bounds rotated around the zone's rotation anchor.
                        // This way the zone check sees the on-label position.
                        if (entity.Parent is ZoneContainerEntity zone)
                        {
                            StackedTextHelper helper = new StackedTextHelper(zone.ParentRegion, labelNumber, zone.ZoneId);
                            // The cached zone data must be refreshed before BoundsInInches and
                            // Rotation are read.
                            helper.UpdateCachedData();
                            bounds = renderer.CalculateBounds(entity);
                            var anchorPoint =
                                helper.BoundsInInches.GetRotationAncorPoint(helper.Zone.RotationAnchor).InchesToDots();
                            bounds = new RotateTransform(helper.Rotation, anchorPoint.X, anchorPoint.Y).TransformBounds(bounds);
                        }

                        bool isOutOfBounds = !IsInZone(bounds, zones);

                        RichTextEntity richTextEntity = entity as RichTextEntity;

                        if (richTextEntity != null)
                        {
                            Guid zoneId = Guid.Empty;
                            ZoneContainerEntity zoneContainerEntity = null;
                            bool isAnchorPointInZone = IsAnchorPointInZone(bounds, zones, ref zoneId);
                            if (isAnchorPointInZone)
                            {
                                zoneContainerEntity = GetZoneContainer(zoneId, labelContent);
                            }

                            // if anchor point is out of printable zone find closest zone and get zone container
                            if (!isAnchorPointInZone)
                            {
                                zoneContainerEntity = GetZoneContainer(GetClosestZone(bounds, zones), labelContent);
                            }

                            // wiremarked text beyond the last original line is not out of bounds
                            if (zoneContainerEntity != null)
                            {
                                // Wiremarked lines numbered after the last original text line are
                                // never reported as out of bounds.
                                if (zoneContainerEntity.IsWiremarked &&
                                    zoneContainerEntity.LineNumberOfLastOriginalText < richTextEntity.LineNumber)
                                {
                                    isOutOfBounds = false;
                                }
                            }
                        }

                        #region Check logo bounds if it preprinted

                        // Preprinted graphics are exempt from the printable-zone error.
                        if (isOutOfBounds)
                        {
                            EntityWithDynamicProperties entityWithDynamic = entity as EntityWithDynamicProperties;
                            if (entityWithDynamic != null && entityWithDynamic.IsPreprintedGraphic())
                            {
                                isOutOfBounds = false;
                            }
                        }

                        #endregion

                        if (isOutOfBounds)
                        {
                            var error = new EntityErrorState();
                            error.LabelNumber = labelNumber;
                            error.EntityId = entity.ID;
                            error.EntityTypeId = entity.TypeId;
                            error.ErrorState = ErrorState.NotInPrintableZone;
                            error.AutoFitType = isLineMode ? AutoFit.Text : AutoFit.FixedBounds;
                            // Only unrotated or right-angle-rotated text outside line mode can
                            // switch to Text auto-fit, and only when its top-left corner sits
                            // inside the best-overlapping zone.
                            if (!isLineMode && entity.Rotation % 90 == 0 && richTextEntity != null)
                            {
                                var parentZone = GetZoneWithLargestIntersection(zones, bounds, new Size(0, 0.1));
                                if (parentZone != null && IsEntityTopLeftIsOutOfPrintableZone(parentZone, bounds))
                                {
                                    error.AutoFitType = AutoFit.Text;
                                }
                            }

                            retValue.Add(error);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Checks all fixed size rich text entities and compares their bounds with their requested bounds locations.
        /// </summary>
        /// <param name="retValue">Method call result. List of entities which are out of his bounds</param>
        /// <param name="labelNumber">Label number</param>
        /// <param name="labelContent">Label to check for out of zones bounds</param>
        /// <param name="region">Region to find the zones in</param>
        /// <param name="checkEmptyEntities">If false then empty entities will be ignored - used in case of new entity checking</param>
        internal static void CheckFixedRichTextForBounds(IList<EntityErrorState> retValue, int labelNumber, LabelContent labelContent, Region region, bool checkEmptyEntities = true)
        {
            if (labelContent == null)
            {
                return;
            }

            foreach (RichTextEntity entity in labelContent.LabelEntities.GetNonContainerEntities().OfType<RichTextEntity>())
            {
                if (!entity.IsFixedSize)
                {
                    continue;
                }

                // When checkEmptyEntities is false, entities with empty text are skipped so a
                // just-created entity is not flagged.
                if (!checkEmptyEntities && string.IsNullOrEmpty(entity.Value.Text))
                {
                    continue;
                }

                var textRenderer = RendererFactory.GetRenderer(entity.TypeId) as ITextRenderer;
                // Vertical margins are trimmed only for template entities that request it, and the
                // height limit below follows the same rule.
                Size measure = textRenderer.MeasureWithMargins(entity, entity.TrimVerticalMargins && entity.IsTemplate);
                // Values are rounded to 3 decimals so floating noise does not cause false overflow
                // errors.
                measure.Width = measure.Width.Round(3);
                measure.Height = measure.Height.Round(3);
                var maxWidth = entity.Width.InchesToDots().Round(3);
                var maxHeight = entity.Height.InchesToDots().Round(3);
                if (entity.TrimVerticalMargins && entity.IsTemplate)
                {
                    maxHeight = textRenderer.CalculateBounds(entity).Height.Round(3);
                }

                bool isOutOfTextBounds = false;
                // Entities with a parent are checked for width only, because their height is not
                // limited here.
                if (entity.Parent != null)
                {
                    if (measure.Width > maxWidth)
                    {
                        isOutOfTextBounds = true;
                    }
                }
                else
                {
                    if (((measure.Width > maxWidth) || (measure.Height > maxHeight)))
                    {
                        isOutOfTextBounds = true;
                    }
                }

                if (isOutOfTextBounds)
                {
                    var error = new EntityErrorState();
                    error.LabelNumber = labelNumber;
                    error.EntityId = entity.ID;
                    error.EntityTypeId = entity.TypeId;
                    error.ErrorState = ErrorState.TextOutsideOfTemplateBounds;
                    error.AutoFitType = AutoFit.FixedBounds;
                    retValue.Add(error);
                }
            }
        }

        /// <summary>
        /// Copy LabelEntity objecto to all selected interaval of labels
        /// </summary>
        /// <param name="startLabel">Label number to copy to</param>
        /// <param name="numberOfLabels">Number of labels to copy to</param>
        /// <param name="everyNLabels">Every N-th label to wrtie</param>
        /// <param name="entity">Entity to copy</param>
        /// <param name="copyLabelSurfaceNumber">Label Surface number to copy from</param>
        /// <param name="label">Label to write to</param>
        /// <param name="design">Desing to add template from</param>
        /// <param name="isLineMode">Indicates wether copy edited text in any line mode adjacent labels</param>
        /// <returns>New entity that was added to the labels</returns>
        internal static EntityBase CopyLabelEntityToLabels(
          int startLabel,
          int numberOfLabels,
          int everyNLabels,
          EntityBase entity,
          int copyLabelSurfaceNumber,
          Label label,
          Design design,
          bool isLineMode)
        {
            // This is the last label hit when stepping from startLabel by everyNLabels. For
            // example, start 3, 4 labels, step 2 gives 3, 5, 7, 9, so the last label is 9.
            int lastLabel = startLabel + (numberOfLabels * everyNLabels) - everyNLabels;
            bool moveStart = false;
            // If the source label sits just before the range, the range is extended backwards to
            // include it. The range stays a regular sequence and a single add call can be used.
            if (copyLabelSurfaceNumber == startLabel - everyNLabels)                     //  _ X _ x _ x
            {
                moveStart = true;
                startLabel = startLabel - everyNLabels;
            }

            // The same applies when the source label sits just after the range.
            if (copyLabelSurfaceNumber == lastLabel + everyNLabels)                         //  x _ x _ x _ X
            {
                moveStart = true;
                lastLabel = lastLabel + everyNLabels;
            }

            // Labels past the last printable one first receive template contents, so the copy
            // lands on fully built labels.
            if (label.Region.OwnerDesign.TemplateRegions.Count > 0
               && lastLabel > label.Region.LabelContents.LastPrintableLabelNbr)
            {
                AddTemplateItemsToNewLabels(design, label.Region.LabelContents.LastPrintableLabelNbr + 1, lastLabel, isLineMode);
            }

            Guid? currentZoneId = label.Region.LabelContents.FindZoneIdByLabelEntity(entity);
            EntityBase clone = entity.Clone();
            // The unbind happens on the clone, so the source entity keeps its data binding.
            if (clone.SupportsDataBinding)
            {
                ((IDataBoundEntity)clone).Unbind();  //  copied entities are not databound
            }

            RichTextEntity currentEntityText = clone as RichTextEntity;
            if (moveStart)
            {
                if (isLineMode && currentEntityText != null)
                {
                    IList<EntityBase> labelObjects = label.Region.GetLabelObjectTextWithLineNumbers(currentEntityText.LineNumber, currentEntityText.LineNumber);
                    List<EntityBase> entitiesToDelete = new List<EntityBase>();
                    // Line mode requires the entity to be inside a zone, because
                    // currentZoneId.Value is read here.
                    IEnumerable<ZoneContainerEntity> zones = label.Region.GetZoneContainers(currentZoneId.Value);
                    foreach (EntityBase labelObject in labelObjects)
                    {
                        foreach (ZoneContainerEntity zone in zones)
                        {
                            if (zone.LabelEntities.Contains(labelObject))
                            {
                                entitiesToDelete.Add(labelObject);
                            }
                        }
                    }

                    foreach (var item in entitiesToDelete)
                    {
                        // Text already on the same line in this zone is removed across the range
                        // before the clone is added, so each label ends with one entity on that
                        // line.
                        label.Region.RemoveLabelEntity(item, startLabel, lastLabel, everyNLabels, currentZoneId.Value, true);
                    }
                }

                if (currentZoneId.HasValue)
                {
                    label.Region.AddLabelEntity(clone, startLabel, lastLabel, everyNLabels, LabelProcessingDirection.Forward, currentZoneId.Value);
                }
                else
                {
                    label.Region.AddLabelEntity(clone, startLabel, lastLabel, everyNLabels, LabelProcessingDirection.Forward);
                }
            }
            else
            {
                // One extra slot is reserved for the source label. It is dropped again if the
                // source already falls on the range.
                int itemsCount = numberOfLabels + 1;
                bool isStartLabel = false;
                // The loop runs numberOfLabels times, so each range position is compared once with
                // the source label.
                for (int i = 0; i < itemsCount - 1; i++)
                {
                    if (copyLabelSurfaceNumber == startLabel + (i * everyNLabels))     //  currentH X o o o currentH 
                    {
                        isStartLabel = true;
                        itemsCount--;
                    }
                }

                int[] labelsCollection = new int[itemsCount];
                if (!isStartLabel)
                {
                    for (int i = 0; i < itemsCount - 1; i++)
                    {
                        labelsCollection[i] = startLabel + (i * everyNLabels);     //  o o currentH X o o o o
                    }

                    // The source label goes last, so the clone also replaces the original on it.
                    labelsCollection[itemsCount - 1] = copyLabelSurfaceNumber;
                }
                else
                {
                    for (int i = 0; i < itemsCount; i++)
                    {
                        labelsCollection[i] = startLabel + (i * everyNLabels);     //  o o oX o o o o o o o
                    }
                }

                if (isLineMode && currentEntityText != null)
                {
                    IList<EntityBase> labelObjects = label.Region.GetLabelObjectTextWithLineNumbers(currentEntityText.LineNumber, currentEntityText.LineNumber);
                    List<EntityBase> entitiesToDelete = new List<EntityBase>();
                    IEnumerable<ZoneContainerEntity> zones = label.Region.GetZoneContainers(currentZoneId.Value);
                    foreach (EntityBase labelObject in labelObjects)
                    {
                        foreach (ZoneContainerEntity zone in zones)
                        {
                            if (zone.LabelEntities.Contains(labelObject))
                            {
                                entitiesToDelete.Add(labelObject);
                            }
                        }
                    }

                    foreach (var item in entitiesToDelete)
                    {
                        label.Region.RemoveLabelEntity(item, labelsCollection, currentZoneId.Value, false, true);
                    }
                }

                if (currentZoneId.HasValue)
                {
                    label.Region.AddLabelEntity(clone, labelsCollection, currentZoneId.Value);
                }
                else
                {
                    label.Region.AddLabelEntity(clone, labelsCollection);
                }
            }

            // The original is always removed from the source label, because the clone added above
            // takes its place.
            label.Region.RemoveLabelEntity(entity, copyLabelSurfaceNumber, true, false);
            return clone;
        }

        /// <summary>
        /// Do clone and unbind entity for copy/paste
        /// </summary>
        /// <param name="labelEntity">label object</param>
        /// <returns>New clone object</returns>
        public static EntityBase CloneLabelEntityForClipboard(EntityBase labelEntity)
        {
            EntityBase cloneEntity = labelEntity.Clone();
            if (cloneEntity.SupportsDataBinding)
            {
                var bindingEntity = cloneEntity as IDataBoundEntity;
                if (bindingEntity.IsDataBound)
                {
                    bindingEntity.Unbind();
                }
            }

            // A fresh ID and cleared parents keep the clipboard copy from colliding with, or
            // pointing into, the source label.
            cloneEntity.ID = Guid.NewGuid();
            cloneEntity.ParentRegion = null;
            cloneEntity.Parent = null;
            return cloneEntity;
        }

        /// <summary>
        /// Clone and add LabelEntity to the Label
        /// </summary>
        /// <param name="labelSurfaceNumber">Surface number of Label to copy from</param>
        /// <param name="labelNumberToInsert">Label number to add entity to</param>
        /// <param name="region">Parent Ragion of the Label</param>
        /// <param name="labelEntity">Entity to copy</param>
        /// <param name="isLineMode"> Line mode mode to add label with Line (includes additional labels by line)</param>
        /// <returns>New cloned label entity</returns>
        internal static EntityBase AddClonedLabelEntity(
          int labelSurfaceNumber,
          int labelNumberToInsert,
          Region region,
          EntityBase labelEntity,
          bool isLineMode)
        {
            Guid? currentZoneId = region.LabelContents.FindZoneIdByLabelEntity(labelEntity);
            EntityBase clone = labelEntity.Clone();
            // A new ID is given so the clone does not share identity with its source.
            clone.ID = Guid.NewGuid();

            // clone entitites are not databound
            if (clone.SupportsDataBinding)
            {
                ((IDataBoundEntity)clone).Unbind();
            }

            if (currentZoneId.HasValue)
            {
                region.AddLabelEntity(clone, labelNumberToInsert, currentZoneId.Value);
            }
            else
            {
                region.AddLabelEntity(clone, labelNumberToInsert);
            }

            return clone;
        }

        /// <summary>
        /// Clone and add ShapeToolEntity to the Label
        /// </summary>
        /// <param name="labelSurfaceNumber">Surface number of Label to copy from</param>
        /// <param name="labelNumberToInsert">Label number to add entity to</param> 
        /// <param name="selectedLabelEntities">List of selected entities</param>
        /// <param name="region">Parent Ragion of the Label</param>
        /// <param name="labelEntity">Entity to copy</param>
        /// <param name="isLineMode"> Line mode mode to add label with Line (includes additional labels by line)</param>
        /// <returns>Created label entity.</returns> 
        internal static CommandHistory.CreatedEntity CloneAndAddShapeEntities(
          int labelSurfaceNumber,
          int labelNumberToInsert,
          List<EntityBase> selectedLabelEntities,
          Region region,
          EntityBase labelEntity,
          bool isLineMode)
        {
            EntityBase clone = AddClonedLabelEntity(labelSurfaceNumber, labelNumberToInsert, region, labelEntity, isLineMode);

            // zone that contains the cloned entity
            Guid? currentZoneId = region.LabelContents.FindZoneIdByLabelEntity(clone);
            return new CreatedEntity(region, clone, labelNumberToInsert, currentZoneId);
        }

        /// <summary>
        /// Obtains object's width and scale value to fit in zone
        /// </summary>
        /// <param name="region">
        /// Region of object
        /// </param>
        /// <param name="labelObject">
        /// UDF label object
        /// </param>
        /// <param name="labelNumber">
        /// Label number
        /// </param>
        /// <param name="zones">
        /// Zone item
        /// </param>
        /// <param name="cache">Cache to store IMRS measuring result</param>
        /// <returns>
        /// List of object width and scale value
        /// </returns>
        public static AutoFitResult AutoSizeRichTextEntity(Region region, EntityBase labelObject, int labelNumber, List<ZoneItem> zones, IDictionary<string, IList<AutoFitData>> cache)
        {
            return AutoFitEngine.Instance.AutoSizeRichTextEntity(region, labelObject, labelNumber, zones.Select(x => new AutoFitEngine.ZoneItem(x.BoundsRect, x.Type == ZoneType.PrintZone)).ToList(), cache);
        }

        /// <summary>
        /// Gets maximum size of zone for entity selected
        /// Applicable only to fixed-size rich-text entities
        /// </summary>
        /// <param name="region">UDF region</param>
        /// <param name="labelObject">Test entity</param>
        /// <param name="labelNumber">Label number</param>
        /// <param name="zones">Zones collection</param>
        /// <returns>
        /// Size of bounding zone.
        /// Null if not found
        /// </returns>
        public static Size? GetSizePrintZoneForEntity(Region region, EntityBase labelObject, int labelNumber, IList<ZoneItem> zones)
        {
            Rect labelObjectRect = GetEntityRect(region, labelObject, labelNumber);
            ZoneItem parentZone = GetZoneWithLargestIntersection(zones, labelObjectRect, new Size(0, 0.1));
            if (parentZone != null)
            {
                // The size returned is the zone's right and bottom edges in inches, not its width
                // and height.
                return new Size(parentZone.BoundsRect.Right.DotsToInches(), parentZone.BoundsRect.Bottom.DotsToInches());
            }

            return null;
        }

        /// <summary>
        /// Get rotated bounds of the entity
        /// </summary>
        /// <param name="region">Entity region</param>
        /// <param name="labelObject">Entity itself</param>
        /// <param name="labelNumber">Label number</param>
        /// <returns>Entity rect</returns>
        private static Rect GetEntityRect(Region region, EntityBase labelObject, int labelNumber)
        {
            Rect result = RendererFactory.GetRenderer(labelObject.TypeId).CalculateBounds(labelObject);

            Guid? currentZoneId = region.LabelContents.FindZoneIdByLabelEntity(labelObject);
            if (currentZoneId.HasValue)
            {
                ZoneContainerEntity zoneContainer = region.GetZoneContainer(currentZoneId.Value, labelNumber, false);
                Rect zoneBounds = zoneContainer.ZoneBounds.InchesToDots();
                var currentZoneCenterX = zoneBounds.X + zoneBounds.Width / 2;
                var currentZoneCenterY = zoneBounds.Y + zoneBounds.Height / 2;
                // A zoned entity is rotated around its zone's centre, so the intersection test
                // uses its on-label position.
                result = new RotateTransform(zoneContainer.Rotation, currentZoneCenterX, currentZoneCenterY).
                    TransformBounds(result);
            }

            return result;
        }

        /// <summary>
        /// Scale RectangleBounds occluded by Rotation matrix on pitch of 0.01 dots
        /// Search continues while differential value between upper and lower border is greater than 0.001
        /// Upper border value is being decreased during search according to lower border occluded by Rotation Matrix
        /// </summary>
        /// <param name="boundsToFit">UDF object Rectangular bounding box</param>
        /// <param name="rotation">Angle of Rotation in degrees</param>
        /// <param name="bounds">Write Area Rectangular Bounding Box</param>
        /// <returns>Scaled Rectangular Bounding Box</returns>
        private static Rect ScaleRotatedBounds(Rect boundsToFit, RotateTransform rotation, Rect bounds)
        {
            // The scale is searched between 0 and 1, so the result is never larger than the input
            // rectangle.
            double upperScale = 1;
            double lowerScale = 0;
            int maxSearchSteps = 1000;
            Rect resultBounds = Rect.Empty;
            // The search starts at full size, so an unscaled box that already fits passes on the
            // first try.
            double scaleStep = upperScale;
            do
            {
                Rect scaledBoundsAroundCenter = new ScaleTransform(scaleStep, scaleStep, rotation.CenterX, rotation.CenterY)
                    .TransformBounds(boundsToFit);

                bool rotatedBoundsFitsPrintingArea = bounds.Contains(rotation.TransformBounds(scaledBoundsAroundCenter));

                if (rotatedBoundsFitsPrintingArea)
                {
                    if (upperScale - lowerScale < 0.001)
                    {
                        return scaledBoundsAroundCenter;
                    }

                    lowerScale = scaleStep;
                    resultBounds = scaledBoundsAroundCenter;
                }
                else
                {
                    upperScale = scaleStep;
                }

                // Once the interval is narrower than 0.001, the last scale that fitted is
                // returned; this is Rect.Empty if no tried scale fitted.
                if (upperScale - lowerScale < 0.001)
                {
                    return resultBounds;
                }

                // Bisection step: with lower 0 and upper 1 the next try is 0.5, then 0.75 if 0.5
                // fit, or 0.25 if it did not.
                scaleStep = lowerScale + ((upperScale - lowerScale) / 2);
            }
            while (maxSearchSteps-- > 0);

            // This is reached only if 1000 halvings have not narrowed the interval below 0.001.
            return Rect.Empty;
        }

        private static bool IsInZone(Rect entityRect, IEnumerable<ZoneItem> zones)
        {
            foreach (var z in zones)
            {
                if (z.Type != ZoneType.PrintZone)
                {
                    continue;
                }

                // A zone counts only if it contains the whole entity rectangle. The comparison is
                // rounded because rotated bounds pick up tiny coordinate errors.
                if (z.BoundsRect.ContainsWithRound(entityRect, 0))        //  !!! DO NOT USE CONTAINS(...) method  without precision. Transformation destroys  bound rect coordinates
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Determines whether anchor point of text in zone
        /// </summary>
        /// <param name="entityRect">entity rect</param>
        /// <param name="zones">list of zones</param>
        /// <param name="zoneId">container id</param>
        /// <returns>Boolean value whether container anchor point in zone</returns>
        private static bool IsAnchorPointInZone(Rect entityRect, IEnumerable<ZoneItem> zones, ref Guid zoneId)
        {
            foreach (var z in zones)
            {
                if (z.Type != ZoneType.PrintZone)
                {
                    continue;
                }

                // Only the top-left corner is tested here. A rectangle hanging past the right or
                // bottom edge still counts as anchored in the zone.
                if (z.BoundsRect.Contains(entityRect.TopLeft))
                {
                    zoneId = z.Id;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Gets zone container by its id
        /// </summary>
        /// <param name="zoneId">Zone Id</param>
        /// <param name="labelContent">Label contents</param>
        /// <returns>Zone container entity</returns>
        private static ZoneContainerEntity GetZoneContainer(Guid zoneId, LabelContent labelContent)
        {
            var zone = labelContent.LabelEntities.
              FindZoneContainer(zoneId);
            return zone;
        }

        /// <summary>
        /// Find zone with the greatest intersection area for entity rect. 
        /// Only intersection with area greater then minIntersection is considered.
        /// </summary>
        /// <param name="zones">Zone items list</param>
        /// <param name="entityRect">Entity rect</param>
        /// <param name="minIntersection">Minimum intersection value, new Size(0, 0.1)</param>
        /// <returns>Zone item which inersection with entity rect is maximum</returns>
        public static ZoneItem GetZoneWithLargestIntersection(IList<ZoneItem> zones, Rect entityRect, Size minIntersection)
        {
            double maxIntersectArea = 0;
            ZoneItem maxIntersectZone = null;
            foreach (var zone in zones)
            {
                if (zone.Type != ZoneType.PrintZone)
                {
                    continue;
                }

                Rect intersectRect = zone.BoundsRect;
                intersectRect.Intersect(entityRect);
                // Zones whose overlap is thinner than the minimum size are ignored. With Size(0,
                // 0.1), an overlap less than 0.1 high is skipped.
                if (intersectRect.IsEmpty
                  || intersectRect.Width < minIntersection.Width
                  || intersectRect.Height < minIntersection.Height)
                {
                    continue;
                }

                double area = intersectRect.Width * intersectRect.Height;
                // The comparison is strict, so on equal areas the earlier zone wins. A zero-area
                // overlap never selects a zone.
                if (area > maxIntersectArea)
                {
                    maxIntersectZone = zone;
                    maxIntersectArea = area;
                }
            }

            return maxIntersectZone;
        }

        /// <summary>
        /// Checks whether the top left point of the entity is not left of or above the parent zone
        /// </summary>
        /// <param name="parentZone">parent zone</param>
        /// <param name="entityRect">entity rect</param>
        /// <returns>bool</returns>
        private static bool IsEntityTopLeftIsOutOfPrintableZone(ZoneItem parentZone, Rect entityRect)
        {
            if (parentZone != null)
            {
                // This returns true when the top-left corner is not left of or above the zone,
                // which is the opposite of what the method name suggests.
                return !(entityRect.Left < parentZone.BoundsRect.Left) && !(entityRect.Top < parentZone.BoundsRect.Top);
            }

            return false;
        }

        /// <summary>
        /// Removes duplicate Lines entities (with the same LineIndex) on labels.
        /// </summary>
        /// <param name="listCreatedTemplateItems">List containing new template entities collection</param>
        private static void DeleteDuplicateLines(List<CommandHistory.CreatedEntity> listCreatedTemplateItems)
        {
            var createdItemsGroupedByRegion = listCreatedTemplateItems.GroupBy(x => x.Region);
            foreach (var group in createdItemsGroupedByRegion)
            {
                Region region = group.Key;
                IEnumerable<EntityBase> entities = group.Select((CommandHistory.CreatedEntity x) => x.LabelEntity);
                LabelContentHelper.DeleteDuplicateLines(region, entities);
            }
        }

        /// <summary>
        /// Adds background image to design
        /// </summary>
        /// <param name="design">Design to add to</param>
        /// <param name="partInfo">Part info</param>
        /// <param name="backgroundImage">Background image</param>
        private static void AddBackgroundImageToDesign(Design design, LabelPartInfo partInfo, string backgroundImage)
        {
            // A missing or nonexistent file leaves the design without a background image.
            if (string.IsNullOrEmpty(backgroundImage)
              || !System.IO.File.Exists(backgroundImage))
            {
                return;
            }

            for (int i = 0; i < design.Regions.Count; i++)
            {
                Region region = design.Regions[i];
                Region templateRegion = null;
                // Each region pairs with the template region at the same index. A missing template
                // region is made as an empty clone of that region.
                if (i < design.TemplateRegions.Count)
                {
                    templateRegion = design.TemplateRegions[i];
                }
                else
                {
                    templateRegion = region.Clone(false);
                    templateRegion.LabelContents.Clear();
                    templateRegion.LabelEntities.Clear();
                    templateRegion.GenerateEmptyLabelContents = false;
                    design.TemplateRegions.Add(templateRegion);
                }

                AddBackgroundImageToTemplate(templateRegion, backgroundImage);
            }
        }

        /// <summary>
        /// Removes all background images from design
        /// </summary>
        /// <param name="design">Design to remove from</param>
        private static void RemoveBackgroundImageFromDesign(Design design)
        {
            // The sets are copied into lists first, because entities are removed while the loop
            // runs.
            foreach (Region region in design.Regions.Union(design.TemplateRegions).ToList())
            {
                foreach (var entity in region.LabelEntities.OfType<EntityWithDynamicProperties>().ToList())
                {
                    if (entity.IsPreprintedGraphic())
                    {
                        region.RemoveLabelEntity(entity);
                    }
                }
            }

            // Template regions are dropped only when none of them has any label content left after
            // empty contents are removed.
            bool canRemoveTemplangeRegion = true;
            foreach (Region region in design.TemplateRegions)
            {
                region.LabelContents.RemoveEmptyContents();
                if (region.LabelContents.Count > 0)
                {
                    canRemoveTemplangeRegion = false;
                }
            }

            if (canRemoveTemplangeRegion)
            {
                design.TemplateRegions.Clear();
            }
        }

        #endregion
    }
}
