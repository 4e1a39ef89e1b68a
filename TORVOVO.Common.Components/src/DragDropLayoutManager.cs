using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using PrintEngine.Common;
using PrintEngine.Common.Extensions;
using PrintEngine.Common.Framework.Extensions;
using PrintEngine.UDF;
using PrintEngine.UDF.Databinding;
using PrintEngine.UDF.Databinding.CombinedFields;
using PrintEngine.UDF.Databinding.SerializedData;
using PrintEngine.UDF.Extensions;
using PrintEngine.UDF.Logic;
using PrintEngine.Renderers;
using PrintEngine.LabelPartsDB;
using PrintEngine.LabelEditor;

using TORVOVO.Core.Application;
using System.Windows;

namespace TORVOVO.Common.Components
{
    [Serializable]
    public class DragDropLayoutManager : IUdfDataLayoutManager
    {
        #region Fields

        private static readonly Guid _id = PrintEngine.LabelEditor.Constants.DragDropLayoutManagerId;

        private EntityBase DefaultEntityProtoType;
        protected IEnumerable<EntityBase> DefaultHumanReadablePrototypes;

        protected int StartingLabelNumber
        {
            get;
            set;
        }

        private int SequenceNumber = 1;
        private int CounterNumber = 1;
        #endregion
        #region Properties

        public LabelPartInfo PartInfo { get; set; }

        public double Rotation { get; set; }

        /// <summary>
        /// Identifies this implementation and renderer type.
        /// </summary>
        public Guid Id
        {
            get { return _id; }
        }
        #endregion
        #region Methods

        public void SetDefaultEntityProtoType(EntityBase entityBase)
        {
            DefaultEntityProtoType = entityBase;
            DefaultHumanReadablePrototypes = DataLayoutManagerHelper.GetDefaultHumanReadableEntityProtoTypes(entityBase);
        }

        public EntityBase GetDefaultEntityProtoType()
        {
            return DefaultEntityProtoType;
        }

        public EntityBase GetDefaultHumanReadableEntityPrototype(Guid baseEntityId)
        {
            // Returns null until a default prototype has been set.
            if (DefaultHumanReadablePrototypes == null)
            {
                return null;
            }

            // We need to return the human readable entity prototype that matches the base entity prototype (BarcodeEntity Id)
            return DefaultHumanReadablePrototypes.FirstOrDefault(hr => hr.ID == baseEntityId);
        }

