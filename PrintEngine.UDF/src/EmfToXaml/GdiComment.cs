/*
 * Keeps the data bytes of a GDI comment record and exposes them through Comment.
 */
using static EmfToXaml.Interop.GDI32;

namespace EmfToXaml {
    public class GdiComment : EmfMetaRecord {
        private byte[] _comment;

        internal GdiComment(EMRGDICOMMENT record) {
            this._comment = record.Data;
        }

        public byte[] Comment {
            get {
                return _comment;
            }
        }
    }
}
