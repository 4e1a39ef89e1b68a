using System . Windows ;
using System . Windows . Media ;
using System . Windows . Media . Imaging ;
using PrintEngine . Common . Framework;
using PrintEngine . Common . Framework. Renderers ;
using PrintEngine . Renderers ;
using PrintEngine . UDF ;

namespace PrintEngine . LabelEditor
{
    /// <summary>
    /// Shape for a group entity that supplies placeholder image and hint-text settings to its
    /// renderer.
    /// </summary>
    public class GroupEntityShape : ShapeBase
    {
        /// <summary>
        /// Gets the <see cref="ImagePlaceholderMode"/> derived from <see cref="ImagePlaceholderSource"/> and <see cref="ImageHintText"/>.
        /// </summary>
        public ImagePlaceholderMode ImagePlaceholderMode
        {
            get
            {
                // Text is used when no placeholder image is set; HintText is added as an extra
                // flag whenever hint text exists, so Image and HintText can both be set.
                var mode = ImagePlaceholderSource == null ? ImagePlaceholderMode.Text : ImagePlaceholderMode.Image;
                if ( ImageHintText != null )
                    mode |= ImagePlaceholderMode.HintText;
                return mode;
            }
        }

        /// <summary>
        /// Gets or sets the placeholder image used for image fields.
        /// </summary>
        public BitmapImage ImagePlaceholderSource { get; set; }

        /// <summary>
        /// Gets or sets the <see cref="ImageHintText"/> used for image field text placeholders.
        /// </summary>
        public RichTextRun ImageHintText { get; set; }

        /// <summary>
        /// Initializes a new instance of <see cref="GroupEntityShape"/> class.
        /// </summary>
        public GroupEntityShape ( EntityBase labelEntity, int labelNumber )
            : base ( labelEntity, labelNumber )
        {
        }

        /// <inheritdoc />
        public override void Draw ( SyranexDrawingContext drawingContext )
        {
            // The base draw runs first, and the selection outline is drawn after rendering so it
            // appears on top.
            base . Draw ( drawingContext ) ;
            Renderers.IRenderer renderer = Renderers . RendererFactory . GetRenderer ( LabelEntity . TypeId ) ;

            var renderOverride = new Renderers . RenderOverride
                                 {
                                     ImagePlaceholderSource = ImagePlaceholderSource,
                                     ImageHintText = ImageHintText,
                                     ImagePlaceholderMode = ImagePlaceholderMode,
                                     bDrawGridEntityCellContent = ShapeBase.bDrawGridEntityCellContent,
                                 } ;

            renderer . Render ( drawingContext, LabelEntity, renderOverride : renderOverride ) ;

            DrawSelectionOutline ( drawingContext ) ;
        }
    }
}
