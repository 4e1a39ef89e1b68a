/*
 * Defines a serializable, data-bindable rich-text element of a print design, holding a
 * RichTextDocument plus settings for wrapping, auto-sizing, margins, alignment and weeding. Most
 * settings live in private fields guarded by the shared m_lockObj, and their setters raise a
 * change notification only when the value actually changes; a few (reverse color, line-mode
 * metrics) live in the inherited dynamic property bag instead. Clone, CopyFields and
 * DuplicateEmptyLineModeLine copy this state to other entities. Serialize writes every field in
 * one fixed order, and Deserialize reads that order back, gating each later field by the file's
 * schema version. The data-binding members tie the text to a data scheme record, and the wiremark
 * helpers map generated lines in a parent zone container back to their original line.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using PrintEngine.UDF.Databinding;
using PrintEngine.UDF.Enumerations;

namespace PrintEngine.UDF
{
    [Serializable]
    [DebuggerDisplay("Text = {m_value.Text}, Line Number = {m_lineNumber}")]
    public class RichTextEntity : EntityWithDynamicProperties, IEntitySupportsText, IDataBoundEntity
    {
        /// <summary>
        /// Type identifier that the constructor assigns to both m_typeId and m_shapeTypeId, and
        /// that is written back into m_typeId after runtime deserialization.
        /// </summary>
        private static readonly Guid Id = new Guid("CFBE4EB0-037B-11DE-8C30-0800200C9A66");

        #region Properties

        /// <summary>
        /// Backing field for IsUnique; it is the last value Serialize writes, and Deserialize reads
        /// it only for schema 53 or later.
        /// </summary>
        private bool isUnique;
        /// <summary>
        /// Lazily cached text of the template prototype. IsTemplateEntityWithDefaultValue fills it
        /// on first use, and the TemplateObjectId setter resets it to null so that the next call
        /// re-reads the new template.
        /// </summary>
        private string templateDefaultValue;
        private bool isVerticalInputEnabled;

        /// <summary>
        /// When true, SetValueFromData verticalizes incoming text and forces top alignment instead
        /// of restoring template formatting. Like most setters in this class, it locks m_lockObj
        /// and notifies only on an actual change.
        /// </summary>
        public bool IsVerticalInputEnabled
        {
            get
            {
                lock (m_lockObj)
                {
                    return isVerticalInputEnabled;
                }
            }
            set
            {
                lock (m_lockObj)
                {
                    if (isVerticalInputEnabled != value)
                    {
                        isVerticalInputEnabled = value;
                        NotifyPropertyChanged("IsVerticalInputEnabled");
                    }
                }
            }
        }

        private bool needSequenceLandscapeRotationOverride = false;
        /// <summary>
        /// Unlike the other locked setters, this one raises no change notification. CopyFields
        /// copies it through the setter, and it is neither serialized nor compared in
        /// IsVisuallyEquivalent.
        /// </summary>
        public bool NeedSequenceLandscapeRotationOverride
        {
            get
            {
                lock (m_lockObj)
                {
                    return needSequenceLandscapeRotationOverride;
                }
            }
            set
            {
                lock (m_lockObj)
                {
                    if (needSequenceLandscapeRotationOverride != value)
                    {
                        needSequenceLandscapeRotationOverride = value;
                    }
                }
            }
        }

        /// <summary>
        /// Kept only in the dynamic property bag, so a missing key reads as false. It has no
        /// backing field, so this class's CopyFields and Serialize do not write it themselves.
        /// </summary>
        public bool IsReverseColor
        {
            get
            {
                if (ContainsBooleanPropertyKey("IsReverseColor"))
                    return GetBoolProperty("IsReverseColor");
                else
                    return false;
            }
            set
            {
                SetProperty("IsReverseColor", value); //No local field. Save and access value from backing dynamic properties.
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Starts as an empty document, so Serialize and Deserialize can call into it right after
        /// construction. CopyFields either clones it or hands the same instance to the copy.
        /// </summary>
        private RichTextDocument m_value = new RichTextDocument();
        public RichTextDocument Value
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
                    if (value != m_value)
                    {
                        m_value = value;

                        NotifyPropertyChanged("Value");
                    }
                }
            }
        }

        /// <summary>
        /// Untyped access for data-binding callers. Assigning anything that is not a
        /// RichTextDocument makes the as cast yield null, and the Value setter then stores null.
        /// </summary>
        public object ValueAsObject
        {
            get { return Value; }
            set { Value = value as RichTextDocument; }
        }

        /// <summary>
        /// Null means no weeding setting. Serialization encodes null as -1, and Deserialize leaves
        /// the field null when it reads -1.
        /// </summary>
        private WeedingType? m_weeding = null;

        public WeedingType? Weeding
        {
            get
            {
                lock (m_lockObj)
                {
                    return m_weeding;
                }
            }
            set
            {
                lock (m_lockObj)
                {
                    if (m_weeding != value)
                    {
                        m_weeding = value;

                        NotifyPropertyChanged("Weeding");
                    }
                }
            }
        }

        private bool m_preserveOnEmptyText = false;
        public bool PreserveOnEmptyText
        {
            get
            {
                lock (m_lockObj)
                {
                    return m_preserveOnEmptyText;
                }
            }
            set
            {
                lock (m_lockObj)
                {
                    if (value != m_preserveOnEmptyText)
                    {
                        m_preserveOnEmptyText = value;

                        NotifyPropertyChanged("PreserveOnEmptyText");
                    }
                }
            }
        }

        /// <summary>
        /// Optional document. Serialize writes a presence flag before it, and CopyFields passes the
        /// same instance to the copy rather than cloning it.
        /// </summary>
        private RichTextDocument m_hintText = null;
        public RichTextDocument HintText
        {
            get
            {
                lock (m_lockObj)
                {
                    return m_hintText;
                }
            }
            set
            {
                lock (m_lockObj)
                {
                    if (value != m_hintText)
                    {
                        m_hintText = value;

                        NotifyPropertyChanged("HintText");
                    }
                }
            }
        }

        /// <summary>
        /// Defaults to 100; the setter compares the stored and new values as exact doubles.
        /// </summary>
        private double m_expandCondensePercentage = 100.0;
        public double ExpandCondensePercentage
        {
            get
            {
                lock (m_lockObj)
                {
                    return m_expandCondensePercentage;
                }
            }
            set
            {
                lock (m_lockObj)
                {
                    if (value != m_expandCondensePercentage)
                    {
                        m_expandCondensePercentage = value;

                        NotifyPropertyChanged("ExpandCondensePercentage");
                    }
                }
            }
        }

        /// <summary>
        /// IsWiremarkGenerated and GetOriginalEntity compare this value with the parent's
        /// LineNumberOfLastOriginalText. Changing it can therefore change whether the entity counts
        /// as generated and whether it supports data binding.
        /// </summary>
        private int m_lineNumber = 0;
        public int LineNumber
        {
            get
            {
                lock (m_lockObj)
                {
                    return m_lineNumber;
                }
            }
            set
            {
                lock (m_lockObj)
                {
                    if (value != m_lineNumber)
                    {
                        m_lineNumber = value;

                        NotifyPropertyChanged("LineNumber");
                    }
                }
            }
        }

        /// <summary>
        /// Deserialize checks the loaded value of this flag when it upgrades the vertical alignment
        /// of files older than schema 24.
        /// </summary>
        private bool m_isWrapText = false;
        public bool IsWrapText
        {
            get
            {
                lock (m_lockObj)
                {
                    return m_isWrapText;
                }
            }
            set
            {
                lock (m_lockObj)
                {
                    if (value != m_isWrapText)
                    {
                        m_isWrapText = value;

                        if (m_isWrapText)
                        {
                        }

                        NotifyPropertyChanged("IsWrapText");
                    }
                }
            }
        }

        /// <summary>
        /// Defaults to true; files older than schema 31 carry no value, so they keep this default.
        /// </summary>
        private bool m_Collapse = true;
        public bool Collapse
        {
            get
            {
                lock (m_lockObj)
                {
                    return m_Collapse;
                }
            }
            set
            {
                lock (m_lockObj)
                {
                    if (value != m_Collapse)
                    {
                        m_Collapse = value;

                        NotifyPropertyChanged("Collapse");
                    }
                }
            }
        }

        private bool m_canVerticallyAutoSizeWithWrap = false;
        public bool CanVerticallyAutoSizeWithWrap
        {
            get
            {
                lock (m_lockObj)
                {
                    return m_canVerticallyAutoSizeWithWrap;
                }
            }
            set
            {
                lock (m_lockObj)
                {
                    if (value != m_canVerticallyAutoSizeWithWrap)
                    {
                        m_canVerticallyAutoSizeWithWrap = value;

                        NotifyPropertyChanged("CanVerticallyAutoSizeWithWrap");
                    }
                }
            }
        }

        /// <summary>
        /// Files at schema 16 or below carry no minimum or maximum, so Deserialize sets both values
        /// to the entity's Height.
        /// </summary>
        private double m_minAutoSizedHeightWithWrap = 0;
        public double MinAutoSizedHeightWithWrap
        {
            get
            {
                lock (m_lockObj)
                {
                    return m_minAutoSizedHeightWithWrap;
                }
            }
            set
            {
                lock (m_lockObj)
                {
                    if (value != m_minAutoSizedHeightWithWrap)
                    {
                        m_minAutoSizedHeightWithWrap = value;

                        NotifyPropertyChanged("MinAutoSizedHeightWithWrap");
                    }
                }
            }
        }

        /// <summary>
        /// The double.MaxValue default leaves the upper bound on auto-sized height effectively
        /// open.
        /// </summary>
        private double m_maxAutoSizedHeightWithWrap = double.MaxValue;
        public double MaxAutoSizedHeightWithWrap
        {
            get
            {
                lock (m_lockObj)
                {
                    return m_maxAutoSizedHeightWithWrap;
                }
            }
            set
            {
                lock (m_lockObj)
                {
                    if (value != m_maxAutoSizedHeightWithWrap)
                    {
                        m_maxAutoSizedHeightWithWrap = value;

                        NotifyPropertyChanged("MaxAutoSizedHeightWithWrap");
                    }
                }
            }
        }

        private bool m_isFixedSize = false;
        public bool IsFixedSize
        {
            get
            {
                lock (m_lockObj)
                {
                    return m_isFixedSize;
                }
            }
            set
            {
                lock (m_lockObj)
                {
                    if (value != m_isFixedSize)
                    {
                        m_isFixedSize = value;

                        if (m_isFixedSize)
                        {
                        }

                        NotifyPropertyChanged("IsFixedSize");
                    }
                }
            }
        }

        private bool m_autoFit = false;
        public bool AutoFit
        {
            get
            {
                lock (m_lockObj)
                {
                    return m_autoFit;
                }
            }
            set
            {
                lock (m_lockObj)
                {
                    if (value != m_autoFit)
                    {
                        m_autoFit = value;

                        if (m_autoFit)
                        {
                        }
                        NotifyPropertyChanged("AutoFit");
                    }
                }
            }
        }

        private bool m_autoNumbered = false;
        public bool AutoNumbered
        {
            get
            {
                lock (m_lockObj)
                {
                    return m_autoNumbered;
                }
            }
            set
            {
                lock (m_lockObj)
                {
                    if (value != m_autoNumbered)
                    {
                        m_autoNumbered = value;

                        NotifyPropertyChanged("AutoNumbered");
                    }
                }
            }
        }

        private bool m_underline6And9 = false;
        public bool Underline6And9
        {
            get
            {
                lock (m_lockObj)
                {
                    return m_underline6And9;
                }
            }
            set
            {
                lock (m_lockObj)
                {
                    if (value != m_underline6And9)
                    {
                        m_underline6And9 = value;

                        NotifyPropertyChanged("Underline6And9");
                    }
                }
            }
        }

        private bool m_disableMultiLine = false;
        public bool DisableMultiLine
        {
            get
            {
                lock (m_lockObj)
                {
                    return m_disableMultiLine;
                }
            }
            set
            {
                lock (m_lockObj)
                {
                    if (value != m_disableMultiLine)
                    {
                        m_disableMultiLine = value;

                        NotifyPropertyChanged("DisableMultiLine");
                    }
                }
            }
        }

        private Rect m_textJustificationBounds = Rect.Empty;
        public Rect TextJustificationBounds
        {
            get
            {
                lock (m_lockObj)
                {
                    return m_textJustificationBounds;
                }
            }
            set
            {
                lock (m_lockObj)
                {
                    if (value != m_textJustificationBounds)
                    {
                        m_textJustificationBounds = value;

                        NotifyPropertyChanged("TextJustificationBounds");
                    }
                }
            }
        }

        /// <summary>
        /// Defaults to Center. Deserialize forces Top for non-wrapping text from files older than
        /// schema 24, and SetValueFromData forces Top for vertical input.
        /// </summary>
        private VerticalAlignment m_verticalAlignment = VerticalAlignment.Center;
        public VerticalAlignment VerticalTextAlignment
        {
            get
            {
                lock (m_lockObj)
                {
                    return m_verticalAlignment;
                }
            }
            set
            {
                lock (m_lockObj)
                {
                    if (value != m_verticalAlignment)
                    {
                        m_verticalAlignment = value;

                        NotifyPropertyChanged("VerticalTextAlignment");
                    }
                }
            }
        }

        private int m_maxFontSize = 3500;
        public int MaxFontSize
        {
            get
            {
                lock (m_lockObj)
                {
                    return m_maxFontSize;
                }
            }
            set
            {
                lock (m_lockObj)
                {
                    if (value != m_maxFontSize)
                    {
                        m_maxFontSize = value;

                        NotifyPropertyChanged("MaxFontSize");
                    }
                }
            }
        }

        /// <summary>
        /// Deserialize reads this only from schema 30 on; older files keep false.
        /// </summary>
        private bool m_trimVerticalMargins = false;
        public bool TrimVerticalMargins
        {
            get { return m_trimVerticalMargins; }
            set
            {
                lock (m_lockObj)
                {
                    if (value != m_trimVerticalMargins)
                    {
                        m_trimVerticalMargins = value;

                        NotifyPropertyChanged("TrimVerticalMargins");
                    }
                }
            }
        }

        /// <summary>
        /// The margins are held as four doubles rather than a Thickness. They are serialized in the
        /// order left, top, right, bottom, which matches the argument order of the Thickness
        /// constructor used by the getter.
        /// </summary>
        private double m_margin_top = 0;
        private double m_margin_left = 0;
        private double m_margin_right = 0;
        private double m_margin_bottom = 0;
        public Thickness Margins
        {
            get
            {
                lock (m_lockObj)
                {
                    return new Thickness(m_margin_left, m_margin_top, m_margin_right, m_margin_bottom);
                }
            }
            // Unlike the other setters, this one always raises the notification, even when the new
            // thickness equals the current one.
            set
            {
                lock (m_lockObj)
                {
                    m_margin_top = value.Top;
                    m_margin_left = value.Left;
                    m_margin_right = value.Right;
                    m_margin_bottom = value.Bottom;

                    NotifyPropertyChanged("Margins");
                }
            }
        }

        #endregion Properties

        /// <summary>
        /// The binding fields start as an empty scheme id with column and row -1, the same values
        /// Unbind writes, so a new entity reports IsDataBound as false.
        /// </summary>
        public RichTextEntity()
            : base()
        {
            m_typeId = RichTextEntity.Id;
            m_shapeTypeId = RichTextEntity.Id;

            DataSchemeId = Guid.Empty;
            DataColumn = -1;
            DataRow = -1;
            IsUnique = false;
        }

        public bool IsReadOnly { get; set; }

        /// <summary>
        /// Runs after runtime attribute-based deserialization and re-stamps m_typeId with this
        /// class's Id; m_shapeTypeId keeps whatever value deserialization gave it.
        /// </summary>
        [System.Runtime.Serialization.OnDeserialized]
        void OnDeserializedMethod(System.Runtime.Serialization.StreamingContext context)
        {
            m_typeId = RichTextEntity.Id;
        }

        #region Methods

        /// <summary>
        /// Builds a default instance and fills it through the overridden CopyFields, which
        /// deep-clones the document. The source's lock is held throughout, so the fields are read
        /// together under one lock.
        /// </summary>
        public override EntityBase Clone()
        {
            lock (m_lockObj)
            {
                RichTextEntity entity = new RichTextEntity();

                CopyFields(entity);

                return entity;
            }
        }

        /// <summary>
        /// Routes base-class copy calls to the two-argument overload with cloneValue set to true,
        /// so the inherited copy paths never share the document.
        /// </summary>
        protected override void CopyFields(EntityBase destination)
        {
            CopyFields(destination, true);
        }

        /// <summary>
        /// Copies the base state first, then writes this class's fields straight into the
        /// destination's backing fields, so those assignments raise no change notifications.
        /// IsUnique and the rotation override go through their setters instead. If the destination
        /// is not a RichTextEntity, only the base copy happens.
        /// </summary>
        public void CopyFields(EntityBase destination, bool cloneValue)
        {
            base.CopyFields(destination);

            RichTextEntity rtdestination = destination as RichTextEntity;
            if (rtdestination != null)
            {
                rtdestination.isVerticalInputEnabled = isVerticalInputEnabled;
                // With cloneValue false, both entities point to one RichTextDocument, so a text
                // edit on either one shows up in both.
                rtdestination.m_value = cloneValue ? m_value.Clone() : m_value;
                rtdestination.m_lineNumber = m_lineNumber;
                rtdestination.m_expandCondensePercentage = m_expandCondensePercentage;
                rtdestination.m_isWrapText = m_isWrapText;
                rtdestination.m_canVerticallyAutoSizeWithWrap = m_canVerticallyAutoSizeWithWrap;
                rtdestination.m_minAutoSizedHeightWithWrap = m_minAutoSizedHeightWithWrap;
                rtdestination.m_maxAutoSizedHeightWithWrap = m_maxAutoSizedHeightWithWrap;
                rtdestination.m_autoFit = m_autoFit;
                rtdestination.m_autoNumbered = m_autoNumbered;
                rtdestination.m_isFixedSize = m_isFixedSize;
                rtdestination.m_isTemplate = m_isTemplate;
                rtdestination.m_underline6And9 = m_underline6And9;
                rtdestination.m_disableMultiLine = m_disableMultiLine;
                rtdestination.m_textJustificationBounds = m_textJustificationBounds;
                rtdestination.m_verticalAlignment = m_verticalAlignment;
                rtdestination.m_maxFontSize = m_maxFontSize;
                rtdestination.IsReadOnly = IsReadOnly;
                rtdestination.m_preserveOnEmptyText = m_preserveOnEmptyText;
                rtdestination.m_rotationAnchorPoint = m_rotationAnchorPoint;
                rtdestination.m_trimVerticalMargins = m_trimVerticalMargins;
                rtdestination.m_Collapse = m_Collapse;

                rtdestination.m_margin_left = m_margin_left;
                rtdestination.m_margin_right = m_margin_right;
                rtdestination.m_margin_top = m_margin_top;
                rtdestination.m_margin_bottom = m_margin_bottom;

                rtdestination.m_heightAdjustment = m_heightAdjustment;

                rtdestination.m_weeding = m_weeding;

                rtdestination.m_hintText = m_hintText;

                rtdestination.IsUnique = IsUnique;

                rtdestination.NeedSequenceLandscapeRotationOverride = NeedSequenceLandscapeRotationOverride;

                // The binding fields are copied only when the source is bound. Otherwise the
                // destination keeps whatever binding it already had, which for a freshly
                // constructed entity is unbound.
                if (IsDataBound)
                {
                    rtdestination.DataSchemeId = DataSchemeId;
                    rtdestination.DataColumn = DataColumn;
                    rtdestination.DataRow = DataRow;
                    rtdestination.ColumnFormatIndex = ColumnFormatIndex;
                }
            }

        }

        /// <summary>
        /// Because the one-argument CopyFields clones the document, clearing the copy's text leaves
        /// the source's text intact. The copy keeps the rest of the source's copied state, and
        /// after that its property collections are cleared.
        /// </summary>
        public void DuplicateEmptyLineModeLine(RichTextEntity destination)
        {
            CopyFields(destination);

            destination.Value.Text = string.Empty;
            destination.ClearAllPropertyCollections();
        }

        public override void Initialize()
        {
            base.Initialize();
        }

        public override void Resize(double horizontalFactor, double verticalFactor)
        {
            base.Resize(horizontalFactor, verticalFactor);
        }

        /// <summary>
        /// Returns false when the template prototype is not a RichTextEntity. Otherwise it returns
        /// true when the template is bound to a date-time data scheme that refreshes before
        /// printing or on open, or when this entity's text still equals the template's cached text.
        /// For example, template text "Name" with current text "Name" gives true; once the text
        /// becomes "Bob" it gives false, unless the date-time refresh case applies.
        /// </summary>
        public override bool IsTemplateEntityWithDefaultValue()
        {
            RichTextEntity t = TemplatePrototype as RichTextEntity;
            if (t != null)
            {
                // The cache is filled only once per template id, so later edits to the template's
                // text are not seen until TemplateObjectId is set again.
                if (templateDefaultValue == null)
                {
                    templateDefaultValue = t.Value.Text;
                }

                // The null-conditional chain turns a missing region or design into a null scheme,
                // which skips the date-time check.
                UdfDataScheme dataScheme = ParentRegion?.OwnerDesign?.GetDataScheme(t.DataSchemeId);
                if (dataScheme != null && dataScheme.TypeId.Equals(BoundDataTypeGuids.DateTimeData))
                {
                    if (dataScheme.RefreshDataBeforePrinted || dataScheme.RefreshDataWhenOpened)
                        return true;
                }
                return templateDefaultValue == this.Value.Text;
            }
            else
                return false;
        }

        /// <summary>
        /// Returns false at the first differing setting, and also whenever the target is not a
        /// RichTextEntity. Text content, hint text, margins, vertical alignment, maximum font size
        /// and height adjustment are not compared, so entities that differ only in those count as
        /// equivalent.
        /// </summary>
        public override bool IsVisuallyEquivalent(EntityBase target)
        {
            if (!base.IsVisuallyEquivalent(target))
                return false;

            if (target is RichTextEntity)
            {
                RichTextEntity trtd = target as RichTextEntity;

                if (trtd.IsVerticalInputEnabled != IsVerticalInputEnabled)
                    return false;

                if (trtd.LineNumber != this.LineNumber)
                    return false;

                if (trtd.ExpandCondensePercentage != this.ExpandCondensePercentage)
                    return false;

                if (trtd.IsWrapText != this.IsWrapText)
                    return false;

                if (trtd.CanVerticallyAutoSizeWithWrap != this.CanVerticallyAutoSizeWithWrap)
                    return false;

                if (trtd.MinAutoSizedHeightWithWrap != this.MinAutoSizedHeightWithWrap)
                    return false;

                if (trtd.MaxAutoSizedHeightWithWrap != this.MaxAutoSizedHeightWithWrap)
                    return false;

                if (trtd.IsFixedSize != this.IsFixedSize)
                    return false;

                if (trtd.AutoFit != this.AutoFit)
                    return false;

                if (trtd.AutoNumbered != this.AutoNumbered)
                    return false;

                if (trtd.Underline6And9 != this.Underline6And9)
                    return false;

                if (trtd.DisableMultiLine != this.DisableMultiLine)
                    return false;

                if (trtd.TextJustificationBounds != this.TextJustificationBounds)
                    return false;

                if (trtd.Collapse != this.Collapse)
                    return false;

                if (trtd.Weeding != this.Weeding)
                    return false;
            }
            else
                return false;

            return true;
        }

        /// <summary>
        /// Reads the fields in the same order Serialize writes them. Fields that the file's schema
        /// version predates are skipped and filled from defaults or derived values. For example, a
        /// schema 20 file reads the minimum and maximum heights and reads the fixed-size flag a
        /// second time. It has no trim, collapse, margin or binding fields, and non-wrapping text
        /// gets top alignment.
        /// </summary>
        public override void Deserialize(UdfBinaryReader reader, UdfSerializationContext fileContext)
        {
            base.Deserialize(reader, fileContext);

            // Loads into the existing document instance rather than creating a new one.
            m_value.Deserialize(reader, fileContext);

            bool hasHintText = reader.ReadBoolean();
            if(hasHintText)
            {
                m_hintText = new RichTextDocument();
                m_hintText.Deserialize(reader, fileContext);
            }

            m_expandCondensePercentage = reader.ReadDouble();
            m_lineNumber = reader.ReadInt32();
            m_isWrapText = reader.ReadBoolean();
            m_canVerticallyAutoSizeWithWrap = reader.ReadBoolean();

            if(fileContext.UdfSchemaVersion > 16)
            {
                m_minAutoSizedHeightWithWrap = reader.ReadDouble();
                m_maxAutoSizedHeightWithWrap = reader.ReadDouble();
            }
            else
            {
                m_minAutoSizedHeightWithWrap = Height;
                m_maxAutoSizedHeightWithWrap = Height;
            }
            m_autoFit = reader.ReadBoolean();
            m_underline6And9 = reader.ReadBoolean();
            m_disableMultiLine = reader.ReadBoolean();
            m_textJustificationBounds = reader.ReadRect();
            m_verticalAlignment = (VerticalAlignment)reader.ReadInt32();
            m_maxFontSize = reader.ReadInt32();
            m_isFixedSize = reader.ReadBoolean();
            m_autoNumbered = reader.ReadBoolean();
            m_preserveOnEmptyText = reader.ReadBoolean();

            // Files from schema 11 through 32 store the fixed-size flag again at this point, and
            // that second value overwrites the one read just above.
            if (fileContext.UdfSchemaVersion < 33 && fileContext.UdfSchemaVersion >= 11)
            {
                m_isFixedSize = reader.ReadBoolean();
            }

            if(fileContext.UdfSchemaVersion > 29)
            {
                m_trimVerticalMargins = reader.ReadBoolean();
            }

            // For files older than schema 20, a rotated entity that supports data binding gets its
            // rotation anchor moved to the center.
            if (fileContext.UdfSchemaVersion < 20)
            {
                if (SupportsDataBinding && Rotation != 0)
                {
                    m_rotationAnchorPoint = PositionPoint.Center;
                }
            }

            // For files older than schema 24, non-wrapping text gets top alignment, while wrapping
            // text keeps the alignment read from the file.
            if (fileContext.UdfSchemaVersion < 24)
            {
                if (!IsWrapText)
                {
                    m_verticalAlignment = VerticalAlignment.Top;
                }
            }

            if (fileContext.UdfSchemaVersion > 30)
                m_Collapse = reader.ReadBoolean();

            if (fileContext.UdfSchemaVersion > 31)
            {
                m_margin_left = reader.ReadDouble();
                m_margin_top = reader.ReadDouble();
                m_margin_right = reader.ReadDouble();
                m_margin_bottom = reader.ReadDouble();
            }

            // A schema 33 file has margins but no height adjustment, because this test requires a
            // version above 33.
            if (fileContext.UdfSchemaVersion > 33)
            {
                m_heightAdjustment = reader.ReadDouble();
            }

            if (fileContext.UdfSchemaVersion >= 37)
            {
                // Older files keep the unbound defaults set by the constructor.
                DataSchemeId = reader.ReadGuid();
                DataColumn = reader.ReadInt32();
                DataRow = reader.ReadInt32();
            }

            if (fileContext.UdfSchemaVersion >= 42)
            {
                ColumnFormatIndex = reader.ReadInt32();
            }

            if (fileContext.UdfSchemaVersion >= 43)
            {
                // Uses the property setter, so a change notification can fire during loading,
                // unlike the field assignments above; Weeding and IsUnique behave the same way.
                IsVerticalInputEnabled = reader.ReadBoolean();
            }

            if (fileContext.UdfSchemaVersion >= 52)
            {
                // -1 marks an unset weeding, and any other integer is cast straight to
                // WeedingType.
                int weeding = reader.ReadInt32();
                if (weeding != -1)
                    Weeding = (WeedingType)weeding;
            }

            if (fileContext.UdfSchemaVersion >= 53)
            {
                IsUnique = reader.ReadBoolean();
            }
        }

        /// <summary>
        /// Always writes the newest layout, writing every field with no version branches.
        /// Reordering or inserting a write here needs a matching read, with its own version gate,
        /// in Deserialize.
        /// </summary>
        public override void Serialize(UdfBinaryWriter writer, UdfSerializationContext fileContext)
        {
            base.Serialize(writer, fileContext);

            m_value.Serialize(writer, fileContext);

            // The presence flag tells Deserialize whether a hint document follows.
            writer.Write(m_hintText != null);
            if(m_hintText != null)
                m_hintText.Serialize(writer, fileContext);

            writer.Write(m_expandCondensePercentage);
            writer.Write(m_lineNumber);
            writer.Write(m_isWrapText);
            writer.Write(m_canVerticallyAutoSizeWithWrap);
            writer.Write(m_minAutoSizedHeightWithWrap);
            writer.Write(m_maxAutoSizedHeightWithWrap);
            writer.Write(m_autoFit);
            writer.Write(m_underline6And9);
            writer.Write(m_disableMultiLine);
            writer.Write(m_textJustificationBounds);
            writer.Write((int)m_verticalAlignment);
            writer.Write(m_maxFontSize);
            writer.Write(m_isFixedSize);
            writer.Write(m_autoNumbered);
            writer.Write(m_preserveOnEmptyText);
            writer.Write(m_trimVerticalMargins);
            writer.Write(m_Collapse);
            writer.Write(m_margin_left);
            writer.Write(m_margin_top);
            writer.Write(m_margin_right);
            writer.Write(m_margin_bottom);
            writer.Write(m_heightAdjustment);
            writer.Write(DataSchemeId);
            writer.Write(DataColumn);
            writer.Write(DataRow);
            writer.Write(ColumnFormatIndex);
            writer.Write(IsVerticalInputEnabled);
            // A null weeding is written as -1, which Deserialize maps back to null.
            writer.Write(Weeding.HasValue ? (int)Weeding.Value : -1);
            writer.Write(IsUnique);
        }

        #endregion Methods

        #region Projected Properties

        /// <summary>
        /// Setting a color pushes it into the document font, every paragraph font and every run
        /// font, overwriting any per-run colors. Reading returns only the base value, not the
        /// colors held by the fonts.
        /// </summary>
        public override Color ForeColor
        {
            get
            {
                return base.ForeColor;
            }
            set
            {
                lock (m_lockObj)
                {
                    base.ForeColor = value;

                    Value.Font.Color = value;
                    foreach(RichTextParagraph paragraph in Value.Paragraphs)
                    {
                        paragraph.Font.Color = value;
                        foreach (RichTextRun run in paragraph.Runs)
                        {
                            run.Font.Color = value;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Serialized by this class; Deserialize reads it only from schema 34 on.
        /// </summary>
        private double m_heightAdjustment = 0.0;
        public double HeightAdjustment
        {
            get
            {
                return m_heightAdjustment;
            }
            set
            {
                lock (m_lockObj)
                {
                    if (value != m_heightAdjustment)
                    {
                        m_heightAdjustment = value;

                        NotifyPropertyChanged("HeightAdjustment");
                    }
                }
            }
        }

        #endregion Projected Properties

        #region IEntityTemplateBindable Members

        /// <summary>
        /// Clearing templateDefaultValue forces IsTemplateEntityWithDefaultValue to re-read the
        /// text of the newly referenced template.
        /// </summary>
        public override Guid TemplateObjectId
        {
            get
            {
                return base.TemplateObjectId;
            }
            set
            {
                base.TemplateObjectId = value;
                templateDefaultValue = null;
            }
        }
        #endregion

        #region IEntitySupportsText Members

        /// <summary>
        /// Null whenever the parent is missing or is not a ZoneContainerEntity.
        /// </summary>
        public ZoneContainerEntity ParentZoneContainer
        {
            get
            {
                return Parent as ZoneContainerEntity;
            }
        }

        /// <summary>
        /// Neither copied by CopyFields nor serialized by this class.
        /// </summary>
        public TextMetrics TextMetrics { get; set; }

        /// <summary>
        /// Stored under a key in the dynamic property bag, so it reads as 0 until something sets
        /// it.
        /// </summary>
        public double RenderedWidthInLinemode
        {
            get
            {
                double value = 0d;
                if(ContainsDoublePropertyKey("RenderedWidthInLinemodeKey"))
                    value = GetDoubleProperty("RenderedWidthInLinemodeKey");
                return value;

            }
            set
            {
                SetProperty("RenderedWidthInLinemodeKey", value);
            }
        }

        public double OriginalFontSizeForLinemodeAutosizeFont
        {
            get
            {
                double value = 0d;
                if(ContainsDoublePropertyKey("OriginalFontSizeForLinemodeAutosizeFontKey"))
                    value = GetDoubleProperty("OriginalFontSizeForLinemodeAutosizeFontKey");
                return value;

            }
            set
            {
                SetProperty("OriginalFontSizeForLinemodeAutosizeFontKey", value);
            }
        }

        #endregion
        #region IDataBoundEntity Members

        /// <summary>
        /// Wiremark-generated entities report that they do not support data binding. Because this
        /// depends on Parent and LineNumber, the result can change when either of them changes.
        /// </summary>
        public override bool SupportsDataBinding
        {
            get { return !IsWiremarkGenerated(); }
        }

        /// <summary>
        /// Binding is decided by the scheme id alone: any non-empty id counts as bound, whatever
        /// the column and row values are.
        /// </summary>
        public bool IsDataBound
        {
            get
            {
                if (DataSchemeId == Guid.Empty)
                    return false;

                return true;
            }
        }

        public Guid DataSchemeId { get; set; }

        public int DataColumn { get; set; }

        public int DataRow { get; set; }

        public int ColumnFormatIndex { get; set; }

        /// <summary>
        /// CopyFields sets this through the setter, so the copy can raise a notification when the
        /// value differs.
        /// </summary>
        public bool IsUnique
        {
            get
            {
                lock (m_lockObj)
                {
                    return isUnique;
                }
            }
            set
            {
                lock(m_lockObj)
                {
                    if(isUnique != value)
                    {
                        isUnique = value;
                        NotifyPropertyChanged("IsUnique");
                    }
                }
            }
        }

        /// <summary>
        /// Only the plain text of the data document is taken. In the vertical branch, the
        /// verticalized text replaces Value's text and alignment is forced to top. Otherwise the
        /// text is copied, and when a template entity exists, its formatting is reapplied to Value
        /// through RestoreFormatingTo.
        /// </summary>
        public void SetValueFromData(RichTextDocument data)
        {
            if (IsVerticalInputEnabled)
            {
                //Vertical text.
                Value.Text = TextManipulationUtilities.VerticalizeText(data).Text;
                VerticalTextAlignment = VerticalAlignment.Top;
            }
            else
            {
                Value.Text = data.Text;

                RichTextEntity templateEntity = GetTemplateEntity() as RichTextEntity;
                if (templateEntity != null)
                {
                    templateEntity.Value.RestoreFormatingTo(this.Value);
                }
            }
        }

        /// <summary>
        /// Does nothing when the entity is unbound. When it is bound, ParentRegion and its
        /// OwnerDesign must be present, and the whole document is passed as the record value.
        /// </summary>
        public void SetValueToData()
        {
            if (!IsDataBound)
                return;

            ParentRegion.OwnerDesign.SetRecordValue(DataSchemeId, DataColumn, DataRow, Value);
        }

        /// <summary>
        /// Resets the same three fields the constructor sets, which makes IsDataBound false;
        /// ColumnFormatIndex keeps its current value.
        /// </summary>
        public void Unbind()
        {
            DataSchemeId = Guid.Empty;
            DataColumn = -1;
            DataRow = -1;
        }

        /// <summary>
        /// Check if the current instance is a wiremarked generated text entity. Wiremarked generated text entities have 
        /// LineNumbers that exceed the last original LineNumber of the parent ZoneContainerEntity.
        /// </summary>
        public bool IsWiremarkGenerated()
        {
            ZoneContainerEntity parent = Parent as ZoneContainerEntity;
            return parent != null && parent.IsWiremarked && LineNumber > parent.LineNumberOfLastOriginalText;
        }

        public RichTextEntity GetOriginalEntity()
        {
            ZoneContainerEntity parent = Parent as ZoneContainerEntity;
            if(parent != null && parent.IsWiremarked && LineNumber > parent.LineNumberOfLastOriginalText)
            {
                int originalLineNumber = LineNumber % (parent.LineNumberOfLastOriginalText + 1);
                RichTextEntity original = parent.LabelEntities.OfType<RichTextEntity>().Single(x => x.LineNumber == originalLineNumber);                
                return original;
            }

            return this;
        }
        #endregion
    }
}
