// The label part record of the parts database (a Part element), with its printer types, family,
// zones, related parts, RFID data and printer adjustments. Sizes are in part units
// (ten-thousandths of an inch).
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml;
using PrintEngine.Common;

namespace PrintEngine.LabelPartsDB
{
    [Serializable]
    public class LabelPartInfo : INotifyPropertyChanged, IDisposable
    {
        private const string RecordId = "LP-1";
        /// <summary>
        /// A size of 10000 part units is one inch.
        /// </summary>
        private const double PartUnitsPerInch = 10000.0;

        private Guid _id;
        private string _name;
        private string _defaultYNumber;
        private string _description;
        private LabelFamilyInfo _familyInfo;
        private bool _isFactoryDefined;
        private bool _isCustom;
        private bool _isPrePrinted;
        private bool _isContinuous;
        private bool _isDoubleSided;
        private bool _isRigid;
        private bool _isSlitSleeve;
        private bool _isRfidPart;
        private bool _isXYCuttable;
        private bool _dontPrintTrailer;
        private PartSensorType _sensorType = PartSensorType.None;
        private int _width;
        private int _height;
        private int? _originalHeight;
        private int _marginLeft;
        private int _marginTop;
        private int _gapHorizontal;
        private int _gapVertical;
        private int _unPrintableLeft;
        private int _unPrintableTop;
        /// <summary>
        /// One row and one column unless the record says otherwise. LoadFromXml uses the same
        /// default.
        /// </summary>
        private int _rowsPerSheet = 1;
        private int _columnsPerSheet = 1;
        private double _rotation;
        private int _webWidth;
        private double _maxZoneRotation;
        private LabelOutputOrientation _outputOrientation;
        private ColorType _colorType = ColorType.Monochrome;
        private System.Drawing.Color? _tapeColorArgb;
        private LabelRfidInfo _rfidInfo;
        private int _substrateMode;

        /// <summary>
        /// The handlers are not serialized with the part.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        public LabelPartInfo()
        {
        }

        public LabelPartInfo(Guid id)
        {
            _id = id;
        }

        /// <summary>
        /// A copy of <paramref name="partInfo"/> (see Clone).
        /// </summary>
        public LabelPartInfo(LabelPartInfo partInfo) : this(partInfo.Id, partInfo)
        {
        }

        /// <summary>
        /// A copy of <paramref name="partInfo"/> under the id <paramref name="id"/>.
        /// </summary>
        public LabelPartInfo(Guid id, LabelPartInfo partInfo)
        {
            // CopyTo also carries over the source id and the zones' part id. Both are overwritten
            // next, so the copy and its zones agree on the new id.
            partInfo.CopyTo(this);
            _id = id;
            foreach (var zone in Zones)
            {
                zone.LabelPartId = id;
            }
        }

        #region properties

        public Guid Id { get { return _id; } set { Set(ref _id, value); } }

        public string Name { get { return _name; } set { Set(ref _name, value); } }

        public string DefaultYNumber { get { return _defaultYNumber; } set { Set(ref _defaultYNumber, value); } }

        public string Description { get { return _description; } set { Set(ref _description, value); } }

        public LabelFamilyInfo FamilyInfo { get { return _familyInfo; } set { Set(ref _familyInfo, value); } }

        public bool IsFactoryDefined { get { return _isFactoryDefined; } set { Set(ref _isFactoryDefined, value); } }

        /// <summary>
        /// True for a part of the user's custom parts file.
        /// </summary>
        public bool IsCustom { get { return _isCustom; } set { Set(ref _isCustom, value); } }

        public bool IsPrePrinted { get { return _isPrePrinted; } set { Set(ref _isPrePrinted, value); } }

        public bool IsContinuous { get { return _isContinuous; } set { Set(ref _isContinuous, value); } }

        public bool IsDoubleSided { get { return _isDoubleSided; } set { Set(ref _isDoubleSided, value); } }

        public bool IsRigid { get { return _isRigid; } set { Set(ref _isRigid, value); } }

        public bool IsSlitSleeve { get { return _isSlitSleeve; } set { Set(ref _isSlitSleeve, value); } }

        public bool IsRfidPart { get { return _isRfidPart; } set { Set(ref _isRfidPart, value); } }

