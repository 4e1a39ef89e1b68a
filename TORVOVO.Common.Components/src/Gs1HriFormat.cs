/*
 * Describes one human-readable GS1 text format choice: whether identifiers are shown in
 * parentheses alone or with spaces, whether the text breaks across lines, and a display name taken
 * from the localized resources. Each property raises PropertyChanged only when its value actually
 * changes, so bound views refresh only on real edits.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using TORVOVO.Common.Components.Properties;

namespace TORVOVO.Common.Components
{
    public class Gs1HriFormat : INotifyPropertyChanged
    {
        private string _optionName;
        private Gs1HriFormatOptionTags _optionTag;
        private bool _optionLineBreak;

        public string LocalizedOptionName
        {
            get { return _optionName; }
            set
            {
                // Comparing first keeps an assignment of the same value from raising a change
                // notification.
                if (value != _optionName)
                {
                    _optionName = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public Gs1HriFormatOptionTags OptionTag
        {
            get { return _optionTag; }
            set
            {
                if (value != _optionTag)
                {
                    _optionTag = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public bool OptionHasLineBreaks
        {
            get { return _optionLineBreak; }
            set
            {
                if (value != _optionLineBreak)
                {
                    _optionLineBreak = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// The setters run before any listener can subscribe, so construction raises no visible
        /// notifications.
        /// </summary>
        public Gs1HriFormat(Gs1HriFormatOptionTags optionTag, bool optionLineBreak)
        {
            OptionTag = optionTag;
            OptionHasLineBreaks = optionLineBreak;

            // The display name is only set here, so a later change to OptionTag leaves
            // LocalizedOptionName as it was.
            SetLocalizedStrings(optionTag);
        }

        private void SetLocalizedStrings(Gs1HriFormatOptionTags optionTag)
        {
            switch (optionTag)
            {
                case Gs1HriFormatOptionTags.IdentifierParentheses:
                    LocalizedOptionName = Resources.GS1BarcodeElementStringsFormat_IdentifierInParentheses;
                    break;

                case Gs1HriFormatOptionTags.IdentifierParenthesesAndSpaces:
                // Any tag besides IdentifierParentheses, including unlisted values, gets the
                // parentheses-with-space name.
                default:
                    LocalizedOptionName = Resources.GS1BarcodeElementStringsFormat_IdentifierParenthesesWithSpace;
                    break;
            }
        }

        /// <summary>
        /// Maps two flags to a format; for example, hasSpaces false and isMultiLine true gives
        /// IdentifierParentheses with line breaks on.
        /// </summary>
        public static Gs1HriFormat GetCorrespondingFormatOption(bool hasSpaces, bool isMultiLine)
        {
            return new Gs1HriFormat(hasSpaces ? Gs1HriFormatOptionTags.IdentifierParenthesesAndSpaces : Gs1HriFormatOptionTags.IdentifierParentheses, isMultiLine);
        }

        /// <summary>
        /// Implements INotifyPropertyChanged
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Notifies listeners when a property changes states
        /// </summary>
        /// <param name="propName">The name of the property.</param>
        protected void NotifyPropertyChanged([CallerMemberName] string propName = null)
        {
            // With no subscribers the event is null, so nothing is raised.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }
    }
}
