using Microsoft.Win32.SafeHandles;
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace mscoree
{
  /// <summary>
  /// COM interface bound by its Guid. With TypeIdentifier it is matched by identity against other
  /// definitions of the same interface.
  /// </summary>
  [ComImport]
  [Guid("CB2F6722-AB3A-11D2-9C40-00C04FA30A3E")]
  [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  [TypeIdentifier]
  public interface ICorRuntimeHost
  {
    // The eleven methods before EnumDomains (CreateLogicalThreadState .. GetDefaultDomain) are
    // not called; the gap keeps EnumDomains at its place in the COM vtable.
    void _VtblGap1_11();

    [MethodImpl(MethodImplOptions.InternalCall)]
    void EnumDomains(out IntPtr hEnum);

    [MethodImpl(MethodImplOptions.InternalCall)]
    void NextDomain([In] IntPtr hEnum, [MarshalAs(UnmanagedType.IUnknown)] out object pAppDomain);

    [MethodImpl(MethodImplOptions.InternalCall)]
    void CloseEnum([In] IntPtr hEnum);
  }
}
