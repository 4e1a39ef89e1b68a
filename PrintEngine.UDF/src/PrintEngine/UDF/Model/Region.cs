using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using PrintEngine.UDF.Obsolete.LinkedData;

namespace PrintEngine.UDF
{
    /// <summary>
    /// One printable area of a design (a side of the label, or a template area) with its page
    /// layout, its label contents and all entities placed on them. Entities are added to and
    /// removed from labels (optionally inside a zone container) through the region.
    /// </summary>
    [Serializable]
    public class Region : IEntityContainer, IUdfSerializable
    {
        private readonly EntityCollection m_labelEntities = new EntityCollection();

        /// <summary>
        /// Creates the legacy data-bound table collection of new regions; set by the legacy-data
        /// support (LegacyDataInitializer).
        /// </summary>
        public static IDataboundTableCollectionFactory DataboundTableCollectionFactory { get; set; }

        public Region()
        {
            ID = Guid.NewGuid();
            Name = string.Empty;
            PageProperties = new PageProperties();
            LabelContents = new LabelContentCollection();
            if (DataboundTableCollectionFactory != null)
                DataboundTables = DataboundTableCollectionFactory.Create();
        }

        public Guid ID { get; set; }

        public string Name { get; set; }

        [field: NonSerialized]
        public Design OwnerDesign { get; set; }

        public PageProperties PageProperties { get; set; }

        public LabelContentCollection LabelContents { get; private set; }

        /// <summary>Every top-level entity placed on any label of the region.</summary>
        public EntityCollection LabelEntities
        {
            get { return m_labelEntities; }
        }

        /// <summary>Width of the region in inches.</summary>
        public double Width { get; set; }

        /// <summary>Height of the region in inches.</summary>
        public double Height { get; set; }

        /// <summary>Background colour of the region (the label stock).</summary>
        public Color BackColor { get; set; } = Colors.White;

        /// <summary>Foreground (print) colour of the region.</summary>
        public Color ForeColor { get; set; } = Colors.Black;

        /// <summary>Labels without content are still produced (e.g. for line-mode parts).</summary>
        public bool GenerateEmptyLabelContents { get; set; }

        public bool HasMirrorLinkedEntities { get; set; }

        public bool HasRotatedEnds { get; set; }

        /// <summary>True when one label of this region may be resized on its own (the previews then keep each label's length).</summary>
        public bool ChangeSingleLabel { get; set; }

        /// <summary>Legacy data-bound tables (old files), or null without legacy support.</summary>
        public DataboundTableCollectionBase DataboundTables { get; set; }

        /// <summary>The region printed on the other side of a two-sided part, or null.</summary>
        [field: NonSerialized]
        public Region Side2RegionReference { get; set; }

        /// <summary>Legacy sub-wizard data (old files).</summary>
        public SubWizardInfo SubWizardInfo { get; set; }

        /// <summary>
        /// The 110-block settings of the version-1 model: the sub-wizard info when it is one (version-1 files
        /// hold no other kind), written by its 110-block store.
        /// </summary>
        public SubWizardInfo LabelInfoFor110Block
        {
            get { return SubWizardInfo != null && SubWizardInfo.SubWizardType == SubWizardType.LM110Block ? SubWizardInfo : null; }
            set { SubWizardInfo = value; }
        }

        /// <summary>Entity groups of the version-1 model (before zone containers), written by its group store.</summary>
        public List<Obsolete.Group> Groups { get; } = new List<Obsolete.Group>();

        #region IEntityContainer

        /// <summary>Adds the entity to the region's entity list only (no label).</summary>
        public void AddLabelEntity(EntityBase labelEntity)
        {
            if (labelEntity == null)
                throw new ArgumentNullException("labelEntity");

            if (!m_labelEntities.Contains(labelEntity))
                m_labelEntities.Add(labelEntity);
            labelEntity.ParentRegion = this;
        }

        /// <summary>Removes the entity from every label and from the region.</summary>
        public bool RemoveLabelEntity(EntityBase labelEntity)
        {
            if (labelEntity == null)
                return false;

            bool removed = false;
            foreach (var content in LabelContents.ToList())
            {
                removed |= RemoveFromContent(content, labelEntity, null, false);
            }
            removed |= m_labelEntities.Remove(labelEntity);
            return removed;
        }

        #endregion

        #region Add

        public void AddLabelEntity(EntityBase labelEntity, int labelNumber)
        {
            AddLabelEntityCore(labelEntity, new[] { labelNumber }, null);
        }

