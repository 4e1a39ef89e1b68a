/*
 * Picks the provider for a scheme by comparing the type id fixed at construction with the known
 * bound data types, then hands the given regions to the matching provider.
 */
namespace PrintEngine.UDF.Version1.LinkedData.DataProviders {
    using System;
    using System.Collections.Generic;
    using PrintEngine.UDF.LinkedData;

    public class DataboundDataProviderFactory {
        /// <summary>
        /// Set once by the constructor and used to choose the provider on every CreateDataProvider
        /// call.
        /// </summary>
        private Guid _dataProviderTypeId;
        public DataboundDataProviderFactory(Guid dataProviderTypeId) {
            _dataProviderTypeId = dataProviderTypeId;
        }

        public IDataboundDataProvider CreateDataProvider(IEnumerable<Region> regions) {
            // Returns the provider that matches the scheme's TypeId; an unknown id gives null, so
            // callers must check.
            if (_dataProviderTypeId.Equals(BoundDataType.DataImportBoundDataType))
                return new DatabaseDataProvider(regions);
            // Checks return at the first match, so order decides ties.
            if (_dataProviderTypeId.Equals(BoundDataType.SerializationBoundDataType))
                return new SerializationDataProvider(regions);
            if (_dataProviderTypeId.Equals(BoundDataType.DateTimeBoundDataType))
                return new DateTimeDataProvider(regions);

            return null;
        }
    }
}