        public bool IsXYCuttable { get { return _isXYCuttable; } set { Set(ref _isXYCuttable, value); } }

        public bool DontPrintTrailer { get { return _dontPrintTrailer; } set { Set(ref _dontPrintTrailer, value); } }

        public PartSensorType SensorType { get { return _sensorType; } set { Set(ref _sensorType, value); } }

        public int Width { get { return _width; } set { Set(ref _width, value); } }

        public int Height { get { return _height; } set { Set(ref _height, value); } }

        /// <summary>
        /// The height the part had in the database, before any change of length in a design; null
        /// when the record gives none.
        /// </summary>
        public int? OriginalHeight { get { return _originalHeight; } set { Set(ref _originalHeight, value); } }

        public int MarginLeft { get { return _marginLeft; } set { Set(ref _marginLeft, value); } }

        public int MarginTop { get { return _marginTop; } set { Set(ref _marginTop, value); } }

        public int GapHorizontal { get { return _gapHorizontal; } set { Set(ref _gapHorizontal, value); } }

        public int GapVertical { get { return _gapVertical; } set { Set(ref _gapVertical, value); } }

        public int UnPrintableLeft { get { return _unPrintableLeft; } set { Set(ref _unPrintableLeft, value); } }

        public int UnPrintableTop { get { return _unPrintableTop; } set { Set(ref _unPrintableTop, value); } }

        public int RowsPerSheet { get { return _rowsPerSheet; } set { Set(ref _rowsPerSheet, value); } }

        public int ColumnsPerSheet { get { return _columnsPerSheet; } set { Set(ref _columnsPerSheet, value); } }

        /// <summary>
        /// Rotation of the printed image in degrees.
        /// </summary>
        public double Rotation { get { return _rotation; } set { Set(ref _rotation, value); } }

        /// <summary>
        /// Width of the liner, in part units.
        /// </summary>
        public int WebWidth { get { return _webWidth; } set { Set(ref _webWidth, value); } }

        public double MaxZoneRotation { get { return _maxZoneRotation; } set { Set(ref _maxZoneRotation, value); } }

        public LabelOutputOrientation OutputOrientation { get { return _outputOrientation; } set { Set(ref _outputOrientation, value); } }

        public ColorType ColorType { get { return _colorType; } set { Set(ref _colorType, value); } }

        /// <summary>
        /// The tape colour a printer reported for an installed supply, if any.
        /// </summary>
        public System.Drawing.Color? TapeColorArgb { get { return _tapeColorArgb; } set { Set(ref _tapeColorArgb, value); } }

        public LabelRfidInfo RfidInfo { get { return _rfidInfo; } set { Set(ref _rfidInfo, value); } }

        /// <summary>
        /// The substrate mode a printer reported for the installed supply (its own numbering).
        /// </summary>
        public int SubstrateMode { get { return _substrateMode; } set { Set(ref _substrateMode, value); } }

        /// <summary>
        /// The setters are private so CopyTo can give a copy its own lists.
        /// </summary>
        public ObservableCollection<PrinterTypeInfo> PrinterTypes { get; private set; } = new ObservableCollection<PrinterTypeInfo>();

        public ObservableCollection<RelatedPart> RelatedParts { get; private set; } = new ObservableCollection<RelatedPart>();

        public ObservableCollection<LabelZoneInfo> Zones { get; private set; } = new ObservableCollection<LabelZoneInfo>();

        public ObservableCollection<PrinterAdjustment> PrinterAdjustments { get; private set; } = new ObservableCollection<PrinterAdjustment>();

        /// <summary>
        /// Free slot for the caller's own data; not saved.
        /// </summary>
        [NonSerialized]
        private object _tag;

        public object Tag { get { return _tag; } set { _tag = value; } }

        /// <summary>
        /// Length of one page of labels along the feed, in inches: the rows of labels and the gaps
        /// between and after them.
        /// </summary>
        public double LabelPageLength
        {
            // A RowsPerSheet below 1 counts as one row. Each row adds its height plus the gap
            // after it. Example: Height 10000, GapVertical 1250 and 2 rows give 2 * 11250 / 10000
            // = 2.25 in.
            get { return Math.Max(1, RowsPerSheet) * (Height + GapVertical) / PartUnitsPerInch; }
        }

