using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Windows;

using PrintEngine.Logging;
using PrintEngine.UDF.Extensions;
using PrintEngine.UDF;

namespace PrintEngine.UDF
{
    /// <summary>
    /// Describes a barcode area in a UDF Design
    /// </summary>
    [Serializable]
    public class BarcodeEntity : EntityWithDynamicProperties, IEntitySupportsText, ISupportFont, IDataBoundEntity
    {
        private bool isUnique = false;

        /// <summary>
        /// The human readable default barcode value
        /// </summary>
        public static readonly string DefaultBarcodeValue = "123";

        /// <summary>
        /// The human readable default Codabar barcode value.  Codabar barcodes REQUIRE start and end characters.  Choose A B C or
        /// D and use that character for the start and end characters.
        /// </summary>
        public static readonly string CodabarBarcodeValue = "A123A";

        #region Constants

        private const double DensityMinimumDefault = 0.001;
        private const double DensityMinimumForQR = 0.0001;
        private const double DensityMaximum = 1;

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="BarcodeEntity"/> class.
        /// </summary>
        public BarcodeEntity()
        {
            // The type id and shape type id start out equal; EntityFactory overwrites the shape
            // type id with the configured tool type id after construction.
            m_typeId = new Guid("9CA4BBBE-7CF5-441b-984D-BF378F122262");
            m_shapeTypeId = new Guid("9CA4BBBE-7CF5-441b-984D-BF378F122262");
            this.DataSchemeId = System.Guid.Empty;
            // A column and row of -1 mark an unbound entity, matching what Unbind restores;
            // IsDataBound itself checks only DataSchemeId.
            this.DataColumn = -1;
            this.DataRow = -1;
            this.IsUnique = false;
        }

        #region Properties

        /// <summary>
        /// Gets or sets the font.
        /// </summary>
        /// <value>The font.</value>
        public UdfFont Font
        {
            get
            {
                lock (m_lockObj)
                {
                    return m_font;
                }
            }
            set
            {
                lock (m_lockObj)
                {
                    m_font = value;
                    NotifyPropertyChanged("Font");
                }                
            }
        }


        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>The value.</value>
        public string Value
        {
            get
            {
                lock (m_lockObj)
                {
                    return m_value;
                }
            }
            set
            {
                lock (m_lockObj)
                {
                    m_value = value;
                    NotifyPropertyChanged("Value");
                }
            }
        }

        public object ValueAsObject
        {
            get
            {
                return Value;
            }

            set
            {
                Value = value as string;
            }
        }

        /// <summary>
        /// Gets or sets the type of the barcode.
        /// </summary>
        /// <value>The type of the barcode.</value>
        public BarcodeType BarcodeType
        {
            get
            {
                lock (m_lockObj)
                {
                    return this.m_barcodeType;
                }
            }
            set
            {
                lock (m_lockObj)
                {
                    this.m_barcodeType = value;
                    NotifyPropertyChanged("BarcodeType");
                }
            }
        }
        /// <summary>
        /// Gets the density minimum based on the barcode type. 2D barcodes have valid density settings much smaller that 1D so they have a smaller valid lower limit.
        /// </summary>
        public double DensityMinimumByBarcodeType
        {
            // QR and GS1QR allow densities down to 0.0001; every other type stops at 0.001, so a
            // value such as 0.0005 is accepted only for the two QR types.
            get { return (this.BarcodeType == BarcodeType.QR || this.BarcodeType == BarcodeType.GS1QR) ? DensityMinimumForQR : DensityMinimumDefault; }
        }

        /// <summary>
        /// Gets or sets the barcode density.
        /// </summary>
        /// <value>The barcode density.</value>
        public double Density
        {
            get
            {
                lock (m_lockObj)
                {
                    return m_density;
                }
            }
            set
            {
                lock (m_lockObj)
                {
                    // Out-of-range or unchanged values are dropped without an exception and
                    // without a change notification. Because the lower bound depends on
                    // BarcodeType, set BarcodeType before Density: setting 0.0005 while the type
                    // is still Code39 leaves the old density in place.
                    if ((value <= DensityMaximum) && (value >= DensityMinimumByBarcodeType) && m_density != value)
                    {
                        m_density = value;
                        NotifyPropertyChanged("Density");
                    }
                }

            }
        }

