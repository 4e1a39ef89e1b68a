// Written for the build: reports the printer picker's use to the analytics service under the
// context (screen) name that its host gives (the print page, the batch print app's job options).
using TORVOVO.Core;
using TORVOVO.Core.Application;

namespace TORVOVO.Common.Components
{
    public class SelectPrinterAnalyticsTracker
    {
        private readonly IAnalyticsService _analyticsService;

        public SelectPrinterAnalyticsTracker(IAnalyticsService analyticsService, string context)
        {
            _analyticsService = analyticsService;
            Context = context;
            IsPrinterSelectionTracked = true;
        }

        public string Context { get; }

        public bool IsPrinterSelectionTracked { get; set; }

        public static SelectPrinterAnalyticsTracker FromServiceLocator(string context)
        {
            return new SelectPrinterAnalyticsTracker(BWServiceLocator.Current?.GetAnalyticsService(), context);
        }

        public void TrackPopupOpened()
        {
            _analyticsService?.TrackEvent(Context + " Select Printer Opened");
        }

        public void TrackPrinterSelected(string driverName)
        {
            if (IsPrinterSelectionTracked)
            {
                _analyticsService?.TrackEvent(Context + " Printer Selected", driverName);
            }
        }
    }
}