        public void AddLabelEntity(EntityBase labelEntity, int labelNumber, Guid zoneId)
        {
            AddLabelEntityCore(labelEntity, new[] { labelNumber }, zoneId);
        }

        /// <summary>Adds the entity to the labels first .. last.</summary>
        public void AddLabelEntity(EntityBase labelEntity, int firstLabelNumber, int lastLabelNumber)
        {
            AddLabelEntityCore(labelEntity, Range(firstLabelNumber, lastLabelNumber, 1), null);
        }

        public void AddLabelEntity(EntityBase labelEntity, int firstLabelNumber, int lastLabelNumber, Guid zoneId)
        {
            AddLabelEntityCore(labelEntity, Range(firstLabelNumber, lastLabelNumber, 1), zoneId);
        }

        public void AddLabelEntity(EntityBase labelEntity, IEnumerable<int> labelNumbers)
        {
            AddLabelEntityCore(labelEntity, labelNumbers, null);
        }

        public void AddLabelEntity(EntityBase labelEntity, IEnumerable<int> labelNumbers, Guid zoneId)
        {
            AddLabelEntityCore(labelEntity, labelNumbers, zoneId);
        }

        public void AddLabelEntity(EntityBase labelEntity, IEnumerable<int> labelNumbers, Guid? zoneId)
        {
            AddLabelEntityCore(labelEntity, labelNumbers, zoneId);
        }

        /// <summary>Adds the entity to every n-th label from start to last.</summary>
        public void AddLabelEntity(EntityBase labelEntity, int startLabel, int lastLabel, int everyNLabels, LabelProcessingDirection direction)
        {
            AddLabelEntityCore(labelEntity, Range(startLabel, lastLabel, everyNLabels), null);
        }

        /// <summary>
        /// Adds the entity to every n-th label from start to last, counted in the processing direction from
        /// the start corner (verticalOverride labels down a column when above 1).
        /// </summary>
        public void AddLabelEntity(EntityBase labelEntity, int startLabel, int lastLabel, int everyNLabels, LabelProcessingDirection direction, StartLabelPos startLabelPos, int verticalOverride)
        {
            AddLabelEntityCore(labelEntity, Range(startLabel, lastLabel, everyNLabels)
                .Select(n => LabelLocation.GetNormalizedLabelNumber(this, direction, startLabelPos, n, verticalOverride, 0)), null);
        }

        public void AddLabelEntity(EntityBase labelEntity, int startLabel, int lastLabel, int everyNLabels, LabelProcessingDirection direction, Guid zoneId)
        {
            AddLabelEntityCore(labelEntity, Range(startLabel, lastLabel, everyNLabels), zoneId);
        }

        private void AddLabelEntityCore(EntityBase labelEntity, IEnumerable<int> labelNumbers, Guid? zoneId)
        {
            if (labelEntity == null)
                throw new ArgumentNullException("labelEntity");

            foreach (int labelNumber in labelNumbers.ToList())
            {
                if (zoneId.HasValue)
                {
                    var zone = GetZoneContainer(zoneId.Value, labelNumber, true);
                    zone.AddLabelEntity(labelEntity);
                    labelEntity.Parent = zone;
                }
                else
                {
                    var content = LabelContents.CreateLabelContent(labelNumber);
                    if (!content.LabelEntities.Contains(labelEntity))
                        content.LabelEntities.Add(labelEntity);
                    if (!m_labelEntities.Contains(labelEntity))
                        m_labelEntities.Add(labelEntity);
                }
            }

            labelEntity.ParentRegion = this;
        }

        /// <summary>Adds the entity to the labels even when a label already holds it.</summary>
        public void AddLabelEntityWithoutDuplicateChecking(EntityBase labelEntity, IEnumerable<int> labelNumbers)
        {
            foreach (int labelNumber in labelNumbers.ToList())
                LabelContents.CreateLabelContent(labelNumber).LabelEntities.Add(labelEntity);
            if (!m_labelEntities.Contains(labelEntity))
                m_labelEntities.Add(labelEntity);
            labelEntity.ParentRegion = this;
        }

        /// <summary>Puts the entity (back) on the labels, in the zone when given.</summary>
        public void AddLabelContent(EntityBase labelEntity, IEnumerable<int> labelNumbers, Guid? zoneId = null)
        {
            AddLabelEntityCore(labelEntity, labelNumbers, zoneId);
        }

