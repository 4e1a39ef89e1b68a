/*
 * Converts an entity bound to a delimited-file or database data item into a column of a region's
 * databound table. Schemes are shared per data provider through the static DataImportSchemes
 * dictionary. As a result, entities reading the same provider add columns to one scheme, and to
 * one table per region, instead of creating new ones. Run builds or reuses the scheme, finds or
 * creates the table and column, and copies each label's Value data into that column. It then fills
 * label numbers that have no value from neighbouring labels. Nothing in this class clears the
 * dictionary, so schemes persist across calls and regions.
 */
using System;
using PrintEngine.UDF.Version1.LinkedData;
using PrintEngine.UDF.Version1.LinkedData.DataBindings;
using PrintEngine.UDF.Version1.LinkedData.SchemeObjects;
using System.Data.OleDb;
using System.Collections.Generic;
using System.Linq;

namespace PrintEngine.UDF.Version1
{
    // Handles DataImport...
    class ConvertDataImportToDataboundTable
    {
        /// <summary>
        /// Entities with no binding for the Value property are left unchanged.
        /// </summary>
        internal static void Run(Region region, EntityBase entity)
        {
            DataBoundPropertyInfo info = entity.DataBoundPropertyInfoCollection.Find("Value");

            if (info != null)
            {

                DataImportSchemeObject scheme = null;               

                string field = string.Empty;

                IDataItem dataItem = info.DataItem;
                // The provider is the dictionary key; if it resolves to null, ContainsKey throws
                // ArgumentNullException.
                IDataProvider dataProvider = GetDataItemTableProvider(dataItem, entity);

                // If we have already created this dataImport just add to yhe scheme.
                if (DataImportSchemes.ContainsKey(dataProvider))
                {
                    //  we don't need a field to add but we want to check if we have already added the fieldname.
                    scheme = DataImportSchemes[dataProvider];
                    // A column is appended to the shared scheme only if no earlier entity already
                    // added the same field.
                    string existingField = dataItem is IDelimitedFileDataItem ? ((IDelimitedFileDataItem)dataItem).Field : dataItem is IDatabaseDataItem ? ((IDatabaseDataItem)dataItem).Field : null;
                    if (existingField != null && scheme.SelectedTable.Columns.Cast<ColumnInfo>().Any(c => c.ColumnName == existingField))
                        field = existingField;
                    else
                        AddFieldToDataImportScheme(dataItem, scheme, out field);
                }
                else
                {
                    // Create the new dataImportScheme...
                    scheme = ConvertDataImportScheme(dataItem, entity, out field);
                    // The key is the provider instance, so a later entity whose item resolves to
                    // the same provider takes the branch above.
                    DataImportSchemes.Add(dataProvider, scheme);
                }

                // The table is found by scheme id, so a shared scheme gets one table per region;
                // another region holding the same scheme creates its own table.
                DataboundTable databoundTable = region.DataboundTables.FindDataboundTableBySchemeID(scheme.SchemeId);

                if (databoundTable == null)
                {
                    databoundTable = new DataboundTable();
                    databoundTable.Scheme = scheme;
                }

                DataboundColumn databoundColumn = databoundTable.FindDataboundColumnByName(field);

                if (databoundColumn == null)
                {                   
                    // Both delimited and database data are stored as RichTextDocument cells.
                    databoundColumn = new DataboundColumn(field, typeof(RichTextDocument));
                    databoundTable.Table.Columns.Add(databoundColumn);
                }
              
                // Add the data in the entities to the databoundColumn...
                foreach (KeyValuePair<int, LabelEntityData> e in entity.LabelEntityDataCollection)
                {
                    LabelObjectBoundDataCollection collection = (LabelObjectBoundDataCollection)e.Value;                    
                    RichTextDocument data = collection.Find("Value").Data as RichTextDocument;

                    // if data is not formatted text might not be richTextDocument.
                    if (data == null)
                    {
                        data = new RichTextDocument();
                        // The cast assumes a value that is not rich text is a string; any other
                        // type throws InvalidCastException.
                        data.Text = (string)collection.Find("Value").Data;
                    }

                    // Replacing existing cells means a second run for the same label overwrites
                    // its data rather than adding a duplicate.
                    if (databoundColumn.LabelNumbers.Contains(e.Key))
                        databoundColumn.ReplaceColumnData(e.Key, data);
                    else
                        databoundColumn.AddColumnData(e.Key, data);
                }

                // The start label is the smallest label number in the column; for example, labels
                // 3, 4 and 7 give 3. Min throws if the column holds no labels.
                scheme.StartLabelNumber = databoundColumn.LabelNumbers.Min();
                // The table may have been found or newly made above, so it is added only when the
                // region does not already hold it.
                if (region.DataboundTables.FindDataboundTableBySchemeID(scheme.SchemeId) == null)
                    region.DataboundTables.Add(databoundTable);
                // The entity is linked to its column by id and renamed to the bound field name.
                entity.DataboundColumnID = databoundColumn.ColumnId;
                entity.Name = field;

                // This must run after the column was filled, since gaps are judged by what the
                // column already holds.
                FixAnyDbNullEntries(region, entity, databoundColumn);
            }


        }

