using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using EmfToXaml;
using EmfToXaml.Interop;
using Xunit;

namespace UDF.Tests
{
    public class EmfRecordTests
    {
        // Writes one EMF record: type, size in bytes (header included), then the given 32-bit values.
        private static void Record(BinaryWriter writer, int type, params int[] values)
        {
            writer.Write(type);
            writer.Write(8 + values.Length * 4);
            foreach (var value in values)
                writer.Write(value);
        }

        private static byte[] Metafile(System.Action<BinaryWriter> body)
        {
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            Record(writer, 1, new int[20]);      // EMR_HEADER (its fields are not read here)
            body(writer);
            Record(writer, 14, 0, 0, 20);        // EMR_EOF
            return stream.ToArray();
        }

        [Fact]
        public void Read_MapsScale_SelectsCreatedPen_AndReadsPolygonPoints()
        {
            var data = Metafile(w =>
            {
                Record(w, 17, 8);                     // SetMapMode anisotropic
                Record(w, 9, 100, 200);               // SetWindowExtEx
                Record(w, 11, 50, 100);               // SetViewPortExtEx
                Record(w, 38, 1, 0, 2, 0, 0x0000FF);  // CreatePen #1: solid, width 2, red (COLORREF)
                Record(w, 37, 1);                     // SelectObject #1
                w.Write(86); w.Write(40);             // Polygon16: bounds, 3 points of two shorts each
                foreach (var v in new[] { 0, -5, 10, 0, 3 }) w.Write(v);
                foreach (short v in new short[] { 0, 0, 10, 0, 10, -5 }) w.Write(v);
            });

            var records = EmfRecordReader.Read(data);

            Assert.Equal(8, records.Count);
            Assert.IsType<UnknowMetaRecord>(records[0]);
            Assert.Equal(0, records[2].Context.ViewPortExtent.Width); // earlier state stays as it was
            var polygon = Assert.IsType<Polygon>(records[6]);
            Assert.Equal(MapModes.Anisotropic, polygon.Context.MapMode);
            Assert.Equal(0.5f, polygon.Context.ScaleXFactor);
            Assert.Equal(0.5f, polygon.Context.ScaleYFactor);
            Assert.Equal(Color.Red.ToArgb(), polygon.Context.CurrentPen.Color.ToArgb());
            Assert.Equal(2, polygon.Context.CurrentPen.Width.X);
            Assert.Equal(new[] { new Point(0, 0), new Point(10, 0), new Point(10, -5) }, polygon.Points);
            Assert.Equal(Rectangle.FromLTRB(0, -5, 10, 0), polygon.Bound);
        }

        [Fact]
        public void Read_DeletedObjectSlotIsReusedByTheNextCreatedObject()
        {
            var data = Metafile(w =>
            {
                Record(w, 38, 1, 0, 1, 0, 0);          // CreatePen #1 black
                Record(w, 37, 1);                      // SelectObject #1
                Record(w, 40, 1);                      // DeleteObject #1
                Record(w, 39, 1, 0, 0x00FF00, 0);      // CreateBrushIndirect #1: solid green
                Record(w, 37, 1);                      // SelectObject #1
            });

            var records = EmfRecordReader.Read(data);

            var context = records[5].Context;
            Assert.Equal(Color.Lime.ToArgb(), context.CurrentBrush.Color.ToArgb());
            Assert.Same(context.CurrentBrush, context.CurrentObject);
            Assert.Equal(Color.Black.ToArgb(), context.CurrentPen.Color.ToArgb());
            Assert.Null(records[2].Context.CurrentBrush);
        }

        [Fact]
        public void Read_CreatePalette_ReadsTheEntriesHeldInTheRecord()
        {
            var data = Metafile(w =>
            {
                // CreatePalette #1: version 0x300 and two entries (red, green, blue, flags) inline.
                Record(w, 49, 1, 0x300 | (2 << 16), 0x00302010, 0x01605040);
            });

            var records = EmfRecordReader.Read(data);

            var palette = Assert.IsType<CreatePalette>(records[1]);
            Assert.Equal(1, palette.PaletteIndex);
            Assert.Equal(2, palette.Palette.Entries.Length);
            Assert.Equal(Color.FromArgb(0x10, 0x20, 0x30), palette.Palette.Entries[0].EntryColor);
            Assert.Equal(Color.FromArgb(0x40, 0x50, 0x60), palette.Palette.Entries[1].EntryColor);
            Assert.Equal(1, (int)palette.Palette.Entries[1].Flags);
        }

        [Fact]
        public void ExtTextOutRecord_ReadsTheTextFieldsAtTheirOffsetsInTheRecord()
        {
            // EMR_EXTTEXTOUTW: bounds, graphics mode, scales, then the text: reference point, 2 chars,
            // string at 76, options 4, rectangle, dx at 80; then "Hi" and the two widths.
            var stream = new MemoryStream();
            Record(new BinaryWriter(stream), 84, 0, 0, 10, 10, 1, 0, 0, 5, 6, 2, 76, 4, 1, 2, 3, 4, 80, 'H' | ('i' << 16), 7, 7);
            var data = stream.ToArray();

            var handle = GCHandle.Alloc(data, GCHandleType.Pinned);
            try
            {
                var record = (GDI32.EMREXTTEXTOUTA)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(GDI32.EMREXTTEXTOUTA));
                Assert.Equal("Hi", Encoding.Unicode.GetString(data, (int)record.emrtext.offString, (int)record.emrtext.nChars * 2));
                Assert.Equal(4u, record.emrtext.fOptions);
                Assert.Equal(3, record.emrtext.rcl.right);
                Assert.Equal(80u, record.emrtext.offDx);
            }
            finally
            {
                handle.Free();
            }
        }
    }
}
