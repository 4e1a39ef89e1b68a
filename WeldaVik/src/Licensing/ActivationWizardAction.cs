using System;

namespace TORVOVO.Shell.Licensing
{
    /// <summary>
    /// Enum that signifies the actions done on the activation wizard. 
    /// </summary>
    internal enum ActivationWizardAction
    {
        /// <summary>
        /// Navigates to welcome/home screen.
        /// </summary>
        NavigateToWelcome,

        /// <summary>
        /// Navigates to registration screen.
        /// </summary>
        NavigateToRegistration,

        /// <summary>
        /// Navigates to online activation screen.
        /// </summary>
        NavigateToActivateOnline,

        /// <summary>
        /// Navigates to phone activation screen.
        /// </summary>
        NavigateToActivatePhone,

        /// <summary>
        /// Completes the wizard.
        /// </summary>
        CompleteWizard,

        /// <summary>
        /// Closes the wizard.
        /// </summary>
        CloseWizard
    }
}
