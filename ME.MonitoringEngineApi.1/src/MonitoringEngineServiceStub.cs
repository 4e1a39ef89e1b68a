using System;
using System.Reflection;

namespace ME.MonitoringEngineShared
{
    /// <summary>
    /// Runs in the engine's AppDomain. The domain's creator passes the path of ME.MonitoringEngine.dll
    /// as the first AppDomainInitializerArguments entry; the engine's factory method gives the
    /// remoting facade that implements IMonitoringEngineService_1.
    /// </summary>
    public class MonitoringEngineServiceStub : MarshalByRefObject, IMonitoringEngineServiceStub_1
    {
        const string MonitoringEngineServiceTypeName = "ME.MonitoringEngine.MonitoringEngineService";
        const string MonitoringEngineServiceFactoryMethodName = "CreateMonitoringEngineServiceClient";

        public object CreateMonitoringEngineInterface(out string message)
        {
            message = null;
            try
            {
                var factoryEntryPoint = AppDomain.CurrentDomain.SetupInformation.AppDomainInitializerArguments[0];
                var engineAssembly = Assembly.LoadFrom(factoryEntryPoint);
                var factoryMethod = engineAssembly.GetType(MonitoringEngineServiceTypeName, true).GetMethod(MonitoringEngineServiceFactoryMethodName, BindingFlags.Public | BindingFlags.Static);
                return factoryMethod.Invoke(null, null);
            }
            catch (Exception ex)
            {
                message = (ex is TargetInvocationException && ex.InnerException != null) ? ex.InnerException.Message : ex.Message;
                return null;
            }
        }
    }
}
