using System;
using System.Runtime.ExceptionServices;
using PrintEngine.Common.Framework.DiscoveryAndCommunication;
using PrintEngine.Logging;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Threading;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using Application = System.Windows.Application;

namespace PrintersDiscovery
{
  /// <summary>
  ///   Our sole job is to capture dbt device interface events and delegate them to our supplier
  /// </summary>
  public class UsbDeviceWatcher : Window
  {
    /// <summary>
    /// Window message Windows sends when devices change; only arrival and remove-complete events
    /// are acted on below.
    /// </summary>
    const uint WM_DEVICECHANGE = 0x219;
    const int DBT_DEVTYP_DEVICEINTERFACE = 0x00000005;

    const uint DEVICE_NOTIFY_ALL_INTERFACE_CLASSES = 0x00000004;
    const uint DEVICE_NOTIFY_WINDOW_HANDLE = 0x00000000;

    const uint DBT_DEVICEARRIVAL = 0x8000;
    const uint DBT_DEVICEREMOVECOMPLETE = 0x8004;

    /// <summary>
    /// Device interface class GUIDs whose arrival or removal restarts the debounce timer; notices
    /// for any other class are ignored.
    /// </summary>
    static readonly Guid UsbPrintGuid = new Guid("28d78fad-5a12-11d1-ae5b-0000f803a8c2");
    static readonly Guid WinUsbGuid = new Guid("d696bfeb-1734-417d-8a04-86d01071c512");

    DispatcherTimer _timer = null;
    
    static object _lockObject = new object();
    /// <summary>
    /// Volatile because it is written on the watcher thread and read under the lock from caller
    /// threads.
    /// </summary>
    static volatile UsbDeviceWatcher _usbDeviceWatcherInstance = null;

    [DllImport("Kernel32.dll", EntryPoint = "RtlZeroMemory")]
    static extern void ZeroMemory(IntPtr dest, IntPtr size);

    [DllImport("user32.dll", SetLastError = true)]
    static extern IntPtr RegisterDeviceNotification(IntPtr hRecipient, IntPtr NotificationFilter, uint Flags);

    /// <summary>
    ///   Once we enter usb discovery, these are the callers interested in knowing about USB devices being attached and removed.
    /// </summary>
    public static event Action<string, string> _usbPrinterEnumerationHintsEvent;

    public static void StartPrinterDiscoveryService(string defaultArguments, string applicationArguments)
    {
      // The lock makes start and stop run one at a time, so only one watcher thread and window
      // ever exists.
      lock (_lockObject)
      {
        if (_usbDeviceWatcherInstance == null)
        {
          ProxyLogger.Instance.Debug("StartPrinterDiscoveryService: Starting Up Begin");

          //Create new thread for our window event pump
          Thread t = new Thread(UsbDeviceWatcherMainThread);
          // WPF windows need an STA thread with their own dispatcher.
          t.SetApartmentState(ApartmentState.STA);
          // A background thread does not keep the process alive if stop is never called.
          t.IsBackground = true;
          t.Name = "UsbDeviceWatcher";

          //Manual reset event used to block this thread until the window is fully created in 
          //the new thread.  This eliminates any issues with referencing the window before it has
          //been built or shown.
          using (ManualResetEvent manualResetEvent = new ManualResetEvent(false))
          {
            // The event is passed to the thread, which sets it in a finally block, so this wait
            // returns even if window creation throws.
            t.Start(manualResetEvent);

            //Wait for the window to be constructed in the other thread before we continue
            manualResetEvent.WaitOne();
          }

          ProxyLogger.Instance.Debug("StartPrinterDiscoveryService: Starting Up End");
        }
      }
    }

    public static void StopPrinterDiscoveryService()
    {
      lock (_lockObject)
      {
        if (_usbDeviceWatcherInstance != null)
        {
          // Close must run on the window's own thread; Invoke blocks until it is done.
          _usbDeviceWatcherInstance.Dispatcher.Invoke(new Action(() =>
                                                                {
                                                                  try
                                                                  {
                                                                    _usbDeviceWatcherInstance.Close();
                                                                  }
                                                                  catch (Exception ex)
                                                                  {
                                                                    ProxyLogger.Instance.Error(ex);
                                                                  }
                                                                }));

          // Ends Dispatcher.Run on the watcher thread so it can exit.
          _usbDeviceWatcherInstance.Dispatcher.BeginInvokeShutdown(DispatcherPriority.Normal);

          _usbDeviceWatcherInstance = null;
        }
      }
    }

    public static void RefreshDiscoveredPrinters(bool clearCache)
    {
    }

    public static List<PrinterNameWithContext> EnumerateDiscoveredPrinters()
    {
      return EnumerateUsbPrinters();
    }

