using System;
using PrintEngine.UDF;
using PrintEngine.UDF.Databinding;

namespace TORVOVO.CommonData
{
    /// <summary>
    /// Link from a single AI section of a GS1 string back to the source scheme and
    /// table cell that produced its current value.
    /// </summary>
    [Serializable]
    public sealed class Gs1SourceReference
    {
        /// <summary>The application identifier, used as the key the recombine
        /// callback looks the element up by.</summary>
        public string ApplicationIdentifier { get; set; }

        /// <summary>The source scheme the value is read from.</summary>
        public UdfDataScheme SourceScheme { get; set; }

        /// <summary>
        /// Row and column address the cell inside SourceScheme's result table, and are passed to
        /// GetRecord with the column first.
        /// </summary>
        public int RowIndex { get; set; }
        public int ColumnIndex { get; set; }

        public Gs1SourceReference()
        {
        }

        public Gs1SourceReference(string applicationIdentifier,
                                  UdfDataScheme sourceScheme,
                                  int rowIndex,
                                  int columnIndex)
        {
            ApplicationIdentifier = applicationIdentifier;
            SourceScheme = sourceScheme;
            RowIndex = rowIndex;
            ColumnIndex = columnIndex;
        }

        /// <summary>
        /// Deep clone so a cloned adapter owns its own source schemes and indices.
        /// </summary>
        public Gs1SourceReference Clone()
        {
            // The scheme is deep-cloned so refreshing a clone does not change the original's
            // scheme.
            return new Gs1SourceReference(
                ApplicationIdentifier,
                SourceScheme?.Clone(),
                RowIndex,
                ColumnIndex);
        }

        /// <summary>
        /// Reads the current cell from <see cref="SourceScheme"/>'s result table,
        /// returning the text of the addressed cell or null when the source scheme
        /// has produced no result.
        /// </summary>
        public string ReadCurrentValue()
        {
            var table = SourceScheme?.ResultTable;
            if (table == null)
            {
                return null;
            }
            var doc = table.GetRecord(ColumnIndex, RowIndex);
            return doc?.Text;
        }

        public void Serialize(UdfBinaryWriter writer, UdfSerializationContext context)
        {
            // A null AI round-trips as empty, and RefreshRows skips references with an empty AI.
            writer.Write(ApplicationIdentifier ?? string.Empty);
            writer.Write(RowIndex);
            writer.Write(ColumnIndex);
            // A presence flag comes before the scheme, and Deserialize reads it to decide whether
            // scheme data follows.
            writer.Write(SourceScheme != null);
            if (SourceScheme != null)
            {
                SourceScheme.Serialize(writer, context);
            }
        }

        public void Deserialize(UdfBinaryReader reader, UdfSerializationContext context)
        {
            ApplicationIdentifier = reader.ReadString();
            RowIndex = reader.ReadInt32();
            ColumnIndex = reader.ReadInt32();
            var hasScheme = reader.ReadBoolean();
            if (hasScheme)
            {
                // The scheme is created with an empty Guid, and Deserialize then overwrites its
                // state from the stream.
                SourceScheme = new UdfDataScheme(Guid.Empty);
                SourceScheme.Deserialize(reader, context);
            }
            else
            {
                SourceScheme = null;
            }
        }
    }
}
