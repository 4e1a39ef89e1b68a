/*
 * Places spreadsheet data onto label designs. For each column of a data scheme and each format of
 * that column, a prototype entity is built, cloned for every data row, filled with that row's
 * value and added to one or more label numbers of a design region. Apply drives the work,
 * SetupPrototype shapes the prototype, and AddEntityToRegion either fills a line of a zone
 * container or replaces a template entity, returning what it removed. A default prototype set
 * beforehand through SetDefaultEntityProtoType takes the place of the per-format prototype for
 * every column format. All removals made during one Apply call are gathered into one list that
 * Apply returns.
 */
using PrintEngine.BarcodeLibrary;
using PrintEngine.UDF;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using PrintEngine.Renderers;
using PrintEngine.Common;
using PrintEngine.UDF.Databinding;
using PrintEngine.LabelEditor;
using PrintEngine.Common.Framework.Extensions;

namespace TORVOVO.Common.Components
{
    /// <summary>
    /// Layout manager with a fixed Id; an instance keeps the default prototype state between
    /// SetDefaultEntityProtoType and Apply.
    /// </summary>
    [Serializable]
    public class ExcelLayoutManager : IUdfDataLayoutManager
    {
        /// <summary>
        /// Upper bound used by GetEndLabelNumber, whose result never exceeds this value minus one.
        /// </summary>
        public const int MaxNumberOfLabels = 10000;

        /// <summary>
        /// Optional prototype that, when set, is used for every column format instead of one built
        /// from the format.
        /// </summary>
        private EntityBase DefaultEntityProtoType;
        /// <summary>
        /// Human-readable prototypes derived from DefaultEntityProtoType; Apply hands them to the
        /// barcode human-readable helper for each row.
        /// </summary>
        private IEnumerable<EntityBase> DefaultHumanReadablePrototypes;

        /// <summary>
        /// Returns the same constant for every instance.
        /// </summary>
        public Guid Id => _id;

        /// <summary>
        /// Stores the prototype and derives its human-readable prototypes in one step, so both
        /// fields stay matched; it must be called before Apply to affect placement.
        /// </summary>
        public void SetDefaultEntityProtoType(EntityBase entityBase)
        {
            DefaultEntityProtoType = entityBase;
            DefaultHumanReadablePrototypes = DataLayoutManagerHelper.GetDefaultHumanReadableEntityProtoTypes(entityBase);
        }

        public EntityBase GetDefaultEntityProtoType()
        {
            return DefaultEntityProtoType;
        }

        private int StartingLabelNumber { get; set; }