        public virtual IEnumerable<DeletedEntity> Apply(UdfDataScheme udfDataScheme, Design design, int[] affectedLabelNumbers)
        {
            if (udfDataScheme.EditorId == "Sequence" || udfDataScheme.EditorId == "AdvancedSequence")
            {
                if (udfDataScheme.DataAdapter is SerializedCounterDataAdapter)
                {
                    // These run before the empty-label check, so the counter or sequence number
                    // advances even when no label is affected. AddLabelEntityName later reads the
                    // stored value.
                    CounterNumber = GenerateCounterNumber(design, CounterNumber);
                }
                else
                {
                    SequenceNumber = GenerateSequenceNumber(design, SequenceNumber);
                }
            }
            // With no affected labels, nothing is created or placed, and no entities are reported
            // as deleted.
            if (affectedLabelNumbers.Count() < 1)
            {
                return new List<DeletedEntity>();
            }

            this.StartingLabelNumber = affectedLabelNumbers[0];
            // Line mode is decided only from the first region's first label content. That content
            // must exist.
            bool updateEntireDesign = design.Regions[0].LabelContents[0].IsLineMode();
            Dictionary<Tuple<int, BarcodeType>, double[]> validDensityValuesCache = new Dictionary<Tuple<int, BarcodeType>, double[]>(); // Optimization.  Don't probe jobs for supported resolutions over and over.

            // Assumes affectedLabelNumbers is in ascending order; the last element is used as the
            // end of the created range.
            int lastLabelNumber = affectedLabelNumbers[affectedLabelNumbers.Count() - 1];

            if (updateEntireDesign)
            {
                //determine if the document contains a zone container(s) and pass this to CreateLabelContentsForData
                Boolean isZoneContainer = design.TemplateRegions.Count > 0 && design.TemplateRegions.FirstOrDefault().LabelEntities.Any(e => e is ZoneContainerEntity);

                // we're just adding some data to a default design
                var samples = LabelContentFactory.GetSampleLabelContentCollection(StartingLabelNumber, lastLabelNumber, LabelContentGenerationMode.AlwaysSpooled, StartingLabelNumber);
                UdfLabelContentHelper.CreateLabelContentsForData(design, samples, !isZoneContainer);
            }
            else
            {
                // this is our starting point with data, create label contents.
                // All data goes to the first region in a design.
                UdfLabelContentHelper.CreateLabelContentsForData(design, StartingLabelNumber, lastLabelNumber, true);
            }

            if (design.Regions.Any(r => r.GenerateEmptyLabelContents))
            {
                // RP 5975321 
                // For the special case of data beyond approach gap length and new line, create additional empty label contents to accommodate.  
                // Update on same branch as V 3.13 release, a mixed continuous regions case may not have additional Label contents produced. Hard coding to the first region.
                int newLabelNumber = lastLabelNumber + 1;
                // Extra empty contents are only generated when the label after the last data label
                // doesn't exist yet. This keeps repeated applies from duplicating them.
                LabelContent lc = design.FirstSide.LabelContents.Find(newLabelNumber);
                int lastNeededLabelIndex = UdfLabelContentHelper.CalculateLastNeededLabelIndex(design.FirstSide, newLabelNumber);
                if (lc == null)
                {
                    foreach (Region r in design.Regions)
                    {
                        if (updateEntireDesign)
                        {
                            // The sample start number is one below the first affected label, never
                            // below 0. Starting label 0 stays 0.
                            int startingLabelNumberForSampleLC = Math.Max(0, StartingLabelNumber - 1);
                            LabelContentGenerationMode lcGenerationMode = LabelContentFactory.IsProfileDefined() ? LabelContentGenerationMode.AlwaysSpooled : LabelContentGenerationMode.AlwaysSingle;
                            List<LabelContent> labelContents = new List<LabelContent>();
                            // Both ends are inclusive. For labels 6 to 9 it creates four sample
                            // contents.
                            for (int addLabelCount = newLabelNumber; addLabelCount <= lastNeededLabelIndex; addLabelCount++)
                            {
                                LabelContent newLC = LabelContentFactory.GetSampleLabelContent(r, addLabelCount, lcGenerationMode, startingLabelNumberForSampleLC);
                                labelContents.Add(newLC);
                            }
                            UdfLabelContentHelper.CreateDuplicateLineModeLabelContentsForData(r, labelContents, lastNeededLabelIndex - 1, false);
                        }
                        else
                        {
                            // Generate empty labels out through the end of necessary
                            UdfLabelContentHelper.CreateLabelContentsForData(design, lastLabelNumber, lastNeededLabelIndex, true);
                        }
                    }
                }
            }

            List<DeletedEntity> deletedEntities = new List<DeletedEntity>();
            foreach (DataSourceColumnMetadata udfDataColumnInfo in udfDataScheme.Columns)
            {
                DataSourceColumnMetadata columnMetaData = udfDataScheme.ResultTable.TableInfo.Columns.FirstOrDefault(c => c.Name == udfDataColumnInfo.Name);

                // get the column index of the data column in the data table
                int tableColumnIndex = udfDataScheme.ResultTable.TableInfo.Columns.IndexOf(columnMetaData);

                //RP 4635: since the label entities on the design are not named anymore, 
                //sometime we could not find the name by comparing the table's column with design's entity name,
                //try to compare with the index if the name is not found
                if (columnMetaData == null && OnlyDropOneRow())
                {
                    // Falls back to position: the Nth scheme column maps to the Nth table column.
                    // This requires the table to have at least as many columns as the scheme.
                    tableColumnIndex = udfDataScheme.Columns.ToList().IndexOf(udfDataColumnInfo);
                    columnMetaData = udfDataScheme.ResultTable.TableInfo.Columns.ElementAt(tableColumnIndex);
                }

                // -1 means no copies column. Each label then keeps its existing LabelCopies.
                int tableLabelCopiesColumnIndex = -1;
                if (!string.IsNullOrEmpty(udfDataScheme.LabelCopiesColumnName))
                {
                    DataSourceColumnMetadata labelCopiesMeta = udfDataScheme.ResultTable.TableInfo.Columns.FirstOrDefault(x => x.Name == udfDataScheme.LabelCopiesColumnName);
                    if (labelCopiesMeta != null)
                    {
                        tableLabelCopiesColumnIndex = udfDataScheme.ResultTable.TableInfo.Columns.IndexOf(labelCopiesMeta);
                    }
                }

                foreach (ColumnFormat columnFormat in udfDataColumnInfo.ColumnFormats)
                {
                    int labelCounter = 0;

                    // get the first matching string entity in the design or create a new one
                    EntityBase entityPrototype = SetupPrototype(columnFormat, design);

                    //cherry pick out the entities that may be bound to the multischeme combined adapter and add current scheme to them
                    foreach (UdfDataScheme dataScheme in design.GetDataSchemes(x => x.DataAdapter.TypeId == DataBindingConstants.MultiSchemeAdapterTypeId))
                    {
                        MultiSchemeAdapter multiSchemeAdapter = dataScheme.DataAdapter as MultiSchemeAdapter;
                        if (multiSchemeAdapter != null)
                        {
                            // An empty LabelEntityId never matches. A field can be tied either to
                            // the template object or to the prototype's own ID.
                            SerializedCombinedField combinedField = multiSchemeAdapter.CombineFields.FirstOrDefault(c =>
                            c.LabelEntityId != Guid.Empty && (c.LabelEntityId == entityPrototype.TemplateObjectId || c.LabelEntityId == entityPrototype.ID));
                            if (combinedField != null)
                            {
                                //store the layout id and index in the entity, so that later this information could help us to retrieve the scheme.

                                combinedField.SchemeId = udfDataScheme.SchemeId;

                                //Add the entity's data scheme to the mutli-scheme adapter's scheme collection if it has not been added yet (the collection index could be used later to retrieve the scheme)
                                if (!multiSchemeAdapter.Schemes.Contains(udfDataScheme))
                                {
                                    multiSchemeAdapter.Schemes.Add(udfDataScheme);
                                    // The index is the position just appended, so it stays valid
                                    // only as long as Schemes isn't reordered or shrunk.
                                    combinedField.SchemeIndex = multiSchemeAdapter.Schemes.Count - 1;
                                    combinedField.EditorId = udfDataScheme.EditorId;
                                }
                            }
                        }
                    }

                    // Only AdvancedImport repeats the data. dataRowIndex starts again at 0 on each
                    // repeat, but labelCounter keeps growing. So with 2 rows and 2 repeats, the
                    // labels get rows 0, 1, 0, 1.
                    var sequenceRepeatCount = (udfDataScheme.EditorId == "AdvancedImport")
                        ? udfDataScheme.DataPlacement.SequenceRepeats : 1;
                    for (int repeats = 0; repeats < sequenceRepeatCount; repeats++)
                    {
                        // apply data row-wise
                        int rowCount = GetRowCount(udfDataScheme, affectedLabelNumbers);
                        // In the data-automation domain only the first record is placed, whatever
                        // the table holds.
                        if (OnlyDropOneRow())
                        {
                            rowCount = 1;
                        }
                        for (int dataRowIndex = 0; dataRowIndex < rowCount; dataRowIndex++)
                        {
                            // set the value of the new label entity
                            RichTextDocument data = udfDataScheme.ResultTable.GetRecord(tableColumnIndex, dataRowIndex);

                            // make a full copy of the prototype and add it to the label
                            EntityBase entityToAdd = entityPrototype.Clone();
                            // Every prototype must be data-bindable. Any other entity type aborts
                            // the whole apply.
                            IDataBoundEntity dbEntity = entityToAdd as IDataBoundEntity;
                            if (dbEntity == null)
                            {
                                throw new InvalidOperationException();
                            }

                            dbEntity.DataSchemeId = udfDataScheme.SchemeId;
                            dbEntity.DataColumn = tableColumnIndex;
                            dbEntity.DataRow = dataRowIndex;
                            dbEntity.ColumnFormatIndex = udfDataColumnInfo.GetFormatIndex(columnFormat);

                            SetValueFromData(dbEntity, data);

                            // format the new entity to correctly display the incoming data
                            FormatDataboundEntity(dbEntity, validDensityValuesCache);
                            // Human-readable prototypes are resolved once per record and shared by
                            // all of its copies.
                            IEnumerable<EntityBase> hr = (dbEntity is EntityBase) ? BarcodeHumanReadableEntitiesHelper.GetHumanReadablePrototypeList((EntityBase)dbEntity, DefaultHumanReadablePrototypes) : null;
                            if (dbEntity is RichTextEntity)
                            {
                                CommonTextHelper.UpdateTextEntityMetrics(dbEntity as RichTextEntity);
                            }
                            else if (dbEntity is ImageEntity)
                            {
                                string dynamicGraphicSharedLocation = string.Empty;
                                if (udfDataScheme.DynamicProperties.ContainsStringPropertyKey("DynamicGraphicSharedLocation"))
                                {
                                    dynamicGraphicSharedLocation = udfDataScheme.DynamicProperties.GetStringProperty("DynamicGraphicSharedLocation");
                                }

                                // RP 5733
                                // Add the Dynamic Graphic Shared Location to the path, so that Label Editor can properly display the dynamic graphics
                                if (!string.IsNullOrEmpty(dynamicGraphicSharedLocation) && !data.Text.IsValidFullPath())
                                {
                                    // Only relative image paths get the shared location in front;
                                    // full paths are left as they are. The changed text is what
                                    // LoadImageEntityFromData receives.
                                    data.Text = Path.Combine(dynamicGraphicSharedLocation, data.Text);
                                }

                                // make sure the Palette reference is set on Source Open.
                                DynamicGraphicLayoutManager.LoadImageEntityFromData(dbEntity, data);
                            }

                            int numberOfCopiesCount = 1;
                            if (tableLabelCopiesColumnIndex != -1)
                            {
                                // If parsing fails, TryParse sets the count to 0 rather than
                                // keeping 1. The clamp further down raises it back to 1.
                                int.TryParse(udfDataScheme.ResultTable.GetRecord(tableLabelCopiesColumnIndex, dataRowIndex).Text, out numberOfCopiesCount);
                            }

                            for (int copyCounter = 0; copyCounter < (udfDataScheme.DataPlacement.NumberOfCopies); copyCounter++)
                            {
                                // the following line assures, that we don't try to add the data
                                // at a label number that already exceeds the minimum required label count.
                                // The remaining certificate's data will be dropped.
                                if (copyCounter + labelCounter > (affectedLabelNumbers.Length - 1)) break;
                                // consider the LabelNumberOffset defined in the ColumnFormat class

                                int labelNumber = affectedLabelNumbers[copyCounter + labelCounter] + columnFormat.LabelNumberOffset;

                                // add the entity to the corresponding label
                                Region targetRegion = design.Regions[columnFormat.SideIndex];
                                // Each copy gets its own clone, so the copies placed on different
                                // labels never share one instance.
                                var entityToAddClone = entityToAdd.Clone();
                                // Template entities keep their names. Only free entities get a
                                // generated or column name.
                                if (!entityToAddClone.IsTemplate)
                                {
                                    AddLabelEntityName(entityToAddClone, udfDataScheme, columnFormat);
                                }

                                deletedEntities.AddRange(
                                    AddEntityToRegion(entityToAddClone, targetRegion, labelNumber, columnFormat));
                                BarcodeHumanReadableEntitiesHelper.AddHumanReadableEntitiesPrototypes(entityToAddClone, hr, labelNumber, DefaultEntityProtoType != null);
                                AddHumanReadableEntityToRegion(entityToAddClone, labelNumber, columnFormat, deletedEntities);

                                //Format the data bound entities parent zone container after they have been added successfully to the label content
                                if (updateEntireDesign && entityToAddClone is RichTextEntity)
                                {
                                    ((RichTextEntity)entityToAddClone).ParentZoneContainer.FormatParentZoneContainer(entityPrototype);
                                }

                                // Mirroring needs at least two zone containers in the region. One
                                // holds the new field, and another receives the copy.
                                if (targetRegion.HasMirrorLinkedEntities
                                    && targetRegion.LabelEntities.OfType<ZoneContainerEntity>().Any(zce => zce.LabelEntities.Any(rte => rte.ID == entityToAddClone.ID)))
                                {
                                    ZoneContainerEntity originalZoneContainer = targetRegion.LabelEntities
                                        .OfType<ZoneContainerEntity>()
                                        .Where(zce => zce.LabelEntities.Where(rte => rte.ID == entityToAddClone.ID).Any())
                                        .FirstOrDefault();

                                    // This expects a content for labelNumber to exist and the new
                                    // field to sit in a zone container, since both lookups are
                                    // dereferenced directly.
                                    ZoneContainerEntity copyZoneContainer = targetRegion.LabelContents.Where(lc => lc.LabelNumber == labelNumber).FirstOrDefault()
                                        .LabelEntities.OfType<ZoneContainerEntity>()
                                        .Where(le => le.ID != originalZoneContainer.ID)
                                        .FirstOrDefault();

                                    var entityToAddCopyToEntity = entityToAddClone.Clone();
                                    var udfColumnFormatClone = columnFormat.Clone();

                                    if (copyZoneContainer == null)
                                    {
                                        // Reuses the zone ID of the first other zone container in
                                        // the region for the mirrored copy.
                                        Guid copyZoneContainerId = targetRegion.LabelEntities.OfType<ZoneContainerEntity>().Where(z => z.ZoneId != originalZoneContainer.ZoneId).FirstOrDefault().ZoneId;
                                        
                                        copyZoneContainer = (ZoneContainerEntity)originalZoneContainer.Clone(false);//fields copied separately
                                        copyZoneContainer.ZoneId = copyZoneContainerId;

                                        udfColumnFormatClone.ZoneId = copyZoneContainerId;
                                    }
                                    else
                                    {
                                        udfColumnFormatClone.ZoneId = copyZoneContainer.ZoneId;
                                    }

                                    // The copy is placed on the same label, but in the mirror
                                    // zone.
                                    deletedEntities.AddRange(AddEntityToRegion(entityToAddCopyToEntity, targetRegion, labelNumber, udfColumnFormatClone));

                                    //Format the copy data bound entities parent zone container after they have been added successfully to the label content
                                    copyZoneContainer.FormatParentZoneContainer(entityPrototype);

                                    //Arrange text items after mirroring them across so when printed they are
                                    //spaced properly
                                    copyZoneContainer.ArrangeTextItems();

                                    // The link is set both ways so that either entity can locate
                                    // its partner.
                                    entityToAddCopyToEntity.SetProperty("MirrorLinksToEntities", entityToAddClone.ID.ToString());
                                    entityToAddClone.SetProperty("MirrorLinksToEntities", entityToAddCopyToEntity.ID.ToString());

                                }

                                // This is any region other than the target, not a fixed side. It
                                // is null when the design has one region.
                                var secondRegion = design.Regions.FirstOrDefault(region => region != targetRegion);
                                if (udfDataScheme.DataPlacement.DuplicateDataOnSecondSide && secondRegion != null)
                                {
                                    // The duplicate is cloned from the unnamed record entity, so
                                    // it carries no generated name.
                                    deletedEntities.AddRange(AddEntityToRegion(entityToAdd.Clone(), secondRegion, labelNumber, columnFormat));
                                }
                                if (tableLabelCopiesColumnIndex != -1)
                                {
                                    LabelContent defaultLabelContent = targetRegion.LabelContents.Find(labelNumber);
                                    if (defaultLabelContent != null)
                                    {
                                        // Clamps the copy count to 1..999. An unparsable cell
                                        // leaves 0 from TryParse, so it becomes 1; 1500 becomes
                                        // 999.
                                        defaultLabelContent.LabelCopies = numberOfCopiesCount < 1 ? 1 : (numberOfCopiesCount > 999 ? 999 : numberOfCopiesCount);
                                    }
                                }
                            }

                            // Each row takes NumberOfCopies consecutive affected labels. For
                            // example, with 3 copies, row 0 fills affected indexes 0 to 2 and row
                            // 1 fills 3 to 5. Once the index passes the end of
                            // affectedLabelNumbers, the rest of the rows are skipped.
                            labelCounter += udfDataScheme.DataPlacement.NumberOfCopies;
                        }
                    }
                }
            }

            foreach (Region region in design.Regions)
            {
                // Runs only after every column is placed. Contents created ahead for data that
                // didn't fill them are dropped here.
                region.LabelContents.RemoveEmptyContents();
            }
            return deletedEntities;
        }

