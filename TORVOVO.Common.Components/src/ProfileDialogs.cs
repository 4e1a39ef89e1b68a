// Written for the build: the dialogs of the part-profiles toolbar (ProfilesToolbarViewModel),
// shown through IUserInteractionService.Show. Plain views built in code: a text and buttons that
// close the host with OK (true) or Cancel (false); the add dialog also takes the profile name.
using System.Windows;
using System.Windows.Controls;
using TORVOVO.Core;

namespace TORVOVO.Common.Components
{
    public abstract class ProfileDialogBase : HostableControl
    {
        protected ProfileDialogBase()
        {
            Body = new StackPanel { Margin = new Thickness(12), MaxWidth = 420 };
            Content = Body;
        }

        protected StackPanel Body { get; }

        protected TextBlock AddText(string text)
        {
            var block = new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 8) };
            Body.Children.Add(block);
            return block;
        }

        protected void AddButtons(string okText)
        {
            var ok = new Button { Content = okText, IsDefault = true, MinWidth = 80, Margin = new Thickness(0, 0, 8, 0) };
            ok.Click += (s, e) => Accept();
            var cancel = new Button { Content = Properties.Resources.LoadSchemes_Cancel, IsCancel = true, MinWidth = 80 };
            cancel.Click += (s, e) => Close(false);
            var panel = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            panel.Children.Add(ok);
            panel.Children.Add(cancel);
            Body.Children.Add(panel);
        }

        /// <summary>A further button that records the choice and closes the dialog as cancelled.</summary>
        protected void AddChoice(string text, System.Action choose)
        {
            var button = new Button { Content = text, MinWidth = 80, Margin = new Thickness(0, 8, 0, 0), HorizontalAlignment = HorizontalAlignment.Right };
            button.Click += (s, e) =>
            {
                choose();
                Close(false);
            };
            Body.Children.Add(button);
        }

        protected virtual void Accept()
        {
            Close(true);
        }

        protected void Close(bool result)
        {
            if (Host != null)
            {
                Host.DialogResult = result;
            }
        }
    }

    /// <summary>Asks before a profile is applied over the open design's own changes.</summary>
    public class OpenProfileWarningDialog : ProfileDialogBase
    {
        public OpenProfileWarningDialog()
        {
            AddText(Properties.Resources.Profile_Error_ConflictingChanges);
            AddButtons(Properties.Resources.Profiles_ChangePart_Continue_Button);
            AddChoice(Properties.Resources.No_Profile, () => IsNoProfileSelected = true);
        }

        /// <summary>True when the user chose to detach the design from profiles.</summary>
        public bool IsNoProfileSelected { get; private set; }
    }

    /// <summary>Shows the reasons a profile save needs confirming (SaveProfileWarningText).</summary>
    public class SaveProfileWarningDialog : ProfileDialogBase
    {
        private readonly TextBlock _text;

        public SaveProfileWarningDialog()
        {
            _text = AddText(string.Empty);
            AddButtons(Properties.Resources.SaveFileControl_UPPERCASE_Save);
            AddChoice(Properties.Resources.SaveFileControl_SaveAs, () => ShowSaveAsDialog = true);
        }

        /// <summary>True when the user chose to save under another name instead.</summary>
        public bool ShowSaveAsDialog { get; private set; }

        public string SaveProfileWarningText
        {
            get { return _text.Text; }
            set { _text.Text = value; }
        }
    }

    /// <summary>Warns that the design has blank lines; the box turns the warning off for later saves.</summary>
    public class BlankLabelWarningDialog : ProfileDialogBase
    {
        private readonly CheckBox _doNotShow;

        public BlankLabelWarningDialog()
        {
            AddText(Properties.Resources.Profiles_BlankLabelWarning);
            _doNotShow = new CheckBox { Content = Properties.Resources.Profiles_Do_Not_Show_Text, Margin = new Thickness(0, 0, 0, 8) };
            Body.Children.Add(_doNotShow);
            AddButtons(Properties.Resources.Profiles_ChangePart_Continue_Button);
        }

        /// <summary>True when the user ticked "do not show again".</summary>
        public bool IsShowProfileBlankLineWarning
        {
            get { return _doNotShow.IsChecked == true; }
        }
    }

    /// <summary>Takes the name of a new profile; a name in use or with characters a file name can't hold is refused.</summary>
    public class AddProfileControl : ProfileDialogBase
    {
        private readonly ProfilesToolbarViewModel _viewModel;
        private readonly TextBox _name;
        private readonly TextBlock _error;

        public AddProfileControl(ProfilesToolbarViewModel viewModel, bool showBlankLineWarning)
        {
            _viewModel = viewModel;
            AddText(Properties.Resources.Create_Part_Profile_Description);
            if (showBlankLineWarning)
            {
                AddText(Properties.Resources.Profiles_BlankLabelWarning);
            }
            AddText(Properties.Resources.Profile_Name);
            _name = new TextBox { ToolTip = Properties.Resources.ProfileName_PlaceHolder, Margin = new Thickness(0, 0, 0, 8) };
            Body.Children.Add(_name);
            _error = AddText(string.Empty);
            _error.Visibility = Visibility.Collapsed;
            AddButtons(Properties.Resources.SaveFileControl_UPPERCASE_Save);
        }

        public string ProfileName { get; private set; }

        protected override void Accept()
        {
            string name = _name.Text.Trim();
            string error = null;
            if (_viewModel.IsUniqueProfileName(name))
            {
                error = Properties.Resources.Profile_Name_AlreadyExists;
            }
            else if (!_viewModel.IsValidProfileName(name))
            {
                error = Properties.Resources.Profile_Name_InvalidCharacters;
            }

            if (error != null)
            {
                _error.Text = error;
                _error.Visibility = Visibility.Visible;
                return;
            }

            ProfileName = name;
            Close(true);
        }
    }
}
