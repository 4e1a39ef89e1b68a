// Written for the build: the common base of PreviewSurface and PrintPreviewSurface. It loads a label
// file or stream (DisplayFile/DisplayStream, called from TORVOVO.Common.Components' OpenPreviewControl) and hands the design
// with its part to the surface; paging is left to each surface.
using System.Collections.Generic;
using System.IO;
using System.Windows.Controls;
using PrintEngine.LabelPartsDB;
using PrintEngine.UDF;
using Label = PrintEngine.LabelEditor.Label;

namespace LabelPreview
{
    public abstract class BasePreviewSurface : Panel
    {
        /// <summary>
        /// The file (or stream name) last shown; PreviewSurface reports it in PreviewSelected.
        /// </summary>
        public string CurrentFileName { get; protected set; }

        /// <summary>
        /// The label controls built by DisplayDesign, one per previewed label.
        /// </summary>
        public List<Label> Labels { get; set; }

        public abstract void DisplayDesign(Design udfDesign, LabelPartInfo partInfo);

        public abstract bool CanGoNextPage();

        public abstract bool CanGoPrevPage();

        public abstract void GoPrevPage();

        public abstract void GoNextPage();

        public abstract void GoToPage(int pageNumber);

        public void DisplayFile(string filePath, PartsDatabase partsDb)
        {
            using (var stream = File.OpenRead(filePath))
            {
                DisplayStream(filePath, stream, partsDb);
            }
        }

        public void DisplayStream(string fileName, Stream stream, PartsDatabase partsDb)
        {
            // Version-2 reader: DeserializationHelper, which would pick the version-1 reader for older
            // streams, is left out of the build until that reader exists.
            DisplayStream(fileName, stream, new UdfSerializer(), partsDb);
        }

        /// <summary>
        /// Reads the whole design from the start of the stream and looks its part up by the
        /// header's PartInfo name.
        /// </summary>
        public void DisplayStream(string fileName, Stream stream, IUdfSerializer udfSerializer, PartsDatabase partsDb)
        {
            stream.Seek(0, SeekOrigin.Begin);
            Dictionary<string, string> header;
            Design design = udfSerializer.Deserialize(stream, out header);

            string partName;
            LabelPartInfo partInfo = header != null && header.TryGetValue("PartInfo", out partName)
                ? partsDb.GetLabelPartByName(partName)
                : null;

            CurrentFileName = fileName;
            DisplayDesign(design, partInfo);
        }
    }
}
