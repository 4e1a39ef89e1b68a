/*
 * Places data-driven graphics on labels. For each column format of a data scheme it builds one
 * prototype entity. For each result row (only the first when OnlyDropOneRow holds) it clones that
 * prototype, resolves the row's text to an image file, loads it, and drops copies onto the labels
 * given in affectedLabelNumbers. Apply drives the whole path: SetupPrototype,
 * TransformGroupEntityToImageEntity, AssignDataBoundEntityData and LoadImageEntityFromData prepare
 * each clone, and DropImageEntityOnLabel with AddEntityToRegion place it. Entities replaced on a
 * label are collected and returned to the caller. SharedFileLocation and the default prototype are
 * instance state read during Apply, so they must be set before it is called.
 */
using PrintEngine.UDF.Databinding;
using System;
using System.Collections.Generic;
using System.IO;
using TORVOVO.Core.Application;
using PrintEngine.UDF;
using PrintEngine.Common.Extensions;
using PrintEngine.LabelEditor;
using PrintEngine.Common;
using System.Linq;
using System.Windows;
using TORVOVO.MEF.Contracts;
using System.Data;

namespace TORVOVO.Common.Components
{
    public class DynamicGraphicLayoutManager : IUdfDataLayoutManager
    {
        /// <summary>
        /// Fixed identifier returned by Id for every instance.
        /// </summary>
        private static readonly Guid _id = PrintEngine.LabelEditor.Constants.DynamicGraphicLayoutManagerId;
        /// <summary>
        /// Optional prototype set from outside; when non-null, SetupPrototype uses this object
        /// itself instead of building one, so the clearing and property steps there act on it
        /// directly.
        /// </summary>
        private EntityBase _defaultEntityProtoType;

        /// <summary>
        /// Folder prefix for row values that are not full paths; null or whitespace turns prefixing
        /// off. It is joined by plain concatenation, so a trailing separator must be part of the
        /// value.
        /// </summary>
        public string SharedFileLocation
        {
            get;
            set;
        }

        /// <summary>
        /// Set by Apply to the first entry of affectedLabelNumbers, not to the smallest one.
        /// </summary>
        public int StartingLabelNumber
        {
            get;
            private set;
        }

        public Guid Id
        {
            get
            {
                return _id;
            }
        }

