using System.Collections.Generic;
using System.IO;
using TORVOVO.Core.Application;
using TORVOVO.Grandfathering;
using TORVOVO.MEF.Contracts;
using Xunit;

namespace Core.Tests
{
    public class GrandfatheringAndMefTests
    {
        /// <summary>
        /// A null user id means that field is not checked for the edition.
        /// </summary>
        [Theory]
        [InlineData(ApplicationConstants.CUSTOM_PRO_APP_NAME, "TORVOVO.CustomPro.App.dll", 3113264)]
        [InlineData(ApplicationConstants.EXPRESS_SIGNS_APP_NAME, "TORVOVO.SignMarker.App.dll", null)]
        [InlineData(ApplicationConstants.ARROWTAPE_APP_NAME, "TORVOVO.ArrowMarker.App.dll", 3117416)]
        [InlineData(ApplicationConstants.US_PIPEMARKER_APP_NAME, "TORVOVO.USPipeMarker.App.dll", null)]
        [InlineData(ApplicationConstants.CLP_PIPEMARKER_APP_NAME, "TORVOVO.ClpPipeMarker.App.dll", null)]
        [InlineData(ApplicationConstants.CLPROLLFORM_PIPEMARKER_APP_NAME, "TORVOVO.ClpRollformPipeMarker.App.dll", null)]
        [InlineData(ApplicationConstants.AUSTRALIAN_PIPEMARKER_APP_NAME, "TORVOVO.AustralianPipeMarker.App.dll", null)]
        public void FactoryGivesEachEditionItsCredentials(string appName, string assembly, int? userId)
        {
            var credentials = GrandfatheringCredentialsFactory.GetGrandfatheringCredentials(appName);

            Assert.Equal(appName, credentials.ApplicationId);
            Assert.Equal(assembly, credentials.AssemblyFileName);
            if (userId.HasValue) Assert.Equal(userId.Value, credentials.GrandfatherUserID);
        }

        [Fact]
        public void FactoryKnowsNoOtherApplication()
        {
            // Any name outside the editions above gets null, not a default.
            Assert.Null(GrandfatheringCredentialsFactory.GetGrandfatheringCredentials("custompro"));
            Assert.Null(GrandfatheringCredentialsFactory.GetGrandfatheringCredentials(ApplicationConstants.TEXTLABELS));
        }

        [Fact]
        public void PromptAtPrintFlagIsReadOnlyFromABool()
        {
            // A missing key reads as false.
            Assert.False(new Dictionary<string, object>().IsApplicationPromptAtPrint());
            Assert.True(new Dictionary<string, object> { { Constants.IsFilePromptAtPrint, true } }.IsApplicationPromptAtPrint());
            // Only a real bool is accepted; the string "true" throws instead of being parsed.
            Assert.Throws<InvalidDataException>(() => new Dictionary<string, object> { { Constants.IsFilePromptAtPrint, "true" } }.IsApplicationPromptAtPrint());
        }
    }
}
