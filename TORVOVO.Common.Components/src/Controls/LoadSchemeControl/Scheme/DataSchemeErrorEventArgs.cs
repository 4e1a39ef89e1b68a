/*
 * Event data that reports whether a data scheme has errors, together with an exception giving
 * details.
 */
namespace TORVOVO.Common.Components.Controls.LoadSchemeControl.Scheme
{
    using System;

    public class
        DataSchemeErrorEventArgs:
            EventArgs
    {
        /// <summary>
        /// Stores both values exactly as given, without checking that they agree.
        /// </summary>
        public
            DataSchemeErrorEventArgs(bool hasErrors, Exception details)
            {
                HasErrors = hasErrors;
                Details = details;
            }

        public Boolean
            HasErrors
        { get; private set; }

        public Exception Details { get; private set; }
    }
}
