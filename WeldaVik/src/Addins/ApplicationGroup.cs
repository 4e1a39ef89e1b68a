using System.Collections.Generic;

namespace TORVOVO.Shell.Addins
{
    /// <summary>
    /// A main application and the extensions that plug into it (by their Extensibility ids).
    /// </summary>
    public class ApplicationGroup
    {
        public ApplicationGroup(string groupId)
        {
            GroupId = groupId;
            Extensions = new List<ApplicationContainer>();
        }

        public string GroupId { get; private set; }

        public ApplicationContainer MainApplication { get; set; }

        public List<ApplicationContainer> Extensions { get; private set; }

        /// <summary>The id of the group's app that is open now; null when none is.</summary>
        public string ActiveAppId { get; set; }
    }
}
