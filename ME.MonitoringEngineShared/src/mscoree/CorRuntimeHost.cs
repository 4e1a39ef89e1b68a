using System.Runtime.InteropServices;

namespace mscoree
{
    /// <summary>
    /// The runtime host coclass (CLSID CB2F6723-AB3A-11D2-9C40-00C04FA30A3E) as the interop type
    /// that mscoree.tlb gives it: its default interface is ICorRuntimeHost. Windows only.
    /// </summary>
    [ComImport]
    [Guid("CB2F6722-AB3A-11D2-9C40-00C04FA30A3E")]
    public interface CorRuntimeHost : ICorRuntimeHost
    {
    }
}
