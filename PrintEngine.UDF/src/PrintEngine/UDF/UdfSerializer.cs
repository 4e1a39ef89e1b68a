using System.IO;
using System.Collections.Generic;
using System.Linq;
using PE.UDF;
using PE.UDF.ApplicationDataStore;
using PrintEngine.Common;
using PrintEngine.Logging;
using PrintEngine.UDF.Obsolete;
using PrintEngine.UDF.Obsolete.DataStore;

namespace PrintEngine.UDF
{
    /// <summary>
    /// Provides functionality to save the PrintEngine structure to a binary format
    /// or to restore that structure back to the app.
    /// eg.: serialize -> print the label from another process -> deserialize -> continue edit
    /// </summary>
    public class UdfSerializer : IUdfSerializer
    {
        /// <summary>
        /// Written first by BinaryWriter as a length-prefixed string; GetHeaderData rejects streams
        /// without it.
        /// </summary>
        private const string MARKER_STRING = "brcudf2bin";

        public UdfSerializer()
        {
            //  register the application data loaders    
            ApplicationData.RegisterApplicationDataFactory(new LabelContentGraphicPicklistFactory());
            ApplicationData.RegisterApplicationDataFactory(new LabelContentRfidDataFactory());
        }

        /// <summary>
        /// Gets or sets the obsolete DataStore object that is used when a UDF is deserialized from
        /// an older version. The is executed if a project has built-in DataSchema. 
        /// 
        /// Because of IDLabel does not handle data importing the DataSchema elements are 
        /// listed as legacy data (DataStore) and cannot be deserialized (PlugIn structure)
        /// </summary>
        /// <value>
        /// The obsolete data store factory.
        /// </value>
        public static IDataStoreFactory ObsoleteDataStoreFactory { get; set; }

        /// <summary>
        /// Gets or sets the obsolete SubWizardStore object that is used when a UDF is deserialized from
        /// an older version. The is executed if a project has label content 110 elements
        /// built from the app data collection (1100id, 0DFF5448-3E22-4D8E-9269-D5D9A51F2C03)!
        /// 
        /// Because of IDLabel does not handle data importing the DataSchema elements are 
        /// listed as legacy data (DataStore) and cannot be deserialized (PlugIn structure)        
        /// </summary>
        /// <value>
        /// The obsolete sub wizard store.
        /// </value>
        public static ISubWizardStoreFactory ObsoleteSubWizardStoreFactory { get; set; }

