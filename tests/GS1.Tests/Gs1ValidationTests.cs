using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Syranex.GS1.Models;
using Syranex.GS1.Services;
using Syranex.GS1.Services.SyntaxEngine;
using Xunit;

namespace GS1.Tests
{
    public class Gs1ValidationTests
    {
        private static readonly IList<ElementString> Ais = new Gs1DataLoader().LoadApplicationIdentifiers();

        private static ElementString Ai(string code) => Ais.Single(a => a.applicationIdentifier == code);

        private static Gs1ElementValidationErrorCode[] Codes(Gs1ElementStringValidationResult result) =>
            result.Errors.Select(e => e.ErrorCode).ToArray();

        [Fact]
        public void ValidateElementString_GoodGtinIsValid_WrongCheckDigitIsReported()
        {
            var service = new Gs1BuilderService();

            Assert.True(service.ValidateElementString(Ai("01"), "09520123456788").IsValid);

            // The invariant culture fixes the message text. Length and characters pass, so only
            // the check digit error is listed.
            var bad = service.ValidateElementString(Ai("01"), "09520123456781", CultureInfo.InvariantCulture);
            Assert.Equal(new[] { Gs1ElementValidationErrorCode.CheckDigitInvalid }, Codes(bad));
            Assert.Equal(new[] { "Invalid check digit." }, bad.ErrorMessages);
        }

        [Theory]
        [InlineData("01", "0952012345678", Gs1ElementValidationErrorCode.LengthTooShort)]
        [InlineData("01", "095201234567889", Gs1ElementValidationErrorCode.LengthTooLong)]
        [InlineData("01", "0952012345678A", Gs1ElementValidationErrorCode.InvalidCharacters)]
        [InlineData("17", "261331", Gs1ElementValidationErrorCode.InvalidDateValue)]
        [InlineData("17", "250229", Gs1ElementValidationErrorCode.InvalidDateValue)]
        [InlineData("21", "", Gs1ElementValidationErrorCode.ValueRequired)]
        public void ValidateElementString_ReportsEachRule(string ai, string value, Gs1ElementValidationErrorCode expected)
        {
            var result = new Gs1BuilderService().ValidateElementString(Ai(ai), value);

            Assert.Equal(new[] { expected }, Codes(result));
        }

        [Fact]
        public void ValidateElementString_DateRules_AcceptDayZeroAndLeapDay()
        {
            var service = new Gs1BuilderService();

            // Day 00 is accepted as a valid date.
            Assert.True(service.ValidateElementString(Ai("17"), "261200").IsValid);
            Assert.True(service.ValidateElementString(Ai("17"), "240229").IsValid);
            // 7003 carries hours and minutes after the date; 24:60 is rejected.
            Assert.True(service.ValidateElementString(Ai("7003"), "2612312359").IsValid);
            Assert.False(service.ValidateElementString(Ai("7003"), "2612312460").IsValid);
        }

        [Fact]
        public void ValidateElementString_LengthMessageShowsBounds()
        {
            var result = new Gs1BuilderService().ValidateElementString(Ai("01"), "0952012345678", CultureInfo.InvariantCulture);

            // The message quotes the expected length (14) and the actual length (13).
            Assert.Equal(new[] { "Too short: expected 14 characters, got 13." }, result.ErrorMessages);
        }

        [Fact]
        public void NormalizeCheckDigitValue_PadsAndAddsOrKeepsCheckDigit()
        {
            var service = new Gs1BuilderService();
            // 12 digits with ShouldAddCheckDigit are padded to 13 and then get check digit 8:
            // 09520123456788.
            var withCheck = new Gs1ElementStringData(Ai("01"), "952012345678") { ShouldAddCheckDigit = true };
            // 13 digits without the flag are only padded to 14. The typed last digit 1 is kept and
            // fails the check.
            var typedCheck = new Gs1ElementStringData(Ai("01"), "9520123456781");

            service.NormalizeCheckDigitValue(withCheck);
            service.NormalizeCheckDigitValue(typedCheck);

            Assert.Equal("09520123456788", withCheck.Value);
            Assert.True(service.ValidateElementString(withCheck).IsValid);
            Assert.Equal("09520123456781", typedCheck.Value);
            Assert.Equal(new[] { Gs1ElementValidationErrorCode.CheckDigitInvalid }, Codes(service.ValidateElementString(typedCheck)));
        }

