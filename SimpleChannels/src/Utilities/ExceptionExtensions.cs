/*
 * Extension methods that turn exceptions into text by walking the InnerException chain from the
 * outermost level inward. ToLogString writes the type, message and stack trace of each level, and
 * its AggregateException overload applies that to each inner exception in turn. ToMessagesString
 * and GetAllMessages collect only the messages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SimpleChannels.Utilities
{
    public static class ExceptionExtensions
    {
        public static string ToLogString(this AggregateException exception)
        {
            var sb = new StringBuilder();

            foreach (Exception ex in exception.InnerExceptions)
            {
                // Here ex is typed Exception, so the chain overload is called even when an inner
                // exception is itself an AggregateException.
                sb.AppendLine(ex.ToLogString());
            }

            return sb.ToString();
        }

        public static string ToLogString(this Exception exception)
        {
            Exception ex = exception;

            var sb = new StringBuilder();

            while (ex != null)
            {
                // A stack trace is null for an exception that was never thrown, and it then
                // formats as empty text.
                sb.AppendLine(string.Format("{0}:{1}\n{2}", ex.GetType(), ex.Message, ex.StackTrace));
                ex = ex.InnerException;
            }

            return sb.ToString();
        }

        /// <summary>
        /// Returns a concatenated string of messages for all
        /// the chained exceptions provided.
        /// </summary>
        /// <param name="exception">Any exception.</param>
        public static string ToMessagesString(this Exception exception)
        {
            Exception ex = exception;

            var sb = new StringBuilder();

            while (ex != null)
            {
                sb.AppendLine(ex.Message);

                // AppendLine plus this extra newline leaves a blank line between messages.
                sb.Append(Environment.NewLine);

                ex = ex.InnerException;
            }

            return sb.ToString();
        }

        /// <summary>
        /// Returns an IEnumerable of messages for all
        /// the chained exceptions provided.
        /// </summary>
        /// <param name="exception">Any exception.</param>
        public static IEnumerable<string> GetAllMessages(this Exception exception)
        {
            var current = exception;

            // The method is an iterator, so the chain is only walked when the result is
            // enumerated.
            do
            {
                yield return current.Message;

                
                current = current.InnerException;
            } while (current != null);
        }
    }
}
