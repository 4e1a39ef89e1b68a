using ImageProcessing;
using log4net;
using TORVOVO.Common.Components.Commands;
using TORVOVO.Core;
using PrintEngine.Common.Framework.Extensions;
using PrintEngine.LabelEditor;
using PrintEngine.UDF;
using PrintEngine.UDF.Extensions;
using Prism.Mvvm;
using Svg;
using SvgRuntime;
using System;
using System.Runtime.InteropServices;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using ImageSize = System.Drawing.Size;
using WinPixelFormat = System.Windows.Media.PixelFormat;

namespace TORVOVO.Common.Components
{
    public class EditGraphicViewModel : BindableBase
    {
        private const int PreviewRecHeight = 515;
        private const int PreviewRecWidth = 474;
        private ILog _logger;

        private MonochromizationMode _monochromizationMode;
        private Monochromizer _monochromizer = null!;

        #region Caching Variables    
        private byte[] _cachedRGBValues;
        private ImageSize _cachedSize;

        private double _cachedBrightness;
        private double _cachedContrast;
        private double _cachedBlackAndWhiteThresh;
        #endregion

        #region Bindable properties
        private double _imgHeight;
        public double ImgHeight
        {
            get => _imgHeight;
            set
            {
                _imgHeight = value;
                RaisePropertyChanged();
            }
        }

        private double _imgWidth;
        public double ImgWidth
        {
            get => _imgWidth;
            set
            {
                _imgWidth = value;
                RaisePropertyChanged();
            }
        }


        private BitmapImage _selectedImageBitmap;
        //The original image that was selected 
        public BitmapImage SelectedImageBitmap
        {
            get => _selectedImageBitmap;
            set
            {
                _selectedImageBitmap = value;
                RaisePropertyChanged();
            }
        }

        private BitmapSource _imageSource;
        //The image thats transformed and that is displayed in the preview box 
        public BitmapSource ImageSource 
        { 
            get => _imageSource;
            set
            {
                _imageSource = value;
                RaisePropertyChanged();
            }
        }

        private ImageEntity _imageEntResult;
        public ImageEntity ImageEntResult
        {
            get => _imageEntResult;
            set
            {
                _imageEntResult = value;
                RaisePropertyChanged();
            }
        }

        private ImageProcessParameters _imageProcessParameters;
        public ImageProcessParameters ImageProcessParameters
        {
            get => _imageProcessParameters;
            set
            {
                _imageProcessParameters = value;
                RaisePropertyChanged();
            }
        }

        private EditorControl _editorControl;
        /// <summary>
        /// Editor control for the current label. This editor control is effectively a snapshot for what the user was was working on before opening graphic editor.
        /// </summary>
        public EditorControl EditorControl
        {
            get => _editorControl;
            set
            {
                // Setting the same control again does not reload the image.
                if (_editorControl == value)
                    return;
                _editorControl = value;
                GetImageFromEditorControl();
                RaisePropertyChanged();
            }
        }

        #region Monochromizing Mode Bindable Properties
        //If simpleMode: * | If photoMode: 0 | This is necessary to be able to select/deselect the current image
        private string _simpleModeOrPhotoMode;
        public string SimpleModeOrPhotoMode
        {
            get => _simpleModeOrPhotoMode;
            set
            {
                _simpleModeOrPhotoMode = value;
                RaisePropertyChanged();
            }
        }

        private bool _isSimpleModeButtonChecked;

        public bool IsSimpleModeButtonChecked
        {
            get => _isSimpleModeButtonChecked;
            set
            {
                _isSimpleModeButtonChecked = value;
                RaisePropertyChanged();
            }
        }

        private bool _isPhotoModeButtonChecked;

        public bool IsPhotoModeButtonChecked
        {
            get => _isPhotoModeButtonChecked;
            set
            {
                _isPhotoModeButtonChecked = value;
                RaisePropertyChanged();
            }
        }
        #endregion

        #region Image Editing Bindable Properties
        private double _brightness;

        public  double Brightness
        {
            get => _brightness;
            set
            {
                _brightness = value;
                // Each setter sleeps 50 ms on the calling thread before notifying and redrawing
                // the preview.
                System.Threading.Thread.Sleep(50);
                RaisePropertyChanged();
                UpdateBrightness(_brightness);
            }
        }

        private double _contrast;

