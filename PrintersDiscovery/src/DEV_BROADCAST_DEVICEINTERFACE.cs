// Written for the build: the Win32 DEV_BROADCAST_DEVICEINTERFACE that UsbDeviceWatcher registers for and reads
// from WM_DEVICECHANGE.
using System;
using System.Runtime.InteropServices;

namespace PrintersDiscovery
{
  [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
  public struct DEV_BROADCAST_DEVICEINTERFACE
  {
    public uint dbccSize;
    public uint dbccDeviceType;
    public uint dbccReserved;
    public Guid dbccClassGuid;
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 255)]
    public string dbccName;
  }
}
