/*
 * Event data that carries the kind of change made to a data scheme.
 */
namespace TORVOVO.Common.Components.Controls.LoadSchemeControl.Scheme
{
    using System;

    public class
        DataSchemeChangeEventArgs:
            EventArgs
    {
        public
            DataSchemeChangeEventArgs(DataSchemeChangeType changeType)
            {
                ChangeType = changeType;
            }

        /// <summary>
        /// Set only by the constructor and fixed afterwards.
        /// </summary>
        public DataSchemeChangeType
            ChangeType
        { get; private set; }
    }
}