        /// <summary>
        /// For each label that carries the entity but has no value in the column, copies the
        /// nearest value below it, searching down to label 0. Failing that, it copies the nearest
        /// value above, up to the column's highest label, and otherwise stores an empty document.
        /// Example: data at labels 2 and 5, label 4 missing: label 3 is empty, label 2 is found,
        /// and its value is copied to 4.
        /// </summary>
        private static void FixAnyDbNullEntries(Region region, EntityBase entity, DataboundColumn column)
        {
            // This code checks to see if entries were missed from the column during the databoundTable creation process.
            foreach (int i in region.LabelContents.FindLabelEntity(entity).Labels)
            {
                RichTextDocument data = column.FindValueByLabelNumber(i);
                if (data != null)
                {
                    continue;
                }

                for(int j = i-1; data == null && j >= 0; j--)
                {
                    data = column.FindValueByLabelNumber(j);
                }

                if (data != null)
                {
                    column.AddColumnData(i, data);
                }
                else
                {
                    int upperBound = column.LabelNumbers.Max();
                    for (int j = i + 1; data == null && j <= upperBound; j++)
                    {
                        data = column.FindValueByLabelNumber(j);
                    }
                    if(data != null)
                    {
                        column.AddColumnData(i, data);
                    }
                    else column.AddColumnData(i, new RichTextDocument() { Text = string.Empty }); // Blank data seem appropriate since this seems to happen when db entry is null.
                }
            }
        }

        /// <summary>
        /// Dispatches on the item's runtime type; an item that is neither delimited nor database
        /// throws InvalidOperationException, which propagates out of Run.
        /// </summary>
        private static DataImportSchemeObject ConvertDataImportScheme(IDataItem dataItem, EntityBase entity, out string field)
        {
            if (dataItem is IDelimitedFileDataItem)
                return ConvertDelimetedDataImportScheme((IDelimitedFileDataItem)dataItem, entity, out field);
            else if (dataItem is IDatabaseDataItem)
                return ConvertDatabaseDataImportScheme((IDatabaseDataItem)dataItem, entity, out field);
            else
                throw new InvalidOperationException("Invalid dataItem type");
        }

