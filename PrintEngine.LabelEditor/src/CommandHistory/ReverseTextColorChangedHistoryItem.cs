/*
 * Records a change to the reverse-text flag of one or more rich text entities so the editor's
 * history can undo and redo it. Each change is held in a ReverseTextColorChangedEntity. Undo and
 * Redo walk these entries and apply the old or new setting with the active region's background
 * colour, so EditorSurface must be set before either is called. The affected label numbers are
 * computed once and carried through serialization rather than recomputed.
 */
using PrintEngine.UDF;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows.Media;

namespace PrintEngine.LabelEditor.CommandHistory
{
    [Serializable]
    public class ReverseTextColorChangedHistoryItem : IHistoryItemEx, ISerializable, IHistoryAffectedLabels, IHistoryItemEntities
    {
        private readonly IEnumerable<ReverseTextColorChangedEntity> changedEntities;
        private int[] affectedLabels;
    
        /// <summary>
        /// Entries whose Text is null are skipped, so this list can be shorter than the number of
        /// recorded changes.
        /// </summary>
        public ReadOnlyCollection<EntityBase> Entities => new ReadOnlyCollection<EntityBase>(
            new List<EntityBase>(
                changedEntities.Where(x => x.Text != null).Select(x => x.Text)));

        public IEditorSurface EditorSurface { get; set; }

        public ReverseTextColorChangedHistoryItem(RichTextEntity text, bool previousBool, bool newBool, Color labelColor)
           : this(new[] { new ReverseTextColorChangedEntity(text, previousBool, newBool) })
        { }

        public ReverseTextColorChangedHistoryItem(IEnumerable<ReverseTextColorChangedEntity> changedEntities)
        {
            this.changedEntities = changedEntities;
            // Label numbers are taken here from each entry's Text, so later edits to the entities
            // do not change what GetAffectedLabels reports.
            this.affectedLabels = changedEntities.Select(x => x.Text).GetLabelNumbers().ToArray();
        }

        public ReverseTextColorChangedHistoryItem(SerializationInfo info, StreamingContext context)
        {
            this.changedEntities = (ReverseTextColorChangedEntity[])info.GetValue("changedEntities", typeof(ReverseTextColorChangedEntity[]));
            // The streaming context's Context must be an object array whose first element is an
            // EditorSurface, or the casts throw.
            this.EditorSurface = (EditorSurface)(((object[])context.Context)[0]);
            this.affectedLabels = (int[])info.GetValue("AffectedLabels", typeof(int[]));
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("changedEntities", this.changedEntities.ToArray());
            info.AddValue("AffectedLabels", this.affectedLabels);
        }

        #region IHistoryItem Members

        public void Undo()
        {
            foreach (var item in this.changedEntities)
            {
                // The background colour is read at undo time from whichever region is active then,
                // not from the time the change was recorded.
                item.SetPreviousReverseTextColor(this.EditorSurface.ActiveRegion.BackColor);
            }
        }

        public void Redo()
        {
            foreach (var item in this.changedEntities)
            {
                item.SetNewReverseTextColor(this.EditorSurface.ActiveRegion.BackColor);
            }
        }
        #endregion

        #region IHistoryAffectedLabels Members

        IEnumerable<int> IHistoryAffectedLabels.GetAffectedLabels()
        {
            return affectedLabels;
        }

        #endregion

    }
}
