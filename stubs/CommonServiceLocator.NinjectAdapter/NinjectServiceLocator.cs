// Stand-in for CommonServiceLocator.NinjectAdapter.NinjectServiceLocator (package not served by
// NuGet): a common service locator that resolves through a Ninject kernel. Written from its
// callers; a failed resolution surfaces as CommonServiceLocator.ActivationException.
using System;
using System.Collections.Generic;
using Ninject;

namespace CommonServiceLocator.NinjectAdapter
{
    public class NinjectServiceLocator : ServiceLocatorImplBase
    {
        public NinjectServiceLocator(IKernel kernel)
        {
            Kernel = kernel;
        }

        public IKernel Kernel { get; private set; }

        protected override object DoGetInstance(Type serviceType, string key)
        {
            return key == null ? Kernel.Get(serviceType) : Kernel.Get(serviceType, key);
        }

        protected override IEnumerable<object> DoGetAllInstances(Type serviceType)
        {
            return Kernel.GetAll(serviceType);
        }
    }
}
