/*
 * Lets an element report its font as a UdfFont.
 */
namespace PrintEngine.UDF.Version1
{
    public interface ISupportFont
    {
        UdfFont GetFont();
    }
}
