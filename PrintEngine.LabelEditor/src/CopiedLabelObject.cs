using System;
using System.Windows;
using PrintEngine.UDF;

namespace PrintEngine.LabelEditor
{
    /// <summary>
    /// For making clipboard copy of EntityBase. It includes the a clone of a LabelEntity and
    /// a LabelRange obtained by getting the range from a cloned Region.
    /// </summary>
    [Serializable]
    public class CopiedLabelObject : ICloneable
    {
        /// <summary>
        /// Gets or sets the label number.
        /// </summary>
        public int LabelNumber { get; set; }

        /// <summary>
        /// Gets or sets the index of the layout.
        /// </summary>
        public int LayoutIndex { get; set; }

        /// <summary>
        /// Gets or sets the label object.
        /// </summary>
        public EntityBase LabelObject { get; set; }

        /// <summary>
        /// Gets or sets the original entity ID.
        /// </summary>
        public Guid OriginalEntityID { get; set; }

        /// <summary>
        /// Gets or sets the label range.
        /// </summary>
        public LabelRange LabelRange { get; set; }

        /// <summary>
        /// Gets or sets the print zone.
        /// </summary>
        public int PrintZone { get; set; }

        /// <summary>
        /// Gets or sets the zone Id.
        /// </summary>
        public Guid ZoneId { get; set; }

        /// <summary>
        /// Gets or sets whether the copied object is a wire mark.
        /// </summary>
        public bool IsWiremarked { get; set; }

        /// <summary>
        /// Gets or sets the line number of the last original text of a wiremark.
        /// </summary>
        public int LineNumberOfLastOriginalText { get; set; }

        /// <summary>
        /// Gets or sets the rotation value.
        /// </summary>
        public Double Rotation { get; set; }

        /// <summary>
        /// Gets or sets the vertical alignment setting.
        /// </summary>
        public VerticalAlignment VerticalAlignment { get; set; }

        /// <summary>
        /// Resets the label range to a fixed label number. We need to do this to reset the
        /// label range if we change the label number where the copy of the shape will be
        /// used.
        /// </summary>
        /// <param name="labelNumber"></param>
        public void ResetRange(int labelNumber)
        {
            // A new range holding only labelNumber replaces the old one. Any other holder of the
            // previous range instance is unaffected.
            LabelRange = new LabelRange();
            LabelRange.AddLabel(labelNumber);
        }

        /// <summary>
        /// Used for cloning CopiedLabelObject including entity field.
        /// </summary>
        /// <returns></returns>
        public CopiedLabelObject Clone()
        {
            // Deep copy: the entity and the range are cloned, so editing a pasted object leaves
            // the copied source unchanged.
            CopiedLabelObject clone = new CopiedLabelObject();
            this.CopyFields(clone);
            return clone;
        }

        /// <summary>
        /// Explicit ICloneable implementation that forwards to the typed Clone.
        /// </summary>
        object ICloneable.Clone()
        {
            return this.Clone();
        }

        /// <summary>
        /// Copy fields to destination.
        /// </summary>
        /// <param name="destination"></param>
        protected void CopyFields(CopiedLabelObject destination)
        {
            // Every property must be copied here, or it is lost on Clone.
            destination.LabelNumber = this.LabelNumber;
            destination.LayoutIndex = this.LayoutIndex;

            // LabelObject and LabelRange must be set before cloning, because both are
            // dereferenced.
            destination.LabelObject = this.LabelObject.Clone();
            destination.LabelRange = this.LabelRange.Clone();
            destination.OriginalEntityID = this.OriginalEntityID;
            destination.PrintZone = this.PrintZone;
            destination.ZoneId = this.ZoneId;
            destination.IsWiremarked = this.IsWiremarked;
            destination.LineNumberOfLastOriginalText = this.LineNumberOfLastOriginalText;
            destination.Rotation = this.Rotation;
            destination.VerticalAlignment = this.VerticalAlignment;
        }
    }
}
