// Written for the build: where ValidatorCalloutPanel places the callout next to its field.
namespace PrintEngine.UI.Common
{
    public enum ValidatorCalloutPosition
    {
        Right,
        Left,
        Above,
        Below
    }
}
