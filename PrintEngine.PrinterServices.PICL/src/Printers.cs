/*
 * Defines the concrete printer types, each made by closing piclPrinter over one bidirectional info
 * type, which selects how label part data is derived for that model. Three of them, M811JPrinter,
 * I3311Printer and I4311Printer, also implement IUpgradablePrinter and INotifyPropertyChanged with
 * the same pattern. Their settable properties raise PropertyChanged only when the value actually
 * changes. Version and DPI readings are fetched through PiclPrinterUpgradeHelper from
 * BidirectionalInfo on every read. Upgrades go through a fresh helper that receives the printer's
 * driver name constant and firmware filter. The three differ only in the label library file filter
 * and the driver name passed on upgrade.
 */
using PrintEngine.Logging;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using ME.MonitoringEngineShared.Commands;
using PrintEngine.LabelPartsDB;

namespace PrintEngine.PrinterServices.PICL
{
	#region allprinters's definitions

    /// <summary>
    /// Adds nothing to piclPrinter; the type argument alone selects the bidirectional info type
    /// used for this printer.
    /// </summary>
    public class a5500Printer : piclPrinter<A5500BidirectionalInfo>
    { }

    public class a6200Printer : piclPrinter<A6200BidirectionalInfo>
    { }

    public class a6500Printer : piclPrinter<A6500BidirectionalInfo>
    { }

    /// <summary>
    /// I5300BidirectionalInfo runs the rotation adjustment each time label part info is created.
    /// </summary>
    public class i5300Printer : piclPrinter<I5300BidirectionalInfo>
    { }

	/// <summary>
	/// Upgradable variant. Its property setters notify listeners, and its version and DPI
	/// properties query the printer through BidirectionalInfo.
	/// </summary>
	public class M811JPrinter : piclPrinter<M811JBidirectionalInfo>, IUpgradablePrinter, INotifyPropertyChanged
	{
		/// <summary>
		/// The setters run here and raise PropertyChanged, but no handler can be attached yet, so
		/// the events reach nobody.
		/// </summary>
		public M811JPrinter()
		{
			// Pipe-separated pairs, each a display text followed by a wildcard pattern.
			FWUpgradeFileType = "(*.SWU)|*.SWU|All files(*.*)|*.*";
			// PLL pattern here, where the other two upgradable printers use ZIP.
			YBUpgradeFileType = "(*.PLL)|*.PLL|All files (*.*)|*.*";
		}
		#region Implementation of INotifyPropertyChanged
		private string _printerName;
		/// <summary>Updates the printer name.</summary>
		public string PrinterName
		{
			get { return _printerName; }

			set
			{
				// String inequality compares text, so assigning equal text, or null over null,
				// raises no event.
				if (_printerName != value)
				{
					_printerName = value;
					OnPropertyChanged("PrinterName");
				}
			}
		}

		private string _location;
		/// <summary>Updates the printer location.</summary>
		public string Location
		{
			get { return _location; }

			set
			{
				// Same change check as PrinterName; equal text leaves the field and listeners
				// untouched.
				if (_location != value)
				{
					_location = value;
					OnPropertyChanged("Location");

				}
			}
		}

		/// <inheritdoc cref="IUpgradablePrinter"/>
		public string LastError { get; set; }

		/// <inheritdoc cref="IUpgradablePrinter"/>
		public void SendUpgradePackage(string upgradePackage, UpgradeTypeEnum upgradeTypeEnum, bool isBcsUsbPrinter)
		{
			// A new helper is made for each call, so no helper state carries over between
			// upgrades.
			var helper = new PiclPrinterUpgradeHelper();
			// The firmware filter is passed whatever upgradeTypeEnum is; M811JDriverName
			// identifies the driver to the helper.
			helper.SendUpgradeToPrinter(upgradePackage, upgradeTypeEnum, M811JDriverName, Name, FWUpgradeFileType, BidirectionalInfo, isBcsUsbPrinter);
		}

