using System;

namespace PrintEngine.Common
{
    /// <summary>
    /// IDs of the UDF's own parts that the data-binding code names through PrintEngine.Common.
    /// </summary>
    internal static class Constants
    {
        /// <summary>ID of the BasicDataLayoutManager (the default layout of a data scheme).</summary>
        public static readonly Guid BasicDataLayoutManagerId = new Guid("0B6E3C2A-5F4D-4E7B-9A1C-2D8F6E4B3A10");
    }
}
