/*
 * Log-records viewer variant that passes true to the base constructor.
 */
using System.Windows;
using System.Windows.Controls;

namespace DaEventViewerRuntime.UI
{
    public class DaServiceLogRecordsViewerNoReprints : DaServiceLogRecordsViewer
    {
        public DaServiceLogRecordsViewerNoReprints() : base(true) {}
    }
}