        /// <summary>
        /// Takes the entity off every label (and zone) that holds it; the region keeps it.
        /// Returns the numbers of those labels.
        /// </summary>
        public List<int> RemoveLabelContent(EntityBase labelEntity)
        {
            var labelNumbers = new List<int>();
            if (labelEntity == null)
                return labelNumbers;
            foreach (var content in LabelContents.ToList())
            {
                if (RemoveFromContent(content, labelEntity, null, false))
                    labelNumbers.Add(content.LabelNumber);
            }
            return labelNumbers;
        }

        /// <summary>Takes the entity off the labels, from the zone when given.</summary>
        public bool RemoveLabelContent(EntityBase labelEntity, IEnumerable<int> labelNumbers, Guid? zoneId = null)
        {
            return RemoveLabelEntityCore(labelEntity, labelNumbers, zoneId, false, false);
        }

        #endregion

        #region Remove

        /// <summary>
        /// Removes the entities from the label (or from all labels), each from the zone that
        /// holds it; zone lines are left empty when replaceWithEmpty.
        /// </summary>
        public void RemoveLabelEntites(IEnumerable<EntityBase> labelEntities, bool replaceWithEmpty = false, int? labelNumber = null)
        {
            foreach (var entity in labelEntities.ToList())
            {
                var zoneId = LabelContents.FindZoneIdByLabelEntity(entity);
                var labels = labelNumber.HasValue ? new[] { labelNumber.Value } : LabelContents.Select(x => x.LabelNumber).ToArray();
                RemoveLabelEntityCore(entity, labels, zoneId, false, replaceWithEmpty);
            }
        }

        public bool RemoveLabelEntity(EntityBase labelEntity, int labelNumber)
        {
            return RemoveLabelEntityCore(labelEntity, new[] { labelNumber }, null, false, false);
        }

        /// <summary>
        /// Removes the entity from the label; with move it stays in the region. With
        /// autoScaleZoneContainer the zones it leaves have their lines arranged again.
        /// </summary>
        public bool RemoveLabelEntity(EntityBase labelEntity, int labelNumber, bool move, bool autoScaleZoneContainer)
        {
            var zones = autoScaleZoneContainer ? GetZonesHolding(labelEntity, labelNumber) : new List<ZoneContainerEntity>();
            bool removed = RemoveLabelEntityCore(labelEntity, new[] { labelNumber }, null, move, false);
            foreach (var zone in zones)
                PrintEngine.UDF.Extensions.ZoneContainerExtension.ArrangeTextItems(zone);
            return removed;
        }

        private List<ZoneContainerEntity> GetZonesHolding(EntityBase labelEntity, int labelNumber)
        {
            var content = LabelContents.Find(labelNumber);
            if (content == null || labelEntity == null)
                return new List<ZoneContainerEntity>();
            return content.LabelEntities.OfType<ZoneContainerEntity>().Where(z => z.LabelEntities.Any(x => x.ID == labelEntity.ID)).ToList();
        }

        public bool RemoveLabelEntity(EntityBase labelEntity, int labelNumber, Guid zoneId)
        {
            return RemoveLabelEntityCore(labelEntity, new[] { labelNumber }, zoneId, false, false);
        }

        public bool RemoveLabelEntity(EntityBase labelEntity, int labelNumber, Guid zoneId, bool replaceWithEmpty)
        {
            return RemoveLabelEntityCore(labelEntity, new[] { labelNumber }, zoneId, false, replaceWithEmpty);
        }

        public bool RemoveLabelEntity(EntityBase labelEntity, int labelNumber, Guid zoneId, bool move, bool replaceWithEmpty)
        {
            return RemoveLabelEntityCore(labelEntity, new[] { labelNumber }, zoneId, move, replaceWithEmpty);
        }

        /// <summary>Removes the entity from the zone in every label.</summary>
        public bool RemoveLabelEntity(EntityBase labelEntity, Guid zoneId, bool replaceWithEmpty)
        {
            return RemoveLabelEntityCore(labelEntity, LabelContents.Select(x => x.LabelNumber), zoneId, false, replaceWithEmpty);
        }

        public bool RemoveLabelEntity(EntityBase labelEntity, IEnumerable<int> labelNumbers)
        {
            return RemoveLabelEntityCore(labelEntity, labelNumbers, null, false, false);
        }

