using System.Windows.Controls;

namespace TORVOVO.Common.Components
{
   /// <summary>
   /// Interaction logic for LabelPatternCountControl.xaml
   /// </summary>
   public partial class LabelPatternCountControl : UserControl
   {
      /// <summary>
      /// This code-behind only loads its XAML and holds no state.
      /// </summary>
      public LabelPatternCountControl()
      {
         InitializeComponent();
      }
   }
}
