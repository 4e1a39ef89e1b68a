/*
 * Keeps a most-recently-used list of graphic file paths, capped at 35 entries, saved as XML under
 * a fixed file name inside a folder passed to LoadMetadata. LoadMetadata has to run first: it sets
 * the path that AddRecentFileToCurrent saves to, and either writes an empty list on first use or
 * replaces Current with the deserialized instance. Every read and edit goes through Current, so
 * after a load this object works on the loaded copy.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace TORVOVO.Common.Components.Controls.GraphicDialog
{
    [XmlType]
    public class RecentGraphics
    {
        private const string METADATAFILE = "RecentGraphicFiles.xml";
        private string _recentFilesXmlPath;
        private const int MAX_NUM_RECENTGRAPHICS = 35;

        [XmlArray]
        public List<RecentGraphic> RecentSelectedGraphics { get; set; }

        /// <summary>
        /// Left out of the XML so that serializing Current does not recurse into its own reference.
        /// </summary>
        [XmlIgnore]
        public RecentGraphics Current { get; set; }

        public RecentGraphics()
        {
            RecentSelectedGraphics = new List<RecentGraphic>();
            // Current starts as this instance, so edits work before any load.
            Current = this;
        }

        /// <summary>
        /// A new path goes to the end, and once 35 are stored the oldest one at index 0 is evicted
        /// first; an existing path is moved to the end instead. In both cases the whole list is
        /// written back to disk.
        /// </summary>
        public void AddRecentFileToCurrent(string pathToFile)
        {
            //Get recent Graphic
            if (!Current.RecentSelectedGraphics.Any(graphic => graphic.GraphicPath == pathToFile))
            {
                if (Current.RecentSelectedGraphics.Count == MAX_NUM_RECENTGRAPHICS)
                {
                    Current.RecentSelectedGraphics.RemoveAt(0);
                }
                RecentGraphic newGraphic = new RecentGraphic();
                newGraphic.GraphicPath = pathToFile;
                Current.RecentSelectedGraphics.Add(newGraphic);
            }
            else
            {
                RecentGraphic existingGraphic = Current.RecentSelectedGraphics.FirstOrDefault(graphic => graphic.GraphicPath == pathToFile);
                Current.RecentSelectedGraphics.Remove(existingGraphic);
                Current.RecentSelectedGraphics.Add(existingGraphic);
            }
            SaveMetadata(_recentFilesXmlPath);

        }

        private void SaveMetadata(string filePath)
        {
            using (FileStream file = new FileStream(filePath, FileMode.Create))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(RecentGraphics));
                serializer.Serialize(file, Current);
                file.Close();
            }
        }

        public bool LoadMetadata(string filePath)
        {
            bool success = false;
            _recentFilesXmlPath = Path.Combine(filePath, METADATAFILE);
            if (!File.Exists(_recentFilesXmlPath)) //Thie will be false the first time the app is opened
            {
                // On first use an empty list is written so that the file exists for later loads.
                SaveMetadata(_recentFilesXmlPath);
                return success;
            }

            using (FileStream file = new FileStream(_recentFilesXmlPath, FileMode.Open))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(RecentGraphics));
                // Later saves still go through this object, which holds the file path, and
                // serialize the loaded instance.
                Current = (RecentGraphics)serializer.Deserialize(file);
                file.Close();
            }
            return success;
        }
    }
}
