// Zones, RFID data and related parts (Y numbers) of a label part.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;

namespace PrintEngine.LabelPartsDB
{
    /// <summary>
    /// An area of a part, in part units (ten-thousandths of an inch) from the part's top-left corner.
    /// </summary>
    [Serializable]
    public class LabelZoneInfo
    {
        public LabelZoneInfo()
        {
        }

        public LabelZoneInfo(Guid id, string name)
        {
            Id = id;
            Name = name;
        }

        public LabelZoneInfo(Guid id, string name, Guid labelPartId) : this(id, name)
        {
            LabelPartId = labelPartId;
        }

        /// <summary>
        /// Copies every value of <paramref name="zone"/> under a new id.
        /// </summary>
        public LabelZoneInfo(Guid id, LabelZoneInfo zone) : this(id, zone.Name, zone.LabelPartId)
        {
            // The parent reference is shared, not copied, and LabelPartId comes from the source
            // zone, so the copy belongs to the same part.
            ParentLabelPart = zone.ParentLabelPart;
            ZoneType = zone.ZoneType;
            Shape = zone.Shape;
            OffsetX = zone.OffsetX;
            OffsetY = zone.OffsetY;
            Width = zone.Width;
            Height = zone.Height;
            CornerRadius = zone.CornerRadius;
            LabelSide = zone.LabelSide;
            UserEditable = zone.UserEditable;
            // The raw ARGB value is copied, so the colour comes across exactly, transparency
            // included.
            _backColorArgb = zone._backColorArgb;
        }

        public Guid Id { get; set; }

        public string Name { get; set; }

        public Guid LabelPartId { get; set; }

        /// <summary>
        /// This field is not serialized, so a deserialized zone has a null ParentLabelPart until it
        /// is set again.
        /// </summary>
        [NonSerialized]
        private LabelPartInfo _parentLabelPart;

        public LabelPartInfo ParentLabelPart
        {
            get { return _parentLabelPart; }
            set { _parentLabelPart = value; }
        }

        public ZoneType ZoneType { get; set; } = ZoneType.Printable;

        public ZoneShape Shape { get; set; }

        public int OffsetX { get; set; }

        public int OffsetY { get; set; }

        public int Width { get; set; }

        public int Height { get; set; }

        public int CornerRadius { get; set; }

        /// <summary>
        /// 0 for the front of a double-sided part, 1 for its back.
        /// </summary>
        public int LabelSide { get; set; }

        public bool UserEditable { get; set; }

        /// <summary>
        /// Kept as ARGB so that the type loads without PresentationCore; 0 is transparent (no fill).
        /// </summary>
        private uint _backColorArgb;

        /// <summary>
        /// Fill colour of the zone; transparent (0,0,0,0) when the zone has none.
        /// </summary>
        public System.Windows.Media.Color BackColor
        {
            get
            {
                // Unpacks 0xAARRGGBB. Each byte cast keeps the low 8 bits after the shift, so
                // 0x80FF0040 gives A=0x80, R=0xFF, G=0x00, B=0x40.
                return System.Windows.Media.Color.FromArgb((byte)(_backColorArgb >> 24), (byte)(_backColorArgb >> 16), (byte)(_backColorArgb >> 8), (byte)_backColorArgb);
            }
            set
            {
                // Packs the channels as 0xAARRGGBB, the inverse of the getter.
                _backColorArgb = ((uint)value.A << 24) | ((uint)value.R << 16) | ((uint)value.G << 8) | value.B;
            }
        }

        /// <summary>
        /// The clone keeps the same Id and shares the ParentLabelPart reference.
        /// </summary>
        public LabelZoneInfo Clone()
        {
            return new LabelZoneInfo(Id, this);
        }

