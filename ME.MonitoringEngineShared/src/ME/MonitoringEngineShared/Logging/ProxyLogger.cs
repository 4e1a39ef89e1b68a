/*
 * Holds one process-wide ILogger behind a lock. Instance creates a DefaultLogger on first read if
 * none is set, and Configure swaps in another logger, announcing the change through DebugFormat.
 */
using System;

namespace PrintEngine.Logging;

public static class ProxyLogger
{
    private static readonly object _lockObj = new object();

    private static ILogger _logger;

    public static ILogger Instance
    {
        get
        {
            lock (_lockObj)
            {
                if (_logger == null)
                {
                    // The inner lock re-enters the monitor this thread already holds, so it adds
                    // no further exclusion.
                    lock (_lockObj)
                    {
                        _logger = new DefaultLogger();
                        _logger.DebugFormat("{0} was configured with {1}.", typeof(ProxyLogger).FullName, _logger.GetType().FullName);
                    }
                }

                return _logger;
            }
        }
    }

    /// <summary>
    /// Configures logging to use specific logger.
    /// </summary>
    /// <param name="logger">Any implementation of <see cref="ILogger"/>.</param>
    public static void Configure(ILogger logger)
    {
        if (logger == null)
        {
            throw new ArgumentNullException(nameof(logger));
        }

        lock (_lockObj)
        {
            // An earlier Instance read counts as configured: if the DefaultLogger was created
            // first, the replacement message goes through it and the new logger logs nothing about
            // itself.
            bool wasPreviouslyConfigured = false;
            if (_logger != null)
            {
                _logger.DebugFormat("{0} logger type: {1} is being replaced by logger type: {2}", typeof(ProxyLogger).FullName, _logger.GetType().FullName, logger.GetType().FullName);
                wasPreviouslyConfigured = true;
            }
            _logger = logger;
            if (!wasPreviouslyConfigured)
            {
                _logger.DebugFormat("{0} was configured with logger type: {1}", typeof(ProxyLogger).FullName, _logger.GetType().FullName);
            }
        }
    }
}
