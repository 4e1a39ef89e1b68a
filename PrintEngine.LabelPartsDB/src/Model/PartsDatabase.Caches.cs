// The other half of partial class PartsDatabase: the colour caches it clears with its data.
using System;

namespace PrintEngine.LabelPartsDB
{
    public partial class PartsDatabase
    {
        /// <summary>
        /// Clears the shared colour-name translations (the static ColorTranslationsCache class).
        /// </summary>
        private CacheClearer ColorTranslationsCache { get; } = new CacheClearer(PrintEngine.LabelPartsDB.ColorTranslationsCache.Clear);

        /// <summary>
        /// Clears the shared colour-id to English-name map (the static ColorIdCache class).
        /// </summary>
        private CacheClearer ColorIdCache { get; } = new CacheClearer(PrintEngine.LabelPartsDB.ColorIdCache.Clear);

        private sealed class CacheClearer
        {
            private readonly Action _clear;

            public CacheClearer(Action clear)
            {
                _clear = clear;
            }

            public void Clear()
            {
                _clear();
            }
        }
    }
}
