/*
 * A hostable warning dialog that tells the user why a label cannot be stored on the printer as it
 * is, and records what the user chose. Both constructors work out whether the Fix button applies
 * from the current application's Id, create four RelayCommands, and bind them through DataContext
 * = this. The message is built from the error set and sent to WarningText as formatted text. Fix,
 * Cancel and Ignore each set Host.DialogResult and CustomResult and then close the window. Cancel
 * and Ignore both give DialogResult false, so callers must read CustomResult to tell them apart.
 */
using TORVOVO.Core;
using TORVOVO.Common.Components.Commands;
using TORVOVO.Common.Components.Helpers;
using TORVOVO.Common.Components.Properties;
using TORVOVO.Presentation;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace TORVOVO.Common.Components
{
    /// <summary>
    /// Interaction logic for UnsupportedObjectsDialog.xaml
    /// </summary>
    public partial class UnsupportedObjectsDialog : HostableControl
    {
        /// <summary>
        /// Prefix for every bulleted line in the messages built below.
        /// </summary>
        public const string Bullet_Point = "  • ";

        /// <summary>
        /// Result codes stored in CustomResult. The three values are distinct, so a caller can
        /// compare against them.
        /// </summary>
        public static int Ignore_DateTimeUpdateAtPrint = 1;
        public static int Cancel_Print = 2;
        public static int Fix_Label = 3;

        /// <summary>
        /// A relative help topic path, passed to OpenHyperlinkHelper when the help link is used.
        /// </summary>
        public static string HelpTopic = @"Topics\Concept-Other\About updating objects on the printer.htm";

        /// <summary>
        /// Set once in the constructor from the current application's Id, and read again by the
        /// message builders and HideIgnoreButton.
        /// </summary>
        public bool IsShowFixButton { get; }

        /// <summary>
        /// Starts as Cancel_Print, so a window closed any other way, such as from its title bar,
        /// reports a cancel.
        /// </summary>
        public int CustomResult { get; private set; }

        public ICommand HelpCommand { get; private set; }
        public ICommand FixCommand { get; private set; }
        public ICommand CancelCommand { get; private set; }
        public ICommand IgnoreCommand { get; private set; }

        private readonly bool _useAdvancedWarningMessage;
        private readonly bool _showEmbedFontsSuggestion;

        public UnsupportedObjectsDialog()
        {
            InitializeComponent();

            FocusManager.SetFocusedElement(this, fixButton);
            // The XAML binds to this object's own commands and properties.
            DataContext = this;

            ApplicationBase currentApp = TORVOVO.Core.BWServiceLocator.Current.GetInstance<ApplicationBase>();
            // The Fix button applies only to the two listed application Ids. When the service
            // locator returns no application, it is off.
            IsShowFixButton = currentApp is not null && (
                currentApp.Id == TORVOVO.Core.Application.ApplicationConstants.CUSTOM_PRO_APP_NAME
                || currentApp.Id == TORVOVO.Core.Application.ApplicationConstants.TEXTLABELS);

            if (IsShowFixButton)
            {
                // FindResource throws if the key is not found in scope. The "as" cast gives null
                // if the resource is not a Style.
                var style = FindResource("SecondaryActionButtonStyle") as Style;
                ignoreButton.Style = style;
            }

            HelpCommand = new RelayCommand(OpenHelp);
            FixCommand = new RelayCommand(FixLabelBeforePrint);
            CancelCommand = new RelayCommand(CancelPrint);
            IgnoreCommand = new RelayCommand(IgnoreDateTimeUpdateAtPrint);
            CustomResult = Cancel_Print;

            _useAdvancedWarningMessage = false;
            _showEmbedFontsSuggestion = false;

            // This constructor has no error set, so it always shows the simple message.
            TextBlockBehavior.SetFormattedText(WarningText, UnsupportedObjectWarningMessage());

        }

        public UnsupportedObjectsDialog(string driverName, HashSet<string> errors, bool useAdvancedWarningMessage = false, bool showEmbedFontsSuggestion = false)
        {
            InitializeComponent();

            FocusManager.SetFocusedElement(this, fixButton);
            DataContext = this;

            ApplicationBase currentApp = TORVOVO.Core.BWServiceLocator.Current.GetInstance<ApplicationBase>();
            IsShowFixButton = currentApp is not null && (
                currentApp.Id == TORVOVO.Core.Application.ApplicationConstants.CUSTOM_PRO_APP_NAME
                || currentApp.Id == TORVOVO.Core.Application.ApplicationConstants.TEXTLABELS);

            if (IsShowFixButton)
            {
                var style = FindResource("SecondaryActionButtonStyle") as Style;
                ignoreButton.Style = style;
            }

            HelpCommand = new RelayCommand(OpenHelp);
            FixCommand = new RelayCommand(FixLabelBeforePrint);
            CancelCommand = new RelayCommand(CancelPrint);
            IgnoreCommand = new RelayCommand(IgnoreDateTimeUpdateAtPrint);
            CustomResult = Cancel_Print;

            _useAdvancedWarningMessage = useAdvancedWarningMessage;
            _showEmbedFontsSuggestion = showEmbedFontsSuggestion;

            // Runs last, because the message builders read IsShowFixButton and the two option
            // fields set above.
            SetUpDialogBox(errors, driverName);
        }

        /// <summary>
        /// Checks run in priority order, and only the first match decides the message. For example,
        /// a set holding both the label-count error and the double-sided error shows the
        /// too-many-labels text and keeps Ignore visible. Errors are matched against localized
        /// resource strings, so callers must add exactly those strings to the set.
        /// </summary>
        private void SetUpDialogBox(HashSet<string> errors, string driverName)
        {
            string warningMessage;
            bool hideIgnoreButton = false;

            if (errors.Contains(Properties.Resources.StoreErrors_LabelCount) ||
                errors.Contains(Properties.Resources.StoreErrors_EmbeddedFontsByteSize))
            {
                // too many labels error message
                warningMessage = Over500LabelsWarningMessage();
            }
            else if (errors.Contains(Properties.Resources.StoreErrors_i4311_TemplateLabelCount))
            {
                // too many label templates error message
                hideIgnoreButton = true;
                warningMessage = I4311TemplateLabelCountWarningMessage();
            }
            else if (errors.Contains(Properties.Resources.StoreErrors_i4311_DoubleSidedPart_Title))
            {
                // prints two sides error message
                hideIgnoreButton = true;
                warningMessage = I4311TwoSidedLabelWarningMessage();
            }
            else if (_useAdvancedWarningMessage)
            {
                // advance warning message
                warningMessage = AdvUnsupportedObjectWarningMessage(errors);
            }
            else
            {
                // simple warning message
                warningMessage = UnsupportedObjectWarningMessage();
            }

            if (hideIgnoreButton)
                HideIgnoreButton();

            TextBlockBehavior.SetFormattedText(WarningText, warningMessage);
        }

        /// <summary>
        /// Without a Fix button, Cancel becomes an "OK" button and takes the Fix button's style, so
        /// the dialog keeps one main action.
        /// </summary>
        private void HideIgnoreButton()
        {
            ignoreButton.Visibility = Visibility.Collapsed;

            if (!IsShowFixButton)
            {
                // COrectly show OK button instead of CANCEL button
                cancelButton.Content = Properties.Resources.Button_OK;
                cancelButton.Style = fixButton.Style;
            }
        }

        private void OpenHelp(object obj)
        {
            // Opens the help topic on a thread-pool thread, so the UI thread does not wait.
            // Nothing awaits or observes the task.
            _ = System.Threading.Tasks.Task.Run(() =>
            {
                OpenHyperlinkHelper.OpenHelpLink(HelpTopic);
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Joins the warning text, the fix hint when the Fix button applies, and the help line. It
        /// then ties the help hyperlink to HelpCommand by the property's name.
        /// </summary>
        private string UnsupportedObjectWarningMessage()
        {
            string warning = Properties.Resources.UnsupportedObjectsDialog_WarningMessage + Environment.NewLine + Environment.NewLine;

            if (IsShowFixButton)
            {
                warning += Properties.Resources.UnsupportedObjectsDialog_FixMessage + Environment.NewLine + Environment.NewLine;
            }
            warning += Properties.Resources.UnsupportedObjectsDialog_HelpMessage;
            warning = OpenHyperlinkHelper.AddCommandToHyperlink(warning, nameof(HelpCommand));
            return warning;
        }

        /// <summary>
        /// Lists each error as one bullet, in the set's enumeration order. The help line is added
        /// only for the four listed application Ids, but the hyperlink step runs in every case.
        /// </summary>
        private string AdvUnsupportedObjectWarningMessage(HashSet<string> errors)
        {
            // Add the first line reminding the user that certain printers do
            // not allow this feature.
            string warning = Properties.Resources.UnsupportedObjectsDialog_ObjectsNotSupportedMessage + Environment.NewLine;

            // Add a bullet for each feature expected not to work.
            foreach (string error in errors)
            {
                warning += Bullet_Point + error + Environment.NewLine;
            }

            warning += Environment.NewLine + Properties.Resources.UnsupportedObjectsDialog_StoreMessage + Environment.NewLine;

            if (_showEmbedFontsSuggestion)
            {
                warning += Environment.NewLine + Properties.Resources.UnsupportedObjectsDialog_EmbedFontsSuggestionMessage + Environment.NewLine;
            }

            var currentApp = TORVOVO.Core.BWServiceLocator.Current.GetInstance<ApplicationBase>();

            if (currentApp is not null && (
                currentApp.Id == TORVOVO.Core.Application.ApplicationConstants.CUSTOM_PRO_APP_NAME
                || currentApp.Id == TORVOVO.Core.Application.ApplicationConstants.CUSTOM_LITE_APP_NAME
                || currentApp.Id == TORVOVO.Core.Application.ApplicationConstants.TEXTLABELS
                || currentApp.Id == TORVOVO.Core.Application.ApplicationConstants.PRINTSTATION
                )
            )
            {
                warning += Environment.NewLine + Properties.Resources.UnsupportedObjectsDialog_HelpMessage;
            }
            warning = OpenHyperlinkHelper.AddCommandToHyperlink(warning, nameof(HelpCommand));

            return warning;
        }

        /// <summary>
        /// A fixed message used for the label-count and embedded-font-size errors. It asks the user
        /// to reduce, simplify or remove embedded fonts, or to select Ignore.
        /// </summary>
        private string Over500LabelsWarningMessage()
        {
            string warning = Properties.Resources.UnsupportedObjectsDialog_TooManyLabelsErrorMessage + Environment.NewLine +
                             Environment.NewLine +
                             Properties.Resources.UnsupportedObjectsDialog_TooManyLabelsErrorMessagePart2 + Environment.NewLine +
                             Bullet_Point + Properties.Resources.UnsupportedObjectsDialog_ReduceNumLabels + Environment.NewLine +
                             Bullet_Point + Properties.Resources.UnsupportedObjectsDialog_SimplifyLabelContent + Environment.NewLine +
                             Bullet_Point + Properties.Resources.UnsupportedObjectsDialog_RemoveEmbeddedFonts + Environment.NewLine + Environment.NewLine +
                             Properties.Resources.UnsupportedObjectsDialog_SelectIgnore;
            return warning;
        }

        /// <summary>
        /// Used for the template-count error. SetUpDialogBox also hides Ignore in this case.
        /// </summary>
        private string I4311TemplateLabelCountWarningMessage()
        {
            string warning = Properties.Resources.UnsupportedObjectsDialog_i4311TooManyLabelsErrorMessage + Environment.NewLine + Environment.NewLine +
                                Properties.Resources.UnsupportedObjectsDialog_i4311TooManyLabelsErrorMessage2;
            return warning;
        }

        private string I4311TwoSidedLabelWarningMessage()
        {
            string warning = Properties.Resources.StoreErrors_i4311_DoubleSidedPart_Body + Environment.NewLine + Environment.NewLine +
                                Properties.Resources.StoreErrors_i4311_DoubleSidedPart_Body2;
            return warning;
        }

        /// <summary>
        /// Fix is the only choice that returns DialogResult true.
        /// </summary>
        private void FixLabelBeforePrint(object obj)
        {
            Host.DialogResult = true;
            CustomResult = Fix_Label;
            Window.GetWindow(this).Close();
        }

        private void CancelPrint(object obj)
        {
            Host.DialogResult = false;
            CustomResult = Cancel_Print;
            Window.GetWindow(this).Close();
        }

        /// <summary>
        /// Returns DialogResult false, the same as Cancel, so only CustomResult marks this as an
        /// Ignore.
        /// </summary>
        private void IgnoreDateTimeUpdateAtPrint(object obj)
        {
            Host.DialogResult = false;
            CustomResult = Ignore_DateTimeUpdateAtPrint;
            Window.GetWindow(this).Close();
        }
    }
}
