/*
 * Renders a group entity by handing each child to the renderer the factory returns for it. The
 * group's rotation anchor and angle are stored on the shared render data while the children draw.
 * Both values are saved first and restored afterwards when the group is rotated.
 */
using System;

namespace PrintEngine.Printing.Direct
{
    using System.Windows;
    using PrintEngine.UDF;

    public class DirectGroupEntityRenderer : IDirectLabelObjectRenderer
    {
        /// <summary>
        /// Sets the group rotation on renderData for its children, then restores the previous one, so
        /// nested groups do not stack rotations.
        /// </summary>
        public void Render(EntityBase labelEntity, DirectRenderData renderData)
        {
            if (labelEntity == null) throw new ArgumentNullException("LabelObject", "LabelObject cannot be null.");
            // Only entities whose TypeId equals the group id below are accepted; any other type
            // raises NotSupportedException.
            if (labelEntity.TypeId != SupportedTypeId) throw new NotSupportedException();
            GroupEntity groupEntity = (GroupEntity)labelEntity;
            var previousRotationAnchor = renderData.groupEntityRotationAnchor;
            var previousRotationAngle = renderData.groupEntityRotationAngle;

            if (groupEntity.Rotation != 0.0)
            {
                // The anchor is the group's center in device units: render origin plus (position +
                // half size) times units per inch on each axis, e.g. X 1, width 2 and xUPI 300
                // give Location.X + 600.
                renderData.groupEntityRotationAnchor = new Point(renderData.Location.X + (groupEntity.Position.X + groupEntity.Width / 2.0) * renderData.xUPI,
                    renderData.Location.Y + (groupEntity.Position.Y + groupEntity.Height / 2.0) * renderData.yUPI);

                renderData.groupEntityRotationAngle = groupEntity.Rotation;
            }

            foreach (EntityBase groupEntityElement in groupEntity.EntityList)
            {
                // A child is rendered only when the job is cutting and the child allows cutting;
                // other children are skipped.
                if (renderData.bCutting && groupEntityElement.CanCut)
                {
                    RenderGroupEntityElement(groupEntityElement, renderData);
                }
            }

            if (groupEntity.Rotation != 0.0)
            {
                renderData.groupEntityRotationAnchor = previousRotationAnchor;
                renderData.groupEntityRotationAngle = previousRotationAngle;
            }
        }
        private void RenderGroupEntityElement(EntityBase groupEntityElement, DirectRenderData renderData)
        {
            DirectRenderersFactory.GetRenderer(groupEntityElement).Render(groupEntityElement, renderData);
        }

        private Guid SupportedTypeId = new Guid("71240D61-B38D-4dc4-92BB-25AA34E9F5ED");
    }
}
