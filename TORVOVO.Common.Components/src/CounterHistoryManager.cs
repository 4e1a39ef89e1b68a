// Written for the build: the print history of labels with counters, per label file, that the
// print page offers for reprint (DesignToReprintLabelsHelper, CounterReprintLabelsDialog), and the
// labels the user picked from it (SelectedLabels). The history is read from CountersHistory.xml in
// the shared counters folder, beside the counters' own files; no file means no history yet.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using log4net;
using PrintEngine.LabelPartsDB;
using PrintEngine.UDF;

namespace TORVOVO.Common.Components
{
    public class CounterHistoryManager
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(CounterHistoryManager));

        public const string COUNTERS_HISTORY_FILE_NAME = "CountersHistory.xml";

        public CounterHistoryManager()
            : this(Path.Combine(CounterInTemplateXML.ProgramDataCommonDataFolderPath, COUNTERS_HISTORY_FILE_NAME))
        {
        }

        public CounterHistoryManager(string historyFilePath)
        {
            _historyFilePath = historyFilePath;
            CountersHistory = Load(historyFilePath);
            SelectedLabels = new SelectedLabelsViewModel();
        }

        private readonly string _historyFilePath;

        public CountersHistoryXML CountersHistory { get; private set; }

        /// <summary>
        /// Records a print of a label file with counters (labels <paramref name="startLabel"/> to
        /// <paramref name="endLabel"/> of the design as printed) under the file's path, and saves the history.
        /// </summary>
        public void AddCounterFileHistoryItem(LabelDesignFile labelDesignFile, Design design, LabelPartInfo labelPartInfo, int startLabel, int endLabel)
        {
            if (labelDesignFile == null || design == null || string.IsNullOrEmpty(labelDesignFile.FilePath))
                return;

            string labelFiles;
            using (var stream = new MemoryStream())
            {
                new UdfSerializer().Serialize(stream, design, new Dictionary<string, string>());
                labelFiles = Convert.ToBase64String(stream.ToArray());
            }

            var fileHistory = CountersHistory.FileHistory.Find(f => f.FilePath == labelDesignFile.FilePath);
            if (fileHistory == null)
            {
                fileHistory = new FileHistoryItemXML { FilePath = labelDesignFile.FilePath };
                CountersHistory.FileHistory.Add(fileHistory);
            }
            if (labelPartInfo != null)
                fileHistory.LabelPartId = labelPartInfo.Id;
            fileHistory.PrintHistory.Add(new HistoryItemXML { PrintTime = DateTime.Now, LabelFiles = labelFiles });
            Log.InfoFormat("Counter labels {0} to {1} of {2} added to the print history.", startLabel, endLabel, labelDesignFile.FilePath);

            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(_historyFilePath));
                using (var stream = File.Create(_historyFilePath))
                {
                    new XmlSerializer(typeof(CountersHistoryXML)).Serialize(stream, CountersHistory);
                }
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                Log.Error("Counters history could not be saved: " + _historyFilePath, ex);
            }
        }

        public SelectedLabelsViewModel SelectedLabels { get; set; }

        private static CountersHistoryXML Load(string historyFilePath)
        {
            if (File.Exists(historyFilePath))
            {
                try
                {
                    using (var stream = File.OpenRead(historyFilePath))
                    {
                        return (CountersHistoryXML)new XmlSerializer(typeof(CountersHistoryXML)).Deserialize(stream);
                    }
                }
                catch (InvalidOperationException ex)
                {
                    Log.Error("Counters history could not be read: " + historyFilePath, ex);
                }
            }

            return new CountersHistoryXML();
        }
    }

    [XmlRoot("CountersHistory")]
    public class CountersHistoryXML
    {
        public List<FileHistoryItemXML> FileHistory { get; set; } = new List<FileHistoryItemXML>();
    }

    /// <summary>The prints of one label file (its path, or its cloud id).</summary>
    public class FileHistoryItemXML
    {
        public string FilePath { get; set; }

        public Guid LabelPartId { get; set; }

        public List<HistoryItemXML> PrintHistory { get; set; } = new List<HistoryItemXML>();
    }

    /// <summary>One print: its time and the printed design, serialized and base64-encoded.</summary>
    public class HistoryItemXML
    {
        public DateTime PrintTime { get; set; }

        public string LabelFiles { get; set; }
    }
}
