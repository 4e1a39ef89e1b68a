using System;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Media;

namespace PrintEngine.UDF
{
    /// <summary>
    /// Binary reader of the UDF stores; reads what UdfBinaryWriter writes.
    /// </summary>
    public class UdfBinaryReader : BinaryReader
    {
        public UdfBinaryReader(Stream input)
            : base(input)
        {
        }

        public Guid ReadGuid()
        {
            var bytes = ReadBytes(16);
            if (bytes.Length < 16)
                throw new EndOfStreamException();
            return new Guid(bytes);
        }

        public Color ReadColor()
        {
            byte a = ReadByte();
            byte r = ReadByte();
            byte g = ReadByte();
            byte b = ReadByte();
            return Color.FromArgb(a, r, g, b);
        }

        public Point ReadPoint()
        {
            double x = ReadDouble();
            double y = ReadDouble();
            return new Point(x, y);
        }

        public Size ReadSize()
        {
            double width = ReadDouble();
            double height = ReadDouble();
            if (width < 0 || height < 0)
                return Size.Empty;
            return new Size(width, height);
        }

        public Rect ReadRect()
        {
            double x = ReadDouble();
            double y = ReadDouble();
            double width = ReadDouble();
            double height = ReadDouble();
            if (width < 0 || height < 0)
                return Rect.Empty;
            return new Rect(x, y, width, height);
        }

        public Thickness ReadThickness()
        {
            double left = ReadDouble();
            double top = ReadDouble();
            double right = ReadDouble();
            double bottom = ReadDouble();
            return new Thickness(left, top, right, bottom);
        }

        /// <summary>Reads a date written by UdfBinaryWriter.Write(DateTime).</summary>
        public DateTime ReadDateTime()
        {
            return DateTime.FromBinary(ReadInt64());
        }

        /// <summary>Reads a date of the older files, stored as DateTime.ToBinary.</summary>
        public DateTime ReadBinaryDateTime()
        {
            return DateTime.FromBinary(ReadInt64());
        }

        /// <summary>Reads a stream written by UdfBinaryWriter.Write(Stream): Int64 length, bytes.</summary>
        public MemoryStream ReadMemoryStream()
        {
            long length = ReadInt64();
            if (length < 0 || (BaseStream.CanSeek && length > BaseStream.Length - BaseStream.Position))
                throw new EndOfStreamException("Unable to read the requested buffer from the stream");

            var bytes = ReadBytes((int)length);
            if (bytes.Length < length)
                throw new EndOfStreamException("Unable to read the requested buffer from the stream");

            return new MemoryStream(bytes, 0, bytes.Length, true, true);
        }

        /// <summary>
        /// Reads a class written by UdfBinaryWriter.WriteObjectType and creates an instance of it with its
        /// parameterless constructor (the object's data is read after it).
        /// </summary>
        /// <summary>
        /// The type of a name stored by an older build (its assembly versions dropped, so that the assemblies
        /// loaded now are used), or null when it cannot be found.
        /// </summary>
        public static Type GetTypeWithNewAssemblyVersion(string typeName)
        {
            return Type.GetType(Regex.Replace(typeName, @",\s*Version=[^,\]]*", string.Empty), false);
        }

        /// <summary>Reads a value written by UdfBinaryWriter.WriteObject.</summary>
        public object ReadObject()
        {
            var code = (TypeCode)ReadByte();
            return code == TypeCode.Empty ? null : Convert.ChangeType(ReadString(), code, CultureInfo.InvariantCulture);
        }

        public object CreateObject()
        {
            return Activator.CreateInstance(Type.GetType(ReadString(), true), true);
        }
    }
}
