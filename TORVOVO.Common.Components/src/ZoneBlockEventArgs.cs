using System;
using PrintEngine.LabelPartsDB;
using PrintEngine.UDF;

namespace TORVOVO.Common.Components
{
    /// <summary>
    /// Carries a design and part for zone block requests; Tag holds extra data for the caller, and
    /// StoreOldBlocks is a string marker that callers may use.
    /// </summary>
    public class ZoneBlockEventArgs : EventArgs
    {
        /// <summary>
        /// A mutable public static field, so any code can change this value globally.
        /// </summary>
        public static string StoreOldBlocks = "StoreOldBlocks";

        /// <summary>
        ///     The label design associated with the request.
        /// </summary>
        public Design Design { get; set; }

        /// <summary>
        ///     The label part info associated with the request.
        /// </summary>
        public LabelPartInfo PartInfo { get; set; }

        /// <summary>
        ///     An additional object associated with the request.
        /// </summary>
        public object Tag { get; set; }

        /// <summary>
        ///     Constructor for ZoneBlockEventArgs().
        /// </summary>
        /// <param name="design">The label design associated with the request.</param>
        /// <param name="partInfo">The Label Part info associated with the request.</param>
        public ZoneBlockEventArgs(Design design, LabelPartInfo partInfo)
        {
            Design = design;
            PartInfo = partInfo;
        }
    }
}