        /// <summary>
        /// Width of one page of labels across the feed, in inches.
        /// </summary>
        public double LabelPageWidth
        {
            // Unlike the length, the gap counts only between columns. Example: Width 20000,
            // GapHorizontal 1000 and 3 columns give (3 * 21000 - 1000) / 10000 = 6.2 in.
            get { return (Math.Max(1, ColumnsPerSheet) * (Width + GapHorizontal) - GapHorizontal) / PartUnitsPerInch; }
        }

        /// <summary>
        /// The page length less the unprintable strip at its top and bottom, in inches.
        /// </summary>
        public double LabelPagePrintableLength
        {
            // The same strip is taken at top and bottom. Example: a 2.25 in page with
            // UnPrintableTop 500 gives 2.25 - 1000 / 10000 = 2.15 in.
            get { return LabelPageLength - 2 * UnPrintableTop / PartUnitsPerInch; }
        }

        /// <summary>
        /// The page width less the unprintable strip at its left and right, in inches.
        /// </summary>
        public double LabelPagePrintableWidth
        {
            // Example: a 6.2 in page with UnPrintableLeft 250 gives 6.2 - 0.05 = 6.15 in.
            get { return LabelPageWidth - 2 * UnPrintableLeft / PartUnitsPerInch; }
        }

        #endregion

        #region methods

        /// <summary>
        /// Sets both the part id and the parent before adding. The loaders rely on this, so Id must
        /// be set before any zones are added.
        /// </summary>
        public void AddZone(LabelZoneInfo zone)
        {
            zone.LabelPartId = Id;
            zone.ParentLabelPart = this;
            Zones.Add(zone);
        }

        /// <summary>
        /// True when one of this part's related parts has the Y number or the name of the installed
        /// part; with <paramref name="requireTapeColorMatch"/> its tape colour must also be
        /// <paramref name="tapeColor"/>.
        /// </summary>
        public bool DoesInstalledPartMatchWithCurrentRelatedParts(LabelPartInfo installedPart, TapeColor tapeColor, bool requireTapeColorMatch)
        {
            if (installedPart == null)
            {
                return false;
            }

            // An empty Y number or name in a related part never matches. With
            // requireTapeColorMatch, a null tapeColor or a related part without a colour gives
            // false. Without it, colour is ignored.
            return RelatedParts.Any(r =>
                ((!string.IsNullOrEmpty(r.YNumber) && string.Equals(r.YNumber, installedPart.DefaultYNumber, StringComparison.OrdinalIgnoreCase))
                 || (!string.IsNullOrEmpty(r.PartName) && string.Equals(r.PartName, installedPart.Name, StringComparison.OrdinalIgnoreCase)))
                && (!requireTapeColorMatch || (tapeColor != null && r.Color != null && r.Color.Id == tapeColor.Id)));
        }

        /// <summary>
        /// A copy whose lists are new, holding copies of the zones, related parts and adjustments;
        /// printer types, family and colours are shared.
        /// </summary>
        public LabelPartInfo Clone()
        {
            // Same as the copy constructor, so Id is kept.
            return new LabelPartInfo(this);
        }

        private void CopyTo(LabelPartInfo clone)
        {
            // Copies every private instance field of this class by reflection, including _tag and
            // the backing fields of the list properties. Values go in directly, so the copy raises
            // no PropertyChanged. The lists are replaced below, so none stays shared.
            foreach (var field in typeof(LabelPartInfo).GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic))
            {
                // The event's field is skipped, so the source's handlers are not carried onto the
                // clone.
                if (field.Name != nameof(PropertyChanged))
                {
                    field.SetValue(clone, field.GetValue(this));
                }
            }

            // New list, same PrinterTypeInfo objects: the printer types stay shared with the
            // source.
            clone.PrinterTypes = new ObservableCollection<PrinterTypeInfo>(PrinterTypes);
            clone.RelatedParts = new ObservableCollection<RelatedPart>(RelatedParts.Select(r => r.Clone()));
            clone.Zones = new ObservableCollection<LabelZoneInfo>();
            foreach (var zone in Zones)
            {
                var zoneCopy = zone.Clone();
                // Each zone copy points to the clone, not the source, as its parent.
                zoneCopy.ParentLabelPart = clone;
                clone.Zones.Add(zoneCopy);
            }

