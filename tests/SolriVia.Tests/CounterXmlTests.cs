using System;
using System.IO;
using System.Linq;
using PrintEngine.UDF.Databinding;
using PrintEngine.UDF.Databinding.SerializedData;
using SolriVia;
using Xunit;

namespace SolriVia.Tests
{
    public class CounterXmlTests
    {
        [Fact]
        public void CounterValues_SavedToXml_LoadBack()
        {
            var adapter = new SerializedCounterDataAdapter();
            // "007" must come back with its leading zeros, so counter values round-trip as text,
            // not numbers.
            adapter.Counters.Add(new SerializedCounter { CurrentValue = "007" });
            adapter.Counters.Add(new SerializedCounter { CurrentValue = "42" });
            var scheme = new UdfDataScheme(adapter.TypeId) { DataAdapter = adapter, SchemeId = Guid.NewGuid() };
            // The file is named by the scheme's new GUID, so runs never share a path.
            string path = Path.Combine(Path.GetTempPath(), scheme.SchemeId + ".xml");

            try
            {
                new CounterInTemplateXML(scheme).SaveToDisk(path);
                var loaded = new CounterInTemplateXML();

                Assert.True(loaded.LoadFromFile(path));
                Assert.Equal(scheme.SchemeId, loaded.CounterID);
                Assert.Equal(scheme.SchemeId, loaded.UdfDataSchemeXML.SchemeId);
                Assert.Equal(new[] { "007", "42" }, loaded.UdfDataSchemeXML.Counters.Select(c => c.CurrentValue));
            }
            finally
            {
                File.Delete(path);
            }
            // Once the file is deleted, loading it returns false instead of throwing.
            Assert.False(new CounterInTemplateXML().LoadFromFile(path));
        }
    }
}
