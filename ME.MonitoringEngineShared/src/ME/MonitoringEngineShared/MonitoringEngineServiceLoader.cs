/*
 * Finds or creates a separate app domain that hosts the monitoring engine, creates a stub object
 * inside it, and caches the engine interface that the stub returns in a static field exposed by
 * Instance. Creation is serialised by a named mutex. An existing domain with the known friendly
 * name is found through the COM runtime host and reused; otherwise a new domain is built from the
 * highest-numbered engine folder. ShutDownMonitoringEngine disconnects the engine and clears the
 * cache, so the next create call builds the interface again. Instance stays null until creation
 * succeeds.
 */
using PrintEngine.Logging;
using mscoree;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;
using System.Threading;

namespace ME.MonitoringEngineShared
{
    class MonitoringEngineServiceLoader
    {
        const string MonitoringEngineServiceAppDomainFriendlyName = "_syranex._monitoring_engine_service._appdomain";
        const string MonitoringEngineServiceMutexName = "_syranex._monitoring_engine_service._mutex";
        const string MonitoringEngineServiceStubAssemblyName = @"ME.MonitoringEngineApi.1, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null";
        const string MonitoringEngineServiceStubTypeName = @"ME.MonitoringEngineShared.MonitoringEngineServiceStub";

        /// <summary>
        /// Read by Instance without the mutex; it is written only inside creation and shutdown.
        /// </summary>
        static IMonitoringEngineService_1 _monitoringEngineInterface = null;

        public static IMonitoringEngineService_1 Instance
        {
            get
            {
                return _monitoringEngineInterface;
            }
        }

        public static IMonitoringEngineService_1 CreateMonitoringEngineServiceInterface(string pathToMonitoringEngineServiceBaseFolder, out string message)
        {
            message = null;
            bool createdNew;
            // The named mutex serialises creation across processes and threads; it is taken once
            // here and released by this thread when the creation ends.
            using (var mutex = new Mutex(false, MonitoringEngineServiceMutexName, out createdNew))
            {
                mutex.WaitOne();
                try
                {
                    // Callers that arrive after a successful creation get the cached interface and
                    // do not touch any app domain.
                    if (_monitoringEngineInterface != null)
                    {
                        return _monitoringEngineInterface;
                    }

                    var monitoringEngineServiceAppDomain = FindMonitoringEngineAppDomain();
                    if (monitoringEngineServiceAppDomain == null)
                    {
                        // A null domain, returned when the engine folder cannot be listed, makes
                        // the unwrap below throw; that is caught and its message returned. The
                        // InvalidOperationException for "no engine folders" is raised here,
                        // outside the inner try, so it propagates to the caller after the mutex is
                        // released.
                        monitoringEngineServiceAppDomain = CreateMonitoringEngineAppDomain(pathToMonitoringEngineServiceBaseFolder);
                    }

                    try
                    {
                        // If the created object does not implement the stub interface, the as cast
                        // yields null and the next call throws, which is caught below.
                        var monitoringEngineServiceStub = monitoringEngineServiceAppDomain.CreateInstanceAndUnwrap(MonitoringEngineServiceStubAssemblyName, MonitoringEngineServiceStubTypeName) as IMonitoringEngineServiceStub_1;
                        _monitoringEngineInterface = monitoringEngineServiceStub.CreateMonitoringEngineInterface(out message) as IMonitoringEngineService_1;
                        return _monitoringEngineInterface;
                    }
                    catch (Exception ex)
                    {
                        message = ex.Message;
                        return null;
                    }
                }
                finally
                {
                    // Released in finally so a thrown exception does not leave the mutex held by
                    // this thread.
                    mutex.ReleaseMutex();
                }
            }
        }

        internal static void ShutDownMonitoringEngine()
        {
            try
            {
                if (_monitoringEngineInterface != null)
                {
                    _monitoringEngineInterface.Disconnect();
                }
            }
            catch (Exception ex)
            {
                ProxyLogger.Instance.Error(ex);
            }
            finally
            {
                // The cache is cleared even when Disconnect throws, so a later create starts
                // fresh.
                _monitoringEngineInterface = null;
            }
        }

