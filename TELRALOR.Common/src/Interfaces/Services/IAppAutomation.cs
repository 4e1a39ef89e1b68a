/*
 * WCF service contract with a single operation, Activate, callable through a service host.
 */
using System.ServiceModel;

namespace TELRALOR.Common.Interfaces.Services
{
    [ServiceContract]
    public interface IAppAutomation
    {
       [OperationContract]
        void Activate();
    }
}
