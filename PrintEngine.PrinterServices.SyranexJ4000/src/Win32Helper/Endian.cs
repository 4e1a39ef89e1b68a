// Written for the build: byte-order swaps for the big-endian fields of the J4000 status record.
namespace EndianUtils
{
    public static class Endian
    {
        public static ushort SwapUInt16(ushort value)
        {
            return (ushort)((value >> 8) | (value << 8));
        }

        public static uint SwapUInt32(uint value)
        {
            return (value >> 24) | ((value >> 8) & 0x0000FF00) | ((value << 8) & 0x00FF0000) | (value << 24);
        }
    }
}
