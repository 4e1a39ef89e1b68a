using System;
using System.Windows;
using PrintEngine.BuildUDF;
using PrintEngine.UDF;

namespace LabelEditor.TextOnCurve
{
    /// <summary>
    /// Reads and writes the text-on-curve settings stored as named dynamic properties on the
    /// underlying PolyPolyLineEntity (the keys the editor surface reads back to sync copies).
    /// Points are in inches; alignment and orientation are stored as their enum names.
    /// </summary>
    internal class TextOnCurveAdapter
    {
        /// <summary>
        /// These key strings are what the entity stores the values under. Renaming one orphans
        /// values already saved under the old key.
        /// </summary>
        private const string Point1Key = "TextOnCurvePoint1Key";
        private const string Point2Key = "TextOnCurvePoint2Key";
        private const string Point3Key = "TextOnCurvePoint3Key";
        private const string TextKey = "TextOnCurveTextKey";
        private const string FontFamilyKey = "TextOnCurveFontFamilyKey";
        private const string FontSizeKey = "TextOnCurveFontSizeKey";
        private const string TextAlignmentKey = "TextOnCurveTextAlignmentKey";
        private const string OrientationKey = "TextOnCurveOrientationKey";

        private readonly PolyPolyLineEntity _entity;

        public TextOnCurveAdapter(PolyPolyLineEntity entity)
        {
            // Every property reads and writes the entity directly, so the adapter is useless
            // without one.
            if (entity == null) throw new ArgumentNullException("entity");

            _entity = entity;
        }

        public Point Point1
        {
            get { return _entity.GetPointProperty(Point1Key); }
            set { _entity.SetProperty(Point1Key, value); }
        }

        public Point Point2
        {
            get { return _entity.GetPointProperty(Point2Key); }
            set { _entity.SetProperty(Point2Key, value); }
        }

        public Point Point3
        {
            get { return _entity.GetPointProperty(Point3Key); }
            set { _entity.SetProperty(Point3Key, value); }
        }

        public string Text
        {
            get { return _entity.GetStringProperty(TextKey); }
            set { _entity.SetProperty(TextKey, value); }
        }

        public string FontFamily
        {
            get { return _entity.GetStringProperty(FontFamilyKey); }
            set { _entity.SetProperty(FontFamilyKey, value); }
        }

        public double FontSize
        {
            get { return _entity.GetDoubleProperty(FontSizeKey); }
            set { _entity.SetProperty(FontSizeKey, value); }
        }

        public TextAlignment TextAlignment
        {
            // Enum.Parse throws if the stored value is missing or is not a name of the enum.
            // Renaming an enum member therefore breaks entities saved with the old name.
            get { return (TextAlignment)Enum.Parse(typeof(TextAlignment), _entity.GetStringProperty(TextAlignmentKey)); }
            // Stored as the member name, such as "Center", not as its number.
            set { _entity.SetProperty(TextAlignmentKey, value.ToString()); }
        }

        public TextOnCurveOrientation TextOrientation
        {
            // Same rule as alignment: the stored name must match a current enum member, or
            // Enum.Parse throws.
            get { return (TextOnCurveOrientation)Enum.Parse(typeof(TextOnCurveOrientation), _entity.GetStringProperty(OrientationKey)); }
            set { _entity.SetProperty(OrientationKey, value.ToString()); }
        }
    }
}
