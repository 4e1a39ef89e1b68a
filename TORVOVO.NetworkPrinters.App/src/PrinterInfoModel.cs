/*
 * Holds one printer row for data binding: identity values fixed in the constructor, firmware and
 * label-library version captions filled by SetPrinterUpgradeInfo, and visibility flags and
 * captions that SetUpdateFwUiToolState switches as a firmware update moves through its states.
 * Each mutable property raises PropertyChanged only when its stored value changes, so repeated
 * assignment during a refresh causes no extra view updates. Several visibility getters are ANDed
 * with IsFirmwareUpgradable, so a printer that cannot be upgraded shows none of those controls
 * whatever state is applied. PrinterDpi and EncodeRfidDataSupported carry capability data that
 * ToAppStoreContext passes to PrinterAppStoreMapper.
 */
using System;
using TORVOVO.Core;
using TORVOVO.NetworkPrinters.App.Properties;
using PrintEngine.Printing;
using Prism.Mvvm;

namespace TORVOVO.NetworkPrinters.App
{
	/// <summary>
	/// Uses Prism's BindableBase only for RaisePropertyChanged; each setter does its own equality
	/// check instead of calling SetProperty.
	/// </summary>
	public class PrinterInfoModel : BindableBase
    {
        // Update Firmware
        private bool _isUpdateFwAvailableImageVisible = true;
        /// <summary>
        /// The starting values describe an idle row that offers an update: the Update button and
        /// the available image are on, and the reboot and up-to-date images are off.
        /// </summary>
        private bool _isUpdateFwRebootImageVisible = false;
        private bool _isFirmwareUpToDateImageVisible = false;
        private bool _isUpdateFwButtonVisible = true;

        //Update Fonts and Barcodes
        private bool _isUpdateFbButtonVisible = true;
        /// <summary>
        /// The font-and-barcode progress and reboot indicators start hidden, while the button field
        /// starts true; its getter still requires IsFirmwareUpgradable.
        /// </summary>
        private bool _isUpdateFbProgressVisible = false;
        private bool _isUpdateFbRebootVisible = false;

        //Failure
        private bool _isUpdateFwFailed = false;
        private bool _isUpdateFBFailed = false;
        private string _progressText;
        /// <summary>
        /// Captions default to localized resource strings and can be replaced through their
        /// setters.
        /// </summary>
        private string _updateButtonText = Resources.PrintersGrid_UpdateButton;
        private string _moreActionsButtonText = Resources.PrintersGrid_MoreActions;

        //Status Check
        private string _statusCheckButtonText = Resources.PrintersGrid_StatusCheck;
        private bool _statusCheckButtonVisible = false;

        //Fw Version/date
        private string _fwInfoText = Resources.PrintersGrid_FirmwareVersion + " " + Resources.VersionUnknown;
        private string _fwInfoDate = Resources.PrintersGrid_Updated + " " + Resources.VersionUnknown;

        //Label Library Version/date
        private string _ybInfoText = Resources.PrintersGrid_LabelLibrary + ": " + Resources.VersionUnknown;
        private string _ybInfoDate = Resources.PrintersGrid_Updated + " " + Resources.VersionUnknown;
	    private bool _onlySupportsLabelLibraryUpgrades;
	    private bool _onlySupportsFirmwareUpgrades;
	    private bool _showInfoColumnData;
	    private bool _forceShowUpdateArrow;
	    private string _printerDisplayName;
	    private int _printerDpi;
	    private bool? _encodeRfidDataSupported;

		/// <summary>
		/// Printer internal name/machine name, usually matches exactly how the PIDL file, and does not include data,
		/// for example: for a printer with Ethernet port the name would be BM-H2P, and would not include yet what bins
		/// are on the printer.
		/// </summary>
		public string PrinterName { get; private set; }

		/// <summary>
		/// name of the printer driver, usually a unique descriptive name or string identifier.
		/// </summary>
		public string DriverName { get; private set; }

		/// <summary>
		/// Human friendly display name, which may be based off current data DNA and may end colon separated media part number or simple bin identifier,
		/// for example: BM-H2P:DNA-WIRE or BM-H2P:1
		/// </summary>
		public string PrinterDisplayName
        {
            get { return _printerDisplayName; }
            set
		    {
		        // This equality guard means assigning the current value raises no PropertyChanged;
		        // the same pattern repeats in the setters below.
		        if (_printerDisplayName == value)
		            return;
		        _printerDisplayName = value;
		        RaisePropertyChanged(nameof(PrinterDisplayName));
            }
        }
		
