using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Media.Imaging;
using PrintEngine.UDF.Databinding;

namespace PrintEngine.UDF
{
    /// <summary>
    /// A label document: its regions (sides) and template regions, data schemes, the images its
    /// entities refer to by hash, and application data. The design store holds the schema
    /// version, the data schemes and the images; the other stores hold the rest.
    /// </summary>
    [Serializable]
    public class Design : IUdfSerializable
    {
        /// <summary>Schema version written by this code (the highest version the readers know).</summary>
        public const int CurrentUdfSchemaVersion = 62;

        private readonly List<UdfDataScheme> m_dataSchemes = new List<UdfDataScheme>();
        private readonly Dictionary<string, byte[]> m_images = new Dictionary<string, byte[]>();
        [NonSerialized]
        private Dictionary<string, BitmapImage> m_bitmaps = new Dictionary<string, BitmapImage>();
        [NonSerialized]
        private MemoryStream m_thumbnailView;

        public Design()
        {
            ID = Guid.NewGuid();
            Regions = new RegionCollection();
            TemplateRegions = new RegionCollection();
            AppData = new Dictionary<Guid, ApplicationData>();
            UdfSchemaVersion = CurrentUdfSchemaVersion;
        }

        public Guid ID { get; set; }

        /// <summary>The printable regions (sides) of the design.</summary>
        public RegionCollection Regions { get; private set; }

        /// <summary>The template regions (preprinted template content).</summary>
        public RegionCollection TemplateRegions { get; private set; }

        /// <summary>
        /// PNG picture of the design that the editor draws for file lists; not part of the file.
        /// </summary>
        public MemoryStream ThumbnailView
        {
            get { return m_thumbnailView; }
            set { m_thumbnailView = value; }
        }

        /// <summary>The first side.</summary>
        public Region FirstSide
        {
            get { return Regions.FirstOrDefault(); }
        }

        /// <summary>The second side of a two-sided part, or null.</summary>
        public Region SecondSide
        {
            get { return Regions.Count > 1 ? Regions[1] : null; }
        }

        /// <summary>Application data by type ID (graphic pick-lists, RFID, ...).</summary>
        public Dictionary<Guid, ApplicationData> AppData { get; private set; }

        /// <summary>Schema version of the file the design was read from (the current one for new designs).</summary>
        public int UdfSchemaVersion { get; set; }

        #region Regions

        /// <summary>Adds the region and makes this design its owner.</summary>
        public void AddRegion(Region region)
        {
            region.OwnerDesign = this;
            Regions.Add(region);
        }

        public void AddTemplateRegion(Region region)
        {
            region.OwnerDesign = this;
            TemplateRegions.Add(region);
        }

        public void SetGenerateEmptyLabelContentsOnAllRegions(bool generate)
        {
            foreach (var region in Regions.Concat(TemplateRegions))
                region.GenerateEmptyLabelContents = generate;
        }

        #endregion

        #region Data schemes

        public IEnumerable<UdfDataScheme> GetDataSchemes(Func<UdfDataScheme, bool> predicate)
        {
            return m_dataSchemes.Where(predicate ?? (x => true)).ToList();
        }

        public UdfDataScheme GetDataScheme(Guid schemeId)
        {
            return m_dataSchemes.FirstOrDefault(x => x.SchemeId == schemeId);
        }

        public bool HasDataScheme(Guid schemeId)
        {
            return GetDataScheme(schemeId) != null;
        }

        /// <summary>Adds the scheme, replacing one with the same ID.</summary>
        public void AddDataScheme(UdfDataScheme scheme)
        {
            RemoveDataScheme(scheme.SchemeId);
            m_dataSchemes.Add(scheme);
        }

        public bool RemoveDataScheme(Guid schemeId)
        {
            return m_dataSchemes.RemoveAll(x => x.SchemeId == schemeId) > 0;
        }

        /// <summary>Writes a value into the result table of the data scheme.</summary>
        public void SetRecordValue(Guid schemeId, int column, int row, RichTextDocument data)
        {
            var scheme = GetDataScheme(schemeId);
            if (scheme != null)
                scheme.SetRecordValue(column, row, data);
        }

        /// <summary>Removes the data scheme when no entity of any region is bound to it.</summary>
        public bool RemoveSchemeIfNotUsed(Guid schemeId)
        {
            if (Regions.Concat(TemplateRegions).Any(region => region.GetDataAllBoundEntites(schemeId).Any()))
                return false;
            return RemoveDataScheme(schemeId);
        }

