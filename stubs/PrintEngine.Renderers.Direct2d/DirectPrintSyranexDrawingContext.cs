// Stand-in for the drawing context that draws into a Direct2D render context (a native renderer,
// not rebuilt here). It draws nothing; it is only created once a RenderContext has initialized,
// which the stand-in RenderContext never does.
using PrintEngine.Common.Framework.Renderers;

namespace PrintEngine.Renderers.Direct2d
{
    public class DirectPrintSyranexDrawingContext : SyranexDrawingContext
    {
        public DirectPrintSyranexDrawingContext(RenderContext renderContext)
            : base(null, AutoClose.NO, MonochromizeMode.NONE, renderContext?.DpiX, renderContext?.DpiY, false)
        {
        }
    }
}
