/*
 * Draws a prohibited-circle shape, keeping ProportionalShapeToolBase's default 1:1 drag ratio and
 * building its outline from the given bounds with BuildUDF.BuildProhibitedCirclePolyline.
 */
using System;
using System.Windows;
using PrintEngine.BuildUDF;
using PrintEngine.UDF;

namespace LabelEditor.HotShapes
{
    public class ProhibitedCircleTool : ProportionalShapeToolBase
    {
        public static readonly Guid ToolGuid = new Guid("3DE89CB2-E954-4C73-B82B-6112C4E17824");

        protected override Guid HotShapeToolGuid
        {
            get
            {
                return ToolGuid;
            }
        }

        public override PolyLine CreatePolyLineFromRect(Rect bounds)
        {
            var polyLine = new PolyLine();

            return BuildUDF.BuildProhibitedCirclePolyline(bounds);
        }
    }
}
