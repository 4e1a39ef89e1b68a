using TORVOVO.Common.Components.Properties;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace TORVOVO.Common.Components.Controls.PrintControl
{
    /// <summary>
    /// This class represents cutter post print option available in Advanced Settings
    /// control. This objects mapps option from and to components.
    /// </summary>
    public class CuttingOption : INotifyPropertyChanged
    {
        private string _optionName;
        private string _optionDescription;
        private CuttingOptionTags _optionTag;

        /// <summary>
        /// Option name from the resource file based on 
        /// current locale.
        /// </summary>
        public string LocalizedOptionName
        {
            get => this._optionName;
            set
            {
                if (value != this._optionName)
                {
                    this._optionName = value;
                    this.NotifyPropertyChanged("LocalizedOptionName");
                }
            }
        }

        /// <summary>
        /// Option description from the resource file based
        /// on current locale.
        /// </summary>
        public string LocalizedOptionDescription
        {
            get => this._optionDescription;
            set
            {
                if (value != this._optionDescription)
                {
                    this._optionDescription = value;
                    this.NotifyPropertyChanged("LocalizedOptionDescription");
                }
            }
        }

        /// <summary>
        /// Option tag. Each option has unique tag which is used by
        /// PostPrintCoupon when it accesses and updates properties.
        /// </summary>
        public CuttingOptionTags OptionTag
        {
            get => this._optionTag;
            set
            {
                // Changing the tag raises no PropertyChanged and does not refresh the name or
                // description.
                if (value != this._optionTag)
                {
                    this._optionTag = value;
                }
            }
        }

        /// <summary>
        /// Construcor with predefined 
        /// </summary>
        /// <param name="optionTag">Option tag from the <see cref="CuttingOptionTags"/></param>
        public CuttingOption(CuttingOptionTags optionTag)
        {
            // Name and description are read from Resources once, here, so they follow the culture
            // current at construction. A later culture change is not picked up unless the
            // properties are assigned again.
            this.SetLocalizedStrings(optionTag);
        }

        /// <summary>
        /// Sets option name and description for the specified option tag.
        /// </summary>
        /// <param name="optionTag">Option tag from the <see cref="CuttingOptionTags"/></param>
        private void SetLocalizedStrings(CuttingOptionTags optionTag)
        {
            // The tag is stored before the switch, so it is kept even for a tag that has no
            // strings below.
            this.OptionTag = optionTag;

            switch (optionTag)
            {
                // Cutter options
                case CuttingOptionTags.CUT_END_OF_LABEL:
                    this.LocalizedOptionName = Resources.PrintAdvancedSettingsControl_PostPrintOptionCutEndOfLabel;
                    this.LocalizedOptionDescription = Resources.PrintAdvancedSettingsControl_PostPrintOptionCutEndOfLabelDesc;
                    break;
                case CuttingOptionTags.CUT_END_OF_JOB:
                    this.LocalizedOptionName = Resources.PrintAdvancedSettingsControl_PostPrintOptionCutEndOfJob;
                    this.LocalizedOptionDescription = Resources.PrintAdvancedSettingsControl_PostPrintOptionCutEndOfJobDesc;
                    break;
                // CUT_END_OF_SET shows the CutAfterSetting strings.
                case CuttingOptionTags.CUT_END_OF_SET:
                    this.LocalizedOptionName = Resources.PrintAdvancedSettingsControl_PostPrintOptionCutAfterSetting;
                    this.LocalizedOptionDescription = Resources.PrintAdvancedSettingsControl_PostPrintOptionCutAfterSettingDesc;
                    break;
                case CuttingOptionTags.CUT_NEVER:
                    this.LocalizedOptionName = Resources.PrintAdvancedSettingsControl_PostPrintOptionCutNever;
                    this.LocalizedOptionDescription = Resources.PrintAdvancedSettingsControl_PostPrintOptionCutNeverDesc;
                    break;
                // A tag with no case gets empty strings rather than null.
                default:
                    this.LocalizedOptionDescription = string.Empty;
                    this.LocalizedOptionName = string.Empty;
                    break;
            }
        }

        #region INotifyPropertyChanged log

        /// <summary>
        /// This event must be declared because object raises this event when some of
        /// its properties are changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged event if it is not null.
        /// </summary>
        /// <param name="propName">Name of changed property</param>
        protected void NotifyPropertyChanged([CallerMemberName] string propName = null)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        #endregion
    }

    /// <summary>
    /// This class represents single post print option available in Advanced Settings
    /// control. It maps screen option, coming from CMP to components.
    /// </summary>
    public class PostPrintAccessoryOption : INotifyPropertyChanged
    {
        private string _optionName;
        private string _optionDescription;
        private PostPrintOptionTags _optionTag;

        /// <summary>
        /// HashSet of values that represents post print tags that does not support cut options
        /// </summary>
        public static HashSet<PostPrintOptionTags> NonCutterTags = new HashSet<PostPrintOptionTags>()
        {
            PostPrintOptionTags.TEAR_OFF,
            PostPrintOptionTags.INTERNAL_REWIND,
            PostPrintOptionTags.PEEL_AND_PRESENT_AUTO,
            PostPrintOptionTags.PEEL_AND_PRESENT_MANUAL
        };

        /// <summary>
        /// Option name from the resource file based on 
        /// current locale.
        /// </summary>
        public string LocalizedOptionName
        {
            get => this._optionName;
            set
            {
                if (value != this._optionName)
                {
                    this._optionName = value;
                    this.NotifyPropertyChanged("LocalizedOptionName");
                }
            }
        }

        /// <summary>
        /// Option description from the resource file based
        /// on current locale.
        /// </summary>
        public string LocalizedOptionDescription
        {
            get => this._optionDescription;
            set
            {
                if (value != this._optionDescription)
                {
                    this._optionDescription = value;
                    this.NotifyPropertyChanged("LocalizedOptionDescription");
                }
            }
        }

        /// <summary>
        /// Option tag. Each option has unique tag which is used by
        /// PostPrintCoupon when it accesses and updates properties.
        /// </summary>
        public PostPrintOptionTags OptionTag
        {
            get => this._optionTag;
            set
            {
                // Changing the tag raises no PropertyChanged and does not refresh the name or
                // description.
                if (value != this._optionTag)
                {
                    this._optionTag = value;
                }
            }
        }

        /// <summary>
        /// Construcor with predefined 
        /// </summary>
        /// <param name="optionTag">Option tag from the <see cref="PostPrintOptionTags"/></param>
        public PostPrintAccessoryOption(PostPrintOptionTags optionTag)
        {
            // As with CuttingOption, the strings are fixed at construction and follow the culture
            // current then.
            this.SetLocalizedStrings(optionTag);
        }

        /// <summary>
        /// Sets option name and description for the specified option tag.
        /// </summary>
        /// <param name="optionTag">Option tag from the <see cref="PostPrintOptionTags"/></param>
        private void SetLocalizedStrings(PostPrintOptionTags optionTag)
        {
            this.OptionTag = optionTag;

            switch (optionTag)
            {
                // Tear off option
                case PostPrintOptionTags.TEAR_OFF:
                    // Tear-off uses the standard-print text as its description.
                    this.LocalizedOptionName = Resources.PrintAdvancedSettingsControl_PostPrintOptionTear;
                    this.LocalizedOptionDescription = Resources.PrintAdvancedSettingsControl_PostPrintOptionStandardPrint;
                    break;

                // Manual peel and present option
                case PostPrintOptionTags.PEEL_AND_PRESENT_MANUAL:
                    this.LocalizedOptionName = Resources.PrintAdvancedSettingsControl_PostPrintOptionPeelAndPresentManual;
                    this.LocalizedOptionDescription = Resources.PrintAdvancedSettingsControl_PostPrintOptionPeelModeManualDesc;
                    break;

                // Auto peel and present option
                case PostPrintOptionTags.PEEL_AND_PRESENT_AUTO:
                    this.LocalizedOptionName = Resources.PrintAdvancedSettingsControl_PostPrintOptionPeelAndPresentAuto;
                    this.LocalizedOptionDescription = Resources.PrintAdvancedSettingsControl_PostPrintOptionPeelModeAutoDesc;
                    break;

                // Interanl rewind option
                case PostPrintOptionTags.INTERNAL_REWIND:
                    this.LocalizedOptionName = Resources.PrintAdvancedSettingsControl_PostPrintOptionInternalRewind;
                    // The description resource receives the length as {0} and the unit label as
                    // {1}. A placeholder above {1} would make string.Format throw. The number is
                    // formatted with the current culture, so 5.6 can appear as "5,6".
                    string templateDescText = string.Format(Resources.PrintAdvancedSettingsControl_PostPrintOptionInternaleRewindDesc, 5.6, Resources.UnitsIndicationLabel_InchesShortForm);

                    // 142.24 mm is the same length as 5.6 in (5.6 × 25.4 = 142.24). Inches are
                    // used when no environment is set or the unit is any other string. The match
                    // against "Millimeter" is exact and case-sensitive.
                    if (ApplicationBase.EnvironmentForSingleton != null
                        && ApplicationBase.EnvironmentForSingleton.UnitOfMeasure == "Millimeter")
                    {
                        templateDescText = string.Format(
                            Resources.PrintAdvancedSettingsControl_PostPrintOptionInternaleRewindDesc,
                            142.24,
                            Resources.UnitsIndicationLabel_MillimetersShortForm);
                    }

                    this.LocalizedOptionDescription = templateDescText;
                    break;

                // Only the name is set, so the description stays null for this tag, unlike unknown
                // tags, which get empty strings.
                case PostPrintOptionTags.AUTO_CUTTER:
                    this.LocalizedOptionName = Resources.PrintAdvancedSettingsControl_PostPrintOptionAutoCutter;
                    break;

                // Cutter options
                case PostPrintOptionTags.CUT_END_OF_LABEL:
                    this.LocalizedOptionName = Resources.PrintAdvancedSettingsControl_PostPrintOptionCutEndOfLabel;
                    this.LocalizedOptionDescription = Resources.PrintAdvancedSettingsControl_PostPrintOptionCutEndOfLabelDesc;
                    break;
                case PostPrintOptionTags.CUT_END_OF_JOB:
                    this.LocalizedOptionName = Resources.PrintAdvancedSettingsControl_PostPrintOptionCutEndOfJob;
                    this.LocalizedOptionDescription = Resources.PrintAdvancedSettingsControl_PostPrintOptionCutEndOfJobDesc;
                    break;
                case PostPrintOptionTags.CUT_AFTER_SETTING:
                    this.LocalizedOptionName = Resources.PrintAdvancedSettingsControl_PostPrintOptionCutAfterSetting;
                    this.LocalizedOptionDescription = Resources.PrintAdvancedSettingsControl_PostPrintOptionCutAfterSettingDesc;
                    break;
                case PostPrintOptionTags.CUT_NEVER:
                    this.LocalizedOptionName = Resources.PrintAdvancedSettingsControl_PostPrintOptionCutNever;
                    this.LocalizedOptionDescription = Resources.PrintAdvancedSettingsControl_PostPrintOptionCutNeverDesc;
                    break;

                // Perf cutter options
                case PostPrintOptionTags.PERF_END_OF_JOB:
                    // Both perforation end-of-job tags reuse the cutter end-of-job text, so on
                    // screen they look the same as CUT_END_OF_JOB. Only OptionTag tells them
                    // apart.
                    this.LocalizedOptionName = Resources.PrintAdvancedSettingsControl_PostPrintOptionCutEndOfJob;
                    this.LocalizedOptionDescription = Resources.PrintAdvancedSettingsControl_PostPrintOptionCutEndOfJobDesc;
                    break;
                case PostPrintOptionTags.PERFCUT_END_OF_JOB:
                    this.LocalizedOptionName = Resources.PrintAdvancedSettingsControl_PostPrintOptionCutEndOfJob;
                    this.LocalizedOptionDescription = Resources.PrintAdvancedSettingsControl_PostPrintOptionCutEndOfJobDesc;
                    break;

                // PERF_AFTER_SETTING and PERFCUT_AFTER_SETTING show identical text.
                case PostPrintOptionTags.PERF_AFTER_SETTING:
                    this.LocalizedOptionName = Resources.PrintAdvancedSettingsControl_PostPrintOptionPerforationCutAfterSetting;
                    this.LocalizedOptionDescription = Resources.PrintAdvancedSettingsControl_PostPrintOptionPerfCutterCutAfterSettingDesc;
                    break;
                case PostPrintOptionTags.PERFCUT_AFTER_SETTING:
                    this.LocalizedOptionName = Resources.PrintAdvancedSettingsControl_PostPrintOptionPerforationCutAfterSetting;
                    this.LocalizedOptionDescription = Resources.PrintAdvancedSettingsControl_PostPrintOptionPerfCutterCutAfterSettingDesc;
                    break;

                // PERF_AND_CUT_AFTER_SETTING and PERF_CUT_AND_CUT_AFTER_SETTING show identical
                // text.
                case PostPrintOptionTags.PERF_AND_CUT_AFTER_SETTING:
                    this.LocalizedOptionName = Resources.PrintAdvancedSettingsControl_PostPrintOptionPerforationCutAndFullCutAfterSetting;
                    this.LocalizedOptionDescription = Resources.PrintAdvancedSettingsControl_PostPrintOptionPerforationCutAndFullCutAfterSettingDesc;
                    break;
                case PostPrintOptionTags.PERF_CUT_AND_CUT_AFTER_SETTING:
                    this.LocalizedOptionName = Resources.PrintAdvancedSettingsControl_PostPrintOptionPerforationCutAndFullCutAfterSetting;
                    this.LocalizedOptionDescription = Resources.PrintAdvancedSettingsControl_PostPrintOptionPerforationCutAndFullCutAfterSettingDesc;
                    break;

                // A tag with no case gets empty strings rather than null. The tag itself is still
                // stored.
                default:
                    this.LocalizedOptionDescription = string.Empty;
                    this.LocalizedOptionName = string.Empty;
                    break;
            }
        }

        #region INotifyPropertyChanged log

        /// <summary>
        /// This event must be declared because object raises this event when some of
        /// its properties are changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged event if it is not null.
        /// </summary>
        /// <param name="propName">Name of changed property</param>
        protected void NotifyPropertyChanged([CallerMemberName] string propName = null)
        {
            // The setters pass their names explicitly. CallerMemberName fills in the caller's name
            // only when the argument is left out.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        #endregion
    }
}
