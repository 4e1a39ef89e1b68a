/*
 * Reports an image problem with no automatic fix: the caption is empty and FixError returns false
 * without changing anything.
 */
using PrintEngine.LabelEditor;
using PrintEngine.UDF;

namespace TORVOVO.Common.Components.ErrorProcessing
{
    public class ImageError : AbstractEditorError
    {
        public ImageError(EditorSurface editorSurface, EntityErrorState entityErrorState) : base(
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
