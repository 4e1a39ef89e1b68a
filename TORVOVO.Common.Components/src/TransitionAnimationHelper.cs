/*
 * Builds slide-and-fade storyboards for showing and hiding an element and captures WPF elements as
 * PNG bytes. Both storyboards animate Margin and Opacity on whatever element they are begun on and
 * share the static offset and duration. The screenshot methods render one element, or several
 * elements placed at their positions inside an application element, into 96 DPI bitmaps and encode
 * them through the PNG helpers, which also decode bytes back into images for composing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace TORVOVO.Common.Components
{
    public static class TransitionAnimationHelper
    {
        //used to calibrate slide animation duration and frame's speed
        private static double slideOffset = 500;//pixels
        /// <summary>
        /// Shared by both storyboards: the margin goes to or from left +500 and right -500, which
        /// shifts the element right without changing its width, and each fade lasts 0.2 seconds
        /// less than the slide.
        /// </summary>
        private static double totalDuration = 0.7; // seconds

        /// <summary>
        /// Show: the element slides in from 500 pixels to the right over 0.7 s while fading in over
        /// 0.5 s, so it is fully opaque 0.2 s before the slide ends. No target is set, so the
        /// caller begins the storyboard on the element.
        /// </summary>
        public static Storyboard GetShowAnimationStoryboard()
        {
            var opacityAnimation = new DoubleAnimation
            {
                Duration = TimeSpan.FromSeconds(totalDuration - 0.2),
                From = 0,
                To = 1
            };

            var marginAnimation = new ThicknessAnimation
            {
                Duration = TimeSpan.FromSeconds(totalDuration),
                From = new Thickness(slideOffset, 0, -slideOffset, 0),
                To = new Thickness(0, 0, 0, 0)
            };

            Storyboard.SetTargetProperty(marginAnimation, new PropertyPath(FrameworkElement.MarginProperty));
            Storyboard.SetTargetProperty(opacityAnimation, new PropertyPath(UIElement.OpacityProperty));

            return new Storyboard { Children = { marginAnimation, opacityAnimation } };
        }

        /// <summary>
        /// Hide: the slide runs from 0 to 0.7 s, while the fade waits 0.2 s and then runs 0.5 s, so
        /// both end together at 0.7 s.
        /// </summary>
        public static Storyboard GetHideAnimationStoryboard()
        {
            var opacityAnimation = new DoubleAnimation
            {
                Duration = TimeSpan.FromSeconds(totalDuration - 0.2),
                BeginTime = TimeSpan.FromSeconds(0.2),
                From = 1,
                To = 0
            };

            var marginAnimation = new ThicknessAnimation
            {
                Duration = TimeSpan.FromSeconds(totalDuration),
                From = new Thickness(0, 0, 0, 0),
                To = new Thickness(slideOffset, 0, -slideOffset, 0)
            };
            Storyboard.SetTargetProperty(marginAnimation, new PropertyPath(FrameworkElement.MarginProperty));
            Storyboard.SetTargetProperty(opacityAnimation, new PropertyPath(UIElement.OpacityProperty));

            return new Storyboard { Children = { marginAnimation, opacityAnimation } };
        }

        /// <summary>
        /// Renders the element at its current render size into a PNG. Sizes are truncated to whole
        /// pixels, so 100.7 becomes 100, and a zero or negative size returns an empty array instead
        /// of an image. The element is painted through a VisualBrush anchored top-left without
        /// stretching, so it keeps its own scale inside the rectangle.
        /// </summary>
        public static byte[] GetControlScreenshot(UIElement control)
        {
            var renderWidth = control.RenderSize.Width;
            var renderHeight = control.RenderSize.Height;

            if (renderWidth <= 0 || renderHeight <= 0)
            {
                return new byte[0];
            }

            // 96 DPI gives one pixel per device-independent unit.
            var renderTarget = new RenderTargetBitmap((int)renderWidth, (int)renderHeight, 96, 96, PixelFormats.Pbgra32);

            var sourceBrush = new VisualBrush(control) { Stretch = Stretch.None, AlignmentX = AlignmentX.Left, AlignmentY = AlignmentY.Top };

            var drawingVisual = new DrawingVisual();
            using (var drawingContext = drawingVisual.RenderOpen())
            {
                drawingContext.DrawRectangle(sourceBrush, null, new Rect(0, 0, renderWidth, renderHeight));
            }

            renderTarget.Render(drawingVisual);

            return EncodePNGImage(renderTarget);
        }

        /// <summary>
        /// Composes one PNG the size of applicationUI, drawing each element's screenshot at its
        /// position inside it. Elements with zero width or height are skipped, so the empty array
        /// GetControlScreenshot returns for them never reaches DecodePNGImage.
        /// </summary>
        public static byte[] GetMovableRerionsScreenshot(IEnumerable<UIElement> movableControlsList, FrameworkElement applicationUI)
        {
            var imageSmall = new DrawingVisual();

            using (var dc = imageSmall.RenderOpen())
            {
                foreach (var control in movableControlsList)
                {
                    if (control.RenderSize.Height > 0)
                    {
                        if (control.RenderSize.Width > 0)
                        {
                            dc.DrawImage(DecodePNGImage(GetControlScreenshot(control)), GetControlArea(control, applicationUI));
                        }
                    }
                }
            }

            var bmpSmall = new RenderTargetBitmap((int)applicationUI.ActualWidth, (int)applicationUI.ActualHeight, 96, 96, PixelFormats.Pbgra32);
            bmpSmall.Render(imageSmall);
            return EncodePNGImage(bmpSmall);
        }

        /// <summary>
        /// Returns the element's render size at its offset inside applicationUI. When
        /// TransformToVisual throws InvalidOperationException, as it does for visuals without a
        /// common ancestor, the offset stays at 0,0.
        /// </summary>
        public static Rect GetControlArea(UIElement control, FrameworkElement applicationUI)
        {
            var locationInsideFakeApplicationWindow = new Point(0, 0);
            try
            {
                locationInsideFakeApplicationWindow = control.TransformToVisual(applicationUI).Transform(new Point(0, 0));
            }
            catch (System.InvalidOperationException)
            {
            }

            var width = control.RenderSize.Width;
            var height = control.RenderSize.Height;

            return new Rect(locationInsideFakeApplicationWindow.X, locationInsideFakeApplicationWindow.Y, width, height);
        }

        /// <summary>
        /// The cast requires a BitmapSource; any other ImageSource type throws
        /// InvalidCastException.
        /// </summary>
        public static byte[] EncodePNGImage(ImageSource image)
        {
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create((BitmapSource)image));

            byte[] array;
            using (var memoryStream = new MemoryStream())
            {
                encoder.Save(memoryStream);
                array = memoryStream.ToArray();
            }

            return array;
        }

        /// <summary>
        /// Returns the first frame of the PNG data; the stream is handed to the decoder and is not
        /// disposed here.
        /// </summary>
        public static ImageSource DecodePNGImage(byte[] bytesArray)
        {
            return new PngBitmapDecoder(new MemoryStream(bytesArray), BitmapCreateOptions.None, BitmapCacheOption.Default).Frames[0];
        }
    }
}
