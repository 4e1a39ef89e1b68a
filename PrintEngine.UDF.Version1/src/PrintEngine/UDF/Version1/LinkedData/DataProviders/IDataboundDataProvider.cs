using PrintEngine.UDF.LinkedData;
using PrintEngine.UDF.LinkedData.SchemeObjects;
using System.Collections.Generic;
using System.Data;

namespace PrintEngine.UDF.Version1.LinkedData.DataProviders
{
    /// <summary>
    /// Provides the interface to implement to create a technical specific provider
    /// for the <see cref="BaseModelDataProvider"/>
    /// </summary>
    public interface IDataboundDataProvider
    {
        #region Properties 

        /// <summary>
        /// Gets the data bound table.
        /// </summary>
        DataboundTable DataBoundTable { get; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Fills the databound table.
        /// </summary>
        /// <param name="dataToBind">The data to bind.</param>
        void FillDataboundTable(DataTable dataToBind);

        /// <summary>
        /// Fills the databound table.
        /// </summary>
        /// <param name="dataToBind">The data to bind.</param>
        /// <param name="boundValueSamples">The bound value samples for rich text formating in AML boundvalue field</param>
        void FillDataboundTable(DataTable dataToBind, Dictionary<string, RichTextDocument> boundValueSamples);

        /// <summary>
        /// Refreshes the data bound table.
        /// </summary>
        /// <param name="table">The table.</param>
        /// <param name="dataToRefresh">The data to refresh.</param>
        void RefreshDataBoundTable(DataboundTable table, DataTable dataToRefresh);

        /// <summary>
        /// Builds the databound table.
        /// </summary>
        /// <param name="scheme">The scheme.</param>
        void BuildDataboundTable(SchemeObjectBase scheme);
        
        #endregion Methods
    }
}
