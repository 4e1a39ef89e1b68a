/*
 * Adds the three area colours of a gauge to the lean gauge adapter, storing each one as a
 * colour-typed dynamic property on the wrapped group entity under its own key.
 */
using System.Windows.Media;

namespace PrintEngine.UDF
{
    public class BaseGaugePropertyAdapter : BaseLeanGaugePropertiesAdapter
    {
        private const string PkOutOfRangeAreaColor = "OUTRANGECOLOR";
        private const string PkInRangeAreaColor = "INRANGECOLOR";
        private const string PkCautionAreaColor = "CAUTIONCOLOR";

        #region Constructors
        public BaseGaugePropertyAdapter(GroupEntity labelEntity)
            : base(labelEntity)
        {
        }
        #endregion

        public Color OutOfRangeAreaColor
        {
            get
            {
                return GetColorProperty(PkOutOfRangeAreaColor);
            }
            set
            {
                // The value has the static type Color, so the Color overload of SetProperty is
                // chosen, and GetColorProperty reads it back under the same key.
                SetProperty(PkOutOfRangeAreaColor, value);
            }
        }

        public Color InRangeAreaColor
        {
            get
            {
                return GetColorProperty(PkInRangeAreaColor);
            }
            set
            {
                SetProperty(PkInRangeAreaColor, value);
            }
        }

        public Color CautionAreaColor
        {
            get
            {
                return GetColorProperty(PkCautionAreaColor);
            }
            set
            {
                SetProperty(PkCautionAreaColor, value);
            }
        }

    }
}
