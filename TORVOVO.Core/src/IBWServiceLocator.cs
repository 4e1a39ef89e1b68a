using CommonServiceLocator;

namespace TORVOVO.Core
{
    /// <summary>
    /// The product's service locator: the common service locator contract (GetInstance,
    /// GetAllInstances, GetService), implemented over MEF (VELMENIXMefServiceLocator, through
    /// AbstractServiceLocator) and over Ninject (VELMENIXNinjectServiceLocator).
    /// </summary>
    public interface IBWServiceLocator : IServiceLocator
    {
    }
}
