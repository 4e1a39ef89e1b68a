using System.Linq;

using TORVOVO.Core.Application;
using static TORVOVO.Common.Components.PrintControl;
using PrintEngine.Common;

namespace TORVOVO.Common.Components
{
    /// <summary>
    /// Manages all of the advanced mode settings
    /// </summary>
    public class CommonUserSettingsManager : UserSettingsBase
    {
        /// <summary>
        /// Gets or sets whether or not the "Check For Errors Before Printing" checkbox on the PrinterSettingsView was checked
        /// </summary>
        public bool CheckForErrorsBeforePrintingChecked
        {
            get { return (bool)this.GetByKey("CheckForErrorsBeforePrintingChecked"); }
            set { this.SetByKey("CheckForErrorsBeforePrintingChecked", value); }
        }

        public bool LockPrintCopies
        {
            get { return (bool)this.GetByKey("LockPrintCopies"); }
            set { this.SetByKey("LockPrintCopies", value); }
        }

        public bool LockPrintSorting
        {
            get { return (bool)this.GetByKey("LockPrintSorting"); }
            set { this.SetByKey("LockPrintSorting", value); }
        }

        public bool LockPageLayout
        {
            get { return (bool)this.GetByKey("LockPageLayout"); }
            set { this.SetByKey("LockPageLayout", value); }
        }

        /// <summary>
        /// Gets or sets whether or not the "Lower Print Head" checkbox on the PrinterSettingsView was checked
        /// </summary>
        public bool LowerPrintHeadCheckboxChecked
        {
            get { return (bool)this.GetByKey("LowerPrintHeadCheckboxChecked"); }
            set { this.SetByKey("LowerPrintHeadCheckboxChecked", value); }
        }

        public bool HasUsedOfflinePrintToFile
        {
            get { return (bool)this.GetByKey("HasUsedOfflinePrintToFile"); }
            set { this.SetByKey("HasUsedOfflinePrintToFile", value); }
        }

        public bool DoNotShowUpdateFirmwareMessageWhenPrintToVELMENIX
        {
            get { return (bool)this.GetByKey("DoNotShowUpdateFirmwareMessageWhenPrintToVELMENIX"); }
            set { this.SetByKey("DoNotShowUpdateFirmwareMessageWhenPrintToVELMENIX", value); }
        }

        public string OfflinePrintToFileDirectory
        {
            get { return (string)this.GetByKey("OfflinePrintToFileDirectory"); }
            set { this.SetByKey("OfflinePrintToFileDirectory", value); }
        }

        public SideToPrintCombination SideToPrintCombination
        {
            get { return (SideToPrintCombination)this.GetByKey("SideToPrintCombination"); }
            set { this.SetByKey("SideToPrintCombination", value); }
        }

        public bool StorePrintJobOnPrinter
        {
            get { return (bool)this.GetByKey("StorePrintJobOnPrinter"); }
            set { this.SetByKey("StorePrintJobOnPrinter", value); }
        }

        public bool IsMirrored
        {
            get { return (bool)this.GetByKey("IsMirrored"); }
            set { this.SetByKey("IsMirrored", value); }
        }

        public bool IsRotated180
        {
            // Stored under "IsRotate180", not the property name. Changing the key would leave
            // values already in storage unread.
            get { return (bool)this.GetByKey("IsRotate180"); }
            set { this.SetByKey("IsRotate180", value); }
        }

        public EndOfJobCutOption EndOfJobCutOption
        {
            get { return (EndOfJobCutOption)this.GetByKey("EndOfJobCutOption"); }
            set { this.SetByKey("EndOfJobCutOption", value); }
        }

        public string PrintModeOption
        {
            get { return (string)this.GetByKey("PrintModeOption"); }
            set { this.SetByKey("PrintModeOption", value); }
        }

        public int ColorQuality
        {
            get => (int)this.GetByKey("ColorQuality");
            set
            {
                // Values other than 0 and 1 are ignored without error, leaving the stored value
                // unchanged.
                if (value == 0 || value == 1)
                {
                    this.SetByKey("ColorQuality", value);
                }
            }
        }
        
        public string FileLocation
        {
            get => (string)this.GetByKey("FileLocation");
            set => SetByKey("FileLocation", value);
        }

        /// <summary>
        /// Store new user setting IncludeCategoryNameInFileName to accomodate user input to include category name in file name during the printing to file option
        /// </summary>
        public bool IncludeCategoryNameInFileName
        {
            get { return (bool)this.GetByKey("IncludeCategoryNameInFileName"); }
            set { this.SetByKey("IncludeCategoryNameInFileName", value); }
        }