        /// <summary>
        /// Precondition: affectedLabelNumbers is non-empty and holds at least NumberOfCopies
        /// entries per processed row, since indices run up to rows × NumberOfCopies − 1. Example:
        /// NumberOfCopies 2, numbers [5,6,7,8] and two rows put row 0 on labels 5 and 6 and row 1
        /// on 7 and 8, before each format's LabelNumberOffset is added.
        /// </summary>
        public IEnumerable<DeletedEntity> Apply(UdfDataScheme udfDataScheme, Design design, int[] affectedLabelNumbers)
        {
            StartingLabelNumber = affectedLabelNumbers[0];
            List<DeletedEntity> deletedEntities = new List<DeletedEntity>();
            // True when no shared location is set; GetRowRecordFromTable prefixes relative paths
            // only when this flag is false.
            bool sharedFileLocation = string.IsNullOrWhiteSpace(SharedFileLocation);
            // The wait state is stopped in the finally block even when placing throws, for example
            // for a Line Mode zone.
            WaitStateManager.StartWaitState();
            try
            {

            // Labels from the smallest to one past the largest affected number receive template
            // items first, unless only one row is being dropped.
            if (!OnlyDropOneRow())
            {
                UdfObjectHelper.AddTemplateItemsToNewLabels(design, affectedLabelNumbers.Min(), affectedLabelNumbers.Max() + 1, false);
            }

            foreach (DataSourceColumnMetadata columnInfo in udfDataScheme.Columns)
            {
                int columnIndex = GetColumnIndexFromTableInfo(columnInfo, udfDataScheme);
                // Minus one when the scheme names no label copies column, which turns off per-row
                // copy counts.
                int labelCopiesColumnIndex = GetLabelCopiesColumnIndexFromTableInfo(udfDataScheme);

                foreach (ColumnFormat columnFormat in columnInfo.ColumnFormats)
                {
                    // Restarts at zero for each format, so every format fills the same affected
                    // labels from the beginning.
                    int labelNumberIndex = 0;

                    // Populate prototype
                    var entityPrototype = SetupPrototype(columnFormat, design, out var groupEntityInfo);

                    // For each user assigned row
                    var totalRows = udfDataScheme.ResultTable.RowCount;
                    if (OnlyDropOneRow())
                    {
                        // Only the first row is processed in this case, whatever the row count of
                        // the result table.
                        totalRows = 1;
                    }
                    for (int rowIndex = 0; rowIndex < totalRows; rowIndex++)
                    {
                        // Read row
                        var rowRecord = GetRowRecordFromTable(udfDataScheme, sharedFileLocation, SharedFileLocation, columnIndex, rowIndex);

                        // Add new copy of prototype
                        var entityPrototypeForData = entityPrototype.Clone();
                        // Each row gets its own clone, so the data binding and image content of
                        // one row leave the shared prototype untouched.
                        entityPrototypeForData.Name = (columnFormat.Column.Name);

                        // May swap the clone for a new ImageEntity through the ref parameter, so
                        // later steps must use entityPrototypeForData.
                        TransformGroupEntityToImageEntity(entityPrototype, groupEntityInfo, ref entityPrototypeForData);

                        // Load content into prototype
                        var dataBoundEntity = AssignDataBoundEntityData(entityPrototypeForData, udfDataScheme, columnFormat, columnInfo, columnIndex, rowIndex);
                        // Failures here do not stop the loop; they are recorded as error
                        // properties on the entity, which is still placed.
                        LoadImageEntityFromData(dataBoundEntity, rowRecord);

                        // Copy to correct label(s)
                        int labelCopiesCount = GetRowLabelCopiesCountFromTable(udfDataScheme, labelCopiesColumnIndex, rowIndex);
                        deletedEntities.AddRange(DropImageEntityOnLabel(udfDataScheme, design, entityPrototypeForData, columnFormat, affectedLabelNumbers, labelNumberIndex, labelCopiesColumnIndex, labelCopiesCount));
                        // Advances by NumberOfCopies regardless of the row's label copies count,
                        // which only sets LabelCopies on the label.
                        labelNumberIndex = labelNumberIndex + udfDataScheme.DataPlacement.NumberOfCopies;
                    }
                }
            }

            foreach (Region region in design.Regions)
            {
                // Runs after all columns are placed, so label contents left without entities are
                // pruned once at the end.
                region.LabelContents.RemoveEmptyContents();
            }

            }
            finally
            {
                WaitStateManager.StopWaitState();
            }
            return deletedEntities;
        }

        /// <summary>
        /// Marks the entity with an error flag and the enum name as text; the cast means only
        /// ImageEntity instances are accepted.
        /// </summary>
        private static void SetErrorState(IDataBoundEntity entity, ErrorState errorState)
        {
            ((ImageEntity)entity).SetProperty("DynamicallyGeneratedImageHasError", true);
            ((ImageEntity)entity).SetProperty("DynamicallyGeneratedImageErrorStateEnum", errorState.ToString());
        }

        /// <summary>
        /// Must be called before Apply to take effect; passing null brings back building the
        /// prototype per column format.
        /// </summary>
        public void SetDefaultEntityProtoType(EntityBase entityBase)
        {
            _defaultEntityProtoType = entityBase;
        }

        public EntityBase GetDefaultEntityProtoType()
        {
            return _defaultEntityProtoType;
        }

