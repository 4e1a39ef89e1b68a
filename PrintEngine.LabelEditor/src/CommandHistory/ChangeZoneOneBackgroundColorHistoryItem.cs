/*
 * Records a change of the first zone's background color on the editor surface and reapplies either
 * color. It then rebuilds the label surfaces so the change shows.
 */
namespace PrintEngine.LabelEditor.CommandHistory
{
    using System;
    using System.Linq;
    using System.Windows.Media;
    using PrintEngine.LabelEditor;
    public class ChangeZoneOneBackgroundColorHistoryItem : IHistoryItem
    {
        private readonly EditorSurface _editorSurface;
        private Color _prevBackgroundColor;
        private Color _nextBackgroundColor;

        public ChangeZoneOneBackgroundColorHistoryItem(EditorSurface editorSurface, Color prevBackgroundColor, Color nextBackgroundColor)
        {
            this._editorSurface = editorSurface;
            // A fully transparent previous color is stored as white, so Undo restores white rather
            // than transparency.
            this._prevBackgroundColor = prevBackgroundColor == Color.FromArgb(0, 0, 0, 0) ? Colors.White : prevBackgroundColor;
            this._nextBackgroundColor = nextBackgroundColor;
        }

        public void Redo()
        {
            if (this._editorSurface.PartInfo.Zones.Count > 0)
            {
                this._editorSurface.PartInfo.Zones[0].BackColor = this._nextBackgroundColor;
            }

            // With zero or one zone, the first region of the label design takes the color too.
            // With two or more zones, only zone 0 changes.
            if (this._editorSurface.PartInfo.Zones.Count < 2)
            {
                this._editorSurface.LabelDesign.Regions[0].BackColor = this._nextBackgroundColor;
            }

            this._editorSurface.RecreateLabelSurfaces();
        }

        public void Undo()
        {
            if (this._editorSurface.PartInfo.Zones.Count > 0)
            {
                this._editorSurface.PartInfo.Zones[0].BackColor = this._prevBackgroundColor;
            }

            // Mirrors Redo, using the stored previous color.
            if (this._editorSurface.PartInfo.Zones.Count < 2)
            {
                this._editorSurface.LabelDesign.Regions[0].BackColor = this._prevBackgroundColor;
            }

            this._editorSurface.RecreateLabelSurfaces();

        }
    }
}
