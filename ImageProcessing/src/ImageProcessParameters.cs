/*
 * Holds three tuning values for monochrome conversion: brightness, contrast and a black/white
 * cut-off. The property setters keep each value in range by throwing ArgumentOutOfRangeException
 * instead of storing a bad one. Both constructors and SetToDefaults assign through those setters,
 * so every instance starts with accepted values. IsValid repeats the same range checks for callers
 * such as the monochromizer, and Clone copies the values into a new instance.
 */
using System;

namespace ImageProcessing
{
    public class ImageProcessParameters
    {
        /// <summary>
        /// Used by the parameterless constructor and by SetToDefaults; 0.5 lies inside the open
        /// range (0, 1) that BlackWhiteThreshold requires.
        /// </summary>
        private const double DefaultBrightness = 1.0f;
        private const double DefaultContrast = 1.0f;
        private const double DefaultBWThreshold = 0.5f;

        private double _brightnessThreshold;
        private double _contrastThreshold;
        private double _blackWhiteThreshold;

        public double BrightnessThreshold
        {
            get { return _brightnessThreshold; }
            set
            {
                if (value >= 0)
                    _brightnessThreshold = value;
                else
                    throw new ArgumentOutOfRangeException("The BrightnessThreshold property cannot be less than 0.");
            }
        }

        public double ContrastThreshold
        {
            get { return _contrastThreshold; }
            set
            {
                if (value >= 0)
                    _contrastThreshold = value;
                else
                    throw new ArgumentOutOfRangeException("The ContrastThreshold property cannot be less than 0.");
            }
        }

        public double BlackWhiteThreshold
        {
            get { return _blackWhiteThreshold; }
            set
            {
                // Both ends are excluded, so exactly 0 or 1 throws; ConstrainValues uses 0.001 and
                // 0.999 as the nearest accepted values.
                if (value > 0 && value < 1)
                    _blackWhiteThreshold = value;
                else
                    throw new ArgumentOutOfRangeException(
                        "The BlackWhiteThreshold value must be greater than 0 and less than 1.");
            }
        }

        public ImageProcessParameters()
        {
            BrightnessThreshold = DefaultBrightness;
            ContrastThreshold = DefaultContrast;
            BlackWhiteThreshold = DefaultBWThreshold;
        }

        public ImageProcessParameters(double brightness, double contrast, double blackWhiteThreshold)
        {
            BrightnessThreshold = brightness;
            ContrastThreshold = contrast;
            BlackWhiteThreshold = blackWhiteThreshold;
        }

        /// <summary>
        /// Checks the same rules as the setters: brightness and contrast must not be negative, and
        /// the black/white threshold must lie strictly between 0 and 1.
        /// </summary>
        public bool IsValid()
        {
            return (BrightnessThreshold >= 0 && ContrastThreshold >= 0 && BlackWhiteThreshold > 0 && BlackWhiteThreshold < 1);
        }

        public ImageProcessParameters Clone()
        {
            return new ImageProcessParameters
            {
                BlackWhiteThreshold = BlackWhiteThreshold,
                ContrastThreshold = ContrastThreshold,
                BrightnessThreshold = BrightnessThreshold
            };
        }

        public void SetToDefaults()
        {
            BrightnessThreshold = DefaultBrightness;
            ContrastThreshold = DefaultContrast;
            BlackWhiteThreshold = DefaultBWThreshold;
        }

        /// <summary>
        /// Clamps each value into the range its setter accepts and returns true if any assignment
        /// was made. A black/white threshold at or below 0 becomes 0.001, and one at or above 1
        /// becomes 0.999.
        /// </summary>
        public bool ConstrainValues()
        {
            bool valsChanged = false;

            if (BrightnessThreshold < 0)
            {
                BrightnessThreshold = 0;
                valsChanged = true;
            }

            if (ContrastThreshold < 0)
            {
                ContrastThreshold = 0;
                valsChanged = true;
            }

            if (BlackWhiteThreshold <= 0)
            {
                BlackWhiteThreshold = 0.001;
                valsChanged = true;
            }
            else if (BlackWhiteThreshold >= 1)
            {
                BlackWhiteThreshold = 0.999;
                valsChanged = true;
            }

            return valsChanged;
        }
    }
}
