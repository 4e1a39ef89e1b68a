/*
 * Supplies bidirectional data for this printer model from the raw status record the printer
 * reports. Refresh asks StatusHelper for that record through GetPrinterDataInfo, using the owning
 * printer's Name, and hands it to a BeldeRixData that decodes the label tag fields. Label part,
 * tape colour and printable width are then derived from that data. Failures are added to the
 * caller's error list rather than thrown, and a transactional refresh keeps the previous data if
 * decoding fails. Many interface members are not supported here and throw NotSupportedException,
 * while others return fixed values such as false, zero or null.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Security;
using System.Windows.Media;
using PrintEngine.Common;
using PrintEngine.Common.Framework.DiscoveryAndCommunication;
using PrintEngine.Common.Framework.Properties;
using PrintEngine.Logging;
using PrintEngine.LabelPartsDB;
using PrintEngine.Common.Framework;
using Status2000;

namespace PrintEngine.PrinterServices.BeldeRix
{
    public class BeldeRixBidirectionalInfo : IBeldeRixBidirectionalInfo
    {
        #region Properties - Public

        /// <summary>
        /// Must be set before any refresh or part lookup, since those read Owner.Name and
        /// Owner.PrinterInfo.
        /// </summary>
        private IPrinter m_owner;
        private bool m_isInitialized;
        public IBeldeRixData Data { get { return m_data; } }
        public IPrinter Owner { get { return m_owner; } set { m_owner = value; } }
        /// <summary>
        /// Set true only by a successful Refresh; the one-argument Refresh clears it first, so a
        /// failed refresh through that overload leaves it false.
        /// </summary>
        public bool IsInitialized { get { return m_isInitialized; } set { m_isInitialized = value; } }

        /// <summary>
        /// beldeRix does not support custom part data currently. Always return false.
        /// </summary>
        public bool IsCustomPartSupported
        {
            get { return false; }
        }

        /// <summary>
        /// Reading this, or any other member here that throws NotSupportedException, fails at
        /// runtime, so code working with this model has to avoid it.
        /// </summary>
        public string FirmwareVersion
        {
            get { throw new NotSupportedException(); }
        }

        public string LabelLibraryVersion
        {
            get
            {
                throw new NotSupportedException();
            }
        }

        public string BluetoothMacAddress
        {
            get
            {
                throw new NotSupportedException();
            }
        }

        public string SubstrateBNumber
        {
            get
            {
                throw new NotSupportedException();
            }
        }

        public string SerialNumber
        {
            get
            {
                throw new NotSupportedException();
            }
        }

        public string WirelessFwVersion
        {
            get
            {
                throw new NotSupportedException();
            }
        }

        public string ReportedUserError
        {
            get { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Implemented explicitly, so it is reachable only through an IBidirectionalInformation
        /// reference.
        /// </summary>
        int IBidirectionalInformation.PostPrintAccessoryType
        {
            get { throw new NotSupportedException(); }
        }

        int IBidirectionalInformation.DotsPerInch
        {
            get { return 0; }
        }

        public int MaximumPrinterSupportedPrintSpeedInMilsPerSec
        {
            get { throw new NotSupportedException(); }
        }

        public int MaximumSmartCellSupportedPrintSpeedInMilsPerSec
        {
            get { throw new NotSupportedException(); }
        }

        public int UserPrintSpeedInMilsPerSec
        {
            get { throw new NotSupportedException(); }
        }

        public int UserPrintDensityAdjustment
        {
            get { throw new NotSupportedException(); }
        }

        public string SubstrateROMIdentifier
        {
            get { throw new NotSupportedException(); }
        }

        public string UserPostPrintOperation
        {
            get { throw new NotSupportedException(); }
        }

        public int PrinterAccessoryMode
        {
            get { throw new NotSupportedException(); }
        }

        public int PeelAndPresentMode
        {
            get { throw new NotSupportedException(); }
        }

        public int SubstrateMode
        {
            get { throw new NotSupportedException(); }
        }

        public int EndCutterSubAssembly
        {
            get { throw new NotSupportedException(); }
        }

        /// <summary>
        /// RFID encoding and RFID media are reported as absent without consulting the status
        /// record.
        /// </summary>
        public bool EncodeRfidDataSupported
        {
            get { return false; }
        }

        public bool SubstrateIsRfidMedia
        {
            get
            {
                return false;
            }
        }

        public string[] AvailablePrintQualityModes
        {
            get { throw new NotSupportedException(); }
        }

        public bool PrinterLowMemoryThresholdExceeded
        {
            get { throw new NotSupportedException(); }
        }

        #endregion
        #region Fields - Private

        /// <summary>
        /// Created up front so Data is never null before the first refresh; until then its numbers
        /// are zero, its flags false and its status null.
        /// </summary>
        private BeldeRixData m_data = new BeldeRixData();

        #endregion

        #region Methods and Functions - Public

        /// <summary>
        ///  Refreshes the printer bidirectional information instance using
        ///  data from the already discovered printer (named on the other object).
        /// </summary>
        public void Refresh(List<PrinterCommunicationError> printerCommunicationErrors)
        {
            // Clearing the flag first means it ends up true only if the refresh below succeeds;
            // this overload always refreshes non-transactionally.
            IsInitialized = false;
            bool refreshed;
            Refresh(out refreshed, printerCommunicationErrors, false);
        }

        /// <summary>
        ///  Refreshes the printer bidirectional information instance using
        ///  data from the already discovered printer (named "Name" on the other object) .
        /// </summary>
        public void Refresh(out bool refreshed, List<PrinterCommunicationError> printerCommunicationErrors, bool transactional = false)
        {
            refreshed = false;
            // A null status means no usable response: no document, no status element, or text too
            // short for the record. It is reported as a missing-data error, refreshed stays false,
            // and m_data and IsInitialized stay as they were on entry.
            TorlafenStatus? torlafenStatus = GetPrinterDataInfo();

            if (torlafenStatus == null)
            {
                String reason = Resources.PrintEngineReadWriteErrorReasonNoBidiData;
                printerCommunicationErrors.AddBidiDataError(reason, null);
                return;
            }

            // Kept so that a transactional refresh can restore it when decoding throws.
            BeldeRixData oldData = m_data;

            try
            {
                if (transactional)
                {
                    // Decoding into a fresh object means that after a failure the old object,
                    // still intact, is put back. A non-transactional refresh decodes in place, and
                    // BeldeRixData.Refresh zeroes every field before parsing, so a failure there
                    // leaves zeros or partly decoded values.
                    m_data = new BeldeRixData();
                }

                m_data.Refresh(torlafenStatus);

                IsInitialized = true;
                refreshed = true;
            }
            catch (Exception e)
            {
                // Decoding errors are logged and added to the caller's list instead of
                // propagating; refreshed stays false and IsInitialized keeps whatever value it
                // had.
                String reason = Resources.PrintEngineReadWriteErrorReasonException;
                printerCommunicationErrors.AddBidiDataError(reason, e);
                ProxyLogger.Instance.Error(e);

                //Don't allow any partial updates to occur.
                if (transactional)
                {
                    m_data = oldData;
                }
            }
        }

        /// <summary>
        /// Gets the printer status data.
        /// </summary>
        [SecurityCritical]
        public TorlafenStatus? GetPrinterDataInfo()
        {
            // Queries the printer named by the owner; the result is null when no status record
            // could be read.
            var torlafenStatus = StatusHelper.GetStatus(this.Owner.Name);
            return torlafenStatus;
        }

        /// <summary>
        /// Used only to implement bluetooth monitoring.
        /// Nothing special is needed to start.
        /// </summary>
        [SecurityCritical]
        public void StartBidirectionalFunctionality()
        {
            //do nothing
        }

        /// <summary>
        /// Used only to implement bluetooth monitoring.
        /// Nothing special is needed to stop.
        /// </summary>
        [SecurityCritical]
        public void StopBidirectionalFunctionality()
        {
            //do nothing
        }

        #endregion

        public LabelPartInfo GetLabelPartInfo(PartsDatabase PartsDB)
        {
            // The search key is the tag's number, formatted as plain decimal digits, together with
            // the driver name; until a valid tag has been decoded the key is "0".
            return new BidirectionalInformationCommonCode().SearchForLabelPart(PartsDB, this.Data.GetYNumberString(), null, this.Owner.PrinterInfo.DriverName, false);
        }

        public LabelPartInfo GetOrMakeLabelPartInfo(PartsDatabase PartsDB, bool isPiclLitePrinter = false, bool isBcsUsbPrinter = false)
        {
            // Both flags are ignored; this never creates a part and simply repeats the lookup.
            return GetLabelPartInfo(PartsDB);
        }

        public TapeColor GetTapeColor(PartsDatabase PartsDB)
        {
            // Uses the same y-number key as the label part lookup.
            return new BidirectionalInformationCommonCode().SearchForTapeColor(PartsDB, this.Data.GetYNumberString(), null);
        }

        public IEnumerable<double> GetRibbonPanelLengthInInches()
        {
            // Returns null, not an empty sequence, so callers must test for null.
            return null;
        }

        public double GetMultiColorRibbonPanelLength()
        {
            return 0;
        }

        public double GetTapePrintableWidth()
        {
            // LabelWidth is divided by 1000. For example, a decoded width of 2000 gives 2.0, and a
            // refresh without a valid tag gives 0.
            return this.Data.LabelWidth / 1000d;
        }

        public bool CanPrinterDoXYCutting()
        {
            return false;
        }

        public bool IsInstalledTapeXYCuttable()
        {
            return false;
        }

        public String GetRibbonPartName()
        {
            throw new NotSupportedException();
        }

        public string GetRibbonYNumber()
        {
            throw new NotSupportedException();
        }


        public Collection<Color> GetRibbonPanelColors()
        {
            return null;
        }

        public byte GetRibbonPanelIndex()
        {
            return 0;
        }

        public ECutCapability GetCutCapability()
        {
            // This model reports no cutting, matching the two XY-cutting checks above that return
            // false.
            return ECutCapability.None;
        }

        public bool? DoesCuttingCauseDrift()
        {
            return null;
        }

        public void GetPrinterAnalyticsFileUpload(String filePathOnPrinter)
        {
        }

        public int GetErrorStatus()
        {
            throw new NotSupportedException();
        }

        public void ExecutePiclPrinterPropertyOperation(PiclPrinterDataObject dto)
        {
            throw new NotSupportedException();
        }

        public bool GetPrintJobComplete()
        {
            throw new NotSupportedException();
        }


    }
}