    /// <summary>
    /// Compares by PrinterName only; each list holds entries from the caller's list or from a fresh
    /// enumeration. With a null caller list the Where calls throw.
    /// </summary>
    public static void FreshenDiscoveredPrinters(
      List<PrinterNameWithContext> knownUsbPrintersByCaller, 
      out List<PrinterNameWithContext> existing, 
      out List<PrinterNameWithContext> added, 
      out List<PrinterNameWithContext> removed)
    {

      // enumerate USB printers now.
      var knownUsbPrintersByDirectPrint = EnumerateUsbPrinters();

      // everything this caller once had, but no longer has
      removed = knownUsbPrintersByCaller.Where(
        knownUsbPrinterByCaller =>
          knownUsbPrintersByDirectPrint.FirstOrDefault(
            knownUsbPrinterByDirectPrint => knownUsbPrinterByCaller.PrinterName == knownUsbPrinterByDirectPrint.PrinterName) == null).ToList();

      // things this caller never had, but now does
      added = knownUsbPrintersByDirectPrint.Where(
        knownUsbPrinterByDirectPrint =>
          knownUsbPrintersByCaller.FirstOrDefault(
            knownUsbPrinterByCaller => knownUsbPrinterByDirectPrint.PrinterName == knownUsbPrinterByCaller.PrinterName) == null).ToList();

      // Entries come from the caller's list, not the fresh one, so callers keep their own objects
      // for printers still present.
      existing = knownUsbPrintersByCaller.Where(
        knownUsbPrinterByCaller => 
          knownUsbPrintersByDirectPrint.FirstOrDefault(
            knownUsbPrinterByDirectPrint => knownUsbPrinterByDirectPrint.PrinterName == knownUsbPrinterByCaller.PrinterName) != null).ToList(); 
    }

    /// <summary>
    ///   Handle the caller saying they want hints about printers that we discover that may be new since the
    ///   caller's last call.
    /// </summary>
    /// <param name="printerEnumerationHintsDelegate">
    ///   <para> The delegate to call when we we want the caller to again do enumeratePrinterData() to verify audit.  delegate(string directPrintSystemName, string directPrintProvider) </para>
    ///   <para> blank (not empty string, but no value at all) for either parameter forces recalculation regardless of whether or not it is really needed. </para>
    /// </param>
    public static void StartGettingPrinterEnumerationHints(Action<string, string> printerEnumerationHintsDelegate)
    {
      lock (_lockObject)
      {
        // Subscription changes are serialized with start and stop through the shared lock.
        _usbPrinterEnumerationHintsEvent += printerEnumerationHintsDelegate;
      }
    }

    /// <summary>
    ///   Handle the caller saying they no longer want hints about printers that we discover that may be new.
    /// </summary>
    /// <param name="printerEnumerationHintsDelegate">
    ///   <para> The delegate to call when we we want the caller to again do enumeratePrinterData() to verify audit.  delegate(string directPrintSystemName, string directPrintProvider) </para>
    ///   <para> blank (not empty string, but no value at all) for either parameter forces recalculation regardless of whether or not it is really needed. </para>
    /// </param>
    public static void StopGettingPrinterEnumerationHints(Action<string, string> printerEnumerationHintsDelegate)
    {
      lock (_lockObject)
      {
        _usbPrinterEnumerationHintsEvent -= printerEnumerationHintsDelegate;
      }
    }

    static void UsbDeviceWatcherMainThread(object manualResetEventAsObject)
    {
      //Get the ManualResetEvent passed in to this thread to be used below
      ManualResetEvent manualResetEvent = manualResetEventAsObject as ManualResetEvent;

      try
      {
        // Assigned before Show so the window is reachable once the start method's wait returns.
        _usbDeviceWatcherInstance = new UsbDeviceWatcher();

        _usbDeviceWatcherInstance._timer = new DispatcherTimer();
        // 250 ms debounce: every matching notice restarts the window, so a burst ends in one
        // callback 250 ms after the last notice.
        _usbDeviceWatcherInstance._timer.Interval = new TimeSpan(0, 0, 0, 0, 250);
        _usbDeviceWatcherInstance._timer.Tick += _usbDeviceWatcherInstance.DebounceUsbDeviceEnumerateHintEvents;

        ProxyLogger.Instance.Debug("USbDeviceWatcherMainThread: showing window on UsbDeviceWatcherMainThread");
        _usbDeviceWatcherInstance.Show();
      }
      catch (Exception ex)
      {
        ProxyLogger.Instance.Error(ex);
        // On failure no message loop runs, and the instance may stay set, so a later start does
        // nothing.
        return;
      }
      finally
      {
        //We are done building the window, so let the parent thread know it can continue to be executed
        manualResetEvent.Set();
      }

      // Runs the message loop that delivers WM_DEVICECHANGE until BeginInvokeShutdown.
      Dispatcher.Run();
    }

