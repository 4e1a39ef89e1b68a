using System.Linq;
using System.Windows;
using PrintEngine.LabelEditor;
using PrintEngine.UDF;
    
namespace LabelEditor.HotShapes
{
    /// <summary>
    /// Summary description for StandardArrowShape.
    /// </summary>
    public class StandardArrowShape : HotShapeBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="StandardArrowShape"/> class.
        /// </summary>
        /// <param name="labelEntity">The label entity.</param>
        public StandardArrowShape(EntityBase labelEntity, int labelNumber) : base(labelEntity, labelNumber)
        {
        }
    
        /// <summary>
        /// Creates the handles.
        /// </summary>
        /// <param name="handleColor">Color of the handle.</param>
        /// <param name="secondaryHandleColor">Color of the secondary handle.</param>
        protected override void CreateHandles(System.Windows.Media.Color handleColor, System.Windows.Media.Color secondaryHandleColor)
        {
            // The base creates the handles first; they are then adjusted in place.
            base.CreateHandles(handleColor, secondaryHandleColor);
    
            var adorners = HandleLayer.GetHandleLayer(this).GetAdorners(this);
            if (adorners != null)
            {
                // Corner handles keep the aspect ratio, and edge handles are disabled because they
                // could only stretch one axis.
                foreach (var handle in adorners.Cast<HandleBase>())
                {
                    // Set this property so the corner handles will maintain their aspect ratio
                    handle.KeepAspectRatio = true;
                    // A shape that cannot move also cannot be resized from any handle.
                    if (!CanMove)
                    {
                        handle.AllowResize = false;
                    }
                    else if (handle is Horizontal || handle is Vertical)
                    {
                        handle.AllowResize = false;
                    }
                }
            }
        }
    }
}
