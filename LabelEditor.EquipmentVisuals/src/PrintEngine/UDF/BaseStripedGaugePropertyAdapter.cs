/*
 * Adds an in-range area, given as a start and a length, to the gauge adapter. Both values are kept
 * as double properties on the wrapped entity, under public key fields that other code can also
 * use.
 */
namespace PrintEngine.UDF
{
    public class BaseStripedGaugePropertyAdapter : BaseGaugePropertyAdapter
    {
        public static readonly string PkInRangeAreaStart = "InRangeAreaStart";
        public static readonly string PkInRangeAreaLength = "InRangeAreaLength";

        #region Constructors
        public BaseStripedGaugePropertyAdapter(GroupEntity labelEntity)
            : base(labelEntity)
        {
        }
        #endregion
        
        public double InRangeAreaStart
        {
            get
            {
                return GetDoubleProperty(PkInRangeAreaStart);
            }
            set
            {
                // The value is stored through the double overload of SetProperty under the same
                // key the getter reads.
                SetProperty(PkInRangeAreaStart, value);
            }
        }

        public double InRangeAreaLength
        {
            get
            {
                return GetDoubleProperty(PkInRangeAreaLength);
            }
            set
            {
                SetProperty(PkInRangeAreaLength, value);
            }
        }

    }
}
