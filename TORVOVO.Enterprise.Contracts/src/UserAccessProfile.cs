using System;
using System.Collections.Generic;
using JetBrains.Annotations;

namespace TORVOVO.Enterprise.Contracts
{
    [PublicAPI, Serializable]
    public class UserAccessProfile
    {
        /// <summary>
        /// AccessRights starts as an empty list, so the extension checks see no rights rather than
        /// null.
        /// </summary>
        public UserAccessProfile()
        {
            AccessRights = new List<AccessRight>();
        }

        /// <summary>
        /// Active Directory Id or Velmenix Enterprise unique id.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Unique login email account of the user.
        /// </summary>		
        public string EmailAddress { get; set; }

        /// <summary>
        /// The user's first name.
        /// </summary>
        public string FirstName { get; set; }

        /// <summary>
        /// The user's last name.
        /// </summary>
        public string LastName { get; set; }

        /// <summary>
        /// Determines company membership.
        /// </summary>	
        public bool? SyranexEmployee { get; set; }

        /// <summary>
        /// Defines a list of a user's permission and role sets in an 'Access Right table' format.
        /// </summary>			
        public IList<AccessRight> AccessRights { get; set; }
    }
}