            clone.PrinterAdjustments = new ObservableCollection<PrinterAdjustment>(PrinterAdjustments.Select(a => new PrinterAdjustment(a)));
            // Set through the property, but the clone has no handlers yet, so nobody is notified.
            clone.RfidInfo = RfidInfo?.Clone();
        }

        /// <summary>
        /// True when the default Y number or a related part's Y number contains
        /// <paramref name="yNumber"/> (case ignored).
        /// </summary>
        public bool MatchesYNumberString(string yNumber)
        {
            // An empty filter matches every part.
            if (string.IsNullOrEmpty(yNumber))
            {
                return true;
            }

            // Substring match, so a partial Y number finds every part whose Y number contains it.
            return (DefaultYNumber != null && DefaultYNumber.IndexOf(yNumber, StringComparison.OrdinalIgnoreCase) >= 0)
                   || RelatedParts.Any(r => r.YNumber != null && r.YNumber.IndexOf(yNumber, StringComparison.OrdinalIgnoreCase) >= 0);
        }

        /// <summary>
        /// Lets go of the caller's Tag and of the property change handlers.
        /// </summary>
        public void Dispose()
        {
            Tag = null;
            PropertyChanged = null;
        }

        /// <summary>
        /// The part as a stand-alone Part element, as stored in a design's header.
        /// </summary>
        public string GetBasicDataXmlString()
        {
            var xmlDoc = new XmlDocument();
            // With the document as parent, the Part element becomes the document element.
            SaveToXml(xmlDoc, xmlDoc);
            return xmlDoc.OuterXml;
        }

        /// <summary>
        /// Reads a part written by GetBasicDataXmlString; null for an empty string.
        /// </summary>
        public static LabelPartInfo CreateFromBasicData(string basicData)
        {
            // Null, empty or whitespace text gives null, not an empty part.
            if (string.IsNullOrWhiteSpace(basicData))
            {
                return null;
            }

            var xmlDoc = new XmlDocument();
            // Malformed text throws XmlException.
            xmlDoc.LoadXml(basicData);
            var part = new LabelPartInfo();
            // With no database, family, printer types and colours come from the ids and names in
            // the element.
            part.LoadFromXml(null, xmlDoc.DocumentElement);
            return part;
        }

        public override string ToString()
        {
            return Name;
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            // No event fires when the value is unchanged. Equals(object, object) also handles null
            // on either side.
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            OnPropertyChanged(propertyName);
        }

        #endregion

        #region xml

