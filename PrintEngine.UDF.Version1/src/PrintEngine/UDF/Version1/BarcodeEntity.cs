namespace PrintEngine.UDF.Version1
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// BarcodeEntity
    /// </summary>
    [Serializable]
    public class BarcodeEntity : EntityBase, IEntitySupportsText, ISupportFont
    {
        /// <summary>
        /// The font
        /// </summary>
        private UdfFont m_font;

        /// <summary>
        /// The value
        /// </summary>
        private string m_value;

        /// <summary>
        /// The barcode type
        /// </summary>
        private BarcodeType m_barcodeType;

        /// <summary>
        /// The density
        /// </summary>
        private double m_density;

        /// <summary>
        /// The ratio
        /// </summary>
        private double m_ratio;

        /// <summary>
        /// The XY ratio
        /// </summary>
        private double m_xyRatio;

        /// <summary>
        /// The check digit algorithm
        /// </summary>
        private CheckDigitAlgorithm m_checkDigitAlgorithm;

        /// <summary>
        /// The human readable location
        /// </summary>
        private PositionPoint m_humanReadableLocation;

        /// <summary>
        /// The DMX error correction
        /// </summary>
        private DmxErrorCorrection m_dmxErrorCorrection;

        /// <summary>
        /// The DMX shape
        /// </summary>
        private DmxShape m_dmxShape;

        /// <summary>
        /// The rows
        /// </summary>
        private int m_rows;

        /// <summary>
        /// The columns
        /// </summary>
        private int m_columns;

        /// <summary>
        /// The PDF security
        /// </summary>
        private int m_pdfSecurity;

        /// <summary>
        /// The truncated
        /// </summary>
        private bool m_truncated;

        /// <summary>
        /// The template
        /// </summary>
        private string m_template;

        /// <summary>
        /// Initializes a new instance of the <see cref="BarcodeEntity"/> class.
        /// </summary>
        public BarcodeEntity()
        {
            // The type id and shape type id share the same fixed GUID that identifies this entity
            // kind.
            m_typeId = new Guid("9CA4BBBE-7CF5-441b-984D-BF378F122262");
            m_shapeTypeId = new Guid("9CA4BBBE-7CF5-441b-984D-BF378F122262");
        }

        /// <summary>
        /// Copies the fields.
        /// </summary>
        /// <param name="destination">The destination.</param>
        protected override void CopyFields(EntityBase destination)
        {
            base.CopyFields(destination);

            BarcodeEntity dest = destination as BarcodeEntity;
            if (dest != null)
            {
                // The font and the strings are cloned. Null values are not copied, so the
                // destination keeps whatever it already had.
                if (this.Font != null)
                    dest.Font = (UdfFont)this.Font.Clone();

                if (this.Value != null)
                    dest.Value = (string)this.Value.Clone();

                dest.BarcodeType = this.BarcodeType;
                dest.Density = this.Density;
                dest.Ratio = this.Ratio;
                dest.XYRatio = this.XYRatio;
                dest.CheckDigitAlgorithm = this.CheckDigitAlgorithm;
                dest.HumanReadableLocation = this.HumanReadableLocation;
                dest.DmxErrorCorrection = this.DmxErrorCorrection;
                dest.DmxShape = this.DmxShape;
                dest.Rows = this.Rows;
                dest.Columns = this.Columns;
                dest.PdfSecurity = this.PdfSecurity;
                dest.Truncated = this.Truncated;

                if (this.Template != null)
                    dest.Template = (string)this.Template.Clone();
            }
        }

        /// <summary>
        /// Makes a copy of <see cref="EntityBase"/> instance.
        /// </summary>
        /// <returns>The copy of <see cref="EntityBase"/> instance.</returns>
        public override EntityBase Clone()
        {
            // Copying under the lock gives a consistent snapshot while other threads may be
            // setting properties.
            lock (this.m_lockObj)
            {
                BarcodeEntity clone = new BarcodeEntity();
                this.CopyFields(clone);
                return clone;
            }
        }

        /// <summary>
        /// Initializes this instance of an entity.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();

            lock (this.m_lockObj)
            {
                // These are the defaults for a newly placed barcode. Rows and columns of 0 mean no
                // fixed DataMatrix size is set here.
                this.Font = new UdfFont("Arial", 12);
                this.Value = "123";
                this.BarcodeType = BarcodeType.Code39;
                this.Density = 0.013;
                this.Ratio = 2.0;
                this.XYRatio = 3.0;
                this.CheckDigitAlgorithm = CheckDigitAlgorithm.None;
                this.HumanReadableLocation = PositionPoint.BottomMiddle;
                this.DmxErrorCorrection = DmxErrorCorrection.ECC200;
                this.DmxShape = DmxShape.Auto;
                this.Rows = 0;
                this.Columns = 0;
                this.PdfSecurity = 2;
                this.Truncated = false;
                this.Template = string.Empty;

                this.Height = 0.5;
            }
        }

        /// <summary>
        /// Determines whether [is visually equivalent] [the specified label entity].
        /// </summary>
        /// <param name="labelEntity">The label entity.</param>
        /// <returns>
        /// True if the entities are equal.
        /// </returns>
        public override bool IsVisuallyEquivalent(EntityBase labelEntity)
        {
            if (!base.IsVisuallyEquivalent(labelEntity))
                return false;

            BarcodeEntity be = labelEntity as BarcodeEntity;
            if (be != null)
            {
                // A missing font or template on either side is not treated as a difference. Value
                // is not compared, so entities that differ only in data still match.
                if (be.Font != null && this.Font != null &&
                    !be.Font.IsVisuallyEquivalent(this.Font))
                {
                    return false;
                }

                if (be.BarcodeType != this.BarcodeType)
                {
                    return false;
                }

                if (be.Density != this.Density)
                {
                    return false;
                }

                if (be.Ratio != this.Ratio)
                {
                    return false;
                }

                if (be.XYRatio != this.XYRatio)
                {
                    return false;
                }

                if (be.CheckDigitAlgorithm != this.CheckDigitAlgorithm)
                {
                    return false;
                }

                if (be.HumanReadableLocation != this.HumanReadableLocation)
                {
                    return false;
                }

                if (be.DmxErrorCorrection != this.DmxErrorCorrection)
                {
                    return false;
                }

                if (be.DmxShape != this.DmxShape)
                {
                    return false;
                }

                if (be.Rows != this.Rows)
                {
                    return false;
                }

                if (be.Columns != this.Columns)
                {
                    return false;
                }

                if (be.PdfSecurity != this.PdfSecurity)
                {
                    return false;
                }

                if (be.Truncated != this.Truncated)
                {
                    return false;
                }

                if (be.Template != null && this.Template != null &&
                    be.Template != this.Template)
                {
                    return false;
                }
            }
            else
            {
                // An entity of any other type never counts as equivalent.
                return false;
            }

            return true;
        }

        /// <summary>
        /// Resizes the specified horizontal factor.
        /// </summary>
        /// <param name="horizontalFactor">The horizontal factor.</param>
        /// <param name="verticalFactor">The vertical factor.</param>
        public override void Resize(double horizontalFactor, double verticalFactor)
        {
            lock (this.m_lockObj)
            {
                // Only the horizontal factor scales bar density. For example, a density of 0.013
                // scaled by 2 becomes 0.026.
                Density *= horizontalFactor;
            }

            base.Resize(horizontalFactor, verticalFactor);
        }

        /// <summary>
        /// Binary formatter deserialization does not run the constructor, so the type id is
        /// restored here.
        /// </summary>
        [OnDeserialized]
        private void OnDeserializedMethod(StreamingContext context)
        {
            m_typeId = new Guid("9CA4BBBE-7CF5-441b-984D-BF378F122262");
        }

        #region Public Properties

        /// <summary>
        /// Gets or sets the Font of the entity.
        /// </summary>
        /// <value>The font.</value>
        public UdfFont Font
        {
            get
            {
                lock (this.m_lockObj)
                {
                    return this.m_font;
                }
            }

            set
            {
                lock (this.m_lockObj)
                {
                    this.m_font = value;
                    this.NotifyPropertyChanged("Font");
                }
            }
        }

        /// <summary>
        /// Gets or sets the label entity text value.
        /// </summary>
        /// <value>The value.</value>
        public string Value
        {
            get
            {
                lock (this.m_lockObj)
                {
                    return this.m_value;
                }
            }

            set
            {
                lock (this.m_lockObj)
                {
                    this.m_value = value;
                    this.NotifyPropertyChanged("Value");
                }
            }
        }

        /// <summary>
        /// Gets or sets ValueAsObject.
        /// </summary>
        /// <value>The value as object.</value>
        public object ValueAsObject
        {
            get
            {
                return this.Value;
            }

            set
            {
                // Non-string values are stored as null rather than converted to text.
                this.Value = value as string;
            }
        }

        /// <summary>
        /// Gets or sets the type of barcode that will be printed.
        /// </summary>
        /// <value>The type of the barcode.</value>
        public BarcodeType BarcodeType
        {
            get
            {
                lock (this.m_lockObj)
                {
                    return this.m_barcodeType;
                }
            }

            set
            {
                lock (this.m_lockObj)
                {
                    this.m_barcodeType = value;
                    this.NotifyPropertyChanged("BarcodeType");
                }
            }
        }

        /// <summary>
        /// Gets or sets Density of barcode bars.
        /// </summary>
        /// <value>The density.</value>
        public double Density
        {
            get
            {
                lock (this.m_lockObj)
                {
                    return this.m_density;
                }
            }

            set
            {
                lock (this.m_lockObj)
                {
                    this.m_density = value;
                    this.NotifyPropertyChanged("Density");
                }
            }
        }

        /// <summary>
        /// Gets or sets Wide-to-Narrow ratio for wide barcodes.
        /// </summary>
        /// <value>The ratio.</value>
        public double Ratio
        {
            get
            {
                lock (this.m_lockObj)
                {
                    return this.m_ratio;
                }
            }

            set
            {
                lock (this.m_lockObj)
                {
                    this.m_ratio = value;
                    this.NotifyPropertyChanged("Ratio");
                }
            }
        }

        /// <summary>
        /// Gets or sets XY ratio for Datamatrix barcodes.
        /// </summary>
        /// <value>The XY ratio.</value>
        public double XYRatio
        {
            get
            {
                lock (this.m_lockObj)
                {
                    return this.m_xyRatio;
                }
            }

            set
            {
                lock (this.m_lockObj)
                {
                    this.m_xyRatio = value;
                    this.NotifyPropertyChanged("XYRatio");
                }
            }
        }

        /// <summary>
        /// Gets or sets The check digit algorithm used.
        /// </summary>
        /// <value>The check digit algorithm.</value>
        public CheckDigitAlgorithm CheckDigitAlgorithm
        {
            get
            {
                lock (this.m_lockObj)
                {
                    return this.m_checkDigitAlgorithm;
                }
            }

            set
            {
                lock (this.m_lockObj)
                {
                    this.m_checkDigitAlgorithm = value;
                    this.NotifyPropertyChanged("CheckDigitAlgorithm");
                }
            }
        }

        /// <summary>
        /// Gets or sets Human readable location.
        /// </summary>
        /// <value>The human readable location.</value>
        public PositionPoint HumanReadableLocation
        {
            get
            {
                lock (this.m_lockObj)
                {
                    return this.m_humanReadableLocation;
                }
            }

            set
            {
                lock (this.m_lockObj)
                {
                    this.m_humanReadableLocation = value;
                    this.NotifyPropertyChanged("HumanReadableLocation");
                }
            }
        }

        /// <summary>
        /// Gets or sets The error correction scheme when DataMatrix is being used.
        /// </summary>
        /// <value>The DMX error correction.</value>
        public DmxErrorCorrection DmxErrorCorrection
        {
            get
            {
                lock (this.m_lockObj)
                {
                    return this.m_dmxErrorCorrection;
                }
            }

            set
            {
                lock (this.m_lockObj)
                {
                    this.m_dmxErrorCorrection = value;
                    this.NotifyPropertyChanged("DmxErrorCorrection");
                }
            }
        }

        /// <summary>
        /// Gets or sets The shape of the DataMatrix.
        /// </summary>
        /// <value>The DMX shape.</value>
        public DmxShape DmxShape
        {
            get
            {
                lock (this.m_lockObj)
                {
                    return this.m_dmxShape;
                }
            }

            set
            {
                lock (this.m_lockObj)
                {
                    this.m_dmxShape = value;
                    this.NotifyPropertyChanged("DmxShape");
                }
            }
        }

        /// <summary>
        /// Gets or sets The number of rows when DataMatrix is used.
        /// </summary>
        /// <value>The rows.</value>
        public int Rows
        {
            get
            {
                lock (this.m_lockObj)
                {
                    return this.m_rows;
                }
            }

            set
            {
                lock (this.m_lockObj)
                {
                    this.m_rows = value;
                    this.NotifyPropertyChanged("Rows");
                }
            }
        }

        /// <summary>
        /// Gets or sets The number of columns when DataMatrix is used.
        /// </summary>
        /// <value>The columns.</value>
        public int Columns
        {
            get
            {
                lock (this.m_lockObj)
                {
                    return this.m_columns;
                }
            }

            set
            {
                lock (this.m_lockObj)
                {
                    this.m_columns = value;
                    this.NotifyPropertyChanged("Columns");
                }
            }
        }

        /// <summary>
        /// Gets or sets PdfSecurity.
        /// </summary>
        /// <value>The PDF security.</value>
        public int PdfSecurity
        {
            get
            {
                lock (this.m_lockObj)
                {
                    return this.m_pdfSecurity;
                }
            }

            set
            {
                lock (this.m_lockObj)
                {
                    this.m_pdfSecurity = value;
                    this.NotifyPropertyChanged("PdfSecurity");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="BarcodeEntity"/> is truncated.
        /// </summary>
        /// <value><c>true</c> if truncated; otherwise, <c>false</c>.</value>
        public bool Truncated
        {
            get
            {
                lock (this.m_lockObj)
                {
                    return this.m_truncated;
                }
            }

            set
            {
                lock (this.m_lockObj)
                {
                    this.m_truncated = value;
                    this.NotifyPropertyChanged("Truncated");
                }
            }
        }

        /// <summary>
        /// Gets or sets the template.
        /// </summary>
        /// <value>The template.</value>
        public string Template
        {
            get
            {
                lock (this.m_lockObj)
                {
                    return this.m_template;
                }
            }

            set
            {
                lock (this.m_lockObj)
                {
                    this.m_template = value;
                    this.NotifyPropertyChanged("Template");
                }
            }
        }

        #endregion Public Properties

        /// <summary>
        /// Deserializes the specified reader.
        /// </summary>
        /// <param name="reader">The reader.</param>
        /// <param name="context">The context.</param>
        public override void Deserialize(UdfBinaryReader reader, UdfSerializationContext context)
        {
            base.Deserialize(reader, context);

            // m_font must already be set, because it is read into in place. The field order here
            // must match Serialize exactly.
            this.m_font.Deserialize(reader, context);

            // An index of -1 means the string follows inline; any other index points at a string
            // that was already read, so a shared value is stored only once.
            int index = reader.ReadInt32();
            if (index == -1)
            {
                this.m_value = reader.ReadString();
            }
            else
            {
                this.m_value = (string)context.GetStackObject(index);
            }

            this.m_barcodeType = (BarcodeType)reader.ReadInt32();
            this.m_density = reader.ReadDouble();
            this.m_ratio = reader.ReadDouble();
            this.m_xyRatio = reader.ReadDouble();
            this.m_checkDigitAlgorithm = (CheckDigitAlgorithm)reader.ReadInt32();
            this.m_humanReadableLocation = (PositionPoint)reader.ReadInt32();
            this.m_dmxErrorCorrection = (DmxErrorCorrection)reader.ReadInt32();
            this.m_dmxShape = (DmxShape)reader.ReadInt32();
            this.m_rows = reader.ReadInt32();
            this.m_columns = reader.ReadInt32();
            this.m_pdfSecurity = reader.ReadInt32();
            this.m_truncated = reader.ReadBoolean();
            this.m_template = reader.ReadString();
        }

        /// <summary>
        /// Serializes the specified instance in the <see cref="UdfSerializationFormat.Binary" /> format using the specified writer.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <param name="context">The serialization context.</param>
        public override void Serialize(UdfBinaryWriter writer, UdfSerializationContext context)
        {
            base.Serialize(writer, context);

            this.m_font.Serialize(writer, context);

            // The same string is written only once per stream; later occurrences write just its
            // stack index.
            int index = context.GetStackIndex(this.m_value);
            writer.Write(index);

            if (index == -1)
            {
                writer.Write(this.m_value);
            }

            writer.Write((int)this.m_barcodeType);
            writer.Write(this.m_density);
            writer.Write(this.m_ratio);
            writer.Write(this.m_xyRatio);
            writer.Write((int)this.m_checkDigitAlgorithm);
            writer.Write((int)this.m_humanReadableLocation);
            writer.Write((int)this.m_dmxErrorCorrection);
            writer.Write((int)this.m_dmxShape);
            writer.Write(this.m_rows);
            writer.Write(this.m_columns);
            writer.Write(this.m_pdfSecurity);
            writer.Write(this.m_truncated);
            writer.Write(this.m_template);
        }

        /// <summary>
        /// Serializes the specified instance in the <see cref="UdfSerializationFormat.Binary" /> format using the specified writer.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <param name="fileContext">The file serialization context.</param>
        public override void Serialize(UdfBinaryWriter writer, UdfStoreSerializationContext fileContext)
        {
            // This store format differs from the stream format: it has six zero bytes after the
            // base data, and the value is always written inline with no stack index.
            base.Serialize(writer, fileContext);

            // Write 'ExtensionData'
            for (int i = 0; i < 6; i++)
            {
                writer.Write((byte)0x00);
            }

            this.m_font.Serialize(writer, fileContext);
            writer.Write(this.m_value);
            writer.Write((int)this.m_barcodeType);
            writer.Write(this.m_density);
            writer.Write(this.m_ratio);
            writer.Write(this.m_xyRatio);
            writer.Write((int)this.m_checkDigitAlgorithm);
            writer.Write((int)this.m_humanReadableLocation);
            writer.Write((int)this.m_dmxErrorCorrection);
            writer.Write((int)this.m_dmxShape);
            writer.Write(this.m_rows);
            writer.Write(this.m_columns);
            writer.Write(this.m_pdfSecurity);
            writer.Write(this.m_truncated);
            writer.Write(this.m_template);
        }

        /// <summary>
        /// Gets the font.
        /// </summary>
        /// <returns></returns>
        public UdfFont GetFont()
        {
            return this.Font;
        }
    }
}
