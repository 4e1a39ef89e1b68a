// Stand-in for LZ4ps's LZ4Codec: Encode32 gives a raw LZ4 block (no header or length) and Decode32
// reads one back, both made by K4os.Compression.LZ4.
using System;

namespace LZ4ps
{
    public static class LZ4Codec
    {
        public static byte[] Encode32(byte[] input, int inputOffset, int inputLength)
        {
            var output = new byte[K4os.Compression.LZ4.LZ4Codec.MaximumOutputSize(inputLength)];
            int length = K4os.Compression.LZ4.LZ4Codec.Encode(input, inputOffset, inputLength, output, 0, output.Length);
            Array.Resize(ref output, length);
            return output;
        }

        /// <summary>
        /// Decodes a raw LZ4 block into output and returns the decoded length. The block is read
        /// from inputOffset up to inputLength bytes or the end of input, whichever comes first.
        /// knownOutputLength: the decoded length must then be exactly outputLength.
        /// </summary>
        public static int Decode32(byte[] input, int inputOffset, int inputLength, byte[] output, int outputOffset, int outputLength, bool knownOutputLength)
        {
            int sourceLength = Math.Min(inputLength, input.Length - inputOffset);
            int length = K4os.Compression.LZ4.LZ4Codec.Decode(input, inputOffset, sourceLength, output, outputOffset, outputLength);
            if (length < 0 || (knownOutputLength && length != outputLength))
            {
                throw new ArgumentException("LZ4 block is corrupted, or the output length is not what was expected.");
            }
            return length;
        }
    }
}
