using PrintEngine.UDF;

namespace PrintEngine.Printing.Direct
{
    /// <summary>
    /// encapsulate renderers of user-facing UDF classes (e.g., SyranexBarCoder,
    /// SyranexDateTimeText) to provide a standard abstraction to other renderers (e.g., SyranexUDBLabel)
    /// </summary>
    [System.CLSCompliant(false)]
    public interface IDirectLabelObjectRenderer
    {
        /// <summary>
        /// Writes the given entity's output into renderData; callers hand over the shared render
        /// state for the page.
        /// </summary>
        void Render(EntityBase labelEntity, DirectRenderData renderData);
    }
}