    void DebounceUsbDeviceEnumerateHintEvents(object sender, EventArgs e)
    {
      // Guards against a tick already queued after the timer was stopped.
      if (!_timer.IsEnabled)
        return;
      
      _timer.IsEnabled = false;
      _timer.Stop();

      // Copy to a local so an unsubscribe on another thread cannot null the field between the
      // check and the call.
      var usbPrinterEnumerationHintsEvent = _usbPrinterEnumerationHintsEvent;
      if (usbPrinterEnumerationHintsEvent != null)
      {
        try
        {
          ProxyLogger.Instance.Debug("UsbDeviceWatcher: executing callbacks");
          usbPrinterEnumerationHintsEvent(Constants.DIRECT_PRINT_SYSTEM_NAME, Constants.DIRECT_PRINT_PROVIDER_USB);
        }
        catch (Exception ex)
        {
          // A throwing subscriber stops later subscribers in the invocation list, but the
          // exception is only logged so the loop keeps running.
          ProxyLogger.Instance.Debug(ex);
        }
      }
    }

    UsbDeviceWatcher()
      : base()
    {
      // Hidden off-screen window that exists only to own a handle for device notifications.
      Visibility = Visibility.Hidden;
      ShowInTaskbar = false;
      ShowActivated = false;
      Width = 0;
      Height = 0;
      WindowStyle = WindowStyle.None;
      WindowState = WindowState.Normal;
      ResizeMode = ResizeMode.NoResize;
      WindowStartupLocation = WindowStartupLocation.Manual;
      Top = -1000;
      Left = -1000;
      AllowsTransparency = true;
      Background = Brushes.Transparent;
    }

    /// <summary>
    ///   Invoked after the window handle is created.
    /// </summary>
    /// <remarks>
    ///  See https://msdn.microsoft.com/en-us/library/windows/desktop/aa363431(v=vs.85).aspx and
    /// https://msdn.microsoft.com/en-us/library/aa363247(VS.85).aspx,WM_DEVICECHANGE#WParam_dbt_devicearrival
    /// and https://msdn.microsoft.com/en-us/library/ms771731.aspx
    /// and 
    /// https://forums.microsoft.com/MSDN/ShowPost.aspx?PostID=561306&amp;SiteID=1&amp;mode=1
    /// </remarks>
    protected override void OnSourceInitialized(EventArgs e)
    {
      ProxyLogger.Instance.Debug("USbDeviceWatcherMainThread: OnSourceInitialized");

      base.OnSourceInitialized(e);

      // Only valid after the handle exists, which is why this runs in OnSourceInitialized.
      HwndSource source = PresentationSource.FromVisual(this) as HwndSource;

      source.AddHook(WndProc);

      // this is the structure used to instruct Windows what kinds of notifications we want to receive.
      // we tell it we want all the interface classes, which MSDN says is both DEVICE_NOTIFY_ALL_INTERFACE_CLASSES below.

      DEV_BROADCAST_DEVICEINTERFACE broadcastDeviceInterface = new DEV_BROADCAST_DEVICEINTERFACE();
      broadcastDeviceInterface.dbccDeviceType = DBT_DEVTYP_DEVICEINTERFACE;
      broadcastDeviceInterface.dbccReserved = 0;
      // An empty class GUID works with DEVICE_NOTIFY_ALL_INTERFACE_CLASSES, which ignores the GUID
      // and sends every interface class.
      broadcastDeviceInterface.dbccClassGuid = new Guid();
      // Windows checks dbccSize against the structure it expects, so it must match the marshaled
      // size.
      broadcastDeviceInterface.dbccSize = (uint)Marshal.SizeOf(broadcastDeviceInterface.GetType());

      IntPtr devBroadcastDeviceInterfaceIntPtrBuffer = IntPtr.Zero;

      try
      {
        devBroadcastDeviceInterfaceIntPtrBuffer = Marshal.AllocHGlobal((int)broadcastDeviceInterface.dbccSize);
        Marshal.StructureToPtr(broadcastDeviceInterface, devBroadcastDeviceInterfaceIntPtrBuffer, true);
        // The returned handle is not kept, so this registration is never explicitly unregistered.
        RegisterDeviceNotification(source.Handle, 
                                   devBroadcastDeviceInterfaceIntPtrBuffer, 
                                   DEVICE_NOTIFY_ALL_INTERFACE_CLASSES);
      }
      finally
      {
        // Windows reads the filter during the call, so the buffer can be freed right after.
        Marshal.FreeHGlobal(devBroadcastDeviceInterfaceIntPtrBuffer);
      }
    }

    IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
    {
      if (msg != WM_DEVICECHANGE)
        return IntPtr.Zero;

      // wParam carries the event code; ToInt64 avoids overflow on 64-bit handles.
      switch ((uint)wParam.ToInt64())
      {
        case DBT_DEVICEARRIVAL:
        case DBT_DEVICEREMOVECOMPLETE:
          break;
        default:
          return IntPtr.Zero;
      }

      // From the MSDN doc for WM_DEVICECHANGE, with specific reference 
      // to the WPararm = dbt_device.  In reality, DBCC_NAME is what your 
      // mileage may vary on.  The combination of dbccClassGuid and 
      // dbchDevicetype do the Trick.
      //
      //    LParam 	Optional. Address of a structure that contains event-specific data. 
      //    Its form and content depend on the event specified in the wParam parameter. 
      //    For predefined structures, see DEV_BROADCAST_HDR and WM_DEVICECHANGE Structures. 
      //
      //    WParam  Value                           Description
      //    0x8004  DBT_DEVICEREMOVECOMPLETE (vs 8000 arrival)
      //                                            A device or piece of media has been removed.
      //    *       dbch_devicetype                 See dbt.h
      //    *       dbcc_name                       The file name of the device that was inserted or removed. 
      //                                            The format of the file name is as follows: \\?\device-id#device-specific-string# class-guid. 
      //                                            The "\\?\" prefix is the DOS path prefix. 
      //                                            The device id part of the name contains instance ID in place of the backslashes "\". 
      //                                            The device-specific-string is immediately followed by the device interface GUID. 
      //                                            For instance, on Windows XP, the file name that is returned for a Plug and Play mouse class driver 
      //                                            looks like the following: "\\?\ROOT#RDP_MOU#0002#{378de44c-56ef-11d1-bc8c-00a0c91405dd}"
      //
      //    Please see the documentation for DBT_DEVICEARRIVAL in the Platform SDK for more information 
      //    on manipulating this type of lParam.  This parameter is not always pointing to a DEV_BROADCAST_DEVICEINTERFACE.
      //
      // For futher reading:  http://community.microsoft.com/MSDN/forums/p/163397/1050429.aspx > DBT_DEVICEARRIVAL on Windows CE


      if (lParam != IntPtr.Zero)
      {
        // Read only the common header first, because lParam points to different structures
        // depending on dbchDevicetype.
        DEV_BROADCAST_HDR broadcastHeader = (DEV_BROADCAST_HDR)Marshal.PtrToStructure(lParam, typeof(DEV_BROADCAST_HDR));
        if (broadcastHeader.dbchDevicetype == DBT_DEVTYP_DEVICEINTERFACE)
        {
          var broadcastDeviceInterface = (DEV_BROADCAST_DEVICEINTERFACE)Marshal.PtrToStructure(lParam, typeof(DEV_BROADCAST_DEVICEINTERFACE));
          ProxyLogger.Instance.Debug("UsbDeviceWatcher: " + wParam + " [" + broadcastDeviceInterface.dbccName + "]");

          if (broadcastDeviceInterface.dbccClassGuid == UsbPrintGuid)
          {
            // Disabling then enabling restarts the interval, so repeated notices push the tick
            // back instead of stacking up.
            _timer.IsEnabled = false;
            _timer.IsEnabled = true;
            _timer.Start();
          }
          else if (broadcastDeviceInterface.dbccClassGuid == WinUsbGuid)
          {
            _timer.IsEnabled = false;
            _timer.IsEnabled = true;
            _timer.Start();
          }
        }
      }

      // A non-zero return tells Windows the device-change message was handled.
      return new IntPtr(1);
    }

    /// <summary>
    ///   Once the service is started using StartPrinterDiscoveryService, we can use StartGettingPrinterEnumerationHints to subscribe 
    ///   for events.  When the events fire, we can use this methodto get the new printer enumeration.
    /// </summary>
    /// <returns>
    ///   The newly enumerated list of printers based on the currently attached USB printers.
    /// </returns>
    static List<PrinterNameWithContext> EnumerateUsbPrinters()
    {
      // use a fresh non-contexted/ordinary friendly name monitor...
      var usbMonitorForFriendlyPrinterNames = new DiscoverUSBPrinters();
      // A new DiscoverUSBPrinters on every call, so results are not reused from an earlier
      // enumeration.
      var knownDirectPrintPrinters = usbMonitorForFriendlyPrinterNames.DetectAllAvailablePrinters();

      // reconstruct the list to be all contexted/direct print variety
      return DiscoveryManager.CreateDirectPrintDataList(Constants.DIRECT_PRINT_PROVIDER_USB, knownDirectPrintPrinters).Select(
        directPrinterData => new PrinterNameWithUSBContext(directPrinterData.PrinterName, directPrinterData)).ToList<PrinterNameWithContext>();
    }
  }
}
