using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using JetBrains.Annotations;

namespace TORVOVO.Enterprise.Contracts
{
    /// <summary>
    /// Defines a client to perform authorization methods for a VELMENIX Enterprise Service Authority Server.
    /// </summary>
    public interface IEnterpriseUserAccessClient : IDisposable
    {
        #region ping

        /// <summary>
        /// Gets the device id which is inserted into VELMENIX Enterprise Server's request headers.
        /// </summary>
        [PublicAPI]
        string DeviceId { get; }

        /// <summary>
        /// Pings the Velmenix Enterprise Server.
        /// </summary>		
        [PublicAPI]
        bool Ping();

        /// <summary>
        /// Pings the Velmenix Enterprise Server.
        /// </summary>
        [PublicAPI]
        Task<bool> PingAsync();

        #endregion

        #region user profile

        /// <summary>
        /// Searches for a user's profile by email address, Obsolete, for internal use only.
        /// </summary>
        /// <param name="email">The user's email Login</param>
        [Obsolete("GetUserProfile is obsolete, use GetUserByEmail instead.")]
        [PublicAPI]
        UserAccessProfile GetUserProfile(string email);

        /// <summary>
        /// Searches for a user's profile by email address, Obsolete, for internal use only.
        /// </summary>
        /// <param name="email">The user's email Login</param>
        [Obsolete("GetUserProfileAsync is obsolete, use GetUserByEmailAsync instead.")]
        [PublicAPI]
        Task<UserAccessProfile> GetUserProfileAsync(string email);      
        
        /// <summary>
        /// Search for a user's profile by email address. The user's access rights and permissions are cached on Velmenix Enterprise Server.
        /// </summary>
        /// <param name="email">The user's email Login</param>
        /// <param name="forceRefresh">If true, forces a retrieval skipping the cache</param>		
        [PublicAPI]
        UserAccessProfile GetUserByEmail(string email, bool forceRefresh = false);

        /// <summary>
        /// Search for a user's profile by email address. The user's access rights and permissions are cached on Velmenix Enterprise Server.
        /// </summary>
        /// <param name="email">The user's email Login</param>
        /// <param name="forceRefresh">If true, forces a retrieval skipping the cache</param>		
        [PublicAPI]
        Task<UserAccessProfile> GetUserByEmailAsync(string email, bool forceRefresh = false);       
     
        /// <summary>
        /// Search for a user's profile by their UserId (Real Id). If the user Id was created via a user migration, then
        /// the Id is expected to be the Velmenix Enterprise Server id.
        /// </summary>
        /// <param name="id">The user's Login Id</param>
        /// <param name="forceRefresh">If true, forces a retrieval skipping the cache</param>		
        [PublicAPI]
        UserAccessProfile GetUserById(string id, bool forceRefresh = false);

        /// <summary>
        /// Search for a user's profile by their UserId (Real Id). If the user Id was created via a user migration, then
        /// the Id is expected to be the Velmenix Enterprise Server id.
        /// </summary>
        /// <param name="id">The user's Login Id</param>
        /// <param name="forceRefresh">If true, forces a retrieval skipping the cache</param>	
        [PublicAPI]
        Task<UserAccessProfile> GetUserByIdAsync(string id, bool forceRefresh = false);    
       
        /// <summary>
        /// Impersonates a user on Velmenix Enterprise Server, saving their user profile on the Server.
        /// </summary>		
        [PublicAPI]
        void SaveUserProfile(UserAccessProfile userProfile);      
      
        /// <summary>
        /// Deletes a user profile by their email address. Obsolete, please use DeleteUserByEmail instead.
        /// </summary>
        /// <param name="email">The user's Login email</param>		
        [Obsolete("DeleteUserProfile is obsolete, use DeleteUserByEmail instead.")]
        [PublicAPI]
        void DeleteUserProfile(string email);
        
        /// <summary>
        /// Deletes a user profile by their email address.
        /// </summary>
        /// <param name="email">The user's Login email</param>
        [PublicAPI]
        void DeleteUserByEmail(string email);
      
        /// <summary>
        /// Deletes a user profile by their unique user Login id.
        /// </summary>
        /// <param name="id">The user's Login id</param>	
        [PublicAPI]
        void DeleteUserById(string id);

        #endregion

        #region user access rights

        /// <summary>
        /// Gets the companies a user is a member of.
        /// </summary>
        /// <param name="userId">Active Directory id of the user</param>
        /// <param name="applicationId">The application scope makes we retrieve companies assigned to this application's specific scope</param>
        /// <param name="forceRefresh">If true, forces the API to reload the Member objects instead of using the cache</param>		
        [PublicAPI]
        IEnumerable<CompanyLite> GetUserCompanies(string userId, string applicationId, bool forceRefresh = false);

        /// <summary>
        /// Gets the companies a user is a member of.
        /// </summary>
        /// <param name="userId">Active Directory id of the user</param>
        /// <param name="applicationId">The application scope makes we retrieve companies assigned to this application's specific scope</param>
        /// <param name="forceRefresh">If true, forces the API to reload the Member objects instead of using the cache</param>		
        [PublicAPI]
        Task<IEnumerable<CompanyLite>> GetUserCompaniesAsync(string userId, string applicationId, bool forceRefresh = false);

        /// <summary>
        /// Gets the union or combination of all the users access rights and unique permission sets for a particular user.
        /// Note: It is possible for a user to be either assigned to a missing company, 
        /// application, or role (all of which have been removed by an administrator). If this is the case,
        /// an empty `IEnumerable&lt;AccessRight&gt;` implementation will be returned.
        /// </summary>
        /// <param name="userId">Active Directory id of the user</param>
        /// <param name="companyId">The Login may belong to multiple companys and the get access is made by company</param>
        /// <param name="applicationId">The application Login may belong to multiple applications and the get access is made by application.</param>
        /// <param name="forceRefresh">If true, forces the API to reload the Member objects instead of using the cache</param>
        [PublicAPI]
        IEnumerable<AccessRight> GetUserAccess(string userId, string companyId, string applicationId, bool forceRefresh = false);

        /// <summary>
        /// Gets the union or combination of all the users access rights and unique permission sets for a particular user.
        /// Note: It is possible for a user to be either assigned to a missing company, 
        /// application, or role (all of which have been removed by an administrator). If this is the case,
        /// an empty `IEnumerable&lt;AccessRight&gt;` implementation will be returned.
        /// </summary>
        /// <param name="userId">Active Directory id of the user</param>
        /// <param name="companyId">The Login may belong to multiple companys and the get access is made by company</param>
        /// <param name="applicationId">The application Login may belong to multiple applications and the get access is made by application.</param>
        /// <param name="forceRefresh">If true, forces the API to reload the Member objects instead of using the cache</param>
        [PublicAPI]
        Task<IEnumerable<AccessRight>> GetUserAccessAsync(string userId, string companyId, string applicationId, bool forceRefresh = false);

        #endregion
    }
}
