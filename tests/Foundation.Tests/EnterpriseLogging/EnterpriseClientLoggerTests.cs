using System;
using TORVOVO.Enterprise.Logging;
using Xunit;

namespace Foundation.Tests.EnterpriseLogging
{
    public class EnterpriseClientLoggerTests
    {
        [Fact]
        public void Messages_ReachLog4Net_AndBlankOnesAreDropped()
        {
            var capture = new Log4NetCapture();
            var logger = new EnterpriseClientLogger(capture.Log);
            var ex = new InvalidOperationException("gateway down");

            // Blank messages and null exceptions are dropped, including Error with a message but a
            // null exception. Error(ex) alone logs a fixed text with the exception attached, which
            // is Events[2].
            logger.Debug("ping");
            logger.Info("  ");
            logger.Warn((Exception)null);
            logger.Error("save failed", null);
            logger.InfoFormat("{0} labels", 3);
            logger.Error(ex);
            logger.Warn("lock lost", ex);

            Assert.Equal(new[] { "DEBUG ping", "INFO 3 labels", "ERROR An Exception occured:", "WARN lock lost" }, capture.Lines);
            Assert.Same(ex, capture.Events[2].ExceptionObject);
        }
    }
}
