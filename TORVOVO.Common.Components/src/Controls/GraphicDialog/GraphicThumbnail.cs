// Written for the build: one graphic of the graphics picker (GraphicControl): the graphic's file
// drawn as a square thumbnail, an SVG rasterised through SvgRuntime, any other image read as is.
using System;
using System.IO;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using SvgRuntime;

namespace TORVOVO.Common.Components.Controls.GraphicDialog
{
    public class GraphicThumbnail : ContentControl
    {
        private readonly string _imageFilePath;

        /// <param name="libraryPath">The graphics library folder that the file belongs to.</param>
        /// <param name="imageFilePath">The graphic's file.</param>
        /// <param name="subCategoryId">The subcategory the graphic is shown under, if any.</param>
        /// <param name="imageSize">The thumbnail's width and height in pixels.</param>
        public GraphicThumbnail(string libraryPath, string imageFilePath, Guid? subCategoryId, int imageSize)
        {
            LibraryPath = libraryPath;
            _imageFilePath = imageFilePath;
            SubCategoryId = subCategoryId;
            BorderThickness = new Thickness(1);
            BorderBrush = Brushes.Transparent;
            HorizontalContentAlignment = HorizontalAlignment.Center;
            VerticalContentAlignment = VerticalAlignment.Center;
            Content = new Image
            {
                Source = LoadImage(imageFilePath),
                Width = imageSize,
                Height = imageSize,
                Stretch = Stretch.Uniform,
            };
        }

        public string LibraryPath { get; }

        public Guid? SubCategoryId { get; }

        public string GetImageFilePath()
        {
            return _imageFilePath;
        }

        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new GraphicThumbnailAutomationPeer(this);
        }

        private static ImageSource LoadImage(string imageFilePath)
        {
            var image = new BitmapImage();
            image.BeginInit();
            image.CacheOption = BitmapCacheOption.OnLoad;
            if (string.Equals(Path.GetExtension(imageFilePath), ".svg", StringComparison.OrdinalIgnoreCase))
            {
                image.StreamSource = new MemoryStream(imageFilePath.AddBackgroundToSvgAndDrawBitmap(System.Drawing.Color.Transparent));
            }
            else
            {
                image.UriSource = new Uri(imageFilePath, UriKind.Absolute);
            }

            image.EndInit();
            image.Freeze();
            return image;
        }
    }
}
