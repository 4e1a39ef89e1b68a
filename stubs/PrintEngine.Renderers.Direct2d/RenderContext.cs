// Stand-in for the Direct2D render context (a native renderer, not rebuilt here). Initialize
// always answers false, which the direct print processor treats as "no Direct2D": it then renders
// its bands with WPF. The members are the ones PrintEngine.Printing.Direct calls.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Imaging;

namespace PrintEngine.Renderers.Direct2d
{
    public class RenderContext
    {
        public RenderContext(double dpiX, double dpiY)
        {
            DpiX = dpiX;
            DpiY = dpiY;
        }

        public double DpiX { get; private set; }

        public double DpiY { get; private set; }

        public int PixelWidth { get; private set; }

        public int PixelHeight { get; private set; }

        /// <summary>Direct2D is not available: no target is created and false is returned.</summary>
        public bool Initialize(int pixelWidth, int pixelHeight)
        {
            return false;
        }

        public void Close()
        {
            PixelWidth = 0;
            PixelHeight = 0;
        }

        public BitmapSource ConvertToRgbBitmapSource(int width, int height)
        {
            throw new NotSupportedException("Direct2D rendering is not available.");
        }

        public IEnumerable<BitmapSource> ConvertToRgbBitmapSources(int width, int height)
        {
            throw new NotSupportedException("Direct2D rendering is not available.");
        }

        public void CopyPixels(Int32Rect sourceRect, Array pixels)
        {
            throw new NotSupportedException("Direct2D rendering is not available.");
        }
    }
}
