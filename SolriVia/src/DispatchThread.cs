using System;
using System.Threading;
using System.Windows.Threading;

namespace SolriVia
{
    /// <summary>
    /// Essentially a mini invoker that starts and runs a single thread that has its own dispatcher.
    /// Use the Invoke() method of this DispatchThread (created on some parent thread) to start code on this
    /// DispatchThread's thread.
    ///
    /// Calling Stop() shuts down the dispatcher of the thread.
    ///
    /// @see http://stackoverflow.com/a/42271320
    /// </summary>
    internal class DispatchThread
    {
        /// <summary>
        /// The thread that runs the dispatcher.
        /// </summary>
        private Thread _thread;

        /// <summary>
        /// Starts this dispatcher thread.
        /// </summary>
        internal void Start()
        {
            // A DispatchThread can be started only once; after Stop clears the thread it can be
            // started again.
            if (_thread != null)
            {
                throw new ThreadStateException(Properties.Resources.ThreadStartedPrev);
            }
            else
            {
                // Dispatcher.Run creates a dispatcher for the new thread and pumps it until
                // shutdown, and WPF dispatchers need an STA thread.
                _thread = new Thread(Dispatcher.Run);
                _thread.SetApartmentState(ApartmentState.STA);
                _thread.Start();
            }
        }

        /// <summary>
        /// Stops the dispatcher thread, disposing of the thread now that is no longer needed.
        /// </summary>
        internal void Stop()
        {
            if (_thread == null)
            {
                return;
            }
            // Right after Start the dispatcher may not exist yet, so FromThread can return null;
            // in that case wait for it while the thread is still alive.
            var dispatcher = Dispatcher.FromThread(_thread);
            var spin = new SpinWait();
            while (dispatcher == null && _thread.IsAlive)
            {
                spin.SpinOnce();
                dispatcher = Dispatcher.FromThread(_thread);
            }
            if (dispatcher != null)
            {
                dispatcher.InvokeShutdown();
            }
            _thread = null;
        }

        /// <summary>
        /// Invokes an action synchronously on the DispatchThread thread. This thread should have been
        /// started with Start() before any invokes are called.
        /// </summary>
        /// <param name="action">The action to invoke.</param>
        internal void Invoke(Action action)
        {
            if (_thread == null)
            {
                throw new ThreadStateException(Properties.Resources.ThreadNotStarted);
            }
            // Invoke throws if called before the new thread has created its dispatcher, and it
            // blocks the caller until the action has run.
            var dispatcher = Dispatcher.FromThread(_thread);
            if (dispatcher == null)
            {
                throw new ThreadStateException(Properties.Resources.ThreadNoDispatcher);
            }
            dispatcher.Invoke(action);
        }

        /// <summary>
        /// Invokes an action asynchronously on the DispatchThread thread in a non-blocking way.
        /// </summary>
        /// <param name="action">The action to invoke.</param>
        internal DispatcherOperation InvokeAsync(Action action)
        {
            if (_thread == null)
            {
                throw new ThreadStateException(Properties.Resources.ThreadNotStarted);
            }
            // Returns at once; exceptions thrown by the action surface through the returned
            // operation.
            var dispatcher = Dispatcher.FromThread(_thread);
            if (dispatcher == null)
            {
                throw new ThreadStateException(Properties.Resources.ThreadNoDispatcher);
            }
            return dispatcher.InvokeAsync(action);
        }
    }
}
