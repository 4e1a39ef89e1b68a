using System;
using System.Collections.Generic;
using System.Windows.Media.Imaging;

namespace InkjetIpp
{
    /// <summary>
    /// Wraps the inkjet image processing pipeline (IPP) so the pipeline methods can be accessed from .NET.
    /// </summary>
    public class ImageProcessingPipeline
    {
        #region Constants

        /// <summary>
        /// The IPP swath width constant.
        /// </summary>
        private const uint SwathWidthInPixels = 1024;

        #endregion Constants

        #region Fields

        /// <summary>
        /// The IPP DLL interface.
        /// </summary>
        private InkjetIppDllInterface inkjetIppDllInterface;

        /// <summary>
        /// The platform independent IPP's class instance handle.
        /// </summary>
        private readonly IntPtr ippHandle = IntPtr.Zero;

        #endregion Fields

        #region Constructor

        /// <summary>
        /// Loads the IPP DLL and sets the IPP's class instance handle.
        /// </summary>
        public ImageProcessingPipeline()
        {
            // Load the correct IPP DLL depending on whether this process is for AnyCpu, x86 or x64.
            if (8 == IntPtr.Size)
            {
                // Process is for x64 platform.
                this.inkjetIppDllInterface = new InkjetIppDllInterface64();
            }
            else
            {
                // Process is for x86 or AnyCpu platform.
                this.inkjetIppDllInterface = new InkjetIppDllInterface32();
            }

            // Enable debug messages to use them during construction and destruction.
            this.inkjetIppDllInterface.EnableDebugMessages(true);

            // Create the IPP instance that contains settings and other instance-specific data.
            this.ippHandle = this.inkjetIppDllInterface.Create(ImageProcessingPipeline.SwathWidthInPixels);

            // Disable debug messages that come in real time.
            this.inkjetIppDllInterface.EnableDebugMessages(false);
        }

        #endregion Constructor

        #region Destructor

        /// <summary>
        /// Destroys the IPP handle instance created in the constructor.
        /// </summary>
        ~ImageProcessingPipeline()
        {
            // The handle stays zero only if Create returned zero. In that case no Destroy is sent
            // to the native library.
            if (this.ippHandle != IntPtr.Zero)
            {
                // The Destroy result is discarded because a finalizer has no caller to report it
                // to. This call runs on the finalizer thread, not on the thread that created the
                // handle.
                this.inkjetIppDllInterface.Destroy(this.ippHandle);
            }
        }

        #endregion Destructor

        #region Methods

        /// <summary>
        /// Executes the image processing pipeline using the supplied full color input image and returns the halftoned image that contains one bitmap per ink channel.
        /// </summary>
        /// <param name="imageIn">The full color input image.</param>
        /// <returns>The halftoned image bitmaps that contains one black and white bitmap per ink channel.</returns>
		public IList<BitmapSource> Process(BitmapSource imageIn)
        {
            // A zero handle throws InvalidOperationException inside the interface, so a failed
            // Create shows up on the first call rather than inside the native code.
            return this.inkjetIppDllInterface.Process(this.ippHandle, imageIn);
        }

        /// <summary>
        /// Sets the color transform LUT (CLUT) file to use in the image processing pipeline.
        /// </summary>
        /// <param name="fileName">The CLUT file path name ended with .ict.</param>
        /// <returns>True if the Set operation is successful; otherwise False.</returns>
        public bool SetColorTransformLut(string fileName)
        {
            // A zero handle throws instead of returning false. A false result therefore always
            // comes from the native call itself.
            return inkjetIppDllInterface.SetColorTransformLut(this.ippHandle, fileName);
        }

        /// <summary>
        /// Sets the ink limit parameters to use in the image processing pipeline.
        /// </summary>
        /// <param name="fileName">The ink limit file path name ended with .upf.</param>
        /// <returns>True if the Set operation is successful; otherwise False.</returns>
        public bool SetInkLimitParameters(string fileName)
        {
            // The file is read by the native library. This wrapper does not check the .upf
            // extension or whether the file exists.
            return this.inkjetIppDllInterface.SetInkLimitParameters(this.ippHandle, fileName);
        }

