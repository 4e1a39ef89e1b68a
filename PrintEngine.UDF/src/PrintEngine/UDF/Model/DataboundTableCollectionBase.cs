using System;
using System.Collections.ObjectModel;
using System.Linq;
using PrintEngine.UDF.LinkedData;

namespace PrintEngine.UDF.Obsolete.LinkedData
{
    /// <summary>
    /// Base of the legacy collection of data-bound tables of a region (Region.DataboundTables);
    /// the legacy-data assembly creates it through Region.DataboundTableCollectionFactory.
    /// </summary>
    [Serializable]
    [Obsolete("Class obsolete - do not use. Class is saved for the deserialization of older design files.")]
    public abstract class DataboundTableCollectionBase : Collection<IDataboundTable>, IDataboundTableCollection
    {
        public abstract IDataboundTable FindDataboundTableBySchemeID(Guid schemeId);

        public abstract IDataboundColumn FindDataboundColumnByID(Guid columnId);

        public virtual IDataboundTable FindTableByColumnId(Guid columnRefID)
        {
            // Returns the first table that holds the column, or null when no table does.
            return this.FirstOrDefault(table => table.FindDataboundColumnById(columnRefID) != null);
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public virtual object Clone()
        {
            // Activator.CreateInstance needs the concrete subclass to have a public parameterless
            // constructor, and the clone keeps the same runtime type. Each table is cloned, so the
            // copy shares no tables with this collection.
            var clone = (DataboundTableCollectionBase)Activator.CreateInstance(GetType());
            foreach (var table in this)
                clone.Add((IDataboundTable)table.Clone());
            return clone;
        }
    }
}
