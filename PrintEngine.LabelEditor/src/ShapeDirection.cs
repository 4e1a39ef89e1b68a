namespace PrintEngine.LabelEditor
{
    /// <summary>
    /// Gets or sets the shape direction.
    /// Defines the direction to step through an organized list of shapes.
    /// </summary>
    public enum ShapeDirection
    {
        /// <summary>Specifies to access first shape in the list of shapes.</summary>
        First,
        /// <summary>Specifies to access last shape in the list of shapes.</summary>
        Last,
        /// <summary>Specifies to access next shape up in the list of shapes.</summary>
        Top,
        /// <summary>Specifies to access next shape down in the list of shapes.</summary>
        Bottom,
        /// <summary>Specifies to access next shape right in the list of shapes.</summary>
        Right,
        /// <summary>Specifies to access next shape left in the list of shapes.</summary>
        Left
    }
}
