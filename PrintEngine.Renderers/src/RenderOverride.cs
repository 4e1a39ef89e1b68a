using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using PrintEngine.Common;
using PrintEngine.UDF;

namespace PrintEngine.Renderers
{
    /// <summary>
    /// Optional settings that change how an entity is drawn.
    /// </summary>
    public interface IRenderOverrides
    {
        bool DrawTransparentBackground { get; set; }
        Color? OverrideForeColor { get; set; }
        Color? OverrideRichTextColor { get; set; }
        bool? GrayTemplateObjects { get; set; }
        bool HideCutOutline { get; set; }
        ImagePlaceholderMode ImagePlaceholderMode { get; set; }
        bool? bDrawGridEntityCellContent { get; set; }
        Point? PositionOffset { get; set; }
        bool bDontDrawBorderAroundtemplateRichTextShape { get; set; }
        bool DrawEmptyTextRectangle { get; set; }
        FullColorBlackTextDwgMode fullColorBlackTextDwgMode { get; set; }
        bool bDrawTextAsGeometry { get; set; }
        Pen OverridePen { get; set; }
        BitmapImage ImagePlaceholderSource { get; set; }
        RichTextRun ImageHintText { get; set; }
        bool bDrawGroupEntityCutElements { get; set; }
        bool PreventGroupedEntitiesToBeCutAndFill { get; set; }
    }

    public class RenderOverride : IRenderOverrides
    {
        /// <summary>No background rectangle is filled behind the entity.</summary>
        public bool DrawTransparentBackground { get; set; }

        /// <summary>Draw with this colour instead of the entity's own (selection, error).</summary>
        public Color? OverrideForeColor { get; set; }

        /// <summary>Draw the text in this colour instead of the runs' own colours.</summary>
        public Color? OverrideRichTextColor { get; set; }

        /// <summary>Template objects are drawn half transparent.</summary>
        public bool? GrayTemplateObjects { get; set; }

        /// <summary>The cut outline of an object is not drawn.</summary>
        public bool HideCutOutline { get; set; }

        public ImagePlaceholderMode ImagePlaceholderMode { get; set; }

        /// <summary>The objects in the cells of a grid are drawn too.</summary>
        public bool? bDrawGridEntityCellContent { get; set; }

        /// <summary>Offset added to the entity's position, in drawing units.</summary>
        public Point? PositionOffset { get; set; }

        public bool bDontDrawBorderAroundtemplateRichTextShape { get; set; }

        /// <summary>An empty text is drawn as its frame.</summary>
        public bool DrawEmptyTextRectangle { get; set; }

        public FullColorBlackTextDwgMode fullColorBlackTextDwgMode { get; set; }

        /// <summary>Text is drawn as outline geometry instead of glyphs.</summary>
        public bool bDrawTextAsGeometry { get; set; }

        /// <summary>Lines and outlines are stroked with this pen instead of the entity's own (selection outline).</summary>
        public Pen OverridePen { get; set; }

        /// <summary>The picture drawn in place of an empty image (ImagePlaceholderMode.Image).</summary>
        public BitmapImage ImagePlaceholderSource { get; set; }

        /// <summary>The hint drawn in place of an empty image (ImagePlaceholderMode.HintText).</summary>
        public RichTextRun ImageHintText { get; set; }

        /// <summary>The cut elements of the members of a group are drawn too.</summary>
        public bool bDrawGroupEntityCutElements { get; set; }

        /// <summary>The members of a group are not drawn as cut and fill.</summary>
        public bool PreventGroupedEntitiesToBeCutAndFill { get; set; }
    }
}
