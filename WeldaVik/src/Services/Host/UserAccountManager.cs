/*
 * Holds a signed-in user's profile and tokens as an IUser. ConfigToken fills both tokens and an
 * expiry from an authorize response, IsValidToken checks them against current UTC time, and the
 * invalidate methods clear them. MapUser builds a separate user from an access profile and leaves
 * the current instance unchanged.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using IdentityModel.Client;
using TORVOVO.Enterprise.Contracts;
using TORVOVO.ShellAppCommunication.HostView;

namespace TORVOVO.Shell.Services.Host
{
    internal class UserAccountManager : IUser
    {
        private const long DebugTokenExpirySecs = 90000;

        public UserAccountManager()
        {
            AccessRights = new AccessRight[0];
        }

        public string Email { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string AccessToken { get; set; }

        public string IdentityToken { get; set; }

        public DateTime TokenExpiryUtc { get; set; }

        public ICompanyPermission CompanyPermission { get; set; }

        /// <summary>
        /// True only when both tokens are non-blank and the expiry has not passed.
        /// </summary>
        public bool IsValidToken()
        {
            if (string.IsNullOrWhiteSpace(IdentityToken) || string.IsNullOrWhiteSpace(AccessToken))
                return false;

            if (TokenExpiryUtc < DateTime.UtcNow)
                return false;

            return true;
        }
        public string UserId { get; set; }
        public bool LoginPending { get; set; }

        public IList<AccessRight> AccessRights { get; set; }

        /// <summary>
        /// A null response leaves tokens and expiry unchanged. Example: ExpiresIn 3600 outside a
        /// debugger sets expiry one hour after now.
        /// </summary>
        public void ConfigToken(AuthorizeResponse auth)
        {
            if (auth == null) return;

            IdentityToken = auth.IdentityToken;
            AccessToken = auth.AccessToken;

            // Outside a debugger, expiry follows the server's ExpiresIn.
            // Under a debugger, expiry is a fixed 90000 s (25 h).
            if (!Debugger.IsAttached)
                TokenExpiryUtc = DateTime.UtcNow.AddSeconds(auth.ExpiresIn);
            else
                TokenExpiryUtc = DateTime.UtcNow.AddSeconds(DebugTokenExpirySecs);
        }

        public void InvalidateAccount()
        {
            InvalidateToken();
            // Only tokens and Email are cleared; names, ids and rights remain.
            Email = null;
        }

        public void InvalidateToken()
        {
            IdentityToken = null;
            AccessToken = null;
            // MinValue keeps the expiry in the past, so IsValidToken fails even if tokens are
            // later set without a new expiry.
            TokenExpiryUtc = DateTime.MinValue;
        }

        public IUser MapUser(UserAccessProfile userProfile)
        {
            if (userProfile == null) throw new ArgumentNullException(nameof(userProfile));

            CompanyPermission company = null;

            if (userProfile.AccessRights != null)
            {
                // Only the first right that has a company is used, with empty roles; with none,
                // company stays null.
                company = userProfile.AccessRights.Where(a => a.Company != null).Select(a => new CompanyPermission
                {
                    CompanyId = a.Company.Id,
                    CompanyName = a.Company.Name,
                    Roles = new string[0]
                }).FirstOrDefault();
            }

            // Tokens are not copied, so the mapped user has no valid token until ConfigToken runs.
            var mappedUser = new UserAccountManager
            {
                FirstName = userProfile.FirstName,
                LastName = userProfile.LastName,
                Email = userProfile.EmailAddress,
                AccessRights = userProfile.AccessRights,
                CompanyPermission = company
            };

            return mappedUser;
        }
    }
}
