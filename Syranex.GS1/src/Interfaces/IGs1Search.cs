using Syranex.GS1.Models;
using System.Collections.Generic;

namespace Syranex.GS1.Interfaces
{
    /// <summary>
    /// Service responsible for searching GS1 element strings
    /// </summary>
    public interface IGs1Search
    {
        /// <summary>
        /// Searches element strings by application identifier or description
        /// </summary>
        /// <param name="searchTerm">Term to search for (application identifier or description)</param>
        /// <param name="elementStrings">Element string declarations to search within</param>
        /// <returns>List of matching element strings</returns>
        List<ElementString> Search(string searchTerm, IList<ElementString> elementStrings);
    }
}
