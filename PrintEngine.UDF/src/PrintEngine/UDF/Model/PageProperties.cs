using System;

namespace PrintEngine.UDF
{
    /// <summary>
    /// Page layout of a region: the label grid (quantities, label size, gaps, margins in inches),
    /// orientation, processing direction and start corner. Saved per region in the page
    /// properties store.
    /// </summary>
    [Serializable]
    public class PageProperties : IUdfSerializable, ICloneable
    {
        public PageProperties()
        {
            HorizontalQty = 1;
            VerticalQty = 1;
            PageOrientation = PageOrientation.Default;
            ProcessingDirection = LabelProcessingDirection.Horizontal;
            LabelStartFlags = StartLabelPos.TopLeft;
        }

        /// <summary>Labels across a page.</summary>
        public int HorizontalQty { get; set; }

        /// <summary>Labels down a page.</summary>
        public int VerticalQty { get; set; }

        public double SubLabelWidth { get; set; }
        public double SubLabelHeight { get; set; }
        public double HorizontalGap { get; set; }
        public double VerticalGap { get; set; }
        public double TopMargin { get; set; }
        public double LeftMargin { get; set; }
        public PageOrientation PageOrientation { get; set; }
        public LabelProcessingDirection ProcessingDirection { get; set; }
        public StartLabelPos LabelStartFlags { get; set; }

        /// <summary>Labels on one page.</summary>
        public int LabelsPerPage
        {
            get { return HorizontalQty * VerticalQty; }
        }

        /// <summary>Labels across a sheet (the columns of the label grid).</summary>
        public int ColumnsPerSheet
        {
            get { return HorizontalQty; }
        }

        public PageProperties Clone()
        {
            return (PageProperties)MemberwiseClone();
        }

        object ICloneable.Clone()
        {
            return Clone();
        }

        public void Serialize(UdfBinaryWriter writer, UdfSerializationContext context)
        {
            writer.Write(HorizontalQty);
            writer.Write(VerticalQty);
            writer.Write(SubLabelWidth);
            writer.Write(SubLabelHeight);
            writer.Write(HorizontalGap);
            writer.Write(VerticalGap);
            writer.Write(TopMargin);
            writer.Write(LeftMargin);
            writer.Write((int)PageOrientation);
            writer.Write((int)ProcessingDirection);
            writer.Write((int)LabelStartFlags);
        }

        public void Deserialize(UdfBinaryReader reader, UdfSerializationContext context)
        {
            HorizontalQty = reader.ReadInt32();
            VerticalQty = reader.ReadInt32();
            SubLabelWidth = reader.ReadDouble();
            SubLabelHeight = reader.ReadDouble();
            HorizontalGap = reader.ReadDouble();
            VerticalGap = reader.ReadDouble();
            TopMargin = reader.ReadDouble();
            LeftMargin = reader.ReadDouble();
            PageOrientation = (PageOrientation)reader.ReadInt32();
            ProcessingDirection = (LabelProcessingDirection)reader.ReadInt32();
            LabelStartFlags = (StartLabelPos)reader.ReadInt32();
        }
    }
}
