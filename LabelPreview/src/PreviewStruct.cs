/*
 * Carries a label design together with its part info, original part orientation and the minimum
 * and maximum label lengths.
 */
using PrintEngine.LabelPartsDB;
using PrintEngine.UDF;

namespace LabelPreview
{
    public struct PreviewStruct
    {
        public Design Design { get; set; }
        public LabelPartInfo PartInfo { get; set; }
        public LabelOutputOrientation OriginalPartOrientation { get; set; }
        public double MinLabelLength { get; set; }
        public double MaxLabelLength { get; set; }
    }
}