        private void AddLabelEntityName(EntityBase entityToAdd, UdfDataScheme udfDataScheme, ColumnFormat columnFormat)
        {
            string columnNameString = columnFormat.Column.Name;
            if (udfDataScheme.EditorId == "Sequence"
                || udfDataScheme.EditorId == "AdvancedSequence")
            {
                if (udfDataScheme.DataAdapter is SerializedCounterDataAdapter)
                {
                    // RP 4769, create new Name for a Non-Template entity based on the TemplatePart Counter type
                    entityToAdd.Name = Properties.Resources.Wizard_CounterType + " " + CounterNumber.ToString();
                }
                else
                {
                    // create new Name for a Non-Template entity based on the TemplatePart Sequence type
                    entityToAdd.Name = string.Format(Properties.Resources.ExtensionSequenceText, SequenceNumber);
                }
            }

            if (udfDataScheme.EditorId == "ExcelImport"
                || udfDataScheme.EditorId == "AdvancedImport")
            {
                entityToAdd.Name = columnNameString;
            }
        }

        /// <summary>
        /// Returns the first number, starting at counterNumber, whose counter name no non-container
        /// entity in any region already uses. If counterNumber is 3 and "3" and "4" are taken, it
        /// returns 5. The flag is false while a match has been found, and that keeps the loop
        /// going.
        /// </summary>
        private static int GenerateCounterNumber(Design design, int counterNumber = 1)
        {
            var generatedCounter = counterNumber - 1;
            bool nameAlreadyExists = true;
            do
            {
                nameAlreadyExists = true;
                generatedCounter++;
                var generatedCounterName = $"{Properties.Resources.Wizard_CounterType} {generatedCounter}";
                foreach (Region region in design.Regions)
                {
                    if (!nameAlreadyExists)
                    {
                        break;
                    }
                    foreach (EntityBase entity in region.LabelEntities.GetNonContainerEntities())
                    {
                        if (!nameAlreadyExists)
                        {
                            break;
                        }
                        if (string.Equals(generatedCounterName, entity.Name, StringComparison.InvariantCulture))
                        {
                            nameAlreadyExists = false;
                            break;
                        }
                    }
                }
            } while (!nameAlreadyExists);
            return generatedCounter;
        }

