// Stand-in for LZ4ps's LZ4Codec: Encode32 gives a raw LZ4 block (no header or length), made by
// K4os.Compression.LZ4.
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
    }
}
