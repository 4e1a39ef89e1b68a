/*
 * Hosts a label preview and fits it to the control's size. The Display methods hand a file,
 * stream, design or cloud stream to previewControl. All of them except DisplayDesign then call
 * ZoomToFitSize, which needs the label those calls leave in CurrentLabel. The zoom-in and zoom-out
 * commands move the zoom in ZOOM_STEP increments and keep it between MIN_ZOOM and MAX_ZOOM
 * percent, while ClearLayout empties the preview.
 */
using System.IO;
using TORVOVO.Core;
using TORVOVO.MEF.Contracts;
using TORVOVO.Presentation;
using PrintEngine.UDF;
using System.Windows;
using System.Windows.Input;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls;
using PrintEngine.LabelPartsDB;

namespace TORVOVO.Common.Components.Open
{
    [SuppressMessage("Maintainability", "CA1506:Avoid excessive class coupling")]
    public partial class OpenPreviewControl
    {
        #region Constants
        /// <summary>
        /// Percent points per zoom command, also the margin taken off the fitted zoom.
        /// </summary>
        private const int ZOOM_STEP = 5;
        private const int MAX_ZOOM = 500;
        private const int MIN_ZOOM = 30;
        private const int NORMAL_ZOOM = 100;
        #endregion

        #region Constructor
        public OpenPreviewControl()
        {
            InitializeComponent();
            // The control is its own binding source.
            this.DataContext = this;
            previewControl.MaximumZoomFactor = MAX_ZOOM;
            previewControl.MinimumZoomFactor = MIN_ZOOM;
        }
        #endregion


        public void DisplayFile(string filePath, PartsDatabase partsDb)
        {
            previewControl.DisplayFile(filePath, partsDb);
            ZoomToFitSize(new Size(this.ActualHeight,this.ActualWidth));
        }

        /// <summary>
        /// Shows an already deserialized design without refitting the zoom.
        /// </summary>
        public void DisplayDesign(LabelDesignFile design)
        {
            previewControl.DisplayDesign(design.UDFDesign, design.PartInfo);
        }

        /// <summary>
        /// Returns true when the stream was shown and fitted. Only an EndOfStreamException is
        /// caught and reported to the user; other exceptions reach the caller.
        /// </summary>
        public bool DisplayStream(string filePath, PartsDatabase partsDb, IUdfSerializer udfSerializer, Stream stream)
        {
            try
            {
                previewControl.DisplayStream(filePath, stream, udfSerializer, partsDb);
                ZoomToFitSize(new Size(this.ActualHeight,this.ActualWidth));
                return true;
            }
            catch (EndOfStreamException ex)
            {
                // Stream was empty, label file is likely not valid for this designer version
                BWServiceLocator.Current.GetLogger<OpenPreviewControl>().Debug(ex);
                BWServiceLocator.Current.GetInstance<MessageService>().Show(Window.GetWindow(this),
                                                                            Properties.Resources.Update_Needed_Message,
                                                                            Properties.Resources.Update_Needed_Title,
                                                                            MessageBoxButton.OK,
                                                                            MessageBoxImage.Asterisk);
                return false;
            }
        }

        public void DisplayCloudStream(IFileMetadata fileMetadata, PartsDatabase partsDb)
        {
            // Only cloud metadata carries a label stream; for other metadata nothing new is
            // displayed, but the zoom is still refitted to the current label.
            if(fileMetadata is CloudFileMetadata cloudMetadata)
            {
                previewControl.DisplayStream(fileMetadata.FileName, cloudMetadata.LabelStream, partsDb);
            }
            ZoomToFitSize(new Size(this.ActualHeight,this.ActualWidth));
        }

        /// <summary>
        /// Empties the preview's children, label list and current label, then invalidates measure
        /// and visual so the empty state is laid out and drawn.
        /// </summary>
        public void ClearLayout()
        {
            previewControl.Children.Clear();
            if (previewControl.Labels != null)
            {
                previewControl.Labels.Clear();
            }
            if(previewControl.CurrentLabel != null)
            {
                previewControl.CurrentLabel = null;
            }
            previewControl.InvalidateMeasure();
            previewControl.InvalidateVisual();

        }

