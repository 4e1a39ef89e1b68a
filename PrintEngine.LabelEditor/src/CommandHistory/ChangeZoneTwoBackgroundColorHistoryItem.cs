/*
 * Records a change of the second zone's background color and reapplies the old or new color,
 * rebuilding the label surfaces afterwards.
 */
namespace PrintEngine.LabelEditor.CommandHistory
{
    using System.Windows.Media;


    /// <summary>
    /// History object for changing zone two background color.
    /// </summary>

    public class ChangeZoneTwoBackgroundColorHistoryItem: IHistoryItem
    {
        private readonly EditorSurface _editorSurface;
        private Color _prevBackgroundColor;
        private Color _nextBackgroundColor;

        public ChangeZoneTwoBackgroundColorHistoryItem(EditorSurface editorSurface, Color prevBackgroundColor, Color nextBackgroundColor)
        {
            this._editorSurface = editorSurface;
            // A fully transparent previous color becomes white, so Undo never restores
            // transparency.
            this._prevBackgroundColor = prevBackgroundColor == Color.FromArgb(0, 0, 0, 0) ? Colors.White : prevBackgroundColor;
            this._nextBackgroundColor = nextBackgroundColor;
        }
        public void Redo()
        {
            // With fewer than two zones, no color is set and only the surfaces are rebuilt.
            if (this._editorSurface.PartInfo.Zones.Count > 1)
            {
                this._editorSurface.PartInfo.Zones[1].BackColor = this._nextBackgroundColor;
            }

            this._editorSurface.RecreateLabelSurfaces();
        }
        public void Undo()
        {
            // Same guard as Redo: zone 1 exists only when there are at least two zones.
            if (this._editorSurface.PartInfo.Zones.Count > 1)
            {
                this._editorSurface.PartInfo.Zones[1].BackColor = this._prevBackgroundColor;
            }

            this._editorSurface.RecreateLabelSurfaces();
        }
    }
}
