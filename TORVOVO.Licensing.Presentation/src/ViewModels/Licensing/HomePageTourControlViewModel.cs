using System.Windows;
using TORVOVO.Licensing.Presentation.Events;
using TORVOVO.Presentation;
using Prism.Commands;
using Prism.Events;

namespace TORVOVO.Licensing.Presentation.ViewModels.Licensing
{
}
