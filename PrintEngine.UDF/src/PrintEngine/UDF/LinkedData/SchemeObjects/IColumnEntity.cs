/*
 * Obsolete, cloneable description of a text or barcode element placed on a label, kept only so
 * older design files can be read; its zone, line number and shape rectangle are nullable.
 */
using System;
using System.Windows;

namespace PrintEngine.UDF.LinkedData.SchemeObjects
{
    [Obsolete("Interface obsolete - do not use. Saved for the deserialization of older design files.")]
    public interface IColumnEntity : ICloneable
    {
        VisualElementType ElementType { get; }
        int SideIndex { get; }
        int LabelIndex { get; }
        IPropertiesStorage LabelEntityProperties { get; }
        Guid? ZoneId { get; }
        int? LineNumber { get; }
        Guid TemplateObjectId { get; }
        Rect? ShapeRectangle { get; }
    }
}
