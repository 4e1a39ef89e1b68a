namespace LabelEditor.EquipmentVisuals
{
    /// <summary>
    /// Identifies which range boundary of a Magnehelic gauge a handle moves, with two in-range
    /// areas and two caution areas.
    /// </summary>
    public enum MagnehelicGaugeHandleType
    {
        /// <summary>
        /// Start of the first in-range area.
        /// </summary>
        FirstInRangeStart,
        /// <summary>
        /// End of the first in-range area.
        /// </summary>
        FirstInRangeEnd,
        /// <summary>
        /// Start of the first caution area.
        /// </summary>
        FirstCautionStart,
        /// <summary>
        /// End of the first caution area.
        /// </summary>
        FirstCautionEnd,
        /// <summary>
        /// Start of the second in-range area.
        /// </summary>
        SecondInRangeStart,
        /// <summary>
        /// End of the second in-range area.
        /// </summary>
        SecondInRangeEnd,
        /// <summary>
        /// Start of the second caution area.
        /// </summary>
        SecondCautionStart,
        /// <summary>
        /// End of the second caution area.
        /// </summary>
        SecondCautionEnd,
    }
}
