/*
 * Copies up to fileSize bytes from a stream into a file at the given path, creating it or
 * overwriting it. It reads into one buffer of that size and writes each chunk as soon as it
 * arrives. A fileSize of 0 leaves an empty file.
 */
using System.IO;

namespace TELRALOR.Common.Extensions
{
    public static class StreamExtensions
    {
        public static void CopyTo(this Stream source, string destination, int fileSize)
        {
            using var fs = new FileStream(destination, FileMode.Create, FileAccess.Write);
            int totalSize = fileSize;
            int bytesRead = 0;
            byte[] buffer = new byte[totalSize];

            //write data while totalsize is larger than 0
            while (totalSize > 0)
            {
                int size = source.Read(buffer, bytesRead, totalSize);
                fs.Write(buffer, bytesRead, size);

                // A zero-byte read means the stream ended early, so the file keeps only what
                // arrived; fileSize 10 with only 6 bytes available writes 6.
                if (size == 0)
                {
                    break;
                }

                // The next read fills the buffer where this one stopped; after reading 6 of 10
                // bytes, it asks for 4 at offset 6.
                bytesRead += size;
                totalSize -= size;
            }
        }
    }
}
