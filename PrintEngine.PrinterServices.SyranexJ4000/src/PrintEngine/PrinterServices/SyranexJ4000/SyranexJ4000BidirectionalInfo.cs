using System;
using PrintEngine.Common.Framework.DiscoveryAndCommunication;
using PrintEngine.Common.Framework.Properties;
using System.Collections.Generic;
using System.Drawing;
using PrintEngine.Common.Framework.Extensions;
using PrintEngine.LabelPartsDB;
using PrintEngine.Logging;
using System.Security;
using GardeTor;

namespace PrintEngine.PrinterServices.SyranexJ4000
{
	public class SyranexJ4000BidirectionalInfo : ISyranexJ4000BidirectionalInfo, IBidirectionalInformation
	{
        #region Member Variables
        /// <summary>
        /// We need the printer to be able to do fancy bidi related things 
        /// like part number detection.
        /// </summary>
        private IPrinter m_owner;
        /// <summary>
        /// Keep track if we are initialized or not
        /// </summary>
        private bool m_isInitialized;
        /// <summary>
        /// The current data for the printer.
        /// </summary>
        private SyranexJ4000Data m_data = new SyranexJ4000Data();
        #endregion

        #region ISyranexJ4000 Members
        public ISyranexJ4000Data Data
        {
            get { return m_data; }
        }
        #endregion

        public IPrinter Owner
        {
            get { return m_owner; }
            set { m_owner = value; }
        }

        public bool IsInitialized
        {
            get { return m_isInitialized; }
            set { m_isInitialized = value; }
        }

        #region IBidirectionalInformation Members

        #region Read-only printer bidi information
        public bool IsCustomPartSupported { get { return true; } }
        int IBidirectionalInformation.DotsPerInch { get { return 0; } }
        public bool EncodeRfidDataSupported { get { return false; } }
        public bool SubstrateIsRfidMedia { get { return false; } }

        // The status record carries none of the following; as for the J5000, they are not supported.
        public string FirmwareVersion { get { throw new NotSupportedException(); } }
        public string LabelLibraryVersion { get { throw new NotSupportedException(); } }
        public string BluetoothMacAddress { get { throw new NotSupportedException(); } }
        public string SubstrateBNumber { get { throw new NotSupportedException(); } }
        public string SerialNumber { get { throw new NotSupportedException(); } }
        public string WirelessFwVersion { get { throw new NotSupportedException(); } }
        public string ReportedUserError { get { throw new NotSupportedException(); } }
        int IBidirectionalInformation.PostPrintAccessoryType { get { throw new NotSupportedException(); } }
        public int MaximumPrinterSupportedPrintSpeedInMilsPerSec { get { throw new NotSupportedException(); } }
        public int MaximumSmartCellSupportedPrintSpeedInMilsPerSec { get { throw new NotSupportedException(); } }
        public int UserPrintSpeedInMilsPerSec { get { throw new NotSupportedException(); } }
        public int UserPrintDensityAdjustment { get { throw new NotSupportedException(); } }
        public string SubstrateROMIdentifier { get { throw new NotSupportedException(); } }
        public string UserPostPrintOperation { get { throw new NotSupportedException(); } }
        public int PrinterAccessoryMode { get { throw new NotSupportedException(); } }
        public int PeelAndPresentMode { get { throw new NotSupportedException(); } }
        public int SubstrateMode { get { throw new NotSupportedException(); } }
        public int EndCutterSubAssembly { get { throw new NotSupportedException(); } }
        public string[] AvailablePrintQualityModes { get { throw new NotSupportedException(); } }
        public bool PrinterLowMemoryThresholdExceeded { get { throw new NotSupportedException(); } }
        public string GetRibbonPartName() { throw new NotSupportedException(); }
        public string GetRibbonYNumber() { throw new NotSupportedException(); }
        public int GetErrorStatus() { throw new NotSupportedException(); }
        public void ExecutePiclPrinterPropertyOperation(PiclPrinterDataObject dto) { throw new NotSupportedException(); }
        public bool GetPrintJobComplete() { throw new NotSupportedException(); }
        #endregion

