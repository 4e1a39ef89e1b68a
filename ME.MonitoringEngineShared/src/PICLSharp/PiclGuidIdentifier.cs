/*
 * Holds three fixed 16-byte identifiers. Each one is meant to be passed as identifierGuid to
 * PiclObjectHelper.ToByteArray, or matched in a received buffer with CompareByteArrays, to tell
 * which kind of framed message a buffer carries.
 */
namespace PICLSharp
{
    public class PiclGuidIdentifier
    {
        public static readonly byte[] JSON_Picl_GUID =  { 0xB3, 0xEC, 0x09, 0x9A,
                                                            0x22, 0x92, 0x48, 0xFA, 0x83, 0xD0, 0x06, 0x84, 0x0B, 0xC9, 0x91, 0x02 };

        public static readonly byte[] JSON_PiclFileTransfer_GUID = { 0xCD, 0xB4, 0x69, 0x80,
                                                            0x7F, 0xD5, 0x4C, 0xEB, 0x86, 0x32, 0x59, 0x13, 0x62, 0x61, 0x8B, 0x90 };
        public static readonly byte[] JSON_PiclLite_GUID =  { 0x96, 0xC2, 0xf7, 0x4A,
                                                           0x1D, 0x21, 0x42, 0x32, 0x86, 0x78, 0x20, 0xEF, 0xE9, 0x7B, 0xC2, 0xD3 };
    }
}
