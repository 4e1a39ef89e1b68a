using System;
using System.Collections.Generic;
using System.Windows.Media.Imaging;

namespace InkjetIpp
{
    /// <summary>
    /// A DLL interface for each of the 32-bit and 64-bit Win32 InkjetIpp DLLs.
    /// </summary>
    internal interface InkjetIppDllInterface
    {
        /// <summary>
        /// Creates the IPP instance.
        /// </summary>
        /// <param name="swathWidthInPixels">The fixed width of each swath in pixels that will be passed to the write head resident callback SendStripData function. The suggested value is 1024.</param>
        /// <returns>The IPP class instance handle that is maintained by .NET.</returns>
        IntPtr Create(uint swathWidthInPixels);

        /// <summary>
        /// Destroys the IPP instance.
        /// </summary>
        /// <param name="ippHandle">The IPP instance handle.</param>
        /// <returns>True if the image DLL call is successful; otherwise False.</returns>
        bool Destroy(IntPtr ippHandle);

        /// <summary>
        /// Executes the image processing pipeline using the supplied color input image and returns the halftoned image that contains one bitmap per ink channel.
        /// </summary>
        /// <param name="ippHandle">The IPP instance handle.</param>
        /// <param name="imageIn">The input image for the IPP image processing pipeline.</param>
        /// <returns>The output image that includes the calculated halftoned output image.</returns>
        IList<BitmapSource> Process(IntPtr ippHandle, BitmapSource imageIn);

        /// <summary>
        /// Sets the color transform LUT (CLUT) file to use in the image processing pipeline.
        /// </summary>
        /// <param name="ippHandle">The IPP instance handle.</param>
        /// <param name="fileName">The path name to the CLUT .ict file.</param>
        /// <returns>True if the Set operation is successful; otherwise False.</returns>
        bool SetColorTransformLut(IntPtr ippHandle, string fileName);

        /// <summary>
        /// Sets the ink limit parameters to use in the image processing pipeline.
        /// </summary>
        /// <param name="ippHandle">The IPP instance handle.</param>
        /// <param name="fileName">The path name to the ink limit .upf file.</param>
        /// <returns>True if the Set operation is successful; otherwise False.</returns>
        bool SetInkLimitParameters(IntPtr ippHandle, string fileName);

        /// <summary>
        /// Sets the ink linearization LUT (ILUT) file to use in the image processing pipeline.
        /// </summary>
        /// <param name="ippHandle">The IPP instance handle.</param>
        /// <param name="fileName">The path name to the ink linearization ILUT .ilut2 file.</param>
        /// <returns>True if the Set operation is successful; otherwise False.</returns>
        bool SetInkLinearizationLut(IntPtr ippHandle, string fileName);

        /// <summary>
        /// Sets the halftone threshold matrix file to use in the image processing pipeline.
        /// </summary>
        /// <param name="ippHandle">The IPP instance handle.</param>
        /// <param name="fileName">The path name to the halftone threshold matrix (HTM) .htm file.</param>
        /// <returns>True if the Set operation is successful; otherwise False.</returns>
        bool SetHalftoneThresholdMatrix(IntPtr ippHandle, string fileName);

        /// <summary>
        /// Sets the target printer resolution to use in the image processing pipeline.
        /// </summary>
        /// <param name="ippHandle">The IPP class instance handle.</param>
        /// <param name="widthDpi">The printer resolution in the width in dots per inch. Set 0 to disable resizing.</param>
        /// <param name="heightDpi">The printer resolution in the height in dots per inch. Set 0 to disable resizing.</param>
        /// <returns>True if the Set operation is successful; otherwise False.</returns>
        bool SetResizeResolution(IntPtr ippHandle, float widthDpi, float heightDpi);

        /// <summary>
        /// Enables or disables ink limiting in the image processing pipeline.
        /// </summary>
        /// <param name="ippHandle">The IPP class instance handle.</param>
        /// <param name="enable">True to enable or false to disable ink limiting. </param>
        /// <returns>True if the Enable operation is successful; otherwise False.</returns>
        bool EnableInkLimiting(IntPtr ippHandle, bool enable);

        /// <summary>
        /// Enables or disables ink linearization in the image processing pipeline.
        /// </summary>
        /// <param name="ippHandle">The IPP class instance handle.</param>
        /// <param name="enable">True to enable or false to disable ink linearization. </param>
        /// <returns>True if the Enable operation is successful; otherwise False.</returns>
        bool EnableInkLinearization(IntPtr ippHandle, bool enable);

        /// <summary>
        /// Enables or disables automatic saving of all the intermediate pipline images to disk for diagnostic purposes.
        /// </summary>
        /// <param name="ippHandle">The IPP class instance handle.</param>
        /// <param name="enable">True to enable or false to disable pipeline image file save.</param>
        /// <returns>True if the Enable operation is successful; otherwise False.</returns>
        bool EnableDebugImageSave(IntPtr ippHandle, bool enable);

        /// <summary>
        /// Sets the file path name to use in the automatic saving of all the intermediate pipline images to disk.
        /// </summary>
        /// <param name="ippHandle">The IPP class instance handle.</param>
        /// <param name="pathName">The path name of the directory where the image files will be saved.</param>
        /// <returns>True if the Set operation is successful; otherwise False.</returns>
        bool SetDebugImageSavePathName(IntPtr ippHandle, string pathName);

        /// <summary>
        /// Enables or disables DLL debug number and string message display to stdout in the RealTerm window.
        /// </summary>
        /// <param name="enable">True to enable (show) or false to disable (hide) debug messages. </param>
        /// <returns>True if the Enable operation is successful; otherwise False.</returns>
        bool EnableDebugMessages(bool enable);
    }
}
