/*
 * Stores images under string keys in a dictionary. The first image added under a key stays until
 * it is removed, because AddImage ignores a key already present. RemoveImage and GetImage quietly
 * accept missing keys.
 */
using System.Collections;
using System.Collections.Generic;

namespace PrintEngine.UDF
{
    public class MonoImageCache<T> : IImageCache<T> where T : class
    {
        private readonly Dictionary<string, T> _monoImageCache = new Dictionary<string, T>();
        public void AddImage(string key, T image)
        {
            if (!_monoImageCache.ContainsKey(key))
            {
                _monoImageCache.Add(key, image);
            }
        }

        public void RemoveImage(string key)
        {
            if (_monoImageCache.ContainsKey(key))
            {
                _monoImageCache.Remove(key);
            }
        }

        public void Clear()
        {
            _monoImageCache.Clear();
        }

        public bool HasImage(string key)
        {
            return _monoImageCache.ContainsKey(key);
        }

        /// <summary>
        /// A missing key gives default(T), which is null here because T is a class, so callers test
        /// for null instead of catching an exception.
        /// </summary>
        public T GetImage(string key)
        {
            if(!_monoImageCache.ContainsKey(key))
            {
                return default(T);
            }
            return _monoImageCache[key];
        }

        /// <summary>
        /// This is the cache's live key collection: adding or removing images while a caller
        /// enumerates it makes the enumeration throw.
        /// </summary>
        public IEnumerable<string> GetImageKeys()
        {
            return _monoImageCache.Keys;
        }
    }
}
