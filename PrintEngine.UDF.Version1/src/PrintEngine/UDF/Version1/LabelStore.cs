using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace PrintEngine.UDF.Version1
{
  internal class LabelStore : StoreBase
  {
    internal override void WriteToStream (Design design, UdfStoreSerializationContext fileContext)
    {
      StoreStream = new System.IO.MemoryStream();
      UdfBinaryWriter writer = new UdfBinaryWriter(StoreStream);

      //Store extra 4 bytes for Total Written Bytes 
      writer.Seek(4, System.IO.SeekOrigin.Begin);
      // The region header here also carries each region's last printable label number and
      // trailing-content flag after its ID.
      Dictionary<Guid, byte> IDsToIndices = new Dictionary<Guid, byte>();
      byte index = 0;
      IEnumerable<Region> allRegions = design.Regions.Concat(design.TemplateRegions);
      writer.Write(allRegions.Count());
      foreach (var region in allRegions)
       {
          writer.Write(region.ID);
          IDsToIndices.Add(region.ID, index);
          ++index;
        writer.Write(region.LabelContents.LastPrintableLabelNbr);
        writer.Write(region.LabelContents.PreserveTrailingContent);
      }

      foreach (var region in allRegions)
      {
        byte value = IDsToIndices[region.ID];

        foreach (var labelContent in region.LabelContents)
        {
          using (MemoryStream subStreamMemoryStream = new MemoryStream())
          {
            using (UdfBinaryWriter subStreamWriter = new UdfBinaryWriter(subStreamMemoryStream))
            {
              labelContent.Serialize(subStreamWriter, fileContext);

              // Each label record is region index, payload length, then the serialized label
              // content.
              writer.Write(value);
              writer.Write((uint)subStreamWriter.BaseStream.Length);
              //We are only considering MajorVersion for Block Version Naming right now.
              //Once we reach 256 block versions this needs changing.

              subStreamWriter.Seek(0, System.IO.SeekOrigin.Begin);
              writer.WriteRawData(subStreamWriter.BaseStream);
            }
          }
        }
      }
      //get total bytes written
      //that we can return
      uint totalBytesWritten = (uint)writer.BaseStream.Length;
      //Seek to begging of memory array and write the Total Bytes Written.
      writer.BaseStream.Seek(0, System.IO.SeekOrigin.Begin);
      writer.Write(totalBytesWritten);
    }
  }

}
