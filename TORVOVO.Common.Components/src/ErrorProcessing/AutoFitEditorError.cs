/*
 * Offers an automatic resize for text entities whose error state supports auto-fit. FixError
 * chooses the editor surface's sizing routine from AutoFitType and remembers a failure. After a
 * failure it stops retrying, shows the can't-fix caption and, outside batch runs, requests a
 * warning instead. The static Fit sizes a rich-text entity through its text renderer and uses no
 * instance state.
 */
using System.Windows;
using TORVOVO.Common.Components.Properties;
using PrintEngine.Common.Framework.Extensions;
using PrintEngine.LabelEditor;
using PrintEngine.Renderers;
using PrintEngine.UDF;

namespace TORVOVO.Common.Components.ErrorProcessing
{
    public class AutoFitEditorError : AbstractEditorError
    {
        /// <summary>
        /// Set from the result of every attempt and never cleared in this class. Once a fix fails,
        /// every later call returns false without trying again.
        /// </summary>
        private bool failedToFix;

        public AutoFitEditorError(EditorSurface editorSurface, EntityErrorState entityErrorState) : base(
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

                if (!failedToFix)
                {
                    return Resources.AutoFitEditorError_FixCaption;
                }
                return Resources.GeometryOutsideOfBoundsEditorError_CantFixCaption;
            }
        }

        public override bool CanFix => EntityErrorState.SupportsAutoFit && EntityErrorState.AutoFitType != AutoFit.None;

        protected override bool FixError(bool batchFix)
        {
            EditorSurface editorSurface = EditorSurface;

            if (failedToFix)
            {
                // The continuous-part message is chosen when the surface's part is continuous. In
                // a batch, or with no handler set, the failure is silent.
                if (!batchFix && RequestWarning != null)
                {
                    string message = editorSurface.PartInfo.IsContinuous ? Resources.AutoFitEditorError_CantFixBarcodeContinuous : Resources.AutoFitEditorError_CantFixBarcode;
                    RequestWarning(message);
                }

                return false;
            }

            bool isFixed = false;
            // Text and RichText both use rich-text sizing, and Stacked uses stacked sizing. Any
            // other AutoFitType leaves isFixed false, so the error is marked as failed.
            switch (EntityErrorState.AutoFitType)
            {
                case AutoFit.Text:
                case AutoFit.RichText:
                    {
                        editorSurface.CloseOpenShapes();
                        isFixed = editorSurface.AutoSizeRichText(LabelNumber, EntityId);
                        break;
                    }
                case AutoFit.Stacked:
                    {
                        editorSurface.CloseOpenShapes();
                        isFixed = editorSurface.AutoSizeStackedText(LabelNumber, EntityId);
                        break;
                    }
            }

            failedToFix = !isFixed;
            NotifyFixStatusChanged();

            return isFixed;
        }

        public static void Fit(RichTextEntity richText, Size size)
        {
            // The cast throws if the renderer for this type id is not an ITextRenderer.
            ITextRenderer renderer = (ITextRenderer)RendererFactory.GetRenderer(richText.TypeId);
            renderer.AutoFitTextToBounds(richText, size);
        }
    }
}
