/*
 * Lets an activation wizard page hold a settable reference to its wizard and be activated.
 */
namespace TORVOVO.Shell.Licensing
{
    internal interface IActivationWizardPage
    {
        IActivationWizard Wizard { get; set; }

        void Activate();
    }
}
