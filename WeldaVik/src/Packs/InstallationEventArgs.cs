/*
 * Event data naming an installed item's type and name, with a flag a handler can set to cancel and
 * a flag marking the final item.
 */
using System;

namespace TORVOVO.Shell.Packs
{
    public class InstallationEventArgs : EventArgs
    {
        public string Type { get; set; }
        public string Name { get; set; }
        public string[] AffectedApps { get; set; }
        public bool Canceled { get; set; }
        public bool IsLastItem { get; set; }

        public InstallationEventArgs(string type, string name)
        {
            Type = type;
            Name = name;
            Canceled = false;
            // New instances default to not canceled and to being the last item.
            IsLastItem = true;
        }
    }
}
