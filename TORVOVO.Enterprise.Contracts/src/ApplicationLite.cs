using System;
using JetBrains.Annotations;

namespace TORVOVO.Enterprise.Contracts
{
    /// <summary>
    /// Foundation object for partner software.
    /// </summary>	
    [PublicAPI, Serializable]
    public class ApplicationLite
    {
        /// <summary>
        /// Reduced application reference holding only the Id and Name.
        /// </summary>
        public string Id { get; set; }

        public string Name { get; set; }
    }
}
