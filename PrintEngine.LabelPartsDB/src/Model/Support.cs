// Small helpers of the parts model: the Guid index map of the binary cache, the collection type of
// the part list, the base of the print-time adjustments, and the two colour kinds.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml;

namespace PrintEngine.LabelPartsDB
{
    /// <summary>
    /// Maps Guids to their position in the array given to Setup, so that a binary record can
    /// store an index instead of a Guid. An unknown Guid maps to -1.
    /// </summary>
    public class GuidToIndexMapper
    {
        private readonly Dictionary<Guid, int> _indexes = new Dictionary<Guid, int>();

        public void Setup(Guid[] ids)
        {
            _indexes.Clear();
            for (int i = 0; i < ids.Length; i++)
            {
                // The first position of a repeated Guid is kept.
                if (!_indexes.ContainsKey(ids[i]))
                {
                    _indexes.Add(ids[i], i);
                }
            }
        }

        public int GetIndex(Guid id)
        {
            int index;
            return _indexes.TryGetValue(id, out index) ? index : -1;
        }
    }

    /// <summary>
    /// The observable collection used for the part list.
    /// </summary>
    [Serializable]
    public class ObservableCollectionEx<T> : ObservableCollection<T>
    {
        public ObservableCollectionEx()
        {
        }

        public ObservableCollectionEx(IEnumerable<T> items) : base(items)
        {
        }
    }

    /// <summary>
    /// A horizontal and vertical move of a part, in part units, applied at print time.
    /// </summary>
    public abstract class PrintTimePartAdjustmentBase
    {
        public Guid PartId { get; set; }

        public string PartName { get; set; }

        public int HorizontalAdjustment { get; set; }

        public int VerticalAdjustment { get; set; }
    }

    /// <summary>
    /// Colour of the tape (the label stock); written as a TapeColorType element.
    /// </summary>
    [Serializable]
    public class TapeColor : AbstractColor
    {
        public TapeColor() : base("TapeColorType")
        {
        }

        public TapeColor(Guid id) : base(id)
        {
        }

        public TapeColor(TapeColor color) : base(color)
        {
        }

        [Obsolete("The AbstractColor Clone() method is obsolete, use the copy constructor instead.")]
        public override object Clone()
        {
            return new TapeColor(this);
        }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// Colour of a printer ribbon; written as a RibbonColorType element.
    /// </summary>
    [Serializable]
    public class RibbonColor : AbstractColor
    {
        public RibbonColor() : base("RibbonColorType")
        {
        }

        public RibbonColor(Guid id) : base(id)
        {
        }

        public RibbonColor(RibbonColor color) : base(color)
        {
        }

        [Obsolete("The AbstractColor Clone() method is obsolete, use the copy constructor instead.")]
        public override object Clone()
        {
            return new RibbonColor(this);
        }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// Reading helpers for the part records.
    /// </summary>
    internal static class XmlRead
    {
        internal static string Text(XmlNode node, string name, string defaultValue = null)
        {
            var child = node.SelectSingleNode("./" + name);
            if (child != null)
            {
                return child.InnerText;
            }

            var attribute = node.Attributes?[name];
            return attribute != null ? attribute.Value : defaultValue;
        }

        internal static int Int(XmlNode node, string name, int defaultValue = 0)
        {
            var text = Text(node, name);
            return string.IsNullOrWhiteSpace(text) ? defaultValue : XmlConvert.ToInt32(text.Trim());
        }

        internal static double Double(XmlNode node, string name, double defaultValue = 0)
        {
            var text = Text(node, name);
            return string.IsNullOrWhiteSpace(text) ? defaultValue : XmlConvert.ToDouble(text.Trim());
        }

        internal static bool Bool(XmlNode node, string name)
        {
            return BooleanConverter.Convert(node.SelectSingleNode("./" + name) ?? (XmlNode)node.Attributes?[name]);
        }

        internal static Guid Guid(XmlNode node, string name)
        {
            var text = Text(node, name);
            return string.IsNullOrWhiteSpace(text) ? System.Guid.Empty : XmlConvert.ToGuid(text.Trim());
        }

        internal static T Enum<T>(XmlNode node, string name, T defaultValue) where T : struct
        {
            var text = Text(node, name);
            return string.IsNullOrWhiteSpace(text) ? defaultValue : (T)System.Enum.Parse(typeof(T), text.Trim(), true);
        }

        internal static void Write(XmlDocument xmlDoc, XmlNode parent, string name, string value)
        {
            var element = xmlDoc.CreateElement(name);
            element.InnerText = value ?? string.Empty;
            parent.AppendChild(element);
        }

        internal static void Write(XmlDocument xmlDoc, XmlNode parent, string name, int value)
        {
            Write(xmlDoc, parent, name, XmlConvert.ToString(value));
        }

        internal static void Write(XmlDocument xmlDoc, XmlNode parent, string name, double value)
        {
            Write(xmlDoc, parent, name, XmlConvert.ToString(value));
        }

        internal static void Write(XmlDocument xmlDoc, XmlNode parent, string name, bool value)
        {
            Write(xmlDoc, parent, name, XmlConvert.ToString(value));
        }

        internal static void SetAttribute(XmlDocument xmlDoc, XmlNode element, string name, string value)
        {
            var attribute = xmlDoc.CreateAttribute(name);
            attribute.Value = value;
            element.Attributes.Append(attribute);
        }
    }
}
