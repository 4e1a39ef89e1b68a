/*
 * Single-byte flag bits for a status byte, plus composite whole-byte values built from them.
 */
using System;

// ReSharper disable once CheckNamespace
namespace GardeTor
{
    [Flags]
    public enum BdcStatusBits : byte
    {
        BDC_CONNECTED = 0x80,
        BDC_TAG_FOUND = 0x40,
        BDC_TAG_LOW = 0x08,
        BDC_J4000_TAG = 0x04,
        BDC_VALID_DATA = 0x02,
        BDC_VALID_TID = 0x01,
        BDC_NOT_CONNECTED = 0,
        /// <summary>
        /// Equals 0xC3, so a byte that also carries 0x08 or 0x04 does not compare equal to it.
        /// </summary>
        BDC_TAG_VALID = (BDC_CONNECTED | BDC_TAG_FOUND | BDC_VALID_DATA | BDC_VALID_TID),
        BDC_TAG_INVALID = (BDC_CONNECTED),
    }
}
