/*
 * Turns one enhanced-metafile record into a managed object, given the record's header as an EMR
 * struct plus a pointer to the record's raw bytes in unmanaged memory. GetMetaRecordFromIType
 * switches on the header's iType. For fixed-size records it marshals the struct straight from the
 * pointer into a record class; for records with a variable-length tail it calls a private getter.
 * Those getters first read a fixed-size struct to learn the element counts, then step the pointer
 * by byte offsets to copy the arrays, using readBytesFromPtr for byte blobs. The pointer must stay
 * valid, and point at the record's first byte, for as long as any getter runs.
 */
using System;
using System.Runtime.InteropServices;
using GDI32Interop = EmfToXaml.Interop.GDI32;

namespace EmfToXaml {
    /// <summary>
    /// Creates managed representations of EMR_ structs.
    /// </summary>
    internal class EMRRecordMarshaler {
        /// <summary>
        /// Header of the record; only its iType is read here, to choose how the rest of the bytes
        /// are interpreted.
        /// </summary>
        GDI32Interop.EMR _emr;
        /// <summary>
        /// Start of the record itself, header included, because every getter marshals its struct
        /// from offset 0 of this pointer.
        /// </summary>
        IntPtr _lpEMFR;

        /// <summary>
        /// Only stores both values; nothing is read until GetMetaRecordFromIType or a getter runs,
        /// so the memory behind lpEMFR must still be alive then.
        /// </summary>
        public EMRRecordMarshaler(GDI32Interop.EMR emr, IntPtr lpEMFR) {
            this._emr = emr;
            this._lpEMFR = lpEMFR;
        }

        /// <summary>
        /// Reads the fixed part of the record, then copies cbData bytes of trailing data from the
        /// offset where the struct declares its Data field.
        /// </summary>
        private object getEMRCOLORMATCHTOTARGET() {
            GDI32Interop.EMRCOLORMATCHTOTARGET rec = (GDI32Interop.EMRCOLORMATCHTOTARGET)Marshal.PtrToStructure(this._lpEMFR, typeof(GDI32Interop.EMRCOLORMATCHTOTARGET));
            // The first array only carries the length cbData; the next line replaces it with the
            // bytes actually read.
            rec.Data = new byte[rec.cbData];
            rec.Data = readBytesFromPtr(this._lpEMFR, Marshal.OffsetOf(rec.GetType(), "Data").ToInt32(), rec.Data.Length);

            return rec;
        }
        /// <summary>
        /// Same pattern as the colour-match getter: fixed struct first, then cbData bytes copied
        /// from the Data field's offset.
        /// </summary>
        private object getEMRCREATECOLORSPACEW() {
            GDI32Interop.EMRCREATECOLORSPACEW rec = (GDI32Interop.EMRCREATECOLORSPACEW)Marshal.PtrToStructure(this._lpEMFR, typeof(GDI32Interop.EMRCREATECOLORSPACEW));
            rec.Data = new byte[rec.cbData];
            rec.Data = readBytesFromPtr(this._lpEMFR, Marshal.OffsetOf(rec.GetType(), "Data").ToInt32(), rec.Data.Length);

