/*
 * Lets a data source be queried per scheme: list its tables' metadata, load one table, or check
 * whether a table has data.
 */
using System;
using System.Collections.Generic;

namespace PrintEngine.UDF.Databinding
{
    public interface IUdfDataAdapter : ICloneable, IUdfSerializable
    {
        Guid TypeId { get; }
        IEnumerable<DataSourceTableMetadata> GetTablesInformation(UdfDataScheme scheme);
        UdfDataTable GetDataTable(DataSourceTableMetadata tableInfo, UdfDataScheme scheme);
        bool TableHasData(DataSourceTableMetadata tableInfo, UdfDataScheme scheme);
    }
}
