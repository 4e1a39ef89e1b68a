/*
 * Serializes the design's application-data entries into a length-prefixed in-memory store and
 * rebuilds them from one. Before writing, it makes sure the picklist and RFID entries exist. Each
 * entry is then written as its ID followed by its own serialized body, and the total stream length
 * is put back into the first four bytes. Reading uses that length as the end position and reads
 * ID-plus-body records until the stream reaches it, creating each entry from its ID before it
 * deserializes itself.
 */
using System;
using System.IO;

namespace PrintEngine.UDF
{
    internal class AppDataStore : StoreBase
    {

        public override void WriteToStream(Design design, UdfSerializationContext fileContext)
        {
            if (design == null)
                return;

            // Runs before the stream is created, so the two built-in entries are written even when
            // the design lacked them.
            InstantiateInternalAppDataStores(design);

            // Create a new memory stream and use the binary writer to write the design
            StoreStream = new MemoryStream();
            UdfBinaryWriter writer = new UdfBinaryWriter(StoreStream);
            // Leaves four bytes free at the start for the length, which is filled in after all
            // entries are written.
            writer.Seek(4, SeekOrigin.Begin);          
            
            foreach (var appData in design.AppData.Values)
            {  
                writer.Write(appData.ID);
                appData.Serialize(writer, fileContext);
            }

            // Once any entry is written, this length includes the four-byte prefix, so the reader
            // can compare it directly with absolute stream positions.
            uint length = (uint)writer.BaseStream.Length;
            writer.BaseStream.Seek(0, SeekOrigin.Begin);
            writer.Write(length);
        }

        public override void BuildFromStore(UdfSerializationContext context, Design design)
        {
            if (design == null)
                return;


            UdfBinaryReader reader = new UdfBinaryReader(StoreStream);
            StoreStream.Seek(0, SeekOrigin.Begin);

            // Size
            uint labelStoreLength = reader.ReadUInt32();

            // Application data
            while (reader.BaseStream.Position < labelStoreLength)
            {
                // Each record starts with the entry's ID, which both picks the concrete type to
                // create and becomes the entry's key in design.AppData.
                Guid storeId = reader.ReadGuid();
                ApplicationData appData = ApplicationData.CreateInstance(storeId);
                appData.Deserialize(reader, context);
                design.AppData.Add(storeId, appData);
            }
        }

        private static void InstantiateInternalAppDataStores(Design design)
        {
            if (design == null)
                return;

            ApplicationData previousPersistedValue;

            // An absent key leaves the out variable null, which triggers creating a default entry
            // from the factory.
            design.AppData.TryGetValue(PE.UDF.ApplicationDataStore.LabelContentGraphicPicklistData.TypeId, out previousPersistedValue);
            if (previousPersistedValue == null)
            {
                PE.UDF.ApplicationDataStore.LabelContentGraphicPicklistFactory factory = new PE.UDF.ApplicationDataStore.LabelContentGraphicPicklistFactory();
                previousPersistedValue = factory.Create();
                design.AppData.Add(PE.UDF.ApplicationDataStore.LabelContentGraphicPicklistData.TypeId, previousPersistedValue);
            }

            // The same variable is reused, and TryGetValue overwrites it, so the picklist check's
            // result does not carry over to this one.
            design.AppData.TryGetValue(PE.UDF.ApplicationDataStore.LabelContentRfidData.TypeId, out previousPersistedValue);
            if (previousPersistedValue == null)
            {
                PE.UDF.ApplicationDataStore.LabelContentRfidDataFactory factory = new PE.UDF.ApplicationDataStore.LabelContentRfidDataFactory();
                previousPersistedValue = factory.Create();
                design.AppData.Add(PE.UDF.ApplicationDataStore.LabelContentRfidData.TypeId, previousPersistedValue);
            }
        }
    }
}