		/// <summary>
		/// Not meant to contain user provided nick names or description, who is to say what that might have been for given printer.
		/// </summary>
		public string HostNameOrIpAddress { get; private set; }

		/// <summary>
		/// Image data as an array of bytes. The format is expected to be PNG, but should be adequate data input for
		/// UI constructs to rasterize.
		/// </summary>
		public byte[] ImageData { get; private set; }

		/// <summary>
		/// True will be determined when printer is based on deprecated mechanisms that don't guarantee unique printer names,
		/// this is due to manual port entry.
		/// </summary>
		public bool IsManual { get; private set; }

		/// <summary>
		/// Serial Number
		/// </summary>
		public string SerialNumber { get; internal set; }

		/// <summary>
		/// Printer reported that its direct printing. This is what drives the option to set IP instead of
		/// automatically determined settings.
		/// </summary>
		public bool IsDirectPrinter { get; }

		/// <summary>
		/// Plain auto-property with no change notification; the gated visibility getters below read
		/// it each time they are evaluated.
		/// </summary>
		public bool IsFirmwareUpgradable { get; set; }

		public bool IsOnline { get; set; }

		public bool IsUpdateFwAvailableImageVisible
        {
            // The stored flag is ANDed with IsFirmwareUpgradable, so Initial_UpdateAvailable sets
            // the field to true, yet a non-upgradable printer still reports false here.
            get { return _isUpdateFwAvailableImageVisible && IsFirmwareUpgradable; }
            set
		    {
		        // The guard compares the stored field, not the gated result, so the field is still
		        // written while IsFirmwareUpgradable is false.
		        if(_isUpdateFwAvailableImageVisible == value)
		            return;
		        _isUpdateFwAvailableImageVisible = value;
		        RaisePropertyChanged(nameof(IsUpdateFwAvailableImageVisible));
            }
        }

        public bool IsUpdateFwRebootImageVisible
        {
            get { return _isUpdateFwRebootImageVisible; }
            set
		    {
		        if (_isUpdateFwRebootImageVisible == value)
		            return;
		        _isUpdateFwRebootImageVisible = value;
		        RaisePropertyChanged(nameof(IsUpdateFwRebootImageVisible));
            }
        }

        public bool IsFirmwareUpToDateImageVisible
        {
            get { return _isFirmwareUpToDateImageVisible; }
            set
		    {
		        if (_isFirmwareUpToDateImageVisible == value)
		            return;
		        _isFirmwareUpToDateImageVisible = value;
		        RaisePropertyChanged(nameof(IsFirmwareUpToDateImageVisible));
            }
        }

        public bool IsUpdateFwButtonVisible
        {
            // This getter is gated the same way as above, and the raw field also drives
            // IsMoreActionsButtonVisible.
            get { return _isUpdateFwButtonVisible && IsFirmwareUpgradable; }
            set
		    {
		        if (_isUpdateFwButtonVisible == value)
		            return;
		        _isUpdateFwButtonVisible = value;
		        RaisePropertyChanged(nameof(IsUpdateFwButtonVisible));
                // IsMoreActionsButtonVisible is computed from the same field, so its notification
                // is raised here as well.
                RaisePropertyChanged(nameof(IsMoreActionsButtonVisible));
            }
        }

        /// <summary>
        /// This is the complement of the raw Update-button field when the printer is upgradable:
        /// with the field true, Update shows and More Actions hides, and with it false the reverse;
        /// if IsFirmwareUpgradable is false, both are hidden.
        /// </summary>
        public bool IsMoreActionsButtonVisible => !_isUpdateFwButtonVisible && IsFirmwareUpgradable;

        public bool IsUpdateFbButtonVisible
        {
            // This getter is gated like the firmware button; SetUpdateFwUiToolState does not touch
            // the font-and-barcode flags.
            get { return _isUpdateFbButtonVisible && IsFirmwareUpgradable; }
            set
		    {
		        if (_isUpdateFbButtonVisible == value)
		            return;
		        _isUpdateFbButtonVisible = value;
		        RaisePropertyChanged(nameof(IsUpdateFbButtonVisible));
            }
        }

        public bool IsUpdateFbProgressVisible
        {
            get { return _isUpdateFbProgressVisible; }
            set
		    {
		        if (_isUpdateFbProgressVisible == value)
		            return;
		        _isUpdateFbProgressVisible = value;
		        RaisePropertyChanged(nameof(IsUpdateFbProgressVisible));
            }
        }