        /// <summary>
        /// Removes the entity from the labels: with removeAllZones from the zones too, else only
        /// where it stands outside a zone. removeUnderSameParent leaves a removed zone line empty
        /// in its zone (the line count is kept).
        /// </summary>
        public bool RemoveLabelEntity(EntityBase labelEntity, IEnumerable<int> labelNumbers, bool removeAllZones, bool removeUnderSameParent)
        {
            return RemoveLabelEntityCore(labelEntity, labelNumbers, null, false, removeUnderSameParent, removeAllZones);
        }

        public bool RemoveLabelEntity(EntityBase labelEntity, IEnumerable<int> labelNumbers, Guid zoneId)
        {
            return RemoveLabelEntityCore(labelEntity, labelNumbers, zoneId, false, false);
        }

        public bool RemoveLabelEntity(EntityBase labelEntity, IEnumerable<int> labelNumbers, Guid zoneId, bool replaceWithEmpty)
        {
            return RemoveLabelEntityCore(labelEntity, labelNumbers, zoneId, false, replaceWithEmpty);
        }

        /// <summary>
        /// Removes the entity from the zone on the labels (from every zone with removeAllZones);
        /// removeUnderSameParent leaves the removed line empty in its zone.
        /// </summary>
        public bool RemoveLabelEntity(EntityBase labelEntity, IEnumerable<int> labelNumbers, Guid zoneId, bool removeAllZones, bool removeUnderSameParent)
        {
            return RemoveLabelEntityCore(labelEntity, labelNumbers, removeAllZones ? (Guid?)null : zoneId, false, removeUnderSameParent);
        }

        /// <summary>Removes the entity from every n-th label from start to last.</summary>
        public bool RemoveLabelEntity(EntityBase labelEntity, int startLabel, int lastLabel, int everyNLabels, bool move)
        {
            return RemoveLabelEntityCore(labelEntity, Range(startLabel, lastLabel, everyNLabels), null, move, false);
        }

        public bool RemoveLabelEntity(EntityBase labelEntity, int startLabel, int lastLabel, int everyNLabels, Guid zoneId, bool replaceWithEmpty)
        {
            return RemoveLabelEntityCore(labelEntity, Range(startLabel, lastLabel, everyNLabels), zoneId, false, replaceWithEmpty);
        }

        /// <summary>
        /// Removes the entity from the labels (from the zone when given). Unless it is being
        /// moved, an entity left on no label is also taken out of the region.
        /// </summary>
        private bool RemoveLabelEntityCore(EntityBase labelEntity, IEnumerable<int> labelNumbers, Guid? zoneId, bool move, bool replaceWithEmpty, bool includeZones = true)
        {
            if (labelEntity == null)
                return false;

            bool removed = false;
            foreach (int labelNumber in labelNumbers.ToList())
            {
                var content = LabelContents.Find(labelNumber);
                if (content != null)
                    removed |= RemoveFromContent(content, labelEntity, zoneId, replaceWithEmpty, includeZones);
            }

            if (!move && !LabelContents.Any(content => content.LabelEntities.FindLabelEntity(labelEntity.ID) != null))
                m_labelEntities.Remove(labelEntity);

            return removed;
        }

        private static bool RemoveFromContent(LabelContent content, EntityBase labelEntity, Guid? zoneId, bool replaceWithEmpty, bool includeZones = true)
        {
            bool removed = false;
            var zones = zoneId.HasValue
                ? content.LabelEntities.OfType<ZoneContainerEntity>().Where(z => z.ZoneId == zoneId.Value)
                : content.LabelEntities.OfType<ZoneContainerEntity>().Where(z => includeZones);
            foreach (var zone in zones.ToList())
            {
                removed |= zone.RemoveLabelEntity(labelEntity, replaceWithEmpty);
            }

            if (!zoneId.HasValue)
            {
                var entity = content.LabelEntities.FirstOrDefault(x => x.ID == labelEntity.ID);
                if (entity != null)
                    removed |= content.LabelEntities.Remove(entity);
            }

            return removed;
        }

        #endregion

        #region Queries

