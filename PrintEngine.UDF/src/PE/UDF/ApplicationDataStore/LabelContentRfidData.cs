/*
 * Persists the RFID settings of the LabelContents in the shared static Design as one versioned
 * binary block keyed by each content's LabelNumber, and on load gives each content whose number
 * was stored its record back. SaveToStream gathers non-null RfidData from Regions, then
 * TemplateRegions. It writes the version and the count, then for each record the number followed
 * by eighteen fields in a fixed order. InitializeFromStream reads the records in that same order
 * into a dictionary before touching any content. Design must be set before loading, or the block
 * is left unread.
 */
using PrintEngine.UDF;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace PE.UDF.ApplicationDataStore
{
    /// <summary>
    /// Speichert die RFID-Daten pro LabelContent in der UDF-Datei.
    /// LabelNumber identifiziert den LabelContent.
    /// </summary>
    public class LabelContentRfidData : AppDataStoreWithDesign
    {
        /// <summary>
        /// Must equal what LabelContentRfidDataFactory.DataId returns; if it changes, stored blocks
        /// stop reaching this class on load.
        /// </summary>
        public static readonly Guid TypeId = new Guid("A4B1C2D3-E654-454D-8C6A-48E686FF3F57");

        /// <summary>
        /// A stored block that carries any other version is ignored on load.
        /// </summary>
        public const int AppDataSchemeVersion = 1;

        public LabelContentRfidData() : base(TypeId)
        {
        }

        protected override void SaveToStream(Stream stream, UdfSerializationContext context)
        {
            // Keyed by LabelNumber, so when two contents share a number, only the one visited last
            // ends up in the block.
            var map = new Dictionary<int, RFIDLabelDataDTO>();

            if (Design != null)
            {
                foreach (Region region in Design.Regions.Concat(Design.TemplateRegions))
                {
                    foreach (LabelContent content in region.LabelContents)
                    {
                        // Contents without RfidData are left out entirely, so a later load leaves
                        // them untouched.
                        if (content.RfidData != null)
                        {
                            map[content.LabelNumber] = content.RfidData;
                        }
                    }
                }
            }

            using (var memoryStream = new MemoryStream())
            {
                using (var writer = new UdfBinaryWriter(memoryStream))
                {
                    writer.Write(AppDataSchemeVersion);
                    writer.Write(map.Count);

                    foreach (var kvp in map)
                    {
                        writer.Write(kvp.Key);
                        var d = kvp.Value;
                        // Null strings are written as empty strings, so they load back as ""
                        // rather than null. The order of these 14 strings and 4 booleans must
                        // match the reads in InitializeFromStream field for field, or every later
                        // value shifts.
                        writer.Write(d.EpcData ?? string.Empty);
                        writer.Write(d.UserData ?? string.Empty);
                        writer.Write(d.AccessPassword ?? string.Empty);
                        writer.Write(d.AppliesToAllTagsAccessPW);
                        writer.Write(d.AppliesToAllTagsKillPW);
                        writer.Write(d.AppliesToAllTagsPrevPW);
                        writer.Write(d.DisableKillPassword);
                        writer.Write(d.KillPassword ?? string.Empty);
                        writer.Write(d.PreviousPassword ?? string.Empty);
                        writer.Write(d.EpcInputDataType ?? string.Empty);
                        writer.Write(d.UserInputDataType ?? string.Empty);
                        writer.Write(d.EPCLockType ?? string.Empty);
                        writer.Write(d.UserMemoryLockType ?? string.Empty);
                        writer.Write(d.ReservedMemoryLockType ?? string.Empty);
                        writer.Write(d.EpcSegments ?? string.Empty);
                        writer.Write(d.UserSegments ?? string.Empty);
                        writer.Write(d.EpcSourceType ?? string.Empty);
                        writer.Write(d.UserMemorySourceType ?? string.Empty);
                    }

                    // Without this rewind, CopyTo would start at the end of the buffer and copy
                    // nothing.
                    memoryStream.Seek(0, SeekOrigin.Begin);
                    memoryStream.CopyTo(stream);
                }
            }
        }

        protected override void InitializeFromStream(Stream stream, UdfSerializationContext context)
        {
            if (Design == null)
                return;

            using (var memoryStream = new MemoryStream())
            {
                // Copies the rest of the source into a private buffer that is read from position
                // 0.
                stream.CopyTo(memoryStream);
                memoryStream.Seek(0, SeekOrigin.Begin);

                using (var reader = new UdfBinaryReader(memoryStream))
                {
                    int version = reader.ReadInt32();
                    if (version != AppDataSchemeVersion)
                        return;

                    // A count of 0 reads no records and leaves every content as it was.
                    int count = reader.ReadInt32();
                    var labelNumberToRfid = new Dictionary<int, RFIDLabelDataDTO>();

                    for (int i = 0; i < count; i++)
                    {
                        int labelNumber = reader.ReadInt32();
                        // Object initializer assignments run in their written order, so each read
                        // lands in the field written at the same place.
                        var d = new RFIDLabelDataDTO
                        {
                            EpcData = reader.ReadString(),
                            UserData = reader.ReadString(),
                            AccessPassword = reader.ReadString(),
                            AppliesToAllTagsAccessPW = reader.ReadBoolean(),
                            AppliesToAllTagsKillPW = reader.ReadBoolean(),
                            AppliesToAllTagsPrevPW = reader.ReadBoolean(),
                            DisableKillPassword = reader.ReadBoolean(),
                            KillPassword = reader.ReadString(),
                            PreviousPassword = reader.ReadString(),
                            EpcInputDataType = reader.ReadString(),
                            UserInputDataType = reader.ReadString(),
                            EPCLockType = reader.ReadString(),
                            UserMemoryLockType = reader.ReadString(),
                            ReservedMemoryLockType = reader.ReadString(),
                            EpcSegments = reader.ReadString(),
                            UserSegments = reader.ReadString(),
                            EpcSourceType = reader.ReadString(),
                            UserMemorySourceType = reader.ReadString()
                        };
                        // Uses the indexer rather than Add, so a repeated number in the stream
                        // keeps the later record instead of throwing.
                        labelNumberToRfid[labelNumber] = d;
                    }

                    foreach (Region region in Design.Regions.Concat(Design.TemplateRegions))
                    {
                        foreach (LabelContent content in region.LabelContents)
                        {
                            RFIDLabelDataDTO rfid;
                            // Contents whose number is not in the block keep their current
                            // RfidData. When several contents share a number, they all receive the
                            // same record instance.
                            if (labelNumberToRfid.TryGetValue(content.LabelNumber, out rfid))
                            {
                                content.RfidData = rfid;
                            }
                        }
                    }
                }
            }
        }
    }
}
