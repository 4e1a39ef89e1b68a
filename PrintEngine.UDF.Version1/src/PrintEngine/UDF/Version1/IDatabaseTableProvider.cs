/*
 * Combines the data provider and table provider contracts with database ConnectionInfo.
 */
namespace PrintEngine.UDF.Version1
{
    public interface IDatabaseTableProvider : IDataProvider, ITableProvider
    {
        ConnectionInfo ConnectionInfo { get; set; }
    }
}
