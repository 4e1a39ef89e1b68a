/*
 * Fixes an entity that lies outside the label bounds by handing it to the editor surface's
 * AutoSizeEntity. CanFix is always true, and because no failure is stored, a failed fix can be
 * tried again.
 */
using TORVOVO.Common.Components.Properties;
using PrintEngine.LabelEditor;

namespace TORVOVO.Common.Components.ErrorProcessing
{
    public class GeometryOutsideOfBoundsEditorError : AbstractEditorError
    {
        public GeometryOutsideOfBoundsEditorError(EditorSurface editorSurface, EntityErrorState entityErrorState) : base(
            editorSurface,
            entityErrorState)
        {
        }

        public override string FixCaption
        {
            get
            {
                if (!CanFix)
                    return string.Empty;

                return Resources.GeometryOutsideOfBoundsEditorError_FixCaption;
            }
        }

        public override bool CanFix => true;

        protected override bool FixError(bool batchFix)
        {
            return EditorSurface.AutoSizeEntity(LabelNumber, EntityId);
        }
    }
}
