/*
 * Gathers the editor's fixed numeric, font and identifier values in one static class. The int,
 * double and string values are compile-time constants that are copied into calling assemblies at
 * build time, so changing one needs those callers rebuilt. The Guid IDs are static readonly fields
 * because a Guid cannot be const; each is parsed from its string once, when the class is first
 * used.
 */
using System;
using System.Windows;

namespace PrintEngine.LabelEditor
{
    public static class Constants
    {
        /// <summary>
        /// Together these give a copy-count range of 1 to 999; MaxNumberOfLabels and
        /// MaxUndoCapacity below share the value 10000.
        /// </summary>
        public const int MinLabelCopies = 1;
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
        public const int MaxUndoCapacity = 10000;
        public const int MinUndoCapacity = 3;
        public const double MoveLimit = 4;
        public const int MinimumZoomFactor = 10;
        public const int MaximumZoomFactor = 800;
        /// <summary>
        /// Declared as a double, so dividing by it stays in floating point instead of integer
        /// division.
        /// </summary>
        public const double MilesPerInches = 10000.0;
        public const double CaretPaddingWidth = 5;

        /// <summary>
        /// IDs of the data layout managers (IUdfDataLayoutManager.Id); a data scheme stores its
        /// manager's ID as the string "LayoutManagerId", so they must not change.
        /// </summary>
        public static readonly Guid DateTimeLayoutManagerId = new Guid("F21F9FFE-F7FA-4E2F-AB77-3977321C0118");
        public static readonly Guid DragDropLayoutManagerId = new Guid("E5D6108A-C43D-41D3-83F0-477159340E9F");
        public static readonly Guid DragDropAcrossZonesLayoutManagerId = new Guid("BF3DC167-081B-4385-BF8D-0B53122A9565");
        public static readonly Guid DragDropTerminalStripLayoutManagerId = new Guid("181CA3A5-402E-4EC1-BA2F-14B588CFA3E9");
        public static readonly Guid DynamicGraphicLayoutManagerId = new Guid("8688FF08-E779-4404-B2EB-A4576E379552");
        public static readonly Guid ExcelLayoutManagerId = new Guid("B514C6C2-5072-4441-AE4A-A534E17A8BA7");
        public static readonly Guid SequenceLayoutManagerId = new Guid("5F2B9D5A-6797-4A2C-AF27-5BFD56F8DE0B");
        public static readonly Guid AdvancedImportLayoutManagerId = new Guid("941A6635-1372-49DE-8E6B-9E8D40531170");
    }
}