        public bool IsUpdateFbRebootVisible
        {
            get { return _isUpdateFbRebootVisible; }
            set
		    {
		        if (_isUpdateFbRebootVisible == value)
		            return;
		        _isUpdateFbRebootVisible = value;
		        RaisePropertyChanged(nameof(IsUpdateFbRebootVisible));
            }
        }

        public bool IsUpdateFwFailed
        {
            get { return _isUpdateFwFailed; }
            set
		    {
		        if (_isUpdateFwFailed == value)
		            return;
		        _isUpdateFwFailed = value;
		        RaisePropertyChanged(nameof(IsUpdateFwFailed));
            }
        }

        public bool IsUpdateFBFailed
        {
            get { return _isUpdateFBFailed; }
            set
		    {
		        if (_isUpdateFBFailed == value)
		            return;
		        _isUpdateFBFailed = value;
		        RaisePropertyChanged(nameof(IsUpdateFBFailed));
            }
        }

        public string ProgressText
        {
            get { return _progressText; }
            set
		    {
		        if (_progressText == value)
		            return;
		        _progressText = value;
		        RaisePropertyChanged(nameof(ProgressText));
            }
        }

        public string UpdateButtonText
        {
            get { return _updateButtonText; }
            set
		    {
		        if (_updateButtonText == value)
		            return;
		        _updateButtonText = value;
		        RaisePropertyChanged(nameof(UpdateButtonText));
            }
        }

        public string MoreActionsButtonText
        {
            get { return _moreActionsButtonText; }
            set
		    {
		        if (_moreActionsButtonText == value)
		            return;
		        _moreActionsButtonText = value;
		        RaisePropertyChanged(nameof(MoreActionsButtonText));
            }
        }

        public string StatusCheckButtonText
        {
            get { return _statusCheckButtonText; }
            set
		    {
		        if (_statusCheckButtonText == value)
		            return;
		        _statusCheckButtonText = value;
		        RaisePropertyChanged(nameof(StatusCheckButtonText));
            }
        }

        public bool StatusCheckButtonVisible
        {
            // This getter is also gated by IsFirmwareUpgradable, so states that turn Status Check
            // on have no visible effect for a non-upgradable printer.
            get { return _statusCheckButtonVisible && IsFirmwareUpgradable; }
            set
		    {
		        if (_statusCheckButtonVisible == value)
		            return;
		        _statusCheckButtonVisible = value;
		        RaisePropertyChanged(nameof(StatusCheckButtonVisible));
            }
        }

        public string FwInfoText
        {
            get 
            { 
                return _fwInfoText; 
            }
            set
            {
                // The early exit compares against the composed caption, so passing the same
                // version twice raises nothing. For "0.0", the stored text is the unknown caption,
                // which never equals the prefix plus "0.0", so each "0.0" assignment raises the
                // notification again.
                if (_fwInfoText == Resources.PrintersGrid_FirmwareVersion + " " + value) return;
                // A version of "0.0" is shown as unknown: it yields the firmware prefix followed
                // by the VersionUnknown text instead of a literal zero version.
                if (string.Equals(value, "0.0"))
                {
                    _fwInfoText = Resources.PrintersGrid_FirmwareVersion + " " + Resources.VersionUnknown;
                }
                else
                {
                    _fwInfoText = Resources.PrintersGrid_FirmwareVersion + " " + value;
                }
                RaisePropertyChanged(nameof(FwInfoText));
            }
        }

        public string FwInfoDate
        {
            get { return _fwInfoDate; }
            set
            {
                // Dates get no unknown substitution: the value is appended as given after the
                // Updated prefix, and a null value leaves only the prefix and a space.
                if (_fwInfoDate == Resources.PrintersGrid_Updated + " " + value) return;
                _fwInfoDate = Resources.PrintersGrid_Updated + " " + value;
                RaisePropertyChanged(nameof(FwInfoDate));
            }
        }

        public string YbInfoText
        {
            get { return _ybInfoText; }
            set
            {
                // Mirrors FwInfoText but uses a colon separator, matching the field's initial
                // caption; "0.0" again becomes the unknown text.
                if (_ybInfoText == Resources.PrintersGrid_LabelLibrary + ": " + value) return;
                if (string.Equals(value, "0.0"))
                {
                    _ybInfoText = Resources.PrintersGrid_LabelLibrary + ": " + Resources.VersionUnknown;
                }
                else
                {
                    _ybInfoText = Resources.PrintersGrid_LabelLibrary + ": " + value;
                }

                RaisePropertyChanged(nameof(YbInfoText));
            }
        }

