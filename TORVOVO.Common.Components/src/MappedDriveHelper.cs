/*
 * Asks the Windows networking API in mpr.dll to resolve a local path to its network (UNC) name.
 * Both methods allocate an unmanaged buffer, call WNetGetUniversalName, copy the result into MyUNC
 * on success and free the buffer. MapToUNC returns the resolved name or the input unchanged;
 * IsMappedDrive returns only whether a name was found.
 */
using System;
using System.Runtime.InteropServices;

namespace TORVOVO.Common.Components
{
    public static class MappedDriveHelper
    {

        [DllImport("mpr.dll")]
        [return: MarshalAs(UnmanagedType.U4)]
        static extern int WNetGetUniversalName(string lpLocalPath, [MarshalAs(UnmanagedType.U4)] int dwInfoLevel, IntPtr lpBuffer, [MarshalAs(UnmanagedType.U4)] ref int lpBufferSize);

        /// <summary>
        /// Receives the API's output block; the three string fields are read from the buffer in
        /// declaration order, so that order must not change.
        /// </summary>
        [Serializable, StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private class MyUNC
        {
            [MarshalAs(UnmanagedType.LPStr)]
            public String UniversalName;
            [MarshalAs(UnmanagedType.LPStr)]
            public String ConnectionName;
            [MarshalAs(UnmanagedType.LPStr)]
            public String RemainingPath;
        }

        public static string MapToUNC(string sPath)
        {
            // Buffer size in bytes, passed by reference so the API can write back the size it
            // needs.
            int UNC_NAME_LEN = 2000;
            IntPtr uNameBuffer = Marshal.AllocHGlobal(UNC_NAME_LEN);
            try
            {
                int iStat =  WNetGetUniversalName(sPath, 2, uNameBuffer, ref UNC_NAME_LEN);
                MyUNC name = new MyUNC();
                // A non-zero status leaves every field of name null, so the path is treated as
                // unresolved.
                if (iStat == 0)
                {
                    // Since we requested an UNIVERSAL_NAME_INFO_LEVEL, we typecast it as such
                    Marshal.PtrToStructure(uNameBuffer, name);
                }

                if (name.UniversalName != null) // Checking if it's null
                {
                    return name.UniversalName;
                }
                // Local, unmapped or unresolvable paths come back unchanged.
                return sPath;
            }

            finally
            {
                // Freed in finally so the unmanaged buffer is released even when the call or the
                // copy throws.
                Marshal.FreeHGlobal(uNameBuffer);
            }
        }

        /// <summary>
        /// Helpful for determining if the mapped drive is actually  Mapped Network Path 
        /// instead of local, virtual drive etc.
        /// </summary>
        public static bool IsMappedDrive(string sPath)
        {
            int UNC_NAME_LEN = 2000;
            IntPtr uNameBuffer = Marshal.AllocHGlobal(UNC_NAME_LEN);
            try
            {
                int iStat = WNetGetUniversalName(sPath, 2, uNameBuffer, ref UNC_NAME_LEN);
                MyUNC name = new MyUNC();
                if (iStat == 0)
                {
                    // Since we requested an UNIVERSAL_NAME_INFO_LEVEL, we typecast it as such
                    Marshal.PtrToStructure(uNameBuffer, name);
                }

                if (name.UniversalName != null) // Checking if it's null
                {
                    return true;
                }

                return false;
            }

            finally
            {
                Marshal.FreeHGlobal(uNameBuffer);
            }
        }
    }
}