        public double Contrast
        {
            get => _contrast;
            set
            {
                _contrast = value;
                System.Threading.Thread.Sleep(50);
                RaisePropertyChanged();
                UpdateContrast(_contrast);
            }
        }

        private double _blackAndWhite;

        public double BlackAndWhite
        {
            get => _blackAndWhite;
            set
            {
                _blackAndWhite = value;
                System.Threading.Thread.Sleep(50);
                RaisePropertyChanged();
                UpdateBlackAndWhite(_blackAndWhite);
            }
        }

        private System.Windows.Visibility _showDials;
        public System.Windows.Visibility ShowDials
        {
            get => _showDials;
            set
            {
                _showDials = value;
                RaisePropertyChanged();
            }
        }
        #endregion
        #endregion

        #region Commands
        public ICommand SimpleModeCommand { get; private set; }
        public ICommand PhotoModeCommand { get; private set; }
        public ICommand ResetCommand { get; private set; }
        #endregion

        #region Constructors
        //viewModel constructor
        public EditGraphicViewModel(EditorControl editorControl)
        {
            InitializeViewModel();
            // Assigning the property, not the field, triggers loading the image from the editor
            // selection.
            EditorControl = editorControl;
        }


        public EditGraphicViewModel(EntityBase entity, string imageFilePath)
        {
            InitializeViewModel();
            PopulateImageFromFilePath(imageFilePath, entity);
        }
        #endregion


        #region Initialization Functions
        private void InitializeViewModel()
        {
            _logger = BWServiceLocator.Current.GetLogger<EditGraphicViewModel>();

            var cfg = new ParallelConfigInfo
            {
                MaxDegreeOfParallelism = Environment.ProcessorCount,
                ParallelismThreshold = 4096
            };

            // The parallelism settings allow up to one worker per core, with a threshold of 4096.
            _monochromizer = new Monochromizer(cfg);

            _simpleModeOrPhotoMode = "0";
            _brightness = 0;
            _contrast = 0;
            _blackAndWhite = 0;
            _showDials = System.Windows.Visibility.Hidden;

            _imageProcessParameters = new ImageProcessParameters();

            SimpleModeCommand = new RelayCommand((obj) => SimpleModeInteraction());
            PhotoModeCommand = new RelayCommand((obj) => PhotoModeInteraction());
            ResetCommand = new RelayCommand((obj) => ResetEdits());
        }

        //Get Image from EditorControl
        private void GetImageFromEditorControl()
        {
            if (EditorControl?.EditorSurface == null)
            {
                return;
            }

            // Get selected entity from the editor surface.
            var imageEnt = EditorControl.EditorSurface.SelectionProperties.SelectedEntityDictionary.Values.FirstOrDefault()?.Entity as ImageEntity;
            if (imageEnt is null)
            {
                // This should never happen - we should check user selection first but just in case.
                return;
            }

            ImageEntResult = imageEnt;
            _cachedRGBValues = null;
            SelectedImageBitmap = imageEnt.GetOriginalBitmapImage();
            PopulateImage();
        }

        private void PopulateImageFromFilePath(string filePath, EntityBase entity)
        {
            if (string.IsNullOrWhiteSpace(filePath) || !File.Exists(filePath) || entity == null)
            {
                return;
            }

            var imgEnt = entity as ImageEntity;

            if (imgEnt == null)
            {
                return;
            }

            ImageEntResult = imgEnt;

            try
            {
                // SVG files are rasterized to bitmap bytes first; other files are copied whole
                // into memory before decoding.
                if (string.Compare(Path.GetExtension(filePath), ".svg", StringComparison.CurrentCultureIgnoreCase) == 0)
                {
                    var svgDocument = SvgDocument.Open(filePath);
                    var bytes = new byte[] { };

                    //Give the SVG a background if it doesn't have one
                    bytes = svgDocument.AddBackgroundToSvgAndDrawBitmap(System.Drawing.Color.Transparent);

                    using (var memoryStream = new MemoryStream(bytes))
                    {
                        SelectedImageBitmap = GetBitmapImageFromMemoryStream(memoryStream, imgEnt);
                    }
                }
                else
                {
                    using (var memoryStream = new MemoryStream())
                    using (var fileStream = new System.IO.FileStream(filePath, FileMode.Open, FileAccess.Read))
                    {
                        fileStream.CopyTo(memoryStream);
                        SelectedImageBitmap = GetBitmapImageFromMemoryStream(memoryStream, imgEnt);
                    }
                }
            }
            catch
            {
                _logger.Error($"Unable to populate the image in the Edit Graphic dialog for file '{filePath}'");
            }
            
            PopulateImage();
        }

