using System;
using System.Linq;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Core;

namespace Foundation.Tests
{
    /// <summary>Test helper: a log4net logger in its own repository whose events land in a MemoryAppender.</summary>
    internal sealed class Log4NetCapture
    {
        private readonly MemoryAppender _appender = new MemoryAppender();

        public Log4NetCapture()
        {
            // Each capture gets its own repository under a new Guid name, so captures never share
            // appenders or each other's events.
            var repository = LogManager.CreateRepository(Guid.NewGuid().ToString());
            BasicConfigurator.Configure(repository, _appender);
            Log = LogManager.GetLogger(repository.Name, "test");
        }

        public ILog Log { get; }

        public LoggingEvent[] Events => _appender.GetEvents();

        /// <summary>
        /// Each line is the level name, a space and the rendered message, e.g. "INFO 3 labels".
        /// </summary>
        public string[] Lines => Events.Select(e => e.Level.Name + " " + e.RenderedMessage).ToArray();
    }
}
