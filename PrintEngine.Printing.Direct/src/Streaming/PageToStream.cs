/*
 * Property bag carrying one page's render data, page list, print option and page flags between
 * streaming steps; every member is freely settable.
 */
using System.Collections.Generic;

namespace PrintEngine.Printing.Direct.Streaming
{
    internal class PageToStream
    {
        public DirectRenderData RenderData { get; set; }
        public int PrintOption { get; set; }
        public List<DirectPrintPageData> DirectPrintPageDataList { get; set; }
        public int CurrentPageNumber { get; set; }
        public bool DoCutPageStart { get; set; }
        public bool CloneLanguageGenerators { get; set; }
        public bool IsLastPage { get; set; }
    }
}
