/*
 * Holds a parts database in memory as observable collections of tape colors, ribbon colors,
 * printer types, label families and label parts, and answers lookups over them. Data comes either
 * from XML, where an optional override file replaces parts by name, or from a binary cache.
 * LoadOptimizedPartsDb checks the .bin file against the source XML's size and timestamps and
 * rebuilds it through GenerateOptimizedPartsDb when it is stale. ReadOptimizedPartsDbRecords must
 * read the sections in exactly the order WriteOptimizedPartsDbRecords writes them. Every load path
 * starts with ClearData, several lookups keep their last hit in fields that later calls reuse,
 * SaveAs writes the collections back as XML, and Clone copies them into a new instance.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml;
using System.Windows.Media;
using PrintEngine.Common;
using System.Linq;
using System.Text;
using System.Globalization;
using System.Runtime.InteropServices;
using PrintEngine.Common.Framework;
using CM = PrintEngine.Common.Framework.Constants;
using PrintEngine.Logging;

namespace PrintEngine.LabelPartsDB
{
    [System.CLSCompliant(false)]
    public partial class PartsDatabase : ICloneable
    {
        /// <summary>
        /// Written into every binary cache right after the header and read back by
        /// ReadOptimizedPartsDbRecords, which does not check its value.
        /// </summary>
        public const string RecordId = "PD-1";
        /// <summary>
        /// Must match the first string of a binary cache exactly, or IsOptimizedPartsDbValid
        /// rejects the file; changing it makes every existing cache invalid.
        /// </summary>
        private const string OptimizedPartsDbSignature = "Syranex-PartsDb-Optimized-01.01-" + "================================";
        /// <summary>
        /// Fixed-width pattern, so each formatted timestamp is always 23 characters;
        /// UpdateOptimizedPartsDbHeaderDates relies on this to overwrite dates in place.
        /// Millisecond precision means almost any rewrite of the source file fails the date check.
        /// </summary>
        private const string OptimizedPartsDbHeaderDatimeTimeFormat = "yyyy-MM-dd HH:mm:ss.fff";

        #region members

        /// <summary>
        /// Parts use the extended collection type; Clone copies it through its own overload, which
        /// deep-clones each part instead of sharing it.
        /// </summary>
        private ObservableCollectionEx<LabelPartInfo> m_parts = new ObservableCollectionEx<LabelPartInfo>();
        private ObservableCollection<PrinterTypeInfo> m_printerTypes = new ObservableCollection<PrinterTypeInfo>();
        private ObservableCollection<LabelFamilyInfo> m_families = new ObservableCollection<LabelFamilyInfo>();
        private ObservableCollection<TapeColor> m_tapeColors = new ObservableCollection<TapeColor>();
        private ObservableCollection<RibbonColor> m_ribbonColors = new ObservableCollection<RibbonColor>();

        /// <summary>
        /// Parts parsed from the override file. LoadParts fills this list only while it is empty
        /// and then reuses it on later loads; ClearData does not empty it, so the first override
        /// file read stays in effect for this instance.
        /// </summary>
        private System.Collections.Generic.List<LabelPartInfo> m_overrideLabelParts = new System.Collections.Generic.List<LabelPartInfo>();

        /// <summary>
        /// Last-hit cache shared by both Y-number lookups: the Y number of the last hit and the
        /// part it produced.
        /// </summary>
        private string _LastYNumber = null;
        private LabelPartInfo _LastLabelPartInfo = null;
        /// <summary>
        /// Cache for GetLabelPartById. _LastById starts as Guid.Empty, so until the first hit, a
        /// lookup of Guid.Empty returns the null stored here without searching.
        /// </summary>
        private LabelPartInfo _LastLabelPartInfoById = null;
        private Guid _LastById = Guid.Empty;
        #endregion

        #region methods

        /// <summary>
        /// C runtime memcmp, used to compare two whole file images; it returns 0 only when all
        /// count bytes are equal.
        /// </summary>
        [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int memcmp(byte[] b1, byte[] b2, UIntPtr count);

        /// <summary>
        /// Returns true only when both files exist and have the same length and the same bytes; two
        /// empty files count as identical without being read. Both files are read fully into memory
        /// before the comparison.
        /// </summary>
        private bool FilesAreIdentical(string filePath1, string filePath2)
        {
            if (!File.Exists(filePath1))
            {
                return false;
            }

            if (!File.Exists(filePath2))
            {
                return false;
            }

            FileInfo fileInfo1 = new FileInfo(filePath1);
            FileInfo fileInfo2 = new FileInfo(filePath2);

            // Different lengths settle the answer without reading either file.
            if (fileInfo1.Length != fileInfo2.Length)
            {
                return false;
            }

            if (fileInfo1.Length == 0)
            {
                return true;
            }

            byte[] fileBytes1 = File.ReadAllBytes(filePath1);
            byte[] fileBytes2 = File.ReadAllBytes(filePath2);
            int memcmpResult = memcmp(fileBytes1, fileBytes2, new UIntPtr((uint)fileBytes1.Length));
            if (memcmpResult != 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Checks whether a binary cache still describes the source XML. The signature must match
        /// and the stored size must equal the source length. With compareDates, the stored UTC
        /// creation and write times must match to the millisecond. With compareMd5, a nonempty
        /// stored hash must equal the source's hash; an empty one skips that check. When
        /// appPartsDbPath is given, the source must also be byte-identical to that copy. Missing
        /// files and any exception, such as a truncated header, give false.
        /// </summary>
        private bool IsOptimizedPartsDbValid(string partsDbPath, string appPartsDbBinPath, bool compareDates = true, bool compareMd5 = false, string appPartsDbPath = null)
        {
            if (!File.Exists(partsDbPath))
            {
                return false;
            }

            if (!File.Exists(appPartsDbBinPath))
            {
                return false;
            }

            try
            {
                FileInfo partsDbFileInfo = new FileInfo(partsDbPath);
                using (FileStream fileStream = File.OpenRead(appPartsDbBinPath))
                {
                    using (BinaryReader binaryReader = new BinaryReader(fileStream))
                    {
                        // Header fields are read in the order WriteOptimizedPartsDbRecords writes
                        // them; reading past the end throws, and the catch below turns that into
                        // false.
                        string signature = binaryReader.ReadString();
                        string creationDate = binaryReader.ReadString();
                        string lastWriteDate = binaryReader.ReadString();
                        int fileSizeBytes = binaryReader.ReadInt32();
                        string partsDbMd5 = binaryReader.ReadString();

                        if (signature != OptimizedPartsDbSignature)
                        {
                            return false;
                        }

                        // The cheap size check runs before the date and hash checks, so most
                        // edited sources are rejected without hashing.
                        if (fileSizeBytes != partsDbFileInfo.Length)
                        {
                            return false;
                        }

                        if (compareDates)
                        {
                            // Dates are compared as formatted strings, so both sides use UTC and
                            // the invariant culture to produce identical text for the same
                            // instant.
                            if (creationDate != partsDbFileInfo.CreationTimeUtc.ToString(OptimizedPartsDbHeaderDatimeTimeFormat, CultureInfo.InvariantCulture))
                            {
                                return false;
                            }

                            if (lastWriteDate != partsDbFileInfo.LastWriteTimeUtc.ToString(OptimizedPartsDbHeaderDatimeTimeFormat, CultureInfo.InvariantCulture))
                            {
                                return false;
                            }
                        }

                        if (compareMd5)
                        {
                            // An empty stored hash means none was computed when the cache was
                            // written, so it is not treated as a mismatch.
                            if (!string.IsNullOrWhiteSpace(partsDbMd5))
                            {
                                string fileMd5;
                                using (FileStream md5FileStream = File.OpenRead(partsDbPath))
                                {
                                    // BitConverter.ToString yields hyphen-separated uppercase hex
                                    // pairs, the same form WriteOptimizedPartsDbRecords stores, so
                                    // a plain string comparison is enough.
                                    fileMd5 = BitConverter.ToString(MD5HashHelper.ComputeHash(md5FileStream));
                                }

                                if (fileMd5 != partsDbMd5)
                                {
                                    return false;
                                }
                            }
                        }
                    }
                }

                // The header only describes the source file; this byte comparison also confirms
                // that the copied XML beside the cache is the same file.
                if (appPartsDbPath != null)
                {
                    return FilesAreIdentical(partsDbPath, appPartsDbPath);
                }

                return true;
            }
            catch (Exception ex)
            {
                ProxyLogger.Instance.Debug(ex);
                return false;
            }
        }

        /// <summary>
        /// Fills the collections from the binary cache, rebuilding the cache first when
        /// IsOptimizedPartsDbValid rejects it. Validation here compares dates and the copied XML
        /// but not the hash. If anything throws, the collections are cleared and the source XML is
        /// parsed directly, so a bad cache does not leave the database half loaded.
        /// </summary>
        private void LoadOptimizedPartsDb(string partsDbPath, string appPartsDbPath, string appPartsDbBinPath, string partsOverridePath, bool canCopyPartsDbBin = true)
        {
            try
            {
                ClearData();

                bool regenerateOptimizedPartsDb = false;
                if (!IsOptimizedPartsDbValid(partsDbPath, appPartsDbBinPath, true, false, appPartsDbPath))
                {
                    regenerateOptimizedPartsDb = true;
                }

                bool loadOptimizedPartsDb = true;
                if (regenerateOptimizedPartsDb)
                {
                    // When regeneration parsed the XML itself, it reports loadOptimizedPartsDb as
                    // false because the collections are already filled, and the cache is not read
                    // back.
                    GenerateOptimizedPartsDb(partsDbPath, appPartsDbPath, appPartsDbBinPath, partsOverridePath, out loadOptimizedPartsDb, canCopyPartsDbBin);
                }

                if (loadOptimizedPartsDb)
                {
                    ReadOptimizedPartsDbRecords(appPartsDbBinPath);
                }
            }
            catch (Exception ex)
            {
                ProxyLogger.Instance.Debug(ex);
                ClearData();
                // Passing null as the app path makes Load go straight to LoadXml, so this fallback
                // does not re-enter the cache logic.
                Load(partsDbPath, null, partsOverridePath);
            }
        }

        /// <summary>
        /// Removes both cache files, logging and ignoring a failed delete so that cleanup after an
        /// error does not raise a second exception.
        /// </summary>
        private void DeleteOptimizedPartsDbFiles(string appPartsDbPath, string appPartsDbBinPath)
        {
            if (File.Exists(appPartsDbPath))
            {
                try
                {
                    File.Delete(appPartsDbPath);
                }
                catch (Exception ex)
                {
                    ProxyLogger.Instance.Debug(ex);
                }
            }

            if (File.Exists(appPartsDbBinPath))
            {
                try
                {
                    File.Delete(appPartsDbBinPath);
                }
                catch (Exception ex)
                {
                    ProxyLogger.Instance.Debug(ex);
                }
            }
        }

        /// <summary>
        /// Rebuilds the app copies of the XML and its binary cache. When copying is allowed and no
        /// override file exists, a .bin beside the source (source path plus ".bin") that passes the
        /// hash check is copied along with the XML, and loadOptimizedPartsDb is true. Otherwise the
        /// XML is copied and parsed with overrides when loadPartsDb is true, the cache is written
        /// from the collections, and the result is false because the data is already in memory.
        /// Failures delete the partial files and rethrow.
        /// </summary>
        private void GenerateOptimizedPartsDb(string partsDbPath, string appPartsDbPath, string appPartsDbBinPath, string partsOverridePath, out bool loadOptimizedPartsDb, bool canCopyPartsDbBin = true, bool loadPartsDb = true)
        {
            string partsDbBinPath = partsDbPath + ".bin";
            // Stale copies are removed first, because File.Copy without overwrite throws when the
            // destination exists.
            DeleteOptimizedPartsDbFiles(appPartsDbPath, appPartsDbBinPath);
            
            // A prebuilt cache holds no override parts, so it is reused only when no override file
            // is present.
            if (canCopyPartsDbBin && (string.IsNullOrEmpty(partsOverridePath) || !File.Exists(partsOverridePath)))
            {
                // Dates are skipped and the stored hash is checked instead. The copied header then
                // gets this source file's times, so the later date check in LoadOptimizedPartsDb
                // passes.
                if (IsOptimizedPartsDbValid(partsDbPath, partsDbBinPath, false, true))
                {
                    try
                    {
                        FileInfo partsDbFileInfo = new FileInfo(partsDbPath);
                        File.Copy(partsDbPath, appPartsDbPath);
                        File.Copy(partsDbBinPath, appPartsDbBinPath);
                        // Uses the source file's times, not the copy's, because later validation
                        // compares against partsDbPath.
                        UpdateOptimizedPartsDbHeaderDates(appPartsDbBinPath, partsDbFileInfo);
                    }
                    catch
                    {
                        DeleteOptimizedPartsDbFiles(appPartsDbPath, appPartsDbBinPath);
                        // The copied pair is removed before rethrowing so that it is not taken for
                        // a valid cache next time; LoadOptimizedPartsDb then falls back to parsing
                        // the XML.
                        throw;
                    }

                    loadOptimizedPartsDb = true;
                    return;
                }
            }
            
            try
            {
                FileInfo partsDbFileInfo = new FileInfo(partsDbPath);
                File.Copy(partsDbPath, appPartsDbPath);
                // With loadPartsDb false nothing is parsed here, and the cache is written from
                // whatever the collections already hold.
                if (loadPartsDb)
                {
                    ClearData();
                    // The second argument is null, so this parses the copied XML with the override
                    // file applied instead of re-entering the cache path.
                    Load(appPartsDbPath, null, partsOverridePath);
                }

                WriteOptimizedPartsDbRecords(partsDbFileInfo, appPartsDbPath, appPartsDbBinPath);
            }
            catch
            {
                DeleteOptimizedPartsDbFiles(appPartsDbPath, appPartsDbBinPath);
                throw;
            }

            loadOptimizedPartsDb = false;
        }

        /// <summary>
        /// Overwrites the signature and the two date strings at the start of an existing cache.
        /// File.OpenWrite does not truncate, and each date string is 23 characters with a one-byte
        /// length prefix, so the new bytes exactly cover the old ones and the size, hash and
        /// records after them stay intact.
        /// </summary>
        private void UpdateOptimizedPartsDbHeaderDates(string appPartsDbBinPath, FileInfo partsDbFileInfo)
        {
            using (FileStream fileStream = File.OpenWrite(appPartsDbBinPath))
            {
                using (BinaryWriter binaryWriter = new BinaryWriter(fileStream))
                {
                    binaryWriter.Write(OptimizedPartsDbSignature);
                    binaryWriter.Write(partsDbFileInfo.CreationTimeUtc.ToString(OptimizedPartsDbHeaderDatimeTimeFormat, CultureInfo.InvariantCulture));
                    binaryWriter.Write(partsDbFileInfo.LastWriteTimeUtc.ToString(OptimizedPartsDbHeaderDatimeTimeFormat, CultureInfo.InvariantCulture));
                }
            }
        }

        /// <summary>
        /// Writes the binary cache in this order: a header (signature, UTC creation and write
        /// times, source length, and a hash that is empty unless computeMd5 is set), then RecordId,
        /// then counted sections of tape colors, ribbon colors, families, printer types and parts.
        /// ReadOptimizedPartsDbRecords reads the same order, so any section added or moved must
        /// change in both methods. GenerateOptimizedPartsDb calls this without computeMd5.
        /// </summary>
        private void WriteOptimizedPartsDbRecords(FileInfo partsDbFileInfo, string appPartsDbPath, string appPartsDbBinPath, bool computeMd5 = false)
        {
            if (File.Exists(appPartsDbBinPath))
            {
                File.Delete(appPartsDbBinPath);
            }

            string partsDbMd5 = string.Empty;
            if (computeMd5)
            {
                using (FileStream partsDbFileStream = File.OpenRead(appPartsDbPath))
                {
                    partsDbMd5 = BitConverter.ToString(MD5HashHelper.ComputeHash(partsDbFileStream));
                }
            }

            using (FileStream fileStream = File.Create(appPartsDbBinPath))
            {
                using (BinaryWriter binaryWriter = new BinaryWriter(fileStream))
                {
                    binaryWriter.Write(OptimizedPartsDbSignature);
                    binaryWriter.Write(partsDbFileInfo.CreationTimeUtc.ToString(OptimizedPartsDbHeaderDatimeTimeFormat, CultureInfo.InvariantCulture));
                    binaryWriter.Write(partsDbFileInfo.LastWriteTimeUtc.ToString(OptimizedPartsDbHeaderDatimeTimeFormat, CultureInfo.InvariantCulture));
                    // The length is stored as a 4-byte int; the validator reads it as Int32 and
                    // the reader as UInt32, and both consume the same four bytes.
                    binaryWriter.Write((int)partsDbFileInfo.Length);
                    binaryWriter.Write(partsDbMd5);
                    binaryWriter.Write(RecordId);

                    // Ids are collected in write order, so each id's position equals the index of
                    // its record in the file.
                    List<Guid> tapeColorIdList = new List<Guid>(TapeColors.Count);
                    binaryWriter.Write(TapeColors.Count);
                    foreach (TapeColor tapeColor in TapeColors)
                    {
                        tapeColor.WriteOptimizedPartsDbRecords(binaryWriter);
                        tapeColorIdList.Add(tapeColor.Id);
                    }

                    binaryWriter.Write(RibbonColors.Count);
                    foreach (RibbonColor ribbonColor in RibbonColors)
                    {
                        ribbonColor.WriteOptimizedPartsDbRecords(binaryWriter);
                    }

                    List<Guid> familyInfoIdList = new List<Guid>();
                    binaryWriter.Write(Families.Count);
                    foreach (LabelFamilyInfo familyInfo in Families)
                    {
                        familyInfo.WriteOptimizedPartsDbRecords(binaryWriter);
                        familyInfoIdList.Add(familyInfo.Id);
                    }

                    binaryWriter.Write(PrinterTypes.Count);
                    List<Guid> printerTypeIdList = new List<Guid>(PrinterTypes.Count);
                    foreach (PrinterTypeInfo printerTypeInfo in PrinterTypes)
                    {
                        printerTypeInfo.WriteOptimizedPartsDbRecords(binaryWriter);
                        printerTypeIdList.Add(printerTypeInfo.Id);
                    }

                    // Parts refer to tape colors, printer types and families through mappers built
                    // from those ordered id lists. The reader passes arrays of the reloaded
                    // collections in the same order, so indices written here resolve to the same
                    // items there.
                    GuidToIndexMapper guidToIndexMapperForPrinterTypes = new GuidToIndexMapper();
                    guidToIndexMapperForPrinterTypes.Setup(printerTypeIdList.ToArray());
                    GuidToIndexMapper guidToIndexMapperForTapeColors = new GuidToIndexMapper();
                    guidToIndexMapperForTapeColors.Setup(tapeColorIdList.ToArray());
                    GuidToIndexMapper guidToIndexMapperForFamilyInfo = new GuidToIndexMapper();
                    guidToIndexMapperForFamilyInfo.Setup(familyInfoIdList.ToArray());
                    // Parts are written last, after every section they refer to.
                    binaryWriter.Write(Parts.Count);
                    foreach (LabelPartInfo labelPart in Parts)
                    {
                        labelPart.WriteOptimizedPartsDbRecords(binaryWriter, guidToIndexMapperForTapeColors, guidToIndexMapperForPrinterTypes, guidToIndexMapperForFamilyInfo);
                    }
                }
            }
        }

        /// <summary>
        /// Refills every collection from a binary cache. The header fields are read only to move
        /// the stream past them, because validation happens earlier in IsOptimizedPartsDbValid.
        /// Parts come last because each part resolves its tape colors, printer types and families
        /// from arrays of the collections already read.
        /// </summary>
        private void ReadOptimizedPartsDbRecords(string appPartsDbBinPath)
        {
            ClearData();
            using (FileStream fileStream = File.OpenRead(appPartsDbBinPath))
            {
                using (BinaryReader binaryReader = new BinaryReader(fileStream))
                {
                    string signature = binaryReader.ReadString();
                    string creationDate = binaryReader.ReadString();
                    string lastWriteDate = binaryReader.ReadString();
                    uint fileSizeBytes = binaryReader.ReadUInt32();
                    string partsDbMd5 = binaryReader.ReadString();
                    string id = binaryReader.ReadString();

                    int tapeColorCount = binaryReader.ReadInt32();
                    for (int i = 0; i < tapeColorCount; ++i)
                    {
                        TapeColor tapeColor = new TapeColor();
                        tapeColor.ReadOptimizedPartsDbRecords(binaryReader);
                        TapeColors.Add(tapeColor);
                    }

                    int ribbonColorCount = binaryReader.ReadInt32();
                    for (int i = 0; i < ribbonColorCount; ++i)
                    {
                        RibbonColor ribbonColor = new RibbonColor();
                        ribbonColor.ReadOptimizedPartsDbRecords(binaryReader);
                        RibbonColors.Add(ribbonColor);
                    }

                    int familyInfoCount = binaryReader.ReadInt32();
                    for (int i = 0; i < familyInfoCount; ++i)
                    {
                        LabelFamilyInfo labelFamilyInfo = new LabelFamilyInfo();
                        labelFamilyInfo.ReadOptimizedPartsDbRecords(binaryReader);
                        Families.Add(labelFamilyInfo);
                    }

                    int printerTypeInfoCount = binaryReader.ReadInt32();
                    for (int i = 0; i < printerTypeInfoCount; ++i)
                    {
                        PrinterTypeInfo printerTypeInfo = new PrinterTypeInfo();
                        printerTypeInfo.ReadOptimizedPartsDbRecords(binaryReader);
                        PrinterTypes.Add(printerTypeInfo);
                    }

                    int partCount = binaryReader.ReadInt32();
                    for (int i = 0; i < partCount; ++i)
                    {
                        LabelPartInfo labelPart = new LabelPartInfo();
                        // The arrays are snapshots of the collections in file order, the same
                        // order the writer's index mappers used.
                        labelPart.ReadOptimizedPartsDbRecords(binaryReader, TapeColors.ToArray(), PrinterTypes.ToArray(), Families.ToArray());
                        Parts.Add(labelPart);
                    }
                }
            }
        }
        #endregion

        #region properties
        /// <summary>
        /// Set by SetExpired, which also empties the collections.
        /// </summary>
        public bool IsExpired
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the tape colors defined in this <see cref="PartsDatabase"/>.
        /// </summary>
        public ObservableCollection<TapeColor> TapeColors
        {
            get { return m_tapeColors;}
        }

        /// <summary>
        /// Gets the ribbon colors defined in this <see cref="PartsDatabase"/>.
        /// </summary>
        public ObservableCollection<RibbonColor> RibbonColors
        {
            get { return m_ribbonColors; }
        }
        
        public ObservableCollectionEx<LabelPartInfo> Parts
        {
            get { return m_parts; }
        }

        public ObservableCollection<PrinterTypeInfo> PrinterTypes
        {
            get { return m_printerTypes; }
        }

        public ObservableCollection<LabelFamilyInfo> Families
        {
            get { return m_families; }
        }

        public static string DefaultOptimizedPartsDbFilename
        {
            get { return "partsdb.optimized.xml"; }
        }
        #endregion

        #region [Load,Save methods]
        /// <summary>
        /// Load method for loading from the xml file
        /// </summary>
        /// <param name="uri"></param>
        public virtual void Load(string uri, string appPartsDbPath = null, string partsOverridePath = null)
        {
            // A nonempty app path selects the cached route and derives the cache name by appending
            // ".bin" (app path X gives X.bin); otherwise the XML at uri is parsed directly with
            // overrides applied.
            if (!string.IsNullOrWhiteSpace(appPartsDbPath))
            {
                LoadOptimizedPartsDb(uri, appPartsDbPath, appPartsDbPath + ".bin", partsOverridePath);
            }
            else
            {
                LoadXml(uri, true, partsOverridePath);
            }
        }

        /// <summary>
        /// Parses the database XML and, when parts are wanted and the override file exists, the
        /// override XML too; a missing override file is ignored without error.
        /// </summary>
        private void LoadXml(string uri, bool loadParts = true, string partsOverridePath = null)
        {
            XmlDocument xmlDoc = GetXmlDocument(uri);
            XmlDocument partsOverrideXmlDoc = null;
            if (loadParts && !string.IsNullOrEmpty(partsOverridePath) && File.Exists(partsOverridePath))
            {
                partsOverrideXmlDoc = GetXmlDocument(partsOverridePath);
            }

            Load(xmlDoc, loadParts, partsOverrideXmlDoc);
        }

        /// <summary>
        /// When loading from streams, we don't have anywhere to source the schema or entities,
        /// so validation will not work.
        /// </summary>
        /// <param name="stream"></param>
        public virtual void Load(Stream stream)
        {
            // No override document is passed, so loading from a stream never replaces parts by
            // name.
            XmlDocument xmlDoc = GetXmlDocument(stream);
            Load(xmlDoc, true);  
        }

        /// <summary>
        /// Loads everything except parts by cutting the first &lt;Parts&gt;…&lt;/Parts&gt; span out
        /// of the raw text before parsing. Matching is a case-insensitive search for the literal
        /// tag, so the root &lt;PartsDatabase&gt; never matches, but a &lt;Parts&gt; tag that
        /// carries attributes is not found either. For example, "&lt;?xml
        /// ...?&gt;&lt;PartsDatabase&gt;&lt;Parts&gt;&lt;Part/&gt;&lt;/Parts&gt;&lt;TapeColors/&gt;&lt;/PartsDatabase&gt;"
        /// is parsed as "&lt;?xml
        /// ...?&gt;&lt;PartsDatabase&gt;&lt;TapeColors/&gt;&lt;/PartsDatabase&gt;".
        /// </summary>
        public void LoadMetaXml( string uri)
        {
            try
            {
                // Read in the file.
                string xmlContent;
                using (StreamReader reader = new StreamReader(uri))
                {
                    xmlContent = reader.ReadToEnd();
                }

                // Find the <Parts> opening and closing tags.
                string partsOpenTag = "<Parts>";
                string partsCloseTag = "</Parts>";
                int partsStartIndex = xmlContent.IndexOf(partsOpenTag, StringComparison.InvariantCultureIgnoreCase);
                int partsEndIndex = -1;
                // Index 0 is excluded, so text that begins with <Parts> counts as not found and is
                // loaded whole.
                if (partsStartIndex > 0)
                {
                    partsEndIndex = xmlContent.IndexOf(partsCloseTag, partsStartIndex, StringComparison.InvariantCultureIgnoreCase);
                }

                // If the <Parts></Parts> elements were found, then remove it. Otherwise, just load as-is.
                if (partsStartIndex > 0 && partsEndIndex > 0)
                {
                    // Remove the entire substring matching </Parts> element.
                    xmlContent = xmlContent.Substring(0, partsStartIndex) + xmlContent.Substring(partsEndIndex + partsCloseTag.Length);

                    // Load the XML document.
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.LoadXml(xmlContent);
                    Load(xmlDoc, false);
                }
                else
                {
                    // Doesn't seem to be a valid parts database meta xml file. Just load as usual.
                    LoadXml(uri, false);
                }
            }
            catch (Exception e)
            {
                // The fallback below parses the whole file with loadParts false; if the file
                // itself is unreadable, it throws again, this time to the caller.
                if (!string.IsNullOrWhiteSpace(uri)) ProxyLogger.Instance.Error(string.Format("Failed to load: {0}", uri), e); else ProxyLogger.Instance.Error(e);
                // Just try loading as usual.
                LoadXml(uri, false);
            }
        }
        
        private static XmlDocument GetXmlDocument(Stream stream)
        {
            XmlDocument doc = new XmlDocument();
            using (XmlTextReader reader = new XmlTextReader(stream))
            {
                // With no resolver, external DTDs and entities referenced by the document are not
                // fetched.
                reader.XmlResolver = null;
                doc.Load(reader);
            }
            return doc;
        }

        protected static XmlDocument GetXmlDocument(string uri)
        {
            XmlDocument xmlDoc;
            // FileShare.ReadWrite lets the file be read while another process holds it open for
            // writing.
            using (FileStream stream = new FileStream(uri, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                xmlDoc = GetXmlDocument(stream);
            }
            return xmlDoc;
        }

        /// <summary>
        /// Unlike Load, this clears nothing and reads only the Parts section, so calling it on a
        /// filled database adds a second copy of each part.
        /// </summary>
        public void LoadPartsListOnly( string uri, string partsOverrideFilePath = null)
        {
            XmlDocument xmlDoc = GetXmlDocument(uri);
            ValidateFileStructure(xmlDoc);
            XmlDocument partsOverrideXmlDoc = null;
            if (!string.IsNullOrEmpty(partsOverrideFilePath) && File.Exists(partsOverrideFilePath))
            {
                partsOverrideXmlDoc = GetXmlDocument(partsOverrideFilePath);
            }

            LoadParts(xmlDoc, partsOverrideXmlDoc);
        }

        /// <summary>
        /// Loads the settings from the given Xml document.
        /// </summary>
        /// <param name="xmlDoc">The Xml document to load from.</param>
        /// <param name="loadParts">Whether the parts are loaded too.</param>
        public void Load(XmlDocument xmlDoc, bool loadParts = true, XmlDocument partsOverrideXmlDoc = null)
        {
            // Everything is cleared before validation, so an invalid file leaves the database
            // empty instead of holding the old data.
            ClearData();
            ValidateFileStructure(xmlDoc);

            // Create the TapeColors
            XmlNodeList xmlNodeList = xmlDoc.SelectNodes("./PartsDatabase/TapeColors/TapeColorType");
            foreach (XmlNode node in xmlNodeList)
            {
                TapeColor tapeColor = new TapeColor();
                tapeColor.LoadFromXml(node);
                TapeColors.Add(tapeColor);
            }

            // Create the RibbonColors
            xmlNodeList = xmlDoc.SelectNodes("./PartsDatabase/RibbonColors/RibbonColorType");
            foreach (XmlNode node in xmlNodeList)
            {
                RibbonColor ribbonColor = new RibbonColor();
                ribbonColor.LoadFromXml(node);
                RibbonColors.Add(ribbonColor);
            }

            // Create the printertypes
            xmlNodeList = xmlDoc.SelectNodes("./PartsDatabase/PrinterTypes/PrinterType");
            foreach (XmlNode node in xmlNodeList)
            {
                PrinterTypeInfo printerType = new PrinterTypeInfo();
                printerType.LoadFromXml(this, node);
                PrinterTypes.Add(printerType);
            }

            // Create the PartFamilies
            xmlNodeList = xmlDoc.SelectNodes("./PartsDatabase/Families/PartFamily");
            foreach (XmlNode node in xmlNodeList)
            {
                LabelFamilyInfo labelFamily = new LabelFamilyInfo();
                labelFamily.LoadFromXml(this, node);
                Families.Add(labelFamily);
            }

            // Create the parts
            if (loadParts)
            {
                // Colors, printer types and families are already in their collections by this
                // point, so each part reads its XML with this database passed in and all other
                // sections filled.
                LoadParts(xmlDoc, partsOverrideXmlDoc);
            }
        }

        /// <summary>
        /// Adds every Part under the database root, then applies overrides. Each override part
        /// replaces the first existing part with the same name and is appended at the end; when no
        /// name matches, it is simply appended. Returns the node list from the main document.
        /// </summary>
        private XmlNodeList LoadParts(XmlDocument xmlDoc, XmlDocument partsOverrideXmlDoc = null)
        {
            XmlNodeList xmlNodeList;
            xmlNodeList = xmlDoc.SelectNodes("./PartsDatabase/Parts/Part");
            foreach (XmlNode xmlNode in xmlNodeList)
            {
                LabelPartInfo labelPartInfo = new LabelPartInfo();
                labelPartInfo.LoadFromXml(this, xmlNode);
                Parts.Add(labelPartInfo);
            }

            if (partsOverrideXmlDoc != null)
            {
                // The override file is parsed once per instance; later loads reuse these same
                // LabelPartInfo objects even when a different override document is passed.
                if (m_overrideLabelParts.Count == 0)
                {
                    XmlNodeList partsOverrideXmlNodeList = partsOverrideXmlDoc.SelectNodes("./PartsDatabase/Parts/Part");
                    foreach (XmlNode xmlNode in partsOverrideXmlNodeList)
                    {
                        LabelPartInfo labelPartInfo = new LabelPartInfo();
                        labelPartInfo.LoadFromXml(this, xmlNode);
                        m_overrideLabelParts.Add(labelPartInfo);
                    }
                }

                foreach (LabelPartInfo partOverride in m_overrideLabelParts)
                {
                    // Names are compared with ==, so case must match exactly, unlike the
                    // case-insensitive name lookups elsewhere in this class.
                    var existingPart = Parts.FirstOrDefault(p => p.Name == partOverride.Name);
                    if (existingPart != null)
                    {
                        // Removing before adding keeps one entry per overridden name. If the main
                        // list has one part named A and the override file has two, the second
                        // override removes the first and only the later one remains.
                        Parts.Remove(existingPart);
                    }

                    Parts.Add(partOverride);
                }
            }

            return xmlNodeList;
        }
        
        /// <summary>
        /// Accepts only a root PartsDatabase element whose FileSchemaVersion equals "1.0", ignoring
        /// case; anything else throws InvalidDataException with a resource message.
        /// </summary>
        private static void ValidateFileStructure(XmlDocument xmlDoc)
        {
            var node = xmlDoc.SelectSingleNode(@"./PartsDatabase");
            if (node == null)
            {                
                throw new InvalidDataException(Properties.Resources.InvalidDataException_InvalidFileFormat);
            }

            var schemaVersion = node.Attributes["FileSchemaVersion"].Value;
            if (String.Compare(schemaVersion,"1.0",StringComparison.OrdinalIgnoreCase) != 0)
            {
                throw new InvalidDataException(Properties.Resources.InvalidDataException_UnsupportedFileFormat);
            }
        }

        /// <summary>
        /// Writes the collections as indented UTF-8 XML with FileSchemaVersion 1.0, the version
        /// ValidateFileStructure requires. The section order differs from the load order, which
        /// does not matter because Load selects each section by path. A null or empty path throws
        /// ArgumentNullException.
        /// </summary>
        public virtual void SaveAs(string filePath)
        {
            if ( string.IsNullOrEmpty(filePath))
                throw new ArgumentNullException("filePath");

            XmlDocument  xmlDoc = new XmlDocument();

            var declaration = xmlDoc.CreateXmlDeclaration("1.0", "UTF-8", null);
            xmlDoc.AppendChild(declaration);
            
            XmlElement pdb = xmlDoc.CreateElement("PartsDatabase");
            xmlDoc.AppendChild(pdb);

            var attrib = xmlDoc.CreateAttribute("FileSchemaVersion");
            attrib.Value = "1.0";
                    
            pdb.Attributes.Append(attrib);
            // Add the printertypes
            XmlElement printerTypeCollection = xmlDoc.CreateElement("PrinterTypes");
            pdb.AppendChild(printerTypeCollection);
            foreach (PrinterTypeInfo type in PrinterTypes) type.SaveToXml(xmlDoc, printerTypeCollection);

            // Add the Label Families
            printerTypeCollection = xmlDoc.CreateElement("Families");
            pdb.AppendChild(printerTypeCollection);
            foreach (LabelFamilyInfo family in Families) family.SaveToXml(xmlDoc, printerTypeCollection);

            // Add the Parts
            printerTypeCollection = xmlDoc.CreateElement("Parts");
            pdb.AppendChild(printerTypeCollection);
            foreach (LabelPartInfo part in Parts) part.SaveToXml(xmlDoc, printerTypeCollection);

            // Add the Tape Colors
            printerTypeCollection = xmlDoc.CreateElement("TapeColors");
            pdb.AppendChild(printerTypeCollection);

            foreach (TapeColor color in TapeColors) color.SaveToXml(xmlDoc, printerTypeCollection);
            
            // Add the Ribbon Colors
            printerTypeCollection = xmlDoc.CreateElement("RibbonColors");
            pdb.AppendChild(printerTypeCollection);

            foreach (RibbonColor color in RibbonColors) color.SaveToXml(xmlDoc, printerTypeCollection);
            

            XmlTextWriter xmlOut = null;
            try
            {
                xmlOut = new XmlTextWriter(filePath, Encoding.UTF8);
                xmlOut.Formatting = Formatting.Indented; //write pretty xml

                xmlDoc.WriteTo(xmlOut);
                xmlOut.Flush();
            }
            finally
            {
                if (xmlOut != null)
                {
                    // Closing in finally releases the file even when writing fails partway, which
                    // can leave a partial file on disk.
                    xmlOut.Close();
                }
            }
        }

        /// <summary>
        /// Parts are cloned one by one. Printer types, families and colors get new collections that
        /// hold the same item objects, so editing one of those items affects both databases. The
        /// lookup caches, the override list and IsExpired are not copied.
        /// </summary>
        public object Clone()
        {
            PartsDatabase clone = new PartsDatabase();
            CloneCollection(this.Parts, ref clone.m_parts);
            CloneCollection<PrinterTypeInfo>(this.PrinterTypes, ref clone.m_printerTypes);
            CloneCollection<LabelFamilyInfo>(this.Families, ref clone.m_families);
            CloneCollection<TapeColor>(this.TapeColors, ref clone.m_tapeColors);
            CloneCollection<RibbonColor>(this.RibbonColors, ref clone.m_ribbonColors);

            return clone;
        }

        private static void CloneCollection<T>(ObservableCollection<T> source, ref ObservableCollection<T> dest)
        {
            for (int i = 0; i < source.Count; i++)
            {
                dest.Add(source[i]);
            }
        }

        /// <summary>
        /// Overload for parts: each LabelPartInfo is replaced by its own Clone.
        /// </summary>
        private static void CloneCollection(ObservableCollectionEx<LabelPartInfo> source, ref ObservableCollectionEx<LabelPartInfo> dest)
        {
            for (int i = 0; i < source.Count; i++)
            {
                dest.Add(source[i].Clone());
            }
        }
        #endregion [ / Load, Save methods]
        #region GetLabelPartsByName
        public LabelPartInfo GetLabelPartByName(string partName)
        {
            return GetLabelPartByName(partName, false);
        }

        public LabelPartInfo GetLabelPartByName(string partName, bool doNotSearchRelatedParts)
        {
            string yNumber;
            return GetLabelPartByName(partName, doNotSearchRelatedParts, out yNumber);
        }

        /// <summary>
        /// Scans parts in order and returns the first one whose own name, or one of whose related
        /// part names, matches, ignoring case. yNumber is set only by a related-part match and
        /// stays empty otherwise. Both checks run per part, so an earlier part with a matching
        /// related name wins over a later part with that name: with P1 (related "A") and P2 named
        /// "A", searching "A" returns P1. Returns null when nothing matches.
        /// </summary>
        public LabelPartInfo GetLabelPartByName(string partName, bool doNotSearchRelatedParts, out string yNumber)
        {
            yNumber = "";
            foreach (LabelPartInfo i in Parts)
            {
                if (String.Equals(i.Name, partName, StringComparison.OrdinalIgnoreCase))
                {
                    // Found the part, so return it.
                    return i;
                }
                else if (doNotSearchRelatedParts)
                {
                    continue;
                }
                else
                {
                    // Not a match for the part name, so search the related parts.
                    RelatedPart relatedPart = i.RelatedParts.FirstOrDefault(p => String.Equals(p.PartName, partName, StringComparison.OrdinalIgnoreCase));
                    if (relatedPart == null)
                    {
                        continue;
                    }

                    // Found the part name, so return it.
                    yNumber = relatedPart.YNumber;
                    return i;
                }
            }

            // Couldn't find the part name in the database, so return null.
            return null;
        }

        /// <summary>
        /// Finds the first part compatible with the named printer whose related parts include the Y
        /// number, ignoring case. An unknown printer name gives null. Hits go into the shared
        /// last-hit cache; misses are not cached.
        /// </summary>
        public LabelPartInfo GetLabelPartByYNumberAndPrinterName(string YNumber, string PrinterName)
        {
            PrinterTypeInfo printerInfo = GetPrinterTypeInfoByName(PrinterName);
            if (printerInfo == null)
            {
                return null;
            }

            if (_LastYNumber != null)
            {
                // The cache is checked with Contains on the printer type, while the scan compares
                // ids. The three-argument overload writes the same cache, so a hit there can
                // satisfy this call.
                if (String.Equals(_LastYNumber, YNumber, StringComparison.OrdinalIgnoreCase) && _LastLabelPartInfo.PrinterTypes.Contains(printerInfo))
                {
                    return _LastLabelPartInfo;
                }
            }

            foreach (LabelPartInfo i in Parts)
            {
                // Only search the parts compatible with this printer.
                if (!i.PrinterTypes.Any(x => x.Id == printerInfo.Id))
                {
                    continue;
                }

                RelatedPart relatedPart = i.RelatedParts.FirstOrDefault(p => String.Equals(p.YNumber, YNumber, StringComparison.OrdinalIgnoreCase));
                if (relatedPart == null)
                {
                    continue;
                }

                _LastYNumber = YNumber;
                _LastLabelPartInfo = i;
                return i;
            }

            // Reached only when no compatible part lists this Y number. The fallback returns and
            // caches the first compatible part that has any related part at all.
            if (String.Equals(YNumber, "0", StringComparison.OrdinalIgnoreCase))
            {
                // This may be a label part that doesn't have a Y number, but has a "0" Y number in the app data,
                //   so if is compatible with this printer, and has at least one related part, then return the part.
                foreach (LabelPartInfo i in Parts)
                {
                    // Only search the parts that are compatible with this printer.
                    if (!i.PrinterTypes.Any(x => x.Id == printerInfo.Id))
                    {
                        continue;
                    }

                    // If there are no related parts, then continue looking.
                    if (!i.RelatedParts.Any())
                    {
                        continue;
                    }

                    // It doesn't have a Y number, but it has related parts.  Go ahead and return this as the part
                    //   since it is a possible match, and it is compatible with this printer.
                    _LastYNumber = YNumber;
                    _LastLabelPartInfo = i;
                    return i;
                }
            }

            return null;
        }

        /// <summary>
        /// Like the two-argument overload, but prefers a related part that matches both the Y
        /// number and the part name. Failing that, it returns the first compatible part with the Y
        /// number alone, and then tries the "0" fallback. For Y number "Y1" and name "B", where P1
        /// has related (Y1, "A") and P2 has (Y1, "B"), the scan keeps P1 as a candidate and returns
        /// P2.
        /// </summary>
        public LabelPartInfo GetLabelPartByYNumberAndPartNameAndPrinterName(string yNumber, string partName, string printerName)
        {
            PrinterTypeInfo printerInfo = GetPrinterTypeInfoByName(printerName);
            if (printerInfo == null)
            {
                return null;
            }

            // The cached hit is reused only when the part's own Name equals partName, whereas the
            // scan matches the related part's name; a hit made through a different related name is
            // scanned again.
            if (_LastYNumber != null &&
                string.Equals(_LastYNumber, yNumber, StringComparison.OrdinalIgnoreCase) &&
                string.Equals(_LastLabelPartInfo.Name, partName, StringComparison.OrdinalIgnoreCase) &&
                _LastLabelPartInfo.PrinterTypes.Contains(printerInfo))
            {
                return _LastLabelPartInfo;
            }

            List<LabelPartInfo> possiblePartsByYNumber = new List<LabelPartInfo>();
            foreach (LabelPartInfo i in Parts)
            {
                // Only search the parts compatible with this printer.
                if (!i.PrinterTypes.Any(x => x.Id == printerInfo.Id))
                {
                    continue;
                }

                RelatedPart relatedPart = i.RelatedParts.FirstOrDefault(p => String.Equals(p.YNumber, yNumber, StringComparison.OrdinalIgnoreCase));
                if (relatedPart == null)
                {
                    continue;
                }

                if (string.Equals(relatedPart.PartName, partName, StringComparison.OrdinalIgnoreCase))
                {
                    // Y number and part name are the same, return it.
                    _LastYNumber = yNumber;
                    _LastLabelPartInfo = i;
                    return i;
                }
                
                // Found a part that matched this printer and Y number, but the part name differs.  So save this to search by Y number only.
                possiblePartsByYNumber.Add(i);
            }

            if (possiblePartsByYNumber.Any())
            {
                // Couldn't match by Y number and part name, but found a part with the same Y number.  Return this as the user may have edited the part name.
                // Ex. User prints part "XYZ", then edits the part name to "123".  Y number lookup would find "XYZ".
                _LastYNumber = yNumber;
                _LastLabelPartInfo = possiblePartsByYNumber.FirstOrDefault();
                return _LastLabelPartInfo;
            }

            // Same fallback as the two-argument overload, reached only when no compatible part has
            // this Y number at all.
            if (string.Equals(yNumber, "0", StringComparison.OrdinalIgnoreCase))
            {
                // This may be a label part that doesn't have a Y number, but has a "0" Y number in the app data,
                //   so if is compatible with this printer, and has at least one related part, then return the part.
                foreach (LabelPartInfo i in Parts)
                {
                    // Only search the parts that are compatible with this printer.
                    if (!i.PrinterTypes.Any(x => x.Id == printerInfo.Id))
                    {
                        continue;
                    }

                    // If there are no related parts, then continue looking.
                    if (!i.RelatedParts.Any())
                    {
                        continue;
                    }

                    // It doesn't have a Y number, but it has related parts.  Go ahead and return this as the part
                    //   since it is a possible match, and it is compatible with this printer.
                    _LastYNumber = yNumber;
                    _LastLabelPartInfo = i;
                    return i;
                }
            }

            return null;
        }

        /// <summary>
        /// Gets a label part by a guid.
        /// Used when you need a part's name and you only have the part's guid (e.g. from History database)
        /// Returns null if part can't be found.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public LabelPartInfo GetLabelPartById(Guid id)
        {
            LabelPartInfo partInfo = null;
            // Only hits are cached, so repeated lookups of an id that is not present scan the list
            // each time.
            if (_LastById == id)
            {
                return _LastLabelPartInfoById;
            }

            partInfo = Parts.FirstOrDefault(p => p.Id == id); 

            // If the part is found, then save in cache for faster lookup next time.
            if (partInfo != null)
            {
                _LastById = id;
                _LastLabelPartInfoById = partInfo;
            }

            return partInfo;
        }

        /// <summary>
        /// Returns a filled collection, not a lazy sequence, of parts that support the printer id.
        /// For the one constant id checked below, parts whose printer type has the name literal in
        /// the second predicate are also included, matched by exact, case-sensitive name.
        /// </summary>
        public IEnumerable<LabelPartInfo> GetLabelPartsByPrinterId(Guid id)
        {
            var parts = new Collection<LabelPartInfo>();

            Func<LabelPartInfo, bool> predicate = part => part.PrinterTypes.Any(printerType => printerType.Id == id);

            if (id == CM.BBP72PlusPrinterID) 
                predicate = part => part.PrinterTypes.Any(printerType => (printerType.Id == id || printerType.Name == "BBP72"));
            
            foreach (LabelPartInfo p in Parts)
            {
                if (predicate.Invoke(p))
                {
                    parts.Add(p);
                }
            }

            return parts;
        }
        #endregion

        #region GetPrinterTypeInfoByName / ById
        /// <summary>
        /// The name is first mapped to a parts-database key by a shared helper. An exact match
        /// ignoring case wins. Otherwise the first printer type, in collection order, whose name
        /// ends the key is returned, so the key "ABC-X1" matches a type named "X1". A null key
        /// matches nothing in the fallback.
        /// </summary>
        public PrinterTypeInfo GetPrinterTypeInfoByName(string printerName)
        {
            PrinterTypeInfo pti = null;
            string searchName = PrintEngine.Common.PartsDb.PartsDbHelpers.GetThePartsDatabaseKeyForThisName(printerName);

            // an exact name match is preferred
            pti = PrinterTypes.FirstOrDefault(p => p.Name.Equals(searchName, StringComparison.OrdinalIgnoreCase));

            // otherwise, fall back to a printer type whose name ends the search name.
            if (pti == null)
            {
                pti = PrinterTypes.FirstOrDefault(p => searchName?.EndsWith(p.Name, StringComparison.OrdinalIgnoreCase) ?? false);
            }
            return pti;
        }

        /// <summary>
        /// Linear scan that returns the first printer type with the id, or null.
        /// </summary>
        public PrinterTypeInfo GetPrinterTypeInfoById(Guid id)
        {
            PrinterTypeInfo pti = null;
            
            foreach( PrinterTypeInfo p in PrinterTypes)
            {
                if (p.Id == id)
                {
                    pti = p;
                    break;
                }
            }

            return pti;
        }
        
        /// <summary>
        /// Case-insensitive name match; returns the first match in collection order, or null.
        /// </summary>
        public LabelFamilyInfo GetLabelFamilyInfoByName(string familyName)
        {
            LabelFamilyInfo lfi = null;

            foreach (LabelFamilyInfo l in Families)
            {
                if (String.Compare(l.Name, familyName, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    lfi = l;
                    break;
                }
            }

            return lfi;
        }

        /// <summary>
        /// Gets the family.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public LabelFamilyInfo GetLabelFamilyInfoById(Guid id)
        {
            LabelFamilyInfo lfi = null;

            foreach (LabelFamilyInfo l in Families)
            {
                if (l.Id == id)
                {
                    lfi = l;
                    break;
                }
            }
            return lfi;
        }

        /// <summary>
        /// Gets the ribbon color by id.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <returns></returns>
        public RibbonColor GetRibbonColorById(Guid id)
        {
            RibbonColor color = null;

            foreach (RibbonColor c in RibbonColors)
            {
                if (c.Id == id)
                {
                    color = c;
                    break;
                }
            }
            return color;
        }
        
        /// <summary>
        /// Gets the tape color by id.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <returns></returns>
        public TapeColor GetTapeColorById(Guid id)
        {
            TapeColor color = null;

            foreach (TapeColor c in TapeColors)
            {
                if (c.Id == id)
                {
                    color = c;
                    break;
                }
            }
            return color;
        }

        /// <summary>
        /// Searches the related parts of all parts, in part order, and returns the color of the
        /// first one whose name matches, ignoring case; returns null when none matches.
        /// </summary>
        public TapeColor GetTapeColorByPartName(string partName)
        {
            RelatedPart relatedPart = Parts.SelectMany(p => p.RelatedParts).FirstOrDefault(p => string.Equals(p.PartName, partName, StringComparison.OrdinalIgnoreCase));
            return relatedPart?.Color;
        }

        /// <summary>
        /// Same search as by part name, but matched on Y number, ignoring case.
        /// </summary>
        public TapeColor GetTapeColorByYNumber(string yNumber)
        {
            RelatedPart relatedPart = Parts.SelectMany(p => p.RelatedParts).FirstOrDefault(p => string.Equals(p.YNumber, yNumber, StringComparison.OrdinalIgnoreCase));
            return relatedPart?.Color;
        }

        /// <summary>
        /// Uses the Color equality operator, so the stored brush color must match exactly, alpha
        /// included; returns null when none does.
        /// </summary>
        public TapeColor GetTapeColorByColor(Color color)
        {
            foreach (TapeColor tapeColor in m_tapeColors)
            {
                if (tapeColor.BrushColor == color) return tapeColor;
            }

            return null;
        }
        #endregion

        #region clear methods
        /// <summary>
        /// The collections are emptied before the flag is set, so an expired database answers
        /// lookups with null instead of stale data.
        /// </summary>
        internal void SetExpired()
        {
            ClearData();
            IsExpired = true;
        }

        /// <summary>
        /// Shared first step of the load paths. Parts go through ClearParts, and the color
        /// translation and color id caches are emptied too. The override list and the last-hit
        /// lookup fields are left as they are.
        /// </summary>
        protected virtual void ClearData()
        {
            this.PrinterTypes.Clear();
            this.Families.Clear();
            this.ClearParts();
            this.TapeColors.Clear();
            this.RibbonColors.Clear();
            this.ColorTranslationsCache.Clear();
            this.ColorIdCache.Clear();
        }

        protected void ClearParts()
        {
            while (Parts.Count > 0)
            {
                Parts.RemoveAt(0);
            }
        }
        #endregion

        /// <summary>
        /// Adds to destination each printer type, family, ribbon color and tape color it lacks,
        /// judged by Contains, sharing the same item objects rather than copies. Parts are not
        /// touched. Returns true if at least one item was added.
        /// </summary>
        public bool CopyNonPartData(PartsDatabase destination)
        {
            bool changes = false;

            foreach (PrinterTypeInfo ptInfo in PrinterTypes)
            {
                if (!destination.PrinterTypes.Contains(ptInfo))
                {
                    destination.PrinterTypes.Add(ptInfo);
                    changes = true;
                }
            }

            foreach (LabelFamilyInfo familyInfo in Families)
            {
                if (!destination.Families.Contains(familyInfo))
                {
                    destination.Families.Add(familyInfo);
                    changes = true;
                }
            }

            foreach (RibbonColor ribbonColor in RibbonColors)
            {
                if (!destination.RibbonColors.Contains(ribbonColor))
                {
                    destination.RibbonColors.Add(ribbonColor);
                    changes = true;
                }
            }

            foreach (TapeColor tapeColor in TapeColors)
            {
                if (!destination.TapeColors.Contains(tapeColor))
                {
                    destination.TapeColors.Add(tapeColor);
                    changes = true;
                }
            }

            return changes;
        }
    }
}
