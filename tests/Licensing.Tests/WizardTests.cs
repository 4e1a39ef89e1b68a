using System.IO;
using System.Windows.Input;
using TORVOVO.Licensing;
using TORVOVO.Licensing.Presentation;
using TORVOVO.Licensing.Presentation.Properties;
using TORVOVO.Licensing.Presentation.ViewModels.Licensing;
using Xunit;
using WizardState = TORVOVO.Licensing.Presentation.TransferState;

namespace Licensing.Tests
{
    public class WizardTests
    {
        [Fact]
        public void ActivationWizardReportsTheRefusalsAndStaysOpen()
        {
            using (var fixture = new LicenseFixture("WizardApp", LicensePaymentType.Paid))
            {
                var wizard = new ActivationWizardViewModel(fixture.CreateFacade());
                var closed = false;
                wizard.CloseAction = (s, e) => closed = true;
                Assert.Equal(LicenseeState.NotEvaluated, wizard.AuthorizationData.LicenseeState);

                // Pages run from licence entry to online activation. Refused credentials show an
                // error and keep the online page.
                wizard.EnterLicenseCommand.Execute(null);
                wizard.ActivateOnlineCommand.Execute(null);
                wizard.LicenseId = 1001;
                wizard.Password = "secret";
                wizard.ActivateCommand.Execute(null);
                Assert.Equal(Resources.Licensing_ActivationWizard_InvalidLicenseOrPassword, wizard.ErrorMessage);
                Assert.Equal(ActivationWizardPage.ActivateOnline, wizard.PageToShow);

                // Switching to the phone page clears the previous error.
                wizard.ActivateByPhoneCommand.Execute(null);
                Assert.Null(wizard.ErrorMessage);
                wizard.ActivationCode = 424242;
                wizard.ActivateCommand.Execute(null);
                Assert.Equal(Resources.Licensing_ActivationWizard_InvalidActivationCode, wizard.ErrorMessage);

                // Back from the phone page returns to the online page.
                wizard.BackCommand.Execute(null);
                Assert.Equal(ActivationWizardPage.ActivateOnline, wizard.PageToShow);
                Assert.False(wizard.IsActivated);
                // Refusals neither close the wizard nor activate the licence.
                Assert.False(closed);
                Assert.False(fixture.CreateFacade().IsApplicationActivated());
            }
        }

        [Fact]
        public void ActivationWizardEvaluationStartsTheTrialOnceOnly()
        {
            using (var fixture = new LicenseFixture("EvalApp", LicensePaymentType.Paid, trialDays: 7))
            {
                var wizard = new ActivationWizardViewModel(fixture.CreateFacade());
                var closed = false;
                wizard.CloseAction = (s, e) => closed = true;

                // Evaluate starts the trial, writes DemoMode and closes the wizard.
                wizard.EvaluateCommand.Execute(null);
                Assert.True(closed);
                Assert.Equal(LicenseState.DemoMode, fixture.ReadBack().LicenseState);
                Assert.Equal(7, fixture.CreateFacade().GetTrialPeriodDaysLeft());

                // No trial at all: nothing to evaluate, the wizard says so and stays open.
                using (var noTrial = new LicenseFixture("NoTrialApp", LicensePaymentType.Paid, trialDays: 0))
                {
                    var second = new ActivationWizardViewModel(noTrial.CreateFacade());
                    closed = false;
                    second.CloseAction = (s, e) => closed = true;
                    second.EvaluateCommand.Execute(null);
                    Assert.False(closed);
                    Assert.Equal(Resources.Licensing_ActivationWizard_EvaluationEnded, second.ErrorMessage);
                    // The licence file stays NonActivated.
                    Assert.Equal(LicenseState.NonActivated, noTrial.ReadBack().LicenseState);
                }
            }
        }

        [Fact]
        public void TransferWizardCreatesTheFileButNothingMovesWithoutAnActivatedLicence()
        {
            using (var fixture = new LicenseFixture("TransferWizardApp", LicensePaymentType.Paid))
            {
                var facade = fixture.CreateFacade();
                // IsActive false makes the dialog report this computer as unlicensed.
                var info = new LicenseInfo { ApplicationId = fixture.AppId, IsActive = false };
                var dialog = new LicenseTransferDialogViewModel(info, facade.PersonalLicense);
                var container = Path.Combine(fixture.Folder, "transfer.lic");
                Assert.False(dialog.IsLicensed);

                // The computer without the licence creates the transfer file.
                dialog.StartDataTransferViewModel.ContainerPath = container;
                // Start writes the container and shows the transfer instructions.
                dialog.StartDataTransferViewModel.StartCommand.Execute(null);
                Assert.True(File.Exists(container));
                Assert.Equal(Resources.LicenseDialog_TransferInstructions, dialog.StartDataTransferViewModel.Message);

                // Completing from a file no licensed computer has filled is refused.
                dialog.StartDataTransferViewModel.CompleteCommand.Execute(null);
                Assert.Equal(WizardState.Failed, dialog.ImportViewModel.TransferState);
                Assert.Equal(Resources.LicenseDialog_Messages_LicenseTransferringCompletingError, dialog.ImportViewModel.Message);
                // A failed import also switches the whole dialog to the error view.
                Assert.Equal(ViewType.Error, dialog.ViewType);

                // A licence that is not activated cannot be moved into the file.
                dialog.LicenseSelectionViewModel.ContainerPath = container;
                dialog.LicenseSelectionViewModel.TransferCommand.Execute(null);
                // The export fails because only an activated licence can be moved into the
                // container.
                Assert.Equal(WizardState.Failed, dialog.ExportViewModel.TransferState);
                Assert.Equal(Resources.ErrTransferingLicense, dialog.ExportViewModel.Message);

                // No file chosen: the wizard names the file as the fault.
                dialog.LicenseSelectionViewModel.ContainerPath = null;
                dialog.LicenseSelectionViewModel.TransferCommand.Execute(null);
                // A null path gives the invalid-file message rather than the general transfer
                // error.
                Assert.Equal(Resources.Licensing_InvalidTransferFile, dialog.ExportViewModel.Message);

                // None of these steps activates the licence.
                Assert.False(fixture.CreateFacade().IsApplicationActivated());
            }
        }
    }
}