        /// <summary>
        /// Clears IsInitialized first so that a failed read leaves the object reported as
        /// uninitialized.
        /// </summary>
        public void Refresh(List<PrinterCommunicationError> printerCommunicationErrors)
        {
            IsInitialized = false; //always re-initiailize in this case
            bool refreshed;
            Refresh(out refreshed, printerCommunicationErrors);
        }

		public void Refresh(out bool refreshed, List<PrinterCommunicationError> printerCommunicationErrors, bool transactional = false)
		{
			refreshed = false;
			J4000Status? status = null;

			// Get the raw i/o data
			GetPrinterDataInfo(ref status);

			// With no status, m_data and IsInitialized are left as they were and the caller only
			// sees the added bidi error.
			if (status == null)
			{
				string readwriteErrorReasonNoBidiData = Resources.PrintEngineReadWriteErrorReasonNoBidiData;
				printerCommunicationErrors.AddBidiDataError(readwriteErrorReasonNoBidiData);
				return;
			}

			// Save the old data if transactional 
			SyranexJ4000Data oldData = m_data;

			// In non-transactional mode m_data is refreshed in place, so an exception can leave it
			// partly reset; transactional mode fills a new object and puts the old one back on
			// failure.
			try
			{
				if (transactional)
				{
					m_data = new SyranexJ4000Data();
				}

                // Do the nice property stuff
                m_data.Refresh(status);
				IsInitialized = true;
                refreshed = true;
			}
			catch (Exception ex)
			{
				string readWriteErrorReasonException = Resources.PrintEngineReadWriteErrorReasonException;
                printerCommunicationErrors.AddBidiDataError(readWriteErrorReasonException, ex);
                ProxyLogger.Instance.Error(ex);

				// If transactional, restore the old data
				if (transactional)
				{
					m_data = oldData;
				}
			}
		}

		#region Lower level plumbing routines
		[SecurityCritical]
		public void GetPrinterDataInfo(ref J4000Status? status)
		{
            // The printer name only keys the mutex; the device is found by USB vendor and product
            // id, so the first matching J4000 is read whatever Owner.Name holds.
            StatusHelper.GetInfoFromPrinter(Owner.Name, ref status);
		}
        #endregion

        #region Unused/Insignificant methods
        [SecurityCritical]
        public void StartBidirectionalFunctionality() { }
        [SecurityCritical]
        public void StopBidirectionalFunctionality() { }
        #endregion

        /// <summary>
        /// Use the prefs to find the appropriate part and make it available.
        /// </summary>
        /// <param name="PartsDB"></param>
        public LabelPartInfo GetLabelPartInfo(PartsDatabase PartsDB)
        {
            BidirectionalInformationCommonCode commonCode = new BidirectionalInformationCommonCode();
            // Searches by the bare Y number string, without the "Y" prefix.
            return commonCode.SearchForLabelPart(PartsDB, Data.GetYNumberString(), null, Owner.PrinterInfo.DriverName, false);
        }



        /// <summary>
        /// GetOrMakeLabelPartInfo will try and retrieve the label part from the parts database by searching for the
        /// part name we just got from the printer.  If the part cannot be found in the database
        /// then this method will create a label part from the printer information.  This should
        /// be done whenever the plugin gets the printer label part.  The label part database will
        /// now be agnostic to the bidirectional printers, if it needs information about custom parts
        /// it can be handled here.
        /// </summary>
        /// <param name="PartsDB">The parts database</param>
        /// <returns>The specific J4000 part name as read from the printer</returns>
		public LabelPartInfo GetOrMakeLabelPartInfo(PartsDatabase PartsDB, bool isPiclLitePrinter = false, bool isBcsUsbPrinter = false)
        {
			// A part from the database takes precedence; the bidi data is used only when no match
			// is found.
			LabelPartInfo Part = GetLabelPartInfo(PartsDB);

			if (Part != null)
			{
				return Part;
			}

			Part = CreateCustomPartFromBidiData();

			return Part;
        }

