/*
 * Fixes the settings view to simple query mode behind a parameterless constructor.
 */
namespace DaEventViewerRuntime.UI
{
    public class EventViewerSettingsSimple : EventViewerSettings
    {
        public EventViewerSettingsSimple()
            : base(EventViewerQueryMode.Simple)
        {
        }
    }
}