        /// <summary>
        /// Reads a Part element. Printer types, family and tape colours are taken from
        /// <paramref name="partsDatabase"/> by id; without a database (or when it lacks them) they
        /// are built from the ids and names written in the element.
        /// </summary>
        public void LoadFromXml(PartsDatabase partsDatabase, XmlNode node)
        {
            // Each setter raises PropertyChanged when its value changes. Id is set first because
            // AddZone below stamps it on every zone.
            Id = XmlRead.Guid(node, "ID");
            Name = XmlRead.Text(node, "Name");
            DefaultYNumber = XmlRead.Text(node, "DefaultYNumber");

            var familyNode = node.SelectSingleNode("./Family");
            // Without a Family element, FamilyInfo keeps whatever value it had before this call.
            if (familyNode != null)
            {
                var familyId = XmlRead.Guid(familyNode, "ID");
                // A database that lacks the id falls back to a family built from the element.
                FamilyInfo = partsDatabase?.GetLabelFamilyInfoById(familyId) ?? new LabelFamilyInfo(familyId, XmlRead.Text(familyNode, "Name"));
            }

            IsFactoryDefined = XmlRead.Bool(node, "IsFactoryDefined");
            IsCustom = XmlRead.Bool(node, "IsCustom");
            IsPrePrinted = XmlRead.Bool(node, "IsPrePrinted");
            IsContinuous = XmlRead.Bool(node, "IsContinuous");
            IsDoubleSided = XmlRead.Bool(node, "IsDoubleSided");
            IsRigid = XmlRead.Bool(node, "IsRigid");
            IsSlitSleeve = XmlRead.Bool(node, "IsSlitSleeve");
            IsRfidPart = XmlRead.Bool(node, "IsRfidPart");
            IsXYCuttable = XmlRead.Bool(node, "IsXYCuttable");
            DontPrintTrailer = XmlRead.Bool(node, "DontPrintTrailer");
            SensorType = XmlRead.Enum(node, "SensorType", PartSensorType.None);
            Description = XmlRead.Text(node, "Description");
            SubstrateMode = XmlRead.Int(node, "SubstrateMode");
            Width = XmlRead.Int(node, "Width");
            Height = XmlRead.Int(node, "Height");
            // A missing or blank OriginalHeight leaves it null rather than zero.
            OriginalHeight = string.IsNullOrWhiteSpace(XmlRead.Text(node, "OriginalHeight")) ? (int?)null : XmlRead.Int(node, "OriginalHeight");
            MarginLeft = XmlRead.Int(node, "MarginLeft");
            MarginTop = XmlRead.Int(node, "MarginTop");
            GapHorizontal = XmlRead.Int(node, "GapHorizontal");
            GapVertical = XmlRead.Int(node, "GapVertical");
            UnPrintableLeft = XmlRead.Int(node, "UnPrintableLeft");
            UnPrintableTop = XmlRead.Int(node, "UnPrintableTop");
            // Missing counts default to one, matching the field initializers.
            RowsPerSheet = XmlRead.Int(node, "RowsPerSheet", 1);
            ColumnsPerSheet = XmlRead.Int(node, "ColumnsPerSheet", 1);
            Rotation = XmlRead.Double(node, "Rotation");
            WebWidth = XmlRead.Int(node, "WebWidth");
            MaxZoneRotation = XmlRead.Double(node, "MaxZoneRotation");
            OutputOrientation = XmlRead.Enum(node, "OutputOrientation", LabelOutputOrientation.Portrait);
            ColorType = XmlRead.Enum(node, "ColorType", ColorType.Monochrome);

            // Lists are cleared first, so loading into a used object replaces them rather than
            // appending.
            PrinterTypes.Clear();
            foreach (XmlNode printerTypeNode in node.SelectNodes("./PrinterTypes/PrinterType"))
            {
                var printerTypeId = XmlRead.Guid(printerTypeNode, "ID");
                // Same fallback for each printer type.
                PrinterTypes.Add(partsDatabase?.GetPrinterTypeInfoById(printerTypeId) ?? new PrinterTypeInfo(printerTypeId, XmlRead.Text(printerTypeNode, "Name")));
            }

            RelatedParts.Clear();
            foreach (XmlNode relatedPartNode in node.SelectNodes("./RelatedParts/RelatedPart"))
            {
                var relatedPart = new RelatedPart();
                relatedPart.LoadFromXml(partsDatabase, relatedPartNode);
                RelatedParts.Add(relatedPart);
            }

            Zones.Clear();
            foreach (XmlNode zoneNode in node.SelectNodes("./Zones/Zone"))
            {
                var zone = new LabelZoneInfo();
                // The zone reads its own element, then AddZone links it to this part.
                zone.LoadFromXml(zoneNode);
                AddZone(zone);
            }

            PrinterAdjustments.Clear();
            foreach (XmlNode adjustmentNode in node.SelectNodes("./PrinterAdjustments/PrinterAdjustment"))
            {
                var adjustment = new PrinterAdjustment();
                adjustment.LoadFromXml(adjustmentNode);
                PrinterAdjustments.Add(adjustment);
            }

            var rfidNode = node.SelectSingleNode("./RfidInfo");
            // A missing RfidInfo element clears any earlier RFID data.
            RfidInfo = rfidNode == null ? null : new LabelRfidInfo
            {
                EPCBankLength = XmlRead.Int(rfidNode, "EPCBankLength"),
                UserBankLength = XmlRead.Int(rfidNode, "UserBankLength"),
                HasWriteOnceMemory = XmlRead.Bool(rfidNode, "HasWriteOnceMemory"),
            };
        }

