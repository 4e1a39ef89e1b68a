/*
 * Creates preview objects for shapes by reflection, following the same pattern as ShapeFactory but
 * reading ShapePreviewInfo and using a parameterless constructor. A missing config entry or an
 * incomplete ShapePreviewInfo gives null, which SelectionShapePreview skips. Load or construction
 * failures are wrapped, and then wrapped again, in NotSupportedException.
 */
using System;
using System.Globalization;
using System.Reflection;
using PrintEngine.Renderers;
using PrintEngine.UDF;
using PrintEngine.UDF.Logic;

namespace PrintEngine.LabelEditor
{
    public static class ShapePreviewFactory
    {
        public static IShapePreview GetShape(Guid shapePreviewTypeId)
        {
            IShapePreview previewShape = null;
            try
            {
                var config = ConfigUtility.GetConfigEntry(shapePreviewTypeId);
                if (config != null)
                {
                    return ShapePreviewFactory.GetShapeInstance(config);
                }
            }
            catch (Exception ex)
            {
                throw new NotSupportedException("Error processing assembly", ex);
            }
            return previewShape;
        }

        private static IShapePreview GetShapeInstance(ConfigEntry config)
        {
            if (config.ShapePreviewInfo == null || String.IsNullOrEmpty(config.ShapePreviewInfo.Assembly) || String.IsNullOrEmpty(config.ShapePreviewInfo.ClassName))
            {
                return null;
            }
            try
            {
                // With throwOnError set to true, a class name that is not found throws instead of
                // returning null.
                Type type = Assembly.Load(config.ShapePreviewInfo.Assembly).GetType(config.ShapePreviewInfo.ClassName, true);
                // The class needs a public parameterless constructor; the new preview has no
                // entity until CloneLabelEntity is called on it.
                return (IShapePreview)Activator.CreateInstance(type);
            }
            catch (Exception ex)
            {
                throw new NotSupportedException(String.Format(CultureInfo.InvariantCulture, "Error processing assembly '{0}'.", config.ShapePreviewInfo.Assembly), ex);
            }
        }
    }
}
