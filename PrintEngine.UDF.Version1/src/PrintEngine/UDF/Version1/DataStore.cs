/*
 * Serializes the databound tables of every region and template region into an in-memory store. The
 * layout is a total length, a table of region IDs, then one record per table. Each record holds
 * the region's byte index, the table's byte length and its serialized bytes. The length slot is
 * skipped first and filled in last, once the size is known.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PrintEngine.UDF.LinkedData;
using PrintEngine.UDF.Version1.LinkedData;

namespace PrintEngine.UDF.Version1
{
  internal class DataStore : StoreBase
  {
    internal override void BuildFromStore(UdfStoreSerializationContext fileContext, Design design)
    {
      UdfBinaryReader reader = new UdfBinaryReader(StoreStream);
      StoreStream.Seek(0, System.IO.SeekOrigin.Begin);
      uint storeLength = reader.ReadUInt32();
    }

    internal override void WriteToStream(Design design, UdfStoreSerializationContext fileContext)
    {
      StoreStream = new System.IO.MemoryStream();
      UdfBinaryWriter writer = new UdfBinaryWriter(StoreStream);

      //Store extra 4 bytes for Total Written Bytes 
      writer.Seek(4, System.IO.SeekOrigin.Begin);
      // Maps each region ID to its position in the ID table, so each record can name its region
      // with one byte instead of the full ID. Add throws if two regions share an ID.
      Dictionary<Guid, byte> IDsToIndices = new Dictionary<Guid, byte>();
      byte index = 0;
      // A lazy sequence enumerated three times below. The ID table and the record loop walk it in
      // the same order, so the indices line up.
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

        foreach (DataboundTable table in region.DataboundTables)
        {
          // Each table is serialized into its own stream first, so its length is known before the
          // record header is written.
          using (MemoryStream subStreamMemoryStream = new MemoryStream())
          {
            using (UdfBinaryWriter subStreamWriter = new UdfBinaryWriter(subStreamMemoryStream))
            {
              table.Serialize(subStreamWriter, fileContext);

              writer.Write(value);
              writer.Write((uint)subStreamWriter.BaseStream.Length);

              // Writing left the sub-stream's position at its end, so it is rewound before being
              // handed to WriteRawData.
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
      // The stored length counts the 4-byte slot itself. For example, a 100-byte body gives 104,
      // which StoreBase.ReadFromStream relies on when it copies length minus 4 bytes.
      writer.Write(totalBytesWritten);
    }
  }
}
