/*
 * Shares loaded resource dictionaries through a static cache keyed by Source Uri. The first
 * instance given a Uri loads it through the base Source and registers itself. Later instances with
 * the same Uri merge that cached instance instead of loading the resource again.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace TORVOVO.Bootstrapper.UI
{
    public class SharedResourceDictionaryBootstrapper : ResourceDictionary
    {
        private static readonly Dictionary<Uri, ResourceDictionary> SharedDictionariesCache = new Dictionary<Uri, ResourceDictionary>();

        private Uri _source;

        public new Uri Source
        {
            get
            {
                return _source;
            }

            set
            {
                _source = value;

                // A null Source makes this lookup throw ArgumentNullException, because Dictionary
                // rejects null keys.
                if (SharedDictionariesCache.ContainsKey(value))
                {
                    MergedDictionaries.Add(SharedDictionariesCache[value]);
                }
                else
                {
                    base.Source = value;
                    SharedDictionariesCache.Add(value, this);
                }
            }
        }
    }
}
