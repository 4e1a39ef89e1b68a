// Written for the build: the fixed number of zone slots in the J2000 media record (ZalvoLio.J2000RfidData), which
// nothing in the tree reads.
namespace ZalvoLio
{
    public static class J2000StatusConstants
    {
        /// <summary>Zone slots always present in the record, whatever its zoneCount says.</summary>
        public const int MaxZoneCount = 4;
    }
}
