using System;
using TORVOVO.Licensing;
using Xunit;

namespace Licensing.Tests
{
    public class ApplicationLicenseFacadeTests
    {
        [Fact]
        public void FreeAppLaunchesAndIsNotActivated()
        {
            using (var fixture = new LicenseFixture("FreeApp", LicensePaymentType.Free))
            {
                var facade = fixture.CreateFacade();

                // A free licence may launch without activation yet still reports not activated.
                Assert.True(facade.IsFreeApplication());
                Assert.True(facade.ApplicationCanBeLaunched());
                Assert.True(facade.ApplicationDoesNotRequireActivation());
                // Used to throw NotSupportedException for a free licence.
                Assert.False(facade.IsApplicationActivated());
            }
        }

        [Fact]
        public void PaidAppWithoutLicenceMayNotLaunch()
        {
            using (var fixture = new LicenseFixture("PaidApp", LicensePaymentType.Paid))
            {
                var facade = fixture.CreateFacade();

                // A paid app with neither trial nor activation may not launch. Its licence id is
                // an empty string, not null.
                Assert.False(facade.ApplicationCanBeLaunched());
                Assert.False(facade.ApplicationDoesNotRequireActivation());
                Assert.False(facade.IsApplicationActivated());
                Assert.Equal(string.Empty, facade.GetLicenseId());
                // A trial not started reports its full length.
                Assert.Equal(30, facade.GetTrialPeriodDaysLeft());
            }
        }

        [Fact]
        public void TrialStartedTodayRunsItsDaysAndSurvivesARestart()
        {
            using (var fixture = new LicenseFixture("TrialApp", LicensePaymentType.Paid, trialDays: 14))
            {
                var facade = fixture.CreateFacade();
                // Starting the trial sets DemoMode and an end date of today plus the trial days,
                // and writes them to the file.
                facade.StartTrialPeriod();

                Assert.Equal(14, facade.GetTrialPeriodDaysLeft());
                Assert.False(facade.IsTrialExpired());
                Assert.True(facade.ApplicationCanBeLaunched());
                Assert.False(facade.ApplicationDoesNotRequireActivation());

                var stored = fixture.ReadBack();
                Assert.Equal(LicenseState.DemoMode, stored.LicenseState);
                Assert.Equal(DateTime.Today.AddDays(14), stored.EffectiveEndDate);

                // The next launch validates the file against its registry aliases.
                var again = fixture.CreateFacade();
                // A second facade reading the same file and aliases sees the same days left.
                Assert.Equal(14, again.GetTrialPeriodDaysLeft());
                Assert.True(again.ApplicationCanBeLaunched());
            }
        }

        [Fact]
        public void TrialThatEndedYesterdayIsExpired()
        {
            using (var fixture = new LicenseFixture("ExpiredApp", LicensePaymentType.Paid))
            {
                fixture.File.LicenseState = LicenseState.DemoMode;
                // Start 31 days ago, end yesterday. This is written to the file and both aliases
                // as one consistent state.
                fixture.File.EffectiveStartDate = DateTime.Today.AddDays(-31);
                fixture.File.EffectiveEndDate = DateTime.Today.AddDays(-1);
                fixture.Write(aliasesToo: true);

                var facade = fixture.CreateFacade();

                // After the end date the days left read 0.
                Assert.Equal(0, facade.GetTrialPeriodDaysLeft());
                Assert.True(facade.IsTrialExpired());
                Assert.False(facade.ApplicationCanBeLaunched());
            }
        }

        [Fact]
        public void TrialEndDateEditedInTheFileAloneIsRefused()
        {
            using (var fixture = new LicenseFixture("EditedApp", LicensePaymentType.Paid))
            {
                fixture.File.LicenseState = LicenseState.DemoMode;
                fixture.File.EffectiveStartDate = DateTime.Today.AddDays(-31);
                fixture.File.EffectiveEndDate = DateTime.Today.AddDays(-1);
                fixture.Write(aliasesToo: true);
                // Only the file gets the later end date; the aliases keep yesterday's. The licence
                // still counts as expired.
                fixture.File.EffectiveEndDate = DateTime.Today.AddDays(300);
                fixture.Write(aliasesToo: false);

                var facade = fixture.CreateFacade();

                Assert.True(facade.IsTrialExpired());
                Assert.False(facade.ApplicationCanBeLaunched());
            }
        }

        [Fact]
        public void LicenceFileOfAnotherEntryIsRejected()
        {
            using (var fixture = new LicenseFixture("OwnerApp", LicensePaymentType.Free))
            {
                // A licence file written for a different entry id makes the constructor throw.
                Assert.ThrowsAny<Exception>(() =>
                    new ApplicationLicenseFacade("OtherApp", fixture.LicensePath, new System.Collections.Generic.Dictionary<string, string>()));
            }
        }
    }
}