            return rec;
        }
        /// <summary>
        /// Builds the palette record by hand because the entry count is only known at run time. The
        /// fixed header is read through the _TEMP layout, and the entries are then read one by one.
        /// </summary>
        private EmfMetaRecord getEMRCREATEPALETTE() {
            GDI32Interop.EMRCREATEPALETTE rec = new GDI32Interop.EMRCREATEPALETTE();
            rec.lgpl = new GDI32Interop.LOGPALETTE();

            GDI32Interop.EMRCREATEPALETTE_TEMP temp = (GDI32Interop.EMRCREATEPALETTE_TEMP)Marshal.PtrToStructure(this._lpEMFR, typeof(GDI32Interop.EMRCREATEPALETTE_TEMP));
            rec.emr = temp.emr;
            rec.ihPal = temp.ihPal;

            rec.lgpl.palNumEntries = temp.lgpl.palNumEntries;
            //create an array to fit the numbers of PaletteEntries specified in this record
            rec.lgpl.palPalEntry = new GDI32Interop.PALETTEENTRY[rec.lgpl.palNumEntries];

            // Byte offset of the embedded LOGPALETTE inside the record, so tmpPtr points at the
            // start of that palette.
            int paletteEntryOffset = Marshal.OffsetOf(temp.GetType(), "lgpl").ToInt32();
            IntPtr tmpPtr = IntPtr.Add(this._lpEMFR, paletteEntryOffset);

            // Offset of the first entry inside LOGPALETTE; entries are then taken 4 bytes apart,
            // the size of a PALETTEENTRY (red, green, blue, flags).
            int palOffset = Marshal.OffsetOf(temp.lgpl.GetType(), "palPalEntry").ToInt32();

            //read an array of PALETTEENTRYs into the rec
            for (int i = 0; i < rec.lgpl.palNumEntries; i++) {
                // For example, entry 2 sits at tmpPtr + palOffset + 8.
                IntPtr elementPtr = IntPtr.Add(tmpPtr, palOffset + i * 4);
                rec.lgpl.palPalEntry[i] = (GDI32Interop.PALETTEENTRY)Marshal.PtrToStructure(elementPtr, typeof(GDI32Interop.PALETTEENTRY));
            }

            return new EmfToXaml.CreatePalette(rec);
        }
        /// <summary>
        /// Copies cbRgnData bytes of region data from the RgnData field's offset, then wraps the
        /// record in an ExtSelectClipRegion.
        /// </summary>
        private EmfMetaRecord getEMREXTSELECTCLIPRGN() {
            GDI32Interop.EMREXTSELECTCLIPRGN rec = (GDI32Interop.EMREXTSELECTCLIPRGN)Marshal.PtrToStructure(this._lpEMFR, typeof(GDI32Interop.EMREXTSELECTCLIPRGN));
            rec.RgnData = new byte[rec.cbRgnData];
            rec.RgnData = readBytesFromPtr(this._lpEMFR, Marshal.OffsetOf(rec.GetType(), "RgnData").ToInt32(), rec.RgnData.Length);

            return new EmfToXaml.ExtSelectClipRegion(rec);
        }
        /// <summary>
        /// Same region-data copy as the clip-region getter, but returns the raw struct instead of a
        /// record class.
        /// </summary>
        private object getEMRFILLRGN() {
            GDI32Interop.EMRFILLRGN rec = (GDI32Interop.EMRFILLRGN)Marshal.PtrToStructure(this._lpEMFR, typeof(GDI32Interop.EMRFILLRGN));
            rec.RgnData = new byte[rec.cbRgnData];
            rec.RgnData = readBytesFromPtr(this._lpEMFR, Marshal.OffsetOf(rec.GetType(), "RgnData").ToInt32(), rec.RgnData.Length);

            return rec;
        }
        /// <summary>
        /// Same region-data copy, returning the raw struct.
        /// </summary>
        private object getEMRFRAMERGN() {
            GDI32Interop.EMRFRAMERGN rec = (GDI32Interop.EMRFRAMERGN)Marshal.PtrToStructure(this._lpEMFR, typeof(GDI32Interop.EMRFRAMERGN));
            rec.RgnData = new byte[rec.cbRgnData];
            rec.RgnData = readBytesFromPtr(this._lpEMFR, Marshal.OffsetOf(rec.GetType(), "RgnData").ToInt32(), rec.RgnData.Length);

