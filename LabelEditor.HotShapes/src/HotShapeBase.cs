/*
 * Base shape for hot shapes that always shows bounds handles and turns off CanOpenForEditing for
 * entities whose ShapeTypeId matches the ellipse, circle or rounded triangle tool GUID.
 */
using System.Windows;
using PrintEngine.LabelEditor;
using PrintEngine.UDF;

namespace LabelEditor.HotShapes
{
    public class HotShapeBase : PolyPolyLineShape
    {
        public HotShapeBase(EntityBase labelEntity, int labelNumber) : base(labelEntity, labelNumber)
        {
            ShowBoundsHandles = true;

            if (LabelEntity.ShapeTypeId == EllipseTool.ToolGuid ||
                LabelEntity.ShapeTypeId == CircleTool.ToolGuid ||
                LabelEntity.ShapeTypeId == RoundedTriangleTool.ToolGuid)
            {
                CanOpenForEditing = false;
            }
        }
    }
}
