/*
 * Records the deletion of one label, together with the entities it held and the editor's wiremark,
 * rotation and vertical alignment state. Redo deletes the label again. Undo reinserts it at the
 * same number and adds each removed entity back, with or without its zone. It then clears empty
 * contents and restores the three saved states on the editor surface.
 */
using System.Collections.Generic;
using PrintEngine.UDF;

namespace PrintEngine.LabelEditor.CommandHistory
{
    public class DeleteLabelsHistoryItem : IHistoryItem, IHistoryAffectedLabels
    {
        private readonly PrintEngine.LabelEditor.EditorSurface editorSurface;
        private readonly RemovedContent removedContent;
        private readonly Region region;
        private WiremarkState wiremarkState;
        private RotationState rotationState;
        private VerticalAlignmentState alignmentState;

        public DeleteLabelsHistoryItem(EditorSurface editorSurface, Region region, RemovedContent removedContent, 
            WiremarkState wiremarkState, RotationState rotationState, VerticalAlignmentState alignmentState)
        {
            this.wiremarkState = wiremarkState;
            this.rotationState = rotationState;
            this.alignmentState = alignmentState;
            this.removedContent = removedContent;
            this.editorSurface = editorSurface;
            this.region = region;
        }

        public void Undo()
        {
            // The label has to exist before entities can be added to it. The saved editor states
            // are restored last, after the content has been rebuilt.
            region.InsertLabel(removedContent.LabelNumber);
            foreach (var re in removedContent.LabelEntities)
            {
                if (re.ZoneId.HasValue)
                    region.AddLabelEntity(re.Entity, removedContent.LabelNumber, re.ZoneId.Value);
                else
                    region.AddLabelEntity(re.Entity, removedContent.LabelNumber);
            }

            region.LabelContents.RemoveEmptyContents();

            wiremarkState.Restore(editorSurface);
            rotationState.Restore(editorSurface);
            alignmentState.Restore(editorSurface);
        }

        public void Redo()
        {
            region.DeleteLabel(removedContent.LabelNumber);
        }

        /// <summary>
        /// Only the one deleted label number is reported.
        /// </summary>
        public IEnumerable<int> GetAffectedLabels()
        {
            return new[] { removedContent.LabelNumber};
        }
    }
}
