/*
 * Creates editor shapes for label entities by reflection, driven by configuration. GetShape looks
 * up the ConfigEntry for the entity type id. When one exists, it loads the assembly and class
 * named in its ShapeInfo, constructs the shape with the entity and label number, and sets the
 * shape's ConfigTypeId. A missing entry or an incomplete ShapeInfo yields null. Failures during
 * lookup, loading or construction surface as NotSupportedException.
 */
using System;
using System.Globalization;
using System.Reflection;
using PrintEngine.UDF;
using PrintEngine.UDF.Logic;

namespace PrintEngine.LabelEditor
{
    public static class ShapeFactory
    {
        /// <summary>
        /// A shape for an entity that is not shown on a label (e.g. to measure a group's child); it
        /// belongs to the first label.
        /// </summary>
        public static IShape GetShape(Guid labelEntityTypeId, EntityBase labelEntity)
        {
            return GetShape(labelEntityTypeId, labelEntity, 0);
        }

        public static IShape GetShape(Guid labelEntityTypeId, EntityBase labelEntity, int labelNumber)
        {
            IShape shape = null;
            try
            {
                ConfigEntry config = ConfigUtility.GetConfigEntry(labelEntityTypeId);
                if (config != null)
                {
                    return GetShapeObject(config, labelEntity, labelNumber);
                }

            }
            catch (Exception ex)
            {
                // This also catches the NotSupportedException thrown by GetShapeObject, so callers
                // receive it nested as the inner exception.
                throw new NotSupportedException("Error processing assembly", ex);
            }
            return shape;
        }

        private static IShape GetShapeObject(ConfigEntry config, EntityBase labelEntity, int labelNumber)
        {
            if (config.ShapeInfo == null || String.IsNullOrEmpty(config.ShapeInfo.Assembly) || String.IsNullOrEmpty(config.ShapeInfo.ClassName))
            {
                return null;
            }
            try
            {
                // With throwOnError set to true, a class name that is not found throws instead of
                // returning null.
                Type type = Assembly.Load(config.ShapeInfo.Assembly).GetType(config.ShapeInfo.ClassName, true);
                // The class needs a public constructor taking (EntityBase, int); any other
                // signature makes CreateInstance throw.
                IShape shape = (IShape)Activator.CreateInstance(type, new object[] { labelEntity, labelNumber });
                if (shape != null)
                {
                    // The concrete type must expose a writable ConfigTypeId property, because it
                    // is set by name. SelectionShapePreview later passes this id to
                    // ShapePreviewFactory to find the matching preview.
                    type.GetProperty("ConfigTypeId").SetValue(shape, config.TypeId, null);
                }
                return shape;
            }
            catch (Exception ex)
            {
                throw new NotSupportedException(string.Format(CultureInfo.InvariantCulture, "Configuration file has invalid format. '{0}'.", config.ShapeInfo.Assembly), ex);
            }
        }
    }
}