        /// <summary>
        /// This is used when the user begins their editing session: filePath -> bitmapImage -> Transform the picture
        /// </summary>
        private void PopulateImage()
        {
            if(ImageProcessParameters == null)
            {
                ImageProcessParameters = new ImageProcessParameters();
            }

            //If the image doesn't contain dynamic entities: start in Simple Mode with the default image processing parameters
            if (!ImageEntResult.ContainsDoublePropertyKey("BrightnessFactor") || ImageEntResult.GetSelectedAlgoForImage() == nameof(MonochromizationMode.None))
            {
                ImageProcessParameters.SetToDefaults();
                SimpleModeInteraction();
                return;
            }

            //Dynamic entities exist -> Populate the controls accordingly
            if(ImageEntResult.GetSelectedAlgoForImage() == nameof(MonochromizationMode.MatrixDiscovery))
            {
                _monochromizationMode = MonochromizationMode.MatrixDiscovery;
            }
            else if (ImageEntResult.GetSelectedAlgoForImage() == nameof(MonochromizationMode.Threshold))
            {
                _monochromizationMode = MonochromizationMode.Threshold;
            }

            ImageProcessParameters.BrightnessThreshold = ImageEntResult.GetBrightnessFactor();
            ImageProcessParameters.ContrastThreshold = ImageEntResult.GetContrastFactor();
            ImageProcessParameters.BlackWhiteThreshold = ImageEntResult.GetBinaryThresholdFactor();

            // Stored factors are offset by 1 from the slider values, the inverse of
            // ConvertToImageProcessingBrightnessOrContrastNumber.
            _brightness = ImageEntResult.GetBrightnessFactor() - 1;
            _contrast = ImageEntResult.GetContrastFactor() - 1;
            _blackAndWhite = ConvertFromImageProcessingBlackAndWhiteNumber(ImageEntResult.GetBinaryThresholdFactor());

            //Logic for resetting edits - cache the current values
            _cachedBrightness = Brightness;
            _cachedContrast = Contrast; 
            _cachedBlackAndWhiteThresh = BlackAndWhite;

            // The change notifications are raised by hand because the setters were bypassed.
            RaisePropertyChanged(nameof(Brightness));
            RaisePropertyChanged(nameof(Contrast));
            RaisePropertyChanged(nameof(BlackAndWhite));

            if (_monochromizationMode == MonochromizationMode.MatrixDiscovery)
            {
                SimpleModeInteraction();
            }
            else if (_monochromizationMode == MonochromizationMode.Threshold)
            {
                PhotoModeInteraction();
            }
        }
        #endregion

        #region Monochromizing Functions
        /// <summary>
        /// Sets the image processing mode to SimpleMode - which uses Matrix Discovery Algorithm
        /// </summary>
        private void SimpleModeInteraction()
        {
            IsSimpleModeButtonChecked = true;
            IsPhotoModeButtonChecked = false;

            SimpleModeOrPhotoMode = "*";
            ShowDials = System.Windows.Visibility.Visible;
            _monochromizationMode = MonochromizationMode.MatrixDiscovery;

            TransformImage(SelectedImageBitmap);
        }

        /// <summary>
        /// Sets the image processing mode to PhotoMode - which uses only brightness/contrast adjustments
        /// </summary>
        private void PhotoModeInteraction()
        {
            IsSimpleModeButtonChecked = false;
            IsPhotoModeButtonChecked = true;

            SimpleModeOrPhotoMode = "0";
            ShowDials = System.Windows.Visibility.Visible;
            _monochromizationMode = MonochromizationMode.Threshold;

            TransformImage(SelectedImageBitmap);
        }

        private void UpdateBrightness(double newValue)
        {
            ImageProcessParameters.BrightnessThreshold = ConvertToImageProcessingBrightnessOrContrastNumber(newValue);
            TransformImage(SelectedImageBitmap);
        }

        private void UpdateContrast(double newValue)
        {
            ImageProcessParameters.ContrastThreshold = ConvertToImageProcessingBrightnessOrContrastNumber(newValue);
            TransformImage(SelectedImageBitmap);
        }