        /// <summary>
        /// affectedLabelNumbers is read by position: for one column format, row r and copy c use
        /// index r × NumberOfCopies + c, so the array needs at least RowCount × NumberOfCopies
        /// entries, and an empty array throws at the first statement. For example, with 2 copies,
        /// row 1 copy 1 reads index 3, then adds the format's LabelNumberOffset.
        /// </summary>
        public IEnumerable<DeletedEntity> Apply(UdfDataScheme udfDataScheme, Design design, int[] affectedLabelNumbers)
        {
            // The first affected label is remembered.
            StartingLabelNumber = affectedLabelNumbers[0];
            var deletedEntities = new List<DeletedEntity>();

            // One height map shared by every barcode adjustment in this call, keyed by an integer
            // and a barcode type.
            var newHeightDict = new Dictionary<Tuple<int, BarcodeType>, double[]>();

            foreach (var column in udfDataScheme.Columns)
            {
                // The column's position in TableToUse serves both to read records and as the
                // entity's DataColumn.
                var colNumber = udfDataScheme.TableToUse.Columns.IndexOf(column);

                foreach (var columnFormat in column.ColumnFormats)
                {
                    // Counts label slots used by earlier rows of this column format; it restarts
                    // at zero for each format, so every format begins again at the start of
                    // affectedLabelNumbers.
                    int copyCount = 0;
                    // One prototype per column format; each row works on its own clone of it.
                    var prototype = SetupPrototype(columnFormat, design);
                    for (int rowNumber = 0; rowNumber < udfDataScheme.ResultTable.RowCount; rowNumber++)
                    {
                        var rawValues = udfDataScheme.ResultTable.GetRecord(colNumber, rowNumber);
                        var prototypeClone = prototype.Clone();

                        var dbEntity = prototypeClone as IDataBoundEntity;

                        // Every placed entity must be data-bound, because binding details and the
                        // value are written through IDataBoundEntity.
                        if (dbEntity == null)
                        {
                            throw new InvalidOperationException();
                        }

                        // These fields record which scheme, column, row and format produced the
                        // entity.
                        dbEntity.DataSchemeId = udfDataScheme.SchemeId;
                        dbEntity.DataColumn = colNumber;
                        dbEntity.DataRow = rowNumber;
                        dbEntity.ColumnFormatIndex = column.GetFormatIndex(columnFormat);

                        SetValueFromData(dbEntity, rawValues);

                        var entity = dbEntity as EntityBase;
                        // The human-readable prototype list is computed once per row and reused
                        // for each copy.
                        var protoList = entity is EntityBase ? BarcodeHumanReadableEntitiesHelper.GetHumanReadablePrototypeList(entity, DefaultHumanReadablePrototypes) : null;
                        try
                        {
                            // Barcodes with an empty value skip size adjustment.
                            if (dbEntity is BarcodeEntity && ((BarcodeEntity)dbEntity).Value != string.Empty)
                            {
                                BarcodeLayoutHelper.AdjustBarcodeAndEnforceMinMaxBounds(dbEntity as BarcodeEntity, 0, newHeightDict);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Exceptions are filtered by their inner exception: encoding, length
                            // and argument failures are swallowed and the barcode stays
                            // unadjusted; any other, including one with no inner exception,
                            // propagates and ends Apply.
                            if (!(ex.InnerException is EncodingException ||
                                ex.InnerException is InvalidLengthException ||
                                ex.InnerException is ArgumentException))
                            {
                                throw;
                            }
                        }

                        // Auto-fit text is fitted once per row, before copies are made, to the
                        // entity's size converted from inches to dots; if the renderer is not a
                        // text renderer the text is left as it is.
                        if (dbEntity is RichTextEntity autoFitEntity && autoFitEntity.AutoFit)
                        {
                            if (RendererFactory.GetRenderer(autoFitEntity.TypeId) is ITextRenderer tr)
                            {
                                var originalSize = new Size(autoFitEntity.Width, autoFitEntity.Height);
                                originalSize = originalSize.InchesToDots();
                                tr.AutoFitTextToBounds(autoFitEntity, originalSize);
                            }
                        }

                        // Each copy gets its own clone of the filled row entity and its own label
                        // number.
                        for (int copyIndex = 0; copyIndex < udfDataScheme.DataPlacement.NumberOfCopies; copyIndex++)
                        {
                            var labelNumber = affectedLabelNumbers[copyIndex + copyCount] + columnFormat.LabelNumberOffset;
                            var targetRegion = design.Regions[columnFormat.SideIndex];
                            var entityToAdd = prototypeClone.Clone();

                            // Placing can remove an entity already on that label; removals are
                            // collected for the caller.
                            deletedEntities.AddRange(AddEntityToRegion(entityToAdd, targetRegion, labelNumber, columnFormat));

                            // Human-readable entities are attached to the copy first, so
                            // AddHumanReadableEntityToRegion then finds and places them.
                            BarcodeHumanReadableEntitiesHelper.AddHumanReadableEntitiesPrototypes(entityToAdd, protoList, labelNumber, hasDefaultEntityProtoType: (DefaultEntityProtoType != null));
                            AddHumanReadableEntityToRegion(entityToAdd, labelNumber, columnFormat, deletedEntities);

                            // Mirror handling runs only when the region has mirror-linked entities
                            // and the placed copy sits inside one of the region's zone containers.
                            if (targetRegion.HasMirrorLinkedEntities && targetRegion.LabelEntities.OfType<ZoneContainerEntity>().Any(zce => zce.LabelEntities.Any(rte => rte.ID == entityToAdd.ID)))
                            {
                                var originalZoneContainer = targetRegion.LabelEntities.OfType<ZoneContainerEntity>().Where(zce => zce.LabelEntities.Where(rte => rte.ID == entityToAdd.ID).Any()).FirstOrDefault();
                                // The mirror container is the zone container on the same label
                                // whose ID differs from the original container's.
                                ZoneContainerEntity mirroredZoneContainerEntity = targetRegion.LabelContents.Where(lc => lc.LabelNumber == labelNumber).FirstOrDefault().LabelEntities.OfType<ZoneContainerEntity>().Where(le => le.ID != originalZoneContainer.ID).FirstOrDefault();
                                var mirrorEntityToAdd = entityToAdd.Clone();
                                // The format is cloned so changing the mirror's zone ID leaves
                                // columnFormat unchanged for later copies and rows.
                                var columnFormatClone = columnFormat.Clone();
                                // With no mirror container on the label, the zone ID is taken from
                                // the first other zone container in the region.
                                if (mirroredZoneContainerEntity == null)
                                {
                                    var newOrignalZoneId = targetRegion.LabelEntities.OfType<ZoneContainerEntity>().Where(z => z.ZoneId != originalZoneContainer.ZoneId).FirstOrDefault().ZoneId;
                                    mirroredZoneContainerEntity = originalZoneContainer.Clone(false) as ZoneContainerEntity;
                                    mirroredZoneContainerEntity.ZoneId = newOrignalZoneId;
                                    columnFormatClone.ZoneId = newOrignalZoneId;
                                }
                                else
                                {
                                    columnFormatClone.ZoneId = mirroredZoneContainerEntity.ZoneId;
                                }
                                deletedEntities.AddRange(AddEntityToRegion(mirrorEntityToAdd, targetRegion, labelNumber, columnFormatClone));
                                // Each entity's MirrorLinksToEntities names the other's ID,
                                // linking the pair both ways.
                                mirrorEntityToAdd.SetProperty("MirrorLinksToEntities", entityToAdd.ID.ToString());
                                entityToAdd.SetProperty("MirrorLinksToEntities", mirrorEntityToAdd.ID.ToString());
                            }

                            // Duplication adds a further clone of the row entity to the first
                            // region other than the target, at the same label number; no
                            // human-readable or mirror entities are added for it.
                            if (udfDataScheme.DataPlacement.DuplicateDataOnSecondSide)
                            {
                                deletedEntities.AddRange(AddEntityToRegion(prototypeClone.Clone(), design.Regions.FirstOrDefault(region => region != targetRegion), labelNumber, columnFormat));
                            }
                        }

                        // Advances past the label slots this row used.
                        copyCount += udfDataScheme.DataPlacement.NumberOfCopies;
                    }
                }
            }

            // Label contents left empty by removals are dropped from each region.
            foreach(var region in design.Regions)
            {
                region.LabelContents.RemoveEmptyContents();
            }

            return deletedEntities;
        }

        /// <summary>
        /// Override point for turning a raw record into the entity's value; the base passes it
        /// straight to the entity.
        /// </summary>
        protected virtual void SetValueFromData(IDataBoundEntity dbEntity, RichTextDocument data)
        {
            dbEntity.SetValueFromData(data);
        }

        /// <summary>
        /// Places each human-readable entity of the given entity into that entity's ParentRegion,
        /// with the same label number and format, appending removals to the caller's list.
        /// </summary>
        void AddHumanReadableEntityToRegion(EntityBase entityBase, int labelNumber, ColumnFormat columnFormat, List<DeletedEntity> deletedEntities)
        {
            foreach (var humanReadEntityBase in entityBase.GetAllHumanReadableEntities())
            {
                deletedEntities.AddRange(AddEntityToRegion(humanReadEntityBase, entityBase.ParentRegion, labelNumber, columnFormat));
            }
        }

        /// <summary>
        /// Two paths. With a zone ID, the entity goes into a line of the label's zone container: a
        /// label with no content first gets a copy of the entity's parent container with cleared
        /// text, and an existing line with the same line number is removed and returned. Without a
        /// zone ID, a matching template entity on the label is removed and returned before the
        /// entity is added.
        /// </summary>
        IEnumerable<DeletedEntity> AddEntityToRegion(EntityBase entityBase, Region region, int labelNumber, ColumnFormat columnFormat)
        {
            List<DeletedEntity> deletedEntities = new List<DeletedEntity>();

            if (columnFormat.ZoneId != null)
            {
                var labelContent = region.LabelContents.Find(labelNumber);
                if (labelContent == null)
                {
                    // A fresh container is built from the entity's parent, its children replaced
                    // by clones of the parent's children.
                    var labelNumbers = new List<int>();
                    labelNumbers.Add(labelNumber);

                    var zoneContainerEntityClone = (ZoneContainerEntity)entityBase.Parent.Clone();
                    zoneContainerEntityClone.LabelEntities.Clear();
                    foreach (var entityChild in ((ZoneContainerEntity)entityBase.Parent).LabelEntities)
                    {
                        zoneContainerEntityClone.AddLabelEntity(entityChild.Clone());
                    }

                    // In a non-template container every non-template child's text is cleared; in a
                    // template container only the line this format targets is cleared and unbound
                    // from its scheme.
                    if (!zoneContainerEntityClone.IsTemplate)
                    {
                        foreach (var child in zoneContainerEntityClone.LabelEntities)
                        {
                            if (!child.IsTemplate)
                            {
                                (child as RichTextEntity).Value.Text = "";
                            }
                        }
                    }
                    else
                    {
                        var lineToUpdate = zoneContainerEntityClone.LabelEntities.FirstOrDefault(x => (x is RichTextEntity && (x as RichTextEntity).LineNumber == columnFormat.LineNumber)) as RichTextEntity;
                        if (lineToUpdate != null)
                        {
                            lineToUpdate.Value.Text = "";
                            lineToUpdate.DataSchemeId = Guid.Empty;
                        }
                    }

                    region.AddLabelEntity(zoneContainerEntityClone, labelNumbers);
                    // Read again so the content created by the add is used below.
                    labelContent = region.LabelContents.Find(labelNumber);
                }

                if (labelContent != null)
                {
                    var zoneContainer = labelContent.LabelEntities.FindZoneContainer(columnFormat.ZoneId.Value);
                    if (zoneContainer != null)
                    {
                        // An existing line with the format's line number, if found, is replaced by
                        // the new entity.
                        var lineObject = zoneContainer.LabelEntities.OfType<RichTextEntity>().FirstOrDefault(r => r.LineNumber == columnFormat.LineNumber.Value);

                        // Store the highest line of the ZoneContainer, but don't delete it yet since we may need to undo it in the future
                        if (zoneContainer.IsWiremarked && columnFormat.LineNumber.Value > zoneContainer.LineNumberOfLastOriginalText)
                        {
                            zoneContainer.LineNumberOfLastOriginalText = columnFormat.LineNumber.Value;
                        }

                        if (lineObject != null)
                        {
                            // A mirror link on the replaced line is carried over so the new entity
                            // keeps the same partner.
                            if (lineObject.HasMirrorLinkedEntitiesKey())
                            {
                                string mirroredEntityId = lineObject.GetStringProperty("MirrorLinksToEntities");
                                entityBase.SetProperty("MirrorLinksToEntities", mirroredEntityId);
                            }

                            region.RemoveLabelEntity(lineObject, labelNumber, columnFormat.ZoneId.Value);

                            deletedEntities.Add(new DeletedEntity(lineObject, lineObject.ParentRegion, labelNumber, columnFormat.ZoneId.Value, zoneContainer.IsWiremarked ? zoneContainer.LineNumberOfLastOriginalText : (int?)null));
                        }
                    }
                }
                else
                {
                    // Reached only if the label still has no content after the container was added
                    // above; a plain clone of the parent container is added instead.
                    var labelNumbers = new List<int>();
                    labelNumbers.Add(labelNumber);
                    var zoneContainerEntity = (ZoneContainerEntity)entityBase.Parent.Clone();
                    region.AddLabelEntity(zoneContainerEntity, labelNumbers);
                }

                // The entity is placed into the zone on this label after any old line has been
                // removed.
                region.AddLabelEntity(entityBase, labelNumber, (Guid)columnFormat.ZoneId);

                labelContent = region.LabelContents.Find(labelNumber);
                // Wiremark state is read from this label's container. Wiremark mode is stopped
                // and restarted so stacked text is rebuilt with the new line.
                if (labelContent?.LabelEntities.FindZoneContainer((Guid)columnFormat.ZoneId)?.IsWiremarked == true)
                {
                    StackedTextHelper.StopWiremarkMode(region, (Guid)columnFormat.ZoneId, labelNumber);
                    StackedTextHelper.StartWiremarkMode(region, (Guid)columnFormat.ZoneId, labelNumber, null);
                }
            }
            else
            {
                // Template replacement applies only when both the format and the entity carry a
                // template object ID.
                if (!columnFormat.TemplateObjectId.Equals(Guid.Empty))
                {
                    if (!entityBase.TemplateObjectId.Equals(Guid.Empty))
                    {
                        // look for existing entitity in the layout
                        var templateEntityOnTargetLabel = region.LabelContents.CreateLabelContent(labelNumber).LabelEntities.FirstOrDefault(e =>
                            e.TemplateObjectId == entityBase.TemplateObjectId);

                        // Template entities does not exist on this content?
                        if(templateEntityOnTargetLabel == null)
                        {
                            // When the label holds no matching entity, the entity's own template
                            // entity from GetTemplateEntity is used.
                            templateEntityOnTargetLabel = entityBase.GetTemplateEntity<EntityBase>();
                        }
                        
                        if (templateEntityOnTargetLabel != null)
                        {
                            // The removed entity is recorded with its region and label number.
                            region.RemoveLabelEntity(templateEntityOnTargetLabel, labelNumber, false, false);
                            deletedEntities.Add(new DeletedEntity(templateEntityOnTargetLabel, region, labelNumber));
                        }
                    }
                }

                // Added on this path whether or not anything was removed.
                region.AddLabelEntity(entityBase, labelNumber);
            }

            return deletedEntities;
        }

        /// <summary>
        /// Rows × copies × step, capped at MaxNumberOfLabels − 1. Example: 100 rows, 3 copies, step
        /// 2 give 600; 5000 rows, 2 copies, step 1 give 10000, capped to 9999.
        /// </summary>
        int GetEndLabelNumber(DataPlacementInfo placementInfo, int rowCount)
        {
            return Math.Min(rowCount * placementInfo.NumberOfCopies * placementInfo.LabelStep, MaxNumberOfLabels - 1);
        }

        /// <summary>
        /// Source order: the default prototype if set; otherwise, for template formats, a clone of
        /// the design entity whose ID matches TemplateObjectId, or a new entity of the format's
        /// type. Format settings follow in order: region, default properties, line number, bounds,
        /// rotation anchor.
        /// </summary>
        EntityBase SetupPrototype(ColumnFormat columnFormat, Design design)
        {
            var prototype = GetDefaultEntityProtoType()?.Clone();

            if (prototype == null)
            {
                //For templates we need to get the guid of the template entity in the current layout so its available when writing to the entity
                //In this case the design is not used, so its null. We will use the object Id from ColumnFormat Class
                if (!columnFormat.TemplateObjectId.Equals(Guid.Empty))
                {
                    // If no non-container entity in the design has the template ID, a new entity
                    // is made from the format's entity type.
                    prototype = design.Regions.
                    SelectMany(r => r.LabelEntities.GetNonContainerEntities(), (r, e) => e).FirstOrDefault(e => e.ID.Equals(columnFormat.TemplateObjectId))?.Clone();
                    if (prototype == null)
                    {
                        prototype = EntityFactory.GetLabelObject(columnFormat.EntityTypeId);
                        prototype.Initialize();
                    }
                    // Set whether the prototype was found or newly made, so AddEntityToRegion's
                    // template replacement can match on it.
                    prototype.TemplateObjectId = columnFormat.TemplateObjectId;
                }
                else
                {
                    prototype = EntityFactory.GetLabelObject(columnFormat.EntityTypeId);
                    prototype.Initialize();
                }
            }
            // The region is chosen by SideIndex, the same index Apply uses for its target region.
            prototype.ParentRegion = design.Regions[columnFormat.SideIndex];

            if (columnFormat.DefaultProperties != null)
            {
                columnFormat.DefaultProperties.ApplyTo(prototype);
            }

            // Zone formats target a container line, so a rich text prototype takes the format's
            // line number, which AddEntityToRegion matches later.
            if (columnFormat.ZoneId != null)
            {
                if (prototype is RichTextEntity)
                {
                    (prototype as RichTextEntity).LineNumber = (int)columnFormat.LineNumber;
                }
            }

            // Explicit bounds are applied after the default properties, so they set position and
            // size last.
            if(columnFormat.EntityBounds != null)
            {
                var bounds = (Rect)columnFormat.EntityBounds;
                prototype.Position = bounds.Location;
                prototype.Width = bounds.Width;
                prototype.Height = bounds.Height;
            }

            if(columnFormat.RotationAnchor != null)
            {
                prototype.SetRotationAnchorPoint(columnFormat.RotationAnchor);
            }

            return prototype;
        }

        /// <summary>
        /// Fixed identifier exposed through Id.
        /// </summary>
        private static readonly Guid _id = PrintEngine.LabelEditor.Constants.ExcelLayoutManagerId;
    }
}
