using System;
using System.IO;
using System.Linq;

namespace PrintEngine.UDF.Version1
{
  internal class RegionStore : StoreBase
  {
    internal override void WriteToStream(Design design, UdfStoreSerializationContext fileContext)
    {
      StoreStream = new System.IO.MemoryStream();
      UdfBinaryWriter writer = new UdfBinaryWriter(StoreStream);

      //Store extra 4 bytes for Total Written Bytes 
      writer.Seek(4, System.IO.SeekOrigin.Begin);
      //Store the count of Regions contained in the store
      writer.Write(design.Regions.Count);
      writer.Write(design.TemplateRegions.Count);

      foreach (Region region in design.Regions)
      {
        using (MemoryStream subStreamMemoryStream = new MemoryStream())
        {
          using (UdfBinaryWriter subStreamWriter = new UdfBinaryWriter(subStreamMemoryStream))
          {
            region.Serialize(subStreamWriter, fileContext);

            // Each region is a length followed by its payload; regions carry no ID or index here.
            writer.Write((uint)subStreamWriter.BaseStream.Length);
            subStreamWriter.Seek(0, System.IO.SeekOrigin.Begin);
            writer.WriteRawData(subStreamWriter.BaseStream);
          }
        }

      }

      foreach (Region region in design.TemplateRegions)
      {
        using (MemoryStream subStreamMemoryStream = new MemoryStream())
        {
          using (UdfBinaryWriter subStreamWriter = new UdfBinaryWriter(subStreamMemoryStream))
          {
            region.Serialize(subStreamWriter, fileContext);

            writer.Write((uint)subStreamWriter.BaseStream.Length);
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
