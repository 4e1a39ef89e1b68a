/*
 * Carries search hits in Result, a TotalCount of matches and a ContinuationToken string; T must be
 * a class with a parameterless constructor.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;

namespace TORVOVO.Enterprise.Contracts
{
    /// <summary>
    /// Search operation result.
    /// </summary>
    [PublicAPI, Serializable]
    public class SearchResult<T> where T : class, new()
    {
        [PublicAPI]
        public int TotalCount { get; set; }

        [PublicAPI]
        public string ContinuationToken { get; set; }

        [PublicAPI]
        public IList<T> Result { get; set; }
    }
}