        /// <summary>
        /// Gets or sets the barcode ratio.
        /// </summary>
        /// <value>The barcode ratio.</value>
        public double Ratio
        {
            get
            {
                lock (m_lockObj)
                {
                    return m_ratio;
                }
            }
            set
            {
                lock (m_lockObj)
                {
                    m_ratio = value;
                    NotifyPropertyChanged("Ratio");
                }
            }
        }

        /// <summary>
        /// Gets or sets the barcode X-Y ratio.
        /// </summary>
        /// <value>The barcode X-Y ratio.</value>
        public double XYRatio
        {
            get
            {
                lock (m_lockObj)
                {
                    return m_xyRatio;
                }
            }
            set
            {
                lock (m_lockObj)
                {
                    m_xyRatio = value;
                    NotifyPropertyChanged("XYRatio");
                }
            }
        }

        /// <summary>
        /// Gets or sets the check digit algorithm.
        /// </summary>
        /// <value>The check digit algorithm.</value>
        public CheckDigitAlgorithm CheckDigitAlgorithm
        {
            get
            {
                lock (m_lockObj)
                {
                    return this.m_checkDigitAlgorithm;
                }
            }
            set
            {
                lock (m_lockObj)
                {
                    this.m_checkDigitAlgorithm = value;
                    NotifyPropertyChanged("CheckDigitAlgorithm");
                }
            }
        }

        /// <summary>
        /// Gets or sets the human readable.
        /// </summary>
        /// <value>The human readable.</value>
        public PositionPoint HumanReadableLocation
        {
            get
            {
                lock (m_lockObj)
                {
                    return m_humanReadableLocation;
                }
            }
            set
            {
                lock (m_lockObj)
                {
                    this.m_humanReadableLocation = value;
                    NotifyPropertyChanged("HumanReadableLocation");
                }
            }
        }

        /// <summary>
        /// Gets or sets the data matrix error correction.
        /// </summary>
        /// <value>The data matrix error correction.</value>
        public DmxErrorCorrection DmxErrorCorrection
        {
            get
            {
                lock (m_lockObj)
                {
                    return this.m_dmxErrorCorrection;
                }
            }
            set
            {
                lock (m_lockObj)
                {
                    this.m_dmxErrorCorrection = value;
                    NotifyPropertyChanged("DmxErrorCorrection");
                }
            }
        }

        /// <summary>
        /// Gets or sets the QR error correction.
        /// </summary>
        /// <value>The QR error correction.</value>
        public QRErrorCorrection QRErrorCorrection
        {
            get
            {
                lock (m_lockObj)
                {
                    // The value is read back from the dynamic string property on every get. When
                    // the key is missing the result is Q, and the backing field only caches the
                    // last value read. Enum.Parse throws if the stored text is not a
                    // QRErrorCorrection name.
                    this.m_qrErrorCorrection = QRErrorCorrection.Q;

                    if (ContainsStringPropertyKey("QRErrorCorrection"))
                    {
                        this.m_qrErrorCorrection = (QRErrorCorrection)Enum.Parse(typeof(QRErrorCorrection), GetStringProperty("QRErrorCorrection"));
                    }
                    return this.m_qrErrorCorrection;
                }
            }
            set
            {
                lock (m_lockObj)
                {
                    // The setter raises no change notification of its own, unlike the field-backed
                    // properties in this class.
                    SetProperty("QRErrorCorrection", value.ToString());
                }
            }
        }

        /// <summary>
        /// Gets or sets the data matrix shape.
        /// </summary>
        /// <value>The data matrix shape.</value>
        public DmxShape DmxShape
        {
            get
            {
                lock (m_lockObj)
                {
                    return this.m_dmxShape;
                }
            }
            set
            {
                lock (m_lockObj)
                {
                    this.m_dmxShape = value;
                    NotifyPropertyChanged("DmxShape");
                }
            }
        }

