using System;
using System.Collections.Generic;

namespace PrintEngine.UDF
{
    /// <summary>
    /// The regions (sides) or the template regions of a design.
    /// </summary>
    [Serializable]
    public class RegionCollection : List<Region>
    {
    }
}
