/*
 * Builds the reprint list for one label file from the counter print history and renders preview
 * images for its entries. GetReprintLabels finds the history entry for a path or cloud id and
 * decodes each printed design from base64. It then creates one LabelsToReprintViewModel per label
 * content on the design's first side, and all of them end up sharing one collection.
 * SetDesignImageForLabelToReprintViewModel is called separately for a view model to export a
 * bitmap of its label; it shrinks the sub-label height for the export and restores it afterwards.
 */
using TORVOVO.Common.Components.LabelCopyPaste;
using Link360.Common;
using PrintEngine.Renderers;
using PrintEngine.UDF.Databinding;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using log4net;
using PrintEngine.UDF;

namespace TORVOVO.Common.Components
{
    public static class DesignToReprintLabelsHelper
    {
        #region // Fields & Properties //

        #region // Constants //

        /// <summary>
        /// Resolution and size passed to the bitmap exporter for every preview.
        /// </summary>
        private const int IMAGE_DEFAULT_DPI = 96;
        private const double IMAGE_DEFAULT_WIDTH = 2.5;
        private const double IMAGE_DEFAULT_HEIGHT = 1.5;

        private const string MARKER_STRING_V2 = "brcudf2bin";

        #endregion // Constants //

        #endregion // Fields & Properties //

        #region // Methods //

        public static ObservableCollection<LabelsToReprintViewModel> GetReprintLabels(CounterHistoryManager counterHistoryManager, string filePathOrCloudId)
        {
            ObservableCollection<LabelsToReprintViewModel> labelsToReprint = new ObservableCollection<LabelsToReprintViewModel>();
            // FilePath is matched by exact, case-sensitive string equality; with no match, an
            // empty collection is returned.
            FileHistoryItemXML fileHistoryItem = counterHistoryManager.CountersHistory.FileHistory.FirstOrDefault(fh => fh.FilePath == filePathOrCloudId);
            if (fileHistoryItem != null)
            {
                foreach (HistoryItemXML historyItem in fileHistoryItem.PrintHistory)
                {
                    ObservableCollection<LabelsToReprintViewModel> labelsToReprintViewModels = GetReprintedLabelsFromHistoryItemXML(historyItem);

                    foreach (LabelsToReprintViewModel labelToReprint in labelsToReprintViewModels)
                    {
                        // Each view model was built against a list for its own print. Here it
                        // moves to the shared list, so LabelIndex and the selection logic span
                        // every print of the file, while ShowDate keeps the value decided against
                        // the per-print list.
                        labelToReprint.LabelPartId = fileHistoryItem.LabelPartId;
                        labelToReprint.LabelsToReprint = labelsToReprint;
                        labelsToReprint.Add(labelToReprint);
                    }
                }
            }
            return labelsToReprint;
        }

