namespace PrintEngine.LabelEditor
{
    /// <summary>
    ///   Describes the various types of handles used for editing, and what portion of the shape
    ///   be be edited based upon handle type.  For example, dragging a corner increases both the width and height,
    ///   while dragging a middle handle must maintain the unchanged axis.
    /// </summary>
    public enum HandleType
    {
        /// <summary>
        /// A corner handle resizes along both axes.
        /// </summary>
        TopLeft,
        /// <summary>
        /// An edge-centre handle resizes along one axis only.
        /// </summary>
        TopCenter,
        TopRight,
        BottomLeft,
        BottomCenter,
        BottomRight,
        CenterLeft,
        CenterRight,
        /// <summary>
        /// Move drags the whole shape; MoveVertex drags a single point of it.
        /// </summary>
        Move,
        MoveVertex,
        /// <summary>
        /// Resize marks an add-on's own handle (e.g. a text-on-curve point); All is a Move handle
        /// whose Tag tells the preview which point it drags.
        /// </summary>
        Resize,
        All,
        // Handles of the equipment visuals (LabelEditor.EquipmentVisuals): rotation point, shape
        // actions (corner radius, arrow head), the in-range band ends, arrow stem and width.
        RotationPoint,
        Action,
        RangeHandleLeft,
        RangeHandleRight,
        Stem,
        Width
    }
}
