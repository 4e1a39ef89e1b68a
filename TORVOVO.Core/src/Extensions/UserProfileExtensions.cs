/*
 * Builds a display name from a user's first and last names, skipping either one when it is null or
 * empty.
 */
using TORVOVO.ShellAppCommunication.AddInView;

namespace TORVOVO.Core.Extensions
{
    public static class UserProfileExtensions
    {
        public static string GetFullName(this IUser userAccessProfile)
        {
            var fullName = "";

            if (userAccessProfile == null)
            {
                return string.Empty;
            }

            if (!string.IsNullOrEmpty(userAccessProfile.FirstName))
            {
                fullName += userAccessProfile.FirstName;
                fullName += " ";
            }

            if (!string.IsNullOrEmpty(userAccessProfile.LastName))
            {
                fullName += userAccessProfile.LastName;
            }

            // Trim removes the trailing space left when only FirstName is set, e.g. "Ann " becomes
            // "Ann"; a null user or no names gives an empty string.
            return fullName.Trim();
        }
    }
}