        /// <summary>
        /// Builds a new scheme from a database item and its provider, with a single column for the
        /// item's field.
        /// </summary>
        private static DataImportSchemeObject ConvertDatabaseDataImportScheme(IDatabaseDataItem iDatabaseDataItem, EntityBase entity, out string field)
        {
            DataImportSchemeObject dataImportScheme = new DataImportSchemeObject();

            IDatabaseTableProvider tableProvider = (IDatabaseTableProvider)GetDataItemTableProvider(iDatabaseDataItem, entity);

            dataImportScheme.DataSource = new DataSourceInfo();

            dataImportScheme.DataSource.ConnectionString = tableProvider.ConnectionInfo.ConnectionString;
            
            // DatasourceType may be a Type or a string. A Type contributes its simple class name;
            // any other object type makes the string cast throw.
            if (tableProvider.ConnectionInfo.DatasourceType is Type)
                dataImportScheme.DataSource.DataSourceType = (tableProvider.ConnectionInfo.DatasourceType as Type).Name;
            else
                dataImportScheme.DataSource.DataSourceType = (string)tableProvider.ConnectionInfo.DatasourceType;

            bool isFileBasedDataSource = false;

            // Only these three source types are treated as files, and their file name is read from
            // the connection string's Data Source part.
            switch (dataImportScheme.DataSource.DataSourceType)
            {
                case "AccessDataSource": isFileBasedDataSource = true; break;
                case "ExcelDataSource": isFileBasedDataSource = true; break;
                case "LotusDataSource": isFileBasedDataSource = true; break;
            }

            string connectionString = dataImportScheme.DataSource.ConnectionString;
            if (isFileBasedDataSource)
                dataImportScheme.DataSource.FileName = GetDataSourceFromConnectionString(connectionString);

            dataImportScheme.DuplicateSideData = iDatabaseDataItem.DuplicateSideData;
            dataImportScheme.LabelStep = iDatabaseDataItem.LabelStep;
            // For database sources the copy count comes from the provider's ProcessFrequency,
            // while the delimited path takes it from the data item.
            dataImportScheme.NumberOfCopies = tableProvider.ProcessFrequency;
            dataImportScheme.ObjectType = iDatabaseDataItem.ElementType;
            dataImportScheme.ProcessingDirection = entity.DataboundLabelProcessingDir;

            dataImportScheme.Query = new QueryDefinition(tableProvider.IsDistinctData, tableProvider.DataQuery.FilterCriteria, tableProvider.DataQuery.SortCriteria);
            dataImportScheme.RowRanges = tableProvider.RowRanges;

            dataImportScheme.SelectedTable = new Table(iDatabaseDataItem.Table);

            ColumnInfo column = new ColumnInfo();

            dataImportScheme.SelectedTable.Columns.Add(column);

            column.ColumnName = iDatabaseDataItem.Field;
            column.ElementType = iDatabaseDataItem.ElementType;
            column.ColumnDataType = iDatabaseDataItem.FieldType;

            field = column.ColumnName;

            dataImportScheme.StartLabelNumber = iDatabaseDataItem.StartLabelNumber;
            dataImportScheme.VerticalLabelsDown = tableProvider.VerticalLabelsDown;

            return dataImportScheme;
        }


        /// <summary>
        /// Builds a new scheme from a delimited item and its provider. Unlike the path that adds a
        /// field to an existing scheme, it leaves ColumnDataType unset and attaches no format
        /// expression.
        /// </summary>
        private static DataImportSchemeObject ConvertDelimetedDataImportScheme(IDelimitedFileDataItem iDelimitedFileDataItem, EntityBase entity, out string field)
        {
            DataImportSchemeObject dataImportScheme = new DataImportSchemeObject();

            IDelimitedFileTableProvider tableProvider = (IDelimitedFileTableProvider)GetDataItemTableProvider(iDelimitedFileDataItem, entity);


            dataImportScheme.DataSource = new DataSourceInfo();            

            dataImportScheme.DataSource.DataSourceType = "DelimitedTextFileDataSource";
            // Only the first delimiter character is kept; an empty Delimiters collection makes the
            // indexing throw.
            dataImportScheme.DataSource.Delimiter = tableProvider.ConnectionInfo.Delimiters[0].ToString();
            dataImportScheme.DataSource.FileName = tableProvider.ConnectionInfo.FilePath;

            dataImportScheme.DuplicateSideData = iDelimitedFileDataItem.DuplicateSideData;
            dataImportScheme.LabelStep = iDelimitedFileDataItem.LabelStep;
            dataImportScheme.NumberOfCopies = iDelimitedFileDataItem.NumberOfTimesToRepeat;
            dataImportScheme.ObjectType = iDelimitedFileDataItem.ElementType;
            dataImportScheme.ProcessingDirection = entity.DataboundLabelProcessingDir;

            dataImportScheme.Query = new QueryDefinition(tableProvider.IsDistinctData, tableProvider.DataQuery.FilterCriteria, tableProvider.DataQuery.SortCriteria);
            dataImportScheme.RowRanges = tableProvider.RowRanges;

            dataImportScheme.SelectedTable = new Table(iDelimitedFileDataItem.Table);

            ColumnInfo column = new ColumnInfo();

            dataImportScheme.SelectedTable.Columns.Add(column);

            column.ColumnName = iDelimitedFileDataItem.Field;
            column.ElementType = iDelimitedFileDataItem.ElementType;

            field = column.ColumnName;

            dataImportScheme.StartLabelNumber = iDelimitedFileDataItem.StartLabelNumber;
            dataImportScheme.VerticalLabelsDown = tableProvider.VerticalLabelsDown;

            return dataImportScheme;
        }

