using System;

namespace PrintEngine.UDF.Version1
{
    /// <summary>
    /// Type IDs of the version-1 data items (IDataEntity.TypeId).
    /// </summary>
    public static class DataSourceTypeId
    {
        public static readonly Guid Counter = new Guid("7F3D2A61-0B8E-4C55-9A1D-2E6B4F8C9D01");

        public static readonly Guid DateTime = new Guid("7F3D2A61-0B8E-4C55-9A1D-2E6B4F8C9D02");

        public static readonly Guid Database = new Guid("7F3D2A61-0B8E-4C55-9A1D-2E6B4F8C9D03");
    }
}