        /// <summary>
        /// Gets or sets the data store legacy converter.
        /// </summary>
        /// <value>
        /// The data store legacy converter.
        /// </value>
        public static IDataStoreLegacyConverter DataStoreLegacyConverter { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether we have to write or retrieve the header in file 
        /// operations. It will be to true if we want to serialize and deserialize with a memory stream.
        /// </summary>
        /// <value><c>true</c> if [is not save or get header in operations]; otherwise, <c>false</c>.</value>
        public static bool IsNotSaveOrGetHeaderInOperations { get; set; }


        /// <summary>
        /// Returns a new design holding the structure read from the stream
        /// </summary>
        /// <param name="serializationStream">Source stream</param>
        /// <returns>Design aggregate serialized from the supplied stream</returns>
        public Design Deserialize(Stream serializationStream, out Dictionary<string, string> headerData)
        {
            // With the flag set, the stream is expected to begin directly at the file index, with
            // no marker or header.
            if (!UdfSerializer.IsNotSaveOrGetHeaderInOperations)
            {
                headerData = GetHeaderData(serializationStream);
            }
            else
            {
                headerData = new Dictionary<string, string>();
            }

            return DeserializeStores(serializationStream);
        }

        /// <summary>
        /// Reads the file index and the stores that follow the header, from the stream's current
        /// position. The version-1 reader (PrintEngine.UDF.Version1.UdfSerializer) reads its files,
        /// which hold the same stores behind another marker, through it too.
        /// </summary>
        public Design DeserializeStores(Stream serializationStream)
        {
            var reader = new UdfBinaryReader(serializationStream);
            var fileContext = new UdfSerializationContext();

            //  read the file structure header
            fileContext.FileIndex.ReadFromStream(serializationStream);
            // The current position, just after the file index, is passed as the base for the
            // stored offsets.
            fileContext.FileIndex.BuildFromStore((uint)serializationStream.Position);

            //  initialize and fill the design data structure
            var design = new Design();

            //  do the global design relationship (holds off from the region deserialization)
            fileContext.DesignStore.ReadFromStream(serializationStream);
            fileContext.DesignStore.BuildFromStore(fileContext, design);

            //  read the regions, but don't interpret them without the IEntityStore. Byte offsets
            //  will be stored in IEntityStore
            fileContext.RegionStore.ReadFromStream(serializationStream);

            //	read the label content element relationship table, but don't interpret it.
            fileContext.LabelStore.ReadFromStream(serializationStream);



            // DataStore structure from the previous versions
            Obsolete.GroupStore groupStore = null;
            // A zero offset in the file index means the legacy section is absent.
            if (fileContext.FileIndex.GroupStore != 0)
            {
                groupStore = new Obsolete.GroupStore();
                groupStore.ReadFromStream(serializationStream);
            }

            Obsolete.WiremarkStore wiremarkStore = null;
            if (fileContext.FileIndex.WiremarkStore != 0)
            {
                wiremarkStore = new Obsolete.WiremarkStore();
                wiremarkStore.ReadFromStream(serializationStream);
            }


            //	read the pagepropery binary blocks for each region
            fileContext.PagePropertiesStore.ReadFromStream(serializationStream);

            // Page properties are read before the optional legacy sub wizard store and the object
            // store, as the file order needs.
            StoreBase subWizardStore = null;
            if (fileContext.FileIndex.LabelInfoFor110BlockStore != 0)
            {
                // Legacy sections can only be read through a factory the host application must
                // supply.
                if (UdfSerializer.ObsoleteSubWizardStoreFactory == null)
                    throw new System.Exception("You must initialize the property ObsoleteSubWizardStoreFactory before deserializing a file with legacy data.");

                subWizardStore = ObsoleteSubWizardStoreFactory.Create();
                subWizardStore.ReadFromStream(serializationStream);
            }

            //	read the PrintEngine1D/2D entities
            fileContext.ObjectStore.ReadFromStream(serializationStream);


            //  read the data schema (used in getting started wizard by the IDLabel)
            StoreBase dataStore = null;
            if (fileContext.FileIndex.DataStore != 0)
            {
                if (UdfSerializer.ObsoleteDataStoreFactory == null)
                    throw new System.Exception("You must initialize the property ObsoleteDataStoreFactory before deserializing a file with legacy data.");

                dataStore = ObsoleteDataStoreFactory.Create();
                dataStore.ReadFromStream(serializationStream);
            }

            // The application data store only exists in schema 38 and later; UdfSchemaVersion is
            // expected to be set while the design store is built.
            if (fileContext.UdfSchemaVersion >= 38)
            {
                fileContext.AppDataStore.ReadFromStream(serializationStream);
                AppDataStoreWithDesign.Design = design;
            }

            //	build region relationship and with associated PrintEngine entities
            fileContext.RegionStore.BuildFromStore(fileContext, design);

            fileContext.LabelStore.BuildFromStore(fileContext, design);

            fileContext.ObjectStore.BuildFromStore(fileContext, design);

            if (fileContext.UdfSchemaVersion >= 38)
                fileContext.AppDataStore.BuildFromStore(fileContext, design);


            // Convert old entities
            if (groupStore != null)
            {
                groupStore.BuildFromStore(fileContext, design);

                foreach (var regionToGroup in groupStore.RegionToGroupMap)
                {
                    GroupHelper.ConvertGroups(regionToGroup.Value, regionToGroup.Key);
                }
            }

            if (wiremarkStore != null)
            {
                wiremarkStore.BuildFromStore(fileContext, design);

                foreach (var regionToWireMarkMap in wiremarkStore.RegionToWiremarkInfoMap)
                {
                    var region = regionToWireMarkMap.Key;
                    foreach (var wireMarkInfoCollection in regionToWireMarkMap.Value)
                    {
                        GroupHelper.ConvertWiremarkInfo(wireMarkInfoCollection.Value, region, wireMarkInfoCollection.Key);
                    }
                }
            }

            // Runs after the legacy conversions; it needs every region that the region store
            // created.
            fileContext.PagePropertiesStore.BuildFromStore(fileContext, design);

            //  IDLabel old wizard structure
            if (subWizardStore != null)
            {
                try
                {
                    subWizardStore.BuildFromStore(fileContext, design);
                }
                catch (System.NotSupportedException)
                {
                    ProxyLogger.Instance.Debug($"BuildFromStore() not supported from type = {subWizardStore.GetType()}");
                }
            }
            
            //  IDLabel old DataSchema handling
            if (dataStore != null)
            {
                dataStore.BuildFromStore(fileContext, design);

                //  convert the DataSchema deserialized from te file to a IDLabel internal structure
                UdfSerializer.DataStoreLegacyConverter.Convert(dataStore, design);
            }

            // Unresolved references mean the file is inconsistent, so loading fails rather than
            // return a partial design.
            if (!fileContext.AreAllCallbacksHandled)
                throw new InvalidFileFormatException();

            design.PostLoad();

            return design;
        }

        /// <summary>
        /// Writes the component entities to the stream
        /// </summary>
        /// <param name="serializationStream"></param>
        /// <param name="design"></param>
        /// <param name="headerData"></param>
        public void Serialize(Stream serializationStream, Design design, Dictionary<string, string> headerData)
        {
            // Set before the stores are written, so application data written below can reach this
            // design.
            AppDataStoreWithDesign.Design = design;
            
            if (!UdfSerializer.IsNotSaveOrGetHeaderInOperations)
            {
                var headerWriter = new UdfBinaryWriter(serializationStream);
                // The header is always written at offset 0, whatever the stream position was.
                headerWriter.Seek(0, SeekOrigin.Begin);
                headerWriter.Write(UdfSerializer.MARKER_STRING);

                //  write the module handling data to the header
                SaveHeader(headerWriter, headerData);
            }

            var fileContext = new UdfSerializationContext();

            // Each store first builds its own memory buffer; the file index is written last, when
            // all store sizes are known.
            fileContext.DesignStore.WriteToStream(design, fileContext);
            fileContext.RegionStore.WriteToStream(design, fileContext);
            fileContext.LabelStore.WriteToStream(design, fileContext);
            fileContext.ObjectStore.WriteToStream(design, fileContext);
            fileContext.PagePropertiesStore.WriteToStream(design, fileContext);
            
            fileContext.AppDataStore.WriteToStream(design, fileContext);

            // The current position, after the header, is the base the file index uses for its
            // offsets.
            fileContext.FileIndex.WriteToStream(serializationStream.Position, fileContext);

            // Copy order must match the read order in Deserialize: index, design, regions, labels,
            // page properties, objects, application data.
            var allStreams = new[]
            {
                fileContext.FileIndex.StoreStream,
                fileContext.DesignStore.StoreStream,
                fileContext.RegionStore.StoreStream,
                fileContext.LabelStore.StoreStream,
                fileContext.PagePropertiesStore.StoreStream,
                fileContext.ObjectStore.StoreStream,
                fileContext.AppDataStore.StoreStream
            };

            foreach (var stream in allStreams)
            {
                stream.Seek(0, SeekOrigin.Begin);
                stream.CopyTo(serializationStream);
            }
        }

        /// <summary>
        /// Only partially deserializes the file - just the design store is executed
        /// The aim for that is to display the label content in the load dialog
        /// Created: 17.02.2010.
        /// </summary>
        /// <param name="serializationStream">The udf container stream.</param>
        /// <returns></returns>
        public Design GetDesignTumbnail(Stream serializationStream)
        {
            serializationStream.Seek(0, SeekOrigin.Begin);
            var headerData = GetHeaderData(serializationStream);
            var reader = new UdfBinaryReader(serializationStream);
            var fileContext = new UdfSerializationContext();

            //  read the file structure header
            fileContext.FileIndex.ReadFromStream(serializationStream);
            fileContext.FileIndex.BuildFromStore((uint)serializationStream.Position);

            // Jumps straight to the design store through its offset in the index, skipping all
            // other sections.
            serializationStream.Position = fileContext.FileIndex.DesignStore;
            //  initialize and fill the design data structure
            fileContext.DesignStore.ReadFromStream(serializationStream);
            var design = new Design();
            fileContext.DesignStore.BuildFromStore(fileContext, design);

            //  return the shallow design structure to the caller
            return design;
        }

        private void SaveHeader(BinaryWriter writer, Dictionary<string, string> headerData)
        {
            if (headerData == null)
            {
                // A null header is written as a count of 0, which reads back as an empty
                // dictionary.
                writer.Write(0);
            }
            else
            {
                writer.Write(headerData.Count);
                foreach (var item in headerData)
                {
                    writer.Write(item.Key);
                    // Null values are written as empty strings, because BinaryWriter.Write(string)
                    // throws on null.
                    if (!string.IsNullOrEmpty(item.Value))
                        writer.Write(item.Value);
                    else
                        writer.Write(string.Empty);
                }
            }
        }

        public Dictionary<string, string> GetHeaderData(Stream serializationStream)
        {
            //  positioning at the beginning of the stream
            //  inorder to keep the seriallization cals side effect free
            serializationStream.Seek(0, SeekOrigin.Begin);

            var reader = new BinaryReader(serializationStream);
            var check = reader.ReadString();
            if (string.CompareOrdinal(check, UdfSerializer.MARKER_STRING) != 0)
            {
                throw new InvalidFileFormatException();
            }

            Dictionary<string, string> headerData = new Dictionary<string, string>();

            //  read header count
            var count = reader.ReadInt32();
            // Zero or a negative count gives an empty header.
            if (count > 0)
            {
                for (int i = 0; i < count; i++)
                {
                    var key = reader.ReadString();
                    var value = reader.ReadString();
                    // Duplicate keys throw from Dictionary.Add.
                    headerData.Add(key, value);
                }
            }

            return headerData;
        }

        public int GetFileUDFSchemaVersion(Stream source)
        {
            Dictionary<string, string> headerData = GetHeaderData(source);

            var fileContext = new UdfSerializationContext();

            //  read the file structure header
            fileContext.FileIndex.ReadFromStream(source);
            fileContext.FileIndex.BuildFromStore((uint)source.Position);

            //  initialize and fill the design data structure
            fileContext.DesignStore.ReadFromStream(source);

            var designReader = new UdfBinaryReader(fileContext.DesignStore.StoreStream);
            // Skip the 4-byte store length; the schema version is the first value of the design
            // store.
            fileContext.DesignStore.StoreStream.Seek(4, System.IO.SeekOrigin.Begin);
            var schemaVersion = designReader.ReadInt32();

            return schemaVersion; 
        }

        /// <summary>
        /// Rewrites only the header. GetHeaderData leaves the source positioned after the header,
        /// so the remaining body is copied unchanged.
        /// </summary>
        public Stream UpdateHeaderData(Stream source, Dictionary<string, string> updateItems)
        {            
            Dictionary<string, string> headerData = GetHeaderData(source);

            foreach (var item in updateItems)
            {
                if (headerData.ContainsKey(item.Key))
                {
                    headerData[item.Key] = item.Value;
                }
                else
                {
                    headerData.Add(item.Key, item.Value);
                }
            }

            var destination = new MemoryStream();

            var headerWriter = new UdfBinaryWriter(destination);
            headerWriter.Seek(0, SeekOrigin.Begin);
            headerWriter.Write(UdfSerializer.MARKER_STRING);

            //  write the module handling data to the header
            SaveHeader(headerWriter, headerData);

            source.CopyTo(destination);
            // The returned stream is positioned at its end; callers must rewind it before reading.
            return destination;
        }
    }
}
