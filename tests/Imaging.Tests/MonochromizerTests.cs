using System;
using System.Linq;
using ImageProcessing;
using Xunit;

namespace Imaging.Tests
{
    public class MonochromizerTests
    {
        /// <summary>
        /// Pixels are 4 bytes in blue, green, red, alpha order.
        /// </summary>
        private static readonly byte[] Black = { 0, 0, 0, 255 };
        private static readonly byte[] White = { 255, 255, 255, 255 };

        private static byte[] Pixels(params byte[][] pixels)
        {
            return pixels.SelectMany(p => p).ToArray();
        }

        private static byte[] Grey(int width, int height, byte value)
        {
            return Enumerable.Range(0, width * height).SelectMany(i => new byte[] { value, value, value, 255 }).ToArray();
        }

        private static bool IsBlackOrWhite(byte[] image)
        {
            // Step one pixel (4 bytes) at a time.
            for (var i = 0; i < image.Length; i += 4)
            {
                var pixel = image.Skip(i).Take(4).ToArray();
                if (!pixel.SequenceEqual(Black) && !pixel.SequenceEqual(White))
                    return false;
            }
            return true;
        }

        [Fact]
        public void BinaryThreshold_CutsLuminanceAtTheThreshold_AndTransparentBecomesWhite()
        {
            // dark red, light green, fully transparent black, mid grey (luminance 0.502)
            var source = Pixels(new byte[] { 0, 0, 200, 255 }, new byte[] { 0, 230, 0, 255 }, new byte[] { 0, 0, 0, 0 }, new byte[] { 128, 128, 128, 255 });
            var original = (byte[])source.Clone();

            var monochromizer = new Monochromizer();
            // Mid grey is 128/255 = 0.502, so it is white at threshold 0.5 and black at 0.6. The
            // transparent pixel is white at both thresholds.
            var atHalf = monochromizer.GetMonochromizedImage(MonochromizationMode.BinaryThreshold, source, 2, 2, new ImageProcessParameters(1, 1, 0.5));
            var atSixTenths = monochromizer.GetMonochromizedImage(MonochromizationMode.BinaryThreshold, source, 2, 2, new ImageProcessParameters(1, 1, 0.6));

            Assert.Equal(Pixels(Black, White, White, White), atHalf);
            Assert.Equal(Pixels(Black, White, White, Black), atSixTenths);
            // The source array must not be modified.
            Assert.Equal(original, source);
        }

        [Fact]
        public void BinaryThreshold_InRowBands_GivesTheSameImageAsOnePass()
        {
            // 5 rows over 3 tasks: bands of 2, 2 and 1 rows, each handed on as an array segment.
            var source = Enumerable.Range(0, 4 * 5).SelectMany(i => new byte[] { (byte)(i * 13), (byte)(i * 13), (byte)(i * 13), 255 }).ToArray();
            var parameters = new ImageProcessParameters(1.2, 1.5, 0.5);

            var sequential = new Monochromizer().GetMonochromizedImage(MonochromizationMode.BinaryThreshold, source, 4, 5, parameters);
            var banded = new Monochromizer(new ParallelConfigInfo(3, 1)).GetMonochromizedImage(MonochromizationMode.BinaryThreshold, source, 4, 5, parameters);

            Assert.Equal(sequential, banded);
            // Both colours must appear, so the equality above is not met by an all-black or
            // all-white image.
            Assert.Contains((byte)0, banded);
            Assert.Contains((byte)255, banded.Where((b, i) => i % 4 == 0));
        }

        [Fact]
        public void DitherFS_TurnsMidGreyIntoAnEvenMixOfBlackAndWhite()
        {
            var source = Grey(16, 16, 128);

            var image = new Monochromizer().GetMonochromizedImage(MonochromizationMode.BinaryDitherFS, source, 16, 16, new ImageProcessParameters());

            Assert.True(IsBlackOrWhite(image));
            var blackCount = Enumerable.Range(0, 256).Count(p => image[p * 4] == 0);
            // About half of 256 pixels, plus or minus 10.
            Assert.InRange(blackCount, 118, 138);
            // The error spreads: the first pixel is white (128 is nearer white with alpha counted),
            // its right neighbour is pushed towards white and turns black only after it.
            Assert.Equal(Pixels(White, Black), image.Take(8).ToArray());
        }

        [Fact]
        public void DitherFS_OverParallelTrapezoids_CoversEveryPixel()
        {
            // Large enough for several staggered blocks run in passes.
            var source = Grey(120, 40, 64);

            var image = new Monochromizer(new ParallelConfigInfo(4, 100)).GetMonochromizedImage(MonochromizationMode.BinaryDitherFS, source, 120, 40, new ImageProcessParameters());

            Assert.True(IsBlackOrWhite(image));
            var blackShare = Enumerable.Range(0, 120 * 40).Count(p => image[p * 4] == 0) / (double)(120 * 40);
            Assert.InRange(blackShare, 0.70, 0.80);
        }

        [Fact]
        public void None_ReturnsAnUnchangedCopy_AndInvalidInputIsRefused()
        {
            var source = Grey(2, 1, 90);
            var monochromizer = new Monochromizer();

            var copy = monochromizer.GetMonochromizedImage(MonochromizationMode.None, source, 2, 1, new ImageProcessParameters());

            Assert.Equal(source, copy);
            // A new array is returned even when nothing changes.
            Assert.NotSame(source, copy);
            Assert.Throws<ArgumentNullException>(() => monochromizer.GetMonochromizedImage(MonochromizationMode.None, null, 2, 1, new ImageProcessParameters()));
            // A threshold of 1 is refused.
            Assert.Throws<ArgumentOutOfRangeException>(() => new ImageProcessParameters(1, 1, 1));
        }

        [Fact]
        public void Recolour_ReplacesForegroundAndKeepsBackground()
        {
            var red = new byte[] { 0, 0, 255, 255 };
            var source = Pixels(new byte[] { 10, 10, 10, 255 }, new byte[] { 240, 240, 240, 255 });
            var monochromizer = new Monochromizer();
            var mono = monochromizer.GetMonochromizedImage(MonochromizationMode.BinaryThreshold, source, 2, 1, new ImageProcessParameters());

            // The new foreground replaces black, and a null background leaves white as it is.
            var recoloured = monochromizer.UpdateForeOrBackgroundColor(mono, red, null, 2, 1);
            // Since the image is no longer black and white, the current colours are passed in. The
            // null keeps red, and white becomes black.
            var backToWhiteOnRed = monochromizer.UpdateForeOrBackgroundColor(recoloured, null, Black, red, White, 2, 1);

            Assert.Equal(Pixels(red, White), recoloured);
            Assert.Equal(Pixels(red, Black), backToWhiteOnRed);
        }

        [Fact]
        public void Recolour_RefusesAnImageThatIsNotTwoColoured()
        {
            var monochromizer = new Monochromizer();

            // A grey pixel is neither colour, so recolouring is refused.
            Assert.Throws<InvalidOperationException>(() => monochromizer.UpdateForeOrBackgroundColor(Grey(1, 1, 128), Black, White, 1, 1));
            // A colour must be 4 bytes; a 3-byte one is rejected.
            Assert.Throws<ArgumentException>(() => monochromizer.UpdateForeOrBackgroundColor(Grey(1, 1, 0), new byte[3], null, 1, 1));
        }
    }
}
