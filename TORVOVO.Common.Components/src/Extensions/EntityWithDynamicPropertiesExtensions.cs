using System;
using TORVOVO.Common.Components.Properties;
using PrintEngine.UDF;

namespace TORVOVO.Common.Components.Extensions
{
    public static class EntityWithDynamicPropertiesExtensions
    {
        /// <summary>
        /// Gets the user friendly entity name for this polypolyline entity.
        /// </summary>
        /// <param name="source">The source polypolyline entity.</param>
        /// <returns>
        /// Returns the text on arc name if this polypolyline entity represents text on arc, or the
        /// text art name if it represents text art. Otherwise, this will just return the polypolyline name.
        /// </returns>
        public static string GetUserFriendlyEntityName(this PolyPolyLineEntity source)
        {
            // ShapeTypeId is compared as its string form, ignoring case, against fixed shape type
            // ids.
            var shapeType = source.ShapeTypeId.ToString();

            if (shapeType.Equals("220D10C6-7113-4949-AE8E-EEB6ABA03A37", StringComparison.OrdinalIgnoreCase))
            {
                return Resources.PolyPolyLine_TextOnArc;
            }

            if (shapeType.Equals("B12C7FD5-363B-4FFB-88FC-DA3EBA36F919", StringComparison.OrdinalIgnoreCase))
            {
                return Resources.PolyPolyLine_TextArt;
            }

            // Any other shape type falls back to the plain polypolyline name.
            return Resources.PolyPolyLine_PolyPolyLines;
        }

        /// <summary>
        /// Gets the user friendly entity name for this group entity.
        /// </summary>
        /// <param name="source">The source group entity.</param>
        /// <returns>
        /// Returns the graphics name if this group entity represents extended graphics.
        /// Otherwise, this will just return the group name.
        /// </returns>
        public static string GetUserFriendlyEntityName(this GroupEntity source)
        {
            var shapeType = source.ShapeTypeId.ToString();
            
            // Only this shape type id is named as graphics; any other group gets the group name.
            if (shapeType.Equals("006A4243-C44E-47D3-86E4-690ADD99A87E", StringComparison.OrdinalIgnoreCase))
            {
                return Resources.PolyPolyLine_Graphics;
            }

            return Resources.GroupEntity_Groups;
        }
    }
}
