/*
 * Previews a rounded rectangle whose corner radius is kept through an adapter. The adapter is
 * created in CloneLabelEntity, which must run before any other member here. Setting the radius or
 * resizing rebuilds the entity's polylines from its position, size and radius.
 */
using System.Windows;
using PrintEngine.Common.Framework.Extensions;
using PrintEngine.Common.Framework.Renderers;
using PrintEngine.LabelEditor;
using PrintEngine.UDF;

namespace LabelEditor.HotShapes
{
    public class RoundedRectanglePreview : HotShapePreview
    {
        #region Member Variables

        private RoundedRectangleAdapter _adapter;

        #endregion


        #region Properties

        public double CornerRadiusInInches
        {
            get { return _adapter.CornerRadius; }
        }

        #endregion


        #region Methods

        public override void CloneLabelEntity(IShape shape)
        {
            base.CloneLabelEntity(shape);
            _adapter = new RoundedRectangleAdapter((PolyPolyLineEntity)LabelEntity);
        }

        #endregion


        /// <summary>
        /// Set the radius for this round rectangle shape
        /// </summary>
        public void SetCornerRadius(double radius)
        {
            _adapter.CornerRadius = radius;
            RebuildPolylines();
        }


        public override void Resize(double resizeX, double resizeY, Point anchorPoint)
        {
            base.Resize(resizeX, resizeY, anchorPoint);

            var maxCornerRadius = RoundedRectangleBuilder.GetMaxCornerRadius(LabelEntity.Width, LabelEntity.Height);

            // After scaling, the radius is capped at half the smaller side: a 1.0 by 0.4 inch
            // rectangle with radius 0.3 drops to 0.2.
            if(_adapter.CornerRadius > maxCornerRadius)
                _adapter.CornerRadius = maxCornerRadius;

            RebuildPolylines();
        }

        private void RebuildPolylines()
        {
            RoundedRectangleBuilder.Build((PolyPolyLineEntity)LabelEntity, new Rect(LabelEntity.Position.X, LabelEntity.Position.Y, LabelEntity.Width, LabelEntity.Height), _adapter.CornerRadius);
        }
    }
}
