/*
 * Enumerates page orientations, with Default as 0 ahead of Portrait and Landscape.
 */
namespace PrintEngine.UDF.Version1
{
    public enum PageOrientation
    {
        Default,
        Portrait,
        Landscape,
    }
}
