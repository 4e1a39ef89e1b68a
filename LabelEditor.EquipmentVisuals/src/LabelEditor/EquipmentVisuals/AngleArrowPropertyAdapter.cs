using PrintEngine.UDF;

namespace LabelEditor.EquipmentVisuals
{
    /// <summary>
    /// The angle arrow: a straight arrow or one bent to the left or right, with optional head and
    /// rounded corner.
    /// </summary>
    public class AngleArrowPropertyAdapter : BaseArrowPropertyAdapter
    {
        /// <summary>
        /// These strings are the names the values are stored under on the group entity. Renaming
        /// one stops values already stored under the old name from being read.
        /// </summary>
        private const string PkCornerRadius = "CornerRadius";
        private const string PkIsStraightArrow = "IsStraightArrow";
        private const string PkIsLeftSidedArrow = "IsLeftSidedArrow";
        private const string PkIsRightSidedArrow = "IsRightSidedArrow";
        private const string PkUseRoundedCorner = "UseRoundedCorner";
        private const string PkIncludeArrowHead = "IncludeArrowHead";

        /// <summary>
        /// Adds the angle-specific settings on top of the base arrow adapter. No value is held in
        /// this class; every getter and setter goes to the entity.
        /// </summary>
        public AngleArrowPropertyAdapter(GroupEntity labelEntity)
            : base(labelEntity)
        {
        }

        public double CornerRadius
        {
            get { return GetDoubleProperty(PkCornerRadius); }
            set { SetProperty(PkCornerRadius, value); }
        }

        /// <summary>
        /// Straight, left-sided and right-sided are three separate keys. Setting one here does not
        /// clear the others.
        /// </summary>
        public bool IsStraightArrow
        {
            get { return GetBoolProperty(PkIsStraightArrow); }
            set { SetProperty(PkIsStraightArrow, value); }
        }

        public bool IsLeftSidedArrow
        {
            get { return GetBoolProperty(PkIsLeftSidedArrow); }
            set { SetProperty(PkIsLeftSidedArrow, value); }
        }

        public bool IsRightSidedArrow
        {
            get { return GetBoolProperty(PkIsRightSidedArrow); }
            set { SetProperty(PkIsRightSidedArrow, value); }
        }

        public bool UseRoundedCorner
        {
            get { return GetBoolProperty(PkUseRoundedCorner); }
            set { SetProperty(PkUseRoundedCorner, value); }
        }

        public bool IncludeArrowHead
        {
            get { return GetBoolProperty(PkIncludeArrowHead); }
            set { SetProperty(PkIncludeArrowHead, value); }
        }
    }
}
