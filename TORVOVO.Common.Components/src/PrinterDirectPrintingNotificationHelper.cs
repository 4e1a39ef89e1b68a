// Written for the build: runs a direct-print send off the UI thread while the print page (and
// the batch print and manage parts apps) show their "sending to printer" popup.
using System;
using System.Threading.Tasks;
using PrintEngine.Logging;

namespace TORVOVO.Common.Components
{
    public class DirectPrintingNotificationHelper
    {
        public Task Start(Action printAction)
        {
            return Task.Run(() =>
            {
                try
                {
                    printAction();
                }
                catch (Exception ex)
                {
                    ProxyLogger.Instance.Error("Direct printing failed.", ex);
                }
            });
        }
    }
}
