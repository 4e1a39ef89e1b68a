/*
 * Holds the layout, category and search term lists for a library; none are created here, so each
 * starts null.
 */
using System.Collections.Generic;

namespace TORVOVO.Core.Layouts
{
    public class LayoutLibraryBase
    {
        public List<Layout> AllLayouts { get; set; }

        public List<LayoutCategory> AllLayoutCategories { get; set; }

        public List<SearchTerm> AllSearchTerms { get; set; }
    }
}
