namespace PrintEngine.UDF.Logic
{
    public enum LabelContentGenerationMode
    {
        /// <summary>
        /// Default copies the nearest content numbered below the one needed.
        /// </summary>
        Default = 0,        // Create a label content from an existing number above the number you need
        CopyOrInsertion = 1,        // Create a label content from the same numbered content layout
        ReapplyDefaultProperties = 2,// Reapply the label file properties from the zone properties
        /// <summary>
        /// Linked and NotLinked say whether the new contents follow a profile; like Default, they
        /// copy the nearest content numbered below the one needed.
        /// </summary>
        Linked = 3,
        NotLinked = 4,
        /// <summary>
        /// Used by object copies in line mode for the labels between the source and the last one
        /// needed; the factory gives it no own branch.
        /// </summary>
        EmptyEntities = 5,
        /// <summary>
        /// A line added as the user types past the last line in line mode, based on the line
        /// being edited; the factory treats it as Default.
        /// </summary>
        NewDynamicLabelAdded = 6,
        /// <summary>
        /// LineMode builds the sample for a line-mode label; DontUse asks for no particular
        /// handling. Like Default, both copy the nearest content numbered below the one needed.
        /// </summary>
        LineMode = 7,
        DontUse = 8,
        /// <summary>
        /// Other name the callers use for Default: based on the label given as fromLabelNumber,
        /// else on the nearest one below.
        /// </summary>
        BasedOnLabelN = Default,
        /// <summary>Other names the layout managers (TORVOVO.Common.Components) use: contents that follow a profile, and those that don't.</summary>
        AlwaysSpooled = Linked,
        AlwaysSingle = NotLinked,
    }
}
