// PrintEngineService imports these two namespaces, and no type it uses stands in them; they are
// declared so that its using directives resolve.
namespace TELRALOR.Common.Objects.Utilities { }
namespace TELRALOR.Common.Objects.PiclClients { }
// The same for PrinterServicesWrapper's and MainTabSelectionViewModel's imports.
namespace TELRALOR.Common.Factories.Forms { }
namespace TELRALOR.Common.Exceptions { }
namespace PrintEngine.Common.Types { }
