/*
 * Corrects overflowing text entities by asking the editor surface to auto-size them, choosing rich
 * or stacked sizing from the error state's AutoFitType. A failed attempt is remembered, so every
 * later call returns false without touching the entity again. Each real attempt raises
 * FixStatusChanged. Fit is a separate static helper that fits rich text into a given size through
 * the renderer for its type.
 */
using PrintEngine.LabelEditor;
using PrintEngine.Renderers;
using PrintEngine.UDF;
using System;
using System.Windows;

namespace SolriVia
{
  public class AutoFitEditorError : AbstractEditorError
  {
    /// <summary>
    /// This is set after every attempt and, once true, short-circuits all later FixError calls on
    /// this instance.
    /// </summary>
    private bool failedToFix = false;

    public AutoFitEditorError(EditorSurface editorSurface, EntityErrorState entityErrorState) : base(editorSurface, entityErrorState) { }

    public override string FixCaption
    {
      get { return String.Empty; }
    }

    public override bool CanFix
    {
      // An entity that supports auto-fit but has AutoFit.None is reported as not correctable.
      get { return this.EntityErrorState.SupportsAutoFit && this.EntityErrorState.AutoFitType != AutoFit.None; }
    }

    protected override bool FixError(bool batchFix)
    {
      EditorSurface surface = EditorSurface;
      bool fixed_error = false;

      // If we have failed to fix on our first try, then don't mess with this object again because the fix failed due to out of
      // print zone or size issues.
      if (this.failedToFix == true)
      {
        return false;
      }

      switch (EntityErrorState.AutoFitType)
      {
        case AutoFit.Rich:
        case AutoFit.RichOverride:
          surface.CloseOpenShapes();
          fixed_error = surface.AutoSizeRichText(LabelNumber, EntityId);
          break;
        case AutoFit.Stacked:
          surface.CloseOpenShapes();
          fixed_error = surface.AutoSizeStackedText(LabelNumber, EntityId);
          break;
        // Any other AutoFitType leaves fixed_error false, which also marks this error as
        // permanently failed.
        default:
          break;
      }

      this.failedToFix = !fixed_error;
      NotifyFixStatusChanged();

      return fixed_error;
    }

    public static void Fit(RichTextEntity richText, Size size)
    {
      ((ITextRenderer)RendererFactory.GetRenderer(richText.TypeId)).AutoFitTextToBounds(richText, size);
    }
  }
}
