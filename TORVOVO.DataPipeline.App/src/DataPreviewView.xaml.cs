/*
 * Declares GridHolder as the control's XAML content property, so a child element written inside a
 * DataPreviewView tag is stored in this dependency property instead of Content.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace TORVOVO.DataPipeline.App
{
    [ContentProperty("GridHolder")]
    public partial class DataPreviewView : UserControl
    {
        public static readonly DependencyProperty GridHolderProperty = DependencyProperty.Register("GridHolder", typeof(FrameworkElement), typeof(DataPreviewView));

        public DataPreviewView()
        {
            InitializeComponent();
        }

        public FrameworkElement GridHolder
        {
            get { return (FrameworkElement)base.GetValue(GridHolderProperty); }
            set { base.SetValue(GridHolderProperty, value); }
        }
    }
}
