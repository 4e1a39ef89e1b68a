/*
 * Loads each resource dictionary URI once per process and shares the loaded instance. The first
 * dictionary given a Source loads it and stores itself in a static cache. Later dictionaries with
 * the same Source merge the cached instance instead of loading again. After the first load, merged
 * dictionaries are walked recursively by enumerating their entries, except those whose source
 * contains ExtensionsBar or ExtrasControl.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;

namespace TORVOVO.Presentation
{
	public class SharedResourceDictionary : ResourceDictionary
	{
	    // Private Static Fields //
		private static readonly Dictionary<Uri, ResourceDictionary> SharedDictionariesCache = new Dictionary<Uri, ResourceDictionary>();

	    // Private Fields //
		private Uri _source;

	    // Properties //
		public new Uri Source
		{
			get { return this._source; }
			set
			{
				this._source = value;
				if (SharedResourceDictionary.SharedDictionariesCache.ContainsKey(value))
				{
					MergedDictionaries.Add(SharedResourceDictionary.SharedDictionariesCache[value]);
				}
				else
				{
					base.Source = value;
					SharedResourceDictionary.SharedDictionariesCache.Add(value, this);

					foreach (ResourceDictionary resourceDictionary in MergedDictionaries)
					{
						if (resourceDictionary.Source != null && 
							(resourceDictionary.Source.ToString().Contains("ExtensionsBar") || 
							resourceDictionary.Source.ToString().Contains("ExtrasControl"))) 
						{ }
						else 
							WalkDictionary(resourceDictionary);

					}
				}
			}
		}

	    // Private Static Methods //
		private static void WalkDictionary(ResourceDictionary resources)
		{
			// Each entry is enumerated but not used; only the enumeration itself runs. Nested
			// merged dictionaries are then walked the same way.
			foreach (DictionaryEntry _ in resources) { }

			foreach (ResourceDictionary mergedDictionary in resources.MergedDictionaries) 
				WalkDictionary(mergedDictionary);
		}
	}
}
