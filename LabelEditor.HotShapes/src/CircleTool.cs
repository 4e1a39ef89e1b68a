/*
 * Circle tool on the proportional shape base; its polyline comes from BuildCirclePolyline for the
 * dragged bounds, and ToolGuid is its factory key.
 */
using System;
using System.Windows;
using PrintEngine.BuildUDF;
using PrintEngine.UDF;

namespace LabelEditor.HotShapes
{
    public class CircleTool 
        : ProportionalShapeToolBase
    {
        public static readonly Guid ToolGuid = new Guid("42E4C69D-05E6-4fa1-9935-E4B3BDCD35F6");

        protected override Guid HotShapeToolGuid
        {
            get { return ToolGuid; }
        }

        public override PolyLine CreatePolyLineFromRect(System.Windows.Rect bounds)
        {
            return BuildUDF.BuildCirclePolyline(bounds);
        }
    }
}
