using System;
using System.Collections.Generic;
using JetBrains.Annotations;

namespace TORVOVO.Enterprise.Contracts
{
    /// <summary>
    /// Object defines the resources that a User has access to and the type of access they can retrieve.
    /// Users are not assigned roles directly. Instead, users are assigned roles and that role
    /// is used to guard access to protected resources.
    /// </summary>
    /// <remarks>
    /// <para>
    /// Roles are assigned to users. In this implementation, a given user can only be in one role,
    /// as assigned by the parent entity (Access Right) that defines the user, application, role, and resource.
    /// This is done so that each user has one and only role within an company. Each role can have many permissions.
    /// </para>
    /// </remarks>
    [PublicAPI, Serializable]
    public class ApplicationRole
    {
        /// <summary>
        /// RolePermissions starts as an empty dictionary, not null.
        /// </summary>
        public ApplicationRole()
        {
            RolePermissions = new Dictionary<string, string>();
        }

        public string Id { get; set; }

        /// <summary>
        /// Role checks in EnterpriseExtensions compare this Name exactly.
        /// </summary>
        public string Name { get; set; }

        public IDictionary<string, string> RolePermissions { get; set; }
    }
}