        static AppDomain CreateMonitoringEngineAppDomain(string pathToMonitoringEngineServiceBaseFolder)
        {
            var appDomainSetup = new AppDomainSetup();

            IEnumerable<string> supportedAssemblyPaths;
            try
            {
                // Lists the subfolders of <base>\MonitoringEngine; if that folder is missing or
                // unreadable, null is returned instead of a domain.
                supportedAssemblyPaths = System.IO.Directory.EnumerateDirectories(Path.Combine(pathToMonitoringEngineServiceBaseFolder, "MonitoringEngine"));
            }
            catch
            {
                return null;
            }

            // Use the latest, supported monitoring engine assembly found
            int? latestBuildVersion = null;
            foreach (var supportedAssemblyPath in supportedAssemblyPaths)
            {
                // The build number is the text after the last '.' of the path, so
                // "ME.MonitoringEngine.12" gives 12. Paths without a dot are skipped, and a suffix
                // that is not an integer makes int.Parse throw.
                var index = supportedAssemblyPath.LastIndexOf('.');
                if (index >= 0)
                {
                    var buildVersion = int.Parse(supportedAssemblyPath.Substring(index + 1));
                    if (latestBuildVersion == null)
                    {
                        // Comparison is numeric: with folders ending .9 and .12, build 12 is
                        // chosen.
                        latestBuildVersion = buildVersion;
                    }
                    else if (latestBuildVersion.Value < buildVersion)
                    {
                        latestBuildVersion = buildVersion;
                    }
                }
            }

            if (!latestBuildVersion.HasValue)
            {
                throw new InvalidOperationException("The Monitoring Engine Service Assemblies Could Not Be Found");
            }

            // The folder path is rebuilt from the number, so the chosen folder must be named
            // ME.MonitoringEngine.<n>.
            var enginePartitionFolder = Path.Combine(pathToMonitoringEngineServiceBaseFolder, "MonitoringEngine", string.Format("ME.MonitoringEngine.{0}", latestBuildVersion.Value));
            var factoryEntryPoint = Path.Combine(enginePartitionFolder, @"ME.MonitoringEngine.dll");

            appDomainSetup.AppDomainInitializerArguments = new[] { factoryEntryPoint };
            // The engine folder becomes the domain's probing root, so the stub assembly and its
            // dependencies are resolved from there.
            appDomainSetup.ApplicationBase = enginePartitionFolder;
            // Shadow copying loads copies of the assemblies, leaving the files in the engine
            // folder unlocked.
            appDomainSetup.ShadowCopyFiles = "true";

            // The friendly name is what FindMonitoringEngineAppDomain looks for, which lets a
            // later loader reuse this domain.
            var monitoringEngineHostAppDomain = AppDomain.CreateDomain(MonitoringEngineServiceAppDomainFriendlyName, null, appDomainSetup);
            return monitoringEngineHostAppDomain;
        }

        /// <summary>
        /// Walks the process's app domains through the COM runtime host interface and returns the
        /// first one that carries the engine's friendly name, or null if there is none.
        /// </summary>
        static AppDomain FindMonitoringEngineAppDomain()
        {
            // Mono has no COM runtime host to list the domains with, so no engine domain is found.
            if (Type.GetType("Mono.Runtime") != null) return null;
            ICorRuntimeHost runtimeInterface = null;
            try
            {
                runtimeInterface = (CorRuntimeHost)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("CB2F6723-AB3A-11D2-9C40-00C04FA30A3E")));
                IntPtr enumerator = IntPtr.Zero;
                runtimeInterface.EnumDomains(out enumerator);

                try
                {
                    object appDomainAsObject = null;
                    do
                    {
                        // NextDomain yields null once every domain has been listed, which ends the
                        // loop.
                        runtimeInterface.NextDomain(enumerator, out appDomainAsObject);
                        if (appDomainAsObject == null)
                        {
                            break;
                        }

                        var appDomain = (AppDomain)appDomainAsObject;
                        if (appDomain.FriendlyName == MonitoringEngineServiceAppDomainFriendlyName)
                        {
                            return appDomain;
                        }
                    }
                    while (true);
                }
                finally
                {
                    // The enumerator is closed and the COM object released in the finally blocks,
                    // also when a match returns early.
                    runtimeInterface.CloseEnum(enumerator);
                }
            }
            finally
            {
                Marshal.ReleaseComObject(runtimeInterface);
            }

            return null;
        }
    }
}
