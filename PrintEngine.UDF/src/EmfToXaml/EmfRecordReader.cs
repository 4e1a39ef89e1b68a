using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using GDI32Interop = EmfToXaml.Interop.GDI32;

namespace EmfToXaml
{
    /// <summary>
    /// Reads the records of an enhanced metafile from its bytes (the EMF layout: records one after
    /// another, each starting with its type and its size in bytes, from EMR_HEADER to EMR_EOF),
    /// turns each into an EmfMetaRecord and hands the device context state on from record to record.
    /// </summary>
    public static class EmfRecordReader
    {
        // The marshaling structs end in one-element arrays and may read a few bytes past a short record.
        private const int Padding = 64;

        /// <summary>
        /// Reads the records of the metafile bytes, as GDI32.GetEnhMetaFileBits or an .emf file gives them.
        /// </summary>
        /// <param name="data">The metafile bytes.</param>
        /// <returns>The records in file order, each holding the context in force after it.</returns>
        public static IList<EmfMetaRecord> Read(byte[] data)
        {
            List<EmfMetaRecord> records = new List<EmfMetaRecord>();
            MetaFileContext context = new MetaFileContext();
            byte[] buffer = new byte[data.Length + Padding];
            Buffer.BlockCopy(data, 0, buffer, 0, data.Length);

            GCHandle handle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
            try
            {
                int offset = 0;
                while (offset + Marshal.SizeOf(typeof(GDI32Interop.EMR)) <= data.Length)
                {
                    IntPtr lpEMFR = IntPtr.Add(handle.AddrOfPinnedObject(), offset);
                    GDI32Interop.EMR emr = (GDI32Interop.EMR)Marshal.PtrToStructure(lpEMFR, typeof(GDI32Interop.EMR));
                    if (emr.nSize < 8 || emr.nSize > data.Length - offset)
                    {
                        break;
                    }

                    EmfMetaRecord record = new EMRRecordMarshaler(emr, lpEMFR).GetMetaRecordFromIType();
                    record.Context = context;
                    record.ChangeContext();
                    context = record.Context;
                    records.Add(record);

                    if (emr.iType == GDI32Interop.EMR_EOF)
                    {
                        break;
                    }
                    offset += (int)emr.nSize;
                }
            }
            finally
            {
                handle.Free();
            }
            return records;
        }
    }
}
