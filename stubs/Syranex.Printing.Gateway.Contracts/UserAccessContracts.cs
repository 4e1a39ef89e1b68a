// Stand-in for Syranex.Printing.Gateway.Contracts (the gateway's user-access contracts, not
// available): plain data types with the members the enterprise client maps.
using System.Collections.Generic;

namespace Syranex.Printing.Gateway.Contracts
{
    public class UserAccessProfile
    {
        public string Id { get; set; }
        public string EmailAddress { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public bool? SyranexEmployee { get; set; }
        public IList<AccessRight> AccessRights { get; set; }
    }

    public class AccessRight
    {
        public string Id { get; set; }
        public CompanyLite Company { get; set; }
        public ApplicationLite Application { get; set; }
        public ApplicationRole ApplicationRole { get; set; }
        public ExtResource Resource { get; set; }
        public ExtResourceType ResourceType { get; set; }
    }

    public class ApplicationRole
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public IDictionary<string, string> RolePermissions { get; set; }
    }

    public class ApplicationLite
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }

    public class CompanyLite
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }

    public class ExtResource
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }

    public class ExtResourceType
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }
}
