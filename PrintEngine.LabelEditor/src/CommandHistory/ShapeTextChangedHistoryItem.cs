/*
 * Records a replacement of the rich text document inside one or more text entities, so that Undo
 * restores the previous document and Redo applies the new one. Undo and Redo take the same path.
 * They swap the text and, when the entity sits in a zone container, refresh wiremark-linked text
 * if wiremarking is on, notify the shape, rebuild stacked lines, rearrange the zone's text items
 * and notify every entity in the zone. After all entries are processed, the surface is told about
 * every changed entity and the selection properties are reloaded. EditorSurface must be assigned
 * before Undo or Redo runs, either by the caller or by the serialization constructor.
 */
using PrintEngine.UDF;
using PrintEngine.UDF.Extensions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;

namespace PrintEngine.LabelEditor.CommandHistory
{
    [Serializable]
    public class ShapeTextChangedHistoryItem : IHistoryItemEx, IHistoryAffectedLabels, IHistoryItemEntities, ISerializable
    {
        [NonSerialized]
        readonly private ShapeTextChangedEntity[] _changedEntities;
        [NonSerialized]
        readonly private int[] _affectedLabels;

        public ShapeTextChangedHistoryItem(RichTextEntity text, RichTextDocument previousText, RichTextDocument newText, int? labelNumber)
        {
            this._changedEntities = new[] { new ShapeTextChangedEntity(text, previousText, newText, labelNumber) };
            // The single entity's Text is passed to GetLabelNumbers, and the result is fixed for
            // the life of this item.
            this._affectedLabels = this._changedEntities.Select(x => x.Text).GetLabelNumbers().ToArray();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ShapeTextChangedHistoryItem"/> class.
        /// </summary>
        /// <param name="changedEntities">The changed entities.</param>
        public ShapeTextChangedHistoryItem(IEnumerable<ShapeTextChangedEntity> changedEntities)
        {        
            // Copying to an array fixes the set of changes, so later changes to the caller's
            // collection do not affect this item.
            this._changedEntities = changedEntities.ToArray();

            this._affectedLabels = this._changedEntities.Select(x => x.Text).GetLabelNumbers().ToArray();
        }
        public ShapeTextChangedHistoryItem(SerializationInfo info, StreamingContext context)
        {
            // The streaming context's Context must be an object array whose first element is an
            // EditorSurface.
            this.EditorSurface = (EditorSurface)(((object[])context.Context)[0]);

            this._changedEntities = (ShapeTextChangedEntity[])info.GetValue("changedEntities", typeof(ShapeTextChangedEntity[]));
            this._affectedLabels = (int[])info.GetValue("AffectedLabels", typeof(int[]));
        }

        #region IHistoryItem Members
        public ReadOnlyCollection<EntityBase> Entities => new ReadOnlyCollection<EntityBase>(
            new List<EntityBase>(
                _changedEntities.Where(x => x.Text != null).Select(x => x.Text)));
        public IEditorSurface EditorSurface { get; set; }
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("changedEntities", this._changedEntities);
            info.AddValue("AffectedLabels", this._affectedLabels);
        }

        public void Undo()
        {
            foreach (var shapeTextChangedEntity in this._changedEntities)
            {
                shapeTextChangedEntity.SetPreviousText();

                RichTextEntity rte = shapeTextChangedEntity.GetRichTextEntity();

                ZoneContainerEntity zc = rte.ParentZoneContainer;

                if (zc != null)
                {
                    if (zc.IsWiremarked)
                    {
                        // This runs before the notifications and rearrangement below, so the
                        // linked entities already hold the restored text when the zone is laid
                        // out.
                        zc.UpdateWiremarkLinkedEntitiesText(rte);
                    }

                    this.EditorSurface.NotifyShapesOfPropertyChange(new[] { rte });
                    // Lines are added or removed to fit the restored text before ArrangeTextItems
                    // positions the items, and then every entity in the zone is notified.
                    zc.AddRemoveLinesToStackedText(false);
                    zc.ArrangeTextItems();
                    this.EditorSurface.NotifyShapesOfPropertyChange(zc.LabelEntities);
                }
            }
            // Notifies with the Text of every entry, including entities that have no parent zone
            // container.
            this.EditorSurface.NotifyShapesOfPropertyChange(this.GetEntities());
            this.EditorSurface.SelectionProperties.Reload();
        }

        public void Redo()
        {
            foreach (var shapeTextChangedEntity in this._changedEntities)
            {
                shapeTextChangedEntity.SetNewText();

                RichTextEntity rte = shapeTextChangedEntity.GetRichTextEntity();

                ZoneContainerEntity zc = rte.ParentZoneContainer;

                if (zc != null)
                {
                    if (zc.IsWiremarked)
                    {
                        // Same order as in Undo: linked wiremark text first, then the shape
                        // notification, the line rebuild, the arrangement and the zone-wide
                        // notification.
                        zc.UpdateWiremarkLinkedEntitiesText(rte);
                    }

                    this.EditorSurface.NotifyShapesOfPropertyChange(new[] { rte });
                    zc.AddRemoveLinesToStackedText(false);
                    zc.ArrangeTextItems();
                    this.EditorSurface.NotifyShapesOfPropertyChange(zc.LabelEntities);
                }
            }

            this.EditorSurface.NotifyShapesOfPropertyChange(GetEntities());
            this.EditorSurface.SelectionProperties.Reload();
        }

        #endregion

        #region IHistoryAffectedLabels Members

        IEnumerable<int> IHistoryAffectedLabels.GetAffectedLabels()
        {
            return this._affectedLabels;
        }

        #endregion

        private IEnumerable<EntityBase> GetEntities()
        {
            // Unlike Entities, this keeps null Text values and returns a materialised list.
            return
                _changedEntities
                    .Select(e => e.Text)
                    .ToList();
        }
    }
}
