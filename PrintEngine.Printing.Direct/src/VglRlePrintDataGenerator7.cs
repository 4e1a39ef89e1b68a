/*
 * Adds to the VglRlePrintDataGenerator4 command stream a static step that repackages a finished
 * job. It reads the whole output stream into memory, then returns a new MemoryStream holding a
 * small header with the document name, a JSON job description and two lengths, followed by the
 * original bytes unchanged. No instance state is used.
 */
using System.Text;

namespace PrintEngine.Printing.Direct
{
    using System.IO;
    using System;

    public class VglRlePrintDataGenerator7 : VglRlePrintDataGenerator4
    {
        public static Stream AddVGLFile(DirectRenderData renderData)
        {
            // The whole original stream is copied into memory, so it must be seekable and report
            // its Length.
            Stream originalVGlFileStream = renderData.PrintJobOutputStream;
            MemoryStream newVGLFileStream = new MemoryStream();
            byte[] originalVglFileBuffer = new byte[originalVGlFileStream.Length];
            originalVGlFileStream.Seek(0, SeekOrigin.Begin);
            originalVGlFileStream.Read(originalVglFileBuffer, 0, originalVglFileBuffer.Length);

            // The part name is cut to its first three hyphen-separated parts and written back into
            // renderData, so later readers see the shortened name: "A-B-C-D" becomes "A-B-C".
            string[] pnParts = renderData.substrateTapePartName.Split('-');
            if (pnParts.Length > 3)// B33-375-427-VELMENIX will 3 hyphens give error
            {
                renderData.substrateTapePartName = pnParts[0] + "-" + pnParts[1] + "-" + pnParts[2];
            }

            // NumberOfPages uses integer division, so LabelCopies must be nonzero; 7 pages with 2
            // copies gives 3.
            string JsonString =
                $"{{\"SubstratePart\":\"{renderData.substrateTapePartName}\",\"JobType\":\"{renderData.Options.PrintJobType}\",\"JobSource\":\"{"VELMENIX"}\",\"NumberOfPages\":{(renderData.printJobPageCount) / (renderData.Options.LabelCopies)}}}";
            string uniqueID = renderData.Options.DocumentName;

            //Prepare the header
            newVGLFileStream.Seek(0, SeekOrigin.Begin);
            // Header layout: "cV", the ASCII document name, a zero byte, the JSON length and the
            // original length as 4-byte BitConverter integers, the JSON text, then the original
            // job bytes.
            byte[] bytesVG = Encoding.ASCII.GetBytes("cV"); // write "cV" to vgl file header
            // Leaves the original stream rewound to its start after the read above.
            originalVGlFileStream.Seek(0, SeekOrigin.Begin);

            newVGLFileStream.Write(bytesVG, 0, 2);

            //Write the Job Name Unique ID into the new stream
            Char[] UniqueIDStr = new Char[uniqueID.Length];
            uniqueID.ToCharArray().CopyTo(UniqueIDStr, 0);
            byte[] bytesUID = Encoding.ASCII.GetBytes(UniqueIDStr);
            newVGLFileStream.Write(bytesUID, 0, bytesUID.Length);
            // write terminating zero
            newVGLFileStream.WriteByte(0);
            // write JsonString length
            byte[] bytesJsonStrLen = BitConverter.GetBytes(Convert.ToInt32(JsonString.Length));
            // ASCII encoding gives one byte per character, so this character count equals the byte
            // length of the JSON written below.
            newVGLFileStream.Write(bytesJsonStrLen, 0, 4);
            // write Total print Page length
            byte[] bytesJobPgLen = BitConverter.GetBytes(Convert.ToUInt32(originalVglFileBuffer.Length));
            newVGLFileStream.Write(bytesJobPgLen, 0, 4);
            // write json string to newVGLFile
            byte[] bytesJson = Encoding.ASCII.GetBytes(JsonString);
            newVGLFileStream.Write(bytesJson, 0, bytesJson.Length);
            // write the rest of vgl content 
            newVGLFileStream.Write(originalVglFileBuffer, 0, originalVglFileBuffer.Length);
            // The returned stream is positioned at its end, so a reader must seek to 0 first.
            return newVGLFileStream;
        }
    }
}
