/*
 * Serializable id-and-name pair naming the resource an access right grants.
 */
using System;
using JetBrains.Annotations;

namespace TORVOVO.Enterprise.Contracts
{
    [PublicAPI, Serializable]
    public class ExtResource
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }
}
