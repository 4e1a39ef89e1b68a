/*
 * A legacy DataColumn subclass that keeps one rich text value per label, in a table whose column 0
 * holds the label number as an int. Lookups and edits find a row by that label number, then read
 * or write this column's cell; a null cell means the label has no data for the column. Every
 * member goes through Table, so the column must belong to a table first.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using PrintEngine.UDF.Obsolete.LinkedData;

namespace PrintEngine.UDF.LinkedData
{
	/// <summary>
	/// <para>Class obsolete - do not use.</para>
	/// <para>Class is saved for the deserialization of older design files.</para>
	/// </summary>
	[Serializable]
	[Obsolete("Class obsolete - do not use. Class is saved for the deserialization of older design files.")]
	public class DataboundColumn : DataColumn, IDataboundColumn
	{
		/// <summary>
		/// A stable id kept apart from the column name. The first three constructors make a new
		/// Guid, while the four-argument one keeps the id it is given.
		/// </summary>
		public Guid ColumnId { get; internal set; }

		public DataboundColumn()
		{
			ColumnId = Guid.NewGuid();
		}

		public DataboundColumn(string columnName) : base (columnName)
		{
			ColumnId = Guid.NewGuid();
		}

		public DataboundColumn(string columnName, Type dataType) : base (columnName, dataType)
		{
			ColumnId = Guid.NewGuid();
		}
	


		public DataboundColumn(string columnName, Type dataType, Guid id) : base(columnName, dataType)
		{
			ColumnId = id;
		}

		#region public IEnumerable<int> LabelNumbers

		/// <summary>
		/// Returns the label numbers of rows whose cell in this column is not DBNull, in row order.
		/// The query runs anew on each enumeration.
		/// </summary>
		public IEnumerable<int> LabelNumbers
		{
			get
			{
				return from row in Table.AsEnumerable()
				       where !row[this].Equals(DBNull.Value)
				       select (int) row[0];
			}
		}

		#endregion

		#region internal RichTextDocument FindValueByLabelNumber(int currentLabelNbr)

		internal RichTextDocument FindValueByLabelNumber(int currentLabelNbr)
		{
			RichTextDocument newCopy = null;

			DataRow foundRow = null;

			foreach (DataRow row in Table.Rows)
			{
				// The scan does not stop at a match, so with duplicate label numbers the last row
				// wins. Null comes back when no row matches or the matching cell is null.
				if (row.Field<int>(0) == currentLabelNbr)
					foundRow = row;
			}
			if (foundRow != null)
			{
				if (!foundRow.IsNull(ColumnName))
					newCopy = (RichTextDocument)foundRow[this];
			}
			return newCopy;
		}

		#endregion

		#region public IEnumerable<KeyValuePair<int, RichTextDocument>> LabelNumbersToData

		/// <summary>
		/// Unlike LabelNumbers, this yields every row, with a null value where the cell is empty.
		/// </summary>
		public IEnumerable<KeyValuePair<int, RichTextDocument>> LabelNumbersToData
		{
			get
			{
				var data = Table.AsEnumerable();
				foreach(var row in data)
				{
					RichTextDocument currentCell = null;
					if (!row.IsNull(ColumnName))
						currentCell = (RichTextDocument)row[this];
					yield return new KeyValuePair<int, RichTextDocument>((int)row[0], currentCell);
				}
			}
		}

		#endregion

		#region public bool UpdateLabelNumber(int oldLabelNumberValue, int newLabelNumberValue)

		/// <summary>
		/// Rewrites column 0, so the new number applies to every column of that row; returns false
		/// when the old number has no row.
		/// </summary>
		public bool UpdateLabelNumber(int oldLabelNumberValue, int newLabelNumberValue)
		{
			var row = FindRowByLabelNumber(oldLabelNumberValue);
			if (row == null)
				return false;

			row[0] = newLabelNumberValue;
			
			return true;
		}

		#endregion

		#region public void AdjustDataForDeletedLabels(int labelNumber)
		/// <summary>
		/// Removes the whole row, so the label loses its data in every column of the table, not
		/// just this one.
		/// </summary>
		public void AdjustDataForDeletedLabels(int labelNumber)
		{
			var row = FindRowByLabelNumber(labelNumber);
			if (row != null)
				Table.Rows.Remove(row);
		}
		#endregion

		#region private DataRow FindRowByLabelNumber(int labelNumber)

		/// <summary>
		/// Returns the first row whose label number equals the argument, or null.
		/// </summary>
		private DataRow FindRowByLabelNumber(int labelNumber)
		{
			return (from row in Table.AsEnumerable()
			        where row[0].Equals(labelNumber)
			        select row).FirstOrDefault();
		}

		#endregion

		#region public bool ReplaceColumnData(int labelNumber, RichTextDocument data)

		/// <summary>
		/// Overwrites only this column's cell; returns false when no row has the label number.
		/// </summary>
		public bool ReplaceColumnData(int labelNumber, RichTextDocument data)
		{
			var row = FindRowByLabelNumber(labelNumber);
			if (row == null)
				return false;

			row[this] = data;
			return true;
		}

		#endregion
	}
}
