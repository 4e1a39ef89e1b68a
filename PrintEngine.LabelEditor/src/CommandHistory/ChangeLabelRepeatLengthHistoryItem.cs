/*
 * Restores or reapplies a per-label length override: Undo writes the value captured before the
 * change and Redo the one after, both through ResizeLabel. EditorSurface must be assigned before
 * either call, since ResizeLabel reads it first.
 */
using PrintEngine.UDF;

namespace PrintEngine.LabelEditor.CommandHistory
{
    public class ChangeLabelRepeatLengthHistoryItem : IHistoryItemEx
    {
        #region Private members

        /// <summary>
        /// Override lengths from before and after the change. Either may be null, and a null is
        /// written back as it is.
        /// </summary>
        private int? oldValue;
        private int? newValue;
        private int labelNumber;
        private Region region;
        #endregion

        public ChangeLabelRepeatLengthHistoryItem(int? oldValue, int? newValue, int labelNumber, Region region)
        {
            this.oldValue = oldValue;
            this.newValue = newValue;
            this.labelNumber = labelNumber;
            this.region = region;
        }

        #region IHistoryItem

        public IEditorSurface EditorSurface { get; set; }

        
        #endregion

        #region Methods

        public void Undo()
        {
            ResizeLabel(oldValue);
        }

        public void Redo()
        {
            ResizeLabel(newValue);
        }

        private void ResizeLabel(int? size)
        {
            // When no surface shows this label, the refresh and reselection are skipped, but the
            // override below is still stored.
            var labelSurface = EditorSurface.GetLabelSurfaceFromLabelNumber(labelNumber);
            if (labelSurface != null)
            {
                foreach (var label in labelSurface.Labels)
                {                   
                    label.UpdateZones();
                }

                EditorSurface.UpdateLabelsToUdf(labelNumber, labelNumber);
                EditorSurface.DeselectAllLabelSurfaces();
                EditorSurface.SelectLabelSurface(labelNumber);
            }
            
            region.LabelContents.CreateLabelContent(labelNumber).OverrideLabelLength = size;
        }
        #endregion
    }
}
