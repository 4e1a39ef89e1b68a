/*
 * Records a length change of one label's stacked text inside a zone container so it can be undone
 * and redone. Undo and Redo both go through UpdateLength, which applies the stored old or new
 * length. It applies it to the on-screen shape owned by the recorded label number or, when no such
 * shape exists, directly to the entity through a StackedTextHelper.
 */
using PrintEngine.Renderers;
using PrintEngine.UDF;
using System.Linq;

namespace PrintEngine.LabelEditor.CommandHistory
{
    public class ResizeLineModeLabelHistoryItem : IHistoryItemEx
    {
        #region Class members
        private double oldValue;
        private double newValue;

        private int labelNumber;
        private ZoneContainerEntity labelEntity;
        #endregion

        public ResizeLineModeLabelHistoryItem(ZoneContainerEntity labelEntity, int labelNumber, double oldValue, double newValue)
        {
            this.oldValue = oldValue;
            this.newValue = newValue;

            this.labelEntity = labelEntity;
            this.labelNumber = labelNumber;
        }

        /// <summary>
        /// Gets or sets the <see cref="IEditorSurface"/>.
        /// </summary>
        /// <value>
        /// The <see cref="IEditorSurface"/>.
        /// </value>
        public IEditorSurface EditorSurface { get; set; }

        /// <summary>
        /// EditorSurface must be assigned before Undo or Redo, because it is read here without a
        /// null check; a null shape list makes the call do nothing.
        /// </summary>
        private void UpdateLength(double length)
        {
            var stackedTextShapes = EditorSurface.GetShapesForStackedTextEntity(labelEntity);
            if (stackedTextShapes == null)
                return;

            var shape = stackedTextShapes
                .Where(s => s.OwnerLabelNumber == labelNumber)
                .FirstOrDefault();

            if (shape == null)
            {
                var stackedTextHelper = new StackedTextHelper(labelEntity, labelNumber);
                stackedTextHelper.UpdateLength(length);
            }
            else
            {
                shape.UpdateLength(length, false);
            }
        }

        public void Undo()
        {
            UpdateLength(oldValue);
        }

        public void Redo()
        {
            UpdateLength(newValue);
        }
    }
}
