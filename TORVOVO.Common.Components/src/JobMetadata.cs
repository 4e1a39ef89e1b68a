/*
 * Describes a saved print job: the inherited descriptive metadata, an ID, a version number, extra
 * string fields and an ordered collection of JobFileItem entries. WriteXml and ReadXml serialize
 * it by hand. The reader walks nodes in exactly the order the writer emits them and checks few
 * names, so an element or attribute added on one side must be added on the other in the same
 * position. WriteXml writes only the content, and the root element around it comes from the
 * caller. CopyTo and Clone both share the Files collection and the AditionalFields dictionary with
 * the source object; neither copies them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using PrintEngine.Common;
using PrintEngine.Printing;
using PrintEngine.PrinterServices;

namespace TORVOVO.Common.Components
{
    /// <summary>
    /// Class defaining data associated with a Metadata Job object.
    /// </summary>
    [Serializable, XmlRoot("JobMetadata")]
    public class JobMetadata : MetadataBase, IXmlSerializable, ICloneable
    {
        /// <summary>
        /// Nested string constants, referenced as JobMetadata.JobConstants.PrintCopyKey and so on;
        /// because they are const, their values are compiled into every caller.
        /// </summary>
        public static class JobConstants
        {
            public const string PrintCopyKey = "PrintCopyType";
            public const string PrintQuantityKey = "AllJobPrintQuantity";
            public const string PrintCopies_SetAll = "SetAll";
            public const string PrintCopies_SetIndividually = "IndividuallySet";
        }

        #region Public/Internal Field Declarations

        /// <summary>
        /// Starts at 1. WriteXml never writes it and ReadXml never reads it, so a deserialized job
        /// always reports 1.
        /// </summary>
        private int _version = 1;
        private Guid _id;
        private ObservableCollection<JobFileItem> _files;
        private Dictionary<string, string> _aditionalFields;

        #endregion Public/Internal Field Declarations

        #region Constructor(s)

        /// <summary>
        /// Default constructor.
        /// </summary>
        public JobMetadata()
        {
            // Each new job gets a fresh ID and empty collections, so ReadXml can add to Files and
            // AditionalFields straight after construction.
            ID = Guid.NewGuid();
            Files = new ObservableCollection<JobFileItem>();
            AditionalFields = new Dictionary<string, string>();
        }

        public override void CopyTo(IMetadataBase metadata)
        {
            // The base copies the inherited fields first; a target that is not a JobMetadata
            // receives only those and returns at the type check.
            base.CopyTo(metadata);

            var job = metadata as JobMetadata;
            if (job == null)
            {
                return;
            }
            job.ID = ID;
            job.Version = Version;
            // These assign references, so after CopyTo the target and source share one Files
            // collection and one AditionalFields dictionary, and an item added through either
            // shows in both.
            job.Files = Files;
            job.AditionalFields = AditionalFields;
        }

        #endregion Constructor(s)

        #region Public Method(s)

        /// <summary>
        /// Easier way to get the create date as a DateTime object
        /// </summary>
        public DateTime? CreateDateTime
        {
            get
            {
                // Parses with invariant format info; a null, empty or unreadable CreateDate, e.g.
                // "not a date", gives null and does not throw. LastSaveDateTime below follows the
                // same rules.
                if (DateTime.TryParse(CreateDate, DateTimeFormatInfo.InvariantInfo, DateTimeStyles.None, out var date))
                {
                    return date;
                }

                return null;
            }
        }

        /// <summary>
        /// Easier way to get the last save date as a DateTime object
        /// </summary>
        public DateTime? LastSaveDateTime
        {
            get
            {
                if (DateTime.TryParse(LastSaveDate, DateTimeFormatInfo.InvariantInfo, DateTimeStyles.None, out var date))
                {
                    return date;
                }

                return null;
            }
        }

        /// <summary>
        /// Dictionary to allow group label data
        /// to contain more metadata information
        /// as needed.
        /// </summary>
        public Dictionary<string, string> AditionalFields
        {
            get { return _aditionalFields; }

            set { _aditionalFields = value; }
        }

        /// <summary>
        /// GUID for this label record.  Grouped Label Data will
        /// have the same id.
        /// </summary>
        [XmlElement("ID")]
        public Guid ID
        {
            get { return _id; }

            set
            {
                _id = value;
                // Only ID raises a change notification; assigning Version, Files or
                // AditionalFields raises nothing for listeners.
                RaisePropertyChanged();
            }
        }


        /// <summary>
        /// Property to expose the data revision version level of the metadata
        /// </summary>
        [XmlElement("Version")]
        public int Version
        {
            get { return _version; }

            set { _version = value; }
        }

        /// <summary>
        /// Files in the job
        /// </summary>
        [XmlArrayItem("File")]
        public ObservableCollection<JobFileItem> Files
        {
            get { return _files; }

            set { _files = value; }
        }

        #endregion Public Method(s)

        /// <summary>
        /// Manual xml serialization so we don't have to rely upon the reflection API which is time expensive.
        /// </summary>
        #region IXmlSerializable Interface implementations

        public XmlSchema GetSchema()
        {
            // Not implementented intentionally
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            // ReadStartElement consumes the root start tag and leaves the reader on the ID
            // element, which is the position ReadValue expects.
            reader.ReadStartElement();    // Read the header ("JobMetadata")
            // These reads must follow the order of the WriteElementString calls in WriteXml,
            // because ReadValue does not check element names. An empty ID reads as string.Empty,
            // which the Guid constructor rejects with FormatException.
            ID = new Guid(ReadValue(reader));
            FileName = ReadValue(reader);
            FilePath = ReadValue(reader);
            Author = ReadValue(reader);
            Keywords = ReadValue(reader);
            Site = ReadValue(reader);
            Area = ReadValue(reader);
            Equipment = ReadValue(reader);
            Category = ReadValue(reader);
            Application = ReadValue(reader);
            CreateDate = ReadValue(reader);
            LastSaveDate = ReadValue(reader);

            // Read aditional fields if we have them.
            reader.ReadStartElement("AditionalFields");  // Read the header ("AditionalFields")

            // Each pass consumes one Field: Read moves onto Key, and the two ReadValue calls leave
            // the reader on the Field end tag. The Read below then moves to the next Field or to
            // the AditionalFields end tag.
            while (reader.Name == "Field")
            {
                // <Field>
                reader.Read();

                // <Key>
                string key = ReadValue(reader);

                // <Value>
                string value = ReadValue(reader);
                // Dictionary.Add throws ArgumentException when a key repeats, so a document with
                // duplicate Key values fails to load.
                AditionalFields.Add(key, value);

                // </Field>
                reader.Read();
            }

            // If we aren't reading the start element <Files>
            if (!reader.IsStartElement())
            {
                // Returns an AcceptNoElement exception if the nodes Name is null or empty.
                reader.Read();
            }
            // The reader must be on the Files start tag here. An empty AditionalFields element is
            // self-closing, so ReadStartElement above already moved onto Files. A populated one
            // left the reader on its end tag, which the IsStartElement check stepped over.
            reader.ReadStartElement("Files");            // Read the header ("Files")

            // An empty Files element is self-closing, so ReadStartElement moves past it and this
            // loop body never runs.
            while (reader.Name == "File")
            {
                // Built through the JobFileItem constructor, so any optional attribute missing
                // below keeps that constructor's default.
                JobFileItem file = new JobFileItem();

                // Read the attributes for the file item
                reader.MoveToAttribute("ID");
                // These five attributes must be present: the result of MoveToAttribute is not
                // checked here, unlike for the optional ones below, and WriteXml always writes
                // them.
                file.ID = new Guid(reader.Value);
                reader.MoveToAttribute("FileName");
                file.FileName = reader.Value;
                reader.MoveToAttribute("OriginalFilePath");
                file.OriginalFilePath = reader.Value;
                reader.MoveToAttribute("ApplicationName");
                file.ApplicationName = reader.Value;
                reader.MoveToAttribute("Quantity");
                file.Quantity = Convert.ToInt32(reader.Value);

                // Read the print options
                reader.Read();

                // Read from an attribute position moves to the node after the File start tag,
                // normally the PrintOptions element. If that node is anything else, the item is
                // added with default options and the loop tests that node next.
                if (reader.Name == "PrintOptions")
                {
                   
                    reader.MoveToAttribute("LabelsToPrint");
                    // Stored as its byte value, so it is read with Convert.ToByte and cast back.
                    file.PrintOptions.LabelsToPrint = (LabelsToPrint)Convert.ToByte(reader.Value);
                    reader.MoveToAttribute("Collate");
                    file.PrintOptions.Collate = Convert.ToBoolean(reader.Value);
                    reader.MoveToAttribute("PrintLabelsInReverse");
                    file.PrintOptions.PrintLabelsInReverse = Convert.ToBoolean(reader.Value);
                    reader.MoveToAttribute("LabelCopies");
                    file.PrintOptions.LabelCopies = Convert.ToInt32(reader.Value);
                    reader.MoveToAttribute("StartLabel");
                    // StartLabel and EndLabel go into the item's own PrintRange object, which the
                    // constructor creates apart from PrintOptions.PrintRanges, even though they
                    // sit inside the PrintOptions element.
                    file.PrintRange.StartLabel = Convert.ToInt32(reader.Value);
                    reader.MoveToAttribute("EndLabel");
                    file.PrintRange.EndLabel = Convert.ToInt32(reader.Value);
                    // Every attribute from here on is optional: MoveToAttribute returns false when
                    // it is absent, and the default stays in place.
                    if (reader.MoveToAttribute("PrintAdjustmentHorizontal"))
                    {
                        // Adjustments go through ReadDouble so both invariant and culture-specific
                        // decimal text load.
                        file.PrintOptions.PrintAdjustmentHorizontal = ReadDouble(reader.Value);
                    }
                    if (reader.MoveToAttribute("PrintAdjustmentVertical"))
                    {
                        file.PrintOptions.PrintAdjustmentVertical = ReadDouble(reader.Value);
                    }

                    if (reader.MoveToAttribute("DefaultPrinterPartAdjustmentHorizontal"))
                    {
                        file.PrintOptions.DefaultPrinterPartAdjustmentHorizontal = ReadDouble(reader.Value);
                    }
                    if (reader.MoveToAttribute("DefaultPrinterPartAdjustmentVertical"))
                    {
                        file.PrintOptions.DefaultPrinterPartAdjustmentVertical = ReadDouble(reader.Value);
                    }
                    if (reader.MoveToAttribute("DefaultPrinterPartAdjustmentRotation"))
                    {
                        file.PrintOptions.DefaultPrinterPartAdjustmentRotation = ReadDouble(reader.Value);
                    }

                    if (reader.MoveToAttribute("EndOfJobCutOption"))
                    {
                        // Written as the enum's integer, e.g. "2"; Enum.Parse accepts a numeric
                        // string as well as a member name, so either form loads.
                        file.PrintOptions.EndOfJobCutOption = (EndOfJobCutOption)Enum.Parse(typeof(EndOfJobCutOption), reader.Value.ToString());
                    }

                    if (reader.MoveToAttribute("PostPrintEnergyValue"))
                    {
                        file.PrintOptions.PostPrintEnergyValue = Convert.ToInt32(reader.Value.ToString());
                    }

                    if (reader.MoveToAttribute("PostPrintSpeedValue"))
                    {
                        file.PrintOptions.PostPrintSpeedValue = Convert.ToInt32(reader.Value.ToString());
                    }

                    if (reader.MoveToAttribute("PostPrintUserSelectedMode"))
                    {
                        // Written through the enum's ToString, so the attribute holds the member
                        // name, which this case-sensitive Enum.Parse maps back.
                        file.PrintOptions.PostPrintUserSelectedMode = (PostPrintUserSelectedMode)Enum.Parse(typeof(PostPrintUserSelectedMode), reader.Value.ToString());
                    }

                    if (reader.MoveToAttribute("PostPrintUserSelectedPeelMode"))
                    {
                        file.PrintOptions.PostPrintUserSelectedPeelMode = (PostPrintUserSelectedPeelMode)Enum.Parse(typeof(PostPrintUserSelectedPeelMode), reader.Value.ToString());
                    }

                    if (reader.MoveToAttribute("PostPrintAccessoryTypeInstalled"))
                    {
                        file.PrintOptions.PostPrintAccessoryTypeInstalled = (PostPrintAccessoryInstalled)Enum.Parse(typeof(PostPrintAccessoryInstalled), reader.Value.ToString());
                    }

                    if (reader.MoveToAttribute("PostPrintAccessoryCutAfterLabelValue"))
                    {
                        // Attribute and property names differ here; WriteXml pairs them the same
                        // way, so the value round-trips.
                        file.PrintOptions.PostPrintCutAfterRowValue = Convert.ToInt32(reader.Value.ToString());
                    }

                    if (reader.MoveToAttribute("PostPrintAccessoryPerfAfterLabelValue"))
                    {
                        file.PrintOptions.PostPrintPerfAfterRowValue = Convert.ToInt32(reader.Value.ToString());
                    }

                    // The || tries PostPrintUsePrinterSettings first and falls back to
                    // AdvancedSettingsUsePrinterSettings, the name WriteXml emits. Whichever
                    // MoveToAttribute succeeds leaves the reader on that attribute for the Value
                    // read.
                    if (reader.MoveToAttribute("PostPrintUsePrinterSettings") || reader.MoveToAttribute("AdvancedSettingsUsePrinterSettings"))
                    {
                        file.PrintOptions.PostPrintUsePrinterSettings = Convert.ToBoolean(reader.Value.ToString());
                    }

                    // Read additional option for MirrorPrint
                    if (reader.MoveToAttribute("MirrorPrint"))
                    {
                        // Convert.ToBoolean accepts the True and False text that bool.ToString
                        // writes, ignoring case.
                        file.PrintOptions.MirrorPrint = Convert.ToBoolean(reader.Value);
                    }

                    if (reader.MoveToAttribute("Rotate180"))
                    {
                        file.PrintOptions.Rotate180 = Convert.ToBoolean(reader.Value);
                    }

                    if (reader.MoveToAttribute("PrintToFile"))
                    {
                        file.PrintOptions.PrintToFile = Convert.ToBoolean(reader.Value);
                    }

                    if (reader.MoveToAttribute("PrintFileName"))
                    {
                        file.PrintOptions.PrintFileName = reader.Value;
                    }

                    // Read additional option for Color Quality
                    if (reader.MoveToAttribute("ColorQuality"))
                    {
                        file.PrintOptions.ColorQuality = Convert.ToInt32(reader.Value);
                    }

                    if (reader.MoveToAttribute("SetQualityMode"))
                    {
                        file.PrintOptions.SetQualityMode = reader.Value;
                    }

                    // </PrintOptions>
                    reader.Read();

                    // </File>
                    reader.Read();
                }

                // At this point the reader sits on the next File start tag or on the Files end
                // tag.
                Files.Add(file);
            }
            // </Files>
            if (reader.Name == "Files")
            {
                // Steps past the Files end tag. After an empty, self-closing Files element the
                // reader is already beyond it, and this name test fails.
                reader.Read();
            }

            // </JobMetadata>
            // (done by JobMetadataSerializationProvider)
        }

        /// <summary>
        /// Reads a number written with the invariant culture. Files written before that hold the
        /// writer's culture ("0,5"), which the invariant parse refuses and the current culture reads.
        /// </summary>
        private static double ReadDouble(string value)
        {
            double result;
            return double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out result) ? result : Convert.ToDouble(value);
        }

        private string ReadValue(XmlReader reader)
        {
            /*
             * The following xml is produced when writing out the property name
             * <FileName>triangles-anywhere-en.lwl</FileName>
             * <FilePath />
             * Each call to reader.Read() will, in order:
             *  1) Alert us we are on a element (value = "FileName")
             *  2) Alert us we are on a text node (value = "triangles-anywhere-en.lwl")
             *  3) Alert us we are on a end element (value = "FileName")
             *      (for the empty FilePath element)
             *      3) Alert us we are on a start element (value = "FilePath")
             *      4) Alert us we are on a end element (value = "FilePath")
             *
             *  18) Alert us we are on a end element (value = "LastSaveDate")
             */

            reader.Read();                // Gets us to a text node ("triangles-anywhere-en.lwl")
            string value = reader.Value;  // Reading the value of a text node gives us the actual value.  ("triangles-anywhere-en.lwl")

            // An empty value means the element was self-closing. The single Read already moved
            // past it onto the next start tag or the parent's end tag, so returning without
            // further reads keeps the position right for the next call.
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }

            reader.Read();                // Gets us to an end element node ("FileName")
            reader.Read();                // Gets us to the next start element node ("FilePath")

            // Both paths leave the reader on the node after this element, which the next call
            // treats as the next element. A whitespace or comment node between elements would put
            // every later read one node off.
            return value;
        }

        /// <summary>
        /// Writes out the data within JobMetadata.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            // The root element is not written here, matching ReadXml, which consumes the root
            // start tag but leaves its end tag to the caller.
            writer.WriteElementString("ID", ID.ToString());
            // On a string, ToString(CultureInfo.InvariantCulture) returns the same string. Only
            // Site, Area and Equipment map null to empty, so FileName, FilePath, Author, Keywords,
            // Category and Application must be non-null here.
            writer.WriteElementString("FileName", FileName.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("FilePath", FilePath.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("Author", Author.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("Keywords", Keywords.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("Site", Site == null ? string.Empty : Site.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("Area", Area == null ? string.Empty : Area.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("Equipment", Equipment == null ? string.Empty : Equipment.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("Category", Category.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("Application", Application.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("CreateDate", CreateDate);
            writer.WriteElementString("LastSaveDate", LastSaveDate);

            // Always written, even with no fields, because ReadStartElement("AditionalFields") in
            // ReadXml fails without it; with no fields it comes out self-closing.
            writer.WriteStartElement("AditionalFields");

            // The dictionary's enumeration order decides the Field order in the output; ReadXml
            // adds the fields back in document order.
            foreach (KeyValuePair<string, string> kvp in AditionalFields)
            {
                writer.WriteStartElement("Field");                  // <Field>

                writer.WriteElementString("Key", kvp.Key.ToString(CultureInfo.InvariantCulture));
                writer.WriteElementString("Value", kvp.Value.ToString(CultureInfo.InvariantCulture));

                writer.WriteEndElement();                           // </Field>
            }

            writer.WriteEndElement();

            writer.WriteStartElement("Files");                      // <Files>

            foreach (JobFileItem file in Files)
            {
                writer.WriteStartElement("File");                   // <File>
                // OriginalFilePath and ApplicationName must be non-null here for the ToString
                // calls.
                writer.WriteAttributeString("ID", file.ID.ToString());
                writer.WriteAttributeString("FileName", file.FileName.ToString(CultureInfo.InvariantCulture));
                writer.WriteAttributeString("OriginalFilePath", file.OriginalFilePath.ToString(CultureInfo.InvariantCulture));
                writer.WriteAttributeString("ApplicationName", file.ApplicationName.ToString(CultureInfo.InvariantCulture));
                writer.WriteAttributeString("Quantity", file.Quantity.ToString());

                writer.WriteStartElement("PrintOptions");           // <PrintOptions>
                // Cast to byte to match the Convert.ToByte read in ReadXml.
                writer.WriteAttributeString("LabelsToPrint", ((byte)file.PrintOptions.LabelsToPrint).ToString());
                writer.WriteAttributeString("Collate", file.PrintOptions.Collate.ToString());
                writer.WriteAttributeString("PrintLabelsInReverse", file.PrintOptions.PrintLabelsInReverse.ToString());
                writer.WriteAttributeString("LabelCopies", file.PrintOptions.LabelCopies.ToString());
                writer.WriteAttributeString("StartLabel", file.PrintRange.StartLabel.ToString());
                writer.WriteAttributeString("EndLabel", file.PrintRange.EndLabel.ToString());
                // Doubles are written with the invariant culture, so the first, invariant parse in
                // ReadDouble succeeds on any machine.
                writer.WriteAttributeString("PrintAdjustmentHorizontal", file.PrintOptions.PrintAdjustmentHorizontal.ToString(CultureInfo.InvariantCulture));
                writer.WriteAttributeString("PrintAdjustmentVertical", file.PrintOptions.PrintAdjustmentVertical.ToString(CultureInfo.InvariantCulture));
                writer.WriteAttributeString("DefaultPrinterPartAdjustmentHorizontal", file.PrintOptions.DefaultPrinterPartAdjustmentHorizontal.ToString(CultureInfo.InvariantCulture));
                writer.WriteAttributeString("DefaultPrinterPartAdjustmentVertical", file.PrintOptions.DefaultPrinterPartAdjustmentVertical.ToString(CultureInfo.InvariantCulture));
                writer.WriteAttributeString("DefaultPrinterPartAdjustmentRotation", file.PrintOptions.DefaultPrinterPartAdjustmentRotation.ToString(CultureInfo.InvariantCulture));
                writer.WriteAttributeString("EndOfJobCutOption", ((int)file.PrintOptions.EndOfJobCutOption).ToString());
                writer.WriteAttributeString("PostPrintEnergyValue", file.PrintOptions.PostPrintEnergyValue.ToString());
                writer.WriteAttributeString("PostPrintSpeedValue", file.PrintOptions.PostPrintSpeedValue.ToString());
                writer.WriteAttributeString("PostPrintUserSelectedMode", file.PrintOptions.PostPrintUserSelectedMode.ToString());
                writer.WriteAttributeString("PostPrintUserSelectedPeelMode", file.PrintOptions.PostPrintUserSelectedPeelMode.ToString());
                writer.WriteAttributeString("PostPrintAccessoryTypeInstalled", file.PrintOptions.PostPrintAccessoryTypeInstalled.ToString());
                writer.WriteAttributeString("PostPrintSpeedValueMax", file.PrintOptions.PostPrintSpeedMaxValue.ToString());
                writer.WriteAttributeString("PostPrintAccessoryCutAfterLabelValue", file.PrintOptions.PostPrintCutAfterRowValue.ToString());
                writer.WriteAttributeString("PostPrintAccessoryPerfAfterLabelValue", file.PrintOptions.PostPrintPerfAfterRowValue.ToString());
                // Written under the AdvancedSettingsUsePrinterSettings name, which ReadXml accepts
                // as the second of its two names for this setting.
                writer.WriteAttributeString("AdvancedSettingsUsePrinterSettings", file.PrintOptions.PostPrintUsePrinterSettings.ToString());
                // Storing additional option for MirrorPrint
                writer.WriteAttributeString("MirrorPrint",file.PrintOptions.MirrorPrint.ToString());
                writer.WriteAttributeString("Rotate180", file.PrintOptions.Rotate180.ToString());
                writer.WriteAttributeString("PrintToFile", file.PrintOptions.PrintToFile.ToString());
                // A null or empty file name becomes an empty attribute, and ReadXml then assigns
                // string.Empty, not null.
                writer.WriteAttributeString("PrintFileName", (string.IsNullOrEmpty(file.PrintOptions.PrintFileName) ? string.Empty : file.PrintOptions.PrintFileName).ToString());
                writer.WriteAttributeString("ColorQuality", file.PrintOptions.ColorQuality.ToString());
                writer.WriteAttributeString("SetQualityMode", string.IsNullOrEmpty(file.PrintOptions.SetQualityMode) ? string.Empty : file.PrintOptions.SetQualityMode.ToString());
                
                // PrintOptions carries only attributes, so it is written self-closing, and ReadXml
                // relies on this when one Read takes it from that element to the File end tag.
                writer.WriteEndElement();                           // </PrintOptions>
                writer.WriteEndElement();                           // </File>
            }
            writer.WriteEndElement();                               // </Files>
        }

        #endregion IXmlSerializable Interface implementations

        #region ICloneable Interface Members

        public object Clone()
        {
            // MemberwiseClone is shallow: the clone shares Files, AditionalFields and every
            // JobFileItem with the original, and only ID is replaced. For example, adding a file
            // to the clone's Files also adds it to the original's.
            var job = (JobMetadata)MemberwiseClone();
            job.ID = Guid.NewGuid();
            // dont forget to change any other fields here that need to be unique after a clone event
            return job;
        }

        #endregion ICloneable Interface Members
    }
}
