using System;
using PrintEngine.UDF.Databinding.DateTimeData;

namespace PrintEngine.UDF.LinkedData.SchemeObjects
{
    /// <summary>
    ///     DateTimeColumnFormat describes DateTime column format.
    /// </summary>
    [Serializable]
    [Obsolete( "Class obsolete - do not use. Class is saved for the deserialization of older design files." )]
    public class DateTimeColumnFormat
    {
        #region Constructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="DateTimeColumnFormat" /> class.
        /// </summary>
        /// <param name="caption">The caption.</param>
        /// <param name="format">The format.</param>
        public DateTimeColumnFormat( string caption, DateTimeExpression format )
        {
            // Both values are stored as given; null is accepted for either.
            Caption = caption;
            Format = format;
        }

        #endregion Constructors

        #region Public Properties

        /// <summary>
        ///     Gets or sets the caption.
        /// </summary>
        /// <value>The caption.</value>
        public string Caption { get; set; }

        /// <summary>
        ///     Gets or sets the format.
        /// </summary>
        /// <value>The format.</value>
        public DateTimeExpression Format { get; set; }

        #endregion Public Properties
    }
}
