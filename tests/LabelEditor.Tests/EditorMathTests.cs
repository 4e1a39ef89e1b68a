using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using PrintEngine.LabelEditor;
using PrintEngine.LabelEditor.CommandHistory;
using PrintEngine.LabelPartsDB;
using PrintEngine.UDF;
using Xunit;

namespace LabelEditor.Tests
{
    // Pure calculations of the editor: part sizes, ruler ticks, grid resize factors, vertical text.
    public class EditorMathTests
    {
        [Fact]
        public void CalculateSize_DieCutPart_TakesHeightFromTheFirstZoneWidth()
        {
            var part = new LabelPartInfo(Guid.NewGuid()) { Width = 20000, Height = 10000, OutputOrientation = LabelOutputOrientation.Portrait };
            part.Zones.Add(new LabelZoneInfo { Width = 18000, Height = 9000 });

            UdfObjectCreationHelper.CalculateSize(part, 5.0, out double width, out double height);

            Assert.Equal(1.0, width, 6);
            Assert.Equal(1.8, height, 6);
        }

        [Fact]
        public void CalculateSize_ContinuousOutputWidthPart_SwapsTheCallersLengthIn()
        {
            var part = new LabelPartInfo(Guid.NewGuid()) { Width = 5000, Height = 0, IsContinuous = true, OutputOrientation = LabelOutputOrientation.OutputWidth };

            UdfObjectCreationHelper.CalculateSize(part, 3.0, out double width, out double height);

            Assert.Equal(3.0, width, 6);
            Assert.Equal(0.5, height, 6);
        }

        [Fact]
        public void TickEnumerator_At100Percent_LabelsEveryTwentiethMillimetreFromTen()
        {
            var seen = new TickEnumerator(100.0, 20, 0.0).Select(t => Tuple.Create(t.Position, t.DisplayText, t.TickSize)).ToList();

            Assert.Equal(20, seen.Count);
            Assert.Equal(Tuple.Create(0.0, true, 1.0), seen[0]);
            Assert.Equal(Tuple.Create(1.0, false, 0.2), seen[1]);
            Assert.Equal(Tuple.Create(5.0, false, 0.3), seen[5]);
            Assert.Equal(Tuple.Create(10.0, true, 1.0), seen[10]);
            Assert.Equal(Tuple.Create(19.0, false, 0.2), seen[19]);
        }

        [Theory]
        [InlineData(0, 100, -50, 0, 1.5)]     // dragged away from the anchor: grows
        [InlineData(0, 100, 60, 20, 0.25)]    // used space moves the anchor towards the handle
        [InlineData(10, 10, 10, 0, 1.0)]      // no span: factor 1, not NaN
        [InlineData(0, 100, 150, 0, 0.001)]   // dragged past the anchor: floor, never negative
        public void GetScaleFactor(double location, double anchor, double current, double usedSpace, double expected)
        {
            Assert.Equal(expected, GridHandleHelper.GetScaleFactor(location, anchor, current, usedSpace), 6);
        }

        [Fact]
        public void GetVerticalString_PutsEachCharacterOnItsOwnLine()
        {
            Assert.Equal("A" + Environment.NewLine + "B", EntityTextSearch.GetVerticalString("AB"));
        }

        [Fact]
        public void RotatedGroupUndo_AfterTheZoneWasReplaced_TurnsTheReplacementBack()
        {
            var region = new Region();
            var zone = new ZoneContainerEntity { ZoneId = Guid.NewGuid(), Width = 2, Height = 1 };
            region.AddLabelEntity(zone, 0);
            var rotation = new RotatedGroupHistoryItem(zone, 0, 90);
            var replacement = (ZoneContainerEntity)zone.Clone();
            region.RemoveLabelEntity(zone);
            region.AddLabelEntity(replacement, 0);

            rotation.Redo();
            rotation.Undo();

            Assert.Equal(0, replacement.Rotation);
        }

        [Fact]
        public void DataMappingRedo_AfterTheHistoryWasSavedAndLoaded_ChangesTheEntityInTheDesign()
        {
            var design = new Design();
            var region = new Region { Width = 2, Height = 1 };
            design.AddRegion(region);
            var barcode = new BarcodeEntity();
            region.AddLabelEntity(barcode, 0);
            var context = new StreamingContext(StreamingContextStates.All, new object[] { null, design });
            var formatter = new BinaryFormatter(LabelObjectSurrogates.CreateSelector(context), context);
            var stream = new MemoryStream();
            formatter.Serialize(stream, new DataMappingHistoryItem(design, null, barcode, 2, null, null));
            stream.Position = 0;
            var mapping = (DataMappingHistoryItem)formatter.Deserialize(stream);

            mapping.Redo();

            Assert.Equal(2, barcode.DataColumn);
        }

        [Fact]
        public void HideOfAnEntityList_IsSavedAndLoadedWithTheHistory()
        {
            var barcode = new BarcodeEntity();
            var context = new StreamingContext(StreamingContextStates.All, new object[] { null, new Design() });
            var formatter = new BinaryFormatter(LabelObjectSurrogates.CreateSelector(context), context);
            var stream = new MemoryStream();
            formatter.Serialize(stream, new HideUnhideShapeHistoryItem(new List<EntityBase> { barcode }, true));
            stream.Position = 0;

            var hide = (HideUnhideShapeHistoryItem)formatter.Deserialize(stream);

            Assert.Single(hide.Entities);
        }
    }
}
