using System.Collections.Generic;

namespace PrintEngine.LabelPartsDB
{
	public static class CollectionExtensions
	{
		/// <summary>
		/// Adds a range of items to a collection
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="collection"></param>
		/// <param name="range"></param>
		public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> range)
		{
			// Items are added one by one, so an ObservableCollection raises one notification per
			// item; a null range throws.
			foreach (var item in range)
			{
				collection.Add(item);
			}
		}
	}
}
