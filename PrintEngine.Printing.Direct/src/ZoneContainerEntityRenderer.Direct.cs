/*
 * Renders the cuttable members of a zone container. A rotated container first stores its centre
 * and angle on the shared renderData so member renderers turn their points about it. Each member
 * is then dispatched through DirectRenderersFactory, and the group rotation is cleared afterwards.
 */
namespace PrintEngine.Printing.Direct
{
    using PrintEngine.UDF;
using System;

    public class DirectZoneContainerEntityRenderer : IDirectLabelObjectRenderer
    {
        private Guid SupportedTypeId = new Guid("43186070-E858-4A40-AFBC-25245C4823F6");

        public void Render(EntityBase labelEntity, DirectRenderData renderData)
        {
            if (labelEntity == null)
            {
                throw new ArgumentNullException("LabelObject", "LabelObject cannot be null.");
            }

            if (labelEntity.TypeId != this.SupportedTypeId)
            {
                throw new NotSupportedException();
            }

            ZoneContainerEntity zoneContainer = (ZoneContainerEntity)labelEntity;
            if (zoneContainer.Rotation != 0.0)
            {
                // The anchor is the container's centre in scaled units plus Location, matching how
                // the rectangle renderer places its corners; e.g. Position.X 1, Width 2, xUPI 300
                // and Location.X 0 give 600.
                renderData.groupEntityRotationAnchor = new System.Windows.Point(
                    renderData.Location.X + (zoneContainer.Position.X + zoneContainer.Width / 2.0) * renderData.xUPI,
                    renderData.Location.Y + (zoneContainer.Position.Y + zoneContainer.Height / 2.0) * renderData.yUPI);
                renderData.groupEntityRotationAngle = zoneContainer.Rotation;
            }

            // Members are rendered only while bCutting is set and only when their CanCut is true;
            // nothing else is produced here.
            foreach (EntityBase zoneEntity in zoneContainer.LabelEntities)
            {
                if (renderData.bCutting && zoneEntity.CanCut)
                {
                    this.RenderZoneContainerEntityElement(zoneEntity, renderData);
                }
            }

            if (zoneContainer.Rotation != 0.0)
            {
                // Cleared only when this container set the rotation, so an unrotated container
                // leaves any group rotation already present untouched.
                renderData.groupEntityRotationAnchor = new System.Windows.Point(0.0, 0.0);
                renderData.groupEntityRotationAngle = 0.0;
            }
        }

        private void RenderZoneContainerEntityElement(EntityBase groupEntityElement, DirectRenderData renderData)
        {
            var entityRenderer = DirectRenderersFactory.GetRenderer(groupEntityElement);
            entityRenderer.Render(groupEntityElement, renderData);
        }
    }
}
