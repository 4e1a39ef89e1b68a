// Written for the build: the printer adjustments that the parts database holds per part (size, margins
// and gaps per printer driver), indexed by part id when the app starts. 046 holds a class of the same
// name and shape (TORVOVO.BatchPrint.App); the two are one piece (see the report).
using System;
using System.Collections.Generic;
using System.Linq;
using PrintEngine.LabelPartsDB;

namespace TORVOVO.ManageParts.App
{
    public class PrinterPartAdjustmentsExtensions
    {
        private readonly string _sharedPartsComponentPath;
        private readonly ICollection<LabelPartInfo> _parts;
        private Dictionary<Guid, LabelPartInfo> _partsById = new Dictionary<Guid, LabelPartInfo>();

        public PrinterPartAdjustmentsExtensions(string sharedPartsComponentPath, ICollection<LabelPartInfo> parts)
        {
            _sharedPartsComponentPath = sharedPartsComponentPath;
            _parts = parts;
        }

        /// <summary>Indexes the database's parts that carry printer adjustments by id (the first part of an id wins).</summary>
        public void Load()
        {
            _partsById = new Dictionary<Guid, LabelPartInfo>();
            foreach (var part in (_parts ?? Enumerable.Empty<LabelPartInfo>()).Where(p => p.PrinterAdjustments.Any()))
            {
                if (!_partsById.ContainsKey(part.Id))
                {
                    _partsById.Add(part.Id, part);
                }
            }
        }
    }
}
