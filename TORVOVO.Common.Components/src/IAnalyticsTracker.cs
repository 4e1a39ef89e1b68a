// Written for the build: a data context that reports its own analytics when its window closes
// (CloseWindowBehavior calls it; the GS1 dialogs' view models implement it).
namespace TORVOVO.Common.Components
{
    public interface IAnalyticsTracker
    {
        void TrackAnalytics();
    }
}
