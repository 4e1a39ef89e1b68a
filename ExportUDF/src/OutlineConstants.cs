namespace ExportUDF
{
    public static class OutlineConstants
    {
        /// <summary>
        /// The border thickness in inches for entities that dont have an outline.
        /// </summary>
        public const double OutlineBorderWidth = 0.025;

    }
}
