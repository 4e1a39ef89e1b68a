using System;
using System.Collections.Generic;
using JetBrains.Annotations;

namespace TORVOVO.Enterprise.Contracts
{
    /// <summary>
    /// Foundation object for partner software. Assigned permissions and roles at the Company level.
    /// </summary>	
    [PublicAPI, Serializable]
    public class Application
    {
        /// <summary>
        /// The collections start empty rather than null.
        /// </summary>
        public Application()
        {
            PermissionDefinitions = new List<string>();
            ApplicationRoles = new List<ApplicationRole>();
        }

        /// <summary>
        /// Application record with its permission definitions and roles.
        /// </summary>
        public string Id { get; set; }

        public string Name { get; set; }

        public IList<string> PermissionDefinitions { get; set; }

        public IList<ApplicationRole> ApplicationRoles { get; set; }
    }
}
