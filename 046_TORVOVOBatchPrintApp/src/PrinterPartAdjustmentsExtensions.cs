// Written for the build: gives a label file's part the printer adjustments (size, margins, gaps per
// printer driver) that the parts database now holds for it, so that a file saved before an
// adjustment changed prints with the current one. Parts the database does not know keep their own.
using System;
using System.Collections.Generic;
using System.Linq;
using PrintEngine.LabelPartsDB;

namespace TORVOVO.BatchPrint.App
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
