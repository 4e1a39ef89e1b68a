/*
 * Declares the routed commands that wizard pages raise for installing, updating, repairing,
 * uninstalling, cancelling, accepting terms and navigating. A RoutedCommand carries no logic of
 * its own. When one runs, it travels the element tree until a CommandBinding for that same
 * instance handles it.
 */
using System.Windows.Input;

namespace TORVOVO.Bootstrapper.UI.Wizard
{
    public static class InstallCommands
    {
        /// <summary>
        /// Bindings match by object identity, so sender and handler must both refer to the same
        /// field instance.
        /// </summary>
        public static RoutedCommand InstallCommand = new RoutedCommand();
        public static RoutedCommand UpdateCommand = new RoutedCommand();
        public static RoutedCommand RepairCommand = new RoutedCommand();
        public static RoutedCommand BackToStartScreenCommand = new RoutedCommand();
        public static RoutedCommand AcceptTermsOfService = new RoutedCommand();
        public static RoutedCommand CompleteInstallationCommand = new RoutedCommand();
        public static RoutedCommand CompleteAndLaunchInstallationCommand = new RoutedCommand();
        public static RoutedCommand UninstallCommand = new RoutedCommand();
        public static RoutedCommand CancelCommand = new RoutedCommand();
        public static RoutedCommand ChangeInstallationTypeCommand = new RoutedCommand();
        public static RoutedCommand ApplyAndNavigateCommand = new RoutedCommand();
        public static RoutedCommand NavigateCommand = new RoutedCommand();
        public static RoutedCommand BackCommand = new RoutedCommand();
        public static RoutedCommand SetInstallerUILanguageAndNavigate = new RoutedCommand();
    }
}
