/*
 * Fetches one snapshot of bidirectional device records from a printer through a monitoring-engine
 * service connection. A caller first builds a connection delegate with CreatePiclConnection, then
 * passes it to GetBidiWithLocking, which serializes access to the single shared instance and runs
 * GetBidi. GetBidi starts the service connection once, invokes the delegate to begin monitoring,
 * and waits up to 4000 ms on two manual-reset events that the service callbacks set. After each
 * wake-up it drains the queued connection ids. It returns on the first matching record set, on a
 * reported connection error or on timeout, and stops monitoring any connection it opened.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using ME.MonitoringEngineShared;
using ME.MonitoringEngineShared.Commands;
using PrintEngine.Common.Framework;
using PrintEngine.Common.Framework.DiscoveryAndCommunication;
using PrintEngine.Logging;

namespace PrintEngine.PrinterServices
{
	/// <summary>
	/// Single shared subclass of ApplicationNotificationManager. Its notification handlers only
	/// signal events, and all waiting and querying happens in GetBidi.
	/// </summary>
	public class PiclBidiManager : ApplicationNotificationManager
	{
		#region Constructor

		/// <summary>
		/// Private, so only the static Instance exists. Both handlers are wired to methods that set
		/// the events, and both events start unsignaled so GetBidi blocks until a callback arrives.
		/// </summary>
		private PiclBidiManager()
		{
			ConnectionStatusChangedHandler = HandleConnectionStatusChanged;
			DeviceRecordsAvailableHandler = HandleDeviceRecordsAvailable;
			_connectionStatusChangedManualResetEvent = new ManualResetEvent(false);
			_deviceRecordsAvailableManualResetEvent = new ManualResetEvent(false);
		}

		#endregion

		#region Create Connection

		/// <summary>
		/// Returns a delegate to create a BIDI supported Piclconnection based on Usb printer parameters.
		/// </summary>
		/// <param name="client">PICL BIDI client.</param>
		/// <param name="serialNumber">Printer SN.</param>
		/// <param name="port">Printer port.</param>
		/// <param name="vid">Printer VID.</param>
		/// <param name="pid">Printer PID.</param>
		/// <param name="debugDescription">Bidi printer's description.</param>
		/// <param name="isPiclLitePrinter">Is inherited of 611.</param>
		/// <param name="isBcsUsbPrinter">Is a BCS USB printer.</param>
		/// <param name="subscribeAllProperties">Whether subscribe all printer properties.</param>
		/// <param name="getAllProperties">Whether get all printer properties.</param>
		private static Func<ConnectionIdentifier> CreateUsbPiclConnection(MonitoringEngineServiceClientConnection client, string serialNumber, string port, uint vid, uint pid, string debugDescription,
			bool isPiclLitePrinter, bool isBcsUsbPrinter, bool subscribeAllProperties, bool getAllProperties)
		{
			// The delegate captures every argument and contacts the service only when GetBidi
			// invokes it, so building it has no side effects.
			return () =>
			{
				if (client == null)
				{
					ProxyLogger.Instance.Error(debugDescription + " Monitoring Service Connection Not Available");
					// A null result makes GetBidi return false without waiting on any event.
					return null;
				}

				ConnectionIdentifier connectionIdentifier;
				if (!client.StartMonitoringUsbPrinter(serialNumber, port, vid, pid, string.Empty,
					isPiclLitePrinter, isBcsUsbPrinter, subscribeAllProperties, getAllProperties, out connectionIdentifier))
				{
					ProxyLogger.Instance.Error("Could Not Start Monitoring Usb Printer");
				}

				// On failure the error is logged and the out value from StartMonitoringUsbPrinter
				// is returned unchanged; GetBidi treats only null as failure.
				return connectionIdentifier;
			};
		}
		/// <summary>
		/// Returns a delegate to create a BIDI supported Piclconnection based on Network printer parameters.
		/// </summary>
		/// <param name="client">PICL BIDI client.</param>
		/// <param name="hostName">Printer's host name.</param>
		/// <param name="debugDescription">Bidi printer's description.</param>
		/// <param name="subscribeAllProperties">Whether subscribe all printer properties.</param>
		/// <param name="getAllProperties">Whether get all printer properties.</param>
		private static Func<ConnectionIdentifier> CreateNetworkPiclConnection(
			MonitoringEngineServiceClientConnection client, string hostName, string debugDescription, bool subscribeAllProperties, bool getAllProperties)
		{
			return () =>
			{
				if (client == null)
				{
					ProxyLogger.Instance.Error(debugDescription + " Monitoring Service Connection Not Available");
					return null;
				}

				ConnectionIdentifier connectionIdentifier;
				// Here the two property flags follow the out parameter, unlike the argument order
				// of the USB call.
				if (!client.StartMonitoringNetworkPrinter(hostName, null, out connectionIdentifier, subscribeAllProperties, getAllProperties))
				{
					ProxyLogger.Instance.ErrorFormat("Could Not Start Monitoring Network Printer \"{0}\"", hostName);
				}

				return connectionIdentifier;
			};
		}

		/// <summary>
		/// Chooses network or USB monitoring from the owner and returns the delegate, or returns
		/// null after adding a connect error when the USB parameters are unusable. Unset flags
		/// default to subscribing to all properties and not getting all properties.
		/// isPiclLitePrinter and isBcsUsbPrinter affect only the USB path.
		/// </summary>
		public static Func<ConnectionIdentifier> CreatePiclConnection(
			NetworkHelper networkHelper, 
			MonitoringEngineServiceClientConnection clientConnection, 
			IPrinter owner, 
			List<PrinterCommunicationError> printerCommunicationErrors,
			bool? isPiclLitePrinter = null, bool? isBcsUsbPrinter = null, bool? subscribeAllProperties = null, bool? getAllProperties = null)
		{
			if (networkHelper.IsNetworkPrinter(owner))
			{
				var hostName = networkHelper.HostName;
				return CreateNetworkPiclConnection(clientConnection, hostName, "bidi", subscribeAllProperties.HasValue ? subscribeAllProperties.Value : true, getAllProperties.HasValue? getAllProperties.Value : false);
			}
			else
			{
				string driverName, serialNumber, port;
				uint vid, pid;
				bool piclLetPrinter, bcsUsbPrinter;

				// GetUsbInformation supplies the defaults for both printer flags; explicit
				// arguments below override them.
				networkHelper.GetUsbInformation(owner, out driverName, out serialNumber, out port, out vid, out pid, out piclLetPrinter, out bcsUsbPrinter);

				if (isPiclLitePrinter.HasValue) piclLetPrinter = isPiclLitePrinter.Value;
				if (isBcsUsbPrinter.HasValue) bcsUsbPrinter = isBcsUsbPrinter.Value;
				var subscribeAll = true;
				if (subscribeAllProperties.HasValue) subscribeAll = subscribeAllProperties.Value;
				var getAll = false;
				if (getAllProperties.HasValue) getAll = getAllProperties.Value;

				// Rejected only when both serial number and port are blank; either one alone is
				// enough to continue.
				if (string.IsNullOrWhiteSpace(serialNumber) &&
				    string.IsNullOrWhiteSpace(port))
				{
					printerCommunicationErrors.AddConnectError(
						(string.Format("Invalid USB Parameters: SN = {0}, Port = {1}, VID = {2}, PID = {3}", serialNumber, port, vid, pid)));
					return null;
				}

				// Either id being zero is rejected, e.g. VID 0 with PID 1 gives the same error as
				// both being zero.
				if (vid == 0 || pid == 0)
				{
					printerCommunicationErrors.AddConnectError(
						(string.Format("Invalid USB Parameters: SN = {0}, Port = {1}, VID = {2}, PID = {3}", serialNumber, port, vid, pid)));
					return null;
				}

				return CreateUsbPiclConnection(clientConnection, serialNumber, port, vid, pid, "bidi",
					piclLetPrinter, bcsUsbPrinter, subscribeAll, getAll);
			}
		}

		#endregion


		/// <summary>
		/// Every caller uses the same Instance and its two events, so holding _apiLockObject lets
		/// only one caller wait on them at a time. _isActive is true only while GetBidi runs and is
		/// reset in finally even if GetBidi throws.
		/// </summary>
		public static bool GetBidiWithLocking(Func<ConnectionIdentifier> createConnection, out CollectedDeviceRecords collectedDeviceRecordsForBiDi, List<PrinterCommunicationError> printerCommunicationErrors, string printerName = null)
		{
			lock (Instance._apiLockObject)
			{
				try
				{
					Instance._isActive = true;
					return GetBidi(createConnection, out collectedDeviceRecordsForBiDi, printerCommunicationErrors, printerName);
				}
				finally
				{
					Instance._isActive = false;
				}
			}
		}

		/// <summary>
		/// Every static method goes through this one object and its events.
		/// </summary>
		private static readonly PiclBidiManager Instance = new PiclBidiManager();

		/// <summary>
		/// Returns true without reconnecting once _started is set. _started is set only after the
		/// factory call succeeds, so a failed attempt is retried on the next call.
		/// </summary>
		internal static bool StartThePiclBidiManager()
		{
			if (Instance._started)
			{
				return true;
			}

			if (!MonitoringEngineServiceClientFactory.CreateBidiMonitoringEngineServiceConnection("print engine", AppDomain.CurrentDomain.FriendlyName + " - bidi", Instance))
			{
				ProxyLogger.Instance.Error("Cannot Create Monitoring Engine Service Connection");
				return false;
			}

			Instance._started = true;
			return true;
		}

		/// <summary>
		/// Returns true only when a record set for this call's connection id holds a record
		/// matching the substrate Y number key, the firmware version key or the ID "0008". The out
		/// value is then that whole record set; otherwise it stays null.
		/// </summary>
		private static bool GetBidi(Func<ConnectionIdentifier> createMonitoringEngineServiceConnection, out CollectedDeviceRecords collectedDeviceRecordsForBiDi, List<PrinterCommunicationError> printerCommunicationErrors, string printerName = null)
		{
			collectedDeviceRecordsForBiDi = null;
			ConnectionIdentifier connectionId = null;
			try
			{
				if (!StartThePiclBidiManager())
				{
					ProxyLogger.Instance.Error("Could Not Start The Bidi Manager");
					return false;
				}

				connectionId = createMonitoringEngineServiceConnection();
				if (connectionId == null)
				{
					return false;
				}

				// Elapsed time is measured from here across every pass of the loop, not per wait.
				var startTime = DateTime.Now;

                while (true)
				{
					var elapsed = DateTime.Now.Subtract(startTime).TotalMilliseconds;
					// Checked on each pass because a wake-up that yields no match loops back to
					// wait again.
					if (elapsed > _c_bidiWaitTime)
					{
						ProxyLogger.Instance.Error(String.Format("Timed out while attempting to get bidi, printer: {0}, timeout: {1}ms", printerName, _c_bidiWaitTime));
						return false;
					}

					// Example: after 1500 ms of wake-ups without a match, the next wait allows at
					// most 2500 ms.
					var remaining = _c_bidiWaitTime - elapsed;

					// Index 0 means a connection status change and 1 means device records arrived.
					// WaitAny reports the lowest index when both are signaled.
					var index = WaitHandle.WaitAny(new WaitHandle[] { Instance._connectionStatusChangedManualResetEvent, Instance._deviceRecordsAvailableManualResetEvent }, new TimeSpan(0, 0, 0, 0, (int)remaining));

					if (index == WaitHandle.WaitTimeout)
					{
						var elapsedTimeToBiDiFailure = DateTime.Now.Subtract(startTime).TotalMilliseconds;
						ProxyLogger.Instance.Info(String.Format("Bidi timed out, printer: {0}, time: {1}ms", printerName, elapsedTimeToBiDiFailure));
						return false;
					}

					if (index == 0)
					{
						// Drains every queued status id until none is left; states belonging to
						// other connection requests are ignored.
						while (true)
                        {
							ConnectionIdentifier id = Instance.GetNextConnectionStatusChangedConnectionId(Instance._connectionStatusChangedManualResetEvent);

							if (id == null)
                            {
								break;
							}

							ConnectionStatus[] connectionStates;
							MonitoringEngineServiceClientFactory.MonitoringEngineServiceBidiConnection.QueryConnectionStatus(id, out connectionStates);
							if (connectionStates != null && connectionStates.Length >= 1)
							{
								foreach (var connectionState in connectionStates)
								{
									if (connectionState.ConnectionRequestId == connectionId)
									{
										if (connectionState.Errors != null && connectionState.Errors.Length > 0)
										{
											// Only the first error is recorded, and waiting stops
											// at once instead of running to the timeout.
											printerCommunicationErrors.AddConnectError(connectionState.Errors[0]);
											return false; // We want to cancel waiting if we got communication errors
										}
									}
								}
							}
						}
					}

					if (index == 1)
					{
						// Drains queued record ids the same way; record sets belonging to other
						// connection requests are skipped.
						while (true)
						{
							ConnectionIdentifier id = Instance.GetNextDeviceRecordsAvailableConnectionId(Instance._deviceRecordsAvailableManualResetEvent);

							if (id == null)
							{
								break;
							}

							string requestId;
							CollectedDeviceRecords[] allRecords = null;
							MonitoringEngineServiceClientFactory.MonitoringEngineServiceBidiConnection.QueryCollectedDeviceRecords(id, out requestId, out allRecords);
							if (allRecords != null)
							{
								foreach (var deviceRecords in allRecords)
								{
									if (deviceRecords.ConnectionRequestId == connectionId)
									{
										foreach (var deviceRecord in deviceRecords.DeviceRecords)
										{
											// Any one matching record is enough to accept the
											// whole set.
											if (PropertyKeys.FirmwareDriverSubstrateYNumberPropertyKey.Matches(deviceRecord.Component, deviceRecord.GUID) ||
												PropertyKeys.FirmwareVersionPropertyKey.Matches(deviceRecord.Component, deviceRecord.GUID) ||
												deviceRecord.ID.Equals("0008"))
											{
												collectedDeviceRecordsForBiDi = deviceRecords;
												var elapsedTimeToBiDiSuccess = DateTime.Now.Subtract(startTime).TotalMilliseconds;
												ProxyLogger.Instance.Info(String.Format("Bidi was successful, printer: {0}, time: {1}ms, number of properties: {2}", printerName, (int)elapsedTimeToBiDiSuccess, deviceRecords.DeviceRecords.Length));
												return true;
											}
										}
									}
								}
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				// After finally runs, control falls through to the false return below.
				ProxyLogger.Instance.Error(ex);
			}
			finally
			{
				if (connectionId != null)
				{
					// Runs on success, error and timeout alike, so each call monitors the printer
					// only while it is waiting.
					MonitoringEngineServiceClientFactory.MonitoringEngineServiceBidiConnection.StopMonitoringPrinter(connectionId);
				}
			}

			ProxyLogger.Instance.Error("Could Not Get BIDI Data Due To Timeout");
			return false;
		}

		/// <summary>
		/// Service callback; it only signals the event and leaves the query work to the waiting
		/// GetBidi thread.
		/// </summary>
		private void HandleConnectionStatusChanged()
		{
			_connectionStatusChangedManualResetEvent.Set();
		}

		private void HandleDeviceRecordsAvailable()
		{
			_deviceRecordsAvailableManualResetEvent.Set();
		}

		private volatile bool _started;
		/// <summary>
		/// Volatile so reads on other threads see the latest write from GetBidiWithLocking.
		/// </summary>
		private volatile bool _isActive;

		private readonly object _apiLockObject = new object();

		/// <summary>
		/// Manual-reset events stay signaled until reset; GetBidi hands them to the
		/// GetNext...ConnectionId methods and does not reset them itself.
		/// </summary>
		private ManualResetEvent _connectionStatusChangedManualResetEvent;
		private ManualResetEvent _deviceRecordsAvailableManualResetEvent;

		protected override bool IsActive()
		{
			// True only while GetBidiWithLocking is running a request.
			return _isActive;
		}

		/// <summary>
		/// Total wait budget in milliseconds for one GetBidi call, counted across all wake-ups.
		/// </summary>
		private const int _c_bidiWaitTime = 4000;
	}
}
