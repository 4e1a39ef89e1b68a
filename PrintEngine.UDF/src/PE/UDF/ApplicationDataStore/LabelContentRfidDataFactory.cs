/*
 * Supplies ApplicationData with a new LabelContentRfidData whenever a stored block carries that
 * class's TypeId, once this factory has been passed to RegisterApplicationDataFactory.
 */
using PrintEngine.UDF;
using System;

namespace PE.UDF.ApplicationDataStore
{
    /// <summary>
    /// Liefert die bereitzustellende <see cref="LabelContentRfidData"/>.
    /// </summary>
    public class LabelContentRfidDataFactory : ApplicationDataFactory
    {
        public override Guid DataId
        {
            get { return LabelContentRfidData.TypeId; }
        }

        public override ApplicationData Create()
        {
            return new LabelContentRfidData();
        }
    }
}
