// Written for the build: the page kinds and processing passes of the direct print processor. The
// page kinds are the numbers DirectPaginator gives a page (1 print only, 2 cut only, 3 both); a
// non-continuous print-only page on die-cut media is switched to DIE_CUT_LABEL. The passes are the
// numbers PrintAPrintJob hands to ProcessThePrintPages.
namespace PrintEngine.Printing.Direct
{
    public enum PrintPageType
    {
        REGULAR_LABEL = 1,
        CUT = 2,
        BOTH_LABEL_AND_CUT = 3,
        DIE_CUT_LABEL = 4,
    }

    public enum PrintPageOption
    {
        ProcessLabelsOnly = 1,
        ProcessCutOnly = 2,
        ProcessAll = 3,
    }
}
