/*
 * View model for a dialog that picks a GS1 element strings (HRI) format. The constructor fills the
 * combo box list with two options and preselects one of them. SetHriOptionsComboBoxItem looks up
 * an incoming option by its tag in that list and sets the single-data-string checkbox from the
 * option's line-break flag. Each property setter raises a change notification only when the new
 * value differs by ==. TrackAnalytics reports the dialog's close and the selected format.
 */
using TORVOVO.Core;
using TORVOVO.Core.Application;
using System.Collections.ObjectModel;
using System.Linq;

namespace TORVOVO.Common.Components
{
    public class GS1ElementStringsFormatViewModel : ViewModelBase, IAnalyticsTracker
    {
        private bool _isSingleDataStringCheckboxChecked;
        public bool IsSingleDataStringCheckboxChecked
        {
            get
            {
                return _isSingleDataStringCheckboxChecked;
            }
            set
            {
                if (_isSingleDataStringCheckboxChecked == value)
                    return;

                _isSingleDataStringCheckboxChecked = value;
                RaisePropertyChanged("IsSingleDataStringCheckboxChecked");
            }
        }

        private Gs1HriFormat _hriOptionsComboBoxItem;
        public Gs1HriFormat HriOptionsComboBoxItem
        {
            get
            {
                return _hriOptionsComboBoxItem;
            }
            set
            {
                if (_hriOptionsComboBoxItem == value)
                    return;

                _hriOptionsComboBoxItem = value;
                RaisePropertyChanged("HriOptionsComboBoxItem");
            }
        }

        private ObservableCollection<Gs1HriFormat> _hriOptionsComboBoxItems;
        public ObservableCollection<Gs1HriFormat> HriOptionsComboBoxItems
        {
            get
            {
                return _hriOptionsComboBoxItems;
            }
            set
            {
                if (_hriOptionsComboBoxItems == value)
                    return;

                _hriOptionsComboBoxItems = value;
                RaisePropertyChanged("HriOptionsComboBoxItems");
            }
        }

        public GS1ElementStringsFormatViewModel()
        {
            InitializeDataStringOptionTags();
        }

        /// <summary>
        /// Matching by OptionTag selects the list's own instance even for an option built
        /// elsewhere; a tag absent from the list sets the selection to null. A null option leaves
        /// both selection and checkbox unchanged.
        /// </summary>
        public void SetHriOptionsComboBoxItem(Gs1HriFormat option)
        {
            if (option != null)
            {
                HriOptionsComboBoxItem = HriOptionsComboBoxItems.FirstOrDefault(c => c.OptionTag == option.OptionTag);
                // Taken from the passed option, not the matched item: an option with line breaks
                // unchecks the box, one without checks it.
                IsSingleDataStringCheckboxChecked = !option.OptionHasLineBreaks;
            }
        }

        #region Analytics

        public void TrackAnalytics()
        {
            var analytics = BWServiceLocator.Current.GetAnalyticsService();
            // Without an analytics service nothing is tracked.
            if (analytics != null)
            {
                // Both events sit inside the using block, so they fall within the super event,
                // which ends when it is disposed.
                using (analytics.StartSuperEvent("GS1 Element Strings Dialog"))
                {
                    analytics.TrackEvent("GS1 Element Strings Format Dialog Close Button", null, null);

                    // The nullable cast lets ?? supply a fallback: with no selection this reports
                    // IdentifierParentheses, and the next line reports line break false.
                    var selectedOption = (Gs1HriFormatOptionTags?) HriOptionsComboBoxItem?.OptionTag ?? Gs1HriFormatOptionTags.IdentifierParentheses;
                    var hasLineBreak = HriOptionsComboBoxItem?.OptionHasLineBreaks ?? false;
                    analytics.TrackEvent("GS1 Element Strings Format Selected",
                        $"Option: {selectedOption}, Line Break: {hasLineBreak}", null);
                }
            }
        }

        #endregion

        #region Private methods

        private void InitializeDataStringOptionTags()
        {
            // Reusing an existing collection and clearing it rebuilds the list in place, so repeat
            // calls keep the same instance.
            if (HriOptionsComboBoxItems == null)
            {
                HriOptionsComboBoxItems = new ObservableCollection<Gs1HriFormat>();
            }

            HriOptionsComboBoxItems.Clear();

            // Only the second option carries line breaks.
            HriOptionsComboBoxItems.Add(new Gs1HriFormat(Gs1HriFormatOptionTags.IdentifierParentheses, false));
            HriOptionsComboBoxItems.Add(new Gs1HriFormat(Gs1HriFormatOptionTags.IdentifierParenthesesAndSpaces, true));

            HriOptionsComboBoxItem = HriOptionsComboBoxItems.FirstOrDefault(c => c.OptionTag == Gs1HriFormatOptionTags.IdentifierParenthesesAndSpaces);
        }
        #endregion
    }
}
