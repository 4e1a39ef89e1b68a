/*
 * Serialization provider whose bound table gets one extra RichTextDocument column, SerializedData,
 * when the scheme is a SerializationSchemeObject.
 */
using System.Collections.Generic;
using PrintEngine.UDF.LinkedData;
using PrintEngine.UDF.LinkedData.SchemeObjects;

namespace PrintEngine.UDF.Version1.LinkedData.DataProviders {
    /// <summary>
    /// Represents serialized data content provider and support classes
    /// </summary>
    public class SerializationDataProvider : DataProviderBase
    {
        private const string SerializatedDataColumnName = "SerializedData";

        public SerializationDataProvider(IEnumerable<Region> regions) : base(regions) { }

        public override void BuildDataboundTable(SchemeObjectBase scheme) {
            base.BuildDataboundTable(scheme);

            var serializationScheme = scheme as SerializationSchemeObject;

            // For any other scheme type the base table is still built and added to each region,
            // only without the serialized data column.
            if (serializationScheme == null)
                return;

            var serializedDataColumn = new DataboundColumn(SerializatedDataColumnName, typeof(RichTextDocument));

            DataBoundTable.Table.Columns.Add(serializedDataColumn);
        }
    }
}
