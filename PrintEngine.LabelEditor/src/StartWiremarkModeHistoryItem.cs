/*
 * Records a switch into wiremark mode for a region and label on the undo stack: Undo leaves
 * wiremark mode through StackedTextHelper, and Redo enters it again. The region is not serialized
 * itself; its ID is written and looked up again in the design when the item is read back.
 */
using System;
using System.Runtime.Serialization;
using System.Linq;
using PrintEngine.Renderers;
using PrintEngine.UDF;
using PrintEngine.LabelEditor.CommandHistory;

namespace PrintEngine.LabelEditor
{
    [Serializable]
    public class StartWiremarkModeHistoryItem : IHistoryItemEx, ISerializable
    {
        private readonly Int32 _labelNumber;
        private readonly Guid _zoneHint;
        private readonly bool _removeEmptyLines;
        /// <summary>
        /// Kept out of the binary stream; GetObjectData stores only its ID.
        /// </summary>
        [NonSerialized]
        private readonly Region _region;

        public StartWiremarkModeHistoryItem(Region region,Int32 labelNumber, Guid zoneHint, bool removeEmptyLines)
        {
            _region = region;
            _labelNumber = labelNumber;
            _zoneHint = zoneHint;
            _removeEmptyLines = removeEmptyLines;
        }

        /// <summary>
        /// Needs context.Context to be an object array whose second element is the Design; Single
        /// throws unless exactly one region has the stored ID.
        /// </summary>
        public StartWiremarkModeHistoryItem(SerializationInfo info, StreamingContext context)
        {
            var design = (Design)(((Object[])context.Context)[1]);
            var regionId = Guid.Parse(info.GetString("RegionID"));
            _region = design.Regions.Single(x => x.ID == regionId);

            _labelNumber = (Int32)info.GetValue("LabelNumber", typeof(Int32));
            _zoneHint = Guid.Parse(info.GetString("ZoneHint"));
            _removeEmptyLines = bool.Parse(info.GetString("RemoveEmptyLines"));
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("RegionID", _region.ID);
            info.AddValue("LabelNumber", _labelNumber);
            info.AddValue("ZoneHint", _zoneHint);
            info.AddValue("RemoveEmptyLines", _removeEmptyLines);
        }

        public IEditorSurface EditorSurface { get; set; }

        public void Undo()
        {
            StackedTextHelper.StopWiremarkMode(_region, _zoneHint, _labelNumber);
        }

        public void Redo()
        {
            StackedTextHelper.StartWiremarkMode(_region, _zoneHint, _labelNumber, null);
        }
    }
}
