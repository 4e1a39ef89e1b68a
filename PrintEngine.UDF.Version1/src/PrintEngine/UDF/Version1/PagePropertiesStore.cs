using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace PrintEngine.UDF.Version1
{
  internal class PagePropertiesStore : StoreBase
  {
    internal override void WriteToStream(Design design, UdfStoreSerializationContext fileContext)
    {
      StoreStream = new System.IO.MemoryStream();
      UdfBinaryWriter writer = new UdfBinaryWriter(StoreStream);

      //Store extra 4 bytes for Total Written Bytes 
      writer.Seek(4, System.IO.SeekOrigin.Begin);
      // One record per region, keyed by the full region ID, so every region always has page
      // properties written.
      IEnumerable<Region> allRegions = design.Regions.Concat(design.TemplateRegions);
      foreach (var region in allRegions)
      {
        using (MemoryStream subStreamMemoryStream = new MemoryStream())
        {
          using (UdfBinaryWriter subStreamWriter = new UdfBinaryWriter(subStreamMemoryStream))
          {
            region.PageProperties.Serialize(subStreamWriter, fileContext);

            writer.Write(region.ID);
            writer.Write((uint)subStreamWriter.BaseStream.Length);
            //We are only considering MajorVersion for Block Version Naming right now.
            //Once we reach 256 block versions this needs changing.

            subStreamWriter.Seek(0, System.IO.SeekOrigin.Begin);
            writer.WriteRawData(subStreamWriter.BaseStream);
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
