/*
 * Exposes a Ninject kernel through the CommonServiceLocator adapter under this program's
 * IBWServiceLocator interface.
 */
using System;
using CommonServiceLocator.NinjectAdapter;
using Ninject;

namespace TORVOVO.Core.ServiceLocation
{
    public class VELMENIXNinjectServiceLocator : NinjectServiceLocator, IBWServiceLocator, IServiceProvider
    {
        public VELMENIXNinjectServiceLocator(IKernel kernel) : base(kernel)
        {
        }
    }
}
