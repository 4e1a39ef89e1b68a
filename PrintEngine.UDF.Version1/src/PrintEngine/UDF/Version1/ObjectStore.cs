using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace PrintEngine.UDF.Version1
{
  internal class ObjectStore : StoreBase
  {
    internal override void WriteToStream(Design design, UdfStoreSerializationContext fileContext)
    {
      StoreStream = new System.IO.MemoryStream();
      UdfBinaryWriter writer = new UdfBinaryWriter(StoreStream);

      //Store extra 4 bytes for Total Written Bytes 
      writer.Seek(4, System.IO.SeekOrigin.Begin);
      // Region header matches the other stores so the byte index refers to the same region.
      Dictionary<Guid, byte> IDsToIndices = new Dictionary<Guid, byte>();
      byte index = 0;
      IEnumerable<Region> allRegions = design.Regions.Concat(design.TemplateRegions);
      writer.Write(allRegions.Count());
      foreach (var region in allRegions)
       {
          writer.Write(region.ID);
          IDsToIndices.Add(region.ID, index);
          ++index;
       }
      foreach (var region in allRegions)
      {
        byte value = IDsToIndices[region.ID];
        //LabelContent
        foreach (var labelContent in region.LabelContents)
        {
          //core entities
          foreach (var entityId in labelContent.LabelEntities)
          {
            //db work memory stream
            using (MemoryStream subStreamMemoryStream = new MemoryStream())
            {
              using (UdfBinaryWriter subStreamWriter = new UdfBinaryWriter(subStreamMemoryStream))
              {
                {
                  //if the entity is being referenced for the first time then serialize the entity
                  if (fileContext.GetEntity(entityId.ID) == null)
                  {
                    entityId.Serialize(subStreamWriter, fileContext);
                  }

                  // Record layout: region index, label number, a constant true flag, type ID,
                  // entity ID, payload length, payload.
                  writer.Write(value);
                  writer.Write(labelContent.LabelNumber);
                  writer.Write((Boolean)true);
                  writer.Write(entityId.TypeId);
                  writer.Write(entityId.ID);
                  writer.Write((uint)subStreamWriter.BaseStream.Length);
                  //We are only considering MajorVersion for Block Version Naming right now.
                  //Once we reach 256 block versions this needs changing.
                    
                  subStreamWriter.Seek(0, System.IO.SeekOrigin.Begin);
                  writer.WriteRawData(subStreamWriter.BaseStream);
                }
              }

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
