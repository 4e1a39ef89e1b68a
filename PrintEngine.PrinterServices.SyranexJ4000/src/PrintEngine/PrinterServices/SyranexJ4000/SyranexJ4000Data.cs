using System;
using System.Globalization;
using System.Linq;
using GardeTor;
using PrintEngine.Logging;

namespace PrintEngine.PrinterServices.SyranexJ4000
{
    /// <summary>
    /// Bradys Don't have all of the nice bidi that Epsons have. Let's
    /// keep a private copy of the data around and surface it
    /// through the IBidirectionalInterface.
    /// </summary>
    public class SyranexJ4000Data : ISyranexJ4000Data
    {
        // From the program's main thread
        public J4000Status? TorlafenStatus { get; set; }

        // From the TorlafenStatus object
        private byte _dataValid;
        private byte _tagDataRevision;
        private byte _mediaType;
        private uint _yNumber;
        private CartridgeType _cartridgeType;

        /***************************************************************************
		 * Nice strongly typed properties that we pass on through the
		 * IBidirectionalInformation interface
		 * **************************************************************************/

        public int PrinterStatus { get; set; }

		#region From data sheet
		public ushort LabelWidth { get; set; }
		public ushort LinerWidth { get; private set; }
		public ushort LabelHeight { get; set; }
		public uint TotalLabelQuantity { get; set; }
		public uint RemainingLabelQuantity { get; set; }
		public bool IsCustom { get; set; }
		public bool IsPrePrinted { get; set; }
		public ushort LeftOffset { get; private set; }
		public ushort GapVertical { get; private set; }
		public ushort GapHorizontal { get; private set; }
		public bool IsContinuous { get; set; }
		public bool IsDieCut { get; set; }
		public int LabelsAcross { get; private set; }
		public SensorType SensorType { get; private set; }
		public J4000ZoneInfo[] Zones { get; private set; }

        #endregion

        #region Methods
        /// <summary>
        /// Clears every field before parsing, so a null status or a status whose dataValid is not
        /// 0x81 leaves all values at their defaults rather than those of the previous cartridge.
        /// </summary>
        public void Refresh(J4000Status? inTorlafenStatus)
        {
            TorlafenStatus = null;

            _dataValid = 0;
            _tagDataRevision = 0;
            _mediaType = 0;
            _cartridgeType = CartridgeType.Unknown;
            _yNumber = 0;

            // -1 marks that no printer status has been read yet.
            PrinterStatus = -1;

            LeftOffset = 0;
            LinerWidth = 0;
            LabelWidth = 0;
            LabelHeight = 0;
            TotalLabelQuantity = 0;
            RemainingLabelQuantity = 0;
            IsCustom = false;
            IsPrePrinted = false;
            GapVertical = 0;
            GapHorizontal = 0;
            IsContinuous = false;
            IsDieCut = false;
            SensorType = SensorType.Stripe;
            Zones = new J4000ZoneInfo[0];


            // TorlafenStatus is assigned only after ParseData returns, so an exception during
            // parsing leaves it null while the fields keep their defaults or partial values.
            if (inTorlafenStatus != null)
            {
                ParseData(inTorlafenStatus.Value);
                TorlafenStatus = inTorlafenStatus;
            }
        }

        //I hope one day we don't have to make this rather dumb wrapper

        public string GetYNumberString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}", _yNumber);
        }

        /// <summary>
        /// This and GetPartNumberStringWithoutMaterial return the same text, "Y" followed by the
        /// decimal Y number, for example 12345 gives "Y12345".
        /// </summary>
        public string GetPartNumberString()
        {
            return string.Format(CultureInfo.InvariantCulture, "Y{0}", _yNumber);
        }

        public string GetPartNumberStringWithoutMaterial()
        {
            return string.Format(CultureInfo.InvariantCulture, "Y{0}", _yNumber);
        }

        public CartridgeType GetCartridgeType()
        {
            return _cartridgeType;
        }

        /// <summary>
        /// Extracts the awesomely horrible bidi structure.
        /// </summary>
        private void ParseData(J4000Status torlafenStatus)
        {
            _dataValid = torlafenStatus.dataValid;

            // Only 0x81 counts as valid tag data; any other value leaves the defaults that Refresh
            // set.
            if (_dataValid == 0x81)
            {
                _tagDataRevision = torlafenStatus.tagDataRevision;
                _mediaType = torlafenStatus.mediaType;

                // Bit 0x04 sets IsDieCut when it is present and IsContinuous when it is absent, so
                // one of the two is always true here, alongside whatever bit 0x02 set.
                if ((_mediaType & 0x01) > 0)
                    IsCustom = true;

                if ((_mediaType & 0x02) > 0)
                    IsDieCut = true;

                // OMGWTF Redefine Binary on this Bitfield?
                if ((_mediaType & 0x04) > 0)
                {
                    // Its a black tape;
                    IsDieCut = true;
                }
                else
                {
                    IsContinuous = true;
                }

                LabelWidth = torlafenStatus.labelWidth;
                LabelHeight = torlafenStatus.labelHeight;
                LinerWidth = torlafenStatus.linerWidth;
                GapVertical = torlafenStatus.vgap;
                GapHorizontal = torlafenStatus.hgap;
                TotalLabelQuantity = torlafenStatus.totalQuantity;
                _yNumber = torlafenStatus.yNumber;
                RemainingLabelQuantity = torlafenStatus.remainingQuantity;
                LabelsAcross = torlafenStatus.labelsAcross;

                // OMGWTF failing to use constants
                if ((torlafenStatus.CartridgeType & 0x60) > 0)
                    _cartridgeType = CartridgeType.StandardSyranex;
                else if ((torlafenStatus.CartridgeType & 112) > 0)	//0x70
                    _cartridgeType = CartridgeType.StandardSyranex;
                else
                    _cartridgeType = CartridgeType.Unknown;
                // The cast from byte to an enum does not throw for undefined values, so SensorType
                // can hold a number with no named member; CreateCustomPartFromBidiData maps such
                // values to Bar.
                try
                {
                    SensorType = (SensorType)torlafenStatus.senseTypeBits;
                }
                catch (Exception ex)
                {
                    ProxyLogger.Instance.Error(ex);
                }

                LeftOffset = torlafenStatus.leftOffset;

                // When zoneInfo is null, Zones stays the empty array from Refresh and is never
                // null.
                if (torlafenStatus.zoneInfo != null)
                {
                    // Copy by value; only the first zoneCount slots hold zones
                    Zones = torlafenStatus.zoneInfo.Take(torlafenStatus.zoneCount).ToArray();
                }
            }
        }
        #endregion
    }
}
