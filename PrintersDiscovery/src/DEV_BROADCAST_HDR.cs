/*
 * Common header of a device broadcast; its device type is read before the full structure.
 */
namespace PrintersDiscovery
{
  public struct DEV_BROADCAST_HDR
  {
    public uint dbchSize;
    public uint dbchDevicetype;
    public uint dbchReserved;
  }
}