		public event PropertyChangedEventHandler PropertyChanged;
		private void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			// With no subscribers, nothing is raised.
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}

		}
		#endregion

		/// <summary>
		/// Reads the firmware version from the printer.
		/// </summary>
		public string FirmwareVersion
		{
			get
			{
				// Queried on every read and never cached; true selects the firmware version.
				return PiclPrinterUpgradeHelper.QueryVersions(BidirectionalInfo, true);
			}
		}

		/// <summary>
		/// Reads the label library version from the printer.
		/// </summary>
		public string LabelLibraryVersion
		{
			get
			{
				// false selects the label library version, read fresh each time.
				return PiclPrinterUpgradeHelper.QueryVersions(BidirectionalInfo, false);
			}
		}

		private string _fwUpgradeFileType;

		public string FWUpgradeFileType
		{
			get
			{
				return _fwUpgradeFileType;
			}
			set
			{
				// The event is raised only when the filter text changes.
				if (_fwUpgradeFileType != value)
				{
					_fwUpgradeFileType = value;
					OnPropertyChanged("FWUpgradeFileType");
				}
			}
		}

		/// <summary>
		/// Backing field for YBUpgradeFileType.
		/// </summary>
		private string _fbUpgradeFileType;
		public string YBUpgradeFileType
		{
			get
			{
				return _fbUpgradeFileType;
			}
			set
			{
				if (_fbUpgradeFileType != value)
				{
					_fbUpgradeFileType = value;
					OnPropertyChanged("YBUpgradeFileType");
				}
			}
		}

		private string _serialNumber;
		/// <summary>                            
		/// Updates the serial number.             
		/// </summary>                           
		public string SerialNumber
		{
			get
			{
				return _serialNumber;
			}

			set
			{
				// Same change check as the other setters; equal values raise no event.
				if (_serialNumber != value)
				{
					_serialNumber = value;
					OnPropertyChanged("SerialNumber");
				}
			}
		}

		/// <inheritdoc cref="IPrinter.PrinterDpi"/>
		public int PrinterDpi
		{
			// Read from the printer on every access, not stored.
			get { return PiclPrinterUpgradeHelper.QueryDpi(BidirectionalInfo); }
		}

		/// <inheritdoc cref="IUpgradablePrinter"/>
		public bool IsOnlyAbleToUpdateLabelLibrary()
		{
			// Both restriction checks return false, so neither upgrade kind is excluded.
			return false;
		}

		/// <inheritdoc cref="IUpgradablePrinter"/>
		public bool IsOnlyAbleToUpdateFirmware()
		{
			return false;
		}
	}

    /// <summary>
    /// C130Printer and I3110Printer add nothing beyond their bidirectional info type.
    /// </summary>
    public class C130Printer : piclPrinter<C130BidirectionalInfo>
    { }

    public class I3110Printer : piclPrinter<I3110BidirectionalInfo>
    { }

    /// <summary>
    /// I3311 printer implementation
    /// </summary>
    public class I3311Printer : piclPrinter<I3311BidirectionalInfo>, IUpgradablePrinter, INotifyPropertyChanged
    {
        /// <summary>
        /// Same setup as M811JPrinter except for the label library filter; no listener exists yet,
        /// so these notifications go nowhere.
        /// </summary>
        public I3311Printer()
        {
            FWUpgradeFileType = "(*.SWU)|*.SWU|All files(*.*)|*.*";
            // ZIP pattern for the label library file, as in I4311Printer.
            YBUpgradeFileType = "(*.ZIP)|*.ZIP|All files (*.*)|*.*";
        }
        #region Implementation of INotifyPropertyChanged
        private string _printerName;
        /// <summary>Updates the printer name.</summary>
        public string PrinterName
        {
            get { return _printerName; }

            set
            {
                // Equal text, or null over null, leaves the field as is and raises nothing.
                if (_printerName != value)
                {
                    _printerName = value;
                    OnPropertyChanged("PrinterName");
                }
            }
        }

        private string _location;
        /// <summary>Updates the printer location.</summary>
        public string Location
        {
            get { return _location; }

            set
            {
                // Same change check; only a differing location notifies listeners.
                if (_location != value)
                {
                    _location = value;
                    OnPropertyChanged("Location");

                }
            }
        }

        /// <inheritdoc cref="IUpgradablePrinter"/>
        public string LastError { get; set; }

        /// <inheritdoc cref="IUpgradablePrinter"/>
        public void SendUpgradePackage(string upgradePackage, UpgradeTypeEnum upgradeTypeEnum, bool isBcsUsbPrinter)
        {
            // A fresh helper per call; I3311DriverName is what differs from the other upgradable
            // printers.
            var helper = new PiclPrinterUpgradeHelper();
            helper.SendUpgradeToPrinter(upgradePackage, upgradeTypeEnum, I3311DriverName, Name, FWUpgradeFileType, BidirectionalInfo, isBcsUsbPrinter);
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // Does nothing when no handler is attached.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }

        }
        #endregion

        /// <summary>
        /// Reads the firmware version from the printer.
        /// </summary>
        public string FirmwareVersion
        {
            get
            {
                // Fetched from the printer on each read; true selects the firmware version.
                return PiclPrinterUpgradeHelper.QueryVersions(BidirectionalInfo, true);
            }
        }

        /// <summary>
        /// Reads the label library version from the printer.
        /// </summary>
        public string LabelLibraryVersion
        {
            get
            {
                // false selects the label library version.
                return PiclPrinterUpgradeHelper.QueryVersions(BidirectionalInfo, false);
            }
        }

        private string _fwUpgradeFileType;
       
        public string FWUpgradeFileType
        {
            get
            {
                return _fwUpgradeFileType;
            }
            set
            {
                // Raises the event only when the filter text changes.
                if (_fwUpgradeFileType != value)
                {
                    _fwUpgradeFileType = value;
                    OnPropertyChanged("FWUpgradeFileType");
                }
            }
        }

        private string _fbUpgradeFileType;
        public string YBUpgradeFileType
        {
            get
            {
                return _fbUpgradeFileType;
            }
            set
            {
                // Backing field _fbUpgradeFileType holds the YB filter; equal values raise
                // nothing.
                if (_fbUpgradeFileType != value)
                {
                    _fbUpgradeFileType = value;
                    OnPropertyChanged("YBUpgradeFileType");
                }
            }
        }

        private string _serialNumber;
        /// <summary>                            
        /// Updates the serial number.             
        /// </summary>                           
        public string SerialNumber
        {
            get
            {
                return _serialNumber;
            }

            set
            {
                // Only a changed serial number notifies listeners.
                if (_serialNumber != value)
                {
                    _serialNumber = value;
                    OnPropertyChanged("SerialNumber");
                }
            }
        }

        /// <inheritdoc cref="IPrinter.PrinterDpi"/>
        public int PrinterDpi
        {
            // DPI is queried through BidirectionalInfo each time, never cached.
            get { return PiclPrinterUpgradeHelper.QueryDpi(BidirectionalInfo); }
        }

        /// <inheritdoc cref="IUpgradablePrinter"/>
        public bool IsOnlyAbleToUpdateLabelLibrary()
        {
            // False here and below, so this printer reports no restriction to one upgrade kind.
            return false;
        }

        /// <inheritdoc cref="IUpgradablePrinter"/>
        public bool IsOnlyAbleToUpdateFirmware()
        {
            return false;
        }
    }

    /// <summary>
    /// I4311 printer implementation
    /// </summary>
    public class I4311Printer : piclPrinter<I4311BidirectionalInfo>, IUpgradablePrinter, INotifyPropertyChanged
    {
        /// <summary>
        /// Same setup as I3311Printer; the filters set here fire notifications that no handler can
        /// receive yet.
        /// </summary>
        public I4311Printer()
        {
            FWUpgradeFileType = "(*.SWU)|*.SWU|All files(*.*)|*.*";
            // ZIP pattern, matching I3311Printer.
            YBUpgradeFileType = "(*.ZIP)|*.ZIP|All files (*.*)|*.*";
        }
        #region Implementation of INotifyPropertyChanged
        private string _printerName;
        /// <summary>Updates the printer name.</summary>
        public string PrinterName
        {
            get { return _printerName; }

            set
            {
                // Equal text leaves the field unchanged and raises no event.
                if (_printerName != value)
                {
                    _printerName = value;
                    OnPropertyChanged("PrinterName");
                }
            }
        }

        private string _location;
        /// <summary>Updates the printer location.</summary>
        public string Location
        {
            get { return _location; }

            set
            {
                // Only a differing location is stored and announced.
                if (_location != value)
                {
                    _location = value;
                    OnPropertyChanged("Location");

                }
            }
        }

        /// <inheritdoc cref="IUpgradablePrinter"/>
        public string LastError { get; set; }

        /// <inheritdoc cref="IUpgradablePrinter"/>
        public void SendUpgradePackage(string upgradePackage, UpgradeTypeEnum upgradeTypeEnum, bool isBcsUsbPrinter)
        {
            var helper = new PiclPrinterUpgradeHelper();
            // Upgrades use I4311DriverName and the firmware filter, whichever upgrade type is
            // requested.
            helper.SendUpgradeToPrinter(upgradePackage, upgradeTypeEnum, I4311DriverName, Name, FWUpgradeFileType, BidirectionalInfo, isBcsUsbPrinter);
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // Nothing is raised when no subscriber is attached.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }

        }
        #endregion

        /// <summary>
        /// Reads the firmware version from the printer.
        /// </summary>
        public string FirmwareVersion
        {
            get
            {
                // true selects the firmware version, queried anew on every read.
                return PiclPrinterUpgradeHelper.QueryVersions(BidirectionalInfo, true);
            }
        }

        /// <summary>
        /// Reads the label library version from the printer.
        /// </summary>
        public string LabelLibraryVersion
        {
            get
            {
                // false selects the label library version.
                return PiclPrinterUpgradeHelper.QueryVersions(BidirectionalInfo, false);
            }
        }

        private string _fwUpgradeFileType;

        public string FWUpgradeFileType
        {
            get
            {
                return _fwUpgradeFileType;
            }
            set
            {
                // Raises the event only on an actual change of the filter text.
                if (_fwUpgradeFileType != value)
                {
                    _fwUpgradeFileType = value;
                    OnPropertyChanged("FWUpgradeFileType");
                }
            }
        }

        private string _fbUpgradeFileType;
        public string YBUpgradeFileType
        {
            get
            {
                return _fbUpgradeFileType;
            }
            set
            {
                // Same change check for the YB filter held in _fbUpgradeFileType.
                if (_fbUpgradeFileType != value)
                {
                    _fbUpgradeFileType = value;
                    OnPropertyChanged("YBUpgradeFileType");
                }
            }
        }

        private string _serialNumber;
        /// <summary>                            
        /// Updates the serial number.             
        /// </summary>                           
        public string SerialNumber
        {
            get
            {
                return _serialNumber;
            }

            set
            {
                // Only a changed serial number is stored and announced.
                if (_serialNumber != value)
                {
                    _serialNumber = value;
                    OnPropertyChanged("SerialNumber");
                }
            }
        }

        /// <inheritdoc cref="IPrinter.PrinterDpi"/>
        public int PrinterDpi
        {
            // Read from the printer on every access.
            get { return PiclPrinterUpgradeHelper.QueryDpi(BidirectionalInfo); }
        }

        /// <inheritdoc cref="IUpgradablePrinter"/>
        public bool IsOnlyAbleToUpdateLabelLibrary()
        {
            // Returns false, as IsOnlyAbleToUpdateFirmware below does, so neither upgrade kind is
            // excluded.
            return false;
        }

        /// <inheritdoc cref="IUpgradablePrinter"/>
        public bool IsOnlyAbleToUpdateFirmware()
        {
            // False, so this printer is not limited to firmware-only upgrades.
            return false;
        }
    }

    #endregion
}
