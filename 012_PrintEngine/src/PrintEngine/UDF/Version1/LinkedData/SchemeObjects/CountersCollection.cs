using System;
using System.Collections.ObjectModel;

namespace PrintEngine.UDF.Version1.LinkedData.SchemeObjects
{
    /// <summary>
    /// The counters of a version-1 serialization scheme, kept under their own collection type name.
    /// </summary>
    [Serializable]
    public class CountersCollection : Collection<UdfCounter>
    {
    }
}
