/*
 * Supplies ApplicationData with a new LabelContentGraphicPicklistData whenever a stored block
 * carries that class's TypeId, once this factory has been passed to
 * RegisterApplicationDataFactory.
 */
using PrintEngine.UDF;
using System;

namespace PE.UDF.ApplicationDataStore
{
    /// <summary>
    /// Liefert die bereitzustellende <see cref="LabelContentGraphicPicklistData"/>.
    /// </summary>
    public class LabelContentGraphicPicklistFactory : ApplicationDataFactory
    {
        public override Guid DataId
        {
            get { return LabelContentGraphicPicklistData.TypeId; }
        }

        public override ApplicationData Create()
        {
            return new LabelContentGraphicPicklistData();
        }
    }
}
