using System;
using System.Xml.Linq;
using SimpleChannels.Properties;

namespace SimpleChannels.Utilities
{
    /// <summary>
    /// A set of Guard's for common code constructs.
    /// </summary>
    public static class ThrowIf
    {
        #region Nested type: Argument

        /// <summary>
        /// Guard's pertaining to arguments passed to methods.
        /// </summary>
        public static class Argument
        {
            /// <summary>
            /// Throws an <see cref="ArgumentNullException" /> if a given object is null.
            /// </summary>
            /// <param name="obj"> Object to examine. </param>
            /// <param name="argName"> Name of argument. </param>
            public static void IsNull(object obj, string argName)
            {
                if (obj == null)
                {
                    // The argument name is passed both as ParamName and inside the localized
                    // message, so it shows up twice in Message.
                    throw new ArgumentNullException(argName, string.Format(Resources.Argument_IsNullFormat, argName));
                }
            }

            /// <summary>
            /// Throws an <see cref="ArgumentException" /> if a given string is null, empty or white space.
            /// </summary>
            /// <param name="value"> The value to evaluate. </param>
            /// <param name="argName"> The name of the argument. </param>
            public static void IsNullOrWhitespace(string value, string argName)
            {
                // Empty and whitespace-only strings are rejected the same way as null, all with a
                // plain ArgumentException rather than ArgumentNullException.
                if (string.IsNullOrWhiteSpace(value))
                {
                    throw new ArgumentException(string.Format(Resources.Argument_IsNullOrWhitespaceFormat, argName));
                }
            }
        }

        #endregion

        #region Nested type: Xml

        /// <summary>
        /// Guard's pertaining to XML.
        /// </summary>
        public static class Xml
        {
            /// <summary>
            /// Throws a <see cref="ArgumentException" /> if the <see cref="XElement" /> local name doesn't match.
            /// </summary>
            /// <param name="element"> The <see cref="XElement" /> to evaluate. </param>
            /// <param name="elementName"> Expected tag name. </param>
            public static void TagLocalNameIsInvalid(XElement element, string elementName)
            {
                // A null element is reported through the same exception as a wrong name, so
                // callers need no separate null guard.
                if (element == null || element.Name.LocalName != elementName)
                {
                    // The whole element is formatted into the message, so a large element puts its
                    // full XML text into the exception.
                    throw new ArgumentException(
                        string.Format(Resources.Xml_TagNameIsInvalidFormat, element, elementName));
                }
            }
        }

        #endregion
    }
}
