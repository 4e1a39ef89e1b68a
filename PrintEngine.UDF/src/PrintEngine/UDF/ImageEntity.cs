using ImageProcessing;
using PrintEngine.Common.Framework;
using PrintEngine.Common;
using PrintEngine.Common.Framework.Extensions;
using PrintEngine.Logging;
using PrintEngine.UDF.Entities;
using PrintEngine.UDF.Extensions;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Serialization;

namespace PrintEngine.UDF
{
    /// <summary>
    /// This class encapsulates logic, for an image, which is contained in a UDF design.
    /// </summary>
    [Serializable]
    public class ImageEntity : EntityWithDynamicProperties, IImageStorageReferences, IDataBoundEntity
    {
        #region Private Data Items
        /// <summary>
        /// Constant containing the value of the Exif Tag Orientation ID.
        /// </summary>
        private const int EXIF_ORIENTATION_ID = 274;

        /// <summary>
        /// Not serialize. This caches mono images.
        /// </summary>
        [NonSerialized]
        private MonoImageCache<BitmapSource> m_monoClass;

        /// <summary>
        /// Not serialize. This is the image cache.
        /// </summary>
        [NonSerialized]
        private BitmapImage m_imageData = null;

        /// <summary>
        /// Not Serialize. This is the flag indicating whether or not to reload image.
        /// </summary>
        [NonSerialized]
        private bool m_requireImageReload = true;

        /// <summary>
        /// The private bool indicating whether or not the image data is loaded
        /// </summary>
        [NonSerialized]
        private bool m_isLoaded;

        private SizingType m_sizeType = SizingType.AllowSizing;

        /// <summary>
        /// The private string that contains the file path
        /// </summary>
        private string m_filePath = String.Empty;

        /// <summary>
        /// The private hash code.
        /// </summary>
        private string m_imageHashCode;

        /// <summary>
        /// The private value indicating whether or not to monochromize the image.
        /// </summary>
        private bool m_monochormizeImage = true;

        /// <summary>
        /// The private double to the original image width.
        /// </summary>
        private double m_originalBitmapWidth = 0;

        /// <summary>
        /// The private double to the original image height
        /// </summary>
        private double m_originalBitmapHeight = 0;

        /// <summary>
        /// The backing memory stream.
        /// </summary>
        private MemoryStream m_imageDataStreamFromStorage;

        /// <summary>
        /// The unique value.
        /// </summary>
        private bool _isUnique;

        #endregion

        #region Con / Dec

        /// <summary>
        /// Constructs a default ImageEntity
        /// </summary>
        public ImageEntity()
        {
            m_typeId = new Guid("006A4243-C44E-47d3-86E4-690ADD99A87E");
            m_shapeTypeId = new Guid("006A4243-C44E-47d3-86E4-690ADD99A87E");
            m_backColor = System.Windows.Media.Colors.White;
            DataSchemeId = Guid.Empty;
            DataColumn = -1;
            DataRow = -1;
            ColumnFormatIndex = -1;
            m_monoClass = new MonoImageCache<System.Windows.Media.Imaging.BitmapSource>();
        }

        /// <summary>
        /// Binary deserialization does not run the constructor, so the type id is restored here.
        /// </summary>
        [OnDeserialized]
        private void OnDeserializedMethod(StreamingContext context)
        {
            m_typeId = new Guid("006A4243-C44E-47d3-86E4-690ADD99A87E");
            m_monoClass = new MonoImageCache<BitmapSource>();
        }

        #endregion

        #region Props

