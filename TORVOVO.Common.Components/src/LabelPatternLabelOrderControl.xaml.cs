/*
 * Code-behind for a user control whose only work here is loading its XAML-defined layout.
 */
using System.Windows.Controls;

namespace TORVOVO.Common.Components
{
   /// <summary>
   /// Interaction logic for LabelPatternLabelOrderControl.xaml
   /// </summary>
   public partial class LabelPatternLabelOrderControl : UserControl
   {
      public LabelPatternLabelOrderControl()
      {
         InitializeComponent();
      }
   }
}
