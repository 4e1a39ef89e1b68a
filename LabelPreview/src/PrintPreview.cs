// Written for the build: the print-preview pane that TORVOVO.Common.Components' PrintControlPortrait and PrintControlLandscape
// place (preview:PrintPreview). PrintPreviewControl is a virtualizing panel that reaches its labels
// through ItemsControl.GetItemsOwner, so it is this items control's items host, inside a scroll
// viewer that hands the scrolling to it (IScrollInfo). SetupPrintPreviewType picks the surface for the
// job's part: the tray layout for rigid (chiclet) parts, the plain layout otherwise.
using System.Windows;
using System.Windows.Controls;
using PrintEngine.Printing;

namespace LabelPreview
{
    public class PrintPreview : ItemsControl
    {
        private const string PreviewSurfaceName = "PART_PreviewSurface";

        public PrintPreview()
        {
            SetPreviewType(PrintPreviewType.Standard);
        }

        /// <summary>
        /// The layout of the current surface.
        /// </summary>
        public PrintPreviewType PreviewType { get; private set; }

        /// <summary>
        /// The surface that loads, lays out and scrolls the previewed labels.
        /// </summary>
        public PrintPreviewControl PreviewSurface
        {
            get
            {
                ApplyTemplate();
                return Template.FindName(PreviewSurfaceName, this) as PrintPreviewControl;
            }
        }

        /// <summary>
        /// Chooses the layout for the job's part before the design is loaded: rigid parts are
        /// printed from trays (Chiclet), every other part uses the Standard layout. A new surface
        /// is made only when the layout changes.
        /// </summary>
        public void SetupPrintPreviewType(PrintOptions printOptions)
        {
            var previewType = printOptions != null && printOptions.LabelPartInfo != null && printOptions.LabelPartInfo.IsRigid
                ? PrintPreviewType.Chiclet
                : PrintPreviewType.Standard;

            if (previewType != PreviewType)
            {
                SetPreviewType(previewType);
            }
        }

        private void SetPreviewType(PrintPreviewType previewType)
        {
            PreviewType = previewType;

            var surface = new FrameworkElementFactory(
                previewType == PrintPreviewType.Chiclet ? typeof(ChicletPrintPreviewControl) : typeof(PrintPreviewControl),
                PreviewSurfaceName);
            surface.SetValue(Panel.IsItemsHostProperty, true);

            var scrollViewer = new FrameworkElementFactory(typeof(ScrollViewer));
            scrollViewer.SetValue(ScrollViewer.CanContentScrollProperty, true);
            scrollViewer.SetValue(ScrollViewer.HorizontalScrollBarVisibilityProperty, ScrollBarVisibility.Auto);
            scrollViewer.SetValue(ScrollViewer.VerticalScrollBarVisibilityProperty, ScrollBarVisibility.Auto);
            scrollViewer.AppendChild(surface);

            Template = new ControlTemplate(typeof(PrintPreview)) { VisualTree = scrollViewer };
        }
    }
}
