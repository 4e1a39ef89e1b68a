using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PrintEngine.UDF.Obsolete;

namespace PrintEngine.UDF.Version1
{
  internal class StoreBase
  {
    /// <summary>
    /// Gets the Stream Object containing the Serialized Data.
    /// </summary>
    /// <value>The store stream.</value>
    public Stream StoreStream { get; protected set; }

    /// <summary>
    /// Initializes from stream. Initializes all member from stream data.
    /// </summary>
    /// <param name="s">The Stream.</param>
    internal void ReadFromStream(Stream s)
    {
      // The copy keeps the leading length word, so StoreStream has the same layout the writers
      // produce.
      StoreStream = new MemoryStream();
      UdfBinaryWriter writer = new UdfBinaryWriter(StoreStream);
      
      UdfBinaryReader reader = new UdfBinaryReader(s);
      uint totalLength = reader.ReadUInt32();
      writer.Write(totalLength);
      // The length counts its own 4 bytes; 4 or less means an empty block.
      if (totalLength <= 4)
      {
        //there is nothing to read
        return;
      }

      //Copy totalLength - 4 bytes to the stream
      uint bytesRemaining = totalLength - 4;
      // Copies in chunks of at most 81920 bytes. Example: a length of 100004 leaves 100000 bytes,
      // read as 81920 then 18080.
      byte[] buff = new byte[(int)Math.Min(bytesRemaining, 81920u)];
      while (bytesRemaining != 0)
      {
        int bytesToRead = (int)Math.Min(bytesRemaining, (uint)buff.Length);
        int bytesRead = reader.BaseStream.Read(buff, 0, bytesToRead);
        if (bytesRead <= 0)
        {
          // A source shorter than its declared length throws instead of looping forever.
          throw new EndOfStreamException();
        }
        writer.BaseStream.Write(buff, 0, bytesRead);
        bytesRemaining -= (uint)bytesRead;
      }
    }

    /// <summary>
    /// Stores that cannot be loaded inherit this and throw.
    /// </summary>
    internal virtual void BuildFromStore(UdfStoreSerializationContext fileContext, Design design)
    {
      throw new NotSupportedException();
    }
    /// <summary>
    /// Creates Serialized Data from Class Members and Holds it in StoreStream
    /// </summary>
    /// <remarks> Throws exception if Class Members are not set. </remarks>
    /// <param name="design">The definition.</param>
    internal virtual void WriteToStream(Design design, UdfStoreSerializationContext fileContext)
    {
      throw new NotSupportedException();
    }
  }

  /********************* WiremarkStore ************************/
  internal class WiremarkStore : StoreBase
  {
    internal override void WriteToStream(Design design, UdfStoreSerializationContext fileContext)
    {
      StoreStream = new System.IO.MemoryStream();
      UdfBinaryWriter writer = new UdfBinaryWriter(StoreStream);

      //Store extra 4 bytes for Total Written Bytes 
      writer.Seek(4, System.IO.SeekOrigin.Begin);
      // Region header matches the other stores; records follow per label content.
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

        foreach (LabelContent labelContent in region.LabelContents)
        {
          foreach (WiremarkInfo wiremarkInfo in labelContent.WiremarkInfoCollection)
          {
            using (MemoryStream subStreamMemoryStream = new MemoryStream())
            {
              using (UdfBinaryWriter subStreamWriter = new UdfBinaryWriter(subStreamMemoryStream))
              {
                wiremarkInfo.Serialize(subStreamWriter, fileContext);

                // Record layout: region index, label number, payload length, payload.
                writer.Write(value);
                writer.Write(labelContent.LabelNumber);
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

      //get total bytes written
      //that we can return
      uint totalBytesWritten = (uint) writer.BaseStream.Length;
      //Seek to begging of memory array and write the Total Bytes Written.
      writer.BaseStream.Seek(0, System.IO.SeekOrigin.Begin);
      writer.Write(totalBytesWritten);
    }
  }
}