        /// <summary>
        /// Appends a column for the item's field to an existing scheme, dispatching and throwing on
        /// unknown types the same way ConvertDataImportScheme does.
        /// </summary>
        private static void AddFieldToDataImportScheme(IDataItem dataItem, DataImportSchemeObject scheme, out string field)
        {
            if (dataItem is IDelimitedFileDataItem)
            {
                AddFieldToDelimetedDataImportScheme((IDelimitedFileDataItem)dataItem, scheme, out field);
            }
            else if (dataItem is IDatabaseDataItem)
            {
                AddFieldToDatabaseDataImportScheme((IDatabaseDataItem)dataItem, scheme, out field);
            }
            else
                throw new InvalidOperationException("Invalid dataItem type");
        }

        private static void AddFieldToDatabaseDataImportScheme(IDatabaseDataItem iDatabaseDataItem, DataImportSchemeObject scheme, out string field)
        {
            ColumnInfo column = new ColumnInfo();

            scheme.SelectedTable.Columns.Add(column);

            column.ColumnName = iDatabaseDataItem.Field;
            column.ElementType = iDatabaseDataItem.ElementType;
            column.ColumnDataType = iDatabaseDataItem.FieldType;

            DateTimeExpression expression;
            // There are some time formatted custom strings which we use to populate dataImport... this is the method used elsewhere and doesn't work with what is stored in the scheme so we update that.
            if (DateTimeExpressionExtensions.TryParseSerializedFormatForDataImport(iDatabaseDataItem.CurrentDataFormatString, out expression))
            {
                // When the format string does not parse, the column is left without a format
                // expression.
                column.ColumnDataFormatExpression = expression;
            }

            field = column.ColumnName;
        }

        private static void AddFieldToDelimetedDataImportScheme(IDelimitedFileDataItem iDelimitedFileDataItem, DataImportSchemeObject scheme, out string field)
        {
            ColumnInfo column = new ColumnInfo();

            scheme.SelectedTable.Columns.Add(column);

            column.ColumnName = iDelimitedFileDataItem.Field;
            column.ElementType = iDelimitedFileDataItem.ElementType;
            column.ColumnDataType = iDelimitedFileDataItem.FieldType;

            DateTimeExpression expression;
            // There are some time formatted custom strings which we use to populate dataImport... this is the method used elsewhere and doesn't work with what is stored in the scheme so we update that.
            if (DateTimeExpressionExtensions.TryParseSerializedFormatForDataImport(iDelimitedFileDataItem.CurrentDataFormatString, out expression))
            {
                column.ColumnDataFormatExpression = expression;
            }

            field = column.ColumnName;
        }

        /// <summary>
        /// Parses an OLE DB connection string and returns its Data Source value; a malformed string
        /// makes the builder throw.
        /// </summary>
        public static string GetDataSourceFromConnectionString(string connectionString)
        {
            OleDbConnectionStringBuilder builder = new OleDbConnectionStringBuilder(connectionString);

            return builder.DataSource;
        }

        /// <summary>
        /// Uses the item's Parent when it is set. Otherwise it searches the region's data entities
        /// for a child collection that contains the item. A provider found this way is stored as
        /// the item's Parent, so later calls skip the search. The result is null when nothing
        /// matches.
        /// </summary>
        static IDataProvider GetDataItemTableProvider(IDataItem dataItem, EntityBase entity)
        {

            // The cast throws if Parent is set to something that is not an IDataProvider.
            IDataProvider tableProvider = (IDataProvider)dataItem.Parent;

            if (tableProvider == null)
                foreach (IDataEntity dataItemInEntity in entity.ParentRegion.DataEntities)
                {
                    // Looks one level down: each data entity's children are scanned for one whose
                    // own collection contains the item, and that child becomes the provider.
                    if ((tableProvider = (IDataProvider)dataItemInEntity.DataEntityCollection.ToList().Find(dataEntCollect => dataEntCollect.DataEntityCollection.Contains(dataItem))) != null)
                    {
                        dataItem.Parent = tableProvider;
                        break;
                    }
                }

            return tableProvider;
        }


        /// <summary>
        /// Shared by every call to Run and read by the scheme lookups above, so entities bound to
        /// the same provider reuse one scheme.
        /// </summary>
        internal static Dictionary<IDataProvider, DataImportSchemeObject> DataImportSchemes = new Dictionary<IDataProvider, DataImportSchemeObject>();


    }
}