        #region Private
        /// <summary>
        /// Computes the largest zoom at which the label fits both dimensions. The label is measured
        /// with unbounded space to get its natural size, and the preview is arranged in
        /// sizeToFitIn, before the sizes are read.
        /// </summary>
        private void ZoomToFitSize(Size sizeToFitIn)
        {
            previewControl.CurrentLabel.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            previewControl.Arrange(new Rect(sizeToFitIn));

            int zoomFactor;
            // Percent of the control's size the label can grow to, less ZOOM_STEP as margin.
            // Example: a control 400 wide and a label 200 wide give 200 - 5 = 195; a control 300
            // high and a label 250 high give 120 - 5 = 115.
            int zoomFactorWidth = (int)(this.ActualWidth / previewControl.CurrentLabel.ActualWidth * 100) - ZOOM_STEP;
            int zoomFactorHeigth = (int)(this.ActualHeight / previewControl.CurrentLabel.ActualHeight * 100) - ZOOM_STEP;

            // Each ratio is clamped to the preview's limits on its own before the smaller one is
            // chosen, so in the example the zoom becomes 115.
            if (zoomFactorWidth < previewControl.MinimumZoomFactor)
            {
                zoomFactorWidth = previewControl.MinimumZoomFactor;
            }

            if (zoomFactorWidth > previewControl.MaximumZoomFactor)
            {
                zoomFactorWidth = previewControl.MaximumZoomFactor;
            }

            if (zoomFactorHeigth < previewControl.MinimumZoomFactor)
            {
                zoomFactorHeigth = previewControl.MinimumZoomFactor;
            }

            if (zoomFactorHeigth > previewControl.MaximumZoomFactor)
            {
                zoomFactorHeigth = previewControl.MaximumZoomFactor;
            }

            if (zoomFactorWidth < zoomFactorHeigth)
            {
                zoomFactor = zoomFactorWidth;
            }
            else
            {
                zoomFactor = zoomFactorHeigth;
            }

            // When the fitted value equals the current zoom it is raised by one, so the assignment
            // below always differs from the current value.
            if (zoomFactor == previewControl.ZoomFactor)
            {
                zoomFactor += 1;
            }

            previewControl.ZoomFactor = zoomFactor;
        }

        #endregion

        #region Event Handlers
        /// <summary>
        /// Determines whether the zoom out command can execute
        /// </summary>
        private void DecreaseZoom_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Always enabled; the executed handler does the clamping.
            e.CanExecute = true;
        }

        /// <summary>
        /// Zoom out in response to a zoom out command being issued
        /// </summary>
        private void DecreaseZoom_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Steps down by ZOOM_STEP or lands on the minimum: from 33 with a minimum of 30 the
            // zoom becomes 30, not 28.
            if (previewControl.ZoomFactor - ZOOM_STEP >= previewControl.MinimumZoomFactor)
            {
                previewControl.ZoomFactor -= ZOOM_STEP;
            }
            else
            {
                previewControl.ZoomFactor = previewControl.MinimumZoomFactor;
            }
        }

        /// <summary>
        /// Determines whether the zoom in command can execute
        /// </summary>
        private void IncreaseZoom_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// Zoom in in response to a zoom in command being issued
        /// </summary>
        private void IncreaseZoom_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Mirror of zoom out: from 498 with a maximum of 500 the zoom becomes 500.
            if (previewControl.ZoomFactor + ZOOM_STEP <= previewControl.MaximumZoomFactor)
            {
                previewControl.ZoomFactor += ZOOM_STEP;
            }
            else
            {
                previewControl.ZoomFactor = previewControl.MaximumZoomFactor;
            }
        }

        #endregion Event Handlers
    }
}
