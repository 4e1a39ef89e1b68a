/*
 * Records the insertion of a label at a given number as an undoable step that hands the work to
 * the editor surface. Undo deletes that label number and Redo inserts it again. Serialization
 * stores only the region ID and the label number, and deserialization gets the surface and region
 * back from the streaming context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using PrintEngine.UDF;

namespace PrintEngine.LabelEditor.CommandHistory
{
    [Serializable()]
    public class InsertLabelHistoryItem : IHistoryItem, ISerializable
    {
        private readonly Region region;
        private readonly int labelNumber;
        private readonly EditorSurface _editorSurface;

        public InsertLabelHistoryItem(EditorSurface editorSurface, Region region, int labelNumber)
        {
            this.region = region;
            this.labelNumber = labelNumber;
            _editorSurface = editorSurface;
        }

        /// <summary>
        /// context.Context must be an object array with the editor surface at index 0 and the
        /// Design at index 1. Single throws unless exactly one region matches.
        /// </summary>
        public InsertLabelHistoryItem(SerializationInfo info, StreamingContext context)
        {
            var regionId = (Guid)info.GetValue("Region.ID", typeof(Guid));
            var design = (Design)((object[])(context.Context))[1];
            var editorSurface = (EditorSurface)((object[])(context.Context))[0];

            region = design.Regions.Single(x => x.ID == regionId);
            labelNumber = info.GetInt32("labelNumber");
            _editorSurface = editorSurface;
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Region.ID", region.ID);
            info.AddValue("labelNumber", labelNumber);
        }

        public void Undo()
        {
            _editorSurface.DeleteLabels(new List<int>() { labelNumber });
        }

        public void Redo()
        {
            _editorSurface.InsertLabel(labelNumber, false, null, true);
        }
    }
}