            return rec;
        }
        /// <summary>
        /// The comment payload is cbData bytes from the Data field's offset; the filled struct is
        /// wrapped in a GdiComment.
        /// </summary>
        private EmfToXaml.GdiComment getEMRGDICOMMENT() {
            GDI32Interop.EMRGDICOMMENT rec = (GDI32Interop.EMRGDICOMMENT)Marshal.PtrToStructure(this._lpEMFR, typeof(GDI32Interop.EMRGDICOMMENT));
            rec.Data = new byte[rec.cbData];
            rec.Data = readBytesFromPtr(this._lpEMFR, Marshal.OffsetOf(rec.GetType(), "Data").ToInt32(), rec.Data.Length);

            return new EmfToXaml.GdiComment(rec);
        }
        /// <summary>
        /// Marshals only the fixed struct; nothing following it in the record is copied.
        /// </summary>
        private object getEMRGRADIENTFILL() {
            GDI32Interop.EMRGRADIENTFILL rec = (GDI32Interop.EMRGRADIENTFILL)Marshal.PtrToStructure(this._lpEMFR, typeof(GDI32Interop.EMRGRADIENTFILL));

            return rec;
        }
        /// <summary>
        /// Same region-data copy, returning the raw struct.
        /// </summary>
        private object getEMRINVERTRGN() {
            GDI32Interop.EMRINVERTRGN rec = (GDI32Interop.EMRINVERTRGN)Marshal.PtrToStructure(this._lpEMFR, typeof(GDI32Interop.EMRINVERTRGN));
            rec.RgnData = new byte[rec.cbRgnData];
            rec.RgnData = readBytesFromPtr(this._lpEMFR, Marshal.OffsetOf(rec.GetType(), "RgnData").ToInt32(), rec.RgnData.Length);

            return rec;
        }
        /// <summary>
        /// The fixed header is 28 bytes: an 8-byte EMR, a 16-byte bounding RECTL and the 4-byte
        /// point count. After it come cptl POINTLs and then cptl type bytes, one per point.
        /// </summary>
        private object getEMRPOLYDRAW() {
            GDI32Interop.EMRPOLYDRAW_TEMP temp = (GDI32Interop.EMRPOLYDRAW_TEMP)Marshal.PtrToStructure(this._lpEMFR, typeof(GDI32Interop.EMRPOLYDRAW_TEMP));

            GDI32Interop.EMRPOLYDRAW rec = new GDI32Interop.EMRPOLYDRAW();
            rec.rclBounds = temp.rclBounds;
            rec.cptl = temp.cptl;
            rec.emr = temp.emr;
            rec.aptl = new Interop.POINTL[temp.cptl];
            rec.abTypes = new byte[temp.cptl];

            int count = 28; //offset in struct + size of the above defined data
            for (int i = 0; i < temp.cptl; i++) {
                // With cptl = 3 and 8-byte POINTLs, the points are read at offsets 28, 36 and 44.
                IntPtr elementPtr = IntPtr.Add(this._lpEMFR, count + i * Marshal.SizeOf(typeof(Interop.POINTL)));
                rec.aptl[i] = (Interop.POINTL)Marshal.PtrToStructure(elementPtr, typeof(Interop.POINTL));
            }

            //the byte array follows the POINTL array in the structure
            rec.abTypes = readBytesFromPtr(this._lpEMFR, 28 + (int)(temp.cptl * Marshal.SizeOf(typeof(Interop.POINTL))), (int)temp.cptl);
            // Continuing that example, the three type bytes are copied from offset 28 + 24 = 52.
            return rec;
        }
        /// <summary>
        /// Same layout as the 32-bit variant, but with POINTS of two 16-bit values, 4 bytes each.
        /// With cpts = 3, the points are read at 28, 32 and 36, and the type bytes start at 40.
        /// </summary>
        private object getEMRPOLYDRAW16() {
            GDI32Interop.EMRPOLYDRAW16_TEMP temp = (GDI32Interop.EMRPOLYDRAW16_TEMP)Marshal.PtrToStructure(this._lpEMFR, typeof(GDI32Interop.EMRPOLYDRAW16_TEMP));

