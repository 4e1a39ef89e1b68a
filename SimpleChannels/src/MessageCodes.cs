using System;
using System.Collections.Generic;

namespace SimpleChannels
{
    /// <summary>
    /// A logging interface that this library uses, variants of this interface are intended for implementors
    /// </summary>
    public interface ILog
    {
        /// <summary>
        /// Write an info statement
        /// </summary>
        /// <param name="eventId">Event Id</param>
        /// <param name="message">Formatted message</param>
        void Info(int eventId, object message);

        /// <summary>
        /// Write an info statement
        /// </summary>
        /// <param name="eventId">Event Id</param>
        /// <param name="message">Message to write</param>
        /// <param name="exception">Exception to print</param>
        void Info(int eventId, object message, Exception exception);

        /// <summary>
        /// Write an info statement
        /// </summary>
        /// <param name="eventId">Event Id</param>
        /// <param name="format">Format for args</param>
        /// <param name="args">Args for formatting</param>
        void InfoFormat(int eventId, string format, params object[] args);

        /// <summary>
        /// Write an info statement
        /// </summary>
        /// <param name="eventId">Event Id</param>
        /// <param name="format">Format for args</param>
        /// <param name="exception">Exception to print</param>
        /// <param name="args">Args for formatting</param>
        void InfoFormat(int eventId, string format, Exception exception, params object[] args);

        /// <summary>
        /// Write an error statement
        /// </summary>
        /// <param name="eventId">Event Id</param>
        /// <param name="message">Formatted message</param>
        void Error(int eventId, object message);

        /// <summary>
        /// Write an error statement
        /// </summary>
        /// <param name="eventId">Event Id</param>
        /// <param name="message">Message to write</param>
        /// <param name="exception">Exception to print</param>
        void Error(int eventId, object message, Exception exception);

        /// <summary>
        /// Write an error statement
        /// </summary>
        /// <param name="eventId">Event Id</param>
        /// <param name="format">Format for args</param>
        /// <param name="args">Args for formatting</param>
        void ErrorFormat(int eventId, string format, params object[] args);

        /// <summary>
        /// Write an error statement
        /// </summary>
        /// <param name="eventId">Event Id</param>
        /// <param name="format">Format for args</param>
        /// <param name="exception">Exception to print</param>
        /// <param name="args">Args for formatting</param>
        void ErrorFormat(int eventId, string format, Exception exception, params object[] args);
    }

    /// <summary>
    /// An interface that defines a list and first in first out getter and setter. The expected (but not guaranteed)
    /// implementation would be a Thread safe queue that would be able to stop the flow of execution until an
    /// item arrives.
    /// </summary>
    public interface IWorkQueue
    {
        /// <summary>
        /// Returns the current item count in the queue
        /// </summary>
        int Count { get; }

        /// <summary>
        /// A mutex style retrieval method, the expected implementation is to stop flow of execution until an element is available. 
        /// Also known as FIFO Queue Get or FIFO Remove.
        /// </summary>
        /// <returns>A work item from the queue</returns>
        WorkItem Get();

        /// <summary>
        /// A method to put a work item into the queue. Also known as List Put or Put.
        /// </summary>
        /// <param name="w"> An item to add to the queue </param>
        void Put(WorkItem w);
    }

    /// <summary>
    /// A list of {message id, message} pairs for logging.
    /// </summary>
    public static class MessageCodes
    {
        /// <summary>An informational message</summary>
        public const int GenericInfo = 0;

        /// <summary>An error message. </summary>
        public const int GenericError = 0;

        // Codes 2010 - 2019 Config

        /// <summary>An configuration error message. </summary>
        public const int ChannelConfigurationError = 2010;

        // Codes 2020 - 2029 Runtime

        /// <summary>An runtime error message. </summary>
        public const int ChannelRuntimeError = 2020;
    }
    /// <summary>
    /// A step that has failed can be handled with the configurable <see cref="StepErrorHandlerDelegate"/>
    /// </summary>
    /// <param name="step">The step that failed to execute</param>
    /// <param name="exception">The exception that was thrown/encountered</param>
    /// <returns>
    /// An IEnumerable messages composed by the <see cref="StepErrorHandlerDelegate"/>, the messages are to be "reported"
    /// using the <see cref="ILog"/> object.
    /// </returns>
    public delegate IEnumerable<string> StepErrorHandlerDelegate(ChannelStepBase step, Exception exception);
}
