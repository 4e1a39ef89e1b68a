/*
 * Dialog content that shows a description and a vertical list of buttons; choosing one through
 * SelectCommand records it as SelectedButton and sets the host's DialogResult to true.
 */
using TORVOVO.Core;
using TORVOVO.Common.Components.Commands;
using System.Collections.Generic;
using System.Windows.Input;

namespace TORVOVO.Common.Components
{
    /// <summary>
    /// Interaction logic for DialogWithVerticalButtons.xaml
    /// </summary>
    public partial class DialogWithVerticalButtons : HostableControl
    {
        public ExtendedDialogButton SelectedButton { get; private set; }
        public IEnumerable<ExtendedDialogButton> Buttons { get; private set; }
        public string Description { get; private set; }

        public ICommand SelectCommand { get; set; }

        public DialogWithVerticalButtons(string description, params ExtendedDialogButton[] buttons)
        {
            InitializeComponent();
            Buttons = buttons;
            SelectCommand = new RelayCommand(SelectCommandExecute);
            Description = description;
            // The control is its own DataContext, so the XAML can bind to Buttons, Description and
            // SelectCommand.
            DataContext = this;
        }

        private void SelectCommandExecute(object parameter)
        {
            // The command parameter must be an ExtendedDialogButton; anything else makes the cast
            // throw.
            SelectedButton = (ExtendedDialogButton)parameter;
            Host.DialogResult = true;
        }
    }

    public class ExtendedDialogButton
    {
        public string Text { get; set; }
    }
}
