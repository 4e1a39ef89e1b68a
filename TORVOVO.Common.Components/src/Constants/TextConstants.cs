// Written for the build: the text constants class that the data-bound object indicator imports
// under an alias; none of its members is read in this part.
namespace TORVOVO.Common.Components.Constants
{
    public static class TextConstants
    {
    }
}
