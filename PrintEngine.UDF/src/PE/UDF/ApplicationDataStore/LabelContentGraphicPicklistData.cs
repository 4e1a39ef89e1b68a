/*
 * Persists the graphic picklist entries of the LabelContents in the shared static Design as one
 * versioned binary block, and on load hands each stored entry back to every LabelContent.
 * SaveToStream walks Regions then TemplateRegions and merges all contents' picklists by key into
 * one map. It then writes the version, the count, and for each entry its key, byte length, bytes
 * and flag; InitializeFromStream reads that layout in the same order. Design must be set before
 * ApplicationData.Serialize or Deserialize reaches these methods: with no Design, a save writes
 * only the version and a count of 0, and a load reads nothing.
 */
using PrintEngine.UDF;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace PE.UDF.ApplicationDataStore
{
    /// <summary>
    /// Speichert die Graphik-Picklist pro LabelContent in der UDF-Datei.
    /// Beim Speichern werden alle Picklist-Einträge aus dem Design gesammelt und geschrieben;
    /// beim Laden werden sie wieder in die LabelContents eingetragen.
    /// </summary>
    public class LabelContentGraphicPicklistData : AppDataStoreWithDesign
    {
        /// <summary>
        /// Key under which LabelContentGraphicPicklistFactory is found; if it changes, stored
        /// blocks are no longer routed to this class and fall back to plain ApplicationData on
        /// load.
        /// </summary>
        public static readonly Guid TypeId = new Guid("CCC95DB7-E654-454D-8C6A-48E686FF3F57");

        /// <summary>
        /// Written first in the block; a load that reads any other value skips the whole block.
        /// </summary>
        public const int AppDataSchemeVersion = 1;

        public LabelContentGraphicPicklistData() : base(TypeId)
        {
        }

        protected override void SaveToStream(Stream stream, UdfSerializationContext context)
        {
            // Keyed by picklist key across all contents: if two contents hold the same key, the
            // one visited last wins, and template regions are visited after regions.
            var map = new Dictionary<string, GraphicPicklistEntry>();

            if (Design != null)
            {
                foreach (Region region in Design.Regions.Concat(Design.TemplateRegions))
                {
                    foreach (LabelContent content in region.LabelContents)
                    {
                        foreach (var kvp in content.GraphicPicklists)
                        {
                            map[kvp.Key] = kvp.Value;
                        }
                    }
                }
            }

            using (var memoryStream = new MemoryStream())
            {
                using (var binaryWriter = new UdfBinaryWriter(memoryStream))
                {
                    binaryWriter.Write(AppDataSchemeVersion);
                    binaryWriter.Write(map.Count);

                    foreach (var kvp in map)
                    {
                        binaryWriter.Write(kvp.Key);
                        // A null ImageBytes is written as length 0 with no bytes following, so it
                        // loads back as an empty array, not null. Example: a 3-byte image is
                        // written as Int32 3 followed by the 3 bytes.
                        var bytes = kvp.Value.ImageBytes ?? new byte[0];
                        binaryWriter.Write(bytes.Length);
                        if (bytes.Length > 0)
                            binaryWriter.Write(bytes);
                        binaryWriter.Write(kvp.Value.IsSyranexSvg);
                    }

                    // Rewinding is needed because CopyTo starts at the current position, which
                    // after writing is the end. The copy leaves the target positioned after the
                    // block, and ApplicationData.Serialize cuts its buffer at that position.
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
                // Buffers the remainder of the source so the reader works on its own copy,
                // starting at 0.
                stream.CopyTo(memoryStream);
                memoryStream.Seek(0, SeekOrigin.Begin);

                using (var binaryReader = new UdfBinaryReader(memoryStream))
                {
                    int version = binaryReader.ReadInt32();
                    // On a version mismatch nothing is applied, and contents keep whatever entries
                    // they already had.
                    if (version != AppDataSchemeVersion)
                        return;

                    int count = binaryReader.ReadInt32();
                    for (int i = 0; i < count; i++)
                    {
                        string key = binaryReader.ReadString();
                        int byteLength = binaryReader.ReadInt32();
                        // Reads must follow the write order exactly: key, then length, then bytes
                        // only when the length is above 0, then the flag.
                        byte[] imageBytes = byteLength > 0 ? binaryReader.ReadBytes(byteLength) : new byte[0];
                        bool isSyranexSvg = binaryReader.ReadBoolean();

                        var entry = new GraphicPicklistEntry
                        {
                            ImageBytes = imageBytes,
                            IsSyranexSvg = isSyranexSvg
                        };

                        // Every stored entry goes to every LabelContent, and the same entry
                        // instance is passed to each; keys are not matched to the content that
                        // saved them.
                        foreach (Region region in Design.Regions.Concat(Design.TemplateRegions))
                        {
                            foreach (LabelContent content in region.LabelContents)
                            {
                                content.SetGraphicPicklistEntry(key, entry);
                            }
                        }
                    }
                }
            }
        }
    }
}
