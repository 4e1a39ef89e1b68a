using System;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace TELRALOR.Common.Objects.UI;
/// <summary>
/// Creating a UIBlockDetector causes the current thread to become responsible
/// for being watchdog to itself to ensure that it's UI thread doesn't freeze up
/// for too long.
/// </summary>
public class UIBlockDetector
{
    /// <summary>
    /// A reference to the Timer that does the periodic timeout checking.
    /// This reference is placed here because it would be collected
    /// if a reference strong enough weren't kept some where.
    /// Although this may look like a leaked resource, there can only ever be one
    /// and it should get clean up when the main window closes and the 
    /// static members are unloaded.
    /// </summary>
    private static Timer _timer;

    /// <summary>
    /// To use a UIBlockDetector, simple create one right away in 
    /// the start of the thread that should not be allowed to block
    /// for more than maxFreezeTimeInMilliseconds.
    /// </summary>
    /// <param name="maxFreezeTimeInMilliseconds">
    /// the amount of time the thread should be allowed to 
    /// block for.  By default, this is 200 milliseconds.
    /// </param>
    public UIBlockDetector(int maxFreezeTimeInMilliseconds = 200)
    {
        // Create a timestamp object that can be updated from the UI thread,
        // but checked from the Timer thread.
        var sw = new Stopwatch();

        // Create a timer that will trigger *on* the UI thread every x milliseconds
        // and update the timestamp.  As long as the UI thread is still responsive,
        // the timestamp should never get very old.
        new DispatcherTimer(TimeSpan.FromMilliseconds(10.0),
                                 DispatcherPriority.Send,
                                 (sender, args) =>
                                 {
                                     // Stopwatch is not thread-safe. It is restarted here on the
                                     // UI thread and read on a pool thread, so both sides take
                                     // this lock.
                                     lock (sw)
                                     {
                                         // This will get run on the UI thread
                                         sw.Restart();
                                     }
                                 }, Application.Current.Dispatcher);


        // Create a separate Timer that will check the timestamp to see how old it is
        // on a separate thread.  If it indicates that the timestamp is too old, 
        // that means the UI thread is not responding.
        _timer = new Timer(state =>
        {
            // Same lock as the heartbeat, so a read never overlaps a Restart.
            lock (sw)
            {
                // The stopwatch only starts on the first UI tick and reads 0 until then. With the
                // 10 ms heartbeat and the 200 ms default, this fires after about 20 missed ticks.
                if (Debugger.IsAttached && sw.ElapsedMilliseconds > maxFreezeTimeInMilliseconds)
                {
                    // Stops in an attached debugger while the UI thread is still stuck, so its
                    // stack can be inspected.
                    Debugger.Break();
                }
            }

        }, null, TimeSpan.FromMilliseconds(0), TimeSpan.FromMilliseconds(10.0));
    }
}
