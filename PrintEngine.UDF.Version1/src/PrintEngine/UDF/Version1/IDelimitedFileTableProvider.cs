/*
 * Combines the data provider, table provider and serialization contracts with delimited-file
 * connection settings.
 */
namespace PrintEngine.UDF.Version1
{
    public interface IDelimitedFileTableProvider : IDataProvider, ITableProvider, IUdfSerializable
    {
        DelimitedFileConnectionInfo ConnectionInfo { get; set; }
    }
}
