using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using Ninject;
using TORVOVO.Core;
using TORVOVO.Core.Application;
using TORVOVO.Core.ServiceLocation;
using Xunit;

namespace Core.Tests
{
    /// <summary>
    /// Both locator adapters must resolve registered objects and return null for the analytics
    /// service when none is registered.
    /// </summary>
    public class ServiceLocatorTests
    {
        public class Clock { }

        [Fact]
        public void NinjectLocatorResolvesRegistrationsAndAnswersNullForMissingServices()
        {
            var kernel = new StandardKernel();
            var clock = new Clock();
            kernel.Bind<Clock>().ToConstant(clock);
            // The provider is held in static state, so it is shared by every test in the process.
            BWServiceLocator.SetLocatorProvider(() => new VELMENIXNinjectServiceLocator(kernel));

            var locator = BWServiceLocator.Current;

            Assert.Same(clock, locator.GetInstance<Clock>());
            Assert.Same(locator, BWServiceLocator.Current);
            Assert.Null(locator.GetAnalyticsService());
            // The logger is named after the full name of the type argument.
            Assert.Equal(typeof(ServiceLocatorTests).FullName, locator.GetLogger<ServiceLocatorTests>().Logger.Name);
            Assert.NotNull(locator.CreateLogger<ServiceLocatorTests>());
        }

        [Fact]
        public void MefLocatorResolvesExportsByTypeAndContractName()
        {
            var container = new CompositionContainer();
            var clock = new Clock();
            container.ComposeExportedValue(clock);
            container.ComposeExportedValue("second", new Clock());
            var locator = new VELMENIXMefServiceLocator(container);

            Assert.Same(clock, locator.GetInstance<Clock>());
            Assert.NotSame(clock, locator.GetInstance<Clock>("second"));
            // Without a contract name only the unnamed export is found, not the one exported as
            // "second".
            Assert.Single(locator.GetAllInstances<Clock>());
            Assert.Null(locator.GetAnalyticsService());
            // A type with no export throws CompositionException instead of returning null.
            Assert.Throws<System.ComponentModel.Composition.CompositionException>(() => locator.GetInstance<string>());
        }
    }
}
