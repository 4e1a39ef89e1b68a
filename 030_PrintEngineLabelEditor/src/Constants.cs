using System.Windows;

namespace PrintEngine.LabelEditor
{
    /// <summary>
    /// Shared layout and limit values for the editor; units follow from how each value is used.
    /// </summary>
    public static class Constants
    {
        public const int MinLabelCopies = 1;
        /// <summary>
        /// Label copies are kept between 1 and 999 inclusive.
        /// </summary>
        public const int MaxLabelCopies = 999;
        public const int OffsetMultiplier = 2;
        public const double HandleRadius = 4;
        public const double MinimumLabelNumberFontSize = 6;
        public const string DefaultFont = "Arial";
        public const double BorderThickness = 1;
        public const double LabelSurfacePadding = 0;
        public const double LabelNumberSpacing = 5;
        public const double LabelShadowBrushOpacity = 0.8;
        public const double ShadowThickness = 8;
        public const double DefaultLabelSpacing = 24;
        public const int MaxNumberOfLabels = 10000;
        /// <summary>
        /// The undo capacity is meant to lie between MinUndoCapacity and this value.
        /// </summary>
        public const int MaxUndoCapacity = 10000;
        public const int MinUndoCapacity = 3;
        public const double MoveLimit = 4;
        /// <summary>
        /// Zoom is a whole-number percentage from 10 to 800, the same scale as ZoomFactor.
        /// </summary>
        public const int MinimumZoomFactor = 10;
        public const int MaximumZoomFactor = 800;
        /// <summary>
        /// Conversion factor for mils; 10000 mils equals 10000/10000 = 1 inch under this factor.
        /// </summary>
        public const double MilesPerInches = 10000.0;
        public const double CaretPaddingWidth = 5;
    }
}
