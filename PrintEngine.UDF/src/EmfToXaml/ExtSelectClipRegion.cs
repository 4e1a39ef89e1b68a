/*
 * Holds one clip-region selection record. The record's integer mode becomes a RegionSelectionMode,
 * and its raw region bytes are exposed as given.
 */
using System;
using static EmfToXaml.Interop.GDI32;

namespace EmfToXaml {
    public class ExtSelectClipRegion : EmfMetaRecord {
        private RegionSelectionMode _mode;
        private byte[] _regionData;

        internal ExtSelectClipRegion(EMREXTSELECTCLIPRGN record) {
            // Enum.ToObject does not validate, so an integer with no named member still becomes a
            // mode value rather than throwing.
            this._mode = (RegionSelectionMode)Enum.ToObject(typeof(RegionSelectionMode), record.iMode);
            this._regionData = record.RgnData;
        }

        public RegionSelectionMode Mode {
            get {
                return this._mode;
            }
        }

        public byte[] RegionData {
            get {
                return this._regionData;
            }
        }
    }
}
