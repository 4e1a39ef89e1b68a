/*
 * Extends the base scheme object with a date/time expression, a date/time value and two custom-use
 * flags, and writes them after the base fields in one binary stream. Serialize writes the token
 * count, then each token's TypeId, Index and own body, then the value and both flags. Deserialize
 * must read in exactly that order, and it branches on the file's schema version because files
 * below version 30 lay out tokens and the date/time value differently. Clone and
 * CloneWithoutExpression both start from a new instance, so the copy's expression is either a
 * clone or the one its constructor made.
 */
using System;
using System.Linq;
using PrintEngine.UDF.Databinding.DateTimeData;

namespace PrintEngine.UDF.LinkedData.SchemeObjects
{
    [Serializable]
    [Obsolete( "Class obsolete - do not use. Class is saved for the deserialization of older design files." )]
    public class DateTimeSchemeObject : SchemeObjectBase
    {
        private DateTime _dateTimeValue;
        private DateTimeExpression _expression = null;

        /// <summary>
        /// Serialize and Deserialize both dereference Expression, so it must not be null when they
        /// run. Deserialize also appends its tokens to this expression.
        /// </summary>
        public DateTimeSchemeObject()
        {
            Expression = new DateTimeExpression();
        }

        public DateTimeExpression Expression
        {
            get => _expression;
            set => _expression = value;
        }

        public DateTime DateTimeValue
        {
            get => _dateTimeValue;
            set => _dateTimeValue = value;
        }

        public bool UseCustomFormat { get; set; }

        public bool UseCustomDateTimeValue { get; set; }

        public override Guid TypeId => BoundDataType.DateTimeBoundDataType;

        public override SchemeObjectBase Clone()
        {
            var copyScheme = new DateTimeSchemeObject();
            CopyFields( copyScheme );
            return copyScheme;
        }

        #region Serialization/Deserialization

        /// <summary>
        /// Runs the base copy first, then copies the date/time fields only when the destination
        /// really is a DateTimeSchemeObject. A destination of base type receives just the base
        /// fields.
        /// </summary>
        protected override void CopyFields( SchemeObjectBase destination )
        {
            base.CopyFields( destination );

            var copyScheme = destination as DateTimeSchemeObject;

            if (copyScheme != null)
            {
                // A null Expression is not copied, so the destination keeps the expression its own
                // constructor created.
                if (Expression != null) copyScheme.Expression = Expression.Clone();
                copyScheme.DateTimeValue = DateTimeValue;
                copyScheme.UseCustomFormat = UseCustomFormat;
                copyScheme.UseCustomDateTimeValue = UseCustomDateTimeValue;
            }
        }

        public override void Serialize( UdfBinaryWriter writer, UdfSerializationContext fileContext )
        {
            base.Serialize( writer, fileContext );

            //tokens
            DateTimeToken[] tokens = Expression.ToArray();
            // The count is written first so the reader knows how many TypeId/Index/body records
            // follow. An empty expression writes 0 and no records.
            writer.Write( tokens.Length );

            for (int i = 0; i < tokens.Length; i++)
            {
                writer.Write( tokens[ i ].TypeId );
                writer.Write( tokens[ i ].Index );
                // Each token writes its own body after the shared header, and the reader picks the
                // token class from the TypeId before reading that body.
                tokens[ i ].Serialize( writer, fileContext );
            }

            writer.Write( DateTimeValue );
            writer.Write( UseCustomFormat );
            writer.Write( UseCustomDateTimeValue );
        }

        public override void Deserialize( UdfBinaryReader reader, UdfSerializationContext fileContext )
        {
            base.Deserialize( reader, fileContext );

            // The tokens read here are added to the Expression created by the constructor rather
            // than replacing it.
            int tokensCount = reader.ReadInt32();

            for (int i = 0; i < tokensCount; i++)
            {
                DateTimeToken dateTimeToken = null;
                var typeId = reader.ReadGuid();
                var tokenIndex = reader.ReadInt32();

                //Support backward compatibility with the previous serialization code
                if (fileContext.UdfSchemaVersion < 30)
                {
                    // Below schema version 30, each token's fields were stored inline. A command
                    // token stored its command string, numeric flag and binary start date/time,
                    // and a literal token stored its text. These values go straight to the
                    // constructors together with the index read above.
                    if (typeId == CommandToken.TokenGuid)
                    {
                        var commandString = reader.ReadString();
                        var isNumeric = reader.ReadBoolean();
                        var startDateTime = reader.ReadBinaryDateTime();
                        dateTimeToken = new CommandToken( commandString, isNumeric, startDateTime,
                                                          tokenIndex );
                    }
                    else if (typeId == LiteralToken.TokenGuid)
                    {
                        var text = reader.ReadString();
                        dateTimeToken = new LiteralToken( text, tokenIndex );
                    }
                }
                else
                {
                    // From version 30 on, an empty token of the matching class reads its own body
                    // from the stream.
                    if (typeId == CommandToken.TokenGuid)
                        dateTimeToken = new CommandToken();
                    else if (typeId == LiteralToken.TokenGuid)
                        dateTimeToken = new LiteralToken();

                    dateTimeToken.Deserialize( reader, fileContext );
                    // The index is assigned after Deserialize, so the token keeps the value from
                    // the record header.
                    dateTimeToken.Index = tokenIndex;
                }

                Expression.Tokens.Add( dateTimeToken );
            }

            // we need to correct start and datetime value after previous major changes in DateTime column entity
            if (fileContext.UdfSchemaVersion < 30)
                DateTimeValue = reader.ReadBinaryDateTime();
            else DateTimeValue = reader.ReadDateTime();

            // The two flags come last in both layouts; only the encoding of the date/time value
            // before them depends on the version.
            UseCustomFormat = reader.ReadBoolean();
            UseCustomDateTimeValue = reader.ReadBoolean();
        }

        #endregion Serialization/Deserialization

        /// <summary>
        /// Copies the base fields, the date/time value and both flags. The copy keeps the
        /// expression from its own constructor instead of a clone of this one.
        /// </summary>
        public DateTimeSchemeObject CloneWithoutExpression()
        {
            var copyScheme = new DateTimeSchemeObject();
            CopyFieldsWithoutExpression( copyScheme );
            return copyScheme;
        }

        private void CopyFieldsWithoutExpression( DateTimeSchemeObject destination )
        {
            // Calls the base copy directly and skips this class's CopyFields override, so the
            // expression is not cloned.
            base.CopyFields( destination );
            var copyScheme = destination;

            if (copyScheme != null)
            {
                copyScheme.DateTimeValue = DateTimeValue;
                copyScheme.UseCustomFormat = UseCustomFormat;
                copyScheme.UseCustomDateTimeValue = UseCustomDateTimeValue;
            }
        }
    }
}
