/*
 * Drives a side menu where a column of radio buttons chooses which UserControl is shown in
 * MenuContent. The Open, Save, Print and About panels are built on first use by the Create*
 * factory delegates and then cached, while NewControl is assigned directly. When
 * InterceptMenuClicks is set, the click handlers leave the content alone and instead execute
 * MenuCommands.InterceptAction with a MenuControlEnum value, so the host decides what happens.
 * Help starts or focuses an external process and then re-checks the button recorded in
 * _currentCheckedRB. HasOpenedTab is a read-only flag recomputed whenever OpenedTabName changes.
 */
#region Using declarations

using TORVOVO.Presentation.Properties;
using Prism.Events;
using System;
using System.CodeDom;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;

#endregion Using declarations

namespace TORVOVO.Presentation;

/// <summary>
///     Interaction logic for MenuControl.xaml
/// </summary>
public partial class MenuControl : UserControl, IDisposable
{
    /// <summary>
    /// Only this key can set the value, and the class sets it solely from the OpenedTabName change
    /// callback.
    /// </summary>
    private static readonly DependencyPropertyKey HasOpenedTabPropertyKey =
        DependencyProperty.RegisterReadOnly(
            "HasOpenedTab",
            typeof(bool),
            typeof(MenuControl),
            new PropertyMetadata(
                false));

    public static readonly DependencyProperty HasOpenedTabProperty = HasOpenedTabPropertyKey.DependencyProperty;

    /// <summary>
    /// Defaults to an empty string, so HasOpenedTab starts false; for example, setting "Layout1"
    /// makes it true, and setting "" or null makes it false again.
    /// </summary>
    public static readonly DependencyProperty OpenedTabNameProperty =
        DependencyProperty.Register(
            "OpenedTabName",
            typeof(string),
            typeof(MenuControl),
            new FrameworkPropertyMetadata(
                string.Empty,
                OnOpenedTabNameChanged));

    private const int SW_SHOWNORMAL = 1;
    private const int SW_SHOWMAXIMIZED = 3;
    /// <summary>
    /// Passed to ShowWindow to restore a minimized help window before SetForegroundWindow gives it
    /// focus.
    /// </summary>
    private const int SW_RESTORE = 9;
    /// <summary>
    /// Last button whose handler ran without interception (Options included); OnHelpClick re-checks
    /// it so the menu shows its previous selection after Help.
    /// </summary>
    private RadioButton _currentCheckedRB;
    /// <summary>
    /// Started by OnHelpClick, set to null by helpProcess_Exited, and killed in Dispose if it is
    /// still running.
    /// </summary>
    public Process HelpProcess;
    /// <summary>
    /// Public backing fields: while null, the property getter calls the factory again on each read.
    /// </summary>
    public UserControl _openControl;
    public UserControl _saveControl;
    /// <summary>
    /// Private backing storage for PrintControl and AboutControl, with the same lazy rule as the
    /// fields above.
    /// </summary>
    private UserControl _printControl { get; set; }
    private UserControl _aboutControl { get; set; }

    /// <summary>
    /// Only checks NewButton without showing NewControl; content appears once OpenMenu or a click
    /// handler runs.
    /// </summary>
    public MenuControl()
    {
        InitializeComponent();
        NewButton.IsChecked = true;
    }

    public string OpenedTabName
    {
        get => (string)GetValue(OpenedTabNameProperty);
        set => SetValue(OpenedTabNameProperty, value);
    }

    /// <summary>
    /// Used as the FileName of the help process.
    /// </summary>
    public string HelpFilePath { get; set; }

    /// <summary>
    /// Window title matched against running processes to find an already open help window; null or
    /// empty skips that search.
    /// </summary>
    public string HelpFileTitle { get; set; }

    public bool HasOpenedTab
    {
        get => (bool)GetValue(HasOpenedTabProperty);
        private set => SetValue(HasOpenedTabPropertyKey, value);
    }

    public bool InterceptMenuClicks { get; set; }
    /// <summary>
    /// Unlike the other panels it has no factory, so it must be assigned before New is shown.
    /// </summary>
    public UserControl NewControl { get; set; }

