/*
 * Migrates the label data of an older design into the newer data scheme model. Convert walks every
 * region and its databound tables. For each table ID that has no data scheme yet, it builds one,
 * choosing data import, serialization or date-time by the table's scheme type, and copies column
 * metadata, placement settings, adapter settings and cell values into it. It then rebinds every
 * bound label entity: the entity is taken off its labels, and one clone per table row is added
 * back, pointing at the new scheme by row and column. Column 0 of each legacy table is treated as
 * the label number column and left out of the copied data.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using PrintEngine.UDF.Databinding;
using PrintEngine.UDF.DataAdapters;
using PrintEngine.UDF.LinkedData;
using PrintEngine.UDF.LinkedData.SchemeObjects;

namespace PrintEngine.UDF.LegacyData
{
	/// <summary>
	/// The instance only carries the explicit IDataStoreLegacyConverter.Convert, which forwards to
	/// the static Convert.
	/// </summary>
	public class DataStoreLegacyConverter : IDataStoreLegacyConverter
	{
		/// <summary>
		/// The store argument is not read; all data comes from the design's regions and their
		/// DataboundTables. A table with an unknown scheme type throws InvalidFileFormatException
		/// and stops the conversion partway. Schemes already added for earlier tables are not
		/// removed here.
		/// </summary>
		public static void Convert(DataStore store, Design design)
		{
			foreach (var region in design.Regions)
			{
				foreach (DataboundTable table in region.DataboundTables)
				{
					// A scheme is built once per table ID, so a table that appears again in a
					// later region reuses the existing scheme while its entities are still
					// rebound.
					if (!design.HasDataScheme(table.ID))
					{
						CreateScheme(design, table);
					}

					// Only entities bound to this table are rebound; each one is matched to its
					// legacy column through LegactDataboundColumnID.
					var boundEntities = region.FindBoundLabelEntities(table);
					foreach (var entity in boundEntities)
					{
						var column = table.FindDataboundColumnById(entity.LegactDataboundColumnID);

						//remove entity while we work with duplicates
						var zoneId = region.LabelContents.FindZoneIdByLabelEntity(entity);
						// A null zone selects the overload without a zone. The same zoneId, null
						// or not, is later passed to AddLabelEntity, so the clones land where the
						// original was.
						if (zoneId == null)
							region.RemoveLabelEntity(entity, column.LabelNumbers);
						else
							region.RemoveLabelEntity(entity, column.LabelNumbers, zoneId.Value);

						// LabelNumbersToData yields one pair per table row, in row order,
						// including rows whose cell in this column is null.
						var data = column.LabelNumbersToData;
						// rowIdx counts every row, skipped ones too, so DataRow stays equal to the
						// row's position in the table built by CreateResultTable. Example: if the
						// second of three rows is null, the third clone gets DataRow 2.
						var rowIdx = 0;
						foreach (var keyPair in data)
						{
							var newEntity = entity.Clone();

							var newBoundEntity = newEntity as IDataBoundEntity;
							newBoundEntity.DataSchemeId = table.ID;
							newBoundEntity.DataRow = rowIdx++;
							// Example: if the bound column sits at index 3 of the legacy table,
							// the clone gets DataColumn 2, which matches the col - 1 shift in
							// CreateResultTable.
							newBoundEntity.DataColumn = table.GetColumnIndex(entity.LegactDataboundColumnID) - 1; //-1 because of label number column

							if (keyPair.Value == null) //no data in db column for label number
							{
								// The label keeps no entity for this column, because the original
								// was already removed above.
								continue;
							}

							newBoundEntity.SetValueFromData(keyPair.Value);

							// Each clone is tied to the single label number of its own row.
							region.AddLabelEntity(newEntity, new[] { keyPair.Key }, zoneId);
						}
					}
				}
			}
		}

		/// <summary>
		/// Dispatches on the legacy scheme's TypeId; each Create method adds its finished scheme to
		/// the design itself.
		/// </summary>
		private static void CreateScheme(Design design, DataboundTable table)
		{
			var typeId = table.Scheme.TypeId;
			if (typeId == BoundDataType.DataImportBoundDataType)
			{
				CreateDataScheme(design, table);
			}
			else if (typeId == BoundDataType.SerializationBoundDataType)
			{
				CreateSerializationScheme(design, table);
			}
			else if (typeId == BoundDataType.DateTimeBoundDataType)
			{
				CreateDateTimeScheme(design, table);
			}
			else
			{
				throw new InvalidFileFormatException("Unknown bound data scheme type");
			}
		}

		/// <summary>
		/// Builds the value table for a new scheme. The metadata lists every column except the one
		/// named Label_Number_Column, and cells are copied by position from column 1 onward,
		/// shifted down by one. Example: columns Label_Number_Column, Name, Size give metadata
		/// Name, Size, and a row's Name cell goes to slot 0 and its Size cell to slot 1.
		/// </summary>
		private static UdfDataTable CreateResultTable(DataboundTable table, string selectedTableName, string selectedTableSchema)
		{
			var tableInfo = new DataSourceTableMetadata(selectedTableName, selectedTableSchema);
			foreach (DataboundColumn databoundColumn in table.Table.Columns)
			{
				if (string.Compare(databoundColumn.ColumnName, "Label_Number_Column") == 0) //skip label number column
				{
					continue;
				}

				var datacolInfo = new DataSourceColumnMetadata
				{
					Name = databoundColumn.ColumnName,
					DataType = databoundColumn.DataType.ToString()
				};
				tableInfo.Columns.Add(datacolInfo);
			}

			var udfdata = new UdfDataTable(table.ID);
			udfdata.TableInfo = tableInfo;

			// Adds one new row per legacy row, in the same order, so the row indexes set in
			// Convert line up.
			for (var row = 0; row < table.Table.Rows.Count; row++)
			{
				var newRow = udfdata.AddNewRow();
				for (var col = 1; col < table.Table.Columns.Count; col++)
				{
					// A DBNull cell becomes an empty RichTextDocument, so every slot of the new
					// row is filled. Any other cell must be a RichTextDocument, or the cast throws
					// InvalidCastException.
					var isNullValue = table.Table.Rows[row][col] == DBNull.Value; //there could be null values in tables
					RichTextDocument richtextdoc;
					if (isNullValue)
					{
						richtextdoc = new RichTextDocument();
					}
					else
					{
						richtextdoc = ((RichTextDocument)table.Table.Rows[row][col]);
					}
					newRow.SetData(col - 1, //-1 because of skipping label number column 
					               richtextdoc);
				}
			}
			return udfdata;
		}

		/// <summary>
		/// Serialized-data schemes take their table name and namespace from the legacy DataTable
		/// and rename the columns C1, C2 and so on.
		/// </summary>
		private static void CreateSerializationScheme(Design design, DataboundTable table)
		{
			var scheme = table.Scheme as SerializationSchemeObject;
			var udfscheme = new UdfDataScheme(BoundDataTypeGuids.SerializedData);
			udfscheme.SchemeId = table.ID;

			var tableToUse = new DataSourceTableMetadata(table.Table.TableName, table.Table.Namespace);
			udfscheme.TableToUse = tableToUse;

			// The counter advances only for copied columns. With Label_Number_Column, Name, Size,
			// Name becomes C1 and Size becomes C2.
			var columnCounter = 1;
			foreach (DataboundColumn databoundColumn in table.Table.Columns)
			{
				if (string.Compare(databoundColumn.ColumnName, "Label_Number_Column") == 0) //skip label number column
				{
					continue;
				}
				var datacolInfo = new DataSourceColumnMetadata
				{
					Name = string.Format("C{0}", columnCounter++),
					DataType = databoundColumn.DataType.ToString()
				};
				tableToUse.Columns.Add(datacolInfo);

				var columnFormat = new ColumnFormat();
				columnFormat.Column = datacolInfo;
				// Every column gets the same default entity type id, which is switched to the
				// other id when the scheme's object type is Text.
				columnFormat.EntityTypeId = new Guid("CFBE4EB0-037B-11DE-8C30-0800200C9A66");
				if (scheme.ObjectType == VisualElementType.Text)
					columnFormat.EntityTypeId = new Guid("9CA4BBBE-7CF5-441B-984D-BF378F122262");
				datacolInfo.AddColumnFormat(columnFormat);

				udfscheme.AddUdfDataColumnInfo(datacolInfo);
			}

			//migrate serialization properties
			udfscheme.DataPlacement.NumberOfCopies = table.Scheme.NumberOfCopies;
			udfscheme.DataPlacement.VerticalLabelsDown = table.Scheme.VerticalLabelsDown;
			udfscheme.DataPlacement.LabelStep = table.Scheme.LabelStep;
			udfscheme.DataPlacement.StartLabelNumber = table.Scheme.StartLabelNumber;
			udfscheme.DataPlacement.DuplicateDataOnSecondSide = table.Scheme.DuplicateSideData;
			udfscheme.DataPlacement.ProcessingDirection = table.Scheme.ProcessingDirection;

			var serializedAdapter = new Databinding.SerializedData.SerializedDataAdapter();
			udfscheme.DataAdapter = serializedAdapter;
			serializedAdapter.NumberOfLabels = scheme.NumberOfLabels;
			serializedAdapter.Prefix = scheme.Prefix;
			serializedAdapter.Suffix = scheme.Suffix;

			// Counters are copied field by field into new SerializedCounter objects, keeping their
			// legacy order.
			foreach (var counter in scheme.Counters)
			{
				var newcounter = new Databinding.SerializedData.SerializedCounter();
				newcounter.BaseSequenceType = counter.BaseSequenceType;
				newcounter.CustomBaseSequence = counter.CustomBaseSequence;
				newcounter.EndValue = counter.EndValue;
				newcounter.Priority = counter.Priority;
				newcounter.StartValue = counter.StartValue;
				newcounter.StepValue = counter.StepValue;
				serializedAdapter.Counters.Add(newcounter);
			}

			//set data
			var udfdata = CreateResultTable(table, table.Table.TableName, table.Table.Namespace);
			udfscheme.SetResultsTable(udfdata);

			design.AddDataScheme(udfscheme);
		}

		/// <summary>
		/// Data-import schemes take the table, schema and column names from the legacy
		/// SelectedTable rather than from the DataTable. They also carry over the data source,
		/// query, row selection and RowMode.
		/// </summary>
		private static void CreateDataScheme(Design design, DataboundTable table)
		{
			var scheme = table.Scheme as DataImportSchemeObject;
			var udfscheme = new UdfDataScheme(BoundDataTypeGuids.DatabaseData);
			udfscheme.SchemeId = table.ID;

			var tableToUse = new DataSourceTableMetadata(scheme.SelectedTable.Name, scheme.SelectedTable.Schema);
			udfscheme.TableToUse = tableToUse;

			//table info
			foreach (var columnInfo in scheme.SelectedTable.Columns)
			{
				var datacolInfo = new DataSourceColumnMetadata
				{
					Name = columnInfo.ColumnName,
					DataType = columnInfo.ColumnDataType
				};
				tableToUse.Columns.Add(datacolInfo);

				var columnFormat = new ColumnFormat();
				columnFormat.Column = datacolInfo;
				// The first entity bound to a source column supplies that column's zone, line,
				// template object and bounds, and its element type decides the entity type id.
				var bounduntity = columnInfo.Entities.FirstOrDefault();
				columnFormat.EntityTypeId = new Guid("CFBE4EB0-037B-11DE-8C30-0800200C9A66");
				if(bounduntity.ElementType == VisualElementType.Text)
					columnFormat.EntityTypeId = new Guid("9CA4BBBE-7CF5-441B-984D-BF378F122262");
				columnFormat.ZoneId = bounduntity.ZoneId;
				columnFormat.LineNumber = bounduntity.LineNumber;
				columnFormat.TemplateObjectId = bounduntity.TemplateObjectId;
				columnFormat.EntityBounds = bounduntity.ShapeRectangle;
				datacolInfo.AddColumnFormat(columnFormat);

				udfscheme.AddUdfDataColumnInfo(datacolInfo);
			}

			//scheme info
			var dataSourceType = GetDataSourceTypeByName(scheme.DataSource.DataSourceType);

			// The "Text" name maps to the delimited text file adapter, like its longer name.
			var adapter = GetDatabaseAdapterByName(scheme.DataSource.DataSourceType);
			// The scheme holds this same adapter instance, so the settings written below reach it.
			udfscheme.DataAdapter = adapter as IUdfDataAdapter;
			adapter.ConnectionString = scheme.DataSource.ConnectionString;
			adapter.DatabaseFile = scheme.DataSource.FileName;
			adapter.Delimiters = scheme.DataSource.Delimiter;
			adapter.IsFirstRowHeader = false; //obsolete
			adapter.Query.IsDistinct = scheme.Query.IsDistinct;
			adapter.Query.IsCustomSql = scheme.Query.IsCustomSql;
			// Selected column names come from SelectedTable, not from the legacy query object.
			foreach (var columnStr in scheme.SelectedTable.ColumnNames)
			{
				adapter.Query.ColumnNames.Add(columnStr);
			}
			adapter.Query.CustomSql = scheme.Query.CustomSql;
			foreach (var filterCriteria in scheme.Query.FilterCriteria)
			{
				adapter.Query.FilterCriteria.Add(filterCriteria);
			}
			adapter.Query.QueryNotation = scheme.Query.QueryNotation;
			foreach (var sortCriteria in scheme.Query.SortCriteria)
			{
				adapter.Query.SortCriteria.Add(sortCriteria);
			}
			SetSelectedRows(udfscheme.SelectedRecords, scheme.RowRanges);
			// An empty selection, including the case of null RowRanges, means every record is
			// used.
			udfscheme.UseAllRecords = udfscheme.SelectedRecords.Count == 0;

			//migrate serialization properties
			udfscheme.DataPlacement.NumberOfCopies = table.Scheme.NumberOfCopies;
			udfscheme.DataPlacement.VerticalLabelsDown = table.Scheme.VerticalLabelsDown;
			udfscheme.DataPlacement.LabelStep = table.Scheme.LabelStep;
			udfscheme.DataPlacement.StartLabelNumber = table.Scheme.StartLabelNumber;
			udfscheme.DataPlacement.DuplicateDataOnSecondSide = table.Scheme.DuplicateSideData;
			udfscheme.DataPlacement.ProcessingDirection = table.Scheme.ProcessingDirection;
			// RowMode is migrated only for data-import schemes.
			udfscheme.DataPlacement.RowMode = scheme.RowMode;

			//set data
			var udfdata = CreateResultTable(table, scheme.SelectedTable.Name, scheme.SelectedTable.Schema);
			udfscheme.SetResultsTable(udfdata);

			design.AddDataScheme(udfscheme);
		}

		/// <summary>
		/// Adds each row number of each inclusive range once, in first-seen order; null ranges add
		/// nothing. Example: ranges 1 to 3 and 2 to 5 give 1, 2, 3, 4, 5.
		/// </summary>
		private static void SetSelectedRows(List<int> target, List<DataRowRange> ranges)
		{
			if (ranges == null)
				return;

			foreach (var rowRange in ranges)
			{
				// A range whose EndRow is below its StartRow adds nothing.
				for (var rowNbr = rowRange.StartRow; rowNbr <= rowRange.EndRow; rowNbr++)
				{
					if (!target.Contains(rowNbr))
						target.Add(rowNbr);
				}
			}
		}

		/// <summary>
		/// Maps a legacy data source name to a DatabaseType. Both delimited-text names give Text,
		/// and any other name throws ArgumentException. CreateDataScheme calls this before building
		/// the adapter, so an unknown name fails here first.
		/// </summary>
		private static DatabaseType GetDataSourceTypeByName(string datasourceName)
		{
			switch (datasourceName)
			{
#pragma warning disable 618
				case "AccessDataSource":
					return DatabaseType.Access;
				case "ExcelDataSource":
					return DatabaseType.Excel;
				case "SqlDataSource":
					return DatabaseType.SQL;
				case "LotusDataSource":
					return DatabaseType.Lotus;
				case "DelimitedTextFileDataSource":
				case "Text":
					return DatabaseType.Text;
#pragma warning restore 618
				default:
					throw new ArgumentException("sourceTypeName");
			}
		}

		/// <summary>
		/// Must accept the same names as GetDataSourceTypeByName; each call returns a fresh
		/// adapter.
		/// </summary>
		private static IDatabaseAdapter GetDatabaseAdapterByName(string datasourceName)
		{
			switch (datasourceName)
			{
#pragma warning disable 618
				case "AccessDataSource":
					return new AccessAdapter();
				case "ExcelDataSource":
					return new ExcelAdapter();
				case "SqlDataSource":
					return new SqlAdapter();
				case "LotusDataSource":
					return new LotusAdapter();
				case "DelimitedTextFileDataSource":
				case "Text":
					return new DelimitedTextFileAdapter();
#pragma warning restore 618
				default:
					throw new ArgumentException("sourceTypeName");
			}
		}

		/// <summary>
		/// Date-time schemes follow the serialization layout but keep the original column names.
		/// They copy the date value, expression and format flags into a DateTimeDataAdapter.
		/// </summary>
		private static void CreateDateTimeScheme(Design design, DataboundTable table)
		{
			var scheme = table.Scheme as DateTimeSchemeObject;
			var udfscheme = new UdfDataScheme(BoundDataTypeGuids.DateTimeData);
			udfscheme.SchemeId = table.ID;

			var tableToUse = new DataSourceTableMetadata(table.Table.TableName, table.Table.Namespace);
			udfscheme.TableToUse = tableToUse;

			//table info
			foreach (DataboundColumn databoundColumn in table.Table.Columns)
			{
				if (string.Compare(databoundColumn.ColumnName, "Label_Number_Column") == 0) //skip label number column
				{
					continue;
				}
				var datacolInfo = new DataSourceColumnMetadata
				{
					Name = databoundColumn.ColumnName,
					DataType = databoundColumn.DataType.ToString()
				};
				tableToUse.Columns.Add(datacolInfo);

				var columnFormat = new ColumnFormat();
				columnFormat.Column = datacolInfo;
				columnFormat.EntityTypeId = new Guid("CFBE4EB0-037B-11DE-8C30-0800200C9A66");
				if (scheme.ObjectType == VisualElementType.Text)
					columnFormat.EntityTypeId = new Guid("9CA4BBBE-7CF5-441B-984D-BF378F122262");
				datacolInfo.AddColumnFormat(columnFormat);

				udfscheme.AddUdfDataColumnInfo(datacolInfo);
			}

			//migrate serialization properties
			udfscheme.DataPlacement.NumberOfCopies = table.Scheme.NumberOfCopies;
			udfscheme.DataPlacement.VerticalLabelsDown = table.Scheme.VerticalLabelsDown;
			udfscheme.DataPlacement.LabelStep = table.Scheme.LabelStep;
			udfscheme.DataPlacement.StartLabelNumber = table.Scheme.StartLabelNumber;
			udfscheme.DataPlacement.DuplicateDataOnSecondSide = table.Scheme.DuplicateSideData;
			udfscheme.DataPlacement.ProcessingDirection = table.Scheme.ProcessingDirection;

			var dateTimeAdapter = new Databinding.DateTimeData.DateTimeDataAdapter();
			udfscheme.DataAdapter = dateTimeAdapter;
			dateTimeAdapter.DateTimeValue = scheme.DateTimeValue;
			dateTimeAdapter.Expression = scheme.Expression;
			dateTimeAdapter.UseCustomDateTimeValue = scheme.UseCustomDateTimeValue;
			dateTimeAdapter.UseCustomFormat = scheme.UseCustomFormat;

			//set data
			var udfdata = CreateResultTable(table, table.Table.TableName, table.Table.Namespace);
			udfscheme.SetResultsTable(udfdata);

			design.AddDataScheme(udfscheme);
		}

		#region IDataStoreLegacyConverter Members

		void IDataStoreLegacyConverter.Convert(StoreBase store, Design design)
		{
			// A store that is not a DataStore throws InvalidCastException here.
			Convert((DataStore)store, design);
		}

		#endregion
	}
}