        /// <summary>
        /// The zone container of the label; with create, a missing one is made from the same zone
        /// of another label (without its lines), or new.
        /// </summary>
        public ZoneContainerEntity GetZoneContainer(Guid zoneId, int labelNumber, bool create = false)
        {
            var content = create ? LabelContents.CreateLabelContent(labelNumber) : LabelContents.Find(labelNumber);
            if (content == null)
                return null;

            var zone = content.LabelEntities.FindZoneContainer(zoneId);
            if (zone != null || !create)
                return zone;

            var model = m_labelEntities.OfType<ZoneContainerEntity>().FirstOrDefault(z => z.ZoneId == zoneId)
                ?? LabelContents.SelectMany(c => c.LabelEntities.OfType<ZoneContainerEntity>()).FirstOrDefault(z => z.ZoneId == zoneId);
            zone = model != null ? model.CreateCopyWithoutEntities() : new ZoneContainerEntity { ZoneId = zoneId };
            zone.ParentRegion = this;
            content.LabelEntities.Add(zone);
            m_labelEntities.Add(zone);
            return zone;
        }

        /// <summary>The zone containers with the zone ID on all labels.</summary>
        public IEnumerable<ZoneContainerEntity> GetZoneContainers(Guid zoneId)
        {
            return LabelContents.SelectMany(content => content.LabelEntities.OfType<ZoneContainerEntity>()).Where(z => z.ZoneId == zoneId).ToList();
        }

        /// <summary>Number of labels that hold the entity.</summary>
        public int GetLabelEntityLabelCount(EntityBase labelEntity)
        {
            return LabelContents.FindLabelEntityContents(labelEntity).Count();
        }

        /// <summary>The non-container entities of each label, by label number.</summary>
        public Dictionary<int, List<EntityBase>> GetEntitiesByLabelNumber()
        {
            return LabelContents.ToDictionary(content => content.LabelNumber, content => content.LabelEntities.GetNonContainerEntities().ToList());
        }

        /// <summary>
        /// The entities of all labels bound to the same data scheme, column and column format as
        /// one of the given entities (the given ones included).
        /// </summary>
        public static List<EntityBase> GetAllRelatedDataBoundEntites(IDictionary<int, List<EntityBase>> entitiesByLabelNumber, IEnumerable<EntityBase> entities)
        {
            var keys = entities.OfType<IDataBoundEntity>().Where(e => e.IsDataBound)
                .Select(e => new { e.DataSchemeId, e.DataColumn, e.ColumnFormatIndex }).ToList();
            var result = new List<EntityBase>(entities);
            foreach (var entity in entitiesByLabelNumber.Values.SelectMany(x => x))
            {
                var bound = entity as IDataBoundEntity;
                if (bound != null && !result.Contains(entity)
                    && keys.Any(k => k.DataSchemeId == bound.DataSchemeId && k.DataColumn == bound.DataColumn && k.ColumnFormatIndex == bound.ColumnFormatIndex))
                    result.Add(entity);
            }
            return result;
        }

        /// <summary>
        /// For each label, its entities bound to the same data scheme, column and column format as
        /// one of the given entities (the given ones left out); labels without any are left out.
        /// </summary>
        public static Dictionary<int, List<EntityBase>> GetAllRelatedDataBoundEntitesByLabelNumber(IDictionary<int, List<EntityBase>> entitiesByLabelNumber, IEnumerable<EntityBase> entities)
        {
            var given = entities.ToList();
            var related = GetAllRelatedDataBoundEntites(entitiesByLabelNumber, given).Except(given).ToList();
            return entitiesByLabelNumber
                .Select(pair => new KeyValuePair<int, List<EntityBase>>(pair.Key, pair.Value.Where(related.Contains).ToList()))
                .Where(pair => pair.Value.Count > 0)
                .ToDictionary(pair => pair.Key, pair => pair.Value);
        }

        /// <summary>
        /// The entities (in containers too) bound, in an old file, to a column of the legacy
        /// data-bound table (LegactDataboundColumnID).
        /// </summary>
        public IList<EntityBase> FindBoundLabelEntities(IDataboundTable table)
        {
            return AllEntities()
                .Where(e => e.LegactDataboundColumnID != Guid.Empty && table.FindDataboundColumnById(e.LegactDataboundColumnID) != null)
                .ToList();
        }

        /// <summary>True when the entity is placed on more than one label.</summary>
        public bool IsLabelEntityLinked(EntityBase labelEntity)
        {
            if (labelEntity == null)
                return false;
            return LabelContents.Count(content => content.LabelEntities.FindLabelEntity(labelEntity.ID) != null) > 1;
        }

