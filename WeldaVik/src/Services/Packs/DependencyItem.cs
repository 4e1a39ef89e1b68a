/*
 * Describes one dependency by its type, name and Version.
 */
using System;

namespace TORVOVO.Shell.Services.Packs
{
    public class DependencyItem
    {
        public string Type { get; set; }
        public string Name { get; set; }
        public Version Version { get; set; }
    }

}
