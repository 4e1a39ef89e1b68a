using System;

namespace TORVOVO.Common.Components
{
    /// <summary>
    ///     An exception that is thrown when the current behavior does not support OKs or Cancels.
    /// </summary>
    public class CancelActionNotSupportedException : NotSupportedException
    {
        #region Constructors

        /// <summary>
        ///     Constructor for the class.
        /// </summary>
        public CancelActionNotSupportedException()
        {
        }

        #endregion Constructors
    }

    /// <summary>
    ///     An exception that is thrown when an unsupported graphics mode is called.
    /// </summary>
    public class GraphicsModeNotSupportedException : NotSupportedException
    {
        #region Constructors

        /// <summary>
        ///     Constructor for the class.
        /// </summary>
        public GraphicsModeNotSupportedException()
        {
        }

        #endregion Constructors
    }

    /// <summary>
    ///     An exception that is thrown when an unsupported mode is called while using the editor as a line editor.
    /// </summary>
    public class LineModeNotSupportedException : NotSupportedException
    {
        #region Constructors

        /// <summary>
        ///     Constructor for the class.
        /// </summary>
        public LineModeNotSupportedException()
        {
        }

        #endregion Constructors
    }
}