        /// <summary>
        /// Same search as GenerateCounterNumber, but over the sequence name format. The result only
        /// ever grows from the value passed in.
        /// </summary>
        private static int GenerateSequenceNumber(Design design, int sequenceNumber = 1)
        {
            var generatedSequence = sequenceNumber - 1;
            bool nameAlreadyExists = true;
            do
            {
                nameAlreadyExists = true;
                generatedSequence++;
                var generatedSequenceName = string.Format(Properties.Resources.ExtensionSequenceText, generatedSequence);
                foreach (Region region in design.Regions)
                {
                    if (!nameAlreadyExists)
                    {
                        break;
                    }
                    foreach (EntityBase entity in region.LabelEntities.GetNonContainerEntities())
                    {
                        if (!nameAlreadyExists)
                        {
                            break;
                        }
                        if (string.Equals(generatedSequenceName, entity.Name, StringComparison.InvariantCulture))
                        {
                            nameAlreadyExists = false;
                            break;
                        }
                    }
                }
            } while (!nameAlreadyExists);
            return generatedSequence;
        }
        // check if the current application domain is data-automation 
        // RP 4635
        private bool OnlyDropOneRow()
        {
            // True only when the application domain's friendly name equals the data-automation
            // constant.
            return AppDomain.CurrentDomain.FriendlyName == ApplicationConstants.DATA_AUTOMATION;
        }

