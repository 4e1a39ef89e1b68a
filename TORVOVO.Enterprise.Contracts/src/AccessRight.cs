/*
 * Holds one access grant, tying together a company, an application, a role, a resource and the
 * resource type, as a serializable data object.
 */
using System;
using JetBrains.Annotations;

namespace TORVOVO.Enterprise.Contracts
{
    [PublicAPI, Serializable]
    public class AccessRight
    {
        public string Id { get; set; }
        public CompanyLite Company { get; set; }
        public ApplicationLite Application { get; set; }
        public ApplicationRole ApplicationRole { get; set; }
        public ExtResource Resource { get; set; }
        public ExtResourceType ResourceType { get; set; }
    }
}
