/*
 * Plain data holder pairing a component's identifier and name with its Version.
 */
using System;

namespace TORVOVO.Shell.AppStore
{
    public class ComponentInfo
    {
        public string ComponentId { get; set; }
        public string Name { get; set; }
        public Version Version { get; set; }
    }
}
