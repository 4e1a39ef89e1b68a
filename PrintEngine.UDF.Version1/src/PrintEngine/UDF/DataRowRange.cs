using System;

namespace PrintEngine.UDF
{
    /// <summary>
    /// An inclusive range of data rows (first and last row number) selected for printing.
    /// </summary>
    [Serializable]
    public class DataRowRange : ICloneable, IUdfSerializable
    {
        public DataRowRange()
        {
        }

        public DataRowRange(int startRow, int endRow)
        {
            StartRow = startRow;
            EndRow = endRow;
        }

        public int StartRow { get; set; }

        public int EndRow { get; set; }

        public DataRowRange Clone()
        {
            return new DataRowRange(StartRow, EndRow);
        }

        object ICloneable.Clone()
        {
            return Clone();
        }

        /// <summary>
        /// Start row, then end row: the order in which the data import scheme writes its ranges.
        /// </summary>
        public void Serialize(UdfBinaryWriter writer, UdfSerializationContext context)
        {
            writer.Write(StartRow);
            writer.Write(EndRow);
        }

        public void Deserialize(UdfBinaryReader reader, UdfSerializationContext context)
        {
            StartRow = reader.ReadInt32();
            EndRow = reader.ReadInt32();
        }
    }
}