    /// <summary>
    /// Lazy getter: with no factory it returns null and MenuContent shows nothing, and a factory
    /// that returns null is called again on the next read.
    /// </summary>
    public UserControl OpenControl
    {
        get
        {
            if (_openControl == null)
                if (CreateOpenControl != null)
                    _openControl = CreateOpenControl();

            return _openControl;
        }
        set => _openControl = value;
    }

    public Func<UserControl> CreateOpenControl { get; set; }

    public UserControl SaveControl
    {
        get
        {
            if (_saveControl == null)
                if (CreateSaveControl != null)
                    _saveControl = CreateSaveControl();

            return _saveControl;
        }
        set => _saveControl = value;
    }

    public Func<UserControl> CreateSaveControl { get; set; }

    public UserControl PrintControl
    {
        get
        {
            if (_printControl == null)
                if (CreatePrintControl != null)
                    _printControl = CreatePrintControl();

            return _printControl;
        }
        set => _printControl = value;
    }

    public Func<UserControl> CreatePrintControl { get; set; }

    public UserControl AboutControl
    {
        get
        {
            if (_aboutControl == null)
                if (CreateAboutControl != null)
                    _aboutControl = CreateAboutControl();

            return _aboutControl;
        }
        set => _aboutControl = value;
    }

    public Func<UserControl> CreateAboutControl { get; set; }

    /// <summary>
    /// Checks the button and then runs the handler, so with interception on, only InterceptAction
    /// fires while New still appears selected.
    /// </summary>
    public void ShowNewControl()
    {
        NewButton.IsChecked = true;
        OnNewClick(this, null);
    }

    public void HideNewControl()
    {
        NewButton.Visibility = Visibility.Collapsed;
    }

    /// <summary>
    /// Height NaN means Auto, so a wrapped multi-line label can grow the button, and MinHeight
    /// keeps it at least 32 high.
    /// </summary>
    public void OverideNewOptionText(string text)
    {
        NewButton.MinHeight = 32;
        NewButton.Height = Double.NaN;
        NewButton.Content = new TextBlock
        {
            Text = text,
            TextAlignment = TextAlignment.Center,
            TextWrapping = TextWrapping.Wrap
        };
    }

    /// <summary>
    /// Makes the button visible first, undoing HideOpenControl, before selecting it.
    /// </summary>
    public void ShowOpenControl()
    {
        OpenButton.Visibility = Visibility.Visible;
        OpenButton.IsChecked = true;
        OnOpenClick(this, null);
    }

    public void HideOpenControl()
    {
        OpenButton.Visibility = Visibility.Collapsed;
    }

    /// <summary>
    /// Sets the content directly, bypassing OnPrintClick, so there is no interception, no Print
    /// command and no update of _currentCheckedRB.
    /// </summary>
    public void ShowPrintControl()
    {
        PrintButton.IsChecked = true;
        MenuContent.Content = PrintControl;
    }

    public void HidePrintControl()
    {
        PrintButton.Visibility = Visibility.Collapsed;
    }

    public void ShowAboutControl()
    {
        AboutButton.IsChecked = true;
        OnAboutClick(this, null);
    }

    public void EnableOpenControl()
    {
        OpenButton.IsEnabled = true;
    }

    public void DisableOpenControl()
    {
        OpenButton.IsEnabled = false;
    }

    public void EnableSaveControl()
    {
        SaveButton.IsEnabled = true;
    }

    public void DisableSaveControl()
    {
        SaveButton.IsEnabled = false;
    }

    public void HideSaveControl()
    {
        SaveButton.Visibility = Visibility.Collapsed;
    }

    public void EnableSaveAsControl()
    {
        SaveAsButton.IsEnabled = true;
    }

    public void DisableSaveAsControl()
    {
        SaveAsButton.IsEnabled = false;
    }

    public void HideSaveAsControl()
    {
        SaveAsButton.Visibility = Visibility.Collapsed;
    }

    public void EnableHelpControl()
    {
        HelpButton.IsEnabled = true;
    }

    public void DisableHelpControl()
    {
        HelpButton.IsEnabled = false;
    }

    public void EnableAboutControl()
    {
        AboutButton.IsEnabled = true;
    }

    public void DisableAboutControl()
    {
        AboutButton.IsEnabled = false;
    }

