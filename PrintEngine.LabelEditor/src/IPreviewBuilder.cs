using PrintEngine.UDF;

namespace PrintEngine.LabelEditor
{
    ///<summary>
    /// Preview Builder interface - this interface to be used to overwrite SRD specific code.
    ///</summary>
    public interface IPreviewBuilder
    {
	    /// <summary>
	    /// Build an entity to the preview window.
	    /// </summary>
	    /// <param name="entity">Current entity to build</param>
        void BuildToPreview(EntityBase entity);
    }
}
