using System;

namespace PrintEngine.UDF.Version1.LinkedData.SchemeObjects {
    /// <summary>
    /// Represents a simple scheme entity that is used to instantiate the complex schemes' objects
    /// </summary>
    [Serializable]
    public class SchemeObjectBase : ICloneable {
        /// <summary>
        /// The identifier of the scheme
        /// </summary>
        public Guid SchemeId { get; private set; }

        /// <summary>
        /// The number of copies of the labels
        /// </summary>
        public int NumberOfCopies { get; set; }

        /// <summary>
        /// The number of repeating row queues of the labels
        /// </summary>
        public int VerticalLabelsDown { get; set; }

        /// <summary>
        /// The label step
        /// </summary>
        public int LabelStep { get; set; }

        /// <summary>
        /// The option to print data from both sides of the labels
        /// </summary>
        public bool DuplicateSideData { get; set; }

        /// <summary>
        /// The type of the visual element that consumes the scheme
        /// </summary>
        public VisualElementType ObjectType { get; set; }

        /// <summary>
        /// The start label number
        /// </summary>
        public int StartLabelNumber { get; set; }

        /// <summary>
        /// The label processing direction scheme
        /// </summary>
        public LabelProcessingDirection ProcessingDirection { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="SchemeObjectBase"/> class.
        /// </summary>
        public SchemeObjectBase() {
            // A fresh Guid per instance, so the copy paths below must overwrite it to keep
            // identity across clones and loads.
            SchemeId = Guid.NewGuid();
            // Copies, rows and step default to 1 so a new scheme prints one label per row and
            // advances one position at a time.
            NumberOfCopies = 1;
            VerticalLabelsDown = 1;
            LabelStep = 1;
            ObjectType = VisualElementType.Text;
            DuplicateSideData = false;
            // Label numbering starts at position zero unless set.
            StartLabelNumber = 0;
        }

        #region ICloneable Members

        object ICloneable.Clone() {
            return Clone();
        }

        /// <summary>
        /// Makes a copy of the complex data object
        /// </summary>
        /// <returns>A copy of the complex data object</returns>
        public virtual SchemeObjectBase Clone() {
            var clone = new SchemeObjectBase();
            // Subclasses override both Clone and CopyFields, so the created type and the copied
            // fields stay in step.
            CopyFields(clone);
            return clone;
        }

        /// <summary>
        /// Copies the <see cref="SchemeObjectBase"/> fields to the destination SchemeObject
        /// </summary>
        /// <param name="destination"></param>
        protected virtual void CopyFields(SchemeObjectBase destination) {
            destination.DuplicateSideData = DuplicateSideData;
            destination.LabelStep = LabelStep;
            destination.NumberOfCopies = NumberOfCopies;
            destination.ObjectType = ObjectType;
            // The clone keeps the source scheme id rather than the new one made by its
            // constructor, so it refers to the same scheme.
            destination.SchemeId = SchemeId;
            destination.StartLabelNumber = StartLabelNumber;
            destination.VerticalLabelsDown = VerticalLabelsDown;
            destination.ProcessingDirection = ProcessingDirection;
        }
        #endregion

        #region Serialization/Deserialization

        internal virtual void Serialize(UdfBinaryWriter writer, UdfStoreSerializationContext fileContext) {
            // The write order here is the stored format and must match Deserialize field for
            // field; subclasses append their data after this block.
            writer.Write(DuplicateSideData);
            writer.Write(LabelStep);
            writer.Write(NumberOfCopies);
            // Enums are stored as one byte, so their values must stay within 0 to 255.
            writer.Write((byte)ObjectType);
            writer.Write(SchemeId);
            writer.Write(StartLabelNumber);
            writer.Write(VerticalLabelsDown);
            writer.Write((byte)ProcessingDirection);
        }

        internal virtual void Deserialize(UdfBinaryReader reader, UdfSerializationContext fileContext) {
            DuplicateSideData = reader.ReadBoolean();
            LabelStep = reader.ReadInt32();
            NumberOfCopies = reader.ReadInt32();
            ObjectType = (VisualElementType)reader.ReadByte();
            SchemeId = reader.ReadGuid();
            StartLabelNumber = reader.ReadInt32();
            VerticalLabelsDown = reader.ReadInt32();
            ProcessingDirection = (LabelProcessingDirection)reader.ReadByte();
        }

        #endregion

        /// <summary>
        /// Gets the bound data type globalunique id that the clone instance of the object must be build with
        /// </summary>
        public virtual Guid TypeId {
            // The base scheme is bound to no data type; subclasses return the id the provider
            // factory switches on.
            get { return Guid.Empty; }
        }
    }
}