        public void SaveToXml(XmlDocument xmlDoc, XmlNode parentNode)
        {
            var element = xmlDoc.CreateElement("Part");
            // "B" writes the id in braces.
            XmlRead.SetAttribute(xmlDoc, element, "ID", Id.ToString("B"));
            XmlRead.SetAttribute(xmlDoc, element, "Name", Name ?? string.Empty);
            XmlRead.Write(xmlDoc, element, "DefaultYNumber", DefaultYNumber);
            if (FamilyInfo != null)
            {
                var familyElement = xmlDoc.CreateElement("Family");
                XmlRead.SetAttribute(xmlDoc, familyElement, "ID", FamilyInfo.Id.ToString("B"));
                XmlRead.SetAttribute(xmlDoc, familyElement, "Name", FamilyInfo.Name ?? string.Empty);
                element.AppendChild(familyElement);
            }

            XmlRead.Write(xmlDoc, element, "IsFactoryDefined", IsFactoryDefined);
            XmlRead.Write(xmlDoc, element, "IsCustom", IsCustom);
            XmlRead.Write(xmlDoc, element, "IsPrePrinted", IsPrePrinted);
            XmlRead.Write(xmlDoc, element, "IsContinuous", IsContinuous);
            XmlRead.Write(xmlDoc, element, "IsDoubleSided", IsDoubleSided);
            XmlRead.Write(xmlDoc, element, "IsRigid", IsRigid);
            XmlRead.Write(xmlDoc, element, "IsSlitSleeve", IsSlitSleeve);
            XmlRead.Write(xmlDoc, element, "IsRfidPart", IsRfidPart);
            XmlRead.Write(xmlDoc, element, "IsXYCuttable", IsXYCuttable);
            XmlRead.Write(xmlDoc, element, "DontPrintTrailer", DontPrintTrailer);
            XmlRead.Write(xmlDoc, element, "SensorType", SensorType.ToString());
            if (Description != null)
            {
                XmlRead.Write(xmlDoc, element, "Description", Description);
            }

            XmlRead.Write(xmlDoc, element, "SubstrateMode", SubstrateMode);

            XmlRead.Write(xmlDoc, element, "Width", Width);
            XmlRead.Write(xmlDoc, element, "Height", Height);
            // Written only when set, so reading gives null again.
            if (OriginalHeight.HasValue)
                XmlRead.Write(xmlDoc, element, "OriginalHeight", OriginalHeight.Value);
            XmlRead.Write(xmlDoc, element, "MarginLeft", MarginLeft);
            XmlRead.Write(xmlDoc, element, "MarginTop", MarginTop);
            XmlRead.Write(xmlDoc, element, "GapHorizontal", GapHorizontal);
            XmlRead.Write(xmlDoc, element, "GapVertical", GapVertical);
            XmlRead.Write(xmlDoc, element, "UnPrintableLeft", UnPrintableLeft);
            XmlRead.Write(xmlDoc, element, "UnPrintableTop", UnPrintableTop);
            XmlRead.Write(xmlDoc, element, "RowsPerSheet", RowsPerSheet);
            XmlRead.Write(xmlDoc, element, "ColumnsPerSheet", ColumnsPerSheet);
            XmlRead.Write(xmlDoc, element, "Rotation", Rotation);
            XmlRead.Write(xmlDoc, element, "WebWidth", WebWidth);
            XmlRead.Write(xmlDoc, element, "MaxZoneRotation", MaxZoneRotation);
            XmlRead.Write(xmlDoc, element, "OutputOrientation", OutputOrientation.ToString());
            XmlRead.Write(xmlDoc, element, "ColorType", ColorType.ToString());

            var listElement = xmlDoc.CreateElement("PrinterTypes");
            element.AppendChild(listElement);
            foreach (var printerType in PrinterTypes)
            {
                printerType.SaveToXml(xmlDoc, listElement);
            }

            listElement = xmlDoc.CreateElement("RelatedParts");
            element.AppendChild(listElement);
            foreach (var relatedPart in RelatedParts)
            {
                relatedPart.SaveToXml(xmlDoc, listElement);
            }

            listElement = xmlDoc.CreateElement("Zones");
            element.AppendChild(listElement);
            foreach (var zone in Zones)
            {
                zone.SaveToXml(xmlDoc, listElement);
            }

            listElement = xmlDoc.CreateElement("PrinterAdjustments");
            element.AppendChild(listElement);
            foreach (var adjustment in PrinterAdjustments)
            {
                adjustment.SaveToXml(xmlDoc, listElement);
            }

            if (RfidInfo != null)
            {
                var rfidElement = xmlDoc.CreateElement("RfidInfo");
                XmlRead.Write(xmlDoc, rfidElement, "EPCBankLength", RfidInfo.EPCBankLength);
                XmlRead.Write(xmlDoc, rfidElement, "UserBankLength", RfidInfo.UserBankLength);
                XmlRead.Write(xmlDoc, rfidElement, "HasWriteOnceMemory", RfidInfo.HasWriteOnceMemory);
                element.AppendChild(rfidElement);
            }

            parentNode.AppendChild(element);
        }