        //
        // PROTECTED METHODS
        //

        #region Assignment of Property Values from Data

        protected void SetValueFromData(IDataBoundEntity dbEntity, RichTextDocument data)
        {
            // *************
            // IMPORTANT NOTE
            // There is no default implementation in the interface to keep
            // code implementation unanimous in all classes that define those properties.
            // Also ensure that any required translation of data flow (e.g. Lookup)
            // has to be handled in here.
            // All implementations inherited from the base class will also profit from
            // possible updates.
            // *************
            dbEntity.SetValueFromData(data);
        }

        #endregion

        #region Creation of Prototype and label entity for data driven entities

        /// <summary>
        /// Returns the prototype for any entity.
        /// </summary>
        /// <param name="columnFormat">Column format for this entity</param>
        /// <param name="design">Design / label to acquire prototype from.</param>
        /// <returns></returns>
        /// <remarks>
        /// This method may be overridden in derived classes if a prototype
        /// should be fetched from different sources
        /// e.g. especially, when some default property of the entity is supposed
        /// to be changed.
        /// </remarks>
        protected virtual EntityBase SetupPrototype(ColumnFormat columnFormat, Design design)
        {
            // every label contains its design to keep calculation and printing separate from the UI.
            // every region contains several instances of prototypes
            EntityBase entityPrototype = GetDefaultEntityProtoType();
            // A prototype set through SetDefaultEntityProtoType overrides any lookup by template
            // ID or type.
            if (entityPrototype == null)
            {
                EntityBase result = null;
                if (!columnFormat.TemplateObjectId.Equals(Guid.Empty))
                {
                    // Design regions are searched before template regions. The first entity with a
                    // matching ID wins, and it is cloned so the original is left untouched.
                    result = design.Regions
                        .SelectMany(r => r.LabelEntities.GetNonContainerEntities(), (r, e) => e)
                        .FirstOrDefault(e => e.ID.Equals(columnFormat.TemplateObjectId));
                    if (result == null)
                    {
                        result = design.TemplateRegions
                            .SelectMany(r => r.LabelEntities.GetNonContainerEntities(), (r, e) => e)
                            .FirstOrDefault(e => e.ID.Equals(columnFormat.TemplateObjectId));
                    }
                    if (result != null)
                    {
                        entityPrototype = result.Clone();
                    }
                    else
                    {
                        entityPrototype = EntityFactory.GetLabelObject(columnFormat.EntityTypeId);
                        // note: in this case, when the entity is created in the factory then Initialize is not
                        // automatically called because we don't get the set of DynamicProperties that we expect
                        // to reinitialize(?). 
                        if (entityPrototype != null)
                        {
                            entityPrototype.Initialize();
                        }
                    }
                    if (entityPrototype == null)
                    {
                        string message = string.Format(
                            "Unable to create a prototype entity for TemplateObjectId '{0}' (EntityTypeId '{1}'). No matching entity was found in the design and the entity factory returned null.",
                            columnFormat.TemplateObjectId, columnFormat.EntityTypeId);
                        throw new InvalidOperationException(message);
                    }
                    // The template ID is stamped on even when the factory made a fresh entity, so
                    // later placement can replace by template.
                    entityPrototype.TemplateObjectId = columnFormat.TemplateObjectId;
                }
                else
                {
                    entityPrototype = EntityFactory.GetLabelObject(columnFormat.EntityTypeId);
                    // This branch assumes the factory returns an entity for the type; unlike the
                    // template branch, it doesn't check for null.
                    entityPrototype.Initialize();
                }
            }

            // prototype layout
            int sideIndex = columnFormat.SideIndex;
            // SideIndex must be a valid index into design.Regions.
            Region region = design.Regions[sideIndex];
            entityPrototype.ParentRegion = region;

            if (columnFormat.DefaultProperties != null)
            {
                columnFormat.DefaultProperties.ApplyTo(entityPrototype);

                if (entityPrototype is BarcodeEntity)
                {
                    BarcodeEntity the2DBarcode = entityPrototype as BarcodeEntity;
                    if (the2DBarcode.HumanReadableLocation == PositionPoint.Embedded)
                    {
                        List<EntityBase> newHumanReadableBarcode = DataLayoutManagerHelper.GetDefaultHumanReadableEntityProtoTypes(the2DBarcode).ToList();
                        if (this.DefaultHumanReadablePrototypes == null || DefaultHumanReadablePrototypes.Count() == 0)
                        {
                            // Embedded human-readable prototypes are only adopted when the barcode
                            // produced some. Otherwise the current set stays as it is.
                            DefaultHumanReadablePrototypes = newHumanReadableBarcode.Count > 0 ? (IEnumerable<EntityBase>)newHumanReadableBarcode : DefaultHumanReadablePrototypes;
                        }
                        else
                        {
                            // New prototypes go first. GetDefaultHumanReadableEntityPrototype
                            // takes the first ID match, so on a duplicate ID the newer one is
                            // returned.
                            newHumanReadableBarcode.AddRange(DefaultHumanReadablePrototypes);
                            DefaultHumanReadablePrototypes = newHumanReadableBarcode;
                        }
                    }
                }
            }
            // assign the Zone id
            if (columnFormat.ZoneId.HasValue)
            {
                RichTextEntity rt = entityPrototype as RichTextEntity;
                if (rt != null)
                {
                    // Expects LineNumber to have a value whenever ZoneId does.
                    rt.LineNumber = columnFormat.LineNumber.Value;
                }
            }
            //Assign the position info
            if (columnFormat.EntityBounds.HasValue)
            {
                Rect bounds = columnFormat.EntityBounds.Value;
                entityPrototype.Position = bounds.Location;
                entityPrototype.Width = bounds.Width;
                entityPrototype.Height = bounds.Height;
            }

            // assign the rotation anchor point
            if (columnFormat.RotationAnchor.HasValue)
            {
                entityPrototype.SetRotationAnchorPoint(columnFormat.RotationAnchor);
            }

            return entityPrototype;
        }

