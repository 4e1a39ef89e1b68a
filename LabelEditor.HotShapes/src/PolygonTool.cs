using System;
using PrintEngine.LabelEditor;
using PrintEngine.BuildUDF;
using PrintEngine.UDF;
using System.Windows;
    
namespace LabelEditor.HotShapes
{
    /// <summary>
    /// Summary description for PolygonTool.
    /// </summary>
    /// <remarks>
    ///		!!CreatePolyLineFromRect()!! in this tool is proportional.  Why?
    ///		If it wasn't you might get distorted polys.  It is that simple.
    /// </remarks>
    public class PolygonTool
        : ProportionalShapeToolBase
    {
        /// <summary>
        /// Key used by the tool, shape and entity factories; it must stay stable.
        /// </summary>
        public static readonly Guid ToolGuid = new Guid("8AEEC083-B35F-4C2C-8045-579CAD1D234E");

        /// <summary>
        /// Initializes a new instance of the <see cref="PolygonTool"/> class.
        /// </summary>
        public PolygonTool()
        {
            // The default is an octagon, rotated by pi/8 (22.5 degrees) so that its edges lie flat
            // rather than a vertex pointing up.
            this.PolygonPoints = 8; 
            this.InitialAngle = Math.PI / 8;
        }

        protected override Guid HotShapeToolGuid
        {
            get { return ToolGuid; }
        }

        /// <summary>
        /// Gets or sets the number of points to draw a polygon.
        /// </summary>
        /// <value>The polygon points.</value>
        public int PolygonPoints { get; set; }

        /// <summary>
        /// Gets or sets how many degrees the polygon starts off being drawn.
        /// </summary>
        /// <value>The initial angle.</value>
        public double InitialAngle { get; set; }

        /// <summary>
        /// Bounds reach this method through the proportional base, so the polygon stays regular.
        /// </summary>
        public override PolyLine CreatePolyLineFromRect(System.Windows.Rect bounds)
        {
            return BuildUDF.CreatePolygonLine(bounds, PolygonPoints, InitialAngle);
        }
    }
}