        #endregion

        #region optimized (binary) records

        /// <summary>
        /// Writes the part for the binary cache; printer types, family and tape colours are written
        /// as their index in the database's lists (-1 when not there).
        /// </summary>
        public void WriteOptimizedPartsDbRecords(BinaryWriter writer, GuidToIndexMapper tapeColors, GuidToIndexMapper printerTypes, GuidToIndexMapper families)
        {
            // The field order here must match ReadOptimizedPartsDbRecords exactly. The record
            // holds no names or lengths, so a change on one side alone shifts every later read.
            writer.Write(RecordId);
            writer.Write(Id.ToByteArray());
            writer.Write(Name ?? string.Empty);
            // A flag before the string keeps null apart from the empty string after reading.
            writer.Write(DefaultYNumber != null);
            writer.Write(DefaultYNumber ?? string.Empty);
            // An index into the database's family list, or -1 for no family.
            writer.Write(FamilyInfo == null ? -1 : families.GetIndex(FamilyInfo.Id));
            writer.Write(IsFactoryDefined);
            writer.Write(IsCustom);
            writer.Write(IsPrePrinted);
            writer.Write(IsContinuous);
            writer.Write(IsDoubleSided);
            writer.Write(IsRigid);
            writer.Write(IsSlitSleeve);
            writer.Write(IsRfidPart);
            writer.Write(IsXYCuttable);
            writer.Write(DontPrintTrailer);
            writer.Write((int)SensorType);
            writer.Write(Description != null);
            writer.Write(Description ?? string.Empty);
            writer.Write(SubstrateMode);
            writer.Write(Width);
            writer.Write(Height);
            // The 0 is written even without a value so the layout stays fixed. The flag decides
            // whether it counts.
            writer.Write(OriginalHeight.HasValue);
            writer.Write(OriginalHeight ?? 0);
            writer.Write(MarginLeft);
            writer.Write(MarginTop);
            writer.Write(GapHorizontal);
            writer.Write(GapVertical);
            writer.Write(UnPrintableLeft);
            writer.Write(UnPrintableTop);
            writer.Write(RowsPerSheet);
            writer.Write(ColumnsPerSheet);
            writer.Write(Rotation);
            writer.Write(WebWidth);
            writer.Write(MaxZoneRotation);
            writer.Write((int)OutputOrientation);
            writer.Write((int)ColorType);

            writer.Write(PrinterTypes.Count);
            foreach (var printerType in PrinterTypes)
            {
                // GetIndex gives -1 for a printer type not in the database, and the reader drops
                // such entries.
                writer.Write(printerTypes.GetIndex(printerType.Id));
            }

            writer.Write(RelatedParts.Count);
            foreach (var relatedPart in RelatedParts)
            {
                writer.Write(relatedPart.YNumber ?? string.Empty);
                writer.Write(relatedPart.PartName ?? string.Empty);
                writer.Write(relatedPart.Color == null ? -1 : tapeColors.GetIndex(relatedPart.Color.Id));
            }

            writer.Write(Zones.Count);
            foreach (var zone in Zones)
            {
                zone.Write(writer);
            }

            writer.Write(PrinterAdjustments.Count);
            foreach (var adjustment in PrinterAdjustments)
            {
                adjustment.WriteOptimizedPartsDbRecords(writer);
            }

            writer.Write(RfidInfo != null);
            if (RfidInfo != null)
            {
                writer.Write(RfidInfo.EPCBankLength);
                writer.Write(RfidInfo.UserBankLength);
                writer.Write(RfidInfo.HasWriteOnceMemory);
            }
        }

