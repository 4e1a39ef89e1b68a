/*
 * Holds one company's id, name and role list as a settable implementation of ICompanyPermission.
 */
using TORVOVO.ShellAppCommunication.HostView;

namespace TORVOVO.Shell.Services.Host
{
    public class CompanyPermission : ICompanyPermission
    {
        public string CompanyId { get; set; }

        public string CompanyName { get; set; }

        public string[] Roles { get; set; }
    }
}
