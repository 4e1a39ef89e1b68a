/*
 * Holds an import scheme, a source column and an entity type Guid together; all three are set once
 * in the constructor and are read-only from outside.
 */
using TORVOVO.Common.Components.Controls.LoadSchemeControl.Scheme;
using PrintEngine.UDF.Databinding;
using System;

namespace TORVOVO.DataPipeline.App.DataMapping
{
	public class ImportDataObject
	{
		public ImportDataObject(DataImportScheme scheme, DataSourceColumnMetadata column, Guid entityType)
		{
			Scheme = scheme;
			Column = column;
			EntityType = entityType;
		}
		public DataImportScheme Scheme { get; private set; }
		public DataSourceColumnMetadata Column { get; private set; }
		public Guid EntityType { get; private set; }
	}
}
