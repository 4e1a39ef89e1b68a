/*
 * Finds a named element in a visual tree by a depth-first walk. A matcher object decides what
 * counts as a match and whether the walk stops early. The public entry uses a name matcher whose
 * StopAfterFirst is fixed to true, so it returns the first FrameworkElement with that Name, or
 * null.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace PrintEngine.LabelEditor
{
    public static class VisualHelper
    {
        public static FrameworkElement FindVisualElement(Visual parent, string elementName)
        {
            return SingleFindDownInTree(parent, new FinderMatchName(elementName));
        }
        
        private static FrameworkElement SingleFindDownInTree(Visual parent, IFinderMatchVisualHelper helper)
        {
            // This has no effect on FinderMatchName, whose setter does nothing and whose getter
            // always returns true.
            helper.StopAfterFirst = true;
            var ctrls = FindDownInTree(parent, helper);
            FrameworkElement ctrl = null;
            if (ctrls.Count > 0)
                ctrl = ctrls[0];
            return ctrl;
        }

        private static IList<FrameworkElement> FindDownInTree(Visual parent, IFinderMatchVisualHelper helper)
        {
            List<FrameworkElement> list = new List<FrameworkElement>();
            FindDownInTree(list, parent, null, helper);
            return list;
        }
        
        /// <summary>
        /// Checks each child, then descends into it before moving to the next sibling, so matches
        /// are found in depth-first order.
        /// </summary>
        private static void FindDownInTree(IList<FrameworkElement> list, DependencyObject parent, Visual ignore, IFinderMatchVisualHelper helper)
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                if (list.Count > 0 && helper.StopAfterFirst)
                    break;
                Visual child = VisualTreeHelper.GetChild(parent, i) as Visual;
                FrameworkElement fChild = child as FrameworkElement;
                
                if (fChild != null)
                {
                    // Applying the template first puts template-built parts into the visual tree,
                    // so the walk can descend into them.
                    fChild.ApplyTemplate();
                }

                if (helper.DoesMatch(child))
                    list.Add(fChild);

                if (list.Count > 0 && helper.StopAfterFirst)
                    break;

                // Because ignore is null here, every child is descended except one that is not a
                // Visual, which becomes null and so equals ignore.
                if (child != ignore)
                {
                    FindDownInTree(list, child, ignore, helper);
                }
            }
        }
 
        internal interface IFinderMatchVisualHelper
        {
            bool DoesMatch(Visual item);
            bool StopAfterFirst
            {
                get;
                set;
            }
        }
        internal class FinderMatchName : IFinderMatchVisualHelper
        {
            private string _name = string.Empty;

            public FinderMatchName(string name)
            {
                _name = name;
            }

            public bool DoesMatch(Visual item)
            {
                bool match = false;
                FrameworkElement fItem = item as FrameworkElement;
                // Only FrameworkElements can match, by an exact, case-sensitive comparison of
                // Name.
                if (fItem != null && fItem.Name == _name)
                {
                    match = true;
                }
                return match;
            }
            
            public bool StopAfterFirst
            {
                get
                {
                    return true;
                }
                set
                {
                }
            }
        }
    }
}