        public LabelPartsDB.TapeColor GetTapeColor(PartsDatabase PartsDB)
        {
            BidirectionalInformationCommonCode commonCode = new BidirectionalInformationCommonCode();
            return commonCode.SearchForTapeColor(PartsDB, Data.GetYNumberString(), null);
        }

        #region J4000 Data Management

        /// <summary>
        /// Never have ribbon panels
        /// </summary>
        /// <returns></returns>
        public IEnumerable<double> GetRibbonPanelLengthInInches()
        {
            return null;
        }

        /// <summary>
        /// Never have ribbon panels
        /// </summary>
        public double GetMultiColorRibbonPanelLength()
        {
            return 0;
        }

        /// <summary>
        /// Gets the Printable area of the printer.
        /// Since we don't support overprinting/unprintable area, 
        /// this should return LabelWidth.
        /// </summary>
        /// <returns></returns>
        public double GetTapePrintableWidth()
        {
            // LabelWidth is in thousandths of an inch
            return (Data as SyranexJ4000Data).LabelWidth / 1000.0;
        }

        public bool CanPrinterDoXYCutting()
        {
            return false;
        }

        public bool IsInstalledTapeXYCuttable()
        {
            return false;
        }

        public System.Collections.ObjectModel.Collection<System.Windows.Media.Color> GetRibbonPanelColors()
        {
            return null;
        }

        public byte GetRibbonPanelIndex()
        {
            return 0;
        }

        public LabelPartsDB.ECutCapability GetCutCapability()
        {
            return LabelPartsDB.ECutCapability.CutOnly;
        }

        public bool? DoesCuttingCauseDrift()
        {
            return null;
        }

        public PrintEngine.PrinterServices.CartridgeType GetCartridgeType()
        {
            if (Data != null)
            {
                return Data.GetCartridgeType();
            }

            return PrinterServices.CartridgeType.Unknown;
        }

        public void GetPrinterAnalyticsFileUpload(string filePathOnPrinter)
        { // N/A
        }

        public void SetPrinterFirmwareFileDownload(string fileNameAndOrPath, bool download)
        { // N/A
        }

        #endregion

