// Written for the build: the inkjet print-quality modes per label part (Y number) and substrate
// (B number), with the colour-profile files of each mode. Read by the print processor (PrintEngine.Printing.Direct)
// to set up the image pipeline, and by the print dialog (TORVOVO.Common.Components) and the batch print
// app (TORVOVO.BatchPrint.App) to list the modes.
// One XML file per printer family in the given folder; a missing file leaves that database null.
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace PrintEngine.Printing
{
    public class InkjetPrintQualityModeDatabases
    {
        public const string J7300FileName = "J7300PrintQuality.xml";
        public const string M811JFileName = "M811JPrintQuality.xml";

        public InkjetPrintQualityModeDatabases(string folder)
        {
            J7300PrintQualityDataBase = InkjetPrintQualityModeDatabase.Load(Path.Combine(folder ?? string.Empty, J7300FileName));
            M811JPrintQualityDataBase = InkjetPrintQualityModeDatabase.Load(Path.Combine(folder ?? string.Empty, M811JFileName));
        }

        public InkjetPrintQualityModeDatabase J7300PrintQualityDataBase { get; private set; }

        public InkjetPrintQualityModeDatabase M811JPrintQualityDataBase { get; private set; }
    }

    [XmlRoot("InkjetPrintQualityModes")]
    public class InkjetPrintQualityModeDatabase
    {
        [XmlElement("PrintQuality")]
        public List<InkjetPrintQualityInfo> InkjetPrintQualityInfos { get; set; } = new List<InkjetPrintQualityInfo>();

        /// <summary>The database in <paramref name="path"/>, or null when there is no such file.</summary>
        public static InkjetPrintQualityModeDatabase Load(string path)
        {
            if (!File.Exists(path))
                return null;
            using (var stream = File.OpenRead(path))
                return (InkjetPrintQualityModeDatabase)new XmlSerializer(typeof(InkjetPrintQualityModeDatabase)).Deserialize(stream);
        }
    }

    public class InkjetPrintQualityInfo
    {
        [XmlAttribute]
        public bool IsDefault { get; set; }

        [XmlElement("YNumber")]
        public List<string> YNumbers { get; set; } = new List<string>();

        [XmlElement("BNumber")]
        public List<string> BNumbers { get; set; } = new List<string>();

        [XmlElement("Setting")]
        public List<PrintSettings> Settings { get; set; } = new List<PrintSettings>();
    }

    /// <summary>One print mode and the pipeline files (relative to the IPP data folder) that it uses.</summary>
    public class PrintSettings
    {
        [XmlAttribute]
        public string PrintMode { get; set; }

        public string IccProfileFile { get; set; }

        public string TotalInkLimitingFile { get; set; }

        public string LinearizationFile { get; set; }

        public string HalftoneThresholdFile { get; set; }
    }
}