        /// <summary>
        /// Gets or sets whether the barcode entity is that of a bearer box
        /// </summary>
        /// <value>true if this entity is a bearer box, false otherwise</value>
        public bool IsBearerBox
        {
            get
            {
                // When no stored key exists the result is true, so a new entity reports itself as
                // a bearer box until the property is explicitly set to false.
                this.isBearerBox = true;
                if (ContainsBooleanPropertyKey("IsBearerBox"))
                    this.isBearerBox = GetBoolProperty("IsBearerBox");
                return this.isBearerBox;
            }
            set
            {
                SetProperty("IsBearerBox", value);
            }
        }

        /// <summary>
        /// Gets or sets the number of row used in a data matrix barcode.
        /// </summary>
        /// <value>The rows.</value>
        public int Rows
        {
            get
            {
                lock (m_lockObj)
                {
                    return m_rows;
                }
            }
            set
            {
                lock (m_lockObj)
                {
                    m_rows = value;
                    NotifyPropertyChanged("Rows");
                }
            }
        }

        /// <summary>
        /// Gets or sets the number of columns used in a data matrix barcode.
        /// </summary>
        /// <value>The columns.</value>
        public int Columns
        {
            get
            {
                lock (m_lockObj)
                {
                    return m_columns;
                }
            }
            set
            {
                lock (m_lockObj)
                {
                    m_columns = value;
                    NotifyPropertyChanged("Columns");
                }
            }
        }

        /// <summary>
        /// Gets or sets the PDF security.  This is the number of parity codes used in PDF417 barcode.
        /// </summary>
        /// <value>The PDF security.</value>
        public int PdfSecurity
        {
            get
            {
                lock (m_lockObj)
                {
                    return m_pdfSecurity;
                }
            }
            set
            {
                lock (m_lockObj)
                {
                    m_pdfSecurity = value;
                    NotifyPropertyChanged("PdfSecurity");
                }
            }
        }

        /// <summary>
        /// Gets or sets the truncated.
        /// </summary>
        /// <value>The truncated.</value>
        public bool Truncated
        {
            get
            {
                lock (m_lockObj)
                {
                    return m_truncated;
                }
            }
            set
            {
                lock (m_lockObj)
                {
                    m_truncated = value;
                    NotifyPropertyChanged("Truncated");
                }
            }
        }

        /// <summary>
        /// Gets or sets whether the barcode should be fitted to the boundary frame
        /// </summary>
        /// <value><c>true</c> if the barcode should be fitted to the boundary frame; otherwise, <c>false</c>.</value>
        public bool IsFitToFrame
        {
            get
            {
                // When no stored key exists the result is false.
                isFitToFrame = false;
                if (ContainsBooleanPropertyKey("IsFitToFrame"))
                    isFitToFrame = GetBoolProperty("IsFitToFrame");
                return isFitToFrame;
            }
            set
            {
                SetProperty("IsFitToFrame", value);
            }
        }

        /// <summary>
        /// Gets or sets whether the barcode allows flexible sizing
        /// </summary>
        /// <value>true if flexible sizing is allowed; otherwise, false</value>
        public bool AllowsFlexibleSizing
        {
            get
            {
                // The stored key is "AllowFlexibleSizing", not the property name, so any code that
                // reads the dynamic property directly must use that key.
                m_allowFlexibleSizing = false;
                if (ContainsBooleanPropertyKey("AllowFlexibleSizing"))
                    m_allowFlexibleSizing = GetBoolProperty("AllowFlexibleSizing");
                return m_allowFlexibleSizing;
            }
            set
            {
                SetProperty("AllowFlexibleSizing", value);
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
                lock (m_lockObj)
                {
                    return m_template;
                }
            }
            set
            {
                lock (m_lockObj)
                {
                    m_template = value;
                    NotifyPropertyChanged("Template");
                }
            }
        }

