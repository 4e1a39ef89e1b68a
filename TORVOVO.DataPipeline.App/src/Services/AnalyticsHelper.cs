/*
 * Keeps two analytics settings, a job-history reporting interval and a last-reported timestamp, in
 * an XML file under the add-ins data folder, serialized from AnalyticsConfig with XmlSerializer.
 * Every public call goes through ReadConfigXml, which falls back to built-in defaults and creates
 * the file with those defaults when it is absent. Read and write failures are logged at Debug
 * level and never thrown to callers. Setting the timestamp reads the current file first, so the
 * stored interval survives the rewrite.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using log4net;
using TORVOVO.Common;
using TORVOVO.Core;
using TORVOVO.DataPipeline.App.Services;

namespace TORVOVO.DataPipeline.App.Services
{
    public class AnalyticsHelper
    {
        /// <summary>
        /// Value used for HistoryReportingInterval whenever the file is missing or cannot be read,
        /// and written into a newly created file.
        /// </summary>
        private static int _defaulReportingInterval = 30;
        private static string _configFileName = "AnalyticsConfig.xml";
        /// <summary>
        /// Resolved once, when the class is first used; both the read and write paths combine it
        /// with _configFileName.
        /// </summary>
        private static string _addInsDataPath = TORVOVO.Common.Utilities.GetAddInsComponentPath(base_dir: TORVOVO.Common.Utilities.DATAPIPELINE_APPLICATION_FOLDER);

        //Gets the reporting interval for Job History
        public static int GetJobHistoryReportingInterval()
        {
            AnalyticsConfig configFile = ReadConfigXml();
            if (configFile != null)
                return configFile.HistoryReportingInterval;
            else
                return _defaulReportingInterval; //In case config file is not accessible, the return the default interval
        }

        //Gets the last reported date and time of a particular analytic element
        public static DateTime GetLastReportedDateTime()
        {
            AnalyticsConfig configFile = ReadConfigXml();
            if (configFile != null)
                return configFile.LastReportedDateTime;
            else
                return DateTime.MinValue; //In case config file is not accessible, the return the mininum date time value
        }

        //Sets the last reported date and time of a particular analytic element in the configuration file
        public static void SetLastReportedDateTime(DateTime dateTimeToSet)
        {
            string filePath;
            filePath = Path.Combine(_addInsDataPath, _configFileName);
            // Reading first keeps the stored HistoryReportingInterval, because WriteConfigXml
            // replaces the whole file with this object.
            AnalyticsConfig configFile = ReadConfigXml();
            configFile.LastReportedDateTime = dateTimeToSet;
            WriteConfigXml(filePath, configFile);
        }

        //Helper methods that read and write Analytics config xml file
        private static AnalyticsConfig ReadConfigXml()
        {
            // Starting from defaults means a missing file, a failed read or a deserialization
            // exception all return these values instead of null.
            AnalyticsConfig configFile = new AnalyticsConfig()
            {
                 HistoryReportingInterval = _defaulReportingInterval,
                 LastReportedDateTime = DateTime.MinValue
            };

            try
            {
                string path;
                path = Path.Combine(_addInsDataPath, _configFileName);

                if (File.Exists(path))
                {
                    using (FileStream fileReader = new FileStream(path, FileMode.Open))
                    {
                        XmlSerializer reader = new XmlSerializer(typeof(AnalyticsConfig));
                        configFile = (AnalyticsConfig)reader.Deserialize(fileReader);
                    }
                }
                else
                {
                    // The first access writes the defaults to disk; any failure here is logged
                    // inside WriteConfigXml, and the defaults are still returned.
                    WriteConfigXml(path, configFile);
                }
            }
            catch (Exception exc)
            {
                var logger = ServiceLocatorExtension.GetLogger<DataPipelineApp>(BWServiceLocator.Current);
                logger.Debug("An error occurred when reading the AnalyticsConfig.xml file", exc);
            }
            return configFile;
        }

        private static void WriteConfigXml(string filePath, AnalyticsConfig configFile)
        {
            try
            {
                // CreateDirectory also creates any missing parent folders.
                if (!Directory.Exists(_addInsDataPath))
                {
                    Directory.CreateDirectory(_addInsDataPath);
                }

                // FileMode.Create truncates an existing file, so each write replaces the previous
                // contents entirely. Path.Combine with a single argument returns filePath
                // unchanged.
                using (FileStream fileWriter = new FileStream(Path.Combine(filePath), FileMode.Create))
                {
                    XmlSerializer writer = new XmlSerializer(typeof(AnalyticsConfig));
                    writer.Serialize(fileWriter, configFile);
                }
            }
            catch (Exception exc)
            {
                var logger = ServiceLocatorExtension.GetLogger<DataPipelineApp>(BWServiceLocator.Current);
                logger.Debug("An error occurred when writing the AnalyticsConfig.xml file", exc);
            }
        }
    }

    /// <summary>
    /// Serialized shape of the config file; XmlSerializer needs the public parameterless
    /// constructor and the public read-write properties.
    /// </summary>
    public class AnalyticsConfig
    {
        public DateTime LastReportedDateTime { get; set; }
        public int HistoryReportingInterval { get; set; }
    }
}
