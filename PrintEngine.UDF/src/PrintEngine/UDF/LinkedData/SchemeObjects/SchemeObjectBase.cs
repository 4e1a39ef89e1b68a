/*
 * Holds the label-processing settings shared by scheme objects and defines the copy and binary
 * round trip that derived scheme objects extend. A derived class overrides Clone to create its own
 * type and then calls CopyFields, and each override of CopyFields chains to this one first.
 * Serialize and Deserialize likewise handle the base fields before the derived ones, so the order
 * written here must match the order read. TypeId is empty here and is overridden to identify the
 * data kind.
 */
using System;
using PrintEngine.UDF.Enumerations;

namespace PrintEngine.UDF.LinkedData.SchemeObjects
{
    [Serializable]
    [Obsolete( "Class obsolete - do not use. Class is saved for the deserialization of older design files." )]
    public class SchemeObjectBase : ICloneable
    {
        #region Public Properties

        /// <summary>
        ///     Gets the id of the scheme object.
        /// </summary>
        /// <value>The id.</value>
        public Guid SchemeId { get; private set; }

        public int NumberOfCopies { get; set; }

        public int VerticalLabelsDown { get; set; }

        public int LabelStep { get; set; }

        public bool DuplicateSideData { get; set; }

        /// <summary>
        ///     Gets or sets the type of the object.
        /// </summary>
        /// <value>The type of the object.</value>
        public VisualElementType ObjectType { get; set; }

        public int StartLabelNumber { get; set; }

        public LabelProcessingDirection ProcessingDirection { get; set; }

        public virtual Guid TypeId => Guid.Empty;

        #endregion Public Properties


        /// <summary>
        /// Each new instance gets a fresh SchemeId. The copy count, labels down and label step
        /// default to 1, and the start label number defaults to 0.
        /// </summary>
        public SchemeObjectBase()
        {
            SchemeId = Guid.NewGuid();
            // Set default values
            NumberOfCopies = 1;
            VerticalLabelsDown = 1;
            LabelStep = 1;
            ObjectType = VisualElementType.Text;
            DuplicateSideData = false;
            StartLabelNumber = 0;
        }

        #region ICloneable Members

        /// <summary>
        /// Forwards to the virtual Clone, so a derived override is used even when the object is
        /// cloned through the ICloneable interface.
        /// </summary>
        object ICloneable.Clone()
        {
            return Clone();
        }

        public virtual SchemeObjectBase Clone()
        {
            var clone = new SchemeObjectBase();
            CopyFields( clone );
            return clone;
        }

        protected virtual void CopyFields( SchemeObjectBase destination )
        {
            destination.DuplicateSideData = DuplicateSideData;
            destination.LabelStep = LabelStep;
            destination.NumberOfCopies = NumberOfCopies;
            destination.ObjectType = ObjectType;
            // The id is copied as well, so a clone carries the same SchemeId as its source, not
            // the new one from its constructor.
            destination.SchemeId = SchemeId;
            destination.StartLabelNumber = StartLabelNumber;
            destination.VerticalLabelsDown = VerticalLabelsDown;
            destination.ProcessingDirection = ProcessingDirection;
        }

        #endregion ICloneable Members

        #region Serialization / Deserialization

        public virtual void Serialize( UdfBinaryWriter writer, UdfSerializationContext fileContext )
        {
            writer.Write( DuplicateSideData );
            writer.Write( LabelStep );
            writer.Write( NumberOfCopies );
            // Both enums are stored as one byte each and are cast back from that byte when read.
            writer.Write( (byte) ObjectType );
            writer.Write( SchemeId );
            writer.Write( StartLabelNumber );
            writer.Write( VerticalLabelsDown );
            writer.Write( (byte) ProcessingDirection );
        }

        public virtual void Deserialize( UdfBinaryReader reader, UdfSerializationContext fileContext )
        {
            DuplicateSideData = reader.ReadBoolean();
            LabelStep = reader.ReadInt32();
            NumberOfCopies = reader.ReadInt32();
            ObjectType = (VisualElementType) reader.ReadByte();
            // Reading replaces the SchemeId generated by the constructor with the stored one.
            SchemeId = reader.ReadGuid();
            StartLabelNumber = reader.ReadInt32();
            VerticalLabelsDown = reader.ReadInt32();
            ProcessingDirection = (LabelProcessingDirection) reader.ReadByte();
        }

        #endregion Serialization / Deserialization
    }
}
