using System;
using DaEventViewerRuntime.Logging;
using Xunit;

namespace Foundation.Tests.DaEventViewerRuntimeLogging
{
    public class DaLoggerTests
    {
        [Fact]
        public void DaLogger_ForwardsToLog4NetSink_AndDropsBlankMessages()
        {
            var capture = new Log4NetCapture();
            var ex = new InvalidOperationException("queue full");
            try
            {
                // DaLogger.Instance is shared. The finally block restores the default sink so
                // later tests do not log into this capture.
                DaLogger.Instance.SetupDaLogger(new Log4NetLoggerEventSink(capture.Log), null);

                DaLogger.Instance.Info("channel started");
                // A blank message, a null exception and Info with a null message are all dropped.
                // Of the six calls, three lines remain.
                DaLogger.Instance.Info(" ");
                DaLogger.Instance.Error((Exception)null);
                DaLogger.Instance.Info(null, ex);
                DaLogger.Instance.Error(ex);
                DaLogger.Instance.Error("print failed", ex);

                Assert.Equal(new[] { "INFO channel started", "ERROR queue full", "ERROR print failed" }, capture.Lines);
                // Events[1] is the event from Error(ex): the exception's message is logged with
                // the exception attached.
                Assert.Same(ex, capture.Events[1].ExceptionObject);
            }
            finally
            {
                DaLogger.Instance.SetupDaLogger(new DefaultLoggerEventSink());
            }
        }
    }
}