            GDI32Interop.EMRPOLYDRAW16 rec = new GDI32Interop.EMRPOLYDRAW16();
            rec.rclBounds = temp.rclBounds;
            rec.cpts = temp.cpts;
            rec.emr = temp.emr;
            rec.apts = new Interop.POINTS[temp.cpts];
            rec.abTypes = new byte[temp.cpts];

            int count = 28; //offset in struct + size of the above defined data
            for (int i = 0; i < temp.cpts; i++) {
                IntPtr elementPtr = IntPtr.Add(this._lpEMFR, count + i * Marshal.SizeOf(typeof(Interop.POINTS)));
                rec.apts[i] = (Interop.POINTS)Marshal.PtrToStructure(elementPtr, typeof(Interop.POINTS));
            }

            //the byte array follows the POINTS array in the structur
            rec.abTypes = readBytesFromPtr(this._lpEMFR, 28 + (int)(temp.cpts * Marshal.SizeOf(typeof(Interop.POINTS))), (int)temp.cpts);
            return rec;
        }
        /// <summary>
        /// Reads cptl points that start right after the same 28-byte header; the stride of 8 is the
        /// size of a POINTL (two 32-bit values).
        /// </summary>
        private object getEMRPOLYLINE() {
            GDI32Interop.EMRPOLYLINE_TEMP temp = (GDI32Interop.EMRPOLYLINE_TEMP)Marshal.PtrToStructure(this._lpEMFR, typeof(GDI32Interop.EMRPOLYLINE_TEMP));

            GDI32Interop.EMRPOLYLINE rec = new GDI32Interop.EMRPOLYLINE();
            rec.rclBounds = temp.rclBounds;
            rec.cptl = temp.cptl;
            rec.emr = temp.emr;
            rec.aptl = new Interop.POINTL[temp.cptl];

            int count = 28;
            for (int i = 0; i < temp.cptl; i++) {
                IntPtr elementPtr = IntPtr.Add(this._lpEMFR, count + i * 8);
                rec.aptl[i] = (Interop.POINTL)Marshal.PtrToStructure(elementPtr, typeof(Interop.POINTL));
            }

            return rec;
        }
        /// <summary>
        /// Returns the struct itself rather than a record class, because GetMetaRecordFromIType
        /// wraps it in a Polygon; each point here is a 4-byte POINTS.
        /// </summary>
        private GDI32Interop.EMRPOLYLINE16 getEMRPOLYLINE16() {
            GDI32Interop.EMRPOLYLINE16_TEMP temp = (GDI32Interop.EMRPOLYLINE16_TEMP)Marshal.PtrToStructure(this._lpEMFR, typeof(GDI32Interop.EMRPOLYLINE16_TEMP));

            GDI32Interop.EMRPOLYLINE16 rec = new GDI32Interop.EMRPOLYLINE16();
            rec.rclBounds = temp.rclBounds;
            rec.cpts = temp.cpts;
            rec.emr = temp.emr;
            rec.apts = new Interop.POINTS[temp.cpts];

            int count = 28;
            for (int i = 0; i < temp.cpts; i++) {
                IntPtr elementPtr = IntPtr.Add(this._lpEMFR, count + i * Marshal.SizeOf(typeof(Interop.POINTS)));
                rec.apts[i] = (Interop.POINTS)Marshal.PtrToStructure(elementPtr, typeof(Interop.POINTS));
            }

            return rec;
        }
        /// <summary>
        /// This record's header holds two counts, nPolys and cpts, which take it to 32 bytes. After
        /// it come nPolys 32-bit counts and then cpts POINTS.
        /// </summary>
        private EmfToXaml.PolyPolygon getEMRPOLYPOLYLINE16() {
            GDI32Interop.EMRPOLYPOLYLINE16_TEMP temp = (GDI32Interop.EMRPOLYPOLYLINE16_TEMP)Marshal.PtrToStructure(this._lpEMFR, typeof(GDI32Interop.EMRPOLYPOLYLINE16_TEMP));

            GDI32Interop.EMRPOLYPOLYLINE16 rec = new GDI32Interop.EMRPOLYPOLYLINE16();
            rec.rclBounds = temp.rclBounds;
            rec.cpts = temp.cpts;
            rec.emr = temp.emr;
            rec.nPolys = temp.nPolys;
            rec.aPolyCounts = new UInt32[temp.nPolys];
            rec.apts = new Interop.POINTS[temp.cpts];

            int count = 28; //offset in struct + size of the above defined data
            for (int i = 0; i < temp.nPolys; i++) {
                // The offset is advanced before each read, so the first count is read at 32 rather
                // than 28. With nPolys = 2, the counts come from 32 and 36.
                count = count + Marshal.SizeOf(typeof(UInt32));
                IntPtr elementPtr = IntPtr.Add(this._lpEMFR, count);
                rec.aPolyCounts[i] = (UInt32)Marshal.PtrToStructure(elementPtr, typeof(UInt32));
            }

            // After the loop, count points at the last count read (36 in that example); adding 4
            // moves it to 40, where the first point starts.
            count = count + Marshal.SizeOf(typeof(UInt32)); //added offset
            for (int i = 0; i < temp.cpts; i++) {
                IntPtr elementPtr = IntPtr.Add(this._lpEMFR, count + i * Marshal.SizeOf(typeof(Interop.POINTS)));
                rec.apts[i] = (Interop.POINTS)Marshal.PtrToStructure(elementPtr, typeof(Interop.POINTS));
            }

            return new EmfToXaml.PolyPolygon(rec);
        }

