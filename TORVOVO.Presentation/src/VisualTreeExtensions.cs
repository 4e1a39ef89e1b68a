using System;
using System.Windows;
using System.Windows.Media;

namespace TORVOVO.Presentation
{
	public static class VisualTreeExtensions
	{
		/// <summary>
		/// The first descendant of type T (that matches the filter, if one is given), searched
		/// breadth first; null if there is none.
		/// </summary>
		public static T GetChild<T>(this DependencyObject parent, Func<T, bool> filter = null) where T : DependencyObject
		{
			if (parent == null) return null;
			var queue = new System.Collections.Generic.Queue<DependencyObject>();
			queue.Enqueue(parent);
			while (queue.Count > 0)
			{
				var current = queue.Dequeue();
				var count = VisualTreeHelper.GetChildrenCount(current);
				for (int i = 0; i < count; i++)
				{
					var child = VisualTreeHelper.GetChild(current, i);
					if (child is T match && (filter == null || filter(match)))
						return match;
					queue.Enqueue(child);
				}
			}
			return null;
		}
	}
}
