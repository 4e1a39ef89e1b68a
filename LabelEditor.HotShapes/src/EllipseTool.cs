/*
 * Ellipse tool on the hot shape base, whose polyline comes from BuildEllipsePolyline for the
 * dragged bounds. HotShapeBase turns off CanOpenForEditing for shapes with this ToolGuid.
 */
using System;
using System.Windows;
using PrintEngine.BuildUDF;
using PrintEngine.UDF;

namespace LabelEditor.HotShapes
{
    /// <summary>
    /// Summary description for EllipseTool.
    /// </summary>
    public class EllipseTool 
        : HotShapeToolBase
    {
        public static readonly Guid ToolGuid = new Guid("B189B123-0199-4ECA-9824-A3EB05D939B4");

        protected override Guid HotShapeToolGuid
        {
            get { return ToolGuid; }
        }

        public override PolyLine CreatePolyLineFromRect(System.Windows.Rect bounds)
        {
            return BuildUDF.BuildEllipsePolyline(bounds);
        }
    }
}
