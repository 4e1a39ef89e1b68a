// Namespaces that this app's files import but from which they use no type.
namespace TORVOVO.ManageParts.App.Common { }
namespace TORVOVO.ManageParts.App.Dialogs { }
namespace TORVOVO.ManageParts.App.EventAggregatorMessages { }
namespace TORVOVO.ManageParts.App.Extensions { }
namespace TORVOVO.ManageParts.App.Helpers { }
namespace TORVOVO.ManageParts.App.Model { }
namespace PrintEngine.LabelPartsDB.InformationServices { }
namespace TORVOVO.Common.Systems { }
namespace TORVOVO.Common.Contracts { }
namespace TORVOVO.Core.Services.Diagnostics { }
namespace TORVOVO.Core.Services.Rendering.Printing { }
namespace TORVOVO.Core.UI { }
namespace TORVOVO.Presentation.ViewModel { }
namespace PE.Common.Framework { }
