using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

namespace PrintEngine.PrinterServices.BeldeRix
{
    /// <summary>
    /// Represents the latest torlafen status
    /// </summary>
    public class BeldeRixData : IBeldeRixData
    {
        private byte _dataValid;
        private byte _tagDataRevision;
        private byte _mediaType;
        private byte _materialId;
        private byte _preferredPrintMode;
        private uint _yNumber;

        /// <summary>
        /// Gets or sets the latest torlafen status.
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly")]
        public Nullable<Status2000.TorlafenStatus> TorlafenStatus { get; set; }

        /// <summary>
        /// Gets or sets the printer status
        /// </summary>
        public int PrinterStatus { get; set; }

        /// <summary>
        /// This is the actual element width to use when setting up the printer
        /// </summary>
        public UInt16 LabelWidth { get; set; }

        /// <summary>
        /// This is the actual element length to use when setting up the printer
        /// </summary>
        public UInt16 LabelHeight { get; set; }

        /// <summary>
        /// Gets or sets the total label printed
        /// </summary>
        public int TotalLabelQuantity { get; set; }

        /// <summary>
        /// Gets or sets the remaining label quantity.
        /// </summary>
        public int RemainingLabelQuantity { get; set; }

        /// <summary>
        /// True if media is custom media.
        /// </summary>
        public bool IsCustom { get; set; }

        /// <summary>
        /// True if media is preprinted.
        /// </summary>
        public bool IsPrePrinted { get; set; }

        /// <summary>
        /// The designed x-gap between labels.
        /// </summary>
        public UInt16 XGap { get; set; }

        /// <summary>
        /// True if media is roll continuous media.
        /// </summary>
        public bool IsContinuous { get; set; }

        /// <summary>
        /// True if media is roll die cut.
        /// </summary>
        public bool IsDieCut { get; set; }

        /// <summary>
        /// Refreshes the data from the given torlafen status.
        /// </summary>
        /// <param name="inTorlafenStatus"></param>
        public void Refresh(Nullable<Status2000.TorlafenStatus> inTorlafenStatus)
        {
            TorlafenStatus = null;

            _dataValid = 0;
            _tagDataRevision = 0;
            _mediaType = 0;
            _materialId = 0;
            _preferredPrintMode = 0;
            _yNumber = 0;
            PrinterStatus = -1;
            LabelWidth = 0;
            LabelHeight = 0;
            TotalLabelQuantity = 0;
            RemainingLabelQuantity = 0;
            IsCustom = false;
            IsPrePrinted = false;
            XGap = 0;
            IsContinuous = false;
            IsDieCut = false;

            if (inTorlafenStatus.HasValue)
            {
                ParseData(inTorlafenStatus.Value);
                // The status is kept only after parsing succeeds, so a parse exception leaves
                // TorlafenStatus null.
                TorlafenStatus = inTorlafenStatus;
            }
        }

        public string GetYNumberString()
        {
            string returnString = String.Format(CultureInfo.InvariantCulture, 
                "{0}", _yNumber);
            return returnString;
        }

        public string GetPartNumberString()
        {
            string returnString = String.Format(CultureInfo.InvariantCulture, 
                "Y{0}", _yNumber);
            return returnString;
        }

        /// <summary>
        /// Gets the part number string which is the orginal number that fetched out
        /// from the bidi without the trailing "_M".
        /// </summary>
        /// <returns></returns>
        public string GetPartNumberStringWithoutMaterial()
        {
            string returnString = String.Format(CultureInfo.InvariantCulture,
                "Y{0}", _yNumber);
            return returnString;
        }

        /// <summary>
        /// Parses the readeved data.
        /// </summary>
        /// <param name="torlafenStatus"></param>
        private void ParseData(Status2000.TorlafenStatus torlafenStatus)
        {
            //Need to byte by byte parse string here as per the protocol.
            //See
            //"Developer Resources/2000+ Printer Media/RFID Tag Programming.SPEC/DataFormats-Revision1_12.pdf"
            //for indix definition.

            int index = 0;
            _dataValid = torlafenStatus.RfidData[index++];

            // Any other flag value leaves all label fields at their reset defaults.
            if (_dataValid == 0x81)
            {
                //Currently the 0X81 is the only valid value for a valid Rfid tag.
                _tagDataRevision = torlafenStatus.RfidData[index++];
                _mediaType = torlafenStatus.RfidData[index++];

                // Media type 0 means continuous, 1 means die cut and 128 or more means custom;
                // values 2 to 127 set none of these flags.
                if (_mediaType == 0)
                    this.IsContinuous = true;
                else if (_mediaType == 1)
                    this.IsDieCut = true;
                else if (_mediaType >= 128)
                    this.IsCustom = true;

                _materialId = torlafenStatus.RfidData[index++];
                this.LabelWidth = BitConverter.ToUInt16(torlafenStatus.RfidData, index);
                index += 2;
                this.LabelHeight = BitConverter.ToUInt16(torlafenStatus.RfidData, index);
                index += 2;
                this.XGap = BitConverter.ToUInt16(torlafenStatus.RfidData, index);
                index += 2;
                _preferredPrintMode = torlafenStatus.RfidData[index++];
                this.TotalLabelQuantity = BitConverter.ToUInt16(torlafenStatus.RfidData, index);
                index += 2;
                // Read as signed and then cast, which keeps the same bits as an unsigned 32-bit
                // value.
                _yNumber = (UInt32)BitConverter.ToInt32(torlafenStatus.RfidData, index);
                index += 4;
                this.RemainingLabelQuantity = BitConverter.ToUInt16(torlafenStatus.RfidData, index);
                index += 2;
            }
        }
    }
}
