namespace LabelEditor.EquipmentVisuals
{
    /// <summary>
    /// Identifies which handle of an arc shape the user is dragging, and so which arc values
    /// change.
    /// </summary>
    public enum ArcHandleType
    {
        /// <summary>
        /// Arc Handle that move the End Angle and Inner Radius
        /// </summary>
        First,
        /// <summary>
        /// Arc Handle that move the End Angle and Outer Radius
        /// </summary>
        Second,
        /// <summary>
        /// Arc Handle that move the End Angle
        /// </summary>
        Third
    }
}
