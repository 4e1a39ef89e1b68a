/*
 * Implemented by objects that can supply the font they use.
 */
namespace PrintEngine.UDF
{
    public interface ISupportFont
    {
        UdfFont GetFont();
    }
}