        /// <summary>The entities bound to the data scheme, in containers too.</summary>
        public IEnumerable<EntityBase> GetDataAllBoundEntites(Guid dataSchemeId)
        {
            return AllEntities().Where(e => (e as IDataBoundEntity)?.DataSchemeId == dataSchemeId && dataSchemeId != Guid.Empty).ToList();
        }

        public IEnumerable<EntityBase> GetDataAllBoundEntities(Guid dataSchemeId)
        {
            return GetDataAllBoundEntites(dataSchemeId);
        }

        /// <summary>The entities bound to the column (and column format) of the scheme that meet the condition.</summary>
        public IEnumerable<EntityBase> GetDataAllBoundEntities(Guid dataSchemeId, int dataColumn, int columnFormatIndex, Func<EntityBase, bool> condition)
        {
            return GetDataAllBoundEntites(dataSchemeId)
                .Where(e => ((IDataBoundEntity)e).DataColumn == dataColumn && ((IDataBoundEntity)e).ColumnFormatIndex == columnFormatIndex)
                .Where(e => condition == null || condition(e))
                .ToList();
        }

        /// <summary>Orders the region's entity list by the z-order of the labels.</summary>
        public void SortByZOrder()
        {
            var order = new List<EntityBase>();
            foreach (var content in LabelContents)
            {
                foreach (var entity in content.LabelEntities)
                {
                    if (!order.Contains(entity))
                        order.Add(entity);
                }
            }
            foreach (var entity in m_labelEntities)
            {
                if (!order.Contains(entity))
                    order.Add(entity);
            }

            m_labelEntities.Clear();
            foreach (var entity in order)
                m_labelEntities.Add(entity);
        }

        public void SetIsTemplateFlagOnAllObjects()
        {
            foreach (var entity in AllEntities())
                entity.IsTemplate = true;
        }

        private IEnumerable<EntityBase> AllEntities()
        {
            var all = new List<EntityBase>(m_labelEntities.GetAllEntities());
            foreach (var content in LabelContents)
            {
                foreach (var entity in content.LabelEntities.GetAllEntities())
                {
                    if (!all.Contains(entity))
                        all.Add(entity);
                }
            }
            return all;
        }

        private static IEnumerable<int> Range(int first, int last, int step)
        {
            if (step <= 0)
                step = 1;
            for (int i = first; i <= last; i += step)
                yield return i;
        }

        #endregion

        /// <summary>Inserts a copy of the sample label at the label number (later labels move up).</summary>
        public LabelContent InsertLabel(int labelNumber, LabelContent sample)
        {
            return LabelContents.InsertLabelFromLabel(this, sample, labelNumber);
        }

        /// <summary>Inserts an empty label at the label number (later labels move up).</summary>
        public LabelContent InsertLabel(int labelNumber)
        {
            return InsertLabel(labelNumber, null);
        }

        /// <summary>
        /// Deletes the label (later labels move down by one) and returns what it held for undo:
        /// the lines of its zones with their zone ID, the other entities (and empty zones) with
        /// none. Entities left on no label are taken out of the region.
        /// </summary>
        public RemovedContent DeleteLabel(int labelNumber)
        {
            var removedContent = new RemovedContent(labelNumber);
            var content = LabelContents.Find(labelNumber);
            if (content != null)
            {
                foreach (var entity in content.LabelEntities.ToList())
                {
                    var zone = entity as ZoneContainerEntity;
                    if (zone != null && zone.LabelEntities.Count > 0)
                    {
                        foreach (var line in zone.LabelEntities)
                            removedContent.LabelEntities.Add(new RemovedEntity(line, zone.ZoneId));
                    }
                    else
                    {
                        removedContent.LabelEntities.Add(new RemovedEntity(entity, null));
                    }
                }

                LabelContents.Remove(content);
                foreach (var entity in content.LabelEntities)
                {
                    if (!LabelContents.Any(c => c.LabelEntities.Contains(entity)))
                        m_labelEntities.Remove(entity);
                }
            }

            foreach (var later in LabelContents.Where(c => c.LabelNumber > labelNumber).ToList())
                later.LabelNumber--;
            if (LabelContents.GetSerializedLastPrintableLabelNbr > labelNumber)
                LabelContents.LastPrintableLabelNbr = LabelContents.GetSerializedLastPrintableLabelNbr - 1;

            return removedContent;
        }

