using System;
using System.Collections.Generic;
using System.Linq;

namespace TORVOVO.Common.Components
{
    /// <summary>
    /// A site named in label metadata, with the areas and equipment found under it. Two sites
    /// with the same name (ignoring case) are equal.
    /// </summary>
    public class FileMetadataSite : IEquatable<FileMetadataSite>
    {
        private readonly List<FileMetadataArea> _areas = new List<FileMetadataArea>();

        /// <summary>The site's areas as they were added (the batch print save page lists them).</summary>
        public IEnumerable<FileMetadataArea> AreaList => _areas;

        public FileMetadataSite(string name)
        {
            Name = name;
        }

        public string Name { get; }

        /// <summary>
        /// Adds the metadata's area and equipment; true when either was new.
        /// </summary>
        public bool AddMetadata(IMetadataBase metadata)
        {
            if (metadata == null || string.IsNullOrEmpty(metadata.Area))
            {
                return false;
            }

            bool added = false;
            FileMetadataArea area = GetArea(metadata.Area);
            if (area == null)
            {
                area = new FileMetadataArea(metadata.Area);
                _areas.Add(area);
                added = true;
            }

            return area.AddEquipment(metadata.Equipment) || added;
        }

        public FileMetadataArea GetArea(string areaName)
        {
            return _areas.FirstOrDefault(a => string.Equals(a.Name, areaName, StringComparison.OrdinalIgnoreCase));
        }

        public IEnumerable<FileMetadataArea> GetSortedAreaList()
        {
            return _areas.OrderBy(a => a.Name);
        }

        public bool Equals(FileMetadataSite other)
        {
            return other != null && string.Equals(Name, other.Name, StringComparison.OrdinalIgnoreCase);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as FileMetadataSite);
        }

        public override int GetHashCode()
        {
            return (Name ?? string.Empty).ToUpperInvariant().GetHashCode();
        }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// An area of a site, with the equipment named under it.
    /// </summary>
    public class FileMetadataArea
    {
        private readonly List<string> _equipment = new List<string>();

        /// <summary>The area's equipment as it was added.</summary>
        public IEnumerable<string> EquipmentList => _equipment;

        public FileMetadataArea(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public bool AddEquipment(string equipment)
        {
            if (string.IsNullOrEmpty(equipment) || _equipment.Contains(equipment, StringComparer.OrdinalIgnoreCase))
            {
                return false;
            }

            _equipment.Add(equipment);
            return true;
        }

        public IEnumerable<string> GetSortedEquipmentList()
        {
            return _equipment.OrderBy(e => e);
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
