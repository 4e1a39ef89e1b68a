using System;
using System.Runtime.InteropServices;

namespace InkjetIpp
{
    /// <summary>
    /// Implements the 32-bit (x86) InkjetIpp DLL interface.
    /// </summary>
    internal class InkjetIppDllInterface32 : InkjetIppDllInterfaceCommon, InkjetIppDllInterface
    {
        #region Constants

        /// <summary>
        /// The imported 32-bit InkjetIpp DLL file name.
        /// </summary>
        private const string DllFileName = "InkjetIpp32\\InkJetIppDomain.dll";

        #endregion Constants

        #region Win32 entry points

        /// <summary>
        /// Creates the IPP class instance.
        /// </summary>
        /// <param name="swathWidthInPixels">The fixed width of each swath in pixels that will be passed to the write head resident callback SendStripData function. The suggested value is 1024.</param>
        /// <returns>The IPP class instance handle that is maintained by .NET.</returns>
        [DllImport(DllFileName, EntryPoint = "Create", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr DllCreate(uint swathWidthInPixels);

        /// <summary>
        /// Destroys the IPP class instance.
        /// </summary>
        /// <param name="ippHandle">The IPP class instance handle.</param>
        /// <returns>True if the Destroy operation is successful; otherwise False.</returns>
        [DllImport(DllFileName, EntryPoint = "Destroy", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool DllDestroy(IntPtr ippHandle);

        /// <summary>
        /// Executes just the get processed image size and format, which is required before an image can be Processed.
        /// </summary>
        /// <param name="ippHandle">The IPP class instance handle.</param>
        /// <param name="imageIn">The unprocessed input image.</param>
        /// <param name="imageOut">The output image that has the assigned values but not the pixels.</param>
        /// <returns>True if the image processing DLL call is successful; otherwise False.</returns>
        [DllImport(DllFileName, EntryPoint = "GetProcessedImageSizeAndFormat", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool DllGetProcessedImageSizeAndFormat(IntPtr ippHandle, InteropImage imageIn, ref InteropImage imageOut);

        /// <summary>
        /// Executes the image processing pipeline using the supplied full color input image and returns the halftoned image that contains one bitmap per ink channel.
        /// </summary>
        /// <param name="ippHandle">The IPP class instance handle.</param>
        /// <param name="imageIn">The unprocessed input image.</param>
        /// <param name="imageOut">The output image that has the assigned values and uninitialized pixels.</param>
        /// <returns>True if the image processing DLL call is successful; otherwise False.</returns>
        [DllImport(DllFileName, EntryPoint = "Process", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool DllProcess(IntPtr ippHandle, InteropImage imageIn, ref InteropImage imageOut);

        /// <summary>
        /// Sets the color transform LUT (CLUT) file to use in the image processing pipeline.
        /// </summary>
        /// <param name="ippHandle">The IPP class instance handle.</param>
        /// <param name="fileName">The path name to the CLUT .ict file.</param>
        /// <returns>True if the Set operation is successful; otherwise False.</returns>
        [DllImport(DllFileName, EntryPoint = "SetColorTransformLut", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool DllSetColorTransformLut(IntPtr ippHandle, string fileName);

        /// <summary>
        /// Sets the ink limit parameters to use in the image processing pipeline.
        /// </summary>
        /// <param name="ippHandle">The IPP class instance handle.</param>
        /// <param name="fileName">The path name to the ink limit .upf file.</param>
        /// <returns>True if the Set operation is successful; otherwise False.</returns>
        [DllImport(DllFileName, EntryPoint = "SetInkLimitParameters", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool DllSetInkLimitParameters(IntPtr ippHandle, string fileName);

        /// <summary>
        /// Sets the ink linearization LUT (ILUT) file to use in the image processing pipeline.
        /// </summary>
        /// <param name="ippHandle">The IPP class instance handle.</param>
        /// <param name="fileName">The path name to the ink linearization ILUT .ilut2 file.</param>
        /// <returns>True if the Set operation is successful; otherwise False.</returns>
        [DllImport(DllFileName, EntryPoint = "SetInkLinearizationLut", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool DllSetInkLinearizationLut(IntPtr ippHandle, string fileName);

        /// <summary>
        /// Sets the halftone threshold matrix file to use in the image processing pipeline.
        /// </summary>
        /// <param name="ippHandle">The IPP class instance handle.</param>
        /// <param name="fileName">The path name to the halftone threshold matrix (HTM) .htm file.</param>
        /// <returns>True if the Set operation is successful; otherwise False.</returns>
        [DllImport(DllFileName, EntryPoint = "SetHalftoneThresholdMatrix", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool DllSetHalftoneThresholdMatrix(IntPtr ippHandle, string fileName);

        /// <summary>
        /// Sets the target printer resolution to use in the image processing pipeline.
        /// </summary>
        /// <param name="ippHandle">The IPP class instance handle.</param>
        /// <param name="widthDpi">The printer resolution in the width in dots per inch. Set 0 to disable resizing.</param>
        /// <param name="heightDpi">The printer resolution in the height in dots per inch. Set 0 to disable resizing.</param>
        /// <returns>True if the Set operation is successful; otherwise False.</returns>
        [DllImport(DllFileName, EntryPoint = "SetResizeResolution", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool DllSetResizeResolution(IntPtr ippHandle, float widthDpi, float heightDpi);

        /// <summary>
        /// Enables or disables ink limiting in the image processing pipeline.
        /// </summary>
        /// <param name="ippHandle">The IPP class instance handle.</param>
        /// <param name="enable">True to enable or false to disable ink limiting. </param>
        /// <returns>True if the Enable operation is successful; otherwise False.</returns>
        [DllImport(DllFileName, EntryPoint = "EnableInkLimiting", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool DllEnableInkLimiting(IntPtr ippHandle, bool enable);

        /// <summary>
        /// Enables or disables ink linearization in the image processing pipeline.
        /// </summary>
        /// <param name="ippHandle">The IPP class instance handle.</param>
        /// <param name="enable">True to enable or false to disable ink linearization. </param>
        /// <returns>True if the Enable operation is successful; otherwise False.</returns>
        [DllImport(DllFileName, EntryPoint = "EnableInkLinearization", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool DllEnableInkLinearization(IntPtr ippHandle, bool enable);

        /// <summary>
        /// Enables or disables automatic saving of all the intermediate pipline images to disk for diagnostic purposes.
        /// </summary>
        /// <param name="ippHandle">The IPP class instance handle.</param>
        /// <param name="enable">True to enable or false to disable pipeline image file save.</param>
        /// <returns>True if the Enable operation is successful; otherwise False.</returns>
        [DllImport(DllFileName, EntryPoint = "EnableDebugImageSave", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool DllEnableDebugImageSave(IntPtr ippHandle, bool enable);

        /// <summary>
        /// Sets the file path name to use in the automatic saving of all the intermediate pipline images to disk.
        /// </summary>
        /// <param name="ippHandle">The IPP class instance handle.</param>
        /// <param name="pathName">The path name of the directory where the image files will be saved.</param>
        /// <returns>True if the Set operation is successful; otherwise False.</returns>
        [DllImport(DllFileName, EntryPoint = "SetDebugImageSavePathName", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool DllSetDebugImageSavePathName(IntPtr ippHandle, string pathName);

        /// <summary>
        /// Enables or disables DLL debug number and string message display to stdout in the RealTerm window.
        /// </summary>
        /// <param name="enable">True to enable (show) or false to disable (hide) debug messages. </param>
        /// <returns>True if the Enable operation is successful; otherwise False.</returns>
        [DllImport(DllFileName, EntryPoint = "EnableDebugMessages", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool DllEnableDebugMessages(bool enable);

        #endregion Win32 entry points

        #region Interface methods

        /// <summary>
        /// Creates the IPP class instance.
        /// </summary>
        /// <param name="swathWidthInPixel">The fixed width of each swath in pixels that will be passed to the write head resident callback SendStripData function. The suggested value is 1024.</param>
        /// <returns>The IPP class instance handle that is maintained by .NET.</returns>
        public IntPtr Create(uint swathWidthInPixel)
        {
            // Create is not guarded. The caller stores whatever comes back, and every method that
            // takes a handle refuses a zero handle.
            return DllCreate(swathWidthInPixel);
        }

        /// <summary>
        /// Destroys the IPP class instance.
        /// </summary>
        /// <param name="ippHandle">The IPP class instance handle.</param>
        /// <returns>True if the Destroy operation is successful; otherwise False.</returns>
        public bool Destroy(IntPtr ippHandle)
        {
            // There is no zero check here, so callers must guard the handle themselves, as the
            // finalizer does.
            return DllDestroy(ippHandle);
        }

        /// <summary>
        /// Executes just the get processed image size and format, which is required before an image can be Processed.
        /// </summary>
        /// <param name="ippHandle">The IPP class instance handle.</param>
        /// <param name="imageIn">The unprocessed input image.</param>
        /// <param name="imageOut">The output image that has the assigned values but not the pixels.</param>
        /// <returns>True if the image processing DLL call is successful; otherwise False.</returns>
        public override bool GetProcessedImageSizeAndFormat(IntPtr ippHandle, InteropImage imageIn, ref InteropImage imageOut)
        {
            // This repeats the check in the common class so the abstract method is also safe when
            // called directly.
            if (IntPtr.Zero == ippHandle)
            {
                throw new InvalidOperationException("The IPP instance handle is null.");
            }

            // imageIn is passed by value and imageOut by ref, so the native side writes the size
            // and format fields back into the managed structure.
            return DllGetProcessedImageSizeAndFormat(ippHandle, imageIn, ref imageOut);
        }

        /// <summary>
        /// Executes the image processing pipeline using the supplied full color input image and returns the halftoned image that contains one bitmap per ink channel.
        /// </summary>
        /// <param name="ippHandle">The IPP class instance handle.</param>
        /// <param name="imageIn">The unprocessed input image.</param>
        /// <param name="imageOut">The output image that has the assigned values and uninitialized pixels.</param>
        /// <returns>True if the image processing DLL call is successful; otherwise False.</returns>
        public override bool Process(IntPtr ippHandle, InteropImage imageIn, ref InteropImage imageOut)
        {
            if (IntPtr.Zero == ippHandle)
            {
                throw new InvalidOperationException("The IPP instance handle is null.");
            }

            // The pointers inside imageIn and imageOut refer to arrays pinned by the caller. They
            // must stay pinned until this call returns.
            return DllProcess(ippHandle, imageIn, ref imageOut);
        }

        /// <summary>
        /// Sets the color transform LUT (CLUT) file to use in the image processing pipeline.
        /// </summary>
        /// <param name="ippHandle">The IPP class instance handle.</param>
        /// <param name="fileName">The path name to the CLUT .ict file.</param>
        /// <returns>True if the Set operation is successful; otherwise False.</returns>
        public bool SetColorTransformLut(IntPtr ippHandle, string fileName)
        {
            if (IntPtr.Zero == ippHandle)
            {
                throw new InvalidOperationException("The IPP instance handle is null.");
            }

            // Without a CharSet on DllImport, the string is marshalled as ANSI. Path characters
            // outside the code page may be altered.
            return DllSetColorTransformLut(ippHandle, fileName);
        }

        /// <summary>
        /// Sets the ink limit parameters to use in the image processing pipeline.
        /// </summary>
        /// <param name="ippHandle">The IPP class instance handle.</param>
        /// <param name="fileName">The path name to the ink limit .upf file.</param>
        /// <returns>True if the Set operation is successful; otherwise False.</returns>
        public bool SetInkLimitParameters(IntPtr ippHandle, string fileName)
        {
            if (IntPtr.Zero == ippHandle)
            {
                throw new InvalidOperationException("The IPP instance handle is null.");
            }

            // The return value is marshalled as a one-byte value (I1), so the native function must
            // return a single-byte bool.
            return DllSetInkLimitParameters(ippHandle, fileName);
        }

        /// <summary>
        /// Sets the ink linearization LUT (ILUT) file to use in the image processing pipeline.
        /// </summary>
        /// <param name="ippHandle">The IPP class instance handle.</param>
        /// <param name="fileName">The path name to the ink linearization ILUT .ilut2 file.</param>
        /// <returns>True if the Set operation is successful; otherwise False.</returns>
        public bool SetInkLinearizationLut(IntPtr ippHandle, string fileName)
        {
            if (IntPtr.Zero == ippHandle)
            {
                throw new InvalidOperationException("The IPP instance handle is null.");
            }

            // The file path is passed as an ANSI string and is not checked on the managed side.
            return DllSetInkLinearizationLut(ippHandle, fileName);
        }

        /// <summary>
        /// Sets the halftone threshold matrix file to use in the image processing pipeline.
        /// </summary>
        /// <param name="ippHandle">The IPP class instance handle.</param>
        /// <param name="fileName">The path name to the halftone threshold matrix (HTM) .htm file.</param>
        /// <returns>True if the Set operation is successful; otherwise False.</returns>
        public bool SetHalftoneThresholdMatrix(IntPtr ippHandle, string fileName)
        {
            if (IntPtr.Zero == ippHandle)
            {
                throw new InvalidOperationException("The IPP instance handle is null.");
            }

            // The file path is passed as an ANSI string and is not checked on the managed side.
            return DllSetHalftoneThresholdMatrix(ippHandle, fileName);
        }

        /// <summary>
        /// Sets the target printer resolution to use in the image processing pipeline.
        /// </summary>
        /// <param name="ippHandle">The IPP class instance handle.</param>
        /// <param name="widthDpi">The printer resolution in the width in dots per inch. Set 0 to disable resizing.</param>
        /// <param name="heightDpi">The printer resolution in the height in dots per inch. Set 0 to disable resizing.</param>
        /// <returns>True if the Set operation is successful; otherwise False.</returns>
        public bool SetResizeResolution(IntPtr ippHandle, float widthDpi, float heightDpi)
        {
            if (IntPtr.Zero == ippHandle)
            {
                throw new InvalidOperationException("The IPP instance handle is null.");
            }

            // Both resolutions are passed by value as 32-bit floats. A value of zero disables
            // resizing.
            return DllSetResizeResolution(ippHandle, widthDpi, heightDpi);
        }

        /// <summary>
        /// Enables or disables ink limiting in the image processing pipeline.
        /// </summary>
        /// <param name="ippHandle">The IPP class instance handle.</param>
        /// <param name="enable">True to enable or false to disable ink limiting. </param>
        /// <returns>True if the Enable operation is successful; otherwise False.</returns>
        public bool EnableInkLimiting(IntPtr ippHandle, bool enable)
        {
            if (IntPtr.Zero == ippHandle)
            {
                throw new InvalidOperationException("The IPP instance handle is null.");
            }

            // A bool parameter without MarshalAs is marshalled as a 4-byte Win32 BOOL, while the
            // return value is one byte. The native signature must match both sizes.
            return DllEnableInkLimiting(ippHandle, enable);
        }

        /// <summary>
        /// Enables or disables ink linearization in the image processing pipeline.
        /// </summary>
        /// <param name="ippHandle">The IPP class instance handle.</param>
        /// <param name="enable">True to enable or false to disable ink linearization. </param>
        /// <returns>True if the Enable operation is successful; otherwise False.</returns>
        public bool EnableInkLinearization(IntPtr ippHandle, bool enable)
        {
            if (IntPtr.Zero == ippHandle)
            {
                throw new InvalidOperationException("The IPP instance handle is null.");
            }

            // As with the other Enable calls, the parameter is a 4-byte BOOL and the return value
            // is one byte.
            return DllEnableInkLinearization(ippHandle, enable);
        }

        /// <summary>
        /// Enables or disables automatic saving of all the intermediate pipline images to disk for diagnostic purposes.
        /// </summary>
        /// <param name="ippHandle">The IPP class instance handle.</param>
        /// <param name="enable">True to enable or false to disable pipeline image file save.</param>
        /// <returns>True if the Enable operation is successful; otherwise False.</returns>
        public bool EnableDebugImageSave(IntPtr ippHandle, bool enable)
        {
            if (IntPtr.Zero == ippHandle)
            {
                throw new InvalidOperationException("The IPP instance handle is null.");
            }

            // The parameter is a 4-byte BOOL. The save directory is set separately through
            // SetDebugImageSavePathName.
            return DllEnableDebugImageSave(ippHandle, enable);
        }

        /// <summary>
        /// Sets the file path name to use in the automatic saving of all the intermediate pipline images to disk.
        /// </summary>
        /// <param name="ippHandle">The IPP class instance handle.</param>
        /// <param name="pathName">The path name of the directory where the image files will be saved.</param>
        /// <returns>True if the Set operation is successful; otherwise False.</returns>
        public bool SetDebugImageSavePathName(IntPtr ippHandle, string pathName)
        {
            if (IntPtr.Zero == ippHandle)
            {
                throw new InvalidOperationException("The IPP instance handle is null.");
            }

            // The directory string is marshalled as ANSI.
            return DllSetDebugImageSavePathName(ippHandle, pathName);
        }

        /// <summary>
        /// Enables or disables DLL debug number and string message display to stdout in the RealTerm window.
        /// </summary>
        /// <param name="enable">True to enable (show) or false to disable (hide) debug messages. </param>
        /// <returns>True if the Enable operation is successful; otherwise False.</returns>
        public bool EnableDebugMessages(bool enable)
        {
            // No handle is passed, so the setting applies to the loaded library rather than to one
            // instance.
            return DllEnableDebugMessages(enable);
        }

        #endregion Interface methods
    }
}
