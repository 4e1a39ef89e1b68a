using System;
using System.Windows;
using System.Runtime.Serialization;

using LabelProperties = PrintEngine.LabelProperties;
using PrintEngine.UDF.Enumerations;

namespace PrintEngine.LabelEditor
{
    /// <summary>
    /// Defines the methods used to serialize, deserialize, or designate a substitute object for an object in a stream.
    /// </summary>
    public class RichTextPropertiesSerializationSurrogate : ISerializationSurrogate
    {
        #region ISerializationSurrogate interface

        /// <summary>
        /// Populates a SerializationInfo with the data needed to serialize the target object.
        /// </summary>
        /// <param name="obj">The object to populate with data.</param>
        /// <param name="info">The SerializationInfo to populate with data.</param>
        /// <param name="context">The destination for this serialization.</param>
        public void GetObjectData( object obj, SerializationInfo info, StreamingContext context )
        {
            LabelProperties.RichTextProperties rtProp = (LabelProperties.RichTextProperties)obj;

            // Key names are the stored format; renaming one breaks reading older data.
            info.AddValue( "canToggleVerticalInput", rtProp.CanToggleVerticalInput );
            info.AddValue( "isVerticalInputEnabled", rtProp.IsVerticalInputEnabled );
            info.AddValue( "autoNumbered", rtProp.AutoNumbered );

            // SERIALIZED/DESERIALIZED THIS WAY TO MAINTAIN BINARY COMPATIBILITY ON TWO PROPERTIES WITH CHANGE FROM BOOL TO DOUBLE?
            double? expandCondensePercentage = rtProp.ExpandCondensePercentage;
            // Values outside 50 to 200 are snapped to the nearer bound, e.g. 260 becomes 200 and
            // 30 becomes 50.
            if ( expandCondensePercentage.HasValue && ( expandCondensePercentage > 200 || expandCondensePercentage < 50 ) )
            {
                // An exact tie, 125, is not possible here since the value is outside 50 to 200.
                if ( Math.Abs( expandCondensePercentage.Value - 200 ) < Math.Abs( expandCondensePercentage.Value - 50 ) )
                    expandCondensePercentage = 200; //Condense
                else
                    expandCondensePercentage = 50;  //Expanded
            }

            info.AddValue( "expandCondensePercentage", expandCondensePercentage );

            info.AddValue( "autoFit", rtProp.AutoFit );
            info.AddValue( "isWrapText", rtProp.IsWrapText );
            info.AddValue( "canVerticallyAutoSizeWithWrap", rtProp.CanVerticallyAutoSizeWithWrap );
            info.AddValue( "minAutoSizedHeightWithWrap", rtProp.MinAutoSizedHeightWithWrap );
            info.AddValue( "maxAutoSizedHeightWithWrap", rtProp.MaxAutoSizedHeightWithWrap );
            info.AddValue( "horizontalAlignment", rtProp.HorizontalAlignment );
            info.AddValue( "verticalAlignment", rtProp.VerticalAlignment );
            info.AddValue( "underline6And9", rtProp.Underline6And9 );
            info.AddValue( "lineSpacing", rtProp.LineSpacing );
            info.AddValue( "trimVerticalMargins", rtProp.TrimVerticalMargins );
            info.AddValue( "heightAdjustment", rtProp.HeightAdjustment );
            info.AddValue( "weedingType", rtProp.Weeding );
        }

        /// <summary>
        /// Populates the specified object with the data from the specified <see cref="SerializationInfo" />.
        /// </summary>
        /// <param name="obj">The object to populate.</param>
        /// <param name="info">The <see cref="SerializationInfo" /> to populate the object from.</param>
        /// <param name="context">The destination from which this deserialization occurs.</param>
        /// <param name="selector">reference to the surrogate selector.</param>
        /// <returns>The populated object.</returns>
        public object SetObjectData( object obj, SerializationInfo info, StreamingContext context, ISurrogateSelector selector )
        {
            LabelProperties.RichTextProperties rtProp = (LabelProperties.RichTextProperties)obj;

            rtProp.CanToggleVerticalInput = (bool?)info.GetValue( "canToggleVerticalInput", typeof( bool? ) );
            rtProp.IsVerticalInputEnabled = (bool?)info.GetValue( "isVerticalInputEnabled", typeof( bool? ) );
            rtProp.AutoNumbered = (bool?)info.GetValue( "autoNumbered", typeof( bool? ) );

            // SERIALIZED/DESERIALIZED THIS WAY TO MAINTAIN BINARY COMPATIBILITY ON TWO PROPERTIES WITH CHANGE FROM BOOL TO DOUBLE?
            double? expandCondensePercentage = (double?)info.GetValue( "expandCondensePercentage", typeof( double? ) );
            // The same clamp is applied on read, so older data outside 50 to 200 is snapped too.
            if ( expandCondensePercentage.HasValue && ( expandCondensePercentage > 200 || expandCondensePercentage < 50 ) )
            {
                if ( Math.Abs( expandCondensePercentage.Value - 200 ) < Math.Abs( expandCondensePercentage.Value - 50 ) )
                    expandCondensePercentage = 200; //Condense
                else
                    expandCondensePercentage = 50;  //Expanded
            }

            rtProp.ExpandCondensePercentage = expandCondensePercentage;

            rtProp.AutoFit = (bool?)info.GetValue( "autoFit", typeof( bool? ) );
            rtProp.IsWrapText = (bool?)info.GetValue( "isWrapText", typeof( bool? ) );
            rtProp.CanVerticallyAutoSizeWithWrap = (bool?)info.GetValue( "canVerticallyAutoSizeWithWrap", typeof( bool? ) );
            rtProp.MinAutoSizedHeightWithWrap = (double?)info.GetValue( "minAutoSizedHeightWithWrap", typeof( double? ) );
            rtProp.MaxAutoSizedHeightWithWrap = (double?)info.GetValue( "maxAutoSizedHeightWithWrap", typeof( double? ) );
            rtProp.HorizontalAlignment = (HorizontalAlignment?)info.GetValue( "horizontalAlignment", typeof( HorizontalAlignment? ) );
            rtProp.VerticalAlignment = (VerticalAlignment?)info.GetValue( "verticalAlignment", typeof( VerticalAlignment? ) );
            rtProp.Underline6And9 = (bool?)info.GetValue( "underline6And9", typeof( bool? ) );
            rtProp.LineSpacing = (double?)info.GetValue( "lineSpacing", typeof( double? ) );
            rtProp.TrimVerticalMargins = (bool?)info.GetValue( "trimVerticalMargins", typeof( bool? ) );
            rtProp.HeightAdjustment = (double?)info.GetValue( "heightAdjustment", typeof( double? ) );
            rtProp.Weeding = (WeedingType?)info.GetValue( "weedingType", typeof( WeedingType? ) );

            // The context must hold the EditorSurface as the first item of an object array.
            EditorSurface editorSurface = (EditorSurface)( (object[])( context.Context ) )[0];
            rtProp.SelectionProperties = editorSurface.SelectionProperties;
            // Unlike the font surrogate, RichTextBox is always restored here.
            rtProp.RichTextBox = ( (LabelProperties.SelectionProperties)rtProp.SelectionProperties ).FontProperties.RichTextBox;

            return rtProp;
        }

        #endregion
    }
}
