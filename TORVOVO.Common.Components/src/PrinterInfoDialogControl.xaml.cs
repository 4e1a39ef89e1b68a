/*
 * Code-behind of the printer information dialog: it exposes a PrinterInfoViewModel through its own
 * change notification and reports analytics when the print queue tab is opened. The analytics
 * service is fetched once from the service locator in the constructor and may be null, which
 * SelectedTabChanged checks before tracking.
 */
using System.ComponentModel;
using System.Windows.Controls;
using System.Runtime.CompilerServices;
using Prism.Mvvm;
using System.Windows;
using Prism.Events;
using Ninject;
using TORVOVO.Core;
using TORVOVO.Core.Application;
using TORVOVO.Presentation;

namespace TORVOVO.Common.Components
{
    public partial class PrinterInfoDialogControl : VELMENIXUserControl, IModalDialogContent, INotifyPropertyChanged
    {
        // - - - - - FIELDS - - - - -
        private readonly IAnalyticsService _analyticsService;

        // - - - - - PROPERTIES - - - - -
        public IModalDialog Dialog { get; set; }

        private PrinterInfoViewModel _viewModel = null;
        public PrinterInfoViewModel ViewModel
        {
            get { return _viewModel; }
            set
            {
                // Assigning an equal view model again is ignored, so PropertyChanged for
                // "ViewModel" fires only on a real change.
                if (Equals(value, this._viewModel))
                {
                    return;
                }
                this._viewModel = value;
                RaisePropertyChanged(() => this.ViewModel);
            }
        }


        // - - - - - CONSTRUCTORS - - - - -

        public PrinterInfoDialogControl()
        {
            this.InitializeComponent();
            _analyticsService = ServiceLocatorExtension.GetAnalyticsService(TORVOVO.Core.BWServiceLocator.Current);
        }

        // - - - - - EVENTS IMPLEMENTATION - - - - -

        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged([CallerMemberName]string propName = null)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        /// <summary>
        /// Uses Prism's PropertySupport to turn a lambda such as () =&gt; this.ViewModel into the
        /// name "ViewModel", then raises through the string overload.
        /// </summary>
        protected void RaisePropertyChanged<T>(System.Linq.Expressions.Expression<System.Func<T>> propertyExpression)
        {
            string propertyName = Prism.Mvvm.PropertySupport.ExtractPropertyName(propertyExpression);
            this.RaisePropertyChanged(propertyName);
        }

        /// <summary>
        /// Track tab changed if analytics are enabled
        /// </summary>
        private void SelectedTabChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only a selection that adds exactly one item is considered; an added item that is not
            // a TabItem is dropped by the check below.
            if (e.AddedItems.Count != 1)
            {
                return;
            }

            TabItem tabItem = e.AddedItems[0] as TabItem;

            if (tabItem is null)
            {
                return;
            }

            if (_analyticsService != null && _analyticsService.IsAnalyticsEnabled)
            {
                // Only the tab named PrintQueueTab is tracked, with a different event text
                // depending on whether the dialog was opened from the editor or the print page;
                // any other AnalyticsLocation records nothing.
                if (tabItem.Name == "PrintQueueTab")
                {
                    if (_analyticsService != null && ViewModel.AnalyticsLocation == PrinterInfoButtonControlLocation.Editor)
                    {
                        _analyticsService.TrackEvent("Editor page. AEPP Print queue shown", "Editor page. AEPP Print queue shown", null);
                    }                  
                    else if (_analyticsService != null && _analyticsService.IsAnalyticsEnabled && ViewModel.AnalyticsLocation == PrinterInfoButtonControlLocation.PrintPage)
                    {
                        _analyticsService.TrackEvent("Print page. AEPP Print queue shown", "Print page. AEPP Print queue shown", null);
                    }
                }
            }
        }
    }
}
