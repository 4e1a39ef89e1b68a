using System;

namespace PrintEngine.UDF.Version1.LinkedData.SchemeObjects
{
    /// <summary>
    /// This is source building (Setting)'s enum to OR each value.
    /// Define which scheme being serialized when request done.
    /// It is to make serialized scheme lighter.
    /// </summary>
    [Serializable]
    public enum SerializationType
    {
        /// <summary>
        /// Do not serialize worksheet, somefills, linktables and detailcards
        /// </summary>
        QuickSerialization = 0,
        /// <summary>
        /// Serialize everything, worksheet, linktable(linkrow), somefills and detailcard
        /// </summary>
        AdvancedSerialization = 1,
        /// <summary>
        /// The Do110BlockSerialization.
        /// </summary>
        Do110BlockSerialization = 2
    }
}