        /// <summary>
        /// Gets or sets all the human readable entities related with current barcode entity.
        /// NOTE: this property is reserved for rendering preview of barcode type GS1-128. If we need to support other 
        /// barcode types, we need to revisit this property.
        /// </summary>
        public List<Guid> HumanReadableEntities
        {
            get 
            {
                lock (m_lockObj)
                {
                    // The live list is returned, not a copy, so callers that modify it bypass the
                    // lock and raise no change notification.
                    return m_HumanReadableEntities;
                }
            }
            set
            {
                lock (m_lockObj)
                {
                    m_HumanReadableEntities = value;
                    NotifyPropertyChanged("HumanReadableEntities");
                }
            }
        }


        #endregion

        #region Methods

        /// <summary>
        /// Copies the fields.
        /// </summary>
        /// <param name="destination">The destination.</param>
        protected override void CopyFields(EntityBase destination)
        {
            base.CopyFields(destination);

            BarcodeEntity entity = destination as BarcodeEntity;

            if (entity != null)
            {
                if (Font != null)
                    entity.Font = (UdfFont)Font.Clone();

                if (Value != null)
                    entity.Value = (string)Value.Clone();

                entity.BarcodeType = this.BarcodeType;

                // Density goes through the range-checked setter. The copy keeps the destination's
                // current density whenever the value is outside the range allowed for the type
                // copied just above, which is why BarcodeType is assigned first.
                entity.Density = Density;

                entity.Ratio = Ratio;

                entity.XYRatio = XYRatio;

                entity.CheckDigitAlgorithm = this.CheckDigitAlgorithm;

                entity.HumanReadableLocation = HumanReadableLocation;

                entity.DmxErrorCorrection = this.DmxErrorCorrection;

                entity.QRErrorCorrection = this.QRErrorCorrection;

                entity.DmxShape = this.DmxShape;

                entity.IsBearerBox = IsBearerBox;

                entity.Rows = Rows;

                entity.Columns = Columns;

                entity.PdfSecurity = PdfSecurity;

                entity.Truncated = Truncated;

                if (Template != null)
                    entity.Template = (string)Template.Clone();

                // Binding fields are copied only when a data scheme is set, so a copy of an
                // unbound entity keeps the -1 defaults from its constructor.
                if (IsDataBound)
                {
                    entity.DataSchemeId = this.DataSchemeId;
                    entity.DataColumn = this.DataColumn;
                    entity.DataRow = this.DataRow;
                    entity.ColumnFormatIndex = this.ColumnFormatIndex;
                    entity.IsUnique = this.IsUnique;
                }

                // The copy gets its own list so the two entities never share one; this throws if
                // the source list has been set to null.
                entity.HumanReadableEntities = new List<Guid>(this.HumanReadableEntities);

                entity.IsFitToFrame = IsFitToFrame;

                entity.AllowsFlexibleSizing = this.AllowsFlexibleSizing;

                // When the frame is fitted, an Auto matrix shape is turned into Square on both the
                // source and the copy, so cloning changes the source as well.
                if (IsFitToFrame && this.DmxShape == DmxShape.Auto)
                {
                    this.DmxShape = DmxShape.Square;
                    entity.DmxShape = this.DmxShape;
                }
            }
        }

