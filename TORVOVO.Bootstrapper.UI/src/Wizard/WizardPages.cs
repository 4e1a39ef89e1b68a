using System.Windows.Controls;

namespace TORVOVO.Bootstrapper.UI.Wizard
{
    // Wizard pages that the main window shows and that have no XAML: plain pages whose DataContext
    // the main window sets.

    /// <summary>Standard or custom setup.</summary>
    public class SelectInstallType : UserControl
    {
    }

    /// <summary>Customize: bitness, folder, shortcuts, app store (a SettingsModel).</summary>
    public class Settings : UserControl
    {
    }

    /// <summary>The product's terms of service (a TermsOfServiceModel).</summary>
    public class TermsOfService : UserControl
    {
    }

    public class UninstallingPage : UserControl
    {
    }

    public class StartScreenUninstall : UserControl
    {
    }

    public class StartScreenUpdate : UserControl
    {
    }

    public class StartScreenNewerInstalled : UserControl
    {
    }
}
