/*
 * Records adding one rich-text line to a wiremarked stacked-text zone on a label so the addition
 * can be undone and redone. Both directions find the label surface by label number, the label by
 * region and the stacked-text shape by zone id. They then pause the zone's wiremark mode with
 * StopWireMark(false), change the shapes, and start wiremark mode again so it is rebuilt around
 * the new set of lines. Redo adds the entity to the region before inserting its shape, while Undo
 * removes only the shape. EditorSurface must be set before either call.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using PrintEngine.UDF;
using PrintEngine.UDF.Extensions;

namespace PrintEngine.LabelEditor.CommandHistory
{
    public class NewWiremarkLineHistoryItem : IHistoryItemEx
    {
        private readonly RichTextEntity richText;
        private readonly Region region;
        private readonly int labelNumber;
        private readonly Guid zoneId;

        /// <summary>
        /// Holds only the added rich-text entity, fixed at construction.
        /// </summary>
        private ReadOnlyCollection<EntityBase> m_entities;

        public ReadOnlyCollection<EntityBase> Entities
        {
            get { return m_entities; }
        }

        public IEditorSurface EditorSurface { get; set; }

        public NewWiremarkLineHistoryItem(Region region, int labelNumber, Guid zoneId, RichTextEntity richText)
        {
            this.region = region;
            this.labelNumber = labelNumber;
            this.richText = richText;
            this.zoneId = zoneId;
            m_entities = new List<EntityBase>() { richText }.AsReadOnly();
        }

        public void Undo()
        {
            var lbl = GetLabel();
            var stackedTextShape = GetStackedTextShape(lbl);
            // The shape is found by the entity's LineNumber, so that number must still match the
            // shape's line when Undo runs.
            var richTextShape = stackedTextShape.GetTextShape(richText.LineNumber);
            // Stop mode, but wire mark still stays
            stackedTextShape.GetZoneContainer().StopWireMark(false);

            // remove shape
            lbl.RemoveShapeFromLabel(richTextShape);

            // refresh mode
            stackedTextShape.GetZoneContainer().StartWireMark();
        }

        public void Redo()
        {
            var lbl = GetLabel();
            var stackedTextShape = GetStackedTextShape(lbl);
            // Stop mode, but wire mark still stays
            stackedTextShape.GetZoneContainer().StopWireMark(false);

            // Add rich text entity to design
            region.AddLabelEntity(richText, labelNumber, labelNumber, zoneId);

            // insert shape in proper place
            stackedTextShape.AddShape(CreateRichTextShape(stackedTextShape));

            // refresh mode
            stackedTextShape.GetZoneContainer().StartWireMark();
        }

        private Label GetLabel()
        {
            // Picks the first label on that surface whose Region is this item's region, or null if
            // none matches.
            return EditorSurface.GetLabelSurfaceFromLabelNumber(labelNumber).Labels.Where(x => x.Region == region).FirstOrDefault();
        }

        private RichTextShape CreateRichTextShape(StackedTextShape parent)
        {
            // Builds a new shape from the entity's TypeId through the factory; the cast yields
            // null if another shape type comes back.
            return ShapeFactory.GetShape(richText.TypeId, richText, labelNumber) as RichTextShape;
        }

        private StackedTextShape GetStackedTextShape(Label label)
        {
            // Returns the first stacked-text shape with this zone id, or null.
            return label.GetShapes().OfType<StackedTextShape>().Where(shape => shape.ZoneId == zoneId).FirstOrDefault();
        }
    }
}
