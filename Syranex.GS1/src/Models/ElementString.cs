using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Syranex.GS1.Models
{
    /// <summary>
    /// Definition model for one GS1 Application Identifier (AI) entry.
    /// Includes AI metadata, format rules, and association constraints.
    /// </summary>
    [Serializable]
    public class ElementString
    {
        /// <summary>
        /// Names are lowercase to match the JSON definition keys they are read from.
        /// </summary>
        public string applicationIdentifier { get; set; } = string.Empty;

        public string formatString { get; set; } = string.Empty;

        public string description { get; set; } = string.Empty;

        public string regex { get; set; } = string.Empty;

        public string note { get; set; } = string.Empty;

        public string title { get; set; } = string.Empty;

        /// <summary>
        /// Null is treated as false by the element model, which treats the AI as fixed-length.
        /// </summary>
        public Nullable<bool> separatorRequired { get; set; }

        /// <summary>
        /// Defaults to empty rather than null, but deserialized data can still set it to null, so
        /// readers check for both.
        /// </summary>
        public ElementStringComponents[] components { get; set; } = Array.Empty<ElementStringComponents>();

        public bool checkDigit { get; set; }

        /// <summary>
        /// Association rules that must be respected when this AI is used.
        /// </summary>
        [field: NonSerialized]
        public List<JToken> requires { get; set; }

        /// <summary>
        /// Association rules that are incompatible with this AI.
        /// </summary>
        [field: NonSerialized]
        public List<JToken> excludes { get; set; }

        /// <summary>
        /// Simple list-style "requires" list used by some definition sources.
        /// </summary>
        public string requiredIdentifiers { get; set; }

        /// <summary>
        /// Simple list-style "excludes" list used by some definition sources.
        /// </summary>
        public string excludedIdentifiers { get; set; }
    }

    /// <summary>
    /// One value segment inside an AI element definition.
    /// </summary>
    [Serializable]
    public class ElementStringComponents
    {
        /// <summary>
        /// One segment of the AI value; type "N" marks it as numeric for IsNumericInput.
        /// </summary>
        public bool optional { get; set; }

        public string type { get; set; } = string.Empty;

        public bool fixedLength { get; set; }

        public Nullable<int> length { get; set; }

        public string format { get; set; } = string.Empty;

        public Nullable<bool> checkDigit { get; set; }

        public Nullable<bool> key { get; set; }
    }

    /// <summary>
    /// Legacy helper shape for excluded AI index arrays.
    /// </summary>
    public class ElementStringExcludes
    {
        /// <summary>
        /// Kept only as a data shape; nothing in the shown code reads these helper classes.
        /// </summary>
        public string[] excludes { get; set; } = Array.Empty<string>();
    }

    /// <summary>
    /// Legacy helper shape for required AI index arrays.
    /// </summary>
    public class ElementStringRequires
    {
        public string[] requires { get; set; } = Array.Empty<string>();
    }
}
