/*
 * Code-behind with only a constructor, which loads the layout defined in the matching XAML.
 */
using System.Windows;

namespace TORVOVO.Common.Components
{
    /// <summary>
    /// Interaction logic for Gs1DefineStructureControl.xaml
    /// </summary>
    public partial class Gs1DefineStructureControl : VELMENIXUserControl
    {
        #region Constructor

        public Gs1DefineStructureControl()
        {
            InitializeComponent();
        }

        #endregion
    }
}