        /// <summary>
        /// Sets the ink linearization LUT (ILUT) file to use in the image processing pipeline.
        /// </summary>
        /// <param name="fileName">The ILUT file path name ended with .ilut2.</param>
        /// <returns>True if the Set operation is successful; otherwise False.</returns>
        public bool SetInkLinearizationLut(string fileName)
        {
            // The file is read by the native library. This wrapper does not check the .ilut2
            // extension or whether the file exists.
            return this.inkjetIppDllInterface.SetInkLinearizationLut(this.ippHandle, fileName);
        }

        /// <summary>
        /// Sets the halftone threshold matrix file to use in the image processing pipeline.
        /// </summary>
        /// <param name="fileName">The halftone threshold matrix (HTM) file name ended with .htm.</param>
        /// <returns>True if the Set operation is successful; otherwise False.</returns>
        public bool SetHalftoneThresholdMatrix(string fileName)
        {
            // The file is read by the native library. This wrapper does not check the .htm
            // extension or whether the file exists.
            return this.inkjetIppDllInterface.SetHalftoneThresholdMatrix(this.ippHandle, fileName);
        }

        /// <summary>
        /// Sets the target printer resolution to use in the image processing pipeline.
        /// </summary>
        /// <param name="widthDpi">The printer resolution in the width in dots per inch. Set 0 to disable resizing.</param>
        /// <param name="heightDpi">The printer resolution in the height in dots per inch. Set 0 to disable resizing.</param>
        /// <returns>True if the Set operation is successful; otherwise False.</returns>
        public bool SetResizeResolution(float widthDpi, float heightDpi)
        {
            // Both values are passed to the native side as 32-bit floats. Setting both to zero
            // turns resizing off.
            return this.inkjetIppDllInterface.SetResizeResolution(this.ippHandle, widthDpi, heightDpi);
        }

        /// <summary>
        /// Enables or disables ink limiting in the image processing pipeline. The ink limiting color and halftone settings can be changed while the pipeline is running.
        /// </summary>
        /// <param name="enable">True to enable or false to disable ink limiting. </param>
        /// <returns>True if the Enable operation is successful; otherwise False.</returns>
        public bool EnableInkLimiting(bool enable)
        {
            // The flag only switches the stage on or off. The ink limit file is set separately
            // through SetInkLimitParameters.
            return this.inkjetIppDllInterface.EnableInkLimiting(this.ippHandle, enable);
        }

        /// <summary>
        /// Enables or disables ink linearization in the image processing pipeline. The ink linearization color and halftone settings can be changed while the pipeline is running.
        /// </summary>
        /// <param name="enable">True to enable or false to disable ink linearization. </param>
        /// <returns>True if the Enable operation is successful; otherwise False.</returns>
        public bool EnableInkLinearization(bool enable)
        {
            // The flag only switches the stage on or off. The linearization file is set separately
            // through SetInkLinearizationLut.
            return this.inkjetIppDllInterface.EnableInkLinearization(this.ippHandle, enable);
        }

        /// <summary>
        /// Enables or disables automatic saving of all the intermediate pipline images to disk for diagnostic purposes.
        /// </summary>
        /// <param name="enable">True to enable or false to disable pipeline image file save.</param>
        /// <returns>True if the Enable operation is successful; otherwise False.</returns>
        public bool EnableDebugImageSave(bool enable)
        {
            // When enabled, images are written under the directory given to
            // SetDebugImageSavePathName.
            return this.inkjetIppDllInterface.EnableDebugImageSave(this.ippHandle, enable);
        }

        /// <summary>
        /// Sets the file path name to use in the automatic saving of all the intermediate pipline images to disk.
        /// </summary>
        /// <param name="pathName">The path name of the directory where the image files will be saved.</param>
        /// <returns>True if the Set operation is successful; otherwise False.</returns>
        public bool SetDebugImageSavePathName(string pathName)
        {
            // The path string is marshalled as ANSI, so characters outside the system code page
            // may not reach the native side intact.
            return this.inkjetIppDllInterface.SetDebugImageSavePathName(this.ippHandle, pathName);
        }

        /// <summary>
        /// Enables or disables DLL debug number and string message display to stdout in the RealTerm window.
        /// </summary>
        /// <param name="enable">True to enable (show) or false to disable (hide) debug messages. </param>
        /// <returns>True if the Enable operation is successful; otherwise False.</returns>
        public bool EnableDebugMessages(bool enable)
        {
            // This call takes no handle. It works even when Create failed, and the setting is not
            // tied to this instance.
            return this.inkjetIppDllInterface.EnableDebugMessages(enable);
        }

        #endregion Methods
    }
}