        /// <summary>The text lines of the zones, on all labels, with line numbers first .. last.</summary>
        public IList<EntityBase> GetLabelObjectTextWithLineNumbers(int firstLineNumber, int lastLineNumber)
        {
            return LabelContents
                .SelectMany(content => content.LabelEntities.OfType<ZoneContainerEntity>())
                .SelectMany(zone => zone.LabelEntities.OfType<RichTextEntity>())
                .Where(line => line.LineNumber >= firstLineNumber && line.LineNumber <= lastLineNumber)
                .Cast<EntityBase>()
                .ToList();
        }

        /// <summary>True when a label of the region holds a cut entity (in a group or zone too).</summary>
        public bool ContainsCutEntities()
        {
            return LabelContents.Any(content => content.LabelEntities.ContainsCutEntities());
        }

        /// <summary>
        /// Removes every entity bound to the data scheme from all labels and returns them for
        /// undo.
        /// </summary>
        public IEnumerable<DeletedEntity> RemoveBoundLabelEntities(Guid dataSchemeId)
        {
            var deleted = new List<DeletedEntity>();
            foreach (var content in LabelContents.ToList())
            {
                foreach (var entity in content.LabelEntities.ToList())
                {
                    var zone = entity as ZoneContainerEntity;
                    if (zone != null)
                    {
                        foreach (var line in zone.LabelEntities.Where(x => (x as IDataBoundEntity)?.DataSchemeId == dataSchemeId).ToList())
                        {
                            deleted.Add(new DeletedEntity(line, this, content.LabelNumber, zone.ZoneId, zone.IsWiremarked ? zone.LineNumberOfLastOriginalText : (int?)null));
                            zone.RemoveLabelEntity(line);
                        }
                    }
                    else if ((entity as IDataBoundEntity)?.DataSchemeId == dataSchemeId)
                    {
                        deleted.Add(new DeletedEntity(entity, this, content.LabelNumber));
                        RemoveLabelEntity(entity, content.LabelNumber);
                    }
                }
            }
            return deleted;
        }

        /// <summary>
        /// A region with the same layout and settings and a new ID; with copyContent, also
        /// copies of the labels and their entities.
        /// </summary>
        public Region Clone(bool copyContent)
        {
            var clone = new Region
            {
                Name = Name,
                Width = Width,
                Height = Height,
                BackColor = BackColor,
                ForeColor = ForeColor,
                PageProperties = PageProperties.Clone(),
                GenerateEmptyLabelContents = GenerateEmptyLabelContents,
                HasMirrorLinkedEntities = HasMirrorLinkedEntities,
                HasRotatedEnds = HasRotatedEnds,
                ChangeSingleLabel = ChangeSingleLabel,
                OwnerDesign = OwnerDesign,
                SubWizardInfo = SubWizardInfo?.Clone()
            };
            clone.LabelContents.LastPrintableLabelNbr = LabelContents.GetSerializedLastPrintableLabelNbr;
            clone.LabelContents.PreserveTrailingContent = LabelContents.PreserveTrailingContent;

            if (copyContent)
            {
                foreach (var content in LabelContents)
                {
                    var contentClone = content.DeepClone(false);
                    clone.LabelContents.Add(contentClone);
                    foreach (var entity in contentClone.LabelEntities)
                    {
                        entity.ParentRegion = clone;
                        if (!clone.LabelEntities.Contains(entity))
                            clone.LabelEntities.Add(entity);
                    }
                }
            }
            return clone;
        }

        #region Serialization

        public void Serialize(UdfBinaryWriter writer, UdfSerializationContext context)
        {
            writer.Write(ID);
            writer.Write(Name ?? string.Empty);
            writer.Write(Width);
            writer.Write(Height);
            writer.Write(GenerateEmptyLabelContents);
            writer.Write(HasMirrorLinkedEntities);
            writer.Write(HasRotatedEnds);
            writer.Write(BackColor);
            writer.Write(ForeColor);
        }

        public void Deserialize(UdfBinaryReader reader, UdfSerializationContext context)
        {
            ID = reader.ReadGuid();
            Name = reader.ReadString();
            Width = reader.ReadDouble();
            Height = reader.ReadDouble();
            GenerateEmptyLabelContents = reader.ReadBoolean();
            HasMirrorLinkedEntities = reader.ReadBoolean();
            HasRotatedEnds = reader.ReadBoolean();
            BackColor = reader.ReadColor();
            ForeColor = reader.ReadColor();
        }

        #endregion

        public override string ToString()
        {
            return string.IsNullOrEmpty(Name) ? ID.ToString() : Name;
        }
    }
}
