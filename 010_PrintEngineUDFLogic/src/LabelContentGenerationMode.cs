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
    }
}
