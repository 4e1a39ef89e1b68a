/*
 * Declares SearchTerm, a LayoutContentBase subtype that adds no members of its own.
 */
namespace TORVOVO.Core.Layouts
{
    public class SearchTerm : LayoutContentBase
    {
        public SearchTerm()
        {
        }
    }
}
