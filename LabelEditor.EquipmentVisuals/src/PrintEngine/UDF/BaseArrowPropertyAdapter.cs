/*
 * Exposes the arrow settings of a group entity as typed properties, each reading and writing one
 * named dynamic property through the keyed helpers inherited from the adapter chain. The adapter
 * keeps no values of its own: every get and set goes straight to the wrapped entity, so two
 * adapters over the same entity see each other's changes.
 */
namespace PrintEngine.UDF
{
    public class BaseArrowPropertyAdapter : BaseLeanGaugePropertiesAdapter
    {
        /// <summary>
        /// These are the key strings under which each value is stored on the entity. A property's
        /// getter and setter must use the same key, so if one string is changed, values written
        /// under the old key are no longer read by that property.
        /// </summary>
        private const string PkArrowHeadLength = "ArrowHeadLength";
        private const string PkArrowHeadWidth = "ArrowHeadWidth";
        private const string PkArrowStemWidth = "ArrowStemWidth";
        private const string PkIsFilled = "IsFilled";
        private const string PkLineThickness = "LineThickness";


        #region Constructors
        public BaseArrowPropertyAdapter(GroupEntity labelEntity)
            : base(labelEntity)
        {
        }
        #endregion

        /// <summary>
        /// Длина конусной части стрелки
        /// </summary>
        public double ArrowHeadLength
        {
            get
            {
                return GetDoubleProperty(PkArrowHeadLength);
            }
            set
            {
                SetProperty(PkArrowHeadLength, value);
            }
        }

        /// <summary>
        /// Ширина конусной части стрелки (От нижнего до верхнего края)
        /// </summary>
        public double ArrowHeadWidth
        {
            get
            {
                return GetDoubleProperty(PkArrowHeadWidth);
            }
            set
            {
                SetProperty(PkArrowHeadWidth, value);
            }
        }

        /// <summary>
        /// Высота древка
        /// </summary>
        public double ArrowStemWidth
        {
            get
            {
                return GetDoubleProperty(PkArrowStemWidth);
            }
            set
            {
                SetProperty(PkArrowStemWidth, value);
            }
        }

        /// <summary>
        /// Стрелка залита
        /// </summary>
        public bool IsFilled
        {
            get
            {
                return GetBoolProperty(PkIsFilled);
            }
            set
            {
                // The value has the static type bool, so the bool overload of SetProperty is
                // chosen, and GetBoolProperty reads it back under the same key.
                SetProperty(PkIsFilled, value);
            }
        }

        /// <summary>
        /// Толщина линии
        /// </summary>
        public double LineThickness
        {
            get
            {
                return GetDoubleProperty(PkLineThickness);
            }
            set
            {
                SetProperty(PkLineThickness, value);
            }
        }
    }
}
