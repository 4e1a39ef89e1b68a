/*
 * A serializable list of UdfCounter items. SerializationSchemeObject writes, reads and clones its
 * counters one by one.
 */
using System;
using System.Collections.ObjectModel;

namespace PrintEngine.UDF.LinkedData.SchemeObjects
{
    [Serializable]
    [Obsolete( "Class obsolete - do not use. Class is saved for the deserialization of older design files." )]
    public class CountersCollection : Collection<UdfCounter>
    {
    }
}
