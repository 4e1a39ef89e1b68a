/*
 * Plain settable data holder: created and deleted entities, each paired with an int, plus old and
 * new across-zone copy ids.
 */
namespace TORVOVO.Common.Components
{
    using PrintEngine.UDF;

    using System;
    using System.Collections.Generic;

    public class UndoHistoryCopyObjectsAcrossZoneModel
    {
        public IEnumerable<Tuple<EntityBase, int>> CreatedEntities { get; set; }
        public IEnumerable<Tuple<EntityBase, int>> DeletedEntities { get; set; }
        public Guid NewAcrossZoneObjectCopyId { get; set; }
        public Guid OldAcrossZoneObjectCopyId { get; set; }
    }
}
