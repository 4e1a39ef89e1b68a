/*
 * Draws a rounded triangle with BuildUDF.BuildRoundedTrianglePolyline, with the drag held to
 * WidthRatio 1.14 and HeightRatio 1.
 */
using System;
using System.Windows;
using PrintEngine.Common.Framework.Extensions;
using PrintEngine.LabelEditor;
using PrintEngine.UDF;
using PrintEngine.BuildUDF;

namespace LabelEditor.HotShapes
{
    public class RoundedTriangleTool : ProportionalShapeToolBase
    {
        public static readonly Guid ToolGuid = new Guid("77B2DA73-1FC1-4B19-BF01-D6AA30F42A6D");

        protected override Guid HotShapeToolGuid
        {
            get
            {
                return ToolGuid;
            }
        }

        public RoundedTriangleTool()
        {
            // With this ratio, a drag from (0,0) to (100,50) keeps y at 50 and sets x to 50 × 1.14
            // = 57, giving a 57 by 50 shape.
            WidthRatio = 1.14;
        }

        public override PolyLine CreatePolyLineFromRect(Rect bounds)
        {
            return BuildUDF.BuildRoundedTrianglePolyline(bounds);
        }
    }
}
