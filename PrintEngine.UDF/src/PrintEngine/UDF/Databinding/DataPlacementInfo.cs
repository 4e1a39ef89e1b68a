using System;
using System.Linq;
using PrintEngine.UDF.Databinding.DateTimeData;

namespace PrintEngine.UDF.Databinding
{
    /// <summary>
    /// Data placement information. Indicates how data will be placed on labels.
    /// </summary>
    [Serializable]
    public class DataPlacementInfo : ICloneable, IUdfSerializable
    {
        #region ctors and dtors

        /// <summary>
        /// Initializes a new instance of the <see cref="DataPlacementInfo"/> class.
        /// </summary>
        public DataPlacementInfo()
        {
            // Defaults give one copy, one repeat, every label, one label down; a zero LabelStep or
            // VerticalLabelsDown would make the label-number builders divide by zero or loop
            // forever.
            NumberOfCopies = 1;
            SequenceRepeats = 1;
            ProcessingDirection = LabelProcessingDirection.Horizontal;
            LabelStep = 1;
            VerticalLabelsDown = 1;
        }

        #endregion

        #region properties

        /// <summary>
        /// Gets or sets a number of copies of data placed on the stock.
        /// </summary>
        public int NumberOfCopies { get; set; }

        /// <summary>
        /// How many times the whole record sequence is repeated; it multiplies the number of
        /// affected labels in UdfDataScheme.BuildListOfAffectedLabelNumbers.
        /// </summary>
        public int SequenceRepeats { get; set; }
        
        /// <summary>
        /// Gets or sets a start label number in the stock where data should be placed.
        /// </summary>
        public int StartLabelNumber { get; set; }

        /// <summary>
        /// Gets or sets a label step (number of positions beetween the labels where data should be placed).
        /// </summary>
        /// <remarks>The step can be 1 (label by label), 2 (every even label) etc.</remarks>
        public int LabelStep { get; set; }
        
        /// <summary>
        /// Gets or sets the state indicating what direction (vertical or horizontal) the UDF file is being processed 
        /// (if UDF has multi row layout).
        /// </summary>
        public LabelProcessingDirection ProcessingDirection { get; set; }

        /// <summary>
        /// Gets or sets a number of labels down.
        /// </summary>
        /// <remarks>
        /// This property is actual only if <c>RowMode</c>=<c>false</c> and <c>ProcessingDirection</c>=<c>Vertical</c></remarks>
        public int VerticalLabelsDown { get; set; }

        /// <summary>
        /// When true, each record takes a whole sheet row and the direction and step settings are
        /// ignored by the label-number builder.
        /// </summary>
        public bool RowMode { get; set; }

        public bool DuplicateDataOnSecondSide { get; set; }

        #endregion

        #region ICloneable Members

        /// <summary>
        /// The explicit interface member forwards to the typed Clone so callers of either get the
        /// same copy.
        /// </summary>
        object ICloneable.Clone()
        {
            return this.Clone();
        }

        /// <summary>
        /// Clones the instance.
        /// </summary>
        /// <returns>New instance of the <see cref="DataPlacementInfo"/>.</returns>
        public DataPlacementInfo Clone()
        {
            // Every property is value-typed, so a member-wise copy gives a fully independent
            // clone.
            DataPlacementInfo clone = new DataPlacementInfo();
            clone.NumberOfCopies = this.NumberOfCopies;
            clone.SequenceRepeats = this.SequenceRepeats;
            clone.StartLabelNumber = this.StartLabelNumber;
            clone.LabelStep = this.LabelStep;
            clone.ProcessingDirection = ProcessingDirection;
            clone.VerticalLabelsDown = VerticalLabelsDown;
            clone.RowMode = this.RowMode;
            clone.DuplicateDataOnSecondSide = DuplicateDataOnSecondSide;
            return clone;
        }

        #endregion

        #region IUdfSerializable Members

        /// <summary>
        /// Initializes the instance with data from the specified binary reader (deserialization).
        /// </summary>
        /// <param name="reader">Source binary reader.</param>
        /// <param name="context">Bag with some serialization-related information.</param>
        public void Deserialize(UdfBinaryReader reader, UdfSerializationContext context)
        {            
            // Field order must match Serialize exactly; the stream has no field tags.
            NumberOfCopies = reader.ReadInt32();
            StartLabelNumber = reader.ReadInt32();
            LabelStep = reader.ReadInt32();
            ProcessingDirection = (LabelProcessingDirection) reader.ReadByte();
            VerticalLabelsDown = reader.ReadInt32();
            RowMode = reader.ReadBoolean();
            DuplicateDataOnSecondSide = reader.ReadBoolean();
            // SequenceRepeats is written last and only exists from schema 57; older files keep the
            // constructor default of 1.
            if (context.UdfSchemaVersion >= 57)
                SequenceRepeats = reader.ReadInt32();

            // Zero copies and zero repeats pass this check; only negative values, and steps or
            // rows below 1, are rejected.
            if (NumberOfCopies < 0)
                throw new InvalidFileFormatException("invalid number of copies: " + NumberOfCopies);
            if (LabelStep < 1)
                throw new InvalidFileFormatException("invalid label step: " + LabelStep);
            if (VerticalLabelsDown < 1)
                throw new InvalidFileFormatException("invalid number of labels down: " + VerticalLabelsDown);
            if (SequenceRepeats < 0)
                throw new InvalidFileFormatException("invalid sequence repeats: " + SequenceRepeats);
        }

        /// <summary>
        /// Serializes the instance and writes it to the specified binary writer.
        /// </summary>
        /// <param name="writer">Target binary writer.</param>
        /// <param name="context">Bag with some serialization-related information.</param>
        public void Serialize(UdfBinaryWriter writer, UdfSerializationContext context)
        {
            // Always writes the newest layout including SequenceRepeats, so the output is read
            // back correctly only with a schema version of 57 or more.
            writer.Write(NumberOfCopies);
            writer.Write(StartLabelNumber);
            writer.Write(LabelStep);
            writer.Write((byte) ProcessingDirection);
            writer.Write(VerticalLabelsDown);
            writer.Write(RowMode);
            writer.Write(DuplicateDataOnSecondSide);
            writer.Write(SequenceRepeats);
        }

        #endregion
    }
}
