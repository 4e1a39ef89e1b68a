using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace PrintEngine.UDF
{
    /// <summary>
    /// The label contents of a region, kept in label-number order, with the bookkeeping of the
    /// last printable label.
    /// </summary>
    [Serializable]
    public class LabelContentCollection : Collection<LabelContent>
    {
        private int m_lastPrintableLabelNbr;
        [NonSerialized]
        private int m_suppressRemoveEmptyContents;

        public LabelContentCollection()
        {
        }

        /// <summary>A collection holding the same label contents (not copies).</summary>
        public LabelContentCollection(IEnumerable<LabelContent> contents)
        {
            foreach (var content in contents)
                Add(content);

            var source = contents as LabelContentCollection;
            if (source != null)
            {
                m_lastPrintableLabelNbr = source.m_lastPrintableLabelNbr;
                PreserveTrailingContent = source.PreserveTrailingContent;
            }
        }

        /// <summary>
        /// The last label that is printed: the stored value, or a higher label that holds
        /// entities.
        /// </summary>
        public int LastPrintableLabelNbr
        {
            get
            {
                int highestFilled = this.Where(x => !x.IsEmpty).Select(x => x.LabelNumber).DefaultIfEmpty(-1).Max();
                return Math.Max(m_lastPrintableLabelNbr, highestFilled);
            }
            set { m_lastPrintableLabelNbr = value; }
        }

        /// <summary>The stored last printable label number, as the file holds it.</summary>
        public int GetSerializedLastPrintableLabelNbr
        {
            get { return m_lastPrintableLabelNbr; }
        }

        /// <summary>Empty labels up to the last printable one are kept by RemoveEmptyContents.</summary>
        public bool PreserveTrailingContent { get; set; }

        public int GetLastPrintableLabelNbr()
        {
            return LastPrintableLabelNbr;
        }

        /// <summary>Number of labels printed (0 .. last printable).</summary>
        public int GetPrintableLabelQty()
        {
            return LastPrintableLabelNbr + 1;
        }

        /// <summary>Number of labels the collection spans (0 .. highest label number).</summary>
        public int GetLabelQty()
        {
            return Count == 0 ? 0 : this.Max(x => x.LabelNumber) + 1;
        }

        public LabelContent Find(int labelNumber)
        {
            foreach (var content in this)
            {
                if (content.LabelNumber == labelNumber)
                    return content;
            }
            return null;
        }

        public bool TryGetValue(int labelNumber, out LabelContent content)
        {
            content = Find(labelNumber);
            return content != null;
        }

        /// <summary>The label content with the number; created (empty) when missing.</summary>
        public LabelContent CreateLabelContent(int labelNumber)
        {
            var content = Find(labelNumber);
            if (content == null)
            {
                content = new LabelContent(labelNumber);
                Add(content);
            }
            return content;
        }

        public bool IsAllContentEmpty()
        {
            return this.All(x => x.IsEmpty);
        }

        /// <summary>Keeps RemoveEmptyContents from removing anything until the result is disposed.</summary>
        public IDisposable SuppressRemoveEmptyContents()
        {
            m_suppressRemoveEmptyContents++;
            return new SuppressScope(this);
        }

        /// <summary>
        /// Removes the labels without entities (not while suppressed; with PreserveTrailingContent
        /// the empty labels up to the stored last printable one stay).
        /// </summary>
        public void RemoveEmptyContents()
        {
            if (m_suppressRemoveEmptyContents > 0)
                return;

            foreach (var content in this.Where(x => x.IsEmpty).ToList())
            {
                if (PreserveTrailingContent && content.LabelNumber <= m_lastPrintableLabelNbr)
                    continue;
                Remove(content);
            }
        }

        /// <summary>The zone (ZoneId) that holds the entity in any label, or null.</summary>
        public Guid? FindZoneIdByLabelEntity(EntityBase entity)
        {
            if (entity == null)
                return null;

            foreach (var content in this)
            {
                foreach (var zone in content.LabelEntities.OfType<ZoneContainerEntity>())
                {
                    if (zone.LabelEntities.Any(x => x.ID == entity.ID))
                        return zone.ZoneId;
                }
            }
            return null;
        }

        /// <summary>The labels that hold the entity, directly or in a container.</summary>
        public LabelRange FindLabelEntity(EntityBase entity)
        {
            return new LabelRange(FindLabelEntityContents(entity).Select(x => x.LabelNumber));
        }

        public LabelRange GetLabelRange(EntityBase entity)
        {
            return FindLabelEntity(entity);
        }

        public IEnumerable<LabelContent> FindLabelEntityContents(EntityBase entity)
        {
            if (entity == null)
                return Enumerable.Empty<LabelContent>();
            return this.Where(content => content.LabelEntities.FindLabelEntity(entity.ID) != null).ToList();
        }

        /// <summary>Moves the entity to the front (drawn last) in every label that holds it.</summary>
        public void PullToFront(EntityBase entity)
        {
            foreach (var content in this)
            {
                if (content.LabelEntities.Contains(entity))
                    content.LabelEntities.SetIndexToItem(content.LabelEntities.Count - 1, entity);
            }
        }

        /// <summary>Moves the entity to the back (drawn first) in every label that holds it.</summary>
        public void DropToBack(EntityBase entity)
        {
            foreach (var content in this)
            {
                if (content.LabelEntities.Contains(entity))
                    content.LabelEntities.SetIndexToItem(0, entity);
            }
        }

        /// <summary>
        /// Inserts a copy of the source label at the target number; labels from the target on
        /// move up by one.
        /// </summary>
        public LabelContent InsertLabelFromLabel(Region region, int sourceLabelNumber, int targetLabelNumber)
        {
            return InsertLabelFromLabel(region, Find(sourceLabelNumber), targetLabelNumber);
        }

        public LabelContent InsertLabelFromLabel(Region region, LabelContent source, int targetLabelNumber)
        {
            foreach (var content in this.Where(x => x.LabelNumber >= targetLabelNumber).ToList())
                content.LabelNumber++;

            if (m_lastPrintableLabelNbr >= targetLabelNumber)
                m_lastPrintableLabelNbr++;

            var inserted = source != null ? source.DeepClone(false) : new LabelContent();
            inserted.LabelNumber = targetLabelNumber;
            Add(inserted);

            if (region != null)
            {
                foreach (var entity in inserted.LabelEntities)
                {
                    entity.ParentRegion = region;
                    if (!region.LabelEntities.Contains(entity))
                        region.LabelEntities.Add(entity);
                }
            }

            return inserted;
        }

        /// <summary>Keeps the contents in label-number order.</summary>
        protected override void InsertItem(int index, LabelContent item)
        {
            if (item != null && index == Count)
            {
                while (index > 0 && this[index - 1] != null && this[index - 1].LabelNumber > item.LabelNumber)
                    index--;
            }
            base.InsertItem(index, item);
        }

        private sealed class SuppressScope : IDisposable
        {
            private LabelContentCollection _owner;

            public SuppressScope(LabelContentCollection owner)
            {
                _owner = owner;
            }

            public void Dispose()
            {
                if (_owner != null)
                {
                    _owner.m_suppressRemoveEmptyContents--;
                    _owner = null;
                }
            }
        }
    }
}