        private void UpdateBlackAndWhite(double newValue)
        {
            ImageProcessParameters.BlackWhiteThreshold = ConvertToImageProcessingBlackAndWhiteNumber(newValue);
            TransformImage(SelectedImageBitmap);
        }

        //This method is invoked from multiple locations:
            //-> When initially populating the image from the file path
            //-> When a monochromizing button is toggled
            //-> When the user edits the image 
        private void TransformImage(BitmapImage img)
        {
            if (img == null) return;

            // The scaled pixel bytes are built once and reused for every later slider or mode
            // change; only the monochromizer runs again.
            if (_cachedRGBValues == null || _cachedRGBValues.Length == 0)
            {
                // Process: First convert the BitmapSource to a System.Drawing.Bitmap and set dimensions
                var bitmap = img.ConvertBitmapSourceToBitmap();
                _cachedSize = bitmap.Size;

                //Scale the sizeToUse to match the size of PreviewImage
                    //If rescaling is not done, a large image will be blurry when provided to the monochromizer
                ScaleCachedSize();

                //Conversion -> Bitmap -> Bitmap with the specified size -> Byte[] -> Monochromizer
                bitmap = new Bitmap(bitmap, new ImageSize(_cachedSize.Width, _cachedSize.Height));
                Rectangle rect = new Rectangle(0, 0, _cachedSize.Width, _cachedSize.Height);

                BitmapData bmpData = bitmap.LockBits(rect, ImageLockMode.ReadWrite, System.Drawing.Imaging.PixelFormat.Format32bppArgb);

                // These are the dimensions after scaling to the preview box, not the source
                // image's own size.
                ImgHeight = bmpData.Height;
                ImgWidth = bmpData.Width;

                // Get the address of the first line.
                IntPtr ptr = bmpData.Scan0;
                // Stride can be negative for bottom-up bitmaps, so its absolute value is used to
                // size the buffer.
                int absStride = Math.Abs(bmpData.Stride);
                // Example: a 474-pixel-wide row at 4 bytes per pixel gives a stride of 1896, times
                // the height in rows.
                int totalBytes = absStride * bitmap.Height;
                _cachedRGBValues = new byte[totalBytes];

                Marshal.Copy(ptr, _cachedRGBValues, 0, totalBytes);
                bitmap.UnlockBits(bmpData);
                bitmap.Dispose();
            }

            byte[] processedImage = _monochromizer.GetMonochromizedImage(_monochromizationMode, _cachedRGBValues, _cachedSize.Width, _cachedSize.Height, ImageProcessParameters);

            //Provide the monochromized bytes to the BitmapSource to create an image out of them to display in the preview box
            WinPixelFormat bitmapFormat = PixelFormats.Bgra32;
            // Bgra32 has 32 bits per pixel, so the stride is width times 4 bytes; for example, 474
            // wide gives 1896.
            var stride = (_cachedSize.Width * bitmapFormat.BitsPerPixel + 7) / 8;
            ImageSource = BitmapSource.Create(_cachedSize.Width, _cachedSize.Height, img.DpiX, img.DpiY, bitmapFormat, null, processedImage, stride);

            // Every transform writes the current mode and factors back onto the image entity, so
            // the stored settings always follow the preview.
            SetDynamicEntities(ImageEntResult);
        }
        #endregion


        private void ScaleCachedSize()
        {
            double aspectHeightRatio = 0;
            double aspectWidthRatio = 0; 

            // A zero side leaves its ratio at 0, so the minimum becomes 0 and the scaled size
            // collapses to 0 x 0.
            if(_cachedSize.Width != 0)
            {
                aspectWidthRatio = PreviewRecWidth / (double)_cachedSize.Width;
            }
            if(_cachedSize.Height != 0)
            {
                aspectHeightRatio = PreviewRecHeight / (double)_cachedSize.Height;
            }

            //Scale the width/height to the smallest ratio that was found
            var aspectRatio = Math.Min(aspectWidthRatio, aspectHeightRatio);
            var newSize = new ImageSize((int)(_cachedSize.Width * aspectRatio), (int)(_cachedSize.Height * aspectRatio));
            _cachedSize = newSize;
        }