        /// <summary>
        /// Reads a record written by WriteOptimizedPartsDbRecords; the arrays are the database's
        /// lists in the order they were written.
        /// </summary>
        public void ReadOptimizedPartsDbRecords(BinaryReader reader, TapeColor[] tapeColors, PrinterTypeInfo[] printerTypes, LabelFamilyInfo[] families)
        {
            // Reads past the record marker written first. Its value is not compared.
            reader.ReadString();
            // Guid.ToByteArray always gives 16 bytes.
            Id = new Guid(reader.ReadBytes(16));
            Name = reader.ReadString();
            bool hasYNumber = reader.ReadBoolean();
            string yNumber = reader.ReadString();
            DefaultYNumber = hasYNumber ? yNumber : null;
            int familyIndex = reader.ReadInt32();
            // -1 means no family. Any other index must lie within the array passed in.
            FamilyInfo = familyIndex >= 0 ? families[familyIndex] : null;
            IsFactoryDefined = reader.ReadBoolean();
            IsCustom = reader.ReadBoolean();
            IsPrePrinted = reader.ReadBoolean();
            IsContinuous = reader.ReadBoolean();
            IsDoubleSided = reader.ReadBoolean();
            IsRigid = reader.ReadBoolean();
            IsSlitSleeve = reader.ReadBoolean();
            IsRfidPart = reader.ReadBoolean();
            IsXYCuttable = reader.ReadBoolean();
            DontPrintTrailer = reader.ReadBoolean();
            SensorType = (PartSensorType)reader.ReadInt32();
            bool hasDescription = reader.ReadBoolean();
            string description = reader.ReadString();
            Description = hasDescription ? description : null;
            SubstrateMode = reader.ReadInt32();
            Width = reader.ReadInt32();
            Height = reader.ReadInt32();
            bool hasOriginalHeight = reader.ReadBoolean();
            int originalHeight = reader.ReadInt32();
            OriginalHeight = hasOriginalHeight ? originalHeight : (int?)null;
            MarginLeft = reader.ReadInt32();
            MarginTop = reader.ReadInt32();
            GapHorizontal = reader.ReadInt32();
            GapVertical = reader.ReadInt32();
            UnPrintableLeft = reader.ReadInt32();
            UnPrintableTop = reader.ReadInt32();
            RowsPerSheet = reader.ReadInt32();
            ColumnsPerSheet = reader.ReadInt32();
            Rotation = reader.ReadDouble();
            WebWidth = reader.ReadInt32();
            MaxZoneRotation = reader.ReadDouble();
            OutputOrientation = (LabelOutputOrientation)reader.ReadInt32();
            ColorType = (ColorType)reader.ReadInt32();

            PrinterTypes.Clear();
            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                int index = reader.ReadInt32();
                // A negative index, meaning a printer type not found when writing, is left out of
                // the list.
                if (index >= 0)
                {
                    PrinterTypes.Add(printerTypes[index]);
                }
            }

            RelatedParts.Clear();
            count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                // Initializers run in order, so YNumber is read before PartName, as they were
                // written.
                var relatedPart = new RelatedPart { YNumber = reader.ReadString(), PartName = reader.ReadString() };
                int colorIndex = reader.ReadInt32();
                // -1 means the related part has no colour.
                relatedPart.Color = colorIndex >= 0 ? tapeColors[colorIndex] : null;
                RelatedParts.Add(relatedPart);
            }

            Zones.Clear();
            count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                var zone = new LabelZoneInfo();
                zone.Read(reader);
                // AddZone stamps the Id read above on each zone.
                AddZone(zone);
            }

            PrinterAdjustments.Clear();
            count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                var adjustment = new PrinterAdjustment();
                adjustment.ReadOptimizedPartsDbRecords(reader);
                PrinterAdjustments.Add(adjustment);
            }

            // Read in the order written: EPC bank length, user bank length, then the write-once
            // flag.
            RfidInfo = reader.ReadBoolean()
                ? new LabelRfidInfo { EPCBankLength = reader.ReadInt32(), UserBankLength = reader.ReadInt32(), HasWriteOnceMemory = reader.ReadBoolean() }
                : null;
        }

        #endregion
    }
}
