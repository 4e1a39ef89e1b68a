using System;
using PrintEngine.UDF.LegacyData;
using PrintEngine.UDF.LinkedData.SchemeObjects;
using PrintEngine.UDF.Version1.LinkedData.DataProviders;
using Xunit;

namespace UdfVersion1.Tests
{
    public class DataProviderTests
    {
        [Fact]
        public void EachSchemeTypeGetsItsProviderAndAnUnknownTypeNone()
        {
            // Each scheme object's TypeId must map to its own provider type; the argument is not
            // needed to pick it.
            Assert.IsType<DatabaseDataProvider>(new DataboundDataProviderFactory(new DataImportSchemeObject().TypeId).CreateDataProvider(null));
            Assert.IsType<SerializationDataProvider>(new DataboundDataProviderFactory(new SerializationSchemeObject().TypeId).CreateDataProvider(null));
            Assert.IsType<DateTimeDataProvider>(new DataboundDataProviderFactory(new DateTimeSchemeObject().TypeId).CreateDataProvider(null));
            // A fresh random Guid matches no scheme type, so the factory returns null instead of
            // throwing.
            Assert.Null(new DataboundDataProviderFactory(Guid.NewGuid()).CreateDataProvider(null));
        }
    }
}
