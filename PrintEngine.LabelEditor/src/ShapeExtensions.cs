/*
 * Extension helpers that classify editor shapes by their label entity: whether it is data-bound,
 * whether it is bound to a date and time data scheme in a Design, and whether a text entity
 * belongs to a stacked text container.
 */
using PrintEngine . UDF ;
using PrintEngine . UDF . Databinding ;

namespace PrintEngine . LabelEditor
{
    public static class ShapeExtensions
    {
        /// <summary>
        /// The object as T, or null when it is not one.
        /// </summary>
        public static T As<T> ( this object source ) where T : class
        {
            // Returns null instead of throwing when the object is null or of another type.
            return source as T ;
        }

        public static bool IsDateTimeObject ( this IShape selectedShape, Design design )
        {
            bool isDateTimeObject = false ;
            // Only rich text shapes are checked; any other shape, or a null design, gives false.
            if ( selectedShape is RichTextShape && design != null )
            {
                if ( selectedShape . LabelEntity is IDataBoundEntity labelEntity && labelEntity . IsDataBound )
                {
                    UdfDataScheme dataScheme = design . GetDataScheme ( labelEntity . DataSchemeId ) ;
                    if ( dataScheme != null )
                    {
                        // A data scheme id that the design cannot resolve leaves the result false.
                        if ( dataScheme . TypeId . Equals ( BoundDataTypeGuids . DateTimeData ) )
                        {
                            isDateTimeObject = true ;
                        }
                    }
                }
            }

            return isDateTimeObject ;
        }

        public static bool IsDateTimeObject ( this ShapeBase selectedShape, Design design )
        {
            // The cast makes the call pick the IShape overload; without it the call would resolve
            // to this same method and never return.
            return IsDateTimeObject ( ( IShape ) selectedShape, design ) ;
        }

        public static bool IsDataBoundObject ( this IShape selectedShape, Design design )
        {
            var isDataBound = false ;
            if ( selectedShape != null && design != null )
            {
                // True for any data-bound entity, whether or not its data scheme exists in the
                // design.
                if ( selectedShape.LabelEntity is IDataBoundEntity labelEntity && labelEntity . IsDataBound )
                {
                    var label = labelEntity . DataSchemeId ;
                    isDataBound = true ;
                }
            }

            return isDataBound ;
        }

        public static StackedTextShape GetParentStackedTextShape ( this ShapeBase shape )
        {
            // Gives null when the shape is null or its parent group is not a StackedTextShape.
            return shape?.ParentGroup as StackedTextShape;
        }

        /// <summary>
        /// Determines if the shape is part of a StackedTextShape.
        /// </summary>
        /// <param name="shape">The shape to check.</param>
        /// <returns>True if the shape's text entity has a parent zone container.</returns>
        public static bool IsPartOfStackedTextShape ( this ShapeBase shape )
        {
            // Shapes whose entity is not a RichTextEntity are never counted as part of a stacked
            // text shape.
            if ( ! ( shape . LabelEntity is RichTextEntity textEntity ) )
            {
                return false ;
            }

            return textEntity . ParentZoneContainer != null ;
        }
    }
}
