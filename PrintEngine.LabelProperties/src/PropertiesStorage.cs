using System;
using System.Collections.Generic;
using System.Linq;
using PrintEngine.UDF;

namespace PrintEngine.LabelProperties
{
    /// <summary>
    /// Reads every property set that applies to an entity (one holder per set) and writes them
    /// to other entities: the copy/paste of formatting, column formats and undo snapshots.
    /// </summary>
    [Serializable]
    public class PropertiesStorage : IPropertiesStorage
    {
        private List<IPropertyHolder> _propertyHolders = new List<IPropertyHolder>();

        public IEnumerable<IPropertyHolder> PropertyHolders
        {
            get { return _propertyHolders; }
        }

        /// <summary>
        /// A new holder of each kind, in the order they are read and written.
        /// </summary>
        public static IEnumerable<EntityPropertiesBase> CreateHolders()
        {
            yield return new EntityPropertyHolder();
            yield return new LabelEntityPropertyHolder();
            yield return new FontPropertyHolder();
            yield return new RichTextPropertyHolder();
            yield return new BarcodePropertyHolder();
            yield return new StackedTextPropertyHolder();
            yield return new PolyLinePropertyHolder();
        }

        public void LoadFrom(EntityBase entity)
        {
            LoadFrom(new[] { entity });
        }

        public void LoadFrom(IEnumerable<EntityBase> entities)
        {
            var list = entities.Where(e => e != null).ToList();
            _propertyHolders = CreateHolders()
                .Where(h => list.Any(h.IsAcceptableEntity))
                .Select(h => { h.LoadFromEntities(list); return (IPropertyHolder)h; })
                .ToList();
        }

        public void ApplyTo(EntityBase entity)
        {
            foreach (var holder in _propertyHolders)
                holder.CloneNewState().ApplyTo(entity);
        }

        /// <summary>
        /// The loaded values as one composite snapshot.
        /// </summary>
        public CompositeLabelEntityProperties ToCompositeProperties()
        {
            var composite = new CompositeLabelEntityProperties();
            foreach (var holder in _propertyHolders)
                composite.Add(holder.CloneNewState());
            return composite;
        }
    }
}