        /// <summary>
        /// Gets or sets the type of sizing allowed for this image.
        /// </summary>
        public SizingType SizeType
        {
            get
            {
                lock (m_lockObj)
                    return this.m_sizeType;
            }

            set
            {
                lock (m_lockObj)
                {
                    if (value != this.m_sizeType)
                    {
                        this.m_sizeType = value;
                        // KeepOriginalSize snaps the frame to the picture's natural size in inches
                        // (pixels divided by DPI); AllowSizing instead shrinks the current frame
                        // to keep the picture's aspect ratio.
                        if (this.m_sizeType == SizingType.KeepOriginalSize)
                        {
                            m_height = m_originalBitmapHeight;
                            m_width = m_originalBitmapWidth;
                        }
                        else if (this.m_sizeType == SizingType.AllowSizing)
                        {
                            SetBoundsToFitImage();
                        }
                        this.NotifyPropertyChanged("SizeType");
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the file path to the image on the parent machine. Note that this can be
        /// set to a relative path when the design is serialized out to a file.
        /// </summary>
        public string FilePath
        {
            get
            {
                lock (m_lockObj)
                    return m_filePath;
            }

            set
            {
                m_filePath = value;
            }
        }

        /// <summary>
        /// Gets or sets the mono class.
        /// </summary>
        public MonoImageCache<BitmapSource> MonoClass
        {
            get
            {
                lock (m_lockObj)
                    return m_monoClass;
            }

            set
            {
                lock (m_lockObj)
                {
                    if (value != m_monoClass)
                    {
                        m_monoClass = value;
                        this.NotifyPropertyChanged("MonoClass");
                    }
                }
            }
        }

        /// <summary>
        /// Gets wheter or not to monochromize the image.
        /// </summary>
        public bool MonochormizeImage
        {
            get
            {
                lock (m_lockObj)
                    return m_monochormizeImage;
            }

            set
            {
                lock (m_lockObj)
                {
                    if (value != m_monochormizeImage)
                    {
                        m_monochormizeImage = value;
                        this.NotifyPropertyChanged("MonochormizeImage");
                    }
                }
            }
        }

        /// <summary>
        /// Gets the original image width.
        /// </summary>
        public double OriginalBitmapWidth
        {
            get
            {
                lock (m_lockObj)
                    return m_originalBitmapWidth;
            }
        }

        /// <summary>
        /// Gets the original image height.
        /// </summary>
        public double OriginalBitmapHeight
        {
            get
            {
                lock (m_lockObj)
                    return m_originalBitmapHeight;
            }
        }

        /// <summary>
        /// Gets a flag indicating whether or not the image has data loaded in it.
        /// This flag does not take in account the file path to the image.
        /// </summary>
        public bool IsLoaded
        {
            get
            {
                lock (m_lockObj)
                    return m_isLoaded;
            }
        }

        #endregion

        #region Private Props

        /// <summary>
        /// Gets or sets the image that is encapsulated by this entity.
        /// </summary>
        private MemoryStream ImageDataStreamFromStorage
        {
            get
            {
                if (m_imageHashCode != null)
                {
                    // Without an owning design there is nowhere to fetch the stream from, so
                    // reading fails unless a stream is already held locally.
                    if ((ParentRegion == null || ParentRegion.OwnerDesign == null) && m_imageDataStreamFromStorage == null)
                        throw new System.InvalidOperationException("Parent regions must have value.");

                    //Only pull from the design the first time.
                    if (m_imageDataStreamFromStorage == null)
                        m_imageDataStreamFromStorage = this.ParentRegion.OwnerDesign.GetImageStream(this.m_imageHashCode);

                    return m_imageDataStreamFromStorage;
                }

                return null;
            }
            set
            {
                if (value != null)
                {
                    string originalHash = m_imageHashCode;
                    // The hash is the Base64 text of an MD5 digest of the stream, and it is the
                    // key the owning design stores the image under.
                    this.m_imageHashCode = GetMd5Hash(value);
                    // When the entity already had a hash, that hash is kept even if the new stream
                    // hashes differently, so existing references in the design keep pointing at
                    // the same stored image.
                    if (originalHash != null && originalHash != m_imageHashCode)
                    {
                        m_imageHashCode = originalHash; //Do not reset.
                    }
                    // Without an owning design, the stream is held locally; the ParentRegion
                    // setter later pushes it into the design through this same setter.
                    if (ParentRegion != null && ParentRegion.OwnerDesign != null)
                    {
                        bool existsInMap = ParentRegion.OwnerDesign.HasImage(m_imageHashCode);
                        // Identical image data gives an identical hash, so a second entity with
                        // the same picture reuses the stored copy instead of adding a duplicate.
                        if (!existsInMap)
                        {
                            ParentRegion.OwnerDesign.AddImage(m_imageHashCode, value);
                            m_imageDataStreamFromStorage = value;
                        }
                        // After storing, the decoded image is taken from the design and the local
                        // stream is dropped, so the design is the single owner of the bytes from
                        // here on.
                        m_imageData = ParentRegion.OwnerDesign.GetBitmapImage(m_imageHashCode);
                        m_imageDataStreamFromStorage = null;
                    }
                    else
                    {
                        m_imageDataStreamFromStorage = value;
                    }
                }
                else
                {
                    // A null stream unlinks the entity from any stored image; the design's copy is
                    // left in place.
                    this.m_imageHashCode = null;
                    m_imageDataStreamFromStorage = null;
                }
            }
        }

        #endregion

        #region IImageStorageReferences

        /// <summary>
        /// Gets or sets the parent region.
        /// </summary>
        public override Region ParentRegion
        {
            get
            {
                return base.ParentRegion;
            }
            set
            {
                base.ParentRegion = value;
                // A stream loaded before the entity joined a region is moved into the new design's
                // image store here, so the local copy is released once the design owns it.
                if (ParentRegion != null && m_imageDataStreamFromStorage != null)
                {
                    ImageDataStreamFromStorage = m_imageDataStreamFromStorage;
                    m_imageDataStreamFromStorage = null;
                }
            }
        }

        #endregion

        #region Public Conv Props

        /// <summary>
        /// Gets the image that is encapsulated by this entity.
        /// </summary>
        [XmlIgnore]
        public MemoryStream ImageDataStream
        {
            get
            {
                lock (m_lockObj)
                    return ImageDataStreamFromStorage;
            }
        }

        [XmlIgnore]
        public bool IsEmpty
        {
            get
            {
                if (!ParentRegion.OwnerDesign.ContainsNonEmptyStream(this.m_imageHashCode))
                    return true;
                return false;
            }
        }

        #endregion

        #region Public Methods

        protected override void CopyFields(EntityBase destination)
        {
            base.CopyFields(destination);
            ImageEntity imageEntityDestination = destination as ImageEntity;
            if (imageEntityDestination != null)
            {
                // Setting SizeType through the property may resize the copy's frame using its
                // current natural size.
                imageEntityDestination.SizeType = SizeType;
                imageEntityDestination.m_filePath = (string)this.m_filePath.Clone();
                imageEntityDestination.MonochormizeImage = MonochormizeImage;
                imageEntityDestination.m_originalBitmapWidth = OriginalBitmapWidth;
                imageEntityDestination.m_originalBitmapHeight = OriginalBitmapHeight;
                imageEntityDestination.m_isLoaded = m_isLoaded;
                imageEntityDestination.m_imageHashCode = m_imageHashCode;
                // Reading through the property may fetch the stream from the design, so the copy
                // holds the data even outside a region.
                imageEntityDestination.m_imageDataStreamFromStorage = ImageDataStreamFromStorage;
                // The black and white cache is shared between the original and the copy, not
                // duplicated.
                imageEntityDestination.m_monoClass = m_monoClass;
                imageEntityDestination._isUnique = _isUnique;

                if (IsDataBound)
                {
                    imageEntityDestination.DataSchemeId = DataSchemeId;
                    imageEntityDestination.DataColumn = DataColumn;
                    imageEntityDestination.DataRow = DataRow;
                    imageEntityDestination.ColumnFormatIndex = ColumnFormatIndex;
                }
            }
        }

        /// <summary>
        /// Clones this instance.
        /// </summary>
        /// <returns>New cloned instance.</returns>
        public override EntityBase Clone()
        {
            lock (m_lockObj)
            {
                ImageEntity newImageEntity = new ImageEntity();
                this.CopyFields(newImageEntity);
                return newImageEntity;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Clears out the contents in this entity.
        /// </summary>
        public void Clear()
        {
            m_imageHashCode = null;
            m_imageDataStreamFromStorage = null;
            m_imageData = null;
            m_requireImageReload = true;
            m_filePath = String.Empty;
            m_originalBitmapWidth = 0;
            m_originalBitmapHeight = 0;
            m_isLoaded = false;
            m_monoClass.Clear();
        }

        /// <summary>
        /// Loads an image into this entity.  This method also sets the metadata,
        /// dimensions, and resolution automatically.
        /// </summary>
        /// <param name="image">The image to load</param>
        /// <param name="path">The path to the image on disk</param>
        public void Load(BitmapImage image, string path)
        {
            lock (m_lockObj)
            {
                if (image == null)
                {
                    throw new ArgumentNullException("image");
                }

                // Natural size is pixels over DPI; for example 600 pixels at 300 DPI gives 2.0.
                m_originalBitmapHeight = image.PixelHeight / image.DpiY;
                m_originalBitmapWidth = image.PixelWidth / image.DpiX;
                m_filePath = path;
                this.LoadInDataStream(image);
                m_requireImageReload = true;
                m_isLoaded = true;
            }
        }

        /// <summary>
        /// Loads and image into this entity, and sets up file path.
        /// </summary>
        /// <param name="imageData">The image byte array.</param>
        /// <param name="path">The file path to the original image.</param>
        /// <param name="isMetafile">True of the image is a metafile. If this is false, it assumes it can be loaded as an image.</param>
        public void Load(byte[] imageData, string path, bool isMetafile)
        {
            lock (m_lockObj)
            {
                if (imageData == null)
                    throw new ArgumentNullException("imageData");

                /* Validate incoming image data (SVG, WMF, PNG, etc) */
                BitmapImage bm = ValidateImageData(imageData, isMetafile);

                // Check resolution
                if (bm != null)
                {
                    // A decoder that reports zero DPI would make the size divisions below divide
                    // by zero, so the data is retried through the metafile path, which re-encodes
                    // it as PNG.
                    if (bm.DpiX == 0 || bm.DpiY == 0)
                    {
                        isMetafile = true;
                        bm = ValidateImageData(imageData, isMetafile);
                    }

                    m_originalBitmapHeight = bm.PixelHeight / bm.DpiY;
                    m_originalBitmapWidth = bm.PixelWidth / bm.DpiX;
                    // The validation bitmap was only needed for its size, so its stream is
                    // released before the real load.
                    bm.StreamSource.Close();
                    bm.StreamSource.Dispose();
                }

                /* Save file path */
                m_filePath = path;

                if (imageData.Length >= 0)
                {
                    // Metafiles are stored as PNG; other formats are stored as given after
                    // orientation correction.
                    if (isMetafile)
                        LoadMetafile(imageData);
                    else
                        LoadInDataStream(imageData);

                    m_requireImageReload = true;
                    m_isLoaded = true;
                }
            }
        }

        /// <summary>
        /// Clearing the hash first lets the setter compute a fresh hash for this stream instead of
        /// keeping the old one.
        /// </summary>
        public void Load(MemoryStream memoryStream)
        {
            m_imageHashCode = null;
            ImageDataStreamFromStorage = memoryStream;
        }

        /// <summary>
        /// Method that validates incoming image data (SVG, WMF, PNG, etc)
        /// </summary>
        /// <param name="imageData"></param>
        /// <param name="isMetafile"></param>
        /// <returns></returns>
        public static BitmapImage ValidateImageData(byte[] imageData, bool isMetafile)
        {
            if (imageData == null)
                throw new ArgumentNullException("imageData");

            BitmapImage bm = null;

            if (imageData.Length > 0)
            {
                /* Load stream of byte array into MemoryStream that will accommodate BitmapImage */
                using (MemoryStream ms = new MemoryStream())
                {

                    /* write contents of image data array INTO memory stream */
                    if (isMetafile)
                        MetafileToPng(imageData, ms);
                    else
                        ms.Write(imageData, 0, imageData.Length);

                    /* place cursor at start of memory stream */
                    ms.Seek(0, System.IO.SeekOrigin.Begin);

                    /* Create a bitmap image from our memory stream... this will 
                       throw an exception if the bitmap image is NOT valid because
                       some images may not represent resolution correctly and throw
                       scaling off.  */
                    bm = new BitmapImage();

                    /* manage lifetime of bitmap construction */
                    bm.BeginInit();
                    bm.StreamSource = ms;
                    // With no caching the decoder reads the stream during EndInit, which is why
                    // any decode error surfaces before the using block disposes the stream.
                    bm.CacheOption = BitmapCacheOption.None;
                    bm.CreateOptions = BitmapCreateOptions.None;
                    bm.DecodeFailed += delegate (object sender, ExceptionEventArgs eArgs)
                    {
                        /* If an exception occurred, we will rethrow... this is so that the
                         * parent catch can be aware of the exception and inform the user.  */
                        throw eArgs.ErrorException;
                    };
                    bm.EndInit();

                    /* freeze the bitmap, so it can be passed outside of this thread */
                    bm.Freeze();
                }
            }
            return bm;
        }
        #endregion

        #region Protected Methods

        /// <summary>
        /// This method resets X and Y coordinate of the image to fit
        /// the bitmap without having to resize the bounds.
        /// </summary>
        public void SetBoundsToFitImage()
        {
            double newWidth;
            double newHeight;
            double newTop = this.Position.Y;
            double newLeft = this.Position.X;

            // A zero natural size means the dimensions are unknown, so the frame is left as it is.
            if (OriginalBitmapHeight == 0 || OriginalBitmapWidth == 0) //Metafile
            {
                newWidth = this.Width;
                newHeight = this.Height;
            }
            else if (this.Width * this.OriginalBitmapHeight / this.OriginalBitmapWidth < this.Height)
            {
                newHeight = this.Width * this.OriginalBitmapHeight / this.OriginalBitmapWidth;
                newWidth = this.Width;
                newTop = newTop + (this.Height - newHeight) / 2;
            }
            else
            {
                newWidth = this.Height * this.OriginalBitmapWidth / this.OriginalBitmapHeight;
                newHeight = this.Height;
                newLeft = newLeft + (this.Width - newWidth) / 2;
            }

            Width = newWidth;
            Height = newHeight;
            Position = new System.Windows.Point(newLeft, newTop);
        }

        /// <summary>
        /// Resizes the contents in the specified dimensions.
        /// </summary>
        /// <param name="horizontalFactor">The horizontal resizing factor.</param>
        /// <param name="verticalFactor">The vertical resizing factor.</param>
        public override void Resize(double horizontalFactor, double verticalFactor)
        {
            base.Resize(horizontalFactor, verticalFactor);
        }

        /// <summary>
        /// Creates a BitmapImage from the image contained in the entity. 
        /// This involves reading the stream.
        /// </summary>
        /// <returns>The contained image after being read from the stream.</returns>
        public BitmapImage GetBitmapImage()
		{
            if (!ParentRegion.OwnerDesign.ContainsNonEmptyStream(this.m_imageHashCode))
            {
                return null;
            }
            // checks monochromized
            if (ContainsStringPropertyKey("SelectedMonochromizationMode"))
            {
                if (m_imageData == null)
                {
                    m_imageData = ParentRegion.OwnerDesign.GetBitmapImage(this.m_imageHashCode);
                }

                if (GetStringProperty("SelectedMonochromizationMode") != MonochromizationMode.None.ToString())
                {
                    var BitmapSource = GetMonochromizedImage();
                    BitmapSource.Freeze();
                    return BitmapSource.ConvertBitmapSourceToBitmapImage();
                }
            }
            /* Check if we have a cached image... Optimization here! */
            if (m_imageData != null && !m_requireImageReload)
            {
                return m_imageData;
            }
            /* Read image from stream */
            m_imageData = ParentRegion.OwnerDesign.GetBitmapImage(this.m_imageHashCode);

            /* Load bitmap image and new bitmap metrics from stream */
            if (m_imageData != null)
            {
                // Reading the image also refreshes the natural size, and listeners are told the
                // size may have changed.
                m_originalBitmapHeight = m_imageData.PixelHeight / m_imageData.DpiY;
                m_originalBitmapWidth = m_imageData.PixelWidth / m_imageData.DpiX;
                NotifyPropertyChanged("Height");
                NotifyPropertyChanged("Width");
                m_requireImageReload = false;
            }

            /* Return cached image */
            return m_imageData;
        }

        /// <summary>
        /// Creates a BitmapImage from the image contained in the entity in its original state.
        /// This involves reading the stream.
        /// </summary>
        /// <returns>The contained image after being read from the stream.</returns>
        public System.Windows.Media.Imaging.BitmapImage GetOriginalBitmapImage()
        {
            if (!ParentRegion.OwnerDesign.ContainsNonEmptyStream(this.m_imageHashCode))
                return null;

            /* Check if we have a cached image... Optimization here! */
            if (m_imageData != null && !m_requireImageReload)
                return m_imageData;

            /* Read image from stream */
            m_imageData = ParentRegion.OwnerDesign.GetBitmapImage(this.m_imageHashCode);


            /* Load bitmap image and new bitmap metrics from stream */
            if (m_imageData != null)
            {
                m_originalBitmapHeight = m_imageData.PixelHeight / m_imageData.DpiY;
                m_originalBitmapWidth = m_imageData.PixelWidth / m_imageData.DpiX;
                NotifyPropertyChanged("Height");
                NotifyPropertyChanged("Width");
                m_requireImageReload = false;
            }

            /* Return cached image */
            return m_imageData;
        }

        /// <summary>
        /// Gets the monochromized image from getting the original image.
        /// </summary>
        /// <returns>A monochromized image.</returns>
        public BitmapSource GetMonochromizedImage()
        {
            try
            {
                // Makes sure the colour image is loaded before it is used as the conversion
                // source.
                if (m_requireImageReload)
                    GetOriginalBitmapImage();
                // The cache key joins mode, brightness, contrast, threshold and image hash, so any
                // change to one of them produces a new black and white image rather than a stale
                // one.
                string key = GetStringProperty("SelectedMonochromizationMode").ToString() + " "
                    + GetDoubleProperty("BrightnessFactor").ToString() + " "
                    + GetDoubleProperty("ContrastFactor").ToString() + " "
                    + GetDoubleProperty("BinaryThresholdFactor").ToString() + " "
                    + m_imageHashCode;

                // A missing cache is recreated here; the result of this call is then computed but
                // not looked up.
                if (MonoClass == null)
                    MonoClass = new MonoImageCache<BitmapSource>();
                else if (MonoClass.HasImage(key))
                    return MonoClass.GetImage(key);

                return ExecuteMonochromization(m_imageData, true);
            }
            catch (Exception e)
            {
                // On any failure the colour image is returned so the picture still shows.
                ProxyLogger.Instance.ErrorFormat("An error occurred when monochromizing a graphic.", e);
            }
            return m_imageData;
        }

        public BitmapImage GetRotatedImage()
        {
            // With no rotation the ordinary image path is used, including black and white
            // conversion.
            if (Rotation == 0)
                return GetBitmapImage();
            else if (ImageDataStreamFromStorage == null || ImageDataStreamFromStorage.Length <= 0)
                return null;

            using (MemoryStream ms = new MemoryStream())
            {
                using (System.Drawing.Bitmap originalBitmap = new System.Drawing.Bitmap(ImageDataStreamFromStorage))
                {
                    RotateTransform rotateTransform = new RotateTransform(Rotation);
                    // The output canvas is the bounding box of the rotated picture, so corners are
                    // not cut off; for example a 100 by 50 picture at 90 degrees needs a 50 by 100
                    // canvas.
                    Rect rotatedBounds = rotateTransform.TransformBounds(new Rect(0, 0, originalBitmap.Width, originalBitmap.Height));
                    using (System.Drawing.Bitmap rotatedBitMap = new System.Drawing.Bitmap((int)rotatedBounds.Width, (int)rotatedBounds.Height))
                    {
                        using (System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(rotatedBitMap))
                        {
                            graphics.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.Half;
                            graphics.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighSpeed;
                            graphics.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceCopy;
                            // Do the actual rotation by moving the image into place and rotating it
                            graphics.TranslateTransform((float)rotatedBounds.Width / 2, (float)rotatedBounds.Height / 2);
                            graphics.RotateTransform((float)Rotation);
                            graphics.TranslateTransform(-originalBitmap.Width / 2f, -originalBitmap.Height / 2f);

                            // Draw the image onto the graphic
                            graphics.DrawImage(originalBitmap, new System.Drawing.Rectangle(System.Drawing.Point.Empty, originalBitmap.Size));
                        }
                        rotatedBitMap.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                    }
                }

                BitmapImage bitmapImage = new BitmapImage();

                ms.Seek(0, System.IO.SeekOrigin.Begin);
                bitmapImage.BeginInit();
                bitmapImage.StreamSource = ms;
                // OnLoad decodes everything before the using block closes the stream.
                bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapImage.CreateOptions = System.Windows.Media.Imaging.BitmapCreateOptions.PreservePixelFormat;
                bitmapImage.EndInit();
                bitmapImage.Freeze();
                return bitmapImage;
            }
        }

        /// <summary>
        /// Determines whether the specified file path represents a valid image file.
        /// </summary>
        /// <param name="filePath">The path of the file to validate.</param>
        /// <returns>True of the image extension equals a valid image file type, false otherwise.</returns>
        public static bool IsValidFile(string filePath)
        {
            bool isValidFile = false;

            // Matching ignores case, so ".PNG" is accepted as well as ".png".
            string extension = Path.GetExtension(filePath);

            if (String.Compare(extension, ".bmp", StringComparison.CurrentCultureIgnoreCase) == 0)
                isValidFile = true;
            if (String.Compare(extension, ".jpg", StringComparison.CurrentCultureIgnoreCase) == 0)
                isValidFile = true;
            if (String.Compare(extension, ".wmf", StringComparison.CurrentCultureIgnoreCase) == 0)
                isValidFile = true;
            if (String.Compare(extension, ".png", StringComparison.CurrentCultureIgnoreCase) == 0)
                isValidFile = true;
            if (String.Compare(extension, ".jpeg", StringComparison.CurrentCultureIgnoreCase) == 0)
                isValidFile = true;
            if (String.Compare(extension, ".gif", StringComparison.CurrentCultureIgnoreCase) == 0)
                isValidFile = true;
            if (String.Compare(extension, ".emf", StringComparison.CurrentCultureIgnoreCase) == 0)
                isValidFile = true;
            if (String.Compare(extension, ".xaml", StringComparison.CurrentCultureIgnoreCase) == 0)
                isValidFile = true;
            if (String.Compare(extension, ".svg", StringComparison.CurrentCultureIgnoreCase) == 0)
                isValidFile = true;

            return isValidFile;
        }

        public override bool IsTemplateEntityWithDefaultValue()
        {
            ImageEntity imageEntity = TemplatePrototype as ImageEntity;
            if (imageEntity != null)
                return imageEntity.FilePath == FilePath;
            else
                return false;
        }

        public BitmapSource ExecuteMonochromization(BitmapSource img, bool cacheOutput)
        {
            Bitmap bitmap = img.ConvertBitmapSourceToBitmap();

            System.Drawing.Size imageSize = bitmap.Size;

            Rectangle rectangle = new Rectangle(0, 0, bitmap.Width, bitmap.Height);

            // Pixels are locked as 32 bit ARGB, four bytes each, which matches the Bgra32 layout
            // used to build the output below.
            BitmapData bitmapData = bitmap.LockBits(rectangle, ImageLockMode.ReadWrite, System.Drawing.Imaging.PixelFormat.Format32bppArgb);

            int bufferSize = Math.Abs(bitmapData.Stride) * bitmap.Height;
            byte[] rgbValues = new byte[bufferSize];
            System.Runtime.InteropServices.Marshal.Copy(bitmapData.Scan0, rgbValues, 0, bufferSize);
            bitmap.UnlockBits(bitmapData);
            bitmap.Dispose();

            Monochromizer monochromizer = new Monochromizer();

            MonochromizationMode selectedMode = (MonochromizationMode)Enum.Parse(typeof(MonochromizationMode), GetStringProperty("SelectedMonochromizationMode"));

            ImageProcessParameters parameters = new ImageProcessParameters();            
            parameters.BrightnessThreshold = GetDoubleProperty("BrightnessFactor");
            parameters.ContrastThreshold = GetDoubleProperty("ContrastFactor");
            parameters.BlackWhiteThreshold = GetDoubleProperty("BinaryThresholdFactor");
            byte[] outputImage = monochromizer.GetMonochromizedImage(selectedMode, rgbValues, imageSize.Width, imageSize.Height, parameters);                

            System.Windows.Media.PixelFormat format = System.Windows.Media.PixelFormats.Bgra32;
            // Stride is bytes per row rounded up to whole bytes; for a 100 pixel row at 32 bits
            // per pixel it is 400.
            int stride = (imageSize.Width * format.BitsPerPixel + 7) / 8;

            var monochromizedImage = BitmapSource.Create(imageSize.Width, imageSize.Height, img.DpiX, img.DpiY,
                                         format, null, outputImage, stride);

            if (cacheOutput)
            {
                string key = ImageEntityExtensions.GetSelectedAlgoForImage(this).ToString() +
                            " " +
                            ImageEntityExtensions.GetBrightnessFactor(this).ToString() +
                            " " +
                            ImageEntityExtensions.GetContrastFactor(this).ToString() +
                            " " +
                            ImageEntityExtensions.GetBinaryThresholdFactor(this).ToString() +
                            " " +
                            m_imageHashCode;

                // Images produced with mode None are not cached.
                if (selectedMode != MonochromizationMode.None)
                {
                    MonoClass.AddImage(key, monochromizedImage);
                }
            }

            return monochromizedImage;
        }

        /// <summary>
        /// Converts with fixed settings independent of this entity's properties and returns a one
        /// bit BMP stream; the stream is left positioned at its end.
        /// </summary>
        public MemoryStream MonochromizationToStream(BitmapSource img)
        {
            MemoryStream outputImageStream = new MemoryStream();
            Bitmap bitmap = img.ConvertBitmapSourceToBitmap();

            System.Drawing.Size imageSize = bitmap.Size;

            Rectangle rectangle = new Rectangle(0, 0, bitmap.Width, bitmap.Height);

            BitmapData bitmapData = bitmap.LockBits(rectangle, ImageLockMode.ReadWrite, System.Drawing.Imaging.PixelFormat.Format32bppArgb);

            int bufferSize = Math.Abs(bitmapData.Stride) * bitmap.Height;
            byte[] rgbValues = new byte[bufferSize];
            System.Runtime.InteropServices.Marshal.Copy(bitmapData.Scan0, rgbValues, 0, bufferSize);
            bitmap.UnlockBits(bitmapData);
            bitmap.Dispose();

            Monochromizer monochromizer = new Monochromizer();

            MonochromizationMode selectedMode = MonochromizationMode.LumThreshold;

            ImageProcessParameters parameters = new ImageProcessParameters
            {
                BrightnessThreshold = 1,
                ContrastThreshold = 1,
                BlackWhiteThreshold = 0.5
            };
            byte[] outputImage = monochromizer.GetMonochromizedImage(selectedMode, rgbValues, imageSize.Width, imageSize.Height, parameters);

            System.Windows.Media.PixelFormat format = System.Windows.Media.PixelFormats.Bgra32;
            int stride = (imageSize.Width * format.BitsPerPixel + 7) / 8;

            var monochromizedImageSource = BitmapSource.Create(imageSize.Width, imageSize.Height, img.DpiX, img.DpiY,
                                         format, null, outputImage, stride);

            //Convert the mono image to a binary image.
            var converted = new System.Windows.Media.Imaging.FormatConvertedBitmap();
            converted.BeginInit();
            converted.Source = monochromizedImageSource;
            converted.DestinationFormat = PixelFormats.BlackWhite;
            converted.DestinationPalette = BitmapPalettes.BlackAndWhite;
            // Pixels whose alpha falls below this threshold are treated as transparent when
            // reducing to one bit.
            converted.AlphaThreshold = 100;
            converted.EndInit();

            BitmapEncoder bitmapEncoder = new BmpBitmapEncoder();
            bitmapEncoder.Frames.Add(BitmapFrame.Create(converted));
            bitmapEncoder.Save(outputImageStream);
            return outputImageStream;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Metafiles are stored as PNG so the design holds a raster image.
        /// </summary>
        private void LoadMetafile(byte[] metafileData)
        {
            m_imageHashCode = null;
            MemoryStream ms = new MemoryStream();
            ImageEntity.MetafileToPng(metafileData, ms);
            ImageDataStreamFromStorage = ms;
        }

        /// <summary>
        /// This method checks the EXIF data for the rotation tag and rotates it accordingly.
        /// </summary>
        /// <param name="imageData">The byte array representing the image.</param>
        private void LoadInDataStream(byte[] imageData)
        {
            m_imageHashCode = null;
            // Orientation is applied to the pixels before hashing, so the stored image is upright
            // and its hash reflects the straightened data.
            imageData = RotateOrFlipImage(imageData);
            ImageDataStreamFromStorage = new MemoryStream(imageData);
        }

        //Sanitizes EXIF tag data
        private byte[] RotateOrFlipImage(byte[] imageData)
        {
            try
            {
                using (System.Drawing.Image img = System.Drawing.Image.FromStream(new MemoryStream(imageData)))
                if (img.PropertyIdList.Contains(EXIF_ORIENTATION_ID))
                {

                    var val = img.GetPropertyItem(EXIF_ORIENTATION_ID).Value[0];

                    switch (val)
                    {
                        case 2:
                            img.RotateFlip(RotateFlipType.RotateNoneFlipX);
                            break;
                        case 3:
                            img.RotateFlip(RotateFlipType.Rotate180FlipNone);
                            break;
                        case 4:
                            img.RotateFlip(RotateFlipType.Rotate180FlipX);
                            break;
                        case 5:
                            img.RotateFlip(RotateFlipType.Rotate90FlipX);
                            break;
                        case 6:
                            img.RotateFlip(RotateFlipType.Rotate90FlipNone);
                            break;
                        case 7:
                            img.RotateFlip(RotateFlipType.Rotate270FlipX);
                            break;
                        case 8:
                            img.RotateFlip(RotateFlipType.Rotate270FlipNone);
                            break;
                    }
                    img.RemovePropertyItem(EXIF_ORIENTATION_ID);

                    // Conversion
                    imageData = (byte[])new ImageConverter().ConvertTo(img, typeof(byte[]));
                }
            }
            catch
            {
            } //ignore any issues

            return imageData;
        }

        /// <summary>
        /// The image is re-encoded as BMP, so stored bytes differ from the source file.
        /// </summary>
        private void LoadInDataStream(BitmapImage image)
        {
            m_imageHashCode = null;
            MemoryStream memStream = new MemoryStream();

            BmpBitmapEncoder encoder = new BmpBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(image));
            encoder.Save(memStream);
            ImageDataStreamFromStorage = memStream;
        }

        private static string GetMd5Hash(Stream input)
        {
            byte[] data = MD5HashHelper.ComputeHash(input);
            return Convert.ToBase64String(data);
        }

        /// <summary>
        /// Converts a Metafile byte array to Png and writes it to the given stream.
        /// </summary>
        /// <param name="metafileData">The bytes of the metafile object.</param>
        /// <param name="pngStream">The stream that receives the Png data.</param>
        private static void MetafileToPng(byte[] metafileData, Stream pngStream)
        {
            using (MemoryStream memStream = new MemoryStream(metafileData))
            {
                using (System.Drawing.Image image = System.Drawing.Image.FromStream(memStream))
                {
                    image.Save(pngStream, ImageFormat.Png);
                }
            }

        }

        #endregion

        #region Serialization

        public override void Deserialize(UdfBinaryReader reader, UdfSerializationContext fileContext)
        {
            base.Deserialize(reader, fileContext);
            m_sizeType = (SizingType)reader.ReadInt32();
            m_filePath = reader.ReadString();
            m_monochormizeImage = reader.ReadBoolean();
            m_originalBitmapWidth = reader.ReadDouble();
            m_originalBitmapHeight = reader.ReadDouble();
            // Schema 49 and older embed the image bytes in the entity; newer files store only the
            // hash and keep the bytes in the design.
            if (fileContext.UdfSchemaVersion <= 49)
            {
                ImageDataStreamFromStorage = reader.ReadMemoryStream();
            }
            else
            {
                m_imageHashCode = reader.ReadString();
            }
            // Data binding fields exist from schema 51 and the unique flag from schema 53; older
            // files keep the constructor defaults.
            if (fileContext.UdfSchemaVersion >= 51)
            {
                DataSchemeId = reader.ReadGuid();
                DataColumn = reader.ReadInt32();
                DataRow = reader.ReadInt32();
                ColumnFormatIndex = reader.ReadInt32();
            }

            if (fileContext.UdfSchemaVersion >= 53)
            {
                IsUnique = reader.ReadBoolean();
            }
        }


        /// <summary>
        /// Always writes the newest layout, so the field order here must match the newest branches
        /// of Deserialize.
        /// </summary>
        public override void Serialize(UdfBinaryWriter writer, UdfSerializationContext fileContext)
        {
            base.Serialize(writer, fileContext);
            writer.Write((int)this.m_sizeType);
            writer.Write(this.m_filePath);
            writer.Write(this.m_monochormizeImage);
            writer.Write(this.m_originalBitmapWidth);
            writer.Write(this.m_originalBitmapHeight);
            writer.Write(m_imageHashCode);
            writer.Write(this.DataSchemeId);
            writer.Write(this.DataColumn);
            writer.Write(this.DataRow);
            writer.Write(this.ColumnFormatIndex);
            writer.Write(this.IsUnique);
        }

        #endregion

        public IEnumerable<string> GetHashes()
        {
            yield return m_imageHashCode;
        }

        #region IDataBoundEntity

        public override bool SupportsDataBinding
        {
            get { return true; }
        }

        /// <summary>
        /// An entity counts as bound only while it has a non-empty data scheme id.
        /// </summary>
        public bool IsDataBound
        {
            get { return DataSchemeId == Guid.Empty ? false : true; }
        }
        public Guid DataSchemeId { get; set; }
        public int DataColumn { get; set; }
        public int DataRow { get; set; }
        public int ColumnFormatIndex { get; set; }
        public void SetValueFromData(RichTextDocument data)
        {
        }

        public void SetValueToData()
        {
        }


        /// <summary>
        /// Format index is not reset, so it keeps its value after unbinding.
        /// </summary>
        public void Unbind()
        {
            DataSchemeId = Guid.Empty;
            DataColumn = -1;
            DataRow = -1;
        }
        #endregion

        public bool IsUnique
        {
            get
            {
                lock (m_lockObj)
                    return _isUnique;
            }

            set
            {
                lock (m_lockObj)
                {
                    if (_isUnique != value)
                    {
                        _isUnique = value;
                        NotifyPropertyChanged("IsUnique");
                    }
                }
            }
        }
    }
}