        [Fact]
        public void BuildMaskText_DescribesLengthAndKind()
        {
            var service = new Gs1BuilderService();

            Assert.Equal("14 numeric characters", service.BuildMaskText(Ai("01")));
            // A variable length is shown as "min - max".
            Assert.Equal("1 - 20 alphanumeric characters", service.BuildMaskText(Ai("21")));
            Assert.Equal("6 numeric characters (YYMMDD)", service.BuildMaskText(Ai("17"), CultureInfo.InvariantCulture));
        }

        [Fact]
        public void ManagedValidator_ValidatesWholeString_AndRequiresExcludesWarn()
        {
            var validator = FullGs1StringValidator.CreateManagedOnly();
            var good = new List<Gs1ElementStringData>
            {
                new Gs1ElementStringData(Ai("01"), "09520123456788"),
                new Gs1ElementStringData(Ai("21"), "SN001"),
            };
            var bad = new List<Gs1ElementStringData>
            {
                new Gs1ElementStringData(Ai("01"), "0952012345678X"),
                new Gs1ElementStringData(Ai("21"), "SN001"),
            };

            Assert.Equal((true, string.Empty), validator.ValidateCompleteString(good, CultureInfo.InvariantCulture));
            // Only the first failing element is reported, prefixed by its AI and title.
            Assert.Equal((false, "(01) GTIN: Data contains invalid characters."), validator.ValidateCompleteString(bad, CultureInfo.InvariantCulture));

            var utils = new Gs1DataModelUtils();
            var defs = utils.GetElementStringsFromJson();
            var serial = defs.Single(a => a.applicationIdentifier == "21");
            var gtin = defs.Single(a => a.applicationIdentifier == "01");
            // true checks the required list, false checks the excluded list. 21 requires 01, 03 or
            // 8006, and 01 is present.
            Assert.False(utils.ShowRequiresOrExcludesWarning("21", new List<string> { "01", "21" }, serial.requiredIdentifiers, true));
            Assert.True(utils.ShowRequiresOrExcludesWarning("21", new List<string> { "21" }, serial.requiredIdentifiers, true));
            Assert.False(utils.ShowRequiresOrExcludesWarning("01", new List<string> { "01", "21" }, gtin.excludedIdentifiers, false));
            // 37 is in 01's excluded list, so having both warns.
            Assert.True(utils.ShowRequiresOrExcludesWarning("01", new List<string> { "01", "37" }, gtin.excludedIdentifiers, false));
        }

        [Fact]
        public void AssociationEvaluator_HandlesAndSetsAndRanges()
        {
            var evaluator = new Gs1AssociationEvaluator();
            var rule = Gs1DataLoader.MandatoryAssociationsToString(
                new List<Newtonsoft.Json.Linq.JToken>
                {
                    Newtonsoft.Json.Linq.JToken.Parse("[\"01\",\"21\"]"),
                    Newtonsoft.Json.Linq.JToken.Parse("{\"start\":\"3100\",\"end\":\"3105\"}"),
                },
                " OR ");

            // An array becomes an AND group and a start/end object becomes a range, joined by the
            // given separator.
            Assert.Equal("(01 AND 21) OR (3100-3105)", rule);
            // 01 alone does not satisfy (01 AND 21).
            Assert.True(evaluator.ShouldShowWarning("250", new List<string> { "250", "01" }, rule, true));
            Assert.False(evaluator.ShouldShowWarning("250", new List<string> { "250", "01", "21" }, rule, true));
            // 3103 lies inside 3100-3105, so the rule is met.
            Assert.False(evaluator.ShouldShowWarning("250", new List<string> { "250", "3103" }, rule, true));
            // A null rule never warns.
            Assert.False(evaluator.ShouldShowWarning("250", new List<string> { "250" }, null, true));
        }

        [Fact]
        public void CreateIfAvailable_WithoutNativeEngine_ReturnsNull()
        {
            // Without the native engine, creation returns null instead of throwing.
            Assert.Null(FullGs1StringValidator.CreateIfAvailable());
        }
    }
}
