/*
 * Produces a monochrome version of a 4-byte-per-pixel image buffer, or replaces its foreground and
 * background colours. Each public method validates its arguments and copies the source bytes, so
 * the helpers only ever receive the copy. The copy then goes to a row-based or trapezoid-based
 * parallel helper, together with the Execute method of an implementation object. The stored
 * ParallelConfigInfo decides how those helpers split the work, and the parameterless constructor
 * uses its defaults.
 */
using System;
using ImageProcessing.Implementations;
using ImageProcessing.Interfaces;
using ImageProcessing.Parallelism;

namespace ImageProcessing
{
    public class Monochromizer : IMonochromizationService
    {
        /// <summary>
        /// Passed to every helper call, so one instance's parallel settings apply to all of its
        /// conversions.
        /// </summary>
        private readonly ParallelConfigInfo _parallelConfig;

        public Monochromizer()
        {
            _parallelConfig = new ParallelConfigInfo();
        }

        public Monochromizer(ParallelConfigInfo parallelConfig)
        {
            _parallelConfig = parallelConfig;
        }

        public byte[] GetMonochromizedImage(MonochromizationMode mode, byte[] sourceImageData, int pixelWidth, int pixelHeight, ImageProcessParameters processParameters)
        {
            if (sourceImageData == null)
                throw new ArgumentNullException("sourceImageData cannot be null.");
            if (processParameters == null)
                throw new ArgumentNullException("processParameters cannot be null.");
            // This check comes after the null tests, so a null parameters object is reported as
            // ArgumentNullException instead of failing inside IsValid.
            if(!processParameters.IsValid())
                throw new ArgumentException("The provided ImageProcessParameters were invalid.");

            var retImageData = new byte[sourceImageData.Length];
            sourceImageData.CopyTo(retImageData, 0);

            // None returns the plain copy, and so does any mode that the branches below do not
            // name.
            if (mode == MonochromizationMode.None)
                return retImageData;

            // The three threshold modes share one implementation and are not told apart here; each
            // row chunk is passed to its Execute separately.
            if (mode == MonochromizationMode.BinaryThreshold || mode == MonochromizationMode.Threshold || mode == MonochromizationMode.LumThreshold)
            {
                var binThresholdImpl = new BinaryThresholdImplementation(processParameters);
                RowParallelHelper.IterateRows(_parallelConfig, retImageData, pixelWidth, pixelHeight, binThresholdImpl.Execute);
            }
            else if (mode == MonochromizationMode.BinaryDitherFS || mode == MonochromizationMode.MatrixDiscovery)
            {
                // The dither path runs two steps in order on the same buffer: first
                // RemoveAlphaImplementation with this 4-byte colour over row chunks, then the
                // dither over trapezoid passes.
                var noAlpha = new byte[] { 0xFF, 0xFF, 0xFF, 0xFF };

                var noAlphaImpl = new RemoveAlphaImplementation(noAlpha);
                RowParallelHelper.IterateRows(_parallelConfig, retImageData, pixelWidth, pixelHeight, noAlphaImpl.Execute);

                var binDitherFSImpl = new BinaryDitherFSImplementation(processParameters);
                TrapezoidParallelHelper.IterateTrapezoids(_parallelConfig, retImageData, pixelWidth, pixelHeight, binDitherFSImpl.Execute);
            }

            return retImageData;
        }

        public byte[] UpdateForeOrBackgroundColor(byte[] imageData, byte[] foreColor, byte[] backColor, int pixelWidth, int pixelHeight)
        {
            // Assumes the image currently uses the bytes 00 00 00 FF for the foreground and FF FF
            // FF FF for the background.
            return UpdateForeOrBackgroundColor(imageData, foreColor, backColor, new byte[] { 0x00, 0x00, 0x00, 0xFF }, new byte[] { 0xFF, 0xFF, 0xFF, 0xFF }, pixelWidth, pixelHeight);
        }

        public byte[] UpdateForeOrBackgroundColor(byte[] imageData, byte[] newForeColor, byte[] newBackColor, byte[] oldForeColor, byte[] oldBackColor, int pixelWidth, int pixelHeight)
        {
            if (imageData == null || oldForeColor == null || oldBackColor == null)
                throw new ArgumentNullException("The following parameters cannot be null: imageData; oldForeColor; oldBackColor");
            if (oldForeColor.Length != Common.BytesPerPixel || oldBackColor.Length != Common.BytesPerPixel)
                throw new ArgumentException("The following parameters must have an array length of 4: oldForeColor; oldBackColor");

            // A null new colour leaves that colour unchanged; when both are null, the copy is
            // returned before any recolouring work.
            bool shouldModifyForeColor = newForeColor != null;
            bool shouldModifyBackColor = newBackColor != null;

            if (shouldModifyForeColor && (newForeColor.Length != Common.BytesPerPixel))
                throw new ArgumentException("The newForeColor parameter must be null or have an array length of 4.");
            if (shouldModifyBackColor && (newBackColor.Length != Common.BytesPerPixel))
                throw new ArgumentException("The newBackColor parameter must be null or have an array length of 4.");

            var retImageData = new byte[imageData.Length];
            imageData.CopyTo(retImageData, 0);

            if (!shouldModifyBackColor && !shouldModifyForeColor)
                return retImageData;

            var recolorImplementation = new RecolorImplementation(newForeColor, newBackColor, oldForeColor, oldBackColor);
            RowParallelHelper.IterateRows(_parallelConfig, retImageData, pixelWidth, pixelHeight, recolorImplementation.Execute);

            return retImageData;
        }
    }
}
