namespace TORVOVO.ShellAppCommunication.AddInView
{
    /// <summary>The signed-in enterprise user.</summary>
    public interface IUser
    {
        string Email { get; }

        string FirstName { get; }

        string LastName { get; }

        string AccessToken { get; }

        /// <summary>Null when the user acts under no company.</summary>
        ICompanyPermission CompanyPermission { get; }

        bool IsValidToken();
    }

    public interface ICompanyPermission
    {
        string CompanyId { get; }

        string CompanyName { get; }

        string[] Roles { get; }
    }
}
