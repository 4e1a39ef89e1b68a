/*
 * Computes the 16-byte MD5 digest of a stream in 64-byte blocks. Whole input blocks are read in
 * batches of up to 4096 into one buffer, and the final one or two blocks are built separately with
 * the 0x80 marker and the bit length. The length comes from stream.Length, while bytes are read
 * from the current position, so the stream is expected to start at position 0.
 */
using System;
using System.IO;

namespace PrintEngine.Common.Framework
{
    public static class MD5HashHelper
    {
        public static byte[] ComputeHash(Stream stream)
        {
            // Four shift amounts per round; the index expression in the loop picks entry 4*round +
            // (i & 3).
            int[] rotationBits = new[]
                                   {
                                       7, 12, 17, 22, 5, 9, 14, 20, 
                                       4, 11, 16, 23, 6, 10, 15, 21
                                   };
            // Additive constant for each of the 64 steps, indexed directly by i.
            uint[] constants = new uint[]
                             {
                                 3614090360u, 3905402710u, 606105819u, 3250441966u,
                                 4118548399u, 1200080426u, 2821735955u, 4249261313u,
                                 1770035416u, 2336552879u, 4294925233u, 2304563134u,
                                 1804603682u, 4254626195u, 2792965006u, 1236535329u,
                                 4129170786u, 3225465664u, 643717713u, 3921069994u,
                                 3593408605u, 38016083u, 3634488961u, 3889429448u,
                                 568446438u, 3275163606u, 4107603335u, 1163531501u,
                                 2850285829u, 4243563512u, 1735328473u, 2368359562u,
                                 4294588738u, 2272392833u, 1839030562u, 4259657740u,
                                 2763975236u, 1272893353u, 4139469664u, 3200236656u,
                                 681279174u, 3936430074u, 3572445317u, 76029189u,
                                 3654602809u, 3873151461u, 530742520u, 3299628645u,
                                 4096336452u, 1126891415u, 2878612391u, 4237533241u,
                                 1700485571u, 2399980690u, 4293915773u, 2240044497u,
                                 1873313359u, 4264355552u, 2734768916u, 1309151649u,
                                 4149444226u, 3174756917u, 718787259u, 3951481745u
                             };
            // Running state words; each block's result is added to them, and they are emitted
            // little-endian at the end.
            uint a0 = 0x67452301;
            uint b0 = 0xefcdab89;
            uint c0 = 0x98badcfe;
            uint d0 = 0x10325476;

            int fileLength = (int) stream.Length;

            // Total block count after padding, so that the 0x80 byte and eight length bytes fit.
            // Example: length 55 gives 63/64+1 = 1 block, and length 56 gives 64/64+1 = 2.
            int step = (fileLength + 8) / 64 + 1;
            // Complete input blocks still to load in batches; a length of 100 gives 1.
            int step1 = fileLength / 64;

            const int blockCount = 256 * 16;
            byte[] buffer = new byte[blockCount * 64];
            // Byte offset of the current block within buffer; -1 means the buffer must be
            // refilled.
            var bufferPos = -1;

            for (int stepIdx = 0; stepIdx < step; ++stepIdx)
            {
                int tail = stepIdx * 64;
                byte[] block;
                // A block that would run past the data is built in a fresh zeroed array. When tail
                // is at most the length, it holds the leftover bytes followed by 0x80. Otherwise
                // it stays zero, which happens for the extra block needed when the marker and the
                // length don't fit together.
                if (tail + 64 > fileLength)
                {
                    block = new byte[64];
                    if (tail <= fileLength)
                    {
                        stream.Read(block, 0, fileLength - tail);
                        block[fileLength - tail] = 0x80;
                    }
                    if (stepIdx == step - 1)
                    {
                        // Bit length in little-endian order: shifts of 3, -5, -13, -21, -29 equal
                        // byte shifts of 0, 8, 16, 24, 32 applied to length*8. The top bytes stay
                        // zero because the length is an int.
                        block[56] = (byte)(fileLength << 3);
                        block[57] = (byte)(fileLength >> 5);
                        block[58] = (byte)(fileLength >> 13);
                        block[59] = (byte)(fileLength >> 21);
                        block[60] = (byte)(fileLength >> 29);
                    }
                    buffer = block;
                    bufferPos = 0;
                }
                else
                {
                    if (bufferPos > -1)
                    {
                        // True once the block just used was the last of the 4096 in the buffer,
                        // which forces a reload.
                        if (bufferPos + 64 >= blockCount * 64)
                            bufferPos = -1;
                    }
                    if (bufferPos < 0)
                    {
                        // Loads at most 4096 whole blocks (256 KiB) and never the partial tail.
                        // Example: length 100 loads one 64-byte block here; step 1 then builds a
                        // tail block with 36 bytes, 0x80 at index 36, and 800 bits stored as 32
                        // and 3 at indices 56 and 57.
                        int toRead = Math.Min(step1, blockCount);
                        stream.Read(buffer, 0, 64 * toRead);
                        step1 -= toRead;
                        bufferPos = 0;
                    }
                    else
                        bufferPos += 64;
                }

                uint A = a0;
                uint B = b0;
                uint C = c0;
                uint D = d0;

                for (int i = 0; i < 64; ++i)
                {
                    uint q;
                    int g;
                    // i >> 4 gives the round, 0 to 3, and each round has its own mixing function
                    // and message word order g.
                    switch (i >> 4)
                    {
                        case 0:
                            q = (B & C) | (~B & D);
                            g = i;
                            break;
                        case 1:
                            q = (B & D) | (C & ~D);
                            g = 5 * i + 1;
                            break;
                        case 2:
                            q = B ^ C ^ D;
                            g = 3 * i + 5;
                            break;
                        default:
                            q = C ^ (B | ~D);
                            g = 7 * i;
                            break;
                    }
                    // Keeps the word index modulo 16 and turns it into a byte offset inside the
                    // current block. Example: for i = 20, g = 5*20+1 = 101, and 101 & 15 = 5, so
                    // bytes 20 to 23 are read.
                    g = ((g & 0xf) << 2) + bufferPos;
                    uint old_d = D;
                    D = C;
                    C = B;
                    B = A + q + constants[i] +
                        (buffer[g] | ((uint)buffer[g + 1] << 8) | ((uint)buffer[g + 2] << 16) | ((uint)buffer[g + 3] << 24));
                    // Rotates left; for i = 37 the index is (37 & 3) | (9 & ~3) = 1 | 8 = 9, which
                    // gives a shift of 11.
                    B = (B << rotationBits[i & 3 | (i >> 2) & ~3]) | (B >> (32 - rotationBits[i & 3 | (i >> 2) & ~3]));
                    B += C;
                    A = old_d;
                }

                a0 += A;
                b0 += B;
                c0 += C;
                d0 += D;
            }
            // The digest is a0 through d0, each with its low byte first.
            return new byte[]
                       {
                           (byte) a0, (byte) (a0 >> 8), (byte) (a0 >> 16), (byte) (a0 >> 24),
                           (byte) b0, (byte) (b0 >> 8), (byte) (b0 >> 16), (byte) (b0 >> 24),
                           (byte) c0, (byte) (c0 >> 8), (byte) (c0 >> 16), (byte) (c0 >> 24),
                           (byte) d0, (byte) (d0 >> 8), (byte) (d0 >> 16), (byte) (d0 >> 24)
                       };
        }
    }
}