        #region Convert From/To Numbers
        /// <summary>
        /// Take the selected number in range [-1, 1] (selected by the user in App) and convert it to the required numbers for ImageProcessing
        /// </summary>
        /// <param name="userEnterNum">Number between [-1,1]</param>
        /// <returns></returns>
        private double ConvertToImageProcessingBrightnessOrContrastNumber(double userEnterNum)
        {
            //Truncate the + number to two spaces 
            userEnterNum = Math.Round(userEnterNum, 2);
            return userEnterNum + 1;
        }

        /// <summary>
        /// Take the selected number in range [-1, 1] (selected by the user in App) and convert it to the required numbers for ImageProcessing
        /// </summary>
        /// <param name="userEnterNum">Number between [-1,1]</param>
        /// <returns></returns>
        private double ConvertToImageProcessingBlackAndWhiteNumber(double userEnterNum)
        {
            userEnterNum = Math.Round(userEnterNum, 2);
            //Precompute values
            double processingNumberChangeValue = 0.05; //This value corresponds to how many times the values are incremented/decremented in a range of 2 (or in [-1, 1]) 
            const double leftRange = -1;
            const double rightRange = 1;

            //Handle the 2 edge cases first
            double newNumber = userEnterNum; //Set the default for the starting number

            // The ends of the range are checked before the loop. Slider 1 maps to 0.95 and slider
            // -1 maps to 0.05.
            if (userEnterNum == rightRange)
            {
                return rightRange - 0.05;
            }
            else if (userEnterNum == leftRange)
            {
                newNumber = 0;
                return newNumber + 0.05;
            }

            //Check to make sure the user entered number is within our range
            bool userEnterNumIsInRange = leftRange <= userEnterNum && userEnterNum <= rightRange;

            if (userEnterNumIsInRange)
            {
                double userChoiceCounter = 1;
                // The loop walks the slider from 1 down to -1 in steps of 0.1 while the counter
                // drops by 0.05 per step. A match gives counter + 0.05; for example, slider 0.9
                // gives 0.95 - 0.05 + 0.05 = 0.95. Values between steps keep their unmapped input.
                for (double i = 1; i >= leftRange; i = i - 0.1)
                {
                    //The range is tricky because doubles: we need to round each 
                    i = Math.Round(i, 2);
                    userChoiceCounter = Math.Round(userChoiceCounter - processingNumberChangeValue, 2);

                    //The user's chosen number was found 
                    if (i == userEnterNum)
                    {
                        newNumber =  userChoiceCounter + 0.05;
                        //A valid number provided
                        newNumber = Math.Round(newNumber, 3);
                    }
                }
                return newNumber;
            }
            else
            {
                return newNumber;
            }

        }

        /// <summary>
        /// When the selected images is set for editing: convert the number from existing dynamic props to the expected slider number
        /// </summary>
        /// <param name="imageProcessingNum"></param>
        /// <returns></returns>
        private double ConvertFromImageProcessingBlackAndWhiteNumber(double imageProcessingNum)
        {
            //Logic: The selected number can be converted into another number by how it changes the increments of the slider
            double imageProcessingChangeValue = .1;
            const double leftRange = -1;
            const double rightRange = 1;

            //Handle the 2 edge cases first
            double newNumber = imageProcessingNum; //Set the default for the starting number

            if (imageProcessingNum == rightRange)
            {
                return rightRange - 0.05;
            }
            else if (imageProcessingNum == leftRange)
            {
                newNumber = 0;
                return newNumber + 0.05;
            }

            bool userEnterNumIsInRange = leftRange <= imageProcessingNum && imageProcessingNum <= rightRange;
            if (userEnterNumIsInRange)
            {
                double userChoiceCounter = 1;
                // This inverts the slider mapping. Stored values are stepped by 0.05 while the
                // slider counter drops by 0.1, and a match gives counter + 0.1.
                for (double i = 1; i >= leftRange; i = i - 0.05)
                {
                    //The range is tricky because doubles: we need to round each 
                    i = Math.Round(i, 2);
                    userChoiceCounter = Math.Round(userChoiceCounter - imageProcessingChangeValue, 2);

                    //The user's chosen number was found 
                    if (i == imageProcessingNum)
                    {
                        newNumber = userChoiceCounter + 0.1;
                    }
                }
                return newNumber;
            }
            else
            {
                return newNumber;
            }

        }
        #endregion