        #endregion

        #region Formatting of Entities

        protected void FormatDataboundEntity(IDataBoundEntity dbEntity, IDictionary<Tuple<int, BarcodeType>, double[]> validDensityValuesCache = null)
        {
            try
            {
                if (dbEntity is BarcodeEntity)
                {
                    BarcodeEntity dbBarcode = dbEntity as BarcodeEntity;
                    // Barcodes with an empty value are not resized.
                    if (dbBarcode.Value != String.Empty)
                    {
                        BarcodeLayoutHelper.AdjustBarcodeAndEnforceMinMaxBounds(dbBarcode, 0, validDensityValuesCache);
                    }
                }
            }
            catch
            {
                // unsupported symbology type or non-encodable data -- don't perform adjustment.
            }

            RichTextEntity textEntity = dbEntity as RichTextEntity;
            if (textEntity != null)
            {
                ITextRenderer renderer = RendererFactory.GetRenderer(textEntity.TypeId) as ITextRenderer;
                //area adjusting for line mode
                //rp5511, use calculated text bounds as default value if the width of the text item is not set.
                Size textBoundSize = new Size();
                // Measures text that doesn't wrap, or a box with no size, with wrapping off. This
                // lets the natural width set the box. Below 0.01 inch in both dimensions counts as
                // no size.
                if (renderer != null && (textEntity.IsWrapText == false || (textEntity.Height <= 0.01 && textEntity.Width <= 0.01)))
                {
                    bool wrapValue = textEntity.IsWrapText;

                    if (wrapValue == true)
                    {
                        textEntity.IsWrapText = false;
                    }

                    textBoundSize = renderer.CalculateBounds(textEntity, false).Size;
                    textEntity.Width = textBoundSize.DotsToInches().Width;
                    textEntity.Height = textBoundSize.DotsToInches().Height;
                    // The caller's wrap setting is restored after measuring.
                    textEntity.IsWrapText = wrapValue;
                }

                if (textEntity.AutoFit == true)
                {
                    // the renderer may be null in some very special cases 
                    // i.e. if the polygonal text has not been implemented yet.
                    if (renderer != null)
                    {
                        //make sure the textbox dimension is not zero
                        textBoundSize = new Size();
                        // In line mode the fit target is the rendered text size with wrapping off,
                        // and wrapping is turned back on afterwards. Otherwise the target is the
                        // entity's own box converted to dots.
                        if (textEntity.ParentRegion.OwnerDesign.IsLineMode())
                        {
                            textBoundSize = renderer.CalculateBounds(textEntity, false).Size;
                            textEntity.IsWrapText = false;
                        }
                        else
                        {
                            textBoundSize = new Size(textEntity.Width.InchesToDots(), textEntity.Height.InchesToDots());
                        }

                        renderer.AutoFitTextToBounds(textEntity, textBoundSize);
                        if (textEntity.ParentRegion.OwnerDesign.IsLineMode())
                        {
                            textEntity.IsWrapText = true;
                        }
                    }

                }
                else
                {
                    //adjust the item's font size and position if the design is a line mode design
                    if (textEntity.ParentRegion.LabelContents[0].IsLineMode())
                    {
                        LineModeHelper.SetRichTextEntityToRenderedLength(textEntity);
                    }
                }
            }
        }

