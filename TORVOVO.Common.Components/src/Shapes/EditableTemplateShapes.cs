// Written for the build: the bases of the manual-entry template shapes (ManualEnterTemplateBarcodeShape,
// ManualEnterTemplateRichTextShape): a template's barcode or text whose content the user types in
// the editor. Placement, locking and the rest come from the entity, as for the editor's own shapes;
// the manual-entry shapes add what happens to the template when editing closes.
using PrintEngine.LabelEditor;
using PrintEngine.UDF;

namespace TORVOVO.Common.Components.Shapes
{
    public class EditableTemplateBarcodeShape : BarcodeShape
    {
        public EditableTemplateBarcodeShape(EntityBase labelEntity, int labelNumber)
            : base(labelEntity, labelNumber)
        {
        }
    }

    public class EditableTemplateRichTextShape : RichTextShape
    {
        public EditableTemplateRichTextShape(EntityBase labelEntity, int labelNumber)
            : base(labelEntity, labelNumber)
        {
        }
    }
}
