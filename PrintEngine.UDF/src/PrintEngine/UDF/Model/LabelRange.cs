using System;
using System.Collections.Generic;
using System.Linq;

namespace PrintEngine.UDF
{
    /// <summary>
    /// A sorted set of label numbers (e.g. the labels an entity was removed from).
    /// </summary>
    [Serializable]
    public class LabelRange
    {
        private readonly SortedSet<int> m_labels = new SortedSet<int>();

        public LabelRange()
        {
        }

        public LabelRange(IEnumerable<int> labels)
        {
            foreach (var label in labels)
                m_labels.Add(label);
        }

        public IEnumerable<int> Labels
        {
            get { return m_labels; }
        }

        public int Count
        {
            get { return m_labels.Count; }
        }

        public void AddLabel(int labelNumber)
        {
            m_labels.Add(labelNumber);
        }

        public void RemoveLabel(int labelNumber)
        {
            m_labels.Remove(labelNumber);
        }

        /// <summary>Adds start, start + step, ... up to end (inclusive).</summary>
        public void AddLabelRange(int start, int end, int step)
        {
            if (step <= 0)
                step = 1;
            for (int i = start; i <= end; i += step)
                m_labels.Add(i);
        }

        /// <summary>The lowest label number, or -1 for an empty range.</summary>
        public int FindFirstLabelNbr()
        {
            return m_labels.Count == 0 ? -1 : m_labels.Min;
        }

        public bool Contains(int labelNumber)
        {
            return m_labels.Contains(labelNumber);
        }

        /// <summary>Shifts all labels so that the first one becomes the given number.</summary>
        public void OffsetStartLabelTo(int startLabelNumber)
        {
            if (m_labels.Count == 0)
                return;
            int offset = startLabelNumber - m_labels.Min;
            var shifted = m_labels.Select(x => x + offset).ToList();
            m_labels.Clear();
            foreach (var label in shifted)
                m_labels.Add(label);
        }

        public LabelRange Clone()
        {
            return new LabelRange(m_labels);
        }
    }
}
