using System;
using PrintEngine.BuildUDF;
using PrintEngine.UDF;

namespace LabelEditor.HotShapes
{
    /// <summary>
    /// Summary description for ArrowTool.
    /// </summary>
    public class ArrowTool : HotShapeToolBase
    {
        /// <summary>
        /// Identifies this tool to the factories; changing it breaks lookup of shapes already saved
        /// with it.
        /// </summary>
        public static readonly Guid ToolGuid = new Guid("1B5D2F3F-2967-4F5E-89E9-BCC2DEC25FCC");

        /// <summary>
        /// Initializes a new instance of the <see cref="ArrowTool"/> class.
        /// </summary>
        public ArrowTool() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="ArrowTool"/> class.
        /// </summary>
        /// <param name="angle">The angle.</param>
        public ArrowTool(int angle)
        {
            // Angle is static, so this constructor changes the value for every ArrowTool instance.
            Angle = angle;
        }

        /// <summary>
        /// Gets or sets the angle.
        /// </summary>
        /// <value>The angle.</value>
        public static int Angle { get; set; }

        /// <summary>
        /// The arrow is stretched to fill the given bounds.
        /// </summary>
        public override PolyLine CreatePolyLineFromRect(System.Windows.Rect bounds)
        {
            return BuildUDF.BuildArrowPolyline(bounds);
        }

        protected override Guid HotShapeToolGuid
        {
            get { return ToolGuid; }
        }
    }
}
