/*
 * Holds one row of rich-text cells in an array whose length is the column count, set at
 * construction or by deserialization. Serialization writes the count and then each cell in order.
 * Reading replaces the whole array, so the row's width follows the stored data.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace PrintEngine.UDF.Databinding {
	[Serializable()]
	public class UdfDataRow : ICloneable, IUdfSerializable {
		private RichTextDocument[] _colData;

		#region Constructors

		public UdfDataRow(int cols)
		{
			_colData = new RichTextDocument[cols];
		}

		#endregion


		public void SetData(int index, RichTextDocument data) {
			// The index must lie in 0 to cols-1; otherwise the array access throws.
			_colData[index] = data;
		}

		public RichTextDocument GetData(int index) {
			return _colData[index];
		}

		public IEnumerable<RichTextDocument> ColumnData {
			get { return _colData; }
		}

		#region ICloneable Members

		object ICloneable.Clone() {
			return this.Clone();
		}

		/// <summary>
		/// Creates a clone
		/// </summary>
		public UdfDataRow Clone() {
			// The array is new, but its elements are the same document objects, so editing a
			// cell's document in the clone changes the original too.
			var clone = new UdfDataRow(_colData.Count());
			_colData.CopyTo(clone._colData, 0);

			return clone;
		}

		#endregion
		#region IUdfSerializable Members

		public void Deserialize(UdfBinaryReader reader, UdfSerializationContext context) {
            var count = reader.ReadInt32();
            // A negative count is rejected before any cell is read.
            if (count < 0)
                throw new InvalidDataException("Column count cannot be negative.");
            var colData = new List<RichTextDocument>();
            for (var i = 0; i < count; i++) {
                var item = new RichTextDocument();
                item.Deserialize(reader, context);
                colData.Add(item);
            }
			_colData = colData.ToArray();
        }


        public void Serialize(UdfBinaryWriter writer, UdfSerializationContext context) {
            var count=0;
            // A row with no array is written as zero columns.
            if (_colData!=null)
                count=_colData.Count();
            writer.Write(count);
            for (var i = 0; i < count; i++) {  
                _colData[i].Serialize(writer,context);
            }
        }

		#endregion
	}
}
