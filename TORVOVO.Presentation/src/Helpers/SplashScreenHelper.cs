/*
 * Shows a splash window either on the calling UI thread (ShowOnUIThread and CloseOnUIThread) or on
 * its own STA background thread running a separate dispatcher loop (Show, ended by Dispose). When
 * a main window handle is known, the splash is made a child of it and sized to match it. The main
 * window is disabled while the splash shows, and its earlier enabled state is recorded so closing
 * can restore it. A static flag lets only one splash run at a time across all instances. ShowAsync
 * combines these: it shows, runs a caller action, then disposes.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;

namespace TORVOVO.Presentation.Helpers
{
    public class SplashScreenHelper : IDisposable
    {
        /// <summary>
        /// Static, so one running splash makes Show and ShowOnUIThread return early on every
        /// instance until a close clears it.
        /// </summary>
        private static bool _isRunning;

        /// <summary>
        /// Volatile because Dispose writes it on the caller's thread while the worker thread reads
        /// it.
        /// </summary>
        private volatile bool _isDisposed;
        private IntPtr _mainWindowHandle;
        private bool _mainWindowEnabled;
        public Window SplashScreen { get; private set; }

        public bool IsClosed { get; private set; }

        /// <summary>
        /// While this still has its default value (DpiScaleX of 0), SetSizeAndPosition uses raw
        /// pixel sizes.
        /// </summary>
        public static DpiScale CurrentDpiScale { get; set; }

        public SplashScreenHelper(IntPtr hwnd)
        {
            _mainWindowHandle = hwnd;
        }

        public static DispatcherOperation ShowAsync(IntPtr hwnd, Func<Window> getWindowFunc, Action action, int startDelay = 0)
        {
            // Show starts the worker thread and returns at once, action then runs on this
            // dispatcher, and leaving the using block disposes the helper, which waits for the
            // splash and closes it.
            return Dispatcher.CurrentDispatcher.InvokeAsync(() =>
            {
                using (var helper = new SplashScreenHelper(hwnd))
                {
                    helper.Show(getWindowFunc, startDelay);
                    action();
                }
            });
        }

        /// <summary>
        /// For applications with Main Window available, show splash screen on main thread (e.g. Dispatcher.CurrentDispatcher)
        /// </summary>
        /// <param name="getWindowFunc">Function that creates instance of the splash screen window</param>
        public void ShowOnUIThread(Func<Window> getWindowFunc)
        {
            if (getWindowFunc == null || _isRunning)
                return;

            var splashScreenFunc = getWindowFunc;

            SplashScreen = splashScreenFunc();

            if (SplashScreen != null && !_isDisposed)
            {
                _isRunning = true;
                SetSizeAndPosition();

                if (!_isDisposed)
                {
                    if (_mainWindowHandle != IntPtr.Zero)
                    {
                        // Assigning Owner through the interop helper makes the main window the
                        // splash window's owner; the helper object is not used afterwards.
                        var helper = new WindowInteropHelper(SplashScreen) {Owner = _mainWindowHandle};
                    }

                    SplashScreen.Show();
                    SplashScreen.Focus();

                    if (_mainWindowHandle != IntPtr.Zero)
                    {
                        // Records the prior state, then disables the main window so it takes no
                        // input while the splash is shown.
                        _mainWindowEnabled = NativeMethods.IsWindowEnabled(_mainWindowHandle);
                        NativeMethods.EnableWindow(_mainWindowHandle, false);
                    }
                }
            }
        }

        public void CloseOnUIThread(bool isInWaitState)
        {
            if (_mainWindowHandle != IntPtr.Zero && _mainWindowEnabled)
            {
                NativeMethods.EnableWindow(_mainWindowHandle, true);
                NativeMethods.BringWindowToTop(_mainWindowHandle);
            }

            if (SplashScreen != null)
            {
                SplashScreen.Close();
            }

            if (isInWaitState)
            {
                Mouse.OverrideCursor = null;
                Mouse.SetCursor(Cursors.Wait); // Prevents cursor flicker
            }

            // Clears the static flag so a later call can show a splash again.
            _isRunning = false;
            IsClosed = true;
        }

        /// <summary>
        /// For applications without Main Window, show splash screen on worker thread (e.g. Dispatcher.Run())
        /// </summary>
        /// <param name="getWindowFunc">Function that creates instance of the splash screen window</param>
        /// <param name="startDelay">Delays show to avoid flickering</param>
        public void Show(Func<Window> getWindowFunc, int startDelay = 0, bool canSetPositionMaually = false)
        {
            try
            {
                if (getWindowFunc == null || _isRunning)
                    return;

                // The splash gets its own STA thread and dispatcher, so it keeps pumping messages
                // independently of the calling thread.
                var thread = new Thread((obj) =>
                {
                    ShowSplashScreenInWorkerThread(obj, startDelay, canSetPositionMaually);
                });
                // Copies the caller's cultures so culture-dependent content in the splash matches
                // the calling thread.
                thread.CurrentCulture = Thread.CurrentThread.CurrentCulture;
                thread.CurrentUICulture = Thread.CurrentThread.CurrentUICulture;
                thread.SetApartmentState(ApartmentState.STA);
                thread.IsBackground = true;
                thread.Start(getWindowFunc);
            }
            catch (ArgumentOutOfRangeException)
            {
            }
        }

        /// <summary>
        /// Runs on the worker thread. Every branch ends in Dispatcher.Run, so the Invoke that Close
        /// sends to this dispatcher has a loop to process it.
        /// </summary>
        private void ShowSplashScreenInWorkerThread(object obj, int startDelay, bool canSetPositionMaually)
        {
            var splashScreenFunc = (Func<Window>) obj;

            SplashScreen = splashScreenFunc();

            if (SplashScreen != null && !_isDisposed)
            {
                _isRunning = true;
                SetSizeAndPosition(canSetPositionMaually);
                // In the non-manual path the delay comes before the _isDisposed check, so a
                // Dispose during the delay keeps the window from being shown.
                Thread.Sleep(startDelay);

                if (canSetPositionMaually)
                {
                    SplashScreen.Show();
                    SplashScreen.Focus();

                    // Blocks this thread and pumps messages for the splash until Close calls
                    // InvokeShutdown.
                    Dispatcher.Run();
                }
                else
                {
                    if (!_isDisposed)
                    {
                        if (_mainWindowHandle != IntPtr.Zero)
                        {
                            var helper = new WindowInteropHelper(SplashScreen) {Owner = _mainWindowHandle};
                        }

                        SplashScreen.Show();
                        SplashScreen.Focus();

                        if (_mainWindowHandle != IntPtr.Zero)
                        {
                            _mainWindowEnabled = NativeMethods.IsWindowEnabled(_mainWindowHandle);
                            NativeMethods.EnableWindow(_mainWindowHandle, false);
                        }

                        Dispatcher.Run();
                    }
                    else
                    {
                        Dispatcher.Run();
                    }
                }
            }
            else
            {
                Dispatcher.Run();
            }
        }

        private void Close()
        {
            // Spins for up to 2 seconds (2.0 × 1000 ms) waiting for the worker thread to create
            // SplashScreen. If it is still null after that, Close returns without closing
            // anything.
            const double maxWaitSec = 2.0;

            var sw = new Stopwatch();
            sw.Start();

            while (true)
            {
                if (SplashScreen != null)
                {
                    break;
                }
                else if (sw.Elapsed > TimeSpan.FromMilliseconds(maxWaitSec * 1000.0))
                {
                    break;
                }
            }

            if (SplashScreen == null)
                return;

            // When the splash lives on another thread, a new STA thread marshals the close onto
            // the splash dispatcher with a synchronous Invoke.
            if (!SplashScreen.Dispatcher.CheckAccess())
            {
                var thread = new Thread(() =>
                {
                    SplashScreen.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        if (_mainWindowHandle != IntPtr.Zero && _mainWindowEnabled)
                        {
                            NativeMethods.EnableWindow(_mainWindowHandle, true);
                            NativeMethods.BringWindowToTop(_mainWindowHandle);
                        }

                        // Ends the worker's Dispatcher.Run loop so that thread can finish.
                        SplashScreen.Dispatcher.InvokeShutdown();
                        SplashScreen.Close();

                        IsClosed = true;
                    }));
                });
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
            }
            else
            {
                if (_mainWindowHandle != IntPtr.Zero)
                {
                    NativeMethods.EnableWindow(_mainWindowHandle, true);
                    NativeMethods.BringWindowToTop(_mainWindowHandle);
                }

                SplashScreen.Close();
                IsClosed = true;
            }

            // Cleared right after the helper thread is started, possibly before the window has
            // actually closed.
            _isRunning = false;
        }

        public void Dispose()
        {
            // The flag is set before Close so a worker that has not shown the window yet skips
            // showing it.
            _isDisposed = true;
            Close();
        }

        private void SetSizeAndPosition(bool canSetPositionMaually = false)
        {
            tagRECT mianWindowRect = new tagRECT();
            if (_mainWindowHandle == IntPtr.Zero)
                return;

            // GetWindowRect reports the main window's bounds in screen pixels.
            NativeMethods.GetWindowRect(_mainWindowHandle, ref mianWindowRect);

            if (canSetPositionMaually)
            {
                if (SplashScreen.WindowStartupLocation != WindowStartupLocation.Manual)
                {
                    SplashScreen.WindowStartupLocation = WindowStartupLocation.Manual;
                }

                if (CurrentDpiScale.DpiScaleX != 0)
                {
                    // Dividing by the DPI scale converts pixels to WPF device-independent units.
                    // For example, left 150 and right 2070 at scale 1.5 give Width 1380 − 100 =
                    // 1280 and Left 100.
                    SplashScreen.Width = (mianWindowRect.right / CurrentDpiScale.DpiScaleX) -
                                         (mianWindowRect.left / CurrentDpiScale.DpiScaleX);
                    SplashScreen.Height = (mianWindowRect.bottom / CurrentDpiScale.DpiScaleY) -
                                          (mianWindowRect.top / CurrentDpiScale.DpiScaleY);
                    SplashScreen.Left = mianWindowRect.left / CurrentDpiScale.DpiScaleX;
                    SplashScreen.Top = mianWindowRect.top / CurrentDpiScale.DpiScaleY;
                }
                else
                {
                    SplashScreen.Width =   mianWindowRect.right - mianWindowRect.left;
                    SplashScreen.Height = mianWindowRect.bottom - mianWindowRect.top;
                    SplashScreen.Left = mianWindowRect.left;
                    SplashScreen.Top = mianWindowRect.top;
                }
            }
            else
            {
                // Without manual positioning only the size is copied; the window's own startup
                // location decides where it appears.
                if (CurrentDpiScale.DpiScaleX != 0)
                {
                    SplashScreen.Width = (mianWindowRect.right / CurrentDpiScale.DpiScaleX) -
                                         (mianWindowRect.left / CurrentDpiScale.DpiScaleX);
                    SplashScreen.Height = (mianWindowRect.bottom / CurrentDpiScale.DpiScaleY) -
                                          (mianWindowRect.top / CurrentDpiScale.DpiScaleY);
                }
                else
                {
                    SplashScreen.Width =  mianWindowRect.right - mianWindowRect.left;
                    SplashScreen.Height = mianWindowRect.bottom - mianWindowRect.top;
                }
            }
        }

        public  void SetMainWindowHandle(IntPtr handle)
        {
            // Marks the main window as enabled, so a later close re-enables it and brings it to
            // the top.
            _mainWindowHandle = handle;
            _mainWindowEnabled = true;
        }
    }
}
