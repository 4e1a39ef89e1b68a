namespace PrintEngine.LabelEditor.CommandHistory
{
    using System.Collections.Generic;
    using System.Windows.Media;
    using PrintEngine.UDF;

    /// <summary>
    /// Represents the property change of an object's color.
    /// </summary>
    public class ChangeObjectColorHistoryItem : IHistoryItem
    {
        private EntityBase entity;
        private readonly Color previousColor;
        private readonly Color newColor;
        private IEnumerable<Color> colorsNotToChange;
        private EditorSurface surface;

        /// <summary>
        /// Creates a new instance of ChangeObjectColorHistoryItem
        /// </summary>
        /// <param name="surface">The editorSurface use to apply the color</param>
        /// <param name="entity">The entity to change or null</param>
        /// <param name="previousColor">The previous color of the object</param>
        /// <param name="newColor">The new color of the object</param>
        /// <param name="colorsToNotChange">Colors that should be ignored in this operation. This is used when an entity gets its color as part of a group operation (i.e. change BarcodeImage and also change the color of all barcode or barcode text objects)</param>
        public ChangeObjectColorHistoryItem(EditorSurface surface, EntityBase entity, Color previousColor, Color newColor, IEnumerable<Color> colorsToNotChange = null)
        {
            // The entity may be null; the surface decides what a null entity means.
            this.entity = entity;
            this.surface = surface;
            this.previousColor = previousColor;
            this.newColor = newColor;
            // The same excluded colours are passed on undo and redo, so grouped colour changes
            // skip the same colours both ways.
            this.colorsNotToChange = colorsToNotChange;
        }

        /// <summary>
        /// Undos the changed color.
        /// </summary>
        public void Undo()
        {
            surface.changeEntityColor(this.entity, this.previousColor, colorsNotToChange);
        }

        /// <summary>
        /// Redoes the changed color.
        /// </summary>
        public void Redo()
        {
            surface.changeEntityColor(this.entity, this.newColor, colorsNotToChange);
        }
    }
}
