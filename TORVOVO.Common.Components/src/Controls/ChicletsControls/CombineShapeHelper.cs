/*
 * Extension methods on IShape: one decides whether two shapes are the same label object by
 * comparing vertical bounds and label-entity identity. The others look up, through an
 * EditorSurface, the data scheme or scheme id bound to a shape, taking the first data-bound entity
 * when there are several.
 */
using System;
using System.Linq;
using PrintEngine.LabelEditor;
using PrintEngine.UDF;
using PrintEngine.UDF.Databinding;

namespace TORVOVO.Common.Components.Controls.ChicletsControls
{
    public static class CombineShapeHelper
    {
        public static bool IsSameShape(this IShape labelShape, IShape workspaceShape)
        {
           return IsSameShape(labelShape, workspaceShape, true);
        }

        /// <summary>
        /// A null workspaceShape gives false. The method compares Top, Bottom and Height in dots,
        /// ShapeTypeId and TemplateObjectId, and, when IsInSameLabel is true, OwnerLabelNumber as
        /// well. Left and Width are not compared, so two shapes side by side in the same band with
        /// the same template match.
        /// </summary>
        public static bool IsSameShape(this IShape labelShape, IShape workspaceShape, bool IsInSameLabel)
        {
            var IsSameShape = false;
            if (workspaceShape != null)
            {
                IsSameShape = labelShape.BoundsInDots.Top == workspaceShape.BoundsInDots.Top && labelShape.BoundsInDots.Bottom == workspaceShape.BoundsInDots.Bottom && 
                    labelShape.BoundsInDots.Height == workspaceShape.BoundsInDots.Height && labelShape.LabelEntity.ShapeTypeId == workspaceShape.LabelEntity.ShapeTypeId && 
                    labelShape.LabelEntity.TemplateObjectId == workspaceShape.LabelEntity.TemplateObjectId && (!IsInSameLabel || labelShape.OwnerLabelNumber == workspaceShape.OwnerLabelNumber || !IsInSameLabel);
            }
            return IsSameShape;
        }

        /// <summary>
        /// A null shape gives null. Otherwise it uses the DataSchemeId of the first entity bound to
        /// the shape and asks the surface's LabelDesign for that scheme. The result is null when
        /// nothing is bound or there is no design.
        /// </summary>
        public static UdfDataScheme GetBaseUdfDataScheme(this IShape shape, EditorSurface editorSurface)
        {
            var labelShape = shape;
            if (labelShape == null)
                return null;
            var dataBoundEntities = editorSurface.GetDataBoundEntitiesFromShape(labelShape);
            var udfDesign = editorSurface.LabelDesign;
            if (dataBoundEntities.Any() && udfDesign != null)
            {
                udfDesign.GetDataScheme(dataBoundEntities.FirstOrDefault().DataSchemeId);
                return dataBoundEntities.Select(boundShape => udfDesign.GetDataScheme(boundShape.DataSchemeId)).FirstOrDefault();
            }
            return null;
        }

        /// <summary>
        /// Returns the DataSchemeId of the first entity bound to the shape, or Guid.Empty when the
        /// shape is null or has no bound entity.
        /// </summary>
        public static Guid GetSchemeId(this IShape shape, EditorSurface editorSurface)
        {
            var labelShape = shape;
            if (labelShape == null)
                return Guid.Empty;
            var dataBoundEntities = editorSurface.GetDataBoundEntitiesFromShape(labelShape);
            if (dataBoundEntities.Any())
            {
                return dataBoundEntities.FirstOrDefault()?.DataSchemeId ?? Guid.Empty;
            }
            return Guid.Empty;
        }
    }
}
