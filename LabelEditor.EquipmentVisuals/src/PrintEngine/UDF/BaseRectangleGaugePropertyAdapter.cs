/*
 * Extends the striped gauge adapter with a fill flag, two out-of-range areas and two caution
 * areas. Each area is a start and a length, stored as separate double properties on the wrapped
 * entity. Both areas of a kind use identical getter and setter code that differs only in the key,
 * so each pair is read and written independently. Values pass through unchanged, with no range or
 * overlap check.
 */
using System.Windows;

namespace PrintEngine.UDF
{
    public class BaseRectangleGaugePropertyAdapter : BaseStripedGaugePropertyAdapter
    {
        /// <summary>
        /// The out-of-range and fill keys are private constants, while the caution keys below are
        /// public static fields, so outside code can address the caution values by key directly.
        /// </summary>
        private const string PkIsFillObject = "IsFillObject";
        private const string PkOutRangeAreaOneStart = "OutRangeAreaOneStart";
        private const string PkOutRangeAreaOneLength = "OutRangeAreaOneLength";
        private const string PkOutRangeAreaTwoStart = "OutRangeAreaTwoStart";
        private const string PkOutRangeAreaTwoLength = "OutRangeAreaTwoLength";
        public static readonly string PkCautionRangeAreaOneStart = "CautionRangeAreaOneStart";
        public static readonly string PkCautionRangeAreaOneLength = "CautionRangeAreaOneLength";
        public static readonly string PkCautionRangeAreaTwoStart = "CautionRangeAreaTwoStart";
        public static readonly string PkCautionRangeAreaTwoLength = "CautionRangeAreaTwoLength";

        #region Constructors
        public BaseRectangleGaugePropertyAdapter(GroupEntity labelEntity)
            : base(labelEntity)
        {
        }
        #endregion

        /// <summary>
        /// The flag is read with GetBoolProperty and written through the bool overload of
        /// SetProperty, so this key holds a boolean value.
        /// </summary>
        public bool IsFillObject
        {
            get
            {
                return GetBoolProperty(PkIsFillObject);
            }
            set
            {
                SetProperty(PkIsFillObject, value);
            }
        }

        public double OutRangeAreaOneStart
        {
            get
            {
                return GetDoubleProperty(PkOutRangeAreaOneStart);
            }
            set
            {
                SetProperty(PkOutRangeAreaOneStart, value);
            }
        }

        public double OutRangeAreaOneLength
        {
            get
            {
                return GetDoubleProperty(PkOutRangeAreaOneLength);
            }
            set
            {
                SetProperty(PkOutRangeAreaOneLength, value);
            }
        }

        /// <summary>
        /// The public readonly key is fixed once the type is initialized, so this property and any
        /// outside code using PkCautionRangeAreaOneStart always refer to the same stored value.
        /// </summary>
        public double CautionRangeAreaOneStart
        {
            get
            {
                return GetDoubleProperty(PkCautionRangeAreaOneStart);
            }
            set
            {
                SetProperty(PkCautionRangeAreaOneStart, value);
            }
        }

        public double CautionRangeAreaOneLength
        {
            get
            {
                return GetDoubleProperty(PkCautionRangeAreaOneLength);
            }
            set
            {
                SetProperty(PkCautionRangeAreaOneLength, value);
            }
        }

        /// <summary>
        /// The second out-of-range area uses its own pair of keys, so setting it leaves the start
        /// and length of area one unchanged.
        /// </summary>
        public double OutRangeAreaTwoStart
        {
            get
            {
                return GetDoubleProperty(PkOutRangeAreaTwoStart);
            }
            set
            {
                SetProperty(PkOutRangeAreaTwoStart, value);
            }
        }

        public double OutRangeAreaTwoLength
        {
            get
            {
                return GetDoubleProperty(PkOutRangeAreaTwoLength);
            }
            set
            {
                SetProperty(PkOutRangeAreaTwoLength, value);
            }
        }

        public double CautionRangeAreaTwoStart
        {
            get
            {
                return GetDoubleProperty(PkCautionRangeAreaTwoStart);
            }
            set
            {
                SetProperty(PkCautionRangeAreaTwoStart, value);
            }
        }

        public double CautionRangeAreaTwoLength
        {
            get
            {
                return GetDoubleProperty(PkCautionRangeAreaTwoLength);
            }
            set
            {
                SetProperty(PkCautionRangeAreaTwoLength, value);
            }
        }

    }
}
