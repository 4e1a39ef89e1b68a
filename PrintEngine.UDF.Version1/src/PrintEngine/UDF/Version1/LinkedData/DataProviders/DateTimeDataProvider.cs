/*
 * Date/time provider whose bound table gets one extra RichTextDocument column, named DateTimeData,
 * when the scheme is a DateTimeSchemeObject.
 */
using System.Collections.Generic;
using PrintEngine.UDF.LinkedData;
using PrintEngine.UDF.LinkedData.SchemeObjects;

namespace PrintEngine.UDF.Version1.LinkedData.DataProviders {
    /// <summary>
    /// Represents a concrete date/time dataprovider implementation
    /// </summary>
    public class DateTimeDataProvider : DataProviderBase
    {
        public static readonly string DateTimeDataColumnName = "DateTimeData";

        public DateTimeDataProvider(IEnumerable<Region> regions) : base(regions) { }

        public override void BuildDataboundTable(SchemeObjectBase scheme)
        {
            base.BuildDataboundTable(scheme);

            var dateTimeScheme = scheme as DateTimeSchemeObject;

            // Any other scheme type still gets the base table added to each region, just without
            // this column.
            if (dateTimeScheme == null)
                return;

            var bindableColumn = new DataboundColumn(DateTimeDataColumnName, typeof(RichTextDocument));
            DataBoundTable.Table.Columns.Add(bindableColumn);
        }
    }
}
