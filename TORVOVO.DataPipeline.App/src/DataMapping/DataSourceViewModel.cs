using System;
using System.Linq;
using PrintEngine.UDF;
using PrintEngine.UDF.DataAdapters;
using PrintEngine.UDF.Databinding;

namespace TORVOVO.DataPipeline.App.DataMapping
{
    /// <summary>
    /// Descirbes a data source and provides support to control the selection of one of available data tables
    /// </summary>
    public abstract class DataSourceViewModel : ApplicationViewModel
    {
        /// <returns>Returns true is some binding was deleted</returns>
        public abstract bool SetupScheme(EditMappingsViewModel step);

        internal abstract void SetupSelectionForScheme(UdfDataScheme scheme);
		
        public abstract string FormatDataSourceLocation(DatabaseAdapterBase adapter);

        public abstract bool IsSupportedDataAdapter(Guid typeId);

        public DataSourceViewModel(string caption, string icon, string hintText)
        {
            Caption     = caption;
            HintText    = hintText;
            Icon        = icon;
        }

        /// <summary>GUI instructions</summary>
        public string HintText { get; private set; }

        /// <summary>Data adapter caption</summary>
        public string Caption { get; private set; }

        /// <summary>Data adapter icon</summary>
        public string Icon { get; private set; }

        /// <summary>
        /// Find if the entity is bound to datasource and provides information about it
        /// </summary>
        public bool IsEntityProducedByDatasource(EntityBase entity, out EntityDataSourceInfo entityDataSourceInfo)
        {
            // Only entities that are data-bound are considered.
            if (entity is IDataBoundEntity boundEntity && boundEntity.IsDataBound)
            {
                var scheme = boundEntity.ParentRegion.OwnerDesign.GetDataScheme(boundEntity.DataSchemeId);
                // A supported adapter must derive from DatabaseAdapterBase, because it is cast to
                // that type below.
                if (scheme != null && IsSupportedDataAdapter(scheme.DataAdapter.TypeId))
                {
                    // entity is using data from this data source
                    string columnName = scheme?.ResultTable?.TableInfo?.ColumnNames?.ElementAt(boundEntity.DataColumn);
                    entityDataSourceInfo = new EntityDataSourceInfo(Caption, FormatDataSourceLocation((DatabaseAdapterBase)scheme.DataAdapter), columnName);
                    return true;
                }
            }

            // The out value must be set on every path, so it is null when the entity comes from no
            // source or another source.
            entityDataSourceInfo = null;
            return false;
        }
    }
}
