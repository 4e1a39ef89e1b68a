namespace PrintEngine.LabelEditor
{
    using PrintEngine.UDF;

    /// <summary>
    /// Fill Text Shape, this function called when is start print or print preview
    /// </summary>
    public static class PreviewGenerator
    {
        /// <summary>
        /// Generate preview from source design.
        /// </summary>
        /// <param name="source">The source design.</param>
        /// <returns>The generated design.</returns>
        public static Design Generate(Design source)
        {
            // The cloned design used to fill preview datas into it
            var result = (Design)source.Clone(false);

            // Only the clone is filled, so the source design is left unchanged by the builders.
            foreach (var region in result.Regions)
            {
                foreach (var labelContent in region.LabelContents)
                {
                    foreach (var item in labelContent.LabelEntities)
                    {
                        // The builder for the shape type takes precedence. The entity's general
                        // type is the fallback, and entities with neither are left untouched.
                        var buildToPreview = PreviewBuilderFactory.GetPreviewBuilder(item.ShapeTypeId);

                        if (buildToPreview == null)
                        {
                            buildToPreview = PreviewBuilderFactory.GetPreviewBuilder(item.TypeId);
                        }

                        if (buildToPreview != null)
                        {
                            buildToPreview.BuildToPreview(item);
                        }
                    }
                }
            }

            return result;
        }
    }
}