        /// <summary>
        /// Clone this instance.
        /// </summary>
        /// <returns></returns>
        public override EntityBase Clone()
        {
            lock (m_lockObj)
            {
                BarcodeEntity entity = new BarcodeEntity();
                this.CopyFields(entity);
                return entity;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is template label entity with default value, this matters because
        /// a region can contain multi templates for same logical entity, but this should have no problem for barcode,
        /// so it checks the default value only.
        /// </summary>
        /// <returns>
        /// 	<c>true</c> if this instance is [template label entity with default value]; otherwise, <c>false</c>.
        /// </returns>
        public override bool IsTemplateEntityWithDefaultValue()
        {
            BarcodeEntity barcode = this.TemplatePrototype as BarcodeEntity;

            if (barcode != null)
            {
                // Only the value is compared, because barcode templates differ from their
                // prototype in value alone.
                return barcode.Value == this.Value;
            }

            return false;
        }

        /// <summary>
        /// Initializes this instance to default property values.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();

            lock (m_lockObj)
            {
                this.Font = new UdfFont("Arial", 12);

                this.Value = BarcodeEntity.DefaultBarcodeValue;
                this.BarcodeType = BarcodeType.Code39;
                // Assigned after BarcodeType is Code39, so 0.013 is checked against the 0.001
                // minimum and is accepted.
                this.Density = 0.013;
                this.Ratio = 2;
                this.XYRatio = 3;
                this.CheckDigitAlgorithm = CheckDigitAlgorithm.None;
                this.HumanReadableLocation = PositionPoint.BottomMiddle;
                this.DmxErrorCorrection = DmxErrorCorrection.ECC200;
                this.DmxShape = DmxShape.Auto;
                this.Rows = 0;
                this.Columns = 0;
                this.PdfSecurity = 2;
                this.Truncated = false;
                this.Template = string.Empty;
                this.ResizePattern = ResizeHandleType.Both;
                this.HumanReadableEntities = new List<Guid>();
                this.Height = 0.5;
            }
        }

        /// <summary>
        /// Determines whether this instance [is visually equivalent] [the specified label entity].
        /// </summary>
        /// <param name="labelEntity">The label entity.</param>
        /// <returns>
        ///     <c>true</c> if [is visually equivalent] [the specified label entity]; otherwise, <c>false</c>.
        /// </returns>
        public override bool IsVisuallyEquivalent(EntityBase labelEntity)
        {
            if (!base.IsVisuallyEquivalent(labelEntity))
                return false;

            BarcodeEntity barcode = labelEntity as BarcodeEntity;

            if (barcode != null)
            {
                // Fonts are compared only when both are present; a null font on either side does
                // not make the entities differ.
                if (barcode.Font != null && this.Font != null)
                {
                    if (!barcode.Font.IsVisuallyEquivalent(this.Font))
                        return false;
                }

                if (barcode.BarcodeType != this.BarcodeType)
                    return false;

                if (barcode.Density != this.Density)
                    return false;

                if (barcode.Ratio != this.Ratio)
                    return false;

                if (barcode.XYRatio != this.XYRatio)
                    return false;

                if (barcode.CheckDigitAlgorithm != this.CheckDigitAlgorithm)
                    return false;

                if (barcode.HumanReadableLocation != this.HumanReadableLocation)
                    return false;

                if (barcode.DmxErrorCorrection != this.DmxErrorCorrection)
                    return false;

                if (barcode.QRErrorCorrection != this.QRErrorCorrection)
                    return false;

                if (barcode.DmxShape != this.DmxShape)
                    return false;

                if (barcode.IsBearerBox != this.IsBearerBox)
                    return false;

                if (barcode.Rows != this.Rows)
                    return false;

                if (barcode.Columns != this.Columns)
                    return false;

                if (barcode.PdfSecurity != this.PdfSecurity)
                    return false;

                if (barcode.Truncated != this.Truncated)
                    return false;

                // A null template on either side is treated as matching.
                if (barcode.Template != null && this.Template != null)
                {
                    if (barcode.Template != this.Template)
                        return false;
                }
            }
            else
            {
                return false;
            }

            return true;
        }

        public override void Resize(double horizontalFactor, double verticalFactor)
        {
            // Types that cannot be resized keep their density and also skip the base resize, so
            // their size stays unchanged.
            if (BarcodeTypesInfo.IsNonResizable(BarcodeType))
                return;

            lock (m_lockObj)
            {
            	// Density scales with the horizontal factor only: 0.013 resized by 2 becomes
            	// 0.026. A product above 1 or below the type minimum is rejected by the setter,
            	// and the old density is kept.
            	Density *= horizontalFactor;
            }

            base.Resize(horizontalFactor, verticalFactor);
        }

        public override bool SupportsDataBinding
        {
            get { return true; }
        }

        #region Serialization

        /// <summary>
        /// Reads binary serialized data
        /// </summary>
        /// <param name="reader">The serialized data reader.</param>
        /// <param name="fileContext">The udf file context.</param>
        public override void Deserialize(UdfBinaryReader reader, UdfSerializationContext fileContext)
        {
            base.Deserialize(reader, fileContext);
            //Load any specific properties
            m_font.Deserialize(reader, fileContext);
            // NOTE FOR FUTURE: The Value of the barcode is a Rich Text String (.udf versions 1 - 29) but converted to a
            // plain text string for versions 30 and up
            m_value = reader.ReadString();
            m_barcodeType = (BarcodeType)reader.ReadInt32();
            m_density = reader.ReadDouble();
            m_ratio = reader.ReadDouble();
            m_xyRatio = reader.ReadDouble();
            m_checkDigitAlgorithm = (CheckDigitAlgorithm)reader.ReadInt32();
            m_humanReadableLocation = (PositionPoint)reader.ReadInt32();
            m_dmxErrorCorrection = (DmxErrorCorrection)reader.ReadInt32();
            m_dmxShape = (DmxShape)reader.ReadInt32();
            m_rows = reader.ReadInt32();
            m_columns = reader.ReadInt32();
            m_pdfSecurity = reader.ReadInt32();
            m_truncated = reader.ReadBoolean();
            m_template = reader.ReadString();

            // Binding fields exist only from schema 37; older files keep the constructor's unbound
            // defaults.
            if (fileContext.UdfSchemaVersion >= 37)
            {
                this.DataSchemeId = reader.ReadGuid();
                this.DataColumn = reader.ReadInt32();
                this.DataRow = reader.ReadInt32();
            }

            // ColumnFormatIndex is present only from schema 42.
            if (fileContext.UdfSchemaVersion >= 42)
            {
                this.ColumnFormatIndex = reader.ReadInt32();
            }

            // IsUnique is present only from schema 53.
            if (fileContext.UdfSchemaVersion >= 53)
            {
                this.IsUnique = reader.ReadBoolean();
            }

            if (fileContext.UdfSchemaVersion >= 60)
            {
                int count = reader.ReadInt32();
                // The list is cleared first so that reading into an existing instance does not
                // append to entries it already held.
                m_HumanReadableEntities.Clear();
                for (int i = 0; i < count; i++)
                {
                    Guid id = reader.ReadGuid();
                    m_HumanReadableEntities.Add(id);
                }
            }
        }

        /// <summary>
        /// Writes binary serialized data
        /// </summary>
        /// <param name="writer">The serialized data writer.</param>
        /// <param name="fileContext">The udf file context.</param>
        public override void Serialize(UdfBinaryWriter writer, UdfSerializationContext fileContext)
        {
            base.Serialize(writer, fileContext);
            m_font.Serialize(writer, fileContext);
            writer.Write(m_value);
            writer.Write((int)m_barcodeType);
            writer.Write(m_density);
            writer.Write(m_ratio);
            writer.Write(m_xyRatio);
            writer.Write((int)m_checkDigitAlgorithm);
            writer.Write((int)m_humanReadableLocation);
            writer.Write((int)m_dmxErrorCorrection);
            writer.Write((int)m_dmxShape);
            writer.Write(m_rows);
            writer.Write(m_columns);
            writer.Write(m_pdfSecurity);
            writer.Write(m_truncated);
            writer.Write(m_template);
            // Every versioned field is always written, so output matches the newest schema layout
            // whatever version the file context names.
            writer.Write(this.DataSchemeId);
            writer.Write(this.DataColumn);
            writer.Write(this.DataRow);
            writer.Write(this.ColumnFormatIndex);

            writer.Write(this.IsUnique);

            writer.Write(m_HumanReadableEntities.Count);
            foreach (Guid id in m_HumanReadableEntities)
            {
                writer.Write(id);
            }
        }

        public void CenterBarcodePosition()
        {
            if (RotationAnchor == PositionPoint.Center)
            {
                // The center is computed from the current bounds and only X is recentred, so for a
                // rectangle at X=10 with width 4 the new X is 12-2=10; the position keeps its
                // value and Y never changes.
                var rect = new Rect(Position, new Size(Width, Height));
                Point newCenter = rect.GetCenter();

                Position = new Point(newCenter.X - (Width / 2),
                                     Position.Y);
            }
            else
            {
                // Other rotation anchors are only logged and the position is left unchanged.
                ProxyLogger.Instance.ErrorFormat("{0} {1}() doesn't support RotationAnchor = {2}",
                                              typeof(BarcodeEntity).Name,
                                              MethodBase.GetCurrentMethod().Name,
                                              RotationAnchor.ToString());
            }
        }
        #endregion Serialization
        #endregion

        public UdfFont GetFont()
        {
            return Font;
        }

        /// <summary>
        /// Called when deserialization completed.
        /// </summary>
        /// <param name="context">The context.</param>
        [OnDeserialized]
        private void OnDeserializedMethod(StreamingContext context)
        {
            // The type id is restored after runtime deserialization, using the same GUID the
            // constructor assigns.
            this.m_typeId = new Guid("9CA4BBBE-7CF5-441B-984D-BF378F122262");
        }

        #region IDataBoundEntity Members

        /// <summary>
        /// Gets a value indicating whether this instance is data bound.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is data bound; otherwise, <c>false</c>.
        /// </value>
        public bool IsDataBound
        {
            get
            {
                if (this.DataSchemeId == System.Guid.Empty)
                    return false;
                else
                    return true;
            }
        }

        /// <summary>
        /// Gets or sets the Id of the data scheme.
        /// </summary>
        /// <value>The data scheme id.</value>
        public Guid DataSchemeId { get; set; }

        /// <summary>
        /// Gets or sets the data column.
        /// </summary>
        /// <value>The data column.</value>
        public int DataColumn { get; set; }

        /// <summary>
        /// Gets or sets the data row.
        /// </summary>
        /// <value>The data row.</value>
        public int DataRow { get; set; }

        /// <summary>
        /// Gets or sets the data column format index.
        /// </summary>
        /// <value>The data column format index.</value>
        public int ColumnFormatIndex { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether barcode entity is unique.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is unique; otherwise, <c>false</c>.
        /// </value>
        public bool IsUnique
        {
            get
            {
                lock (m_lockObj)
                    {
                        return this.isUnique;
                    }
            }
            set
            {
                lock (m_lockObj)
                    {
                        if (this.isUnique != value)
                        {
                            this.isUnique = value;
                            NotifyPropertyChanged("IsUnique");
                        }
                    }
            }
        }

        /// <summary>
        /// Sets the entity value from its data scheme.
        /// </summary>
        /// <param name="data">The data value.</param>
        public void SetValueFromData(RichTextDocument data)
        {
            this.Value = data.Text;
        }

        /// <summary>
        /// Sets the entity value to its data scheme.
        /// </summary>
        public void SetValueToData()
        {
            if (!this.IsDataBound)
                return;

            RichTextDocument rtfDoc = new RichTextDocument();
            rtfDoc.Text = this.Value;
            // ParentRegion and its OwnerDesign must be set for a bound entity, because this
            // dereferences both.
            this.ParentRegion.OwnerDesign.SetRecordValue(this.DataSchemeId, this.DataColumn, this.DataRow, rtfDoc);
        }

        /// <summary>
        /// Unbind data for this entity.
        /// </summary>
        public void Unbind()
        {
            this.DataSchemeId = System.Guid.Empty;
            this.DataColumn = -1;
            this.DataRow = -1;
        }

        #endregion

        #region Members

        private UdfFont m_font;
        private string m_value;
        private BarcodeType m_barcodeType;
        private double m_density;
        private double m_ratio;
        private double m_xyRatio;
        private CheckDigitAlgorithm m_checkDigitAlgorithm;
        private PositionPoint m_humanReadableLocation;
        private DmxErrorCorrection m_dmxErrorCorrection;
    	private QRErrorCorrection m_qrErrorCorrection;
        private DmxShape m_dmxShape;
        private bool isBearerBox;
        private int m_rows;
        private int m_columns;
        private int m_pdfSecurity;
        private bool m_truncated;
        private bool isFitToFrame;
        private bool m_allowFlexibleSizing;
        private string m_template;
        private List<Guid> m_HumanReadableEntities = new List<Guid>();
        #endregion
    }
}
