/*
 * Puts a rectangle label entity on the design surface, drawing it through its renderer and keeping
 * frame rectangles out of point hit testing.
 */
using PrintEngine.Renderers;
using PrintEngine.UDF;
using System.Windows;
using System.Windows.Media;
using PrintEngine.Common.Framework.Renderers;
using Rectangle = System.Windows.Shapes.Rectangle;

namespace PrintEngine.LabelEditor
{
    public class RectangleShape : ShapeBase
    {
        #region Constructor

        public RectangleShape(EntityBase labelEntity, int labelNumber)
            : base(labelEntity, labelNumber)
        { }

        #endregion

        #region Properties

        internal RectangleEntity UdfRectangle => LabelEntity as RectangleEntity;

        #endregion

        public override void Draw(SyranexDrawingContext drawingContext)
        {
            DrawWithRenderer(drawingContext, UdfRectangle);
        }

        /// <summary>
        /// Entities whose Name matches the rectangle-frame or rounded-rectangle-frame values return
        /// no hit, so a point over them does not hit this shape; every other case uses base hit
        /// testing.
        /// </summary>
        protected override HitTestResult HitTestCore(PointHitTestParameters hitTestParameters)
        {
            if (this.LabelEntity != null)
            {
                if (this.LabelEntity.Name == FrameTypes.RectangleFrame.ToString() || this.LabelEntity.Name == FrameTypes.RoundedRectangleFrame.ToString())
                {
                    return null;
                }
            }

            return base.HitTestCore(hitTestParameters);
        }
    }
}
