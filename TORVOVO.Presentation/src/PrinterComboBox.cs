/*
 * Adds a printer-selection ComboBox with its own default style, whose template must contain a
 * Button named PART_RefreshButton. Clicking that button closes the drop-down, executes
 * RefreshPrinterListCommand with this control as target and then reopens it. IsDropDownOpen is
 * coerced to false whenever the foreground window belongs to another process.
 */
#region Using directives

using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

#endregion Using directives

namespace TORVOVO.Presentation;

public class PrinterComboBox : ComboBox
{
    public static readonly DependencyProperty IsCompactModeProperty =
        DependencyProperty.Register("IsCompactMode", typeof(bool), typeof(PrinterComboBox),
            new PropertyMetadata());

    static PrinterComboBox()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(PrinterComboBox),
            new FrameworkPropertyMetadata(typeof(PrinterComboBox)));

        IsDropDownOpenProperty.OverrideMetadata(typeof(PrinterComboBox),
            new FrameworkPropertyMetadata { CoerceValueCallback = IsDropDownOpenPropertyCoerceValueCallback });


        RefreshPrinterListCommand = new RoutedCommand(nameof(RefreshPrinterListCommand), typeof(PrinterComboBox));
    }
    public bool IsCompactMode
    {
        get => (bool)GetValue(IsCompactModeProperty);
        set => SetValue(IsCompactModeProperty, value);
    }

    public static RoutedCommand RefreshPrinterListCommand { get; private set; }

    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();

        // If the template has no such Button, FindName returns null and subscribing to Click
        // throws.
        var refreshButton = (Button)Template.FindName("PART_RefreshButton", this);
        refreshButton.Click += OnRefreshButtonClick;
    }

    private void OnRefreshButtonClick(object sender, RoutedEventArgs e)
    {
        RefreshPrinters();
    }

    /// <summary>
    /// Any failure while checking the foreground window leaves the requested value unchanged.
    /// </summary>
    private static object IsDropDownOpenPropertyCoerceValueCallback(DependencyObject d, object baseValue)
    {
        try
        {
            if (!ApplicationIsActivated())
                return false;
        }
        catch
        {
            // ignored
        }

        return baseValue;
    }

    /// <summary>
    /// Compares the process that owns the foreground window with the current process id.
    /// </summary>
    private static bool ApplicationIsActivated()
    {
        var activatedHandle = NativeMethods.GetForegroundWindow();

        if (activatedHandle == IntPtr.Zero)
            return false; // No window is currently activated

        var procId = Process.GetCurrentProcess().Id;
        NativeMethods.GetWindowThreadProcessId(activatedHandle, out var activeProcId);

        return activeProcId == procId;
    }

    /// <summary>
    /// The reopen still goes through coercion, so the list stays closed if another application took
    /// the foreground during the refresh.
    /// </summary>
    private async void RefreshPrinters()
    {
        //Close it so user cannot select while refreshing.  Reopen once we are done.
        IsDropDownOpen = false;
        await Dispatcher.InvokeAsync(() => RefreshPrinterListCommand.Execute(null, this));
        IsDropDownOpen = true;
    }
}
