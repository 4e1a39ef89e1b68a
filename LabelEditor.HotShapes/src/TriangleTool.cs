/*
 * Draws a triangle with BuildUDF.BuildTrianglePolyline; because it derives from HotShapeToolBase
 * directly, width and height stay free unless Shift forces a square.
 */
using System;
using System.Windows;
using PrintEngine.UDF;
using PrintEngine.BuildUDF;

namespace LabelEditor.HotShapes
{
    public class TriangleTool : HotShapeToolBase
    {
        public static readonly Guid ToolGuid = new Guid("62A6B413-AABA-4BEB-AEDB-157C2D4FC92C");

        protected override Guid HotShapeToolGuid
        {
            get
            {
                return ToolGuid;
            }
        }

        public override PolyLine CreatePolyLineFromRect(Rect bounds)
        {
            return BuildUDF.BuildTrianglePolyline(bounds);
        }
    }
}
