using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;

namespace TORVOVO.Enterprise.Contracts
{
    /// <summary>
    /// Access rights checks read role, resource and resource type names from AccessRight rows and
    /// compare them to the exact, case-sensitive constants at the bottom of this class.
    /// </summary>
    public static class EnterpriseExtensions
    {
        #region access right extensions

        /// <summary>
        /// Gets the list of classifications in which the caller's Application Role is present.
        /// </summary>
        [PublicAPI]
        public static IEnumerable<string> GetReadClassifications(this IEnumerable<AccessRight> accessRights)
        {
            // A null or empty input yields an empty sequence, never null. Only rows with the read
            // role count; write-only rows are not included here.
            return accessRights == null || !accessRights.Any() ? new string[] { } : GetClassifications(accessRights, new []{ ReadClassificationRole });
        }        

        /// <summary>
        /// Gets the list of classifications in which the caller's Application Role is present.
        /// </summary>
        [PublicAPI]
        public static IEnumerable<string> GetWriteClassifications(this IEnumerable<AccessRight> accessRights)
        {
            // Only rows whose role is the write role count, for example a row with role "Write
            // Classification" on resource "Confidential" yields "Confidential".
            return accessRights == null || !accessRights.Any() ? new string[] { } : GetClassifications(accessRights, new[] { WriteClassificationRole });            
        }

        /// <summary>
        /// Determines whether or not the caller can read, and/or edit the classification specified
        /// </summary>
        [PublicAPI]
        public static bool CanUserReadClassification(this IEnumerable<AccessRight> accessRights, string classification)
        {
            // Null or empty rights and a blank classification both deny access.
            if (accessRights == null || !accessRights.Any()) return false;
            if (string.IsNullOrWhiteSpace(classification)) return false;
                       
                           
            // Either role grants read, so a user with only write rights on a classification can
            // also read it.
            var classifications = GetClassifications(accessRights, new[] { ReadClassificationRole, WriteClassificationRole });
            
            // The match against the classification name is ordinal and case-sensitive.
            if (classifications != null && classifications.Any()) return classifications.Contains(classification);
            
            return false;
        }

        /// <summary>
        /// Determines whether or not the caller can edit the classification specified
        /// </summary>
        [PublicAPI]
        public static bool CanUserWriteClassification(this IEnumerable<AccessRight> accessRights, string classification)
        {
            // Null or empty rights and a blank classification both deny write access.
            if (accessRights == null || !accessRights.Any()) return false;
            if (string.IsNullOrWhiteSpace(classification)) return false;
                        
            // Only the write role grants write; read rights alone never do.
            var classifications = GetClassifications(accessRights, new[] { WriteClassificationRole });

            if (classifications != null && classifications.Any()) return classifications.Contains(classification);
            
            return false;
        }

        /// <summary>
        /// Gets a list of Apps the caller has access to.
        /// </summary>
        [PublicAPI]
        public static IEnumerable<string> GetApps(this IEnumerable<AccessRight> accessRights)
        {
            // Returns the resource Ids, not Names, of rows whose resource type is the apps type;
            // rows with a blank Id or type are skipped.
            return accessRights == null || !accessRights.Any() ? new string[] { } : 
                accessRights.Where(ar => !string.IsNullOrWhiteSpace(ar.Resource?.Id) && 
                !string.IsNullOrWhiteSpace(ar.ResourceType?.Name) && ar.ResourceType.Name == VelmenixAppResourceType).Select(ar => ar.Resource.Id);
        }

        /// <summary>
        /// Determines whether or not the caller is an administrator for Velmenix Enterprise Server.
        /// </summary>
        [PublicAPI]
        public static bool IsAdmin(this IEnumerable<AccessRight> accessRights)
        {
            if (accessRights == null || !accessRights.Any()) return false;   
            // Admin status comes from the role name alone, whatever resource or company the row
            // refers to.
            var isAdmin = accessRights.Where(ar => !string.IsNullOrWhiteSpace(ar.ApplicationRole?.Name) && ar.ApplicationRole.Name == VelmenixEnterpriseAdminAccess).Any();
            return isAdmin;
        }

        #endregion

        #region label lock extensions

        /// <summary>
        /// Safely determines whether or not a label is currently locked.
        /// </summary>
        [PublicAPI]
        public static bool IsLocked(this LabelLock source)
        {
            // A null lock or a blank LockedBy both count as unlocked.
            if (source == null) return false;
            if (string.IsNullOrWhiteSpace(source.LockedBy)) return false;
            return true;
        }

        /// <summary>
        /// Determines whether or not a label's lock is currently active and whether or not the lock is 
        /// owned by the caller.
        /// </summary>
        [PublicAPI]
        public static bool OwnsLock(this LabelLock source, string lockedBy)
        {
            // Ownership compares only LockedBy, case-insensitively; DeviceId is not checked.
            if (!IsLocked(source)) return false;
            if (string.IsNullOrWhiteSpace(lockedBy)) return false;
            if (source.LockedBy.ToUpperInvariant() == lockedBy.ToUpperInvariant()) return true;
            return false;
        }

        #endregion

        #region user profile extensions

        /// <summary>
        /// Informs the caller of the cumulative first name and last name with a single white space separating the two names.
        /// </summary>
        [PublicAPI]
        public static string GetFullName(this UserAccessProfile userAccessProfile)
        {
            // A null profile gives an empty string; with only one name set, the trailing space is
            // removed by Trim.
            string fullName = "";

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

            // For example "Ana" and "Ruiz" give "Ana Ruiz", and a blank first name with "Ruiz"
            // gives "Ruiz".
            return fullName.Trim();
        }
        #endregion

        #region private methods

        /// <summary>
        /// Keeps rows whose resource type is the classifications type and whose role is in
        /// appRoles, yielding the resource Name; rows missing any of these names are skipped.
        /// </summary>
        private static IEnumerable<string> GetClassifications(IEnumerable<AccessRight> accessRights, IEnumerable<string> appRoles)
        {
            return accessRights == null || !accessRights.Any() ? new string[] { } :
                appRoles == null || !appRoles.Any() ? new string[] { } :
                accessRights.Where(ar => !string.IsNullOrWhiteSpace(ar.ApplicationRole?.Name) &&
                !string.IsNullOrWhiteSpace(ar.Resource?.Name) && !string.IsNullOrWhiteSpace(ar.ResourceType?.Name)
                && ar.ResourceType.Name == ClassificationsResourceType && appRoles.Contains(ar.ApplicationRole.Name)).Select(ar => ar.Resource.Name);
        }

        #endregion

        #region constants

        /// <summary>
        /// These values are compared exactly against names returned by the server, so changing the
        /// case or spacing stops matches.
        /// </summary>
        private const string VelmenixAppAccessRole = "VELMENIX App Access";
        private const string ReadClassificationRole = "Read Classification";
        private const string WriteClassificationRole = "Write Classification";
        private const string VelmenixAppResourceType = "VELMENIX Apps";
        private const string ClassificationsResourceType = "Classifications";
        private const string VelmenixEnterpriseAdminAccess = "Admin";

        #endregion
    }
}
