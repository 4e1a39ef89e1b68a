/*
 * Generic string-keyed image store; HasImage lets a caller test a key before calling GetImage, and
 * GetImageKeys enumerates what is held.
 */
using System.Collections.Generic;

namespace PrintEngine.UDF
{
    public interface IImageCache<T>
    {
        void AddImage(string key, T image);
        void RemoveImage(string key);
        void Clear();

        bool HasImage(string key);
        T GetImage(string key);
        IEnumerable<string> GetImageKeys();
    }
}