        public void ClearDataSchemes()
        {
            m_dataSchemes.Clear();
        }

        #endregion

        #region Images

        /// <summary>Stores the image bytes under the hash (first one wins).</summary>
        public void AddImage(string hash, Stream imageStream)
        {
            if (hash == null || imageStream == null || m_images.ContainsKey(hash))
                return;

            long position = imageStream.CanSeek ? imageStream.Position : 0;
            if (imageStream.CanSeek)
                imageStream.Seek(0, SeekOrigin.Begin);
            using (var copy = new MemoryStream())
            {
                imageStream.CopyTo(copy);
                m_images.Add(hash, copy.ToArray());
            }
            if (imageStream.CanSeek)
                imageStream.Seek(position, SeekOrigin.Begin);
        }

        public bool HasImage(string hash)
        {
            return hash != null && m_images.ContainsKey(hash);
        }

        public bool ContainsNonEmptyStream(string hash)
        {
            byte[] bytes;
            return hash != null && m_images.TryGetValue(hash, out bytes) && bytes.Length > 0;
        }

        /// <summary>A new stream over the stored bytes, or null.</summary>
        public MemoryStream GetImageStream(string hash)
        {
            byte[] bytes;
            if (hash == null || !m_images.TryGetValue(hash, out bytes))
                return null;
            return new MemoryStream(bytes, 0, bytes.Length, false, true);
        }

        /// <summary>The decoded (frozen) bitmap of the stored bytes, or null.</summary>
        public BitmapImage GetBitmapImage(string hash)
        {
            if (!ContainsNonEmptyStream(hash))
                return null;

            if (m_bitmaps == null)
                m_bitmaps = new Dictionary<string, BitmapImage>();

            BitmapImage bitmap;
            if (m_bitmaps.TryGetValue(hash, out bitmap))
                return bitmap;

            try
            {
                bitmap = new BitmapImage();
                bitmap.BeginInit();
                bitmap.CacheOption = BitmapCacheOption.OnLoad;
                bitmap.StreamSource = GetImageStream(hash);
                bitmap.EndInit();
                bitmap.Freeze();
            }
            catch (NotSupportedException)
            {
                // Metafiles and other formats WPF does not decode have no bitmap.
                bitmap = null;
            }

            m_bitmaps[hash] = bitmap;
            return bitmap;
        }

        public IEnumerable<string> GetImageHashes()
        {
            return m_images.Keys.ToList();
        }

        public void RemoveImage(string hash)
        {
            m_images.Remove(hash);
            m_bitmaps?.Remove(hash);
        }

        /// <summary>Drops all stored images and their decoded bitmaps.</summary>
        public void RemoveAndDisposeImages()
        {
            m_images.Clear();
            m_bitmaps?.Clear();
        }

        /// <summary>Copies the images of another design into this one.</summary>
        public void CloneImageStorage(Design source)
        {
            foreach (var pair in source.m_images)
            {
                if (!m_images.ContainsKey(pair.Key))
                    m_images.Add(pair.Key, pair.Value);
            }
        }

        #endregion

        /// <summary>
        /// The entity with the ID, looked for in the regions and template regions, on every
        /// label and inside containers; null if there is none.
        /// </summary>
        public EntityBase Find(Guid id)
        {
            foreach (var region in Regions.Concat(TemplateRegions))
            {
                var entities = region.LabelEntities.GetAllEntities()
                    .Concat(region.LabelContents.SelectMany(content => content.LabelEntities.GetAllEntities()));
                var entity = entities.FirstOrDefault(e => e.ID == id);
                if (entity != null)
                    return entity;
            }
            return null;
        }

        /// <summary>
        /// The fixed line count of the first zone container of the first side, or
        /// <see cref="ZoneContainerEntity.LINECOUNT_VARIES"/> when there is none or it varies.
        /// </summary>
        public int GetFixedLineCountOfFirstZone()
        {
            var region = FirstSide;
            if (region == null)
                return ZoneContainerEntity.LINECOUNT_VARIES;
            var zone = region.LabelEntities.OfType<ZoneContainerEntity>()
                .Concat(region.LabelContents.OrderBy(content => content.LabelNumber).SelectMany(content => content.LabelEntities.OfType<ZoneContainerEntity>()))
                .FirstOrDefault();
            return zone != null ? zone.FixedLineCount : ZoneContainerEntity.LINECOUNT_VARIES;
        }

