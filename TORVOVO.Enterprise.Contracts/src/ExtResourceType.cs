/*
 * Serializable id and name; the extension methods filter access rights by its Name.
 */
using System;
using JetBrains.Annotations;

namespace TORVOVO.Enterprise.Contracts
{
    [PublicAPI, Serializable]
    public class ExtResourceType
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }
}