        /// <summary>
        /// Resolves data.Text to a file and loads it into the image entity. Previous error markers
        /// are removed first, so a reused entity does not keep an old error. Checks run in order:
        /// blank text gives NoPath, a missing directory gives DirectoryDoesNotExist, a load
        /// exception gives ErrorLoadingFile, and no loaded image afterwards gives FileNotFound.
        /// </summary>
        public static void LoadImageEntityFromData(IDataBoundEntity imageEnt, RichTextDocument data)
        {
            ((ImageEntity)imageEnt).RemoveIsDynamicallyGeneratedImageInErrorState();
            ((ImageEntity)imageEnt).RemoveDynamicallyGeneratedGraphicErrorStateEnum();

            if (string.IsNullOrWhiteSpace(data.Text))
            {
                SetErrorState(imageEnt, ErrorState.NoPath);
                return;
            }

            var fileExtension = Path.GetExtension(data.Text);
            // A bare name such as "logo.png" yields an empty directory part, which fails the
            // Directory.Exists check below.
            var directoryPath = Path.GetDirectoryName(data.Text);
            var fileNameWithoutExtension = Path.GetFileNameWithoutExtension(data.Text);
            var fileName = Path.GetFileName(data.Text);

            // If not an absolute file path, do not attempt to retrieve image
            if (!Directory.Exists(directoryPath))
            {
                SetErrorState(imageEnt, ErrorState.DirectoryDoesNotExist);
                return;
            }

            var directoryContents = Directory.GetFiles(directoryPath);

            foreach (var filePath in directoryContents)
            {
                // Without an extension, the first file whose name without extension matches
                // case-insensitively is loaded, so "logo" can pick logo.png or logo.bmp depending
                // on the order Directory.GetFiles returns.
                if (string.IsNullOrWhiteSpace(fileExtension))
                {
                    if (!string.Equals(Path.GetFileNameWithoutExtension(filePath), fileNameWithoutExtension, StringComparison.InvariantCultureIgnoreCase))
                    {
                        continue;
                    }

                    try
                    {
                        LoadImageEntity(filePath, (ImageEntity)imageEnt);
                    }
                    catch (Exception)
                    {
                        SetErrorState(imageEnt, ErrorState.ErrorLoadingFile);
                        return;
                    }

                    break;
                }

                // With an extension, only a case-insensitive match of the full file name is
                // loaded.
                if (string.Equals(Path.GetFileName(filePath), fileName, StringComparison.InvariantCultureIgnoreCase))
                {
                    try
                    {
                        LoadImageEntity(filePath, (ImageEntity)imageEnt);
                    }
                    catch (Exception)
                    {
                        SetErrorState(imageEnt, ErrorState.ErrorLoadingFile);
                        return;
                    }
                    
                    break;
                }
            }

            // Covers the case where no file in the directory matched.
            if (!((ImageEntity)imageEnt).IsLoaded)
            {
                SetErrorState(imageEnt, ErrorState.FileNotFound);
            }
        }
        #region Load a Image
        /// <summary>
        /// Reads the file into bytes through CreateByteArrayFromPath and passes the changed flag on
        /// to Load; exceptions propagate to the caller, which turns them into ErrorLoadingFile.
        /// </summary>
        private static void LoadImageEntity(string pathToFile, ImageEntity imageEnt)
        {
            bool imgChanged;
            byte[] imageBytes = ImageGenerationExtension.CreateByteArrayFromPath(pathToFile, out imgChanged, false);
            imageEnt.Load(imageBytes, pathToFile, imgChanged);
        }
        /// <summary>
        /// True only when the current application domain's friendly name equals
        /// ApplicationConstants.DATA_AUTOMATION; Apply then skips adding template items and reads a
        /// single row.
        /// </summary>
        private bool OnlyDropOneRow()
        {
            //Special handling for UDF, because driver only send first row to UDF
            return AppDomain.CurrentDomain.FriendlyName == ApplicationConstants.DATA_AUTOMATION;
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Finds the scheme column in the result table's column list by name, so duplicate names
        /// resolve to the first occurrence.
        /// </summary>
        private int GetColumnIndexFromTableInfo(DataSourceColumnMetadata udfDataColumnInfo, UdfDataScheme udfDataScheme)
        {
            var tableInfoColumn = udfDataScheme.ResultTable.TableInfo.Columns.FirstOrDefault((c) => c.Name == udfDataColumnInfo.Name);
            return udfDataScheme.ResultTable.TableInfo.Columns.IndexOf(tableInfoColumn);
        }
        /// <summary>
        /// Single throws when the named copies column is absent or appears more than once, so a
        /// configured name must exist exactly once.
        /// </summary>
        private int GetLabelCopiesColumnIndexFromTableInfo(UdfDataScheme udfDataScheme)
        {
            int labelCopiesColumnIndex = -1;

            if (!string.IsNullOrEmpty(udfDataScheme.LabelCopiesColumnName))
            {
                DataSourceColumnMetadata copyEntity = udfDataScheme.ResultTable.TableInfo.Columns.Single(x => x.Name == udfDataScheme.LabelCopiesColumnName);
                labelCopiesColumnIndex = udfDataScheme.ResultTable.TableInfo.Columns.IndexOf(copyEntity);
            }

            return labelCopiesColumnIndex;
        }
        /// <summary>
        /// Checks if selected entityPrototype is a special dynamic image entity,
        /// and transforms it to a image entity with saved template information. 
        /// </summary>
        private void TransformGroupEntityToImageEntity(EntityBase entityPrototype, Tuple<Point, double, double> groupEntityInfo, ref EntityBase entityPrototypeForData)
        {
            if (entityPrototypeForData is GroupEntity)
            {
                // Only these two shape type identifiers are converted; other group entities stay
                // groups.
                if ((entityPrototypeForData).ShapeTypeId == new Guid("006A4243-C44E-47D3-86E4-690ADD99A87E") ||
                    (entityPrototypeForData).ShapeTypeId == new Guid("A01C2EE7-92DC-4E37-B440-D677516414B1"))
                {
                    // The new ImageEntity does not carry the clone's TemplateObjectId, so the
                    // value is saved here and restored at the end.
                    Guid backupGuidId = entityPrototypeForData.TemplateObjectId;
                    entityPrototypeForData = new ImageEntity()
                    {
                        ParentRegion = entityPrototype.ParentRegion
                    };

                    if (entityPrototype is ImageEntity)
                    {
                        ((ImageEntity)entityPrototypeForData).MonochormizeImage = ((ImageEntity)entityPrototype).MonochormizeImage;
                    }
                    else
                    {
                        ((ImageEntity)entityPrototypeForData).MonochormizeImage = false;
                    }

                    //handle area object information
                    if (groupEntityInfo.Item1.X != double.PositiveInfinity && groupEntityInfo.Item2 > 0)
                    {
                        // groupEntityInfo keeps its sentinel (infinite X, zero size) unless
                        // SetupPrototype recorded a group's geometry, which it does only for the
                        // first identifier; otherwise the new image keeps its default position and
                        // size.
                        entityPrototypeForData.Position = groupEntityInfo.Item1;
                        entityPrototypeForData.Height = groupEntityInfo.Item2;
                        entityPrototypeForData.Width = groupEntityInfo.Item3;
                    }

                    //preserve template information
                    entityPrototypeForData.TemplateObjectId = backupGuidId;
                }
            }
        }

        /// <summary>
        /// Binds the entity to the scheme, column, row and format index that identify its cell; an
        /// entity that is not an IDataBoundEntity throws InvalidOperationException.
        /// </summary>
        private IDataBoundEntity AssignDataBoundEntityData(EntityBase entityPrototypeForData, UdfDataScheme udfDataScheme, ColumnFormat columnFormat, DataSourceColumnMetadata udfDataColumnInfo, int columnIndex, int rowIndex)
        {
            var dataBoundEntity = entityPrototypeForData as IDataBoundEntity;

            if (!(entityPrototypeForData is IDataBoundEntity))
            {
                throw new InvalidOperationException();
            }

            dataBoundEntity.DataSchemeId = udfDataScheme.SchemeId;
            dataBoundEntity.DataColumn = columnIndex;
            dataBoundEntity.DataRow = rowIndex;
            dataBoundEntity.ColumnFormatIndex = udfDataColumnInfo.GetFormatIndex(columnFormat);

            return dataBoundEntity;
        }

        /// <summary>
        /// Trims the cell text and, when a shared location is set and the text is not a full path,
        /// prepends it. Example: location C:\Shared\ and cell " logo.png " give C:\Shared\logo.png.
        /// The SharedFileLocation parameter hides the property of the same name.
        /// </summary>
        private RichTextDocument GetRowRecordFromTable(UdfDataScheme udfDataScheme, bool sharedFileLocation, string SharedFileLocation, int columnIndex, int rowIndex)
        {
            var rowRecord = udfDataScheme.ResultTable.GetRecord(columnIndex, rowIndex);
            rowRecord.Text = rowRecord.Text.Trim();

            //handles graphic file paths relative to the shared file location
            if (!sharedFileLocation)
            {
                if (!rowRecord.Text.IsValidFullPath())
                {
                    rowRecord.Text = SharedFileLocation + rowRecord.Text;
                }
            }

            return rowRecord;
        }

        /// <summary>
        /// Defaults to 1 when there is no copies column. int.TryParse sets the value to 0 on
        /// failure, for example for "abc" or "", and DropImageEntityOnLabel later raises that to 1.
        /// </summary>
        private int GetRowLabelCopiesCountFromTable(UdfDataScheme udfDataScheme, int labelCopiesColumnIndex, int rowIndex)
        {
            int labelCopiesCount = 1;

            if (labelCopiesColumnIndex != -1)
            {
                int.TryParse(udfDataScheme.ResultTable.GetRecord(labelCopiesColumnIndex, rowIndex).Text, out labelCopiesCount);
            }
             
            return labelCopiesCount;
        }

        /// <summary>
        /// Places one copy per NumberOfCopies; every placement, on either side, receives a fresh
        /// clone of the row's entity.
        /// </summary>
        private List<DeletedEntity> DropImageEntityOnLabel(UdfDataScheme udfDataScheme, Design design, EntityBase entityPrototypeForData, ColumnFormat columnFormat, int[] affectedLabelNumbers, int labelNumberIndex, int labelCopiesColumnIndex, int currentRowCopiesCount)
        {
            List<DeletedEntity> deletedEntities = new List<DeletedEntity>();

            for (var copyNumber = 0; copyNumber < udfDataScheme.DataPlacement.NumberOfCopies; ++copyNumber)
            {
                int labelNumber = affectedLabelNumbers[copyNumber + labelNumberIndex] + columnFormat.LabelNumberOffset;
                Region targetRegion = design.Regions[columnFormat.SideIndex];
                deletedEntities.AddRange(AddEntityToRegion(entityPrototypeForData.Clone(), targetRegion, labelNumber, columnFormat));
                // The secondary region is the first region that is not the target, so with a
                // single region nothing is duplicated.
                var secondaryRegion = design.Regions.FirstOrDefault(region => !ReferenceEquals(region, targetRegion));
                if (secondaryRegion != null && udfDataScheme.DataPlacement.DuplicateDataOnSecondSide)
                {
                    deletedEntities.AddRange(AddEntityToRegion(entityPrototypeForData.Clone(), secondaryRegion, labelNumber, columnFormat));
                }

                // LabelCopies is written only on the target region's label and is clamped to
                // 1–999: 0 becomes 1 and 1500 becomes 999.
                if (labelCopiesColumnIndex != -1)
                {
                    var labelContent = targetRegion.LabelContents.Find(labelNumber);
                    if (labelContent != null)
                    {
                        labelContent.LabelCopies = (currentRowCopiesCount < 1 ? 1 : (currentRowCopiesCount > 999 ? 999 : currentRowCopiesCount));
                    }
                }
            }

            return deletedEntities;
        }

        /// <summary>
        /// Before adding, removes an earlier entity tied to the same template object on that label
        /// and reports it as a DeletedEntity.
        /// </summary>
        private IEnumerable<DeletedEntity> AddEntityToRegion(EntityBase entityBase, Region region, int labelNumber, ColumnFormat columnFormat)
        {
            var deletedEntities = new List<DeletedEntity>();

            // Line mode zones are refused for graphics. This throws from inside the placing loop.
            if (columnFormat.ZoneId != null)
            {
                throw new InvalidOperationException("Graphics are not support in Line Mode.");
            }
            else if (!columnFormat.TemplateObjectId.Equals(Guid.Empty) &&
                         !entityBase.TemplateObjectId.Equals(Guid.Empty))
            {
                // Looks first among the entities of the content returned by CreateLabelContent for
                // this label, and falls back to the entity's template entity.
                var entity = region.LabelContents.CreateLabelContent(labelNumber).LabelEntities.FirstOrDefault(e => e.TemplateObjectId == entityBase.TemplateObjectId) ?? entityBase.GetTemplateEntity<EntityBase>();

                if (entity != null)
                {
                    region.RemoveLabelEntity(entity, labelNumber);
                    deletedEntities.Add(new DeletedEntity(entity, region, labelNumber));
                }
            }

            region.AddLabelEntity(entityBase, labelNumber);

            return deletedEntities;
        }

        /// <summary>
        /// Builds the prototype for one column format. It picks a source: the default prototype, a
        /// template entity found by ID in Regions and then TemplateRegions, or a fresh factory
        /// entity. It then clears the content and sets the region, default properties, bounds and
        /// rotation anchor.
        /// </summary>
        private EntityBase SetupPrototype(ColumnFormat columnFormat, Design design, out Tuple<Point, double, double> groupEntityInfo)
        {
            // Sentinel with infinite X and zero size, which TransformGroupEntityToImageEntity
            // reads as no group geometry recorded.
            groupEntityInfo = new Tuple<Point, double, double>(new Point(double.PositiveInfinity, double.PositiveInfinity), 0, 0);
            var entityPrototype = GetDefaultEntityProtoType();

            if (entityPrototype == null)
            {
                EntityBase backupEntity = null;

                /// Template OR Simple Object case
                /// Handle simple object case, by clone first template with corresponding ID.
                if (!columnFormat.TemplateObjectId.Equals(Guid.Empty))
                {
                    // search non container entities with the same id
                    backupEntity = design.Regions
                        .SelectMany(r => r.LabelEntities.GetNonContainerEntities(), (r, e) => e)
                        .FirstOrDefault(e => e.ID.Equals(columnFormat.TemplateObjectId));

                    // search in reference regions
                    if (backupEntity == null)
                    {
                        backupEntity = design.TemplateRegions
                            .SelectMany(r => r.LabelEntities.GetNonContainerEntities(), (r, e) => e)
                            .FirstOrDefault(e => e.ID.Equals(columnFormat.TemplateObjectId));
                    }

                    if (backupEntity != null)
                    {
                        // The found entity is cloned, so the template on the design stays
                        // unchanged.
                        entityPrototype = backupEntity.Clone();
                    }
                    else
                    {
                        // With no matching entity, a fresh object of the format's EntityTypeId is
                        // created and initialized.
                        entityPrototype = EntityFactory.GetLabelObject(columnFormat.EntityTypeId);
                        entityPrototype.Initialize();
                    }

                    // Setting this lets AddEntityToRegion find and replace earlier entities tied
                    // to the same template.
                    entityPrototype.TemplateObjectId = columnFormat.TemplateObjectId;
                }
                else /// Dynamic Image Placeholder case
                {
                    entityPrototype = EntityFactory.GetLabelObject(columnFormat.EntityTypeId);

                    if (entityPrototype is ImageEntity)
                    {
                        ((ImageEntity)entityPrototype).MonochormizeImage = false;
                    }

                    entityPrototype.Initialize();
                }
            }

            if (entityPrototype is ImageEntity)
            {
                ((ImageEntity)entityPrototype).Clear();
            }
            else if (entityPrototype is GroupEntity && ((GroupEntity)entityPrototype).ShapeTypeId == new Guid("006A4243-C44E-47D3-86E4-690ADD99A87E"))
            {
                // Geometry is recorded before ClearEntities, so the image that replaces the group
                // can take over its position and size.
                groupEntityInfo = new Tuple<Point, double, double>(entityPrototype.Position, entityPrototype.Height, entityPrototype.Width);
                ((GroupEntity)entityPrototype).ClearEntities();
            }

            //assign
            entityPrototype.ParentRegion = design.Regions[columnFormat.SideIndex];

            // ColumnFormat DefaultProperties must be applied first to ensure Position and Scale are set before any Rotation
            if (columnFormat.DefaultProperties != null)
            {
                columnFormat.DefaultProperties.ApplyTo(entityPrototype);
            }

            // EntityBounds, when present, override any position and size set by DefaultProperties.
            if (columnFormat.EntityBounds != null)
            {
                Rect entityBound = (Rect)columnFormat.EntityBounds;
                entityPrototype.Position = entityBound.Location;
                entityPrototype.Width = entityBound.Width;
                entityPrototype.Height = entityBound.Height;
            }

            // The rotation anchor is applied last, after the final position and size are set.
            if (columnFormat.RotationAnchor != null)
                entityPrototype.SetRotationAnchorPoint(columnFormat.RotationAnchor);

            return entityPrototype;
        }
        #endregion
    }
}
