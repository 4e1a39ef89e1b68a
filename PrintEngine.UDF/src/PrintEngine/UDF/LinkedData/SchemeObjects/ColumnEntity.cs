/*
 * Carries one column entity's layout values as plain settable properties and copies them through
 * Clone, which fills a new instance with an object initializer. Nothing is validated, so every
 * property accepts any value, including null for the nullable ones.
 */
using System;
using System.Windows;

namespace PrintEngine.UDF.LinkedData.SchemeObjects
{
    [Obsolete( "Class obsolete - do not use. Class is saved for the deserialization of older design files." )]
    public class ColumnEntity : IColumnEntity, ICloneable
    {
        #region Constructors

        public ColumnEntity()
        {
        }

        #endregion Constructors

        #region IColumnEntity Members

        public VisualElementType ElementType { get; set; }

        public int SideIndex { get; set; }

        public int? LineNumber { get; set; }

        public int LabelIndex { get; set; }

        public Guid? ZoneId { get; set; }

        public IPropertiesStorage LabelEntityProperties { get; set; }

        public Guid TemplateObjectId { get; set; }

        public Rect? ShapeRectangle { get; set; }

        #endregion IColumnEntity Members

        #region ICloneable Members

        /// <summary>
        /// Every property copied here is an enum, a number, a Guid or a nullable struct, so the
        /// copy shares no mutable state with this instance.
        /// </summary>
        public object Clone()
        {
            var ce = new ColumnEntity
                     {
                         ElementType = ElementType,
                         LabelIndex = LabelIndex,
                         LineNumber = LineNumber,
                         ShapeRectangle = ShapeRectangle,
                         SideIndex = SideIndex,
                         TemplateObjectId = TemplateObjectId,
                         ZoneId = ZoneId
                     };

            return ce;
        }

        #endregion ICloneable Members
    }
}
