using System;
using System.Collections.Generic;
using System.Linq;
using Syranex.GS1.Models;
using Syranex.GS1.Interfaces;

namespace Syranex.GS1.Services
{
    /// <summary>
    /// Implementation of IGs1Search interface for searching GS1 ElementStrings
    /// </summary>
    public class Gs1Search : IGs1Search
    {
        /// <summary>
        /// Searches an array of ElementString objects based on search term
        /// Search applied to applicationIdentifier and description
        /// </summary>
        /// <param name="searchTerm">searchTerm entered in UI search filter</param>
        /// <param name="elementStrings">List of ElementStrings</param>
        public List<ElementString> Search(string searchTerm, IList<ElementString> elementStrings)
        {
            // Return empty list if elementStrings is null
            if (elementStrings == null)
            {
                // Null input yields a new empty list rather than null, so callers can always
                // enumerate the result.
                return new List<ElementString>();
            }

            // Return copy of elementStrings if search term is null, empty or whitespace
            if (string.IsNullOrWhiteSpace(searchTerm))
            {
                // Returns a new list, so callers may modify the result without touching the input.
                return elementStrings.ToList();
            }

            // Lowercased once; only descriptions are lowercased before matching, so identifiers
            // match case-sensitively against the lowered term.
            var lowerSearchTerm = searchTerm.ToLowerInvariant();

            // Search applicationIdentifier and description separately
            var appIdResults = elementStrings.Where(s => s.applicationIdentifier != null &&
                                                         s.applicationIdentifier.Contains(lowerSearchTerm)).ToList();
            // Distinct uses the element type's own equality, so two equal-valued entries may
            // collapse into one.
            var descriptionResults = elementStrings.Where(s => s.description != null &&
                                                               s.description.ToLowerInvariant().Contains(lowerSearchTerm)).ToList();

            // Merge total without duplicates.
            var totalList = appIdResults.Count > 0 && descriptionResults.Count > 0 ?
                            appIdResults.Concat(descriptionResults).Distinct().ToList() :
                            (appIdResults.Count > 0 ? appIdResults : descriptionResults);
            
            // When only one source matched, that source's list is returned as-is, in input order,
            // without deduplication.
            return totalList;
        }
    }
}
