using System;

namespace PrintEngine.UDF
{
    /// <summary>
    /// Class encapsulating graphic pick-lists entry
    /// </summary>
    public class GraphicPicklistEntry
    {
        #region Properties
        /// <summary>
        /// Returns true if current picklist entry is a Syranex SVG dynamic graphic object
        /// </summary>
        public bool IsSyranexSvg { get; set; } = false;

        /// <summary>
        /// Byte representation of the image
        /// </summary>
        public byte[] ImageBytes { get; set; } = new byte[0];
        #endregion

        /// <summary>
        /// Creates a copy of current graphic picklist entry.
        /// </summary>
        public GraphicPicklistEntry Clone()
        {

            GraphicPicklistEntry deepClone = new GraphicPicklistEntry()
            {
                ImageBytes = (byte[])ImageBytes.Clone(),
                IsSyranexSvg = IsSyranexSvg
            };

            return deepClone;
        }
    }
}
