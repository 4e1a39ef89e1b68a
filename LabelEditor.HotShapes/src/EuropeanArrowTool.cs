/*
 * Arrow tool whose look is fixed when it is constructed. The width, height, top margin, stroke
 * color and thickness given to the constructor are kept in fields. They are passed unchanged to
 * BuildEuropeanArrowPolyline each time the base asks for a polyline from bounds.
 */
using System;
using PrintEngine.BuildUDF;
using PrintEngine.UDF;
using System.Windows;
using System.Windows.Media;

namespace LabelEditor.HotShapes
{
    /// <summary>
    /// Summary description for EuropeanArrowTool.
    /// </summary>
    public class EuropeanArrowTool : HotShapeToolBase
    {
        public static Guid ToolGuid = new Guid("DB2F95AB-B60D-4708-A8B3-2D4D35C5429D");

        protected override Guid HotShapeToolGuid
        {
            get { return ToolGuid; }
        }

        /// <summary>
        /// These five values are assigned only by the constructor, so every arrow drawn with one
        /// instance shares them; different settings need a new instance.
        /// </summary>
        private double _arrowWidth;

        private double _arrowHeight;

        private double _topMargin;

        private Color _strokeColor;

        private double _thickness;

        /// <summary>
        /// Initializes a new instance of the <see cref="EuropeanArrowTool"/> class.
        /// </summary>
        public EuropeanArrowTool(double arrowWidth, double arrowHeight, double topMargin, Color color, double thickness)
        {
            _arrowWidth = arrowWidth;
            _arrowHeight = arrowHeight;
            _topMargin = topMargin;
            _strokeColor = color;
            _thickness = thickness;
        }

        public override PolyLine CreatePolyLineFromRect(Rect bounds)
        {
            PolyLine polyLine = new PolyLine();
            return BuildUDF.BuildEuropeanArrowPolyline(bounds, _arrowWidth, _arrowHeight, _topMargin, _strokeColor, _thickness);
        }
    }
}