        public string YbInfoDate
        {
            get { return _ybInfoDate; }
            set
            {
                if (_ybInfoDate == Resources.PrintersGrid_Updated + " " + value) return;
                _ybInfoDate = Resources.PrintersGrid_Updated + " " + value;
                RaisePropertyChanged(nameof(YbInfoDate));
            }
        }

	    public bool OnlySupportsLabelLibraryUpgrades
	    {
	        get { return _onlySupportsLabelLibraryUpgrades; }
	        set
	        {
	            if (_onlySupportsLabelLibraryUpgrades == value)
	                return;
	            _onlySupportsLabelLibraryUpgrades = value;
	            RaisePropertyChanged(nameof(OnlySupportsLabelLibraryUpgrades));
	        }
	    }

	    public bool OnlySupportsFirmwareUpgrades
	    {
	        get { return _onlySupportsFirmwareUpgrades; }
	        set
	        {
	            if (_onlySupportsFirmwareUpgrades == value)
	                return;
	            _onlySupportsFirmwareUpgrades = value;
	            RaisePropertyChanged(nameof(OnlySupportsFirmwareUpgrades));
	        }
	    }

	    public bool ShowInfoColumnData
	    {
	        get { return _showInfoColumnData; }
	        set
	        {
	            if (_showInfoColumnData == value)
	                return;
	            _showInfoColumnData = value;
	            RaisePropertyChanged(nameof(ShowInfoColumnData));
	        }
	    }

	    public bool ForceShowUpdateArrow
	    {
	        get { return _forceShowUpdateArrow; }
	        set
	        {
	            if (_forceShowUpdateArrow == value)
	                return;
	            _forceShowUpdateArrow = value;
	            RaisePropertyChanged(nameof(ForceShowUpdateArrow));
	        }
	    }

	    /// <summary>
	    /// Set without change notification and read by ToAppStoreContext. For i5311 drivers, the
	    /// mapper picks the 600-DPI alias only for 600, and any other value, including the default
	    /// 0, gives the 300-DPI alias.
	    /// </summary>
	    public int PrinterDpi { get => _printerDpi;
		    set
		    {
			    if (_printerDpi == value)
				    return;
			    _printerDpi = value;
		    }
	    }

		/// <summary>
		/// Gets or sets a value indicating whether the printer supports RFID data encoding.
		/// Used to determine if this printer should use the Falcon RFID printer alias (i7500_FALCON)
		/// instead of the yellow brick alias (i7500-300600).
		/// </summary>
		public bool? EncodeRfidDataSupported
	    {
		    get => _encodeRfidDataSupported;
		    set
		    {
			    // In this nullable comparison, null equals null, so a repeated null skips the
			    // write. No notification is raised; the mapper reads the value with
			    // GetValueOrDefault, so null behaves as false.
			    if (_encodeRfidDataSupported == value)
				    return;
			    _encodeRfidDataSupported = value;
		    }
	    }

	    /// <summary>
	    /// Identity values are set here and can only be changed privately afterwards, except
	    /// SerialNumber, which is internally settable, and IsDirectPrinter, which is get-only.
	    /// </summary>
	    public PrinterInfoModel(string printerName, string driverName, string printerDisplayName,
			string hostName, byte[] imageData, bool isManual, 
			string serialNumber, bool isDirectPrinter, bool isFirmwareUpgradable = false,
			PrinterFirmwareInfo printerFirmwareInfo = null, bool isOnline = true, bool forceShowUpdateArrow = false)
		{
			PrinterName = printerName;
			DriverName = driverName;
			PrinterDisplayName = printerDisplayName;
			HostNameOrIpAddress = hostName;
			ImageData = imageData;
			IsManual = isManual;
			SerialNumber = serialNumber;
			IsDirectPrinter = isDirectPrinter;
		    // The default is false, so a caller that omits this argument gets a row whose gated
		    // controls all stay hidden.
		    IsFirmwareUpgradable = isFirmwareUpgradable;
		    IsOnline = isOnline;
		    // The info column is hidden only for drivers that IsSyranexBMP61Printer matches.
		    ShowInfoColumnData = !PrintEngine.Printing.Common.IsSyranexBMP61Printer(DriverName);
		    ForceShowUpdateArrow = forceShowUpdateArrow;
			// Runs last, so a null firmware info leaves the unknown placeholders from the field
			// initializers in place.
			SetPrinterUpgradeInfo(printerFirmwareInfo);
		}