    public void EnablePrintControl()
    {
        PrintButton.IsEnabled = true;
    }

    public void DisablePrintControl()
    {
        PrintButton.IsEnabled = false;
    }

    public void HideOptionsButton()
    {
        OptionsButton.Visibility = Visibility.Collapsed;
    }

    [DllImport("user32.dll")]
    private static extern int SetForegroundWindow(IntPtr hWnd);

    [DllImport("user32.dll", SetLastError = true)]
    private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

    /// <summary>
    /// labelFile is carried as the event's Source; OnSaveAsClick does not read its arguments.
    /// </summary>
    public void ClickSaveAsButton(object labelFile = null)
    {
        OnSaveAsClick(this, new RoutedEventArgs(null, labelFile));
    }

    /// <summary>
    /// Re-runs the handler of whichever button is checked, in this fixed order; a checked Save
    /// button opens the Save As panel instead of executing Save, and if no button is checked it
    /// throws.
    /// </summary>
    public void OpenMenu()
    {
        if (NewButton.IsChecked == true)
            OnNewClick(this, null);
        else if (OpenButton.IsChecked == true)
            OnOpenClick(this, null);
        else if (SaveButton.IsChecked == true)
            OnSaveAsClick(this, null);
        else if (SaveAsButton.IsChecked == true)
            OnSaveAsClick(this, null);
        else if (PrintButton.IsChecked == true)
            OnPrintClick(this, null);
        else if (OptionsButton.IsChecked == true)
            OnOptionsClick(this, null);
        else if (HelpButton.IsChecked == true)
            OnHelpClick(this, null);
        else if (AboutButton.IsChecked == true)
            OnAboutClick(this, null);
        else
            throw new NotImplementedException("Unknown button is checked!");
    }

    public void ResetMenuContent()
    {
        MenuContent.Content = null;
    }

    /// <summary>
    /// Only the help process is released; the panels stay alive.
    /// </summary>
    public void Dispose()
    {
        if (HelpProcess != null && !HelpProcess.HasExited)
            HelpProcess.Kill();
    }

    /// <summary>
    /// Joins the name to the directory of this assembly; for example, "Help\guide.chm" next to a
    /// DLL in the App folder gives App\Help\guide.chm, and an empty assembly Location gives an
    /// empty string.
    /// </summary>
    public string GetInstallationRelativeFilePath(string relativeFileName)
    {
        var assemblyLocation = GetAssembly().Location;
        if (!string.IsNullOrEmpty(assemblyLocation))
        {
            assemblyLocation = Path.GetDirectoryName(assemblyLocation) ?? string.Empty;
            assemblyLocation = Path.Combine(assemblyLocation, relativeFileName);
            return assemblyLocation;
        }

        return string.Empty;
    }

    protected override AutomationPeer OnCreateAutomationPeer()
    {
        return new MainMenuButtonAutomationPeer(this);
    }

    internal void OnNewClick(object sender, RoutedEventArgs e)
    {
        if (InterceptMenuClicks)
        {
            MenuCommands.InterceptAction.Execute(MenuControlEnum.NewControl, null);
        }
        else
        {
            MenuContent.Content = NewControl;
            _currentCheckedRB = NewButton;
        }
    }

    internal void OnOpenClick(object sender, RoutedEventArgs e)
    {
        if (InterceptMenuClicks)
        {
            MenuCommands.InterceptAction.Execute(MenuControlEnum.OpenControl, null);
        }
        else
        {
            MenuContent.Content = OpenControl;
            _currentCheckedRB = OpenButton;
        }
    }

    /// <summary>
    /// Does not change MenuContent; it executes Save with this menu as the command target.
    /// </summary>
    internal void OnSaveClick(object sender, RoutedEventArgs e)
    {
        if (InterceptMenuClicks)
        {
            MenuCommands.InterceptAction.Execute(MenuControlEnum.SaveControl, null);
        }
        else
        {
            MenuCommands.Save.Execute(null, this);
            _currentCheckedRB = SaveButton;
        }
    }

