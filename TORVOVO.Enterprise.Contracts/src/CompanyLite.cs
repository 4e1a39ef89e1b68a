using System;
using JetBrains.Annotations;

namespace TORVOVO.Enterprise.Contracts
{
    /// <summary>
    /// Organization or entity that equates a logical grouping of users.
    /// </summary>	
    [PublicAPI, Serializable]
    public class CompanyLite
    {
        /// <summary>
        /// Reduced company reference holding only the Id and Name.
        /// </summary>
        public string Id { get; set; }

        public string Name { get; set; }
    }
}
