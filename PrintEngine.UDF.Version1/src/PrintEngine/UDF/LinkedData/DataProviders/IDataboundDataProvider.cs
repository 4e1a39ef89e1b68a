/*
 * Contract for providers that create a label-numbered bound-value table from a scheme, fill or
 * refresh it from a DataTable (optionally with per-column sample documents), and list the label
 * numbers that rows would get.
 */
using System.Data;
using System.Collections.Generic;
using System;
using PrintEngine.UDF.LinkedData.SchemeObjects;

namespace PrintEngine.UDF.LinkedData.DataProviders
{
    [Obsolete("Interface obsolete - do not use. Saved for the deserialization of older design files.")]
    internal interface IDataboundDataProvider
    {
        DataboundTable DataBoundTable { get; }

        void FillDataboundTable(DataTable dataToBind);

        void FillDataboundTable(DataTable dataToBind, Dictionary<String, RichTextDocument> boundValueSamples);

        void RefreshDataBoundTable(DataboundTable table, DataTable dataToRefresh);

        void BuildDataboundTable(SchemeObjectBase scheme);

        IEnumerable<int> BuildListOfLabelNumbers(SchemeObjectBase scheme, DataTable data);
    }
}
