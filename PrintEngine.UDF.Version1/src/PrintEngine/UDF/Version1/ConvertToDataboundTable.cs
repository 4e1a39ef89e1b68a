/*
 * Converts every region's data-bound label entities into databound tables, choosing a converter by
 * the type of each entity's data source. Date-time, counter or combined, and delimited-file or
 * database sources each go to their own converter. Entities that are invalid, have no source, or
 * have any other source type are left unchanged.
 */
namespace PrintEngine.UDF.Version1
{
    internal static class ConvertToDataboundTable
    {
        /// <summary>
        /// Runs the specified conversion of linked properties to the DataBase table.
        /// </summary>
        /// <param name="theDesign">The design.</param>
        internal static void Run(Design theDesign)
        {
            try
            {
                foreach (var region in theDesign.Regions)
                {
                    foreach (var entity in region.LabelEntities)
                    {
                        ConvertEntityByDataType(entity, region);
                    }
                }
            }
            finally
            {
                // The shared static DataImportSchemes collection is cleared even when a conversion
                // throws, so schemes from one design do not carry into the next Run.
                ConvertDataImportToDataboundTable.DataImportSchemes.Clear();
            }
        }

        /// <summary>
        /// Converts the entity by data type.
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <param name="region">The region.</param>
        private static void ConvertEntityByDataType(EntityBase entity, Region region)
        {
            if (!entity.IsValidDataBoundObject)
                return;

            var dataSourceType = entity.GetDataSourceType();
            if (dataSourceType == null)
                return;

            // The checks run in order, so a source type that implements several interfaces uses
            // the first converter that matches.
            if (typeof(IDateTimeDataItem).IsAssignableFrom(dataSourceType))
            {
                ConvertDateTimeToDataboundTable.Run(region, entity);
            }
            else if (typeof(ICounterDataItem).IsAssignableFrom(dataSourceType) ||
                     typeof(ICombinedDataItem).IsAssignableFrom(dataSourceType))
            {
                ConvertSerializationToDataboundTable.Run(region, entity);
            }
            else if (typeof(IDelimitedFileDataItem).IsAssignableFrom(dataSourceType) ||
                     typeof(IDatabaseDataItem).IsAssignableFrom(dataSourceType))
            {
                ConvertDataImportToDataboundTable.Run(region, entity);
            }
        }
    }
}
