/*
 * Declares the routed commands that the menu and its hosts share, each a static parameterless
 * RoutedCommand with no gestures, so executing one does nothing until a CommandBinding for it
 * exists on the target or one of its ancestors. MenuControl executes InterceptAction, Save and
 * Print from its click handlers.
 */
#region Using declarations

using System.Windows.Input;

#endregion Using declarations

namespace TORVOVO.Presentation;

/// <summary>
///     Contains all the ApplicationCommands for the Menu
/// </summary>
public class MenuCommands
{
    #region Commands

    public static readonly RoutedCommand OpenMenu = new();
    public static readonly RoutedCommand CloseMenu = new();
    public static readonly RoutedCommand New = new();
    public static readonly RoutedCommand ShowNewControl = new();

    public static readonly RoutedCommand Open = new();
    /// <summary>
    /// Executed with a MenuControlEnum value as parameter and a null target, so WPF routes it from
    /// the element that has keyboard focus.
    /// </summary>
    public static readonly RoutedCommand InterceptAction = new();

    public static readonly RoutedCommand Import = new();
    public static readonly RoutedCommand ShowOpenControl = new();

    /// <summary>
    /// MenuControl.OnSaveClick executes this with the menu itself as target, so the binding must
    /// sit on the menu or above it.
    /// </summary>
    public static readonly RoutedCommand Save = new();
    public static readonly RoutedCommand SaveAs = new();
    public static readonly RoutedCommand SaveAsPng = new();
    public static readonly RoutedCommand ShowSaveAsControl = new();

    public static readonly RoutedCommand Print = new();
    public static readonly RoutedCommand Preview = new();

    public static readonly RoutedCommand About = new();

    public static readonly RoutedCommand OpenInCustom = new();
    public static readonly RoutedCommand AddFile = new();
    public static readonly RoutedCommand OpenInPrintPartner = new();

    #endregion Commands
}
