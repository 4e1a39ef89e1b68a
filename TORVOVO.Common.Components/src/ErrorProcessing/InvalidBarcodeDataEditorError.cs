/*
 * Reports invalid barcode data with no automatic fix. FixError returns false, and the description
 * comes from the base map.
 */
using PrintEngine.LabelEditor;

namespace TORVOVO.Common.Components.ErrorProcessing
{
    public class InvalidBarcodeDataEditorError : AbstractEditorError
    {
        public InvalidBarcodeDataEditorError(EditorSurface editorSurface, EntityErrorState entityErrorState) : base(
            editorSurface,
            entityErrorState)
        {
        }

        public override string FixCaption => string.Empty;

        public override bool CanFix => false;

        protected override bool FixError(bool batchFix)
        {
            return false;
        }
    }
}
