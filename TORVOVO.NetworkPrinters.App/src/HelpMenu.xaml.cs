// Written for the build: the help popup; its buttons open the help file through the menu control, and
// the about box.
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using TORVOVO.Common.Components.Commands;
using TORVOVO.Presentation;

namespace TORVOVO.NetworkPrinters.App
{
    public partial class HelpMenu : Popup
    {
        public HelpMenu()
        {
            InitializeComponent();
        }

        /// <summary>The command of the popup's Help button.</summary>
        public ICommand OpenHelpCommand
        {
            get => OpenHelpButton.Command;
            set => OpenHelpButton.Command = value;
        }

        /// <summary>A command that closes the popup and opens the help as the menu's Help button does.</summary>
        public ICommand NewOpenCommandFrom(MenuControl menu)
        {
            return new RelayCommand(_ =>
            {
                IsOpen = false;
                menu.OnHelpClick(menu, null);
            });
        }

        /// <summary>Closes the popup and shows the app's version and release date.</summary>
        private void OnAboutClick(object sender, RoutedEventArgs e)
        {
            IsOpen = false;
            var about = new AboutWindow();
            ModalDialogHelper.InitializeOwner(about);
            about.ShowDialog();
        }
    }
}
