/*
 * Holds the byte sequences ComConnector sends as its lock request and compares read replies
 * against.
 */
namespace Communication
{
    class Constants
    {
        #region CONSTANTS

        public const string Ethernet = "Ethernet";
        public static byte[] LockCommand = new byte[] { 0x1B, 0x42, 0x02, 0x00, 0x00, 0x00, 0x17, 0x10 };
        public static byte[] ESCICommand = new byte[] { 0x1B, 0x42, 0x02, 0x00, 0x00, 0x00, 0x18, 0x10, 0x1B, 0x49 };
        #endregion
    }
}
