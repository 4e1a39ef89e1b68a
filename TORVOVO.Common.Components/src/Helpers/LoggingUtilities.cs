/*
 * Holds a logger resolved once from the service locator when the type initializes, plus static
 * hooks for method start and end.
 */
using log4net;

namespace TORVOVO.Common.Components.Helpers
{
    public class LoggingUtilities
    {
        private static readonly log4net.ILog _logger = TORVOVO.Core.ServiceLocatorExtension.GetLogger<FileMetadataManager>(TORVOVO.Core.BWServiceLocator.Current);

        public static void TraceMethodStarts(string methodName)
        {
        }

        public static void TraceMethodEnds(string methodName)
        {
        }
    }
}
