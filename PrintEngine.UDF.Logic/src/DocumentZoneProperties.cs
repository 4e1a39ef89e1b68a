/*
 * Holds one zone's formatting values (font, size, auto fit, wire marking, line count, rotation,
 * vertical alignment) together with the two values that identify it, a nullable zone id and a side
 * index. Both constructors apply the same defaults through Initialize, and the keyed one then sets
 * the identifiers. CopyProperties and HasEquivalentProperties work on the formatting values and
 * leave the identifiers aside unless copying is asked for.
 */
using System;
using System.Windows;

namespace PrintEngine.UDF.Logic
{
    public class DocumentZoneProperties
    {
        #region Constructors

        public DocumentZoneProperties()
        {
            Initialize();
        }

        /// <summary>
        /// Initialize runs first, so the given sideIndex replaces its default of -1.
        /// </summary>
        public DocumentZoneProperties(Guid? zoneInfoId, int sideIndex)
        {
            Initialize();
            ZoneInfoId = zoneInfoId;
            this.SideIndex = sideIndex;
        }

        #endregion Constructors

        #region Properties

        public string FontFamily { get; set; }
        public double FontSize { get; set; }
        public bool IsAutoFit { get; set; }
        public bool IsWireMarked { get; set; }
        public int LineCount { get; set; }
        public double Rotation { get; set; }
        public int SideIndex { get; set; }
        public VerticalAlignment VerticalAlignment { get; set; }
        public Guid? ZoneInfoId { get; set; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// copyFromObject must not be null. Identifiers stay untouched by default, so the target
        /// keeps its own key in the owning list.
        /// </summary>
        public void CopyProperties(DocumentZoneProperties copyFromObject, bool copyIdentifiers = false)
        {
            this.FontFamily = copyFromObject.FontFamily;
            this.FontSize = copyFromObject.FontSize;
            this.IsAutoFit = copyFromObject.IsAutoFit;
            this.IsWireMarked = copyFromObject.IsWireMarked;
            this.LineCount = copyFromObject.LineCount;
            this.Rotation = copyFromObject.Rotation;
            this.VerticalAlignment = copyFromObject.VerticalAlignment;

            if (copyIdentifiers)
            {
                this.SideIndex = copyFromObject.SideIndex;
                this.ZoneInfoId = copyFromObject.ZoneInfoId;
            }
        }

        /// <summary>
        /// Font family, size, line count and alignment are always copied. The three flags decide
        /// whether rotation, wire marking and auto fit are copied too, so a call with all three
        /// false changes only those four values.
        /// </summary>
        public void CopyProperties(
            DocumentZoneProperties copyFromObject,
            bool copyRotation,
            bool copyWiremark,
            bool copyAutofit,
            bool copyIdentifiers = false)
        {
            this.FontFamily = copyFromObject.FontFamily;
            this.FontSize = copyFromObject.FontSize;
            this.LineCount = copyFromObject.LineCount;
            this.VerticalAlignment = copyFromObject.VerticalAlignment;

            if (copyAutofit)
            {
                this.IsAutoFit = copyFromObject.IsAutoFit;
            }

            if (copyWiremark)
            {
                this.IsWireMarked = copyFromObject.IsWireMarked;
            }

            if (copyRotation)
            {
                this.Rotation = copyFromObject.Rotation;
            }

            if (copyIdentifiers)
            {
                this.SideIndex = copyFromObject.SideIndex;
                this.ZoneInfoId = copyFromObject.ZoneInfoId;
            }
        }

        /// <summary>
        /// Comparison is exact: FontFamily by ordinal, case-sensitive string equality, and the
        /// doubles by ==, so 10.0 and 10.0000001 differ. SideIndex and ZoneInfoId are ignored, so
        /// entries for different sides can count as equivalent.
        /// </summary>
        public bool HasEquivalentProperties(DocumentZoneProperties comparedObject)
        {
            if (comparedObject == null)
            {
                return false;
            }

            if (this.FontFamily == comparedObject.FontFamily &&
                this.FontSize == comparedObject.FontSize &&
                this.IsAutoFit == comparedObject.IsAutoFit &&
                this.IsWireMarked == comparedObject.IsWireMarked &&
                this.LineCount == comparedObject.LineCount &&
                this.Rotation == comparedObject.Rotation &&
                this.VerticalAlignment == comparedObject.VerticalAlignment)
            {
                return true;
            }

            return false;
        }

        private void Initialize()
        {
            // SideIndex -1 together with the unset null ZoneInfoId forms the key that
            // DocumentLabelProperties.GetZoneProperties finds when called with no arguments.
            this.FontFamily = "Arial";
            this.SideIndex = -1;
            this.LineCount = ZoneContainerEntity.LINECOUNT_VARIES;
        }

        #endregion Methods
    }
}