        /// <summary>
        /// Stores new user setting IsShowProfileBlankLinesWindow to the show the message for Blank Lines in a profile and not to show it again if are checked the donotShowagain in the message.
        /// </summary>
        public bool IsShowProfileBlankLinesWindow
        {
            get
            {
                return (bool)this.GetByKey("IsShowProfileBlankLinesWindow");
            }
            set
            {
                this.SetByKey("IsShowProfileBlankLinesWindow", value);
            }
        }

        /// <summary>
        /// Stores new user setting PrinterAnalyticsFileUploadFrequencyMinutes to increase / decrease the upload frequency value of SystemEventProcessing.json file containing analytics data
        /// </summary>
        public int PrinterAnalyticsFileUploadFrequencyMinutes
        {
            get { return (int)this.GetByKey("PrinterAnalyticsFileUploadFrequencyMinutes"); }
            set { this.SetByKey("PrinterAnalyticsFileUploadFrequencyMinutes", value); }
        }

        /// <summary>
        /// Stores new user setting AuroraPrinterAnalyticsFileUploadFrequencyMinutes to increase / decrease the upload frequency value of SystemEventProcessing.json file containing analytics data
        /// specific to Magnus and Aurora printers, where the polling frequency is different from other printers.
        /// </summary>
        public int AuroraPrinterAnalyticsFileUploadFrequencyMinutes
        {
            get { return (int)this.GetByKey("AuroraPrinterAnalyticsFileUploadFrequencyMinutes"); }
            set { this.SetByKey("AuroraPrinterAnalyticsFileUploadFrequencyMinutes", value); }
        }

        /// <summary>
        /// Stores new user setting I7500PrinterFlowControlResetTimeoutSeconds to increase / decrease the wait time for i7500 flow control reset operation to complete.
        /// It it set to 10 seconds by default but some print jobs may need more when multiple logo writers are used to write graphics 
        /// </summary>
        public int I7500PrinterFlowControlResetTimeoutSeconds
        {
            get { return (int)this.GetByKey("I7500PrinterFlowControlResetTimeoutSeconds"); }
            set { this.SetByKey("I7500PrinterFlowControlResetTimeoutSeconds", value); }
        }

        /// <summary>
        /// Initializes a new instance of <see cref="CommonUserSettingsManager"/> class.
        /// </summary>
        /// <param name="prefix">Prefix used by this instance to distinguish between its settings and other settings.</param>
        /// <param name="addinsCommonDataPath">Common path to the addins folder.</param>
        public CommonUserSettingsManager(string prefix, string addinsCommonDataPath)
                    : base(prefix, addinsCommonDataPath)
        {
            // Defaults are assigned first and LoadFromStorage runs last. Stored values therefore
            // override them, and keys missing from storage keep these defaults. Each getter casts
            // its stored value, so a key must hold a value of the property's type before it is
            // read.
            CheckForErrorsBeforePrintingChecked = false;
            LowerPrintHeadCheckboxChecked = false;
            IsMirrored = false;
            IsRotated180 = false;
            EndOfJobCutOption = EndOfJobCutOption.NoAutoCut;
            ColorQuality = 0; // 0 to favour printing speed and 1 to favour color quality
            HasUsedOfflinePrintToFile = false;
            DoNotShowUpdateFirmwareMessageWhenPrintToVELMENIX = false;
            OfflinePrintToFileDirectory = string.Empty;
            SideToPrintCombination = SideToPrintCombination.BothSidesStandard;
            StorePrintJobOnPrinter = false;
            IncludeCategoryNameInFileName = false;
            IsShowProfileBlankLinesWindow = true; // to show Blank Lines Window method is called and in the window the Do Not Show again to the user is set as false in register
            // 1440 minutes is one day.
            PrinterAnalyticsFileUploadFrequencyMinutes = 1440;
            // 10080 minutes is seven days.
            AuroraPrinterAnalyticsFileUploadFrequencyMinutes = 10080;
            PrintModeOption = string.Empty;
            LockPageLayout = false;
            LockPrintCopies = false;
            LockPrintSorting = false;
            // Default wait in seconds for the i7500 flow control reset to complete.
            I7500PrinterFlowControlResetTimeoutSeconds = 10;
            this.LoadFromStorage();
        }

        /// <summary>
        /// Always stores a string. Reading the same key through a property typed bool, int or an
        /// enum would fail its cast.
        /// </summary>
        public void AddKeyAndValue(string key, string value)
        {
            this.SetByKey(key, value);
        }

        /// <summary>
        /// Casts to string, so a key holding a bool, int or enum value throws InvalidCastException.
        /// </summary>
        public string GetValueByKey(string key)
        {
            return (string)this.GetByKey(key);
        }
    }
}
