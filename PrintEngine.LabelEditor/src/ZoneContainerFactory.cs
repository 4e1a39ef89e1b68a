using System.Collections.Generic;
using System.Linq;
using PrintEngine.UDF;

namespace PrintEngine.LabelEditor
{
    /// <summary>
    /// Factory class to recreate zone container shapes from ZoneContainerEntities
    /// </summary>
    public static class ZoneContainerFactory
    {
        /// <summary>
        /// Recreate zone shapes from zone entities
        /// </summary>
        public static IEnumerable<IShape> RecreateZoneShapes(Region region, IEnumerable<ZoneContainerEntity> zoneEntities, int labelNumber)
        {
            // Zones are returned in the order of zoneEntities, one shape per record; an empty
            // input gives an empty list.
            var result = new List<IShape>();

            foreach (var entity in zoneEntities)
            {
                //Create zone stacked text shape with label entities
                var stackedTextShape = new StackedTextShape(entity, labelNumber);
                // The zone id is copied from the record after construction, so each rebuilt zone
                // keeps the identity of its saved record.
                stackedTextShape.ZoneId = entity.ZoneId;

                foreach (var subEntity in entity.LabelEntities)
                {
                    //Create sub shapes
                    var shape = ShapeFactory.GetShape(subEntity.ShapeTypeId, subEntity, labelNumber);
                    // Element records whose type the factory cannot build are dropped without
                    // error, so a zone can come back with fewer child shapes than it has saved
                    // records, or with none at all.
                    if (shape != null)
                    {
                        //Set shapes parent to zone shape
                        shape.ParentGroup = stackedTextShape;
                        //Add shape to zone group
                        stackedTextShape.AddShape(shape);
                    }
                }

                //Add zone to shape collection of zones
                result.Add(stackedTextShape);
            }

            return result;
        }
    }
}