        #region Edit Button Functions
        private void ResetEdits()
        {
            if (!ImageEntResult.ContainsDoublePropertyKey("BrightnessFactor"))
            {
                // Each setter here runs its own transform, so this path does three redraws.
                Brightness = 0;
                Contrast = 0;
                BlackAndWhite = 0;
            }
            else
            {
                // Restoring through the fields avoids three setter transforms. The parameters are
                // then recomputed and one mode interaction redraws the preview.
                _brightness = _cachedBrightness;
                _contrast = _cachedContrast;
                _blackAndWhite = _cachedBlackAndWhiteThresh;

                ImageProcessParameters.BrightnessThreshold = ConvertToImageProcessingBrightnessOrContrastNumber(_brightness);
                ImageProcessParameters.ContrastThreshold = ConvertToImageProcessingBrightnessOrContrastNumber(_contrast);
                ImageProcessParameters.BlackWhiteThreshold = ConvertToImageProcessingBlackAndWhiteNumber(_blackAndWhite);

                RaisePropertyChanged(nameof(Brightness));
                RaisePropertyChanged(nameof(Contrast));
                RaisePropertyChanged(nameof(BlackAndWhite));

                if (_monochromizationMode == MonochromizationMode.MatrixDiscovery)
                {
                    SimpleModeInteraction();
                }
                else if (_monochromizationMode == MonochromizationMode.Threshold)
                {
                    PhotoModeInteraction();
                }
            }
        }
        #endregion

        #region Set Dynamic Entities
        #region Dynamic Entities
        private void SetDynamicEntities(ImageEntity imageEntity)
        {
            imageEntity.SetSelectedAlgoForImage(_monochromizationMode);
            imageEntity.SetBrightnessFactor(ImageProcessParameters.BrightnessThreshold);
            imageEntity.SetContrastFactor(ImageProcessParameters.ContrastThreshold);
            imageEntity.SetBinaryThresholdFactor(ImageProcessParameters.BlackWhiteThreshold);
        }
        #endregion
        #endregion

        private BitmapImage GetBitmapImageFromMemoryStream(MemoryStream stream, EntityBase targetEntity)
        {
            var bitmapImage = new BitmapImage();

            try
            {
                // Check the image dimensions.
                var img = System.Drawing.Image.FromStream(stream);
                // Only an image with both sides zero returns an empty, uninitialized BitmapImage.
                if (img.Size.Width == 0)
                {
                    if (img.Size.Height == 0)
                    {
                        return bitmapImage;
                    }
                }

                Exception? decodeFailedException = null;
                Exception? downloadFailedException = null;

                // Image.FromStream has already read the stream, so it is rewound before
                // BitmapImage reads it.
                stream.Seek(0, SeekOrigin.Begin);

                bitmapImage.BeginInit();
                bitmapImage.CacheOption = BitmapCacheOption.None;

                if (img.Height > 0 && img.Width > 0)
                    bitmapImage.CacheOption = BitmapCacheOption.OnLoad;


                bitmapImage.CreateOptions = BitmapCreateOptions.None;
                bitmapImage.StreamSource = stream;

                // In Designer, the reference size is 300 dpi of labels
                double labelDpi = 300;
                // SubLabelWidth is multiplied by 300 dpi to get a height in pixels; taller images
                // are downscaled when decoded.
                double refSubLabelHeights = targetEntity.ParentRegion.PageProperties.SubLabelWidth * labelDpi;
                if (img.Height > refSubLabelHeights)
                {
                    bitmapImage.DecodePixelHeight = Convert.ToInt32(refSubLabelHeights);
                }

                bitmapImage.DecodeFailed += (_ignoreSender, e) => decodeFailedException = e.ErrorException;
                bitmapImage.DownloadFailed += (_ignoreSender, e) => downloadFailedException = e.ErrorException;

                // The decode and download failure handlers record exceptions during EndInit, and
                // these are rethrown below.
                bitmapImage.EndInit();

                if (decodeFailedException != null)
                {
                    throw decodeFailedException;
                }

                if (downloadFailedException != null)
                {
                    throw downloadFailedException;
                }

                // Freezing lets the bitmap be used from other threads and makes it unmodifiable.
                bitmapImage.Freeze();
            }
            catch (Exception ex)
            {
                _logger.Error($"In GetBitmapImageFromMemoryStream(), exception: {ex}");
                throw;
            }

            return bitmapImage;
        }
    }
}
