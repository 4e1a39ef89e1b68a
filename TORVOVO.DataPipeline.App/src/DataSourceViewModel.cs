/*
 * Base for view models that describe one kind of data source. Subclasses decide which adapter type
 * ids they support and how to show an adapter's location. IsEntityProducedByDatasource uses both
 * to report where a data-bound design entity gets its value, returning the result as an
 * EntityDataSourceInfo.
 */
using PrintEngine.UDF;
using PrintEngine.UDF.DataAdapters;
using PrintEngine.UDF.Databinding;
using System;
using System.Linq;

namespace TORVOVO.DataPipeline.App
{
    public abstract class DataSourceViewModel : ApplicationViewModel
    {
        public abstract bool SetupScheme();

        internal abstract void SetupSelectionForScheme(UdfDataScheme scheme);

        public abstract string FormatDataSourceLocation(DatabaseAdapterBase adapter);

        public abstract bool IsSupportedDataAdapter(Guid typeId);

        public DataSourceViewModel()
        {
        }

        public bool IsEntityProducedByDatasource(EntityBase entity, out EntityDataSourceInfo entityDataSourceInfo)
        {
            // Only bound IDataBoundEntity instances qualify; other entities, and schemes whose
            // adapter this subclass does not support, yield false with a null info.
            if (entity is IDataBoundEntity bindableEntity && bindableEntity.IsDataBound)
            {
                var dataScheme = bindableEntity.ParentRegion.OwnerDesign.GetDataScheme(bindableEntity.DataSchemeId);
                if (dataScheme != null && IsSupportedDataAdapter(dataScheme.DataAdapter.TypeId))
                {
                    // The column name is looked up by the entity's DataColumn index; if the result
                    // table or its column list is missing, Column is null.
                    entityDataSourceInfo = new EntityDataSourceInfo("DA", FormatDataSourceLocation((DatabaseAdapterBase)dataScheme.DataAdapter), dataScheme?.ResultTable?.TableInfo?.ColumnNames?.ElementAt(bindableEntity.DataColumn));
                    return true;
                }
            }
            entityDataSourceInfo = null;
            return false;
        }
    }

    public class EntityDataSourceInfo
    {
        public EntityDataSourceInfo(string dataSourceName, string location, string column)
        {
            DataSourceName = dataSourceName;
            Location = location;
            Column = column;
        }

        public string DataSourceName { get; private set; }

        public string Location { get; private set; }

        public string Column { get; private set; }
    }
}
