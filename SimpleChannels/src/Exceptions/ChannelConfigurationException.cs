using System;

namespace SimpleChannels.Exceptions
{
    /// <summary>
    /// An exception indicating an error with channel configuration.
    /// </summary>
    public class ChannelConfigurationException : Exception
    {
        /// <summary>
        /// Creates a new instance of the <see cref="ChannelConfigurationException"/> class
        /// </summary>
        /// <param name="message">Error message why configuration could not be processed</param>
        public ChannelConfigurationException(string message) : base(message)
        {
        }

        /// <summary>
        /// Creates a new instance of the <see cref="ChannelConfigurationException"/> class
        /// </summary>
        /// <param name="message">Error message why configuration could not be processed</param>
        /// <param name="innerException">Inner exception</param>
        public ChannelConfigurationException(string message, Exception innerException) : base(message,
            innerException)
        {
        }
    }
}