        //Converts the GDI32Interop.EMR.iType property to a specialized EmfMetaRecord
        //This function marshalls the struct with the correct struct layout as specified in the MSDN documentation
        internal EmfMetaRecord GetMetaRecordFromIType() {

            // Cases that return a class marshal the whole fixed record straight from the pointer;
            // cases that call a getter need its variable-length handling. Some cases read a struct
            // whose name differs from the class they build, so the bytes are interpreted with that
            // struct's layout.
            switch (this._emr.iType) {
                #region implemented types
                // The marshaled struct is passed to the record class's constructor; this is the
                // same pattern as in every case below that builds a class.
                case 37:
                    return new SelectObject((GDI32Interop.EMRSELECTOBJECT)Marshal.PtrToStructure(this._lpEMFR, typeof(GDI32Interop.EMRSELECTOBJECT)));
                case 38:
                    return new CreatePen((GDI32Interop.EMRCREATEPEN)Marshal.PtrToStructure(this._lpEMFR, typeof(GDI32Interop.EMRCREATEPEN)));
                case 39:
                    return new CreateBrushIndirect((GDI32Interop.EMRCREATEBRUSHINDIRECT)Marshal.PtrToStructure(this._lpEMFR, typeof(GDI32Interop.EMRCREATEBRUSHINDIRECT)));
                case 40:
                    // Reuses the EMRSELECTOBJECT layout to read this record before handing it to
                    // DeleteObject.
                    return new DeleteObject((GDI32Interop.EMRSELECTOBJECT)Marshal.PtrToStructure(this._lpEMFR, typeof(GDI32Interop.EMRSELECTOBJECT)));
                case 42:
                    return new Ellipse((GDI32Interop.EMRELLIPSE)Marshal.PtrToStructure(this._lpEMFR, typeof(GDI32Interop.EMRELLIPSE)));
                case 48:
                    return new SelectPalette((GDI32Interop.EMRSELECTPALETTE)Marshal.PtrToStructure(this._lpEMFR, typeof(GDI32Interop.EMRSELECTPALETTE)));
                case 49:
                    return this.getEMRCREATEPALETTE();

                // the following cases are resulting in a default result
                case 28:
                // These types produce a plain EmfMetaRecord and read nothing beyond the header.
                case 52:
                case 59:
                case 60:
                case 61:
                case 65:
                case 66:
                case 68:
                    return new EmfMetaRecord();

                case 9:
                    return new SetWindowExtEx((GDI32Interop.EMRSETVIEWPORTEXTEX)Marshal.PtrToStructure(this._lpEMFR, typeof(GDI32Interop.EMRSETVIEWPORTEXTEX)));
                case 10:
                    return new SetWindowOrgEx((GDI32Interop.EMRSETVIEWPORTORGEX)Marshal.PtrToStructure(this._lpEMFR, typeof(GDI32Interop.EMRSETVIEWPORTORGEX)));
                case 11:
                    return new SetViewPortExtEx((GDI32Interop.EMRSETVIEWPORTEXTEX)Marshal.PtrToStructure(this._lpEMFR, typeof(GDI32Interop.EMRSETVIEWPORTEXTEX)));
                case 12:
                    return new SetViewPortOrgEx((GDI32Interop.EMRSETVIEWPORTORGEX)Marshal.PtrToStructure(this._lpEMFR, typeof(GDI32Interop.EMRSETVIEWPORTORGEX)));
                case 17:
                    // Cases 17 to 20 all read the EMRSELECTCLIPPATH layout and differ only in
                    // which class receives it.
                    return new SetMapMode((GDI32Interop.EMRSELECTCLIPPATH)Marshal.PtrToStructure(this._lpEMFR, typeof(GDI32Interop.EMRSELECTCLIPPATH)));
                case 18:
                    return new SetBackMode((GDI32Interop.EMRSELECTCLIPPATH)Marshal.PtrToStructure(this._lpEMFR, typeof(GDI32Interop.EMRSELECTCLIPPATH)));
                case 19:
                    return new SetPolyFillMode((GDI32Interop.EMRSELECTCLIPPATH)Marshal.PtrToStructure(this._lpEMFR, typeof(GDI32Interop.EMRSELECTCLIPPATH)));
                case 20:
                    return new SetROP2((GDI32Interop.EMRSELECTCLIPPATH)Marshal.PtrToStructure(this._lpEMFR, typeof(GDI32Interop.EMRSELECTCLIPPATH)));
                case 24:
                    return new SetTextColor((GDI32Interop.EMRSETTEXTCOLOR)Marshal.PtrToStructure(this._lpEMFR, typeof(GDI32Interop.EMRSETTEXTCOLOR)));
                // Uses the same struct layout as case 24 and hands it to SetBackColor.
                case 25:
                    return new SetBackColor((GDI32Interop.EMRSETTEXTCOLOR)Marshal.PtrToStructure(this._lpEMFR, typeof(GDI32Interop.EMRSETTEXTCOLOR)));
                // Type 1 gets the same UnknowMetaRecord as any value not listed in the switch.
                case 1:
                    return new UnknowMetaRecord();
                case 70:
                    return this.getEMRGDICOMMENT();

                case 75:
                    return this.getEMREXTSELECTCLIPRGN();

                case 86:
                    // The struct from the polyline getter is wrapped here, so this case yields a
                    // Polygon.
                    return new Polygon(this.getEMRPOLYLINE16());
                case 91:
                    return this.getEMRPOLYPOLYLINE16();
                    #endregion
            }

            // Reached for every iType not matched above.
            return new UnknowMetaRecord();
        }
        /// <summary>
        /// Copies count bytes one at a time, starting offSet bytes past the record start. A count
        /// of zero gives an empty array.
        /// </summary>
        private byte[] readBytesFromPtr(IntPtr ptr, int offSet, int count) {
            byte[] bytes = new byte[count]; //allocate buffer

            for (int i = 0; i < count; i++) {
                bytes[i] = Marshal.ReadByte(this._lpEMFR, i + offSet);
            }
            return bytes;
        }
    }
}