        /// <summary>
        /// This is the big predicate function.  It handles
        /// 1) Missing / undetected parts
        /// 2) Managing multiple cartridge types
        /// </summary>
        /// <returns></returns>
        private LabelPartInfo CreateCustomPartFromBidiData()
        {
            // Reads through the owner's bidi information rather than this instance, and returns
            // null if it is not a J4000 object or has not been initialized.
            IPrinter owner = Owner;

            LabelPartInfo Part = null;

            ISyranexJ4000BidirectionalInfo j4000BidiInfo = owner.BidirectionalInfoWithRetry as ISyranexJ4000BidirectionalInfo;

            if (j4000BidiInfo == null)
                return Part;

            if (!j4000BidiInfo.IsInitialized)
                return Part;

            ISyranexJ4000Data data = j4000BidiInfo.Data;

            if (data == null)
                return Part;

            Part = new LabelPartInfo(Guid.NewGuid());
            Part.Name = data.GetPartNumberStringWithoutMaterial();
            Part.DefaultYNumber = data.GetYNumberString();

            // If we have no Y-number or part number,
            // we have to assume we have the incorrect cartridge type.
            // 
            // Return a null part so the UI will ask the user to enter
            // the correct Y-number
            if (string.IsNullOrWhiteSpace(Part.Name) || string.IsNullOrWhiteSpace(Part.DefaultYNumber))
                return null;

            Part.IsFactoryDefined = true;
            Part.IsCustom = true;
            Part.IsPrePrinted = data.IsPrePrinted;

            // J4000 internally uses Thousandths of an Inch
            Part.Height = data.LabelHeight * 10;
            Part.Width = data.LabelWidth * 10;

            // One row per sheet with LabelsAcross columns; a value of 0 from the tag would give
            // zero columns.
            Part.ColumnsPerSheet = data.LabelsAcross; //axiom says we always have one label per column.
            Part.RowsPerSheet = 1;
            Part.GapHorizontal = data.GapHorizontal * 10;
            Part.GapVertical = data.GapVertical * 10;
            Part.MarginLeft = data.LeftOffset * 10;				
            Part.MarginTop = 0;
            Part.UnPrintableLeft = 0;
            Part.UnPrintableTop = 0;

            Part.Rotation = 0;

            // Die-Cut is the default family; only Continuous sensing replaces it.
            Part.FamilyInfo = new LabelFamilyInfo(LabelFamilyInfo.DieCutPartFamilyId, "Die-Cut");

			switch (data.SensorType)
            {
                case SensorType.Continuous:
                    Part.SensorType = PartSensorType.Slot;
					Part.FamilyInfo = new LabelFamilyInfo(LabelFamilyInfo.ContinuousPartFamilyId, "Continuous");
					Part.IsContinuous = true;
                    break;
                case SensorType.CenterNotch:
                case SensorType.EdgeNotch:
                    Part.SensorType = PartSensorType.Notch;
                    // Leave the FamilyInfo at .. what whatever it was set to before
                    break;
                case SensorType.Gap:
                    Part.SensorType = PartSensorType.Gap;
                    // Leave the FamilyInfo at .. what whatever it was set to before
                    break;
                case SensorType.Stripe:
                default:
                    Part.SensorType = PartSensorType.Bar;
					break;
            }

			// Continuous media should be outputted in reverse orientation, not normal
			if (Part.IsContinuous)
            {
                Part.OutputOrientation = LabelOutputOrientation.Reverse;
            }
            else
            {
                Part.OutputOrientation = LabelOutputOrientation.Normal;
            }

            Part.WebWidth = data.LinerWidth * 10;


            // Data.Zones holds only the first zoneCount entries of the status, so unused slots do
            // not become zones.
            if (data.Zones != null)
            {	// There are Zones?  Throw them on board for the new shiny uprint processing BIDI
				for (int z = 0; z < data.Zones.Length; z++)
                {
                    J4000ZoneInfo zone = data.Zones[z];
                    LabelZoneInfo newZone = new LabelZoneInfo(Guid.NewGuid(), String.Format(System.Globalization.CultureInfo.InvariantCulture, "Zone{0}", z + 1));
                    newZone.Height = zone.height * 10;
                    newZone.Width = zone.width * 10;
                    newZone.OffsetX = zone.horzOffset * 10;
                    newZone.OffsetY = zone.vertOffset * 10;

                    // This default is overwritten by the switch below, where every value outside
                    // Printable becomes NonPrintable.
                    newZone.ZoneType = LabelPartsDB.ZoneType.Printable; //work backwards this time - assume good

					switch (zone.type)
					{
						case GardeTor.ZoneType.Printable: newZone.ZoneType = LabelPartsDB.ZoneType.Printable; break;
						case GardeTor.ZoneType.Nonprintable:
						default: newZone.ZoneType = LabelPartsDB.ZoneType.NonPrintable; break;
					}

					if (zone.shape == GardeTor.ShapeType.Oval)
                    {
                        newZone.Shape = LabelPartsDB.ZoneShape.Oval;
                    }
                    else
                    {
                        newZone.Shape = LabelPartsDB.ZoneShape.Rectangular;
                    }

                    newZone.ParentLabelPart = Part;

                    Part.Zones.Add(newZone);
                }
            }

            // Opaque white; the part gets a single related color entry with the same Y number and
            // name.
            Color ribbonColor = Color.FromArgb(255, 255, 255, 255);

            RelatedPart theColorRelatedPart = new RelatedPart();
            theColorRelatedPart.YNumber = Part.DefaultYNumber;
            theColorRelatedPart.PartName = Part.Name;
            TapeColor theTapeColor = new TapeColor(Guid.Empty) { };
            theTapeColor.Color = ribbonColor; //putting that in a temporary var doesn't work
            theColorRelatedPart.Color = theTapeColor;
            Part.RelatedParts.Add(theColorRelatedPart);

            return Part;
        }
        

        #endregion

	}
}