        public void SetPrinterUpgradeInfo(PrinterFirmwareInfo printerFirmwareInfo)
	    {
		    // A null argument changes nothing, so calling this with null keeps the previously
		    // shown versions and capabilities.
		    if (printerFirmwareInfo != null)
		    {
			    // Assignments go through the setters, so a version of "0.0" becomes the unknown
			    // caption, and only values that differ raise PropertyChanged.
			    FwInfoText = printerFirmwareInfo.FirmwareVersionNumber;
			    FwInfoDate = printerFirmwareInfo.FirmwareUpgradeDate;
			    YbInfoText = printerFirmwareInfo.LabelLibraryVersionNumber;
			    YbInfoDate = printerFirmwareInfo.LabelLibraryUpgradeDate;
			    OnlySupportsLabelLibraryUpgrades = printerFirmwareInfo.CanUpdateOnlyLabelLibrary;
			    OnlySupportsFirmwareUpgrades = printerFirmwareInfo.CanUpdateOnlyFirmware;
			    // Populate printer DPI and RFID capability for app store mapping
			    PrinterDpi = printerFirmwareInfo.PrinterDpi;
			    EncodeRfidDataSupported = printerFirmwareInfo.EncodeRfidDataSupported;
		    }
	    }

        /// <summary>
        /// Sets the UI elements depending on the state
        /// </summary>
        /// <param name="state"></param>
        public void SetUpdateFwUiToolState(UiToolState state)
        {
            // Only the listed states change anything; any other value goes straight to the final
            // notification. Each case sets only some flags, so a flag a case leaves alone keeps
            // its value from the previous state; for example, Downloading does not clear
            // IsFirmwareUpToDateImageVisible.
            switch (state)
            {
                case UiToolState.Initial_UpdateNotAvailable:
                    // When no update is offered, the Update button is hidden and Status Check is
                    // offered instead.
                    IsUpdateFwButtonVisible = false;
                    StatusCheckButtonVisible = true;
                    IsUpdateFwAvailableImageVisible = false;
                    IsUpdateFwRebootImageVisible = false;
                    IsFirmwareUpToDateImageVisible = false;
                    break;
                case UiToolState.Initial_UpdateAvailable:
                    IsUpdateFwButtonVisible = true;
                    StatusCheckButtonVisible = false;
                    IsUpdateFwAvailableImageVisible = true;
                    IsUpdateFwRebootImageVisible = false;
                    IsFirmwareUpToDateImageVisible = false;
                    break;
                case UiToolState.Downloading:
                    // Downloading and Installing differ only in the progress caption; both hide
                    // the update controls and Status Check.
                    ProgressText = Resources.Downloading_Ellipses;
                    IsUpdateFwButtonVisible = false;
                    IsUpdateFwAvailableImageVisible = false;
                    IsUpdateFwRebootImageVisible = false;
                    StatusCheckButtonVisible = false;
                    break;
                case UiToolState.Installing:
                    ProgressText = Resources.Installing_Ellipses;
                    IsUpdateFwButtonVisible = false;
                    IsUpdateFwAvailableImageVisible = false;
                    IsUpdateFwRebootImageVisible = false;
                    StatusCheckButtonVisible = false;
                    break;
                case UiToolState.Rebooting:
                    IsUpdateFwButtonVisible = false;
                    IsUpdateFwAvailableImageVisible = false;
                    IsUpdateFwRebootImageVisible = true;
                    StatusCheckButtonVisible = true;
                    IsUpdateFwAvailableImageVisible = false;
                    IsUpdateFwRebootImageVisible = true;
                    IsFirmwareUpToDateImageVisible = false;
                    break;
                case UiToolState.Failed:
                    // Failed sets the caption and the failure flag and turns Status Check on, but
                    // leaves the other visibility flags as the previous state set them.
                    ProgressText = Resources.Failed_Ellipses;
                    IsUpdateFwFailed = true;
                   
                    StatusCheckButtonVisible = true;

                    break;
                case UiToolState.FirmwareUpToDate:
                    // Matches Initial_UpdateNotAvailable except that the up-to-date image is
                    // shown.
                    StatusCheckButtonVisible = true;
                    IsUpdateFwButtonVisible = false;
                    IsUpdateFwAvailableImageVisible = false;
                    IsUpdateFwRebootImageVisible = false;
                    IsFirmwareUpToDateImageVisible = true;
                    break;
            }

            // This notification uses the name "PrinterInfoModel", which matches none of this
            // class's properties; listeners keyed on property names depend on the per-setter
            // notifications raised above.
            RaisePropertyChanged("PrinterInfoModel");
        }
    }
}
