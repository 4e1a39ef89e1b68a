// Stand-in for Prism.Events.ThreadOption (Prism is not served by NuGet here).
namespace Prism.Events
{
    /// <summary>Where a subscriber is called when its event is published.</summary>
    public enum ThreadOption
    {
        /// <summary>On the thread that publishes.</summary>
        PublisherThread,
        /// <summary>Through the synchronization context the aggregator was built on.</summary>
        UIThread,
        /// <summary>On a thread-pool thread.</summary>
        BackgroundThread
    }
}
