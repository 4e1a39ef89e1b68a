// Written for the build: the printer adjustments (size, margins, gaps per printer driver) that the
// parts database holds per part, indexed by part id when an app starts (batch print, manage parts);
// gives a label file's part the current ones, so that a file saved before an adjustment changed
// prints with the current one. Parts the database does not know keep their own.
using System;
using System.Collections.Generic;
using System.Linq;
using PrintEngine.LabelPartsDB;

namespace TORVOVO.Common.Components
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

        /// <summary>Indexes the database's parts by id (the first part of an id wins).</summary>
        public void Load()
        {
            _partsById = new Dictionary<Guid, LabelPartInfo>();
            foreach (var part in _parts ?? Enumerable.Empty<LabelPartInfo>())
            {
                if (!_partsById.ContainsKey(part.Id))
                {
                    _partsById.Add(part.Id, part);
                }
            }
        }

        public LabelPartInfo GetLabelPartWithLatestAdjustment(LabelPartInfo partInfo)
        {
            if (partInfo == null || !_partsById.TryGetValue(partInfo.Id, out LabelPartInfo databasePart) || !databasePart.PrinterAdjustments.Any())
            {
                return partInfo;
            }

            LabelPartInfo result = partInfo.Clone();
            result.PrinterAdjustments.Clear();
            foreach (var adjustment in databasePart.PrinterAdjustments)
            {
                result.PrinterAdjustments.Add(new PrinterAdjustment(adjustment));
            }

            return result;
        }
    }
}
