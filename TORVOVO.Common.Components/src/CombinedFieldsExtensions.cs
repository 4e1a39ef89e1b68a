// Written for the build: refreshes the combined fields (fields built from several objects) once a
// template object's value has been typed in, through the design-wide routine of the print steps
// (SolriVia), and redraws the editor.
using PrintEngine.LabelEditor;
using PrintEngine.UDF;

namespace TORVOVO.Common.Components
{
    public static class CombinedFieldsExtensions
    {
        public static void UpdateCombinedFields(this Design design)
        {
            SolriVia.Extensions.LabelDesignExtensions.UpdateCombinedFields(design);
        }

        /// <summary>Updates the combined fields that take a value from the shape, on every label.</summary>
        public static void UpdateCombinedFields(this EditorSurface editorSurface, ShapeBase shape)
        {
            if (editorSurface?.LabelDesign == null || shape == null)
            {
                return;
            }

            editorSurface.LabelDesign.UpdateCombinedFields();
            editorSurface.RefreshView();
        }

        /// <summary>Updates the combined fields of the shape's label; the design-wide routine covers it.</summary>
        public static void UpdateCurrentLabelCombinedFields(this EditorSurface editorSurface, ShapeBase shape)
        {
            editorSurface.UpdateCombinedFields(shape);
        }
    }
}
