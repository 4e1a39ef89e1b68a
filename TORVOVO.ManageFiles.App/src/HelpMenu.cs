// Written for the build: the help pop-up of the Manage Files screen (opened by ApplicationCommands.Help).
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Prism.Commands;
using TORVOVO.Presentation;

namespace TORVOVO.ManageFiles.App
{
    /// <summary>
    /// A pop-up with one entry that opens the application's help through its menu.
    /// </summary>
    public class HelpMenu : Popup
    {
        private readonly Button _openHelpButton;

        public HelpMenu()
        {
            StaysOpen = false;
            Placement = PlacementMode.Bottom;
            _openHelpButton = new Button { Content = Properties.Resources.HelpMenu_OpenHelp };
            Child = new Border { Background = SystemColors.WindowBrush, BorderBrush = SystemColors.ActiveBorderBrush, BorderThickness = new Thickness(1), Child = _openHelpButton };
        }

        /// <summary>The command of the help entry.</summary>
        public ICommand OpenHelpCommand
        {
            get { return _openHelpButton.Command; }
            set { _openHelpButton.Command = value; }
        }

        /// <summary>A command that closes this pop-up and shows the help of the given menu.</summary>
        public ICommand NewOpenCommandFrom(MenuControl menu)
        {
            return new DelegateCommand(() =>
            {
                IsOpen = false;
                menu.OnHelpClick(menu, null);
            });
        }
    }
}
