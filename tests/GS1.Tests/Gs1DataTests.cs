using System.Globalization;
using System.Linq;
using Syranex.GS1.Services;
using Xunit;

namespace GS1.Tests
{
    public class Gs1DataTests
    {
        [Fact]
        public void LoadApplicationIdentifiers_ReadsEmbeddedTableAndMetadata()
        {
            var loader = new Gs1DataLoader();

            var ais = loader.LoadApplicationIdentifiers();

            var serial = ais.Single(a => a.applicationIdentifier == "21");
            Assert.True(serial.separatorRequired);
            Assert.Equal("01 OR 03 OR 8006", serial.requiredIdentifiers);
            Assert.True(ais.Single(a => a.applicationIdentifier == "01").checkDigit);
            Assert.Equal(2025, loader.Metadata.IssuedDate?.Year);
            // The de-DE load yields the same description for AI 21 as the default load.
            Assert.Equal(serial.description, loader.LoadApplicationIdentifiersByCultureName(null, "de-DE").Single(a => a.applicationIdentifier == "21").description);
        }

        [Fact]
        public void Search_MatchesIdentifierOrDescription()
        {
            var ais = new Gs1DataLoader().LoadApplicationIdentifiers();
            var search = new Gs1Search();

            // Exactly these four AIs match "GTIN", in this order.
            Assert.Equal(new[] { "01", "02", "03", "235" }, search.Search("GTIN", ais).Select(a => a.applicationIdentifier).ToArray());
            Assert.Contains(search.Search("8200", ais), a => a.description == "Extended Packaging URL");
            // A whitespace-only term returns the whole list, not an empty one.
            Assert.Equal(ais.Count, search.Search(" ", ais).Count);
        }

        [Fact]
        public void UiStrings_FallBackToEnglishForAnyCulture()
        {
            var provider = new Gs1UiStringsProvider();

            Assert.Equal("Invalid check digit.", provider.GetTranslation("Gs1ElementString_InvalidCheckDigit", new CultureInfo("de-DE")));
            Assert.Equal("numeric", provider.GetTranslationByCultureName("GS1BarcodeValueValidation_NumericFormatText", "no-such-culture"));
            // An unknown key gives null, not the key itself, and a null culture is accepted.
            Assert.Null(provider.GetTranslation("Missing_Key", null));
        }
    }
}
