// Namespaces that P's files import but from which they use no type.
namespace UIExtensions { }
namespace TORVOVO.Common.Contracts.ViewModels { }
namespace TORVOVO.Common.Utilities { }