        #endregion

        protected int GetRowCount(UdfDataScheme udfDataScheme, int[] affectedLabelNumbers)
        {
            var rowCount = udfDataScheme.ResultTable.RowCount;
            // Counters have no backing rows, so one value is produced per affected label.
            if (udfDataScheme.DataAdapter is SerializedCounterDataAdapter)
            {
                rowCount = affectedLabelNumbers.Length;
            }
            return rowCount;
        }

        protected void AddHumanReadableEntityToRegion(EntityBase entityBase, int labelNumber, PrintEngine.UDF.Databinding.ColumnFormat columnFormat, List<DeletedEntity> deletedEntities)
        {
            DataLayoutManagerHelper.AddHumanReadableEntityToRegion(entityBase, StartingLabelNumber, labelNumber, columnFormat.TemplateObjectId, columnFormat.ZoneId,
                columnFormat.LineNumber, deletedEntities);
        }

        /// <summary>
        /// Adds entity to the specified label.
        /// </summary>
        /// <param name="entityBase"></param>
        /// <param name="region"></param>
        /// <param name="labelNumber"></param>
        /// <param name="columnFormat"></param>
        /// <remarks>
        /// If an entity has a template Id and LabelNumberForTemplateRetreival is not equal then the template Id is used to find the entity in the target label and then it is replaced.
        /// Also the zone id and line number information is used when the entity has a non-empty template Id.
        /// </remarks>
        protected IEnumerable<DeletedEntity> AddEntityToRegion(EntityBase entityBase, Region region, int labelNumber, ColumnFormat columnFormat)
        {
            return DataLayoutManagerHelper.AddEntityToRegion(entityBase, region,
                StartingLabelNumber, labelNumber, columnFormat.TemplateObjectId, columnFormat.ZoneId, columnFormat.LineNumber);
        }

        #endregion
    }
}
