// Written for the build: the layout of a generated print job, page by page
// (Type1DirectPrintProcessor.GetPrintPageLayoutList, read by TORVOVO.BatchPrint.App).
using System.Collections.Generic;
using System.Drawing;
using PrintEngine.UDF;

namespace PrintEngine.Printing
{
    public class PrintPageLayout
    {
        public double pageWidth;
        public double pageHeight;
        public PageOrientation pageOrientation;
        public List<PrintPageStackData> printPageStackDataList;
    }

    public class PrintPageStackData
    {
        public List<PrintPageLabel> printPageLabelList;
    }

    public class PrintPageLabel
    {
        public LabelContent labelContent;
        public PointF labelLocation;
        public PointF labelOriginOffset;
        public double labelWidth;
        public double labelHeight;
        public double fLabelUnprintableLeft;
        public double fLabelUnprintableTop;
    }
}
