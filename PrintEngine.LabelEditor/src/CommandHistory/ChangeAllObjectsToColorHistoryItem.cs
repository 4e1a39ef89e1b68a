/*
 * Records the recolouring of all objects on an editor surface, replaying the surface's recolour
 * call with the old colour on Undo and the new one on Redo.
 */
using System.Collections.Generic;
using System.Windows.Media;

namespace PrintEngine.LabelEditor.CommandHistory
{
    public class ChangeAllObjectsToColorHistoryItem : IHistoryItem
    {
        private readonly Color previousColor;
        private readonly Color newColor;
        /// <summary>
        /// Colours exempt from the change; null when the caller passes none, and handed on
        /// unchanged.
        /// </summary>
        private IEnumerable<Color> colorsNotToChange;
        private EditorSurface surface;
        public ChangeAllObjectsToColorHistoryItem(EditorSurface surface, Color previousColor, Color newColor, IEnumerable<Color> colorsToNotChange = null)
        {
            this.surface = surface;
            this.previousColor = previousColor;
            this.newColor = newColor;
            this.colorsNotToChange = colorsToNotChange;
        }

        public void Undo()
        {
            // Undo and Redo pass the same exemptions and the same false flag, differing only in
            // the colour.
            this.surface.ChangeAllObjectsToColor(this.previousColor, this.colorsNotToChange, false);
        }

        public void Redo()
        {
            this.surface.ChangeAllObjectsToColor(this.newColor, this.colorsNotToChange, false);
        }
    }
}
