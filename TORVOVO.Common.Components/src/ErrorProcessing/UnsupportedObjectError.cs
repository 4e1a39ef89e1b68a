/*
 * Reports an unsupported object or font, and for fonts offers to turn on TrueType font embedding
 * in the label design file. Without a design file, the error has no fix and no suggestion. Once
 * the fix sets EmbedTrueTypeFonts, CanFix turns false, the caption empties and the description
 * drops the suggestion.
 */
using TORVOVO.Common.Components.Properties;
using PrintEngine.LabelEditor;

namespace TORVOVO.Common.Components.ErrorProcessing
{
    public class UnsupportedObjectError : AbstractEditorError
    {
        private readonly LabelDesignFile _labelFile;

        public UnsupportedObjectError(EditorSurface editorSurface, EntityErrorState entityErrorState) : base(
            editorSurface,
            entityErrorState)
        {
        }

        public UnsupportedObjectError(
            EditorSurface editorSurface,
            EntityErrorState entityErrorState,
            LabelDesignFile labelFile) : base(editorSurface, entityErrorState)
        {
            _labelFile = labelFile;
        }

        public override string ErrorDescription
        {
            get
            {
                string errDescription = base.ErrorDescription;
                // For example, a base text D and a suggestion S give "D. S". Other states, a
                // missing file or a file that already embeds fonts return the base text unchanged.
                if (EntityErrorState.ErrorState == ErrorState.UnsupportedFont
                    && _labelFile != null
                    && !_labelFile.EmbedTrueTypeFonts)
                    return string.Format(
                        "{0}. {1}",
                        errDescription,
                        Resources.UnsupportedObjects_EmbedFontsSuggestion);

                return errDescription;
            }
        }

        public override string FixCaption
        {
            get
            {
                if (EntityErrorState.ErrorState == ErrorState.UnsupportedFont && CanFix)
                    return Resources.UnsupportedObjects_EnableEmbeddedFontsCaption;

                return string.Empty;
            }
        }

        public override bool CanFix => EntityErrorState.ErrorState == ErrorState.UnsupportedFont
                                       && _labelFile != null
                                       && !_labelFile.EmbedTrueTypeFonts;

        protected override bool FixError(bool batchFix)
        {
            // Fix calls FixError without checking CanFix, so this guard keeps a missing file or an
            // already-embedding file from being touched.
            if (!CanFix)
                return false;

            _labelFile.EmbedTrueTypeFonts = true;
            NotifyFixStatusChanged();
            return true;
        }
    }
}
