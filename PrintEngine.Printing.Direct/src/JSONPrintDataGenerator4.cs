/*
 * Finishes each JSON print page by attaching post-print operations and writing the serialized page
 * into the job stream, using the page and layer state of its base generator. When xyCuts are
 * supported, each cut list in renderData.m_xYCuts is packed into bytes, LZ4-compressed, prefixed
 * with its uncompressed length and Base64-encoded. Cut handling then adds either a shear or a
 * cut-mark operation. The page's byte count is patched into the size slot at PageHeaderSizePos,
 * and the page state is cleared; job end writes nothing.
 */
using LZ4ps;
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Runtime.Serialization.Json;
using System.Text;
using PrintEngine.Common;

namespace PrintEngine.Printing.Direct
{
    /// <summary>
    /// JSON printdata generator for supporting xyCuts
    /// </summary>
    internal class JSONPrintDataGenerator4 : JSONPrintDataGenerator1
    {
        public override void PrintPageEnd(DirectRenderData renderData, DirectPrintPageData pageData)
        {
            EndJSONPrintPage(renderData);
        }

        public override void PrintJobEnd(DirectRenderData renderData)
        {
        }

        private void EndJSONPrintPage(DirectRenderData renderData)
        {
            // If no page was started, StartJSONPrintPage creates one so a page is still written;
            // otherwise the collected layers are attached to the existing page.
            if (JsonPrintPage == null)
            {
                StartJSONPrintPage(renderData);
            }
            else
            {
                JsonPrintPage.Pages.Layers = JsonLayers;
            }

            // HasFlag(XYCuts) needs both the Cut and Flag bits, which the default
            // SupportedPostProcessingOptions provides.
            if (renderData.m_xYCuts != null && this.SupportedPostProcessingOptions.HasFlag(PostProcessingOptions.XYCuts))
            {
                var xYCutsList = new List<string>();
                for (int i = 0; i < renderData.m_xYCuts.Count; i++)
                {
                    // Two bytes per value; a cut of 6 shorts gives 12 bytes.
                    byte[] xyCuts = new byte[renderData.m_xYCuts[i].Count * 2];
                    for (int j = 0; j < renderData.m_xYCuts[i].Count; j++)
                        Array.Copy(BitConverter.GetBytes(renderData.m_xYCuts[i][j]), 0, xyCuts, j * 2, 2);

                    var encodedResult = LZ4Codec.Encode32(xyCuts, 0, xyCuts.Length);
                    var compressedBuffer = new byte[encodedResult.Length + 4];
                    // The layout is a 4-byte uncompressed length followed by the LZ4 data; for the
                    // 12-byte example the prefix holds 12.
                    Array.Copy(BitConverter.GetBytes(xyCuts.Length), 0, compressedBuffer, 0, 4);
                    Array.Copy(encodedResult, 0, compressedBuffer, 4, encodedResult.Length);
                    var base64Value = Convert.ToBase64String(compressedBuffer);
                    xYCutsList.Add(base64Value);
                }

                // All cuts of the page go into one operation, passed as the fifth constructor
                // argument.
                JsonPrintPage.Pages.PostPrintOperations.Add(new PE.Printing.Direct.JsonPostPrintOperation(null, null, null, null, xYCutsList, null, null, null, null));
            }

            //Add cut and alignment operation when supportd
            if (this.SupportedPostProcessingOptions.HasFlag(PostProcessingOptions.Cut))
            {
                bool isCutRequired = false;

                // FeedAndCut shears after every page, while CutOnly shears only when the current
                // page is the job's last page; every other case draws cut marks.
                if (renderData.Options.EndOfJobCutOption == EndOfJobCutOption.FeedAndCut)
                    isCutRequired = true;
                else if (renderData.Options.EndOfJobCutOption == EndOfJobCutOption.CutOnly && renderData.currentPagePrinting == renderData.printJobPageCount)
                    isCutRequired = true;

                if (isCutRequired)
                {
                    JsonPrintPage.Pages.PostPrintOperations.Add(new PE.Printing.Direct.JsonPostPrintOperation("Shear", null, null, null, null, null, null, null, null));
                }
                else
                {
                    JsonPrintPage.Pages.PostPrintOperations.Add(new PE.Printing.Direct.JsonPostPrintOperation(null, null, null, "DrawCutMarks", null, null, null, null, null));
                }
            }
            var jsonString = JsonPrintPage.Serialize();
            renderData.PrintJobOutputStream.Write(jsonString, 0, jsonString.Length);
            // The length counts the bytes written after the 4-byte size slot at PageHeaderSizePos
            // and is written back into that slot.
            var jsonStringLength = renderData.PrintJobOutputStream.Position - PageHeaderSizePos - sizeof(int);
            StreamUtility.WriteLongAtPos(renderData.PrintJobOutputStream, jsonStringLength, PageHeaderSizePos);
            // With both cleared, the next EndJSONPrintPage starts a fresh page unless other code
            // sets them first.
            JsonPrintPage = null;
            JsonLayers = null;
        }

        /// <summary>
        /// The default is 3 (Cut | Flag), so both the xyCuts block and the cut operation are added;
        /// derived classes can override it.
        /// </summary>
        protected virtual PostProcessingOptions SupportedPostProcessingOptions => PostProcessingOptions.XYCuts;

        #region Public Enums

        /// <summary>
        /// PostProcessing options. Used to indidate post processing requirements for JSON.
        /// </summary>
        [Flags]
        public enum PostProcessingOptions
        {
            /// <summary>
            /// Cut
            /// </summary>
            Cut = 1,
            /// <summary>
            /// Flagging
            /// </summary>
            Flag = 1 << 1,
            /// <summary>
            /// Cut and Flag
            /// </summary>
            XYCuts = Cut | Flag,
            /// <summary>
            /// Wrap
            /// </summary>
            Wrap = 1 << 2,
        }
        #endregion
    }
}
