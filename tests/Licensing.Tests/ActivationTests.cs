using System.IO;
using com.softwarekey.Client.Licensing;
using TORVOVO.Licensing;
using Xunit;

namespace Licensing.Tests
{
    public class ActivationTests
    {
        [Fact]
        public void OnlineActivationIsRefusedByTheLicenceServer()
        {
            using (var fixture = new LicenseFixture("OnlineApp", LicensePaymentType.Paid))
            {
                var facade = fixture.CreateFacade();

                // The licence server refuses these credentials. No entry id comes back and the
                // stored state stays NonActivated.
                Assert.False(facade.ActivateOnline(1001, "secret", out var entryId));
                Assert.Null(entryId);
                Assert.Null(facade.GetOnlineRegistrationData(1001, "secret"));
                Assert.False(facade.IsApplicationActivated());
                Assert.Equal(LicenseState.NonActivated, fixture.ReadBack().LicenseState);
            }
        }

        [Fact]
        public void PhoneCodesAreNineDigitsAndTheSecondIsBoundToThisComputer()
        {
            // Both phone codes are nine-digit numbers.
            var code1 = ApplicationLicenseFacade.GenerateUserCode1();
            var code2 = ApplicationLicenseFacade.GenerateUserCode2();

            Assert.InRange(code1, 100000000, 999999999);
            Assert.InRange(code2, 100000000, 999999999);
            // Code 2 is repeatable on one computer. Code 1 is not checked for that.
            Assert.Equal(code2, ApplicationLicenseFacade.GenerateUserCode2());
        }

        [Fact]
        public void WrongPhoneActivationCodeIsRefused()
        {
            using (var fixture = new LicenseFixture("PhoneApp", LicensePaymentType.Paid))
            {
                var facade = fixture.CreateFacade();
                var code1 = ApplicationLicenseFacade.GenerateUserCode1();
                var code2 = ApplicationLicenseFacade.GenerateUserCode2();

                // A wrong activation code is refused. No entry id is returned and the licence
                // stays not activated.
                Assert.False(facade.ActivateByPhone(code1, code2, 424242, out var entryId));
                Assert.Null(entryId);
                Assert.False(facade.IsApplicationActivated());
            }
        }

        [Fact]
        public void TransferContainerIsCreatedButANonActivatedLicenceCannotFillIt()
        {
            using (var fixture = new LicenseFixture("TransferApp", LicensePaymentType.Paid))
            {
                var facade = fixture.CreateFacade();
                var container = Path.Combine(fixture.Folder, "transfer.lic");

                // A non-activated licence can still create a container. It carries the entry id,
                // the licence file's transfer token and this computer's first system identifier.
                facade.PersonalLicense.CreateTransferContainer(container);

                var created = new TransferLicenseFile();
                Assert.True(created.LoadFile(container));
                Assert.Equal(LicenseContainerType.TransferContainer, created.ContainerType);
                Assert.Equal(TransferState.None, created.TransferState);
                Assert.Equal("TransferApp", created.LicensedEntryId);
                Assert.Equal(fixture.ReadBack().TransferActivationToken, created.TransferToken);
                Assert.Contains(LicenseFileBase.GetSystemIdentifiers()[0].ToString(), created.TargetSystemIdentifiers);

                // Moving the licence into the container needs an activated licence.
                var notActivated = Assert.Throws<LicensingException>(() => facade.PersonalLicense.TransferLicenseToContainer(container));
                Assert.Equal(LicensingError.InvalidLicenseState, notActivated.Error);

                // Loading from a container no licensed computer has filled fails with
                // InvalidTransferState.
                var empty = Assert.Throws<LicensingException>(() => facade.PersonalLicense.LoadLicenseFromContainer(container));
                Assert.Equal(LicensingError.InvalidTransferState, empty.Error);
                Assert.False(facade.IsApplicationActivated());
            }
        }
    }
}
