/*
 * A column holding rich text for each label number, with calls to renumber a label, replace one
 * label's data, or adjust its data after a label is deleted.
 */
using PrintEngine.UDF.LinkedData.SchemeObjects;
using System;
using System.Collections.Generic;

namespace PrintEngine.UDF.LinkedData
{
	public interface IDataboundColumn
    {
        Guid ColumnId { get; }

		IEnumerable<int> LabelNumbers { get; }

		IEnumerable<KeyValuePair<int, RichTextDocument>> LabelNumbersToData { get; }

		bool UpdateLabelNumber(int oldLabelNumberValue, int newLabelNumberValue);

		void AdjustDataForDeletedLabels(int labelNumber);

		bool ReplaceColumnData(int labelNumber, RichTextDocument data);
	}
}
