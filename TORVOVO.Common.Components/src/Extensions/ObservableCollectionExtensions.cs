using System;

namespace TORVOVO.Common.Components.Extensions
{
	public static class ObservableCollectionExtensions
	{
        /// <summary>
        /// Clears a collection and calls Dispose on each element, if those elements implement IDisposable.
        /// </summary>
        /// <typeparam name="T">The type of the elements.</typeparam>
        /// <param name="sourceItems">The collection of elements.</param>
		public static void ClearWithDispose<T>(this System.Collections.ObjectModel.ObservableCollection<T> sourceItems)
		{
			// Null or empty collections are left untouched, so no change notification is raised.
			if (sourceItems != null && sourceItems.Count > 0)
			{
				foreach (T item in sourceItems)
				{
					(item as IDisposable)?.Dispose();
				}

				// Items are disposed before the collection is cleared, so Clear's Reset
				// notification comes after the disposal.
				sourceItems.Clear();
			}
		}
	}
}
