/*
 * Renderer whose Render does nothing, so any entity given to it draws nothing.
 */
using System.Windows;
using System.Windows.Controls;

namespace PrintEngine.Printing.Direct
{
    using UDF;

    public class DirectDefaultRenderer : IDirectLabelObjectRenderer
    {
        public void Render(EntityBase labelEntity, DirectRenderData renderData)
        {
        }
    }
}