        /// <summary>The largest number of labels that a template region lays out (0 without templates).</summary>
        public int GetMaxTemplateLayoutLabels()
        {
            return TemplateRegions.Count == 0 ? 0 : TemplateRegions.Max(region => region.LabelContents.GetLabelQty());
        }

        /// <summary>
        /// True for a line-mode design: its labels are built of text lines in zone containers.
        /// </summary>
        public bool IsLineMode()
        {
            return Regions.Any(region => region.LabelEntities.OfType<ZoneContainerEntity>().Any()
                || region.LabelContents.Any(content => content.LabelEntities.OfType<ZoneContainerEntity>().Any()));
        }

        /// <summary>
        /// A copy of the design whose regions (same IDs) hold copies of the labels and entities,
        /// so that changes to it leave this design as it is. With isDeepCopy the data schemes are
        /// copied too; else the copy shares them. Images and application data are shared.
        /// </summary>
        public object Clone(bool isDeepCopy)
        {
            var clone = new Design { ID = ID, UdfSchemaVersion = UdfSchemaVersion, ThumbnailView = ThumbnailView };
            foreach (var region in Regions)
                clone.AddRegion(CloneRegion(region));
            foreach (var region in TemplateRegions)
                clone.AddTemplateRegion(CloneRegion(region));
            foreach (var scheme in m_dataSchemes)
                clone.m_dataSchemes.Add(isDeepCopy ? scheme.Clone() : scheme);
            foreach (var pair in AppData)
                clone.AppData[pair.Key] = pair.Value;
            clone.CloneImageStorage(this);
            return clone;
        }

        private static Region CloneRegion(Region region)
        {
            // The labels are copied with their IDs and the entities' IDs.
            var clone = region.Clone(false);
            clone.ID = region.ID;
            foreach (var content in region.LabelContents)
            {
                var contentClone = content.DeepClone(true);
                clone.LabelContents.Add(contentClone);
                foreach (var entity in contentClone.LabelEntities)
                    clone.AddLabelEntity(entity);
            }
            return clone;
        }

        /// <summary>
        /// Runs after a design is read: links the regions to the design and the entities to
        /// their regions.
        /// </summary>
        public void PostLoad()
        {
            foreach (var region in Regions.Concat(TemplateRegions))
            {
                region.OwnerDesign = this;
                foreach (var entity in region.LabelEntities)
                {
                    entity.ParentRegion = region;
                    entity.PostLoad();
                }
            }
        }

        #region Serialization

        /// <summary>
        /// Writes the schema version first (GetFileUDFSchemaVersion reads it there), then the data
        /// schemes and the images.
        /// </summary>
        public void Serialize(UdfBinaryWriter writer, UdfSerializationContext context)
        {
            if (context != null)
                context.UdfSchemaVersion = CurrentUdfSchemaVersion;

            writer.Write(CurrentUdfSchemaVersion);
            writer.Write(ID);

            writer.Write(m_dataSchemes.Count);
            foreach (var scheme in m_dataSchemes)
            {
                writer.Write(scheme.TypeId);
                scheme.Serialize(writer, context);
            }

            writer.Write(m_images.Count);
            foreach (var pair in m_images)
            {
                writer.Write(pair.Key);
                writer.Write(pair.Value.Length);
                writer.Write(pair.Value);
            }
        }

        /// <summary>Reads what Serialize writes and hands the schema version to the context.</summary>
        public void Deserialize(UdfBinaryReader reader, UdfSerializationContext context)
        {
            UdfSchemaVersion = reader.ReadInt32();
            if (context != null)
                context.UdfSchemaVersion = UdfSchemaVersion;

            ID = reader.ReadGuid();

            m_dataSchemes.Clear();
            int schemeCount = reader.ReadInt32();
            for (int i = 0; i < schemeCount; i++)
            {
                var scheme = new UdfDataScheme(reader.ReadGuid());
                scheme.Deserialize(reader, context);
                m_dataSchemes.Add(scheme);
            }

            m_images.Clear();
            int imageCount = reader.ReadInt32();
            for (int i = 0; i < imageCount; i++)
            {
                var hash = reader.ReadString();
                int length = reader.ReadInt32();
                m_images[hash] = reader.ReadBytes(length);
            }
        }

        #endregion
    }
}
