using System.IO;

namespace PrintEngine.Common.Extensions
{
    public static class StreamExtensions
    {
        public static void Write(this Stream destination, Stream source)
        {
            // Seekable sources are always copied from the start, not from their current position;
            // a non-seekable source is copied from wherever it currently is.
            if (source.CanSeek)
                // Set position to beginning, as we need to read
                // the entire stream.
                source.Seek(0, SeekOrigin.Begin);

            int read;

            // Neither stream is flushed or disposed here; the destination's position moves forward
            // by the bytes written.
            var buffer = new byte[4096];

            while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
                destination.Write(buffer, 0, read);
        }

        public static byte[] ReadAllBytes(this Stream stream)
        {
            var readBuffer = new byte[1024];

            // Put position at the beginning of the stream
            if (stream.CanSeek)
                stream.Position = 0;

            // Disposing the BufferedStream also disposes the stream it wraps, so the caller's
            // stream is closed after this call.
            using (var buffer = new BufferedStream(stream))
            using (var objMs = new MemoryStream())
            {
                int bytesRead;

                while ((bytesRead = buffer.Read(readBuffer, 0, 1024)) > 0)
                    // ReSharper disable once AssignNullToNotNullAttribute
                    objMs.Write(readBuffer, 0, bytesRead);

                return objMs.ToArray();
            }
        }
    }
}
