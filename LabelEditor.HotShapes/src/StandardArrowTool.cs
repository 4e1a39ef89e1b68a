/*
 * Draws an arrow from the drag rectangle with no aspect-ratio constraint, since it derives from
 * HotShapeToolBase directly. The ArrowData given to the constructor is kept and passed to
 * BuildUDF.BuildAdvancedArrowPolyline for each outline the tool builds.
 */
using System;
using System.Windows;
using PrintEngine.UDF;
using PrintEngine.BuildUDF;

namespace LabelEditor.HotShapes
{
    public class StandardArrowTool : HotShapeToolBase
    {
        public static Guid ToolGuid = new Guid("DED16C30-0089-450D-A63A-9FFCB1DDE14E");

        protected override Guid HotShapeToolGuid
        {
            get
            {
                return ToolGuid;
            }
        }

        private ArrowData _arrowData;

        public StandardArrowTool(ArrowData arrowData)
        {
            _arrowData = arrowData;
        }

        public override PolyLine CreatePolyLineFromRect(Rect bounds)
        {
            var polyLine = new PolyLine();

            return BuildUDF.BuildAdvancedArrowPolyline(bounds, _arrowData);
        }


    }
}
