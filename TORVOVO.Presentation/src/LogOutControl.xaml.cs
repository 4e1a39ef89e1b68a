/*
 * Hosts the log-out view, creating its own LogOutControlViewmodel and making it the DataContext.
 */
namespace TORVOVO.Presentation
{
    using System.Windows.Controls;

    public partial class LogOutControl : UserControl
    {
        #region Public Fields
        public LogOutControlViewmodel ViewModel;
        #endregion Public Fields

        #region public Constructors
        public LogOutControl()
        {
            //initialize viewmodel
            this.ViewModel = new LogOutControlViewmodel();
            // Set before InitializeComponent so XAML bindings resolve against the view model from
            // the start.
            this.DataContext = this.ViewModel;

            InitializeComponent();
        }
        #endregion public Constructors
    }
}
