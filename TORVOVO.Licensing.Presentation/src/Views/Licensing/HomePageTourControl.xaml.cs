using System.Windows;
using System.Windows.Controls;

namespace TORVOVO.Licensing.Presentation.Views.Licensing
{
}
