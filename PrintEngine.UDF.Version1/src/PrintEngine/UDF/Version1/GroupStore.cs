using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PrintEngine.UDF.Obsolete;

namespace PrintEngine.UDF.Version1
{
  internal class GroupStore : StoreBase
  {
    internal override void WriteToStream(Design design, UdfStoreSerializationContext fileContext)
    {
      StoreStream = new System.IO.MemoryStream();
      UdfBinaryWriter writer = new UdfBinaryWriter(StoreStream);

      //Store extra 4 bytes for Total Written Bytes 
      writer.Seek(4, System.IO.SeekOrigin.Begin);
      Dictionary<Guid, byte> IDsToIndices = new Dictionary<Guid, byte>();
      byte index = 0;
      // Same region order as the other stores: regular regions then templates, indexed from 0 in a
      // byte.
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

        foreach (Group group in region.Groups)
        {
          using (MemoryStream subStreamMemoryStream = new MemoryStream())
          {
            using (UdfBinaryWriter subStreamWriter = new UdfBinaryWriter(subStreamMemoryStream))
            {
              //remove all the objects that are not 
              //part of region is about to go down the drain.
              foreach (var objectInGroup in group.ToList<EntityBase>())
              {
                if (!region.LabelEntities.Contains(objectInGroup))
                  group.Remove(objectInGroup); 
              }
              
              group.Serialize(subStreamWriter, fileContext);

              subStreamWriter.Seek(0, System.IO.SeekOrigin.Begin);
              // Each group record is region index, payload length, then payload.
              writer.Write(value);
              writer.Write((uint)subStreamWriter.BaseStream.Length);
              //We are only considering MajorVersion for Block Version Naming right now.
              //Once we reach 256 block versions this needs changing.
                              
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
