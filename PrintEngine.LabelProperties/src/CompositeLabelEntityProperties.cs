using System;
using System.Collections.Generic;
using System.Linq;
using PrintEngine.UDF;

namespace PrintEngine.LabelProperties
{
    /// <summary>
    /// Several property sets of one entity kept together (the undo state of an entity).
    /// </summary>
    [Serializable]
    public class CompositeLabelEntityProperties : IEntityProperties, ICloneable
    {
        private readonly List<IEntityProperties> _properties = new List<IEntityProperties>();

        public IEnumerable<IEntityProperties> Properties
        {
            get { return _properties; }
        }

        /// <summary>
        /// The whole document of a rich text (its runs keep fonts that the sets show as mixed),
        /// written back to a rich text by ApplyTo; null for other entities.
        /// </summary>
        public RichTextDocument RichTextDocument { get; set; }

        public bool IsEmpty
        {
            get { return _properties.Count == 0; }
        }

        public void Add(IEntityProperties properties)
        {
            if (properties != null)
                _properties.Add(properties);
        }

        /// <summary>
        /// The first set of the given type (or derived from it), or null.
        /// </summary>
        public IEntityProperties Get(Type propertiesType)
        {
            return _properties.FirstOrDefault(p => propertiesType.IsInstanceOfType(p));
        }

        public void ApplyTo(EntityBase entity)
        {
            var richText = entity as RichTextEntity;
            if (richText != null && RichTextDocument != null)
                richText.Value = RichTextDocument.Clone();
            foreach (var properties in _properties)
                properties.ApplyTo(entity);
        }

        public object Clone()
        {
            var clone = new CompositeLabelEntityProperties { RichTextDocument = RichTextDocument?.Clone() };
            foreach (var properties in _properties)
                clone.Add(properties is ICloneable cloneable ? (IEntityProperties)cloneable.Clone() : properties);
            return clone;
        }

        public override bool Equals(object obj)
        {
            var other = obj as CompositeLabelEntityProperties;
            return other != null && other._properties.Count == _properties.Count
                   && _properties.Zip(other._properties, (a, b) => Equals(a, b)).All(x => x);
        }

        public override int GetHashCode()
        {
            return _properties.Count;
        }
    }
}
