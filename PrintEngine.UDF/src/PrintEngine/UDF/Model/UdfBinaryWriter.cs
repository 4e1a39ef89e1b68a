using System;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Media;

namespace PrintEngine.UDF
{
    /// <summary>
    /// Binary writer of the UDF stores: the BinaryWriter primitives plus the GUID, colour, point,
    /// rectangle, date and stream values that the entities and stores write. UdfBinaryReader reads
    /// each of them back in the same layout.
    /// </summary>
    public class UdfBinaryWriter : BinaryWriter
    {
        public UdfBinaryWriter(Stream output)
            : base(output)
        {
        }

        /// <summary>
        /// A null string is written as an empty one (length 0), which UdfBinaryReader.ReadString reads
        /// back; BinaryWriter.Write(string) itself throws on null.
        /// </summary>
        public override void Write(string value)
        {
            base.Write(value ?? string.Empty);
        }

        /// <summary>16 bytes, as Guid.ToByteArray gives them.</summary>
        public void Write(Guid value)
        {
            Write(value.ToByteArray());
        }

        /// <summary>A, R, G, B as four bytes.</summary>
        public void Write(Color value)
        {
            Write(value.A);
            Write(value.R);
            Write(value.G);
            Write(value.B);
        }

        public void Write(Point value)
        {
            Write(value.X);
            Write(value.Y);
        }

        public void Write(Size value)
        {
            // An empty size is written as -1, -1.
            Write(value.IsEmpty ? -1d : value.Width);
            Write(value.IsEmpty ? -1d : value.Height);
        }

        /// <summary>X, Y, Width, Height; an empty rectangle is written with a negative width.</summary>
        public void Write(Rect value)
        {
            if (value.IsEmpty)
            {
                Write(0d);
                Write(0d);
                Write(-1d);
                Write(-1d);
                return;
            }

            Write(value.X);
            Write(value.Y);
            Write(value.Width);
            Write(value.Height);
        }

        public void Write(Thickness value)
        {
            Write(value.Left);
            Write(value.Top);
            Write(value.Right);
            Write(value.Bottom);
        }

        /// <summary>The date as ticks and kind (DateTime.ToBinary).</summary>
        public void Write(DateTime value)
        {
            Write(value.ToBinary());
        }

        /// <summary>
        /// Writes the remaining bytes of the stream behind an Int64 length, so that
        /// UdfBinaryReader.ReadMemoryStream can read them back.
        /// </summary>
        public void Write(Stream value)
        {
            if (value == null)
            {
                Write(0L);
                return;
            }

            long length = value.CanSeek ? value.Length - value.Position : -1;
            if (length < 0)
            {
                var buffer = new MemoryStream();
                value.CopyTo(buffer);
                buffer.Seek(0, SeekOrigin.Begin);
                value = buffer;
                length = buffer.Length;
            }

            Write(length);
            WriteRawData(value);
        }

        /// <summary>
        /// Copies the stream from its current position to this writer, with no length in front.
        /// </summary>
        public void WriteRawData(Stream source)
        {
            Flush();
            source.CopyTo(BaseStream);
        }

        /// <summary>
        /// Writes the class of the object ("Namespace.Type, Assembly"), so that
        /// UdfBinaryReader.CreateObject can create an instance of it before it is read.
        /// </summary>
        public void WriteObject(object value)
        {
            // Its type code, then the value as invariant text (null: Empty alone); UdfBinaryReader.ReadObject
            // converts it back. Values of other classes are stored as their text.
            var code = value == null ? TypeCode.Empty : Convert.GetTypeCode(value);
            Write((byte)code);
            if (value != null)
                Write(Convert.ToString(value, CultureInfo.InvariantCulture));
        }

        public void WriteObjectType(object value)
        {
            var type = value.GetType();
            Write(type.FullName + ", " + type.Assembly.GetName().Name);
        }
    }
}
