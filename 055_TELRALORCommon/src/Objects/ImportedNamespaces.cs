// PrintEngineService imports these two namespaces, and no type it uses stands in them; they are
// declared so that its using directives resolve.
namespace TELRALOR.Common.Objects.Utilities { }
namespace TELRALOR.Common.Objects.PiclClients { }