        internal void LoadFromXml(XmlNode node)
        {
            Id = XmlRead.Guid(node, "ID");
            Name = XmlRead.Text(node, "Name");
            ZoneType = XmlRead.Enum(node, "ZoneType", ZoneType.Printable);
            Shape = XmlRead.Enum(node, "Shape", ZoneShape.Rectangle);
            OffsetX = XmlRead.Int(node, "OffsetX");
            OffsetY = XmlRead.Int(node, "OffsetY");
            Width = XmlRead.Int(node, "Width");
            Height = XmlRead.Int(node, "Height");
            CornerRadius = XmlRead.Int(node, "CornerRadius");
            LabelSide = XmlRead.Int(node, "LabelSide");
            UserEditable = XmlRead.Bool(node, "UserEditable");
            var backColor = XmlRead.Text(node, "BackColor");
            // A missing or blank value means no fill (0). Otherwise an optional leading '#' is
            // dropped and the rest is read as hex, so "#80FF0040" gives 0x80FF0040. Text that is
            // not hex, or a value beyond 32 bits, makes uint.Parse throw.
            _backColorArgb = string.IsNullOrWhiteSpace(backColor) ? 0u : uint.Parse(backColor.Trim().TrimStart('#'), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
        }

        internal void SaveToXml(XmlDocument xmlDoc, XmlNode parentNode)
        {
            var element = xmlDoc.CreateElement("Zone");
            XmlRead.SetAttribute(xmlDoc, element, "ID", Id.ToString("B"));
            XmlRead.SetAttribute(xmlDoc, element, "Name", Name ?? string.Empty);
            XmlRead.Write(xmlDoc, element, "ZoneType", ZoneType.ToString());
            XmlRead.Write(xmlDoc, element, "Shape", Shape.ToString());
            XmlRead.Write(xmlDoc, element, "OffsetX", OffsetX);
            XmlRead.Write(xmlDoc, element, "OffsetY", OffsetY);
            XmlRead.Write(xmlDoc, element, "Width", Width);
            XmlRead.Write(xmlDoc, element, "Height", Height);
            XmlRead.Write(xmlDoc, element, "CornerRadius", CornerRadius);
            XmlRead.Write(xmlDoc, element, "LabelSide", LabelSide);
            XmlRead.Write(xmlDoc, element, "UserEditable", UserEditable);
            // Only a fill is written. A missing BackColor loads as 0, so zones without a fill
            // round-trip unchanged.
            if (_backColorArgb != 0)
            {
                // X8 keeps leading zeros, so 0x0000FF00 is written as #0000FF00.
                XmlRead.Write(xmlDoc, element, "BackColor", "#" + _backColorArgb.ToString("X8", CultureInfo.InvariantCulture));
            }

            parentNode.AppendChild(element);
        }

        /// <summary>
        /// Record layout is a 16-byte id, a length-prefixed name, then fixed-size fields. Read must
        /// take them in this same order, so any change here changes the format.
        /// </summary>
        internal void Write(BinaryWriter writer)
        {
            writer.Write(Id.ToByteArray());
            // A null name is written as empty and so reads back as "", not null.
            writer.Write(Name ?? string.Empty);
            writer.Write((int)ZoneType);
            writer.Write((int)Shape);
            writer.Write(OffsetX);
            writer.Write(OffsetY);
            writer.Write(Width);
            writer.Write(Height);
            writer.Write(CornerRadius);
            writer.Write(LabelSide);
            writer.Write(UserEditable);
            writer.Write(_backColorArgb);
        }

        internal void Read(BinaryReader reader)
        {
            // Fields come back in the order Write puts them. LabelPartId and ParentLabelPart are
            // not part of this record.
            Id = new Guid(reader.ReadBytes(16));
            Name = reader.ReadString();
            ZoneType = (ZoneType)reader.ReadInt32();
            Shape = (ZoneShape)reader.ReadInt32();
            OffsetX = reader.ReadInt32();
            OffsetY = reader.ReadInt32();
            Width = reader.ReadInt32();
            Height = reader.ReadInt32();
            CornerRadius = reader.ReadInt32();
            LabelSide = reader.ReadInt32();
            UserEditable = reader.ReadBoolean();
            _backColorArgb = reader.ReadUInt32();
        }
    }

    /// <summary>
    /// Memory sizes of the RFID inlay of a part.
    /// </summary>
    [Serializable]
    public class LabelRfidInfo
    {
        public int EPCBankLength { get; set; }

        public int UserBankLength { get; set; }

        public bool HasWriteOnceMemory { get; set; }

        public LabelRfidInfo Clone()
        {
            // All members are value types, so the copy shares nothing with the original.
            return (LabelRfidInfo)MemberwiseClone();
        }
    }

    /// <summary>
    /// A sold variant of a part: its Y number, its catalogue name and its tape colour.
    /// </summary>
    [Serializable]
    public class RelatedPart
    {
        public string YNumber { get; set; }

        public string PartName { get; set; }

        public TapeColor Color { get; set; }

        /// <summary>
        /// Puts the first character of a part name in upper case, so that names entered by hand
        /// match the catalogue names. Null and empty names are returned as they are.
        /// </summary>
        public static string UpdatePartNameByChangingFirstCharacter(string partName)
        {
            if (string.IsNullOrEmpty(partName))
            {
                return partName;
            }

            // The invariant culture keeps the result independent of the machine's culture, so
            // "yellow tape" becomes "Yellow tape".
            return char.ToUpper(partName[0], CultureInfo.InvariantCulture) + partName.Substring(1);
        }

        public RelatedPart Clone()
        {
            // This is a shallow copy, so the clone refers to the same TapeColor instance.
            return (RelatedPart)MemberwiseClone();
        }

        internal void LoadFromXml(PartsDatabase partsDatabase, XmlNode node)
        {
            YNumber = XmlRead.Text(node, "YNumber");
            PartName = XmlRead.Text(node, "PartName");
            var colorId = XmlRead.Guid(node, "TapeColor");
            // Without a non-empty colour id, Color keeps whatever it held before.
            if (colorId != Guid.Empty)
            {
                // With no database or no matching colour, a TapeColor holding only the id is used,
                // so SaveToXml still writes that id back.
                Color = partsDatabase?.TapeColors.FirstOrDefault(c => c.Id == colorId) ?? new TapeColor(colorId);
            }
        }

        internal void SaveToXml(XmlDocument xmlDoc, XmlNode parentNode)
        {
            var element = xmlDoc.CreateElement("RelatedPart");
            XmlRead.SetAttribute(xmlDoc, element, "YNumber", YNumber ?? string.Empty);
            XmlRead.SetAttribute(xmlDoc, element, "PartName", PartName ?? string.Empty);
            // A null Color leaves the TapeColor attribute out.
            if (Color != null)
            {
                XmlRead.SetAttribute(xmlDoc, element, "TapeColor", Color.Id.ToString("B"));
            }

            parentNode.AppendChild(element);
        }
    }
}
