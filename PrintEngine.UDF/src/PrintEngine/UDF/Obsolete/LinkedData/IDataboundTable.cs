/*
 * Obsolete, cloneable table bound to a scheme, with label numbers and column names; it finds
 * columns by id or name, updates or creates row data, and adjusts its data when labels are
 * inserted or deleted. Copy also returns a map between column ids.
 */
using PrintEngine.UDF.LinkedData;
using PrintEngine.UDF.LinkedData.SchemeObjects;
using System;
using System.Collections.Generic;

namespace PrintEngine.UDF.Obsolete.LinkedData
{
	public interface IDataboundTable : ICloneable
	{
		Guid ID { get; }
		Guid TypeId { get; }

		SchemeObjectBase Scheme { get; set; }
		object Table { get; }
		IEnumerable<int> LabelNumbers { get; }

		IDataboundColumn FindDataboundColumnById(Guid columnId);
		IDataboundColumn FindDataboundColumnByName(string columnName);

		void AdjustDataForInsertedLabels(int labelNumber);
		object[] AdjustDataForDeletedLabels(int labelNumber);
		void UpdateOrCreateRowData(object[] rowData);

		IEnumerable<string> ColumnNames { get; }
		bool IsMainOwner(Region region);

		IDataboundTable Copy(out Dictionary<Guid, Guid> columnIdsMap);
	}
}
