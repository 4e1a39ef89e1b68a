/*
 * Enumerates label processing directions: Horizontal is 0 and Vertical is 1.
 */
namespace PrintEngine.UDF.Version1
{
    public enum LabelProcessingDirection
    {
        Horizontal,
        Vertical
    }
}
