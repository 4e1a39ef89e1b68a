/*
 * Computes the MD5 digest of a stream's contents. Full 64-byte blocks are read in chunks of up to
 * 4096 blocks into a 256 KiB buffer and compressed in place. The final partial block, and any
 * extra block that padding needs, is built in a fresh 64-byte array that holds the trailing bytes,
 * a 0x80 byte and the message length in bits. Each block runs the 64-step MD5 compression on four
 * state words, and the digest is those words written out little-endian.
 */
#region

using System;
using System.IO;

#endregion

namespace DaEventViewerRuntime
{
    public static class MD5HashHelper
    {
        /// <summary>
        /// Reads from the stream's current position but sizes the work from Length, so the stream
        /// is expected to be seekable, positioned at its start and smaller than 2 GiB, since Length
        /// is cast to int.
        /// </summary>
        public static byte[] ComputeHash(Stream stream)
        {
            // Left-rotation amount for each of the 64 steps, as MD5 defines it.
            int[] rotationValues = {
                7, 12, 17, 22, 7, 12, 17, 22, 7, 12, 17, 22, 7, 12, 17, 22, 5, 9, 14, 20, 5, 9, 14, 20, 5, 9, 14, 20, 5, 9, 14, 20, 4, 11,
                16,
                23, 4, 11, 16, 23, 4, 11, 16, 23, 4, 11, 16, 23, 6, 10, 15, 21, 6, 10, 15, 21, 6, 10, 15, 21, 6, 10, 15, 21
            };

            // Additive constant for each of the 64 steps, as MD5 defines it.
            uint[] constantValues = {
                0xD76AA478, 0xE8C7B756, 0x242070DB, 0xC1BDCEEE, 0xF57C0FAF, 0x4787C62A, 0xA8304613, 0xFD469501,
                0x698098D8, 0x8B44F7AF, 0xFFFF5BB1, 0x895CD7BE, 0x6B901122, 0xFD987193, 0xA679438E, 0x49B40821,
                0xF61E2562, 0xC040B340, 0x265E5A51, 0xE9B6C7AA, 0xD62F105D, 0x02441453, 0xD8A1E681, 0xE7D3FBC8,
                0x21E1CDE6, 0xC33707D6, 0xF4D50D87, 0x455A14ED, 0xA9E3E905, 0xFCEFA3F8, 0x676F02D9, 0x8D2A4C8A,
                0xFFFA3942, 0x8771F681, 0x6D9D6122, 0xFDE5380C, 0xA4BEEA44, 0x4BDECFA9, 0xF6BB4B60, 0xBEBFBC70,
                0x289B7EC6, 0xEAA127FA, 0xD4EF3085, 0x04881D05, 0xD9D4D039, 0xE6DB99E5, 0x1FA27CF8, 0xC4AC5665,
                0xF4292244, 0x432AFF97, 0xAB9423A7, 0xFC93A039, 0x655B59C3, 0x8F0CCC92, 0xFFEFF47D, 0x85845DD1,
                0x6FA87E4F, 0xFE2CE6E0, 0xA3014314, 0x4E0811A1, 0xF7537E82, 0xBD3AF235, 0x2AD7D2BB, 0xEB86D391
            };

            // MD5's initial state words; the result of each block is added onto them.
            uint a0 = 0x67452301;   //A
            uint b0 = 0xefcdab89;   //B
            uint c0 = 0x98badcfe;   //C
            uint d0 = 0x10325476;   //D


            int fileSize = (int) stream.Length;
            // Block count after padding, which needs at least 9 more bytes (the 0x80 byte and an
            // 8-byte length). Example: 55 bytes gives 63/64+1 = 1 block; 56 bytes gives 64/64+1 =
            // 2, as the length no longer fits after the 0x80.
            int totalBlocks = (fileSize + 8) / 64 + 1;
            // Full blocks not yet loaded into the cache; reduced as each chunk is read.
            int lastBlock = (fileSize / 64);

            // Cache of 4096 blocks of 64 bytes.
            byte[] data = new byte[0x40000];

            // Byte offset of the current block inside data; -1 means the cache must be refilled
            // first.
            int currentInCacheBlockStartingByteIndex = -1;

            for (int quarterBlockIndex = 0; quarterBlockIndex < totalBlocks; quarterBlockIndex++)
            {
                int startingByteIndex = quarterBlockIndex * 64;

                // A block reaching past the end of the data: the last partial block, or a block
                // that holds only padding.
                if (startingByteIndex + 64 > fileSize)
                {
                    byte[] tempData = new byte[64];
                    // When the block starts exactly at fileSize (a length that is a multiple of
                    // 64), nothing is read and 0x80 lands at index 0; when it starts after the
                    // data, it holds only zeros and the length. Example: 60 bytes puts 0x80 at
                    // index 60 of block 0 and the length in block 1.
                    if (startingByteIndex <= fileSize)
                    {
                        stream.Read(tempData, 0, fileSize - startingByteIndex);
                        tempData[fileSize - startingByteIndex] = 0x80;
                    }

                    if (quarterBlockIndex == totalBlocks - 1)
                    {
                        // Bit length little-endian in bytes 56 to 60. Example: 100 bytes is 800
                        // bits, so byte 56 is 0x20 and byte 57 is 3.
                        tempData[56] = (byte) (fileSize << 3);
                        tempData[57] = (byte) (fileSize >> 5);
                        tempData[58] = (byte) (fileSize >> 13);
                        tempData[59] = (byte) (fileSize >> 21);
                        tempData[60] = (byte) (fileSize >> 29);
                    }

                    // From here on data is the 64-byte array, and only trailing blocks follow, so
                    // the cache is not needed again.
                    data = tempData;
                    currentInCacheBlockStartingByteIndex = 0;
                }
                else
                {
                    // Forces a reload once the previous block was the last one in the 256 KiB
                    // buffer.
                    if (currentInCacheBlockStartingByteIndex > -1 && currentInCacheBlockStartingByteIndex + 64 >= 0x40000)
                    {
                        currentInCacheBlockStartingByteIndex = -1;
                    }

                    if (currentInCacheBlockStartingByteIndex < 0)
                    {
                        // Loads up to 4096 more full blocks; the partial tail stays in the stream
                        // for the padding branch.
                        int quarterBlockLimit = Math.Min(lastBlock, 4096);
                        stream.Read(data, 0, 64 * quarterBlockLimit);
                        lastBlock -= quarterBlockLimit;
                        currentInCacheBlockStartingByteIndex = 0;
                    }
                    else
                    {
                        currentInCacheBlockStartingByteIndex += 64;
                    }
                }

                uint ta = a0;
                uint tb = b0;
                uint tc = c0;
                uint td = d0;

                // The 64 steps run as four rounds of 16, each with its own mixing function and
                // message-word order.
                for (int i = 0; i < 64; i++)
                {
                    uint tf;
                    int tIndex;

                    if (i < 16)
                    {
                        tf = (tb & tc) | ((~tb) & td);

                        tIndex = i;
                    }
                    else if (i < 32)
                    {
                        tf = (tb & td) | (tc & ~td);
                        tIndex = (5 * i + 1);
                    }
                    else if (i < 48)
                    {
                        tf = tb ^ tc ^ td;
                        tIndex = (3 * i + 5);
                    }
                    else
                    {
                        tf = tc ^ (tb | ~td);
                        tIndex = (7 * i);
                    }

                    // Word index taken mod 16, then turned into a byte offset within the current
                    // block. Example: step 17 gives (5*17+1) & 15 = 6, so bytes 24 to 27 of the
                    // block.
                    tIndex = (tIndex & 0x0f) * 4 + currentInCacheBlockStartingByteIndex;
                    uint sa = td;
                    td = tc;
                    tc = tb;
                    // The message word is read least significant byte first; uint addition wraps
                    // modulo 2^32 as MD5 requires.
                    tb = (ta + tf + constantValues[i] +
                          (data[tIndex] +
                           ((uint) data[tIndex + 1] << 8) +
                           ((uint) data[tIndex + 2] << 16) +
                           ((uint) data[tIndex + 3] << 24)));
                    // 32-bit rotate left by this step's amount.
                    tb = (tb << rotationValues[i]) | (tb >> 32 - rotationValues[i]);
                    tb = tb + tc;
                    ta = sa;
                }

                // Adds this block's result onto the running state, wrapping modulo 2^32.
                a0 = a0 + ta;
                b0 = b0 + tb;
                c0 = c0 + tc;
                d0 = d0 + td;
            }

            // Digest bytes are a0, b0, c0 and d0 in that order, each least significant byte first.
            return new[]
            {
                (byte) a0,
                (byte) (a0 >> 8),
                (byte) (a0 >> 16),
                (byte) (a0 >> 24),
                (byte) b0,
                (byte) (b0 >> 8),
                (byte) (b0 >> 16),
                (byte) (b0 >> 24),
                (byte) c0,
                (byte) (c0 >> 8),
                (byte) (c0 >> 16),
                (byte) (c0 >> 24),
                (byte) d0,
                (byte) (d0 >> 8),
                (byte) (d0 >> 16),
                (byte) (d0 >> 24)
            };
        }
    }
}