        internal static void SetDesignImageForLabelToReprintViewModel(LabelsToReprintViewModel labelToReprintViewModel)
        {
            if (labelToReprintViewModel == null)
            {
                return;
            }

            double subLabelHeightInit = labelToReprintViewModel.Design.FirstSide.PageProperties.SubLabelHeight;
            LabelContent labelContent = labelToReprintViewModel.Design.FirstSide.LabelContents.FirstOrDefault();

            // With no label content or no entities, the extent falls back to the current
            // SubLabelHeight.
            double actualEntitiesSize = labelContent == null ? subLabelHeightInit : labelContent.LabelEntities.Select(le => le.Position.X + le.Width + le.Position.X + le.Width).DefaultIfEmpty(subLabelHeightInit).Max();
            double actualEntitiesSizeHeight = labelContent == null ? subLabelHeightInit : labelContent.LabelEntities.Select(le => le.Position.Y + le.Height + le.Position.Y + le.Height).DefaultIfEmpty(subLabelHeightInit).Max();
            actualEntitiesSize = actualEntitiesSize > actualEntitiesSizeHeight ? actualEntitiesSize : actualEntitiesSizeHeight;
            // The larger of the two extents is capped at the original height. For example, with
            // SubLabelHeight 2.0, a computed 1.2 is used as it is and a computed 3.0 becomes 2.0.
            actualEntitiesSize = subLabelHeightInit < actualEntitiesSize ? subLabelHeightInit : actualEntitiesSize;
            labelToReprintViewModel.Design.FirstSide.PageProperties.SubLabelHeight = actualEntitiesSize;

            Stream imgStream = ExportUDF.BitmapExporter.ExportToBMP(
                labelToReprintViewModel.Design.FirstSide,
                labelToReprintViewModel.LabelSubIndex,
                IMAGE_DEFAULT_DPI,
                IMAGE_DEFAULT_WIDTH,
                IMAGE_DEFAULT_HEIGHT,
                (RenderOverride)null,
                false);

            // Puts the original height back so the design is as it was before the export.
            labelToReprintViewModel.Design.FirstSide.PageProperties.SubLabelHeight = subLabelHeightInit;

            // Only a MemoryStream result is kept; any other stream type leaves LabelImageStream
            // null.
            labelToReprintViewModel.LabelImageStream = imgStream as MemoryStream;
        }
        private static ObservableCollection<LabelsToReprintViewModel> GetReprintedLabelsFromHistoryItemXML(HistoryItemXML historyItem)
        {
            ObservableCollection<LabelsToReprintViewModel> labelsToReprint = new ObservableCollection<LabelsToReprintViewModel>();
            Design design = DeserializeDesign(historyItem.LabelFiles);

            if (design != null)
            {
                foreach (LabelContent labelContent in design.FirstSide.LabelContents)
                {
                    // Position of the content on the first side, later used as the sub-label index
                    // to export.
                    int index = design.FirstSide.LabelContents.IndexOf(labelContent);
                    // The per-print list is passed while it is still being filled, which is what
                    // ShowDate is decided against.
                    LabelsToReprintViewModel nLabelsToReprint = new LabelsToReprintViewModel(historyItem.PrintTime, string.Empty, null, design, index, Guid.Empty, labelsToReprint);
                    labelsToReprint.Add(nLabelsToReprint);
                }
            }
            return labelsToReprint;
        }
        private static System.Windows.Media.Imaging.BitmapSource GetImageFromStream(Stream imageStream)
        {
            return System.Windows.Media.Imaging.BitmapFrame.Create(imageStream);
        }
        private static System.Drawing.Bitmap BitmapFromSource(System.Windows.Media.Imaging.BitmapSource bitmapsource)
        {
            System.Drawing.Bitmap bitmap;
            using (MemoryStream outStream = new MemoryStream())
            {
                System.Windows.Media.Imaging.BitmapEncoder enc = new System.Windows.Media.Imaging.BmpBitmapEncoder();
                enc.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create(bitmapsource));
                enc.Save(outStream);
                // The source is encoded to BMP bytes in memory, and the drawing Bitmap is built
                // from that stream.
                bitmap = new System.Drawing.Bitmap(outStream);
            }
            return bitmap;
        }

        private static Design DeserializeDesign(string base64Design)
        {
            // Null or empty input, invalid base64 and any deserialization error all return null,
            // which the caller treats as a print with no labels.
            if (string.IsNullOrEmpty(base64Design))
            {
                return null;
            }

            try
            {
                Design design = new Design();

                using (MemoryStream ms = new MemoryStream(Convert.FromBase64String(base64Design)))
                {
                    IUdfSerializer serializer = new UdfSerializer();
                    // The font map returned by the deserializer is discarded.
                    Dictionary<string, string> fontsForDesign = new Dictionary<string, string>();
                    design = serializer.Deserialize(ms, out fontsForDesign);
                }
                return design;
            }
            catch (Exception)
            {
                return null;
            }
        }
        #endregion // Methods //


    }
}