    /// <summary>
    /// Checks SaveAsButton itself because ClickSaveAsButton and OpenMenu (when Save is checked)
    /// call this without a click on that button.
    /// </summary>
    internal void OnSaveAsClick(object sender, RoutedEventArgs e)
    {
        if (InterceptMenuClicks)
        {
            MenuCommands.InterceptAction.Execute(MenuControlEnum.SaveAsControl, null);
        }
        else
        {
            SaveAsButton.IsChecked = true;
            MenuContent.Content = SaveControl;
            _currentCheckedRB = SaveAsButton;
        }
    }

    /// <summary>
    /// Runs the Print command rather than showing PrintControl; ShowPrintControl is the path that
    /// displays the panel.
    /// </summary>
    internal void OnPrintClick(object sender, RoutedEventArgs e)
    {
        if (InterceptMenuClicks)
        {
            MenuCommands.InterceptAction.Execute(MenuControlEnum.Print, null);
        }
        else
        {
            MenuCommands.Print.Execute(null, this);
            _currentCheckedRB = PrintButton;
        }
    }

    /// <summary>
    /// Options shows no panel here; it only becomes the button that Help restores afterwards.
    /// </summary>
    internal void OnOptionsClick(object sender, RoutedEventArgs e)
    {
        _currentCheckedRB = OptionsButton;
    }

    /// <summary>
    /// Order of checks: first any process whose window title matches HelpFileTitle is focused, then
    /// a still-running HelpProcess is restored, and only otherwise a new process starts. Exceptions
    /// are swallowed, and finally the previously recorded button is re-checked.
    /// </summary>
    public void OnHelpClick(object sender, RoutedEventArgs e)
    {
        try
        {
            if (!IsProcessCreated(HelpFileTitle))
            {
                if (HelpProcess != null && !HelpProcess.HasExited)
                {
                    //From MSDN... SW_RESTORE only works on visible windows, so Show it if its hidden, then restore then give it focus.
                    ShowWindow(HelpProcess.MainWindowHandle, SW_RESTORE);
                    SetForegroundWindow(HelpProcess.MainWindowHandle);
                }
                else
                {
                    HelpProcess = new Process
                    {
                        StartInfo = { FileName = HelpFilePath }
                    };

                    HelpProcess.Exited += helpProcess_Exited;
                    HelpProcess.Start();
                }
            }
        }
        catch
        {
        }
        finally
        {
            if (_currentCheckedRB != null) _currentCheckedRB.IsChecked = true;
        }
    }

    private Assembly GetAssembly()
    {
        return Assembly.GetExecutingAssembly();
    }

    private void helpProcess_Exited(object sender, EventArgs e)
    {
        HelpProcess = null;
    }

    /// <summary>
    /// Also brings a matching window to the front before returning true, so the caller needs no
    /// further step in that case.
    /// </summary>
    private bool IsProcessCreated(string HelpFileTitle)
    {
        if (string.IsNullOrEmpty(HelpFileTitle))
            return false;

        var processList = Process.GetProcesses();
        foreach (var processOpen in processList)
            if (HelpFileTitle == processOpen.MainWindowTitle)
            {
                //From MSDN... SW_RESTORE only works on visible windows, so Show it if it's hidden, then restore then give it focus.
                ShowWindow(processOpen.MainWindowHandle, SW_RESTORE);
                SetForegroundWindow(processOpen.MainWindowHandle);
                return true;
            }

        return false;
    }

    private void OnAboutClick(object sender, RoutedEventArgs e)
    {
        if (InterceptMenuClicks)
        {
            MenuCommands.InterceptAction.Execute(MenuControlEnum.AboutControl, null);
        }
        else
        {
            MenuContent.Content = AboutControl;
            _currentCheckedRB = AboutButton;
        }
    }

    /// <summary>
    /// Static callbacks get the sender as a DependencyObject, so this casts it and forwards to the
    /// instance method.
    /// </summary>
    private static void OnOpenedTabNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (e.Property == OpenedTabNameProperty)
        {
            var menu = (MenuControl)d;
            menu.OnOpenedTabNameChanged(e);
        }
    }

    private void OnOpenedTabNameChanged(DependencyPropertyChangedEventArgs e)
    {
        HasOpenedTab = !string.IsNullOrEmpty(OpenedTabName);
    }
}
