/*
 * Holds a component's identifier, display name and parsed version together.
 */
using System;

namespace TORVOVO.Licensing.Presentation
{
    public class ComponentInfo
    {
        public string ComponentId { get; set; }
        public string Name { get; set; }
        public Version Version { get; set; }
    }
}
