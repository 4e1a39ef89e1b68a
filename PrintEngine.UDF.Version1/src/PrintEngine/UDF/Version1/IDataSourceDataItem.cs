using System;


namespace PrintEngine.UDF.Version1
{
    // important: Any breaking changes to this interface need to be reverted since this will break the ability to open/import and serialize/deserialize older designs.
    public interface IDataSourceDataItem
    {
        int SideIndex { get; set; }
        Guid DataSetId { get; set; }
        string Field { get; set; }
        string Table { get; set; }
        string FieldType { get; set; }
    }
}
