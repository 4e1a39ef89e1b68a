/*
 * Declares the managed side of the Windows GDI metafile API: the EMF record type codes, the
 * object-type, pen-style, graphics-mode and transform-mode constants, P/Invoke entry points into
 * gdi32.dll, and managed mirrors of native record and header layouts. The pieces follow the GDI
 * order of use. A metafile handle comes from GetEnhMetaFile, CopyEnhMetaFile or
 * SetWinMetaFileBits. EnumEnhMetaFile then hands each record to an ENHMFENUMPROC callback, and the
 * record's EMR.iType is compared with the EMR_* codes to choose the struct that maps its bytes.
 * Every record struct begins with an EMR header, so type and size can be read before the rest.
 * Handles from the Get, Copy and Set calls belong to the caller and are released with
 * DeleteEnhMetaFile or DeleteMetaFile.
 */
namespace EmfToXaml.Interop;

using System;
using System.Drawing;
using System.Runtime.InteropServices;

/// <summary>
/// A holder with only constants, static externs and nested types; it has no instance fields, so an
/// instance, serialized or not, carries no data.
/// </summary>
[Serializable]
public class GDI32
{
    /// <summary>
    /// Flag for EMRCOLORMATCHTOTARGET.dwFlags; like CREATECOLORSPACE_EMBEDED and
    /// SETICMPROFILE_EMBEDED, a set value means the color profile bytes travel inside the record's
    /// Data array instead of only being named there.
    /// </summary>
    public const int COLORMATCHTOTARGET_EMBEDED = 1;

    public const int CREATECOLORSPACE_EMBEDED = 1;

    /// <summary>
    /// Equals the SizeConst on EXTLOGFONTW.elfVendorId, but that attribute uses the literal 4, so a
    /// change here must be made there too.
    /// </summary>
    public const int ELF_VENDOR_SIZE = 4;

    /// <summary>
    /// The EMR_* codes are the values EMR.iType takes for each enhanced-metafile record. They are
    /// listed by name, not by number, so EMR_HEADER (1) and EMR_EOF (14) sit mid-list. A record
    /// whose type matches no struct can be stepped over by advancing EMR.nSize bytes.
    /// </summary>
    public const int EMR_ABORTPATH = 68;

    public const int EMR_ALPHABLEND = 114;

    public const int EMR_ANGLEARC = 41;

    public const int EMR_ARC = 45;

    public const int EMR_ARCTO = 55;

    public const int EMR_BEGINPATH = 59;

    public const int EMR_BITBLT = 76;

    public const int EMR_CHORD = 46;

    public const int EMR_CLOSEFIGURE = 61;

    public const int EMR_COLORCORRECTPALETTE = 111;

    public const int EMR_COLORMATCHTOTARGETW = 121;

    public const int EMR_CREATEBRUSHINDIRECT = 39;

    public const int EMR_CREATECOLORSPACE = 99;

    public const int EMR_CREATECOLORSPACEW = 122;

    public const int EMR_CREATEDIBPATTERNBRUSHPT = 94;

    public const int EMR_CREATEMONOBRUSH = 93;

    public const int EMR_CREATEPALETTE = 49;

    public const int EMR_CREATEPEN = 38;

    public const int EMR_DELETECOLORSPACE = 101;

    public const int EMR_DELETEOBJECT = 40;

    public const int EMR_ELLIPSE = 42;

    public const int EMR_ENDPATH = 60;

    /// <summary>
    /// Marks the final record of an enhanced metafile; its bytes map to EMREOF.
    /// </summary>
    public const int EMR_EOF = 14;

    public const int EMR_EXCLUDECLIPRECT = 29;

    public const int EMR_EXTCREATEFONTINDIRECTW = 82;

    public const int EMR_EXTCREATEPEN = 95;

    public const int EMR_EXTFLOODFILL = 53;

    public const int EMR_EXTSELECTCLIPRGN = 75;

    /// <summary>
    /// EMR_EXTTEXTOUTA and EMR_EXTTEXTOUTW share the EMREXTTEXTOUTA layout; only the encoding of
    /// the string found at EMRTEXT.offString differs.
    /// </summary>
    public const int EMR_EXTTEXTOUTA = 83;

    public const int EMR_EXTTEXTOUTW = 84;

    public const int EMR_FILLPATH = 62;

    public const int EMR_FILLRGN = 71;

    public const int EMR_FLATTENPATH = 65;

    public const int EMR_FRAMERGN = 72;

    public const int EMR_GDICOMMENT = 70;

    public const int EMR_GLSBOUNDEDRECORD = 103;

    public const int EMR_GLSRECORD = 102;

    public const int EMR_GRADIENTFILL = 118;

    /// <summary>
    /// The header record comes first in every enhanced metafile and maps to ENHMETAHEADER, not to
    /// an EMR-prefixed struct.
    /// </summary>
    public const int EMR_HEADER = 1;

    public const int EMR_INTERSECTCLIPRECT = 30;

    public const int EMR_INVERTRGN = 73;

    public const int EMR_LINETO = 54;

    public const int EMR_MASKBLT = 78;

    public const int EMR_MODIFYWORLDTRANSFORM = 36;

    public const int EMR_MOVETOEX = 27;

    public const int EMR_OFFSETCLIPRGN = 26;

    public const int EMR_PAINTRGN = 74;

    public const int EMR_PIE = 47;

    public const int EMR_PIXELFORMAT = 104;

    public const int EMR_PLGBLT = 79;

    public const int EMR_POLYBEZIER = 2;

    /// <summary>
    /// Codes ending in 16 carry 16-bit POINTS coordinates where the plain codes carry 32-bit
    /// POINTL; apart from the point array the layouts match, as EMRPOLYLINE16 mirrors EMRPOLYLINE.
    /// </summary>
    public const int EMR_POLYBEZIER16 = 85;

    public const int EMR_POLYBEZIERTO = 5;

    public const int EMR_POLYBEZIERTO16 = 88;

    public const int EMR_POLYDRAW = 56;

    public const int EMR_POLYDRAW16 = 92;

    public const int EMR_POLYGON = 3;

    public const int EMR_POLYGON16 = 86;

    public const int EMR_POLYLINE = 4;

    public const int EMR_POLYLINE16 = 87;

    public const int EMR_POLYLINETO = 6;

    public const int EMR_POLYLINETO16 = 89;

    public const int EMR_POLYPOLYGON = 8;

    public const int EMR_POLYPOLYGON16 = 91;

    public const int EMR_POLYPOLYLINE = 7;

    public const int EMR_POLYPOLYLINE16 = 90;

    public const int EMR_POLYTEXTOUTA = 96;

    public const int EMR_POLYTEXTOUTW = 97;

    public const int EMR_REALIZEPALETTE = 52;

    public const int EMR_RECTANGLE = 43;

    /// <summary>
    /// The EMR_RESERVED_* codes have no record struct declared here; such records can only be
    /// skipped by their nSize.
    /// </summary>
    public const int EMR_RESERVED_105 = 105;

    public const int EMR_RESERVED_106 = 106;

    public const int EMR_RESERVED_107 = 107;

    public const int EMR_RESERVED_108 = 108;

    public const int EMR_RESERVED_109 = 109;

    public const int EMR_RESERVED_110 = 110;

    public const int EMR_RESERVED_117 = 117;

    public const int EMR_RESERVED_119 = 119;

    public const int EMR_RESERVED_120 = 120;

    public const int EMR_RESIZEPALETTE = 51;

    public const int EMR_RESTOREDC = 34;

    public const int EMR_ROUNDRECT = 44;

    public const int EMR_SAVEDC = 33;

    public const int EMR_SCALEVIEWPORTEXTEX = 31;

    public const int EMR_SCALEWINDOWEXTEX = 32;

    public const int EMR_SELECTCLIPPATH = 67;

    public const int EMR_SELECTOBJECT = 37;

    public const int EMR_SELECTPALETTE = 48;

    public const int EMR_SETARCDIRECTION = 57;

    public const int EMR_SETBKCOLOR = 25;

    public const int EMR_SETBKMODE = 18;

    public const int EMR_SETBRUSHORGEX = 13;

    public const int EMR_SETCOLORADJUSTMENT = 23;

    public const int EMR_SETCOLORSPACE = 100;

    public const int EMR_SETDIBITSTODEVICE = 80;

    public const int EMR_SETICMMODE = 98;

    public const int EMR_SETICMPROFILEA = 112;

    public const int EMR_SETICMPROFILEW = 113;

    public const int EMR_SETLAYOUT = 115;

    public const int EMR_SETMAPMODE = 17;

    public const int EMR_SETMAPPERFLAGS = 16;

    public const int EMR_SETMETARGN = 28;

    public const int EMR_SETMITERLIMIT = 58;

    public const int EMR_SETPALETTEENTRIES = 50;

    public const int EMR_SETPIXELV = 15;

    public const int EMR_SETPOLYFILLMODE = 19;

    public const int EMR_SETROP2 = 20;

    public const int EMR_SETSTRETCHBLTMODE = 21;

    public const int EMR_SETTEXTALIGN = 22;

    public const int EMR_SETTEXTCOLOR = 24;

    public const int EMR_SETVIEWPORTEXTEX = 11;

    public const int EMR_SETVIEWPORTORGEX = 12;

    public const int EMR_SETWINDOWEXTEX = 9;

    public const int EMR_SETWINDOWORGEX = 10;

    public const int EMR_SETWORLDTRANSFORM = 35;

    public const int EMR_STRETCHBLT = 77;

    public const int EMR_STRETCHDIBITS = 81;

    public const int EMR_STROKEANDFILLPATH = 63;

    public const int EMR_STROKEPATH = 64;

    public const int EMR_TRANSPARENTBLT = 116;

    public const int EMR_WIDENPATH = 66;

    /// <summary>
    /// In EMRSELECTOBJECT.ihObject and similar fields, a set high bit means a stock object rather
    /// than a handle-table slot. For example, 0x80000004 minus this constant gives 4, an index
    /// suitable for GetStockObject.
    /// </summary>
    public const uint FIRST_STOCK_HANDLE = 0x80000000u;

    /// <summary>
    /// SetWorldTransform and ModifyWorldTransform succeed only after SetGraphicsMode(hdc,
    /// GM_ADVANCED); GM_LAST equals GM_ADVANCED and bounds the valid range 1 to 2.
    /// </summary>
    public const int GM_ADVANCED = 2;

    public const int GM_COMPATIBLE = 1;

    public const int GM_LAST = 2;

    /// <summary>
    /// Character counts matching SizeConst 32 on LOGFONTW.lfFaceName and EXTLOGFONTW.elfStyle and
    /// 64 on elfFullName; those attributes repeat the literals, so both must change together.
    /// </summary>
    public const int LF_FACESIZE = 32;

    public const int LF_FULLFACESIZE = 64;

    /// <summary>
    /// The lcsFilename attributes in both color-space structs use the literal 260 rather than this
    /// constant.
    /// </summary>
    private const int MAX_PATH = 260;

    /// <summary>
    /// Modes for ModifyWorldTransform and EMRMODIFYWORLDTRANSFORM.iMode. IDENTITY resets to the
    /// unit matrix and ignores the given XFORM; LEFTMULTIPLY sets new = xform × current;
    /// RIGHTMULTIPLY sets new = current × xform. Matrix products do not commute, so scaling then
    /// translating differs from translating then scaling.
    /// </summary>
    public const int MWT_IDENTITY = 1;

    public const int MWT_LEFTMULTIPLY = 2;

    public const int MWT_RIGHTMULTIPLY = 3;

    /// <summary>
    /// Values returned by GetObjectType, which returns 0 on failure. For example, 13 identifies an
    /// enhanced metafile handle and 9 a classic one.
    /// </summary>
    public const int OBJ_BITMAP = 7;

    public const int OBJ_BRUSH = 2;

    public const int OBJ_COLORSPACE = 14;

    public const int OBJ_DC = 3;

    public const int OBJ_ENHMETAFILE = 13;

    public const int OBJ_EXTPEN = 11;

    public const int OBJ_FONT = 6;

    public const int OBJ_MEMDC = 10;

    public const int OBJ_METADC = 4;

    public const int OBJ_METAFILE = 9;

    public const int OBJ_PAL = 5;

    public const int OBJ_PEN = 1;

    public const int OBJ_REGION = 8;

    /// <summary>
    /// Pen styles compared against the low bits of LOGPEN.lopnStyle or EXTLOGPEN.elpPenStyle.
    /// PS_NULL draws nothing, and PS_INSIDEFRAME keeps a wide stroke inside the shape's bounds.
    /// Extended pens also pack end-cap, join and type flags in higher bits, so mask to the low four
    /// bits before comparing.
    /// </summary>
    public const int PS_DASH = 1;

    public const int PS_DASHDOT = 3;

    public const int PS_DASHDOTDOT = 4;

    public const int PS_DOT = 2;

    public const int PS_INSIDEFRAME = 6;

    public const int PS_NULL = 5;

    public const int PS_SOLID = 0;

    public const int SETICMPROFILE_EMBEDED = 1;

    /// <summary>
    /// Ends recording on a classic metafile DC and returns the metafile handle; the DC cannot be
    /// drawn on afterwards, and the handle is freed with DeleteMetaFile.
    /// </summary>
    [DllImport("gdi32.dll", EntryPoint = "CloseMetaFile")]
    public static extern IntPtr CloseMetaFile(IntPtr hdc);

    /// <summary>
    /// A null lpszFile makes an in-memory copy, while a path writes a disk file. The copy has its
    /// own handle, freed with DeleteEnhMetaFile. With no CharSet given, the string goes as ANSI and
    /// the runtime binds the A-suffixed export.
    /// </summary>
    [DllImport("gdi32.dll", EntryPoint = "CopyEnhMetaFile")]
    public static extern IntPtr CopyEnhMetaFile(IntPtr hemfSrc, string lpszFile);

    /// <summary>
    /// Returns nonzero on success; the int carries the native BOOL.
    /// </summary>
    [DllImport("gdi32.dll", EntryPoint = "DeleteEnhMetaFile")]
    public static extern int DeleteEnhMetaFile(IntPtr hemf);

    [DllImport("gdi32.dll", EntryPoint = "DeleteMetaFile")]
    public static extern int DeleteMetaFile(IntPtr hmf);

    /// <summary>
    /// Calls lpEnhMetaFunc once per record, in file order and starting with the header, until the
    /// callback returns 0. The delegate passed here must stay referenced for the whole call.
    /// </summary>
    [DllImport("gdi32.dll", EntryPoint = "EnumEnhMetaFile")]
    public static extern int EnumEnhMetaFile(IntPtr hdc, IntPtr hemf, ENHMFENUMPROC lpEnhMetaFunc, ref byte[] lpData, ref RECT lpRect);

    /// <summary>
    /// The classic-metafile counterpart of EnumEnhMetaFile, driving an MFENUMPROC with lParam
    /// handed to each call unchanged.
    /// </summary>
    [DllImport("gdi32.dll", EntryPoint = "EnumMetaFile")]
    public static extern int EnumMetaFile(IntPtr hdc, IntPtr hmf, MFENUMPROC lpMetaFunc, IntPtr lParam);

    /// <summary>
    /// Opens an enhanced metafile from disk and returns IntPtr.Zero on failure. The returned handle
    /// is owned by the caller and freed with DeleteEnhMetaFile.
    /// </summary>
    [DllImport("gdi32.dll", EntryPoint = "GetEnhMetaFile")]
    public static extern IntPtr GetEnhMetaFile(string fileName);

    /// <summary>
    /// With nSize 0, GDI reports the byte count the metafile needs, which sizes the buffer for a
    /// second call.
    /// </summary>
    [DllImport("gdi32.dll", EntryPoint = "GetEnhMetaFileBits")]
    public static extern uint GetEnhMetaFileBits(IntPtr hemf, uint nSize, out byte[] lpData);

    /// <summary>
    /// Call once with cbBuffer 0 and lpemh IntPtr.Zero to learn the header size. Then allocate that
    /// many bytes, call again, and map the block with Marshal.PtrToStructure into ENHMETAHEADER.
    /// The return value is the byte count, or 0 on failure.
    /// </summary>
    [DllImport("gdi32.dll", EntryPoint = "GetEnhMetaFileHeader")]
    public static extern uint GetEnhMetaFileHeader(IntPtr hemf, uint cbBuffer, IntPtr lpemh);

    [DllImport("gdi32.dll", EntryPoint = "GetMetaFile")]
    public static extern IntPtr GetMetaFile(string fileName);

    [DllImport("gdi32.dll", EntryPoint = "GetMetaFileBitsEx")]
    public static extern int GetMetaFileBitsEx(IntPtr hmf, int nSize, ref byte[] lpvData);

    /// <summary>
    /// Result is one of the OBJ_* values, or 0 when h is not a valid GDI object.
    /// </summary>
    [DllImport("gdi32.dll", EntryPoint = "GetObjectType")]
    public static extern uint GetObjectType(IntPtr h);

    /// <summary>
    /// Stock objects are shared by the system and are not passed to a delete call.
    /// </summary>
    [DllImport("gdi32.dll", EntryPoint = "GetStockObject")]
    public static extern IntPtr GetStockObject(uint fnObject);

    /// <summary>
    /// mode takes one of the MWT_* values; the call fails unless the DC is in GM_ADVANCED mode.
    /// </summary>
    [DllImport("gdi32.dll", EntryPoint = "ModifyWorldTransform")]
    public static extern int ModifyWorldTransform(IntPtr hdc, ref XFORM lpxf, uint mode);

    /// <summary>
    /// Plays every record at once, scaled so the picture frame fills lpRect on hdc.
    /// </summary>
    [DllImport("gdi32.dll", EntryPoint = "PlayEnhMetaFile")]
    public static extern int PlayEnhMetaFile(IntPtr hdc, IntPtr hemf, ref RECT lpRect);

    /// <summary>
    /// Plays one record and is meant to be called inside an ENHMFENUMPROC, passing its lpHTable,
    /// lpEMFR and nObj unchanged so that handle-table indexes in the record resolve.
    /// </summary>
    [DllImport("gdi32.dll", EntryPoint = "PlayEnhMetaFileRecord")]
    public static extern bool PlayEnhMetaFileRecord(IntPtr hdc, IntPtr lpHTable, IntPtr lpEMFR, int nHandles);

    [DllImport("gdi32.dll", EntryPoint = "SetGraphicsMode")]
    public static extern int SetGraphicsMode(IntPtr hdc, int iMode);

    /// <summary>
    /// ref byte passes the address of one byte, so callers pass ref buffer[0] of an array holding
    /// at least nSize bytes. The element stays pinned for the call, and the returned classic
    /// metafile handle is freed with DeleteMetaFile.
    /// </summary>
    [DllImport("gdi32.dll", EntryPoint = "SetMetaFileBitsEx")]
    public static extern IntPtr SetMetaFileBitsEx(int nSize, ref byte data);

    /// <summary>
    /// Converts classic metafile bytes into an enhanced metafile. METAFILEPICT supplies the mapping
    /// mode and extents, and hdcRef the reference resolution. The result is freed with
    /// DeleteEnhMetaFile.
    /// </summary>
    [DllImport("gdi32.dll", EntryPoint = "SetWinMetaFileBits")]
    public static extern IntPtr SetWinMetaFileBits(int cbBuffer, ref byte lpbBuffer, IntPtr hdcRef, ref METAFILEPICT lpmfp);

    /// <summary>
    /// Replaces the world transform outright, unlike ModifyWorldTransform; it needs GM_ADVANCED.
    /// </summary>
    [DllImport("gdi32.dll", EntryPoint = "SetWorldTransform")]
    public static extern int SetWorldTransform(IntPtr hdc, ref XFORM lpxf);

    /// <summary>
    /// A reference-type version of EMRCREATEPALETTE; sequential class layout lets
    /// Marshal.PtrToStructure fill an instance. Only the first palette entry is carried, through
    /// LOGPALETTE_TEMP.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class EMRCREATEPALETTE_TEMP
    {
        public EMR emr;

        public uint ihPal;

        public LOGPALETTE_TEMP lgpl;
    }

    /// <summary>
    /// Mirrors the EMR_HEADER record. As a sequential class, it can be filled from the bytes
    /// GetEnhMetaFileHeader returns. Fields lying beyond the header's own nSize are not present in
    /// that metafile's data.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential), ComVisible(false)]
    public class ENHMETAHEADER
    {
        public uint iType;

        /// <summary>
        /// Byte length of the header record itself; later fields such as szlMicrometers exist only
        /// when nSize reaches them.
        /// </summary>
        public uint nSize;

        public RECTL rclBounds;

        /// <summary>
        /// Picture frame in hundredths of a millimetre, while rclBounds is in device units. For
        /// example, a right edge of 21000 means 210 mm.
        /// </summary>
        public RECTL rclFrame;

        public uint dSignature;

        public uint nVersion;

        /// <summary>
        /// Total size of the metafile in bytes, and nRecords counts its records including the
        /// header and EOF.
        /// </summary>
        public uint nBytes;

        public uint nRecords;

        /// <summary>
        /// Number of handle-table slots the records need; a slot index in any record stays below
        /// this.
        /// </summary>
        public short nHandles;

        public short sReserved;

        /// <summary>
        /// Character count and byte offset, from the start of the header, of the optional
        /// description string; 0 means none.
        /// </summary>
        public uint nDescription;

        public uint offDescription;

        public uint nPalEntries;

        /// <summary>
        /// Reference device size in pixels, paired with szlMillimeters to convert units. For
        /// example, 2480 pixels over 210 mm gives about 0.0847 mm per pixel.
        /// </summary>
        public SIZEL szlDevice;

        public SIZEL szlMillimeters;

        /// <summary>
        /// Size and offset of an optional pixel format descriptor; 0 means the metafile has none.
        /// </summary>
        public uint cbPixelFormat;

        public uint offPixelFormat;

        public uint bOpenGL;

        public SIZEL szlMicrometers;
    }

    /// <summary>
    /// Palette header carrying only one marshaled entry; palNumEntries gives the real count, and
    /// further 4-byte PALETTEENTRY values follow in the native bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class LOGPALETTE_TEMP
    {
        public short palVersion;

        public short palNumEntries;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
        public PALETTEENTRY[]? palPalEntry;
    }

    /// <summary>
    /// Callback for EnumEnhMetaFile: lpEMFR points at the current record, whose EMR header is read
    /// first. nObj is the handle-table size and lpData the caller's value. Returning 0 stops
    /// enumeration, and nonzero continues.
    /// </summary>
    public delegate int ENHMFENUMPROC(IntPtr hDC, IntPtr lpHTable, IntPtr lpEMFR, int nObj, IntPtr lpData);

    /// <summary>
    /// GDI stores each coordinate as 2.30 fixed point, so 1.0 is 1 &lt;&lt; 30, which is
    /// 1073741824.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct CIEXYZ
    {
        public int ciexyzX;

        public int ciexyzY;

        public int ciexyzZ;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct CIEXYZTRIPLE
    {
        public CIEXYZ ciexyzRed;

        public CIEXYZ ciexyzGreen;

        public CIEXYZ ciexyzBlue;
    }

    /// <summary>
    /// Twelve shorts, 24 bytes, matching the native color adjustment block embedded in
    /// EMRSETCOLORADJUSTMENT.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct COLORADJUSTMENT
    {
        public short caSize;

        public short caFlags;

        public short caIlluminantIndex;

        public short caRedGamma;

        public short caGreenGamma;

        public short caBlueGamma;

        public short caReferenceBlack;

        public short caReferenceWhite;

        public short caContrast;

        public short caBrightness;

        public short caColorfulness;

        public short caRedGreenTint;
    }

    /// <summary>
    /// Common prefix of every record. nSize counts the whole record including these 8 bytes and is
    /// a multiple of 4, so the next record begins nSize bytes later. For example, EMRSELECTOBJECT
    /// is 8 + 4 = 12 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct EMR
    {
        public uint iType;

        public uint nSize;
    }

    /// <summary>
    /// Records without parameters, such as EMR_BEGINPATH or EMR_CLOSEFIGURE, also consist of just
    /// this header.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct EMRABORTPATH
    {
        public EMR emr;
    }

    /// <summary>
    /// dwRop here packs the blend-function bytes rather than a raster operation. The Bmi and Bits
    /// offsets are counted from the record start, and the cb fields give their byte lengths.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct EMRALPHABLEND
    {
        public EMR emr;

        public RECTL rclBounds;

        public int xDest;

        public int yDest;

        public int cxDest;

        public int cyDest;

        public uint dwRop;

        public int xSrc;

        public int ySrc;

        public XFORM xformSrc;

        public int crBkColorSrc;

        public uint iUsageSrc;

        public uint offBmiSrc;

        public uint cbBmiSrc;

        public uint offBitsSrc;

        public uint cbBitsSrc;

        public int cxSrc;

        public int cySrc;
    }

    /// <summary>
    /// Angles are in degrees, and nRadius is in logical units.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct EMRANGLEARC
    {
        public EMR emr;

        public POINTL ptlCenter;

        public uint nRadius;

        public float eStartAngle;

        public float eSweepAngle;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct EMRARC
    {
        public EMR emr;

        public RECTL rclBox;

        public POINTL ptlStart;

        public POINTL ptlEnd;
    }

    /// <summary>
    /// cbBitsSrc of 0 means no source bitmap, so only the pattern and raster operation act.
    /// EMRSTRETCHBLT has the same prefix and adds cxSrc and cySrc.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct EMRBITBLT
    {
        public EMR emr;

        public RECTL rclBounds;

        public int xDest;

        public int yDest;

        public int cxDest;

        public int cyDest;

        public uint dwRop;

        public int xSrc;

        public int ySrc;

        public XFORM xformSrc;

        public int crBkColorSrc;

        public uint iUsageSrc;

        public uint offBmiSrc;

        public uint cbBmiSrc;

        public uint offBitsSrc;

        public uint cbBitsSrc;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct EMRCOLORCORRECTPALETTE
    {
        public EMR emr;

        public uint ihPalette;

        public uint nFirstEntry;

        public uint nPalEntries;

        public uint nReserved;
    }

    /// <summary>
    /// With COLORMATCHTOTARGET_EMBEDED set in dwFlags, Data holds cbName name bytes followed by
    /// cbData profile bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct EMRCOLORMATCHTOTARGET
    {
        public EMR emr;

        public uint dwAction;

        public uint dwFlags;

        public uint cbName;

        public uint cbData;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
        public byte[]? Data;
    }

    /// <summary>
    /// ihBrush is the handle-table slot the new brush occupies. Later EMR_SELECTOBJECT and
    /// EMR_DELETEOBJECT records refer to that slot, so creation must be replayed before them.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct EMRCREATEBRUSHINDIRECT
    {
        public EMR emr;

        public uint ihBrush;

        public LOGBRUSH32 lb;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct EMRCREATECOLORSPACE
    {
        public EMR emr;

        public uint ihCS;

        public LOGCOLORSPACEA lcs;
    }

    /// <summary>
    /// dwFlags may carry CREATECOLORSPACE_EMBEDED, in which case cbData profile bytes follow in
    /// Data.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct EMRCREATECOLORSPACEW
    {
        public EMR emr;

        public uint ihCS;

        public LOGCOLORSPACEW lcs;

        public uint dwFlags;

        public uint cbData;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
        public byte[]? Data;
    }

    /// <summary>
    /// The bitmap header and bits lie at offBmi and offBits from the record start; iUsage says
    /// whether color entries are RGB values or palette indexes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct EMRCREATEDIBPATTERNBRUSHPT
    {
        public EMR emr;

        public uint ihBrush;

        public uint iUsage;

        public uint offBmi;

        public uint cbBmi;

        public uint offBits;

        public uint cbBits;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct EMRCREATEMONOBRUSH
    {
        public EMR emr;

        public uint ihBrush;

        public uint iUsage;

        public uint offBmi;

        public uint cbBmi;

        public uint offBits;

        public uint cbBits;
    }

    public struct EMRCREATEPALETTE
    {
        public EMR emr;

        public uint ihPal;

        public LOGPALETTE lgpl;
    }

    /// <summary>
    /// Pen records created here fill a handle-table slot in the same way as brushes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct EMRCREATEPEN
    {
        public EMR emr;

        public uint ihPen;

        public LOGPEN lopn;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct EMRELLIPSE
    {
        public EMR emr;

        public RECTL rclBox;
    }

    /// <summary>
    /// nSizeLast repeats the record's size at its very end, after any palette entries, so a reader
    /// can walk backward from the file end. With no palette, both nSize and nSizeLast are 20.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct EMREOF
    {
        public EMR emr;

        public uint nPalEntries;

        public uint offPalEntries;

        public uint nSizeLast;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct EMREXCLUDECLIPRECT
    {
        public EMR emr;

        public RECTL rclClip;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct EMREXTCREATEFONTINDIRECTW
    {
        public EMR emr;

        public uint ihFont;

        public EXTLOGFONTW elfw;
    }

    /// <summary>
    /// Optional pattern bitmap at offBmi and offBits; both cb fields are 0 for a pen without one.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct EMREXTCREATEPEN
    {
        public EMR emr;

        public uint ihPen;

        public uint offBmi;

        public uint cbBmi;

        public uint offBits;

        public uint cbBits;

        public EXTLOGPEN elp;
    }

    /// <summary>
    /// The escape payload of cbEscData bytes starts at EscData, of which only one byte is
    /// marshaled.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct EMREXTESCAPE
    {
        public EMR emr;

        public int iEscape;

        public int cbEscData;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
        public byte[]? EscData;
    }

    /// <summary>
    /// crColor is a COLORREF laid out 0x00BBGGRR, so pure red is 0x000000FF.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct EMREXTFLOODFILL
    {
        public EMR emr;

        public Point ptlStart;

        public int crColor;

        public uint iMode;
    }

    /// <summary>
    /// cbRgnData counts the region bytes starting at RgnData; iMode tells how the region combines
    /// with the current clip.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct EMREXTSELECTCLIPRGN
    {
        public EMR emr;

        public uint cbRgnData;

        public uint iMode;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
        public byte[]? RgnData;
    }

    /// <summary>
    /// exScale and eyScale apply only when iGraphicsMode is GM_COMPATIBLE. The text itself is
    /// located through the embedded EMRTEXT.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct EMREXTTEXTOUTA
    {
        public EMR emr;

        public RECTL rclBounds;

        public uint iGraphicsMode;

        public float exScale;

        public float eyScale;

        public EMRTEXT emrtext;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct EMRFILLPATH
    {
        public EMR emr;

        public RECTL rclBounds;
    }

    /// <summary>
    /// ihBrush names the handle-table slot of the brush used to fill the region.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct EMRFILLRGN
    {
        public EMR emr;

        public RECTL rclBounds;

        public uint cbRgnData;

        public uint ihBrush;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
        public byte[]? RgnData;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct EMRFORMAT
    {
        public uint dSignature;

        public uint nVersion;

        public uint cbData;

        public uint offData;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct EMRFRAMERGN
    {
        public EMR emr;

        public RECTL rclBounds;

        public uint cbRgnData;

        public uint ihBrush;

        public SIZEL szlStroke;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
        public byte[]? RgnData;
    }

    /// <summary>
    /// cbData bytes of payload start at Data; GDI passes comment contents through without drawing
    /// anything.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct EMRGDICOMMENT
    {
        public EMR emr;

        public uint cbData;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
        public byte[]? Data;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct EMRGLSBOUNDEDRECORD
    {
        public EMR emr;

        public RECTL rclBounds;

        public uint cbData;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
        public byte[]? Data;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct EMRGLSRECORD
    {
        public EMR emr;

        public uint cbData;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
        public byte[]? Data;
    }

    /// <summary>
    /// Ver begins nVer TRIVERTEX values, followed in the native bytes by nTri triangle or rectangle
    /// index entries; ulMode decides which kind.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct EMRGRADIENTFILL
    {
        public EMR emr;

        public RECTL rclBounds;

        public uint nVer;

        public uint nTri;

        public int ulMode;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
        public TRIVERTEX[]? Ver;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct EMRINVERTRGN
    {
        public EMR emr;

        public RECTL rclBounds;

        public uint cbRgnData;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
        public byte[]? RgnData;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct EMRLINETO
    {
        public EMR emr;

        public POINTL ptl;
    }

    /// <summary>
    /// Like EMRBITBLT, plus a monochrome mask bitmap at offBmiMask and offBitsMask, positioned by
    /// xMask and yMask.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct EMRMASKBLT
    {
        public EMR emr;

        public RECTL rclBounds;

        public int xDest;

        public int yDest;

        public int cxDest;

        public int cyDest;

        public uint dwRop;

        public int xSrc;

        public int ySrc;

        public XFORM xformSrc;

        public int crBkColorSrc;

        public uint iUsageSrc;

        public uint offBmiSrc;

        public uint cbBmiSrc;

        public uint offBitsSrc;

        public uint cbBitsSrc;

        public int xMask;

        public int yMask;

        public uint iUsageMask;

        public uint offBmiMask;

        public uint cbBmiMask;

        public uint offBitsMask;

        public uint cbBitsMask;
    }

    /// <summary>
    /// iMode is one of the MWT_* values; xform is ignored for MWT_IDENTITY.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct EMRMODIFYWORLDTRANSFORM
    {
        public EMR emr;

        public XFORM xform;

        public uint iMode;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct EMRNAMEDESCAPE
    {
        public EMR emr;

        public int iEscape;

        public int cbDriver;

        public int cbEscData;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
        public byte[]? EscData;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct EMROFFSETCLIPRGN
    {
        public EMR emr;

        public POINTL ptlOffset;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct EMRPIXELFORMAT
    {
        public EMR emr;

        public PIXELFORMATDESCRIPTOR pfd;
    }

    /// <summary>
    /// aptlDest holds all three points (upper-left, upper-right, lower-left) of the destination
    /// parallelogram. The fourth corner follows from them, and SizeConst 3 marshals all three.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct EMRPLGBLT
    {
        public EMR emr;

        public RECTL rclBounds;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public POINTL[]? aptlDest;

        public int xSrc;

        public int ySrc;

        public int cxSrc;

        public int cySrc;

        public XFORM xformSrc;

        public int crBkColorSrc;

        public uint iUsageSrc;

        public uint offBmiSrc;

        public uint cbBmiSrc;

        public uint offBitsSrc;

        public uint cbBitsSrc;

        public int xMask;

        public int yMask;

        public uint iUsageMask;

        public uint offBmiMask;

        public uint cbBmiMask;

        public uint offBitsMask;

        public uint cbBitsMask;
    }

    /// <summary>
    /// abTypes holds one byte per point and, in the native record, follows the full array of cptl
    /// points.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct EMRPOLYDRAW
    {
        public EMR emr;

        public RECTL rclBounds;

        public uint cptl;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
        public POINTL[]? aptl;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
        public byte[]? abTypes;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct EMRPOLYDRAW16
    {
        public EMR emr;

        public RECTL rclBounds;

        public uint cpts;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
        public POINTS[]? apts;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
        public byte[]? abTypes;
    }

    /// <summary>
    /// The _TEMP variants share the header, bounds and count prefix with their plain counterparts,
    /// but use IntPtr array elements, whose size follows the process pointer size.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct EMRPOLYDRAW16_TEMP
    {
        public EMR emr;

        public RECTL rclBounds;

        public uint cpts;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
        public IntPtr[]? apts;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
        public byte[]? abTypes;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct EMRPOLYDRAW_TEMP
    {
        public EMR emr;

        public RECTL rclBounds;

        public uint cptl;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
        public IntPtr[]? aptl;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
        public byte[]? abTypes;
    }

    /// <summary>
    /// cptl counts the points in aptl, and rclBounds is the bounding box of the drawn figure.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct EMRPOLYLINE
    {
        public EMR emr;

        public RECTL rclBounds;

        public uint cptl;

        public POINTL[]? aptl;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct EMRPOLYLINE16
    {
        public EMR emr;

        public RECTL rclBounds;

        public uint cpts;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
        public POINTS[]? apts;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct EMRPOLYLINE16_TEMP
    {
        public EMR emr;

        public RECTL rclBounds;

        public uint cpts;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
        public IntPtr[]? apts;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct EMRPOLYLINE_TEMP
    {
        public EMR emr;

        public RECTL rclBounds;

        public uint cptl;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
        public IntPtr[]? aptl;
    }

    /// <summary>
    /// aPolyCounts holds nPolys entries whose sum equals cptl, and the points follow the counts.
    /// For example, counts {3, 4} give cptl 7: points 0 to 2 form the first polyline and 3 to 6 the
    /// second.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct EMRPOLYPOLYLINE
    {
        public EMR emr;

        public RECTL rclBounds;

        public uint nPolys;

        public uint cptl;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
        public uint[]? aPolyCounts;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
        public POINTL[]? aptl;
    }

    public struct EMRPOLYPOLYLINE16
    {
        public EMR emr;

        public RECTL rclBounds;

        public uint nPolys;

        public uint cpts;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
        public uint[]? aPolyCounts;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
        public POINTS[]? apts;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct EMRPOLYPOLYLINE16_TEMP
    {
        public EMR emr;

        public RECTL rclBounds;

        public uint nPolys;

        public uint cpts;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
        public uint[]? aPolyCounts;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
        public IntPtr[]? apts;
    }

    /// <summary>
    /// cStrings EMRTEXT entries follow; each string's offsets are taken from the record start.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct EMRPOLYTEXTOUTA
    {
        public EMR emr;

        public RECTL rclBounds;

        public uint iGraphicsMode;

        public float exScale;

        public float eyScale;

        public int cStrings;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
        public EMRTEXT[]? aemrtext;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct EMRRESIZEPALETTE
    {
        public EMR emr;

        public uint ihPal;

        public uint cEntries;
    }

    /// <summary>
    /// A negative iRelative counts back from the latest saved state, so -1 restores the most recent
    /// EMR_SAVEDC.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct EMRRESTOREDC
    {
        public EMR emr;

        public int iRelative;
    }

    /// <summary>
    /// szlCorner gives the width and height of the ellipse that rounds each corner.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct EMRROUNDRECT
    {
        public EMR emr;

        public RECTL rclBox;

        public SIZEL szlCorner;
    }

    /// <summary>
    /// Each extent becomes old × Num / Denom. For example, an extent of 1000 with xNum 2 and xDenom
    /// 4 becomes 500.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct EMRSCALEVIEWPORTEXTEX
    {
        public EMR emr;

        public int xNum;

        public int xDenom;

        public int yNum;

        public int yDenom;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct EMRSELECTCLIPPATH
    {
        public EMR emr;

        public uint iMode;
    }

    /// <summary>
    /// ihObject is either a handle-table slot filled by an earlier create record or
    /// FIRST_STOCK_HANDLE plus a stock index.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct EMRSELECTOBJECT
    {
        public EMR emr;

        public uint ihObject;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct EMRSELECTPALETTE
    {
        public EMR emr;

        public uint ihPal;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct EMRSETARCDIRECTION
    {
        public EMR emr;

        public uint iArcDirection;
    }

    /// <summary>
    /// crColor is a COLORREF in 0x00BBGGRR order.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct EMRSETBKCOLOR
    {
        public EMR emr;

        public int crColor;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct EMRSETCOLORADJUSTMENT
    {
        public EMR emr;

        public COLORADJUSTMENT ColorAdjustment;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct EMRSETCOLORSPACE
    {
        public EMR emr;

        public uint ihCS;
    }

    /// <summary>
    /// Only cScans scan lines, starting at iStartScan, are present in the bits at offBitsSrc.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct EMRSETDIBITSTODEVICE
    {
        public EMR emr;

        public RECTL rclBounds;

        public int xDest;

        public int yDest;

        public int xSrc;

        public int ySrc;

        public int cxSrc;

        public int cySrc;

        public uint offBmiSrc;

        public uint cbBmiSrc;

        public uint offBitsSrc;

        public uint cbBitsSrc;

        public uint iUsageSrc;

        public uint iStartScan;

        public uint cScans;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct EMRSETICMPROFILE
    {
        public EMR emr;

        public uint dwFlags;

        public uint cbName;

        public uint cbData;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
        public byte[]? Data;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct EMRSETMAPPERFLAGS
    {
        public EMR emr;

        public uint dwFlags;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct EMRSETMITERLIMIT
    {
        public EMR emr;

        public float eMiterLimit;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct EMRSETPALETTEENTRIES
    {
        public EMR emr;

        public uint ihPal;

        public uint iStart;

        public uint cEntries;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
        public PALETTEENTRY[]? aPalEntries;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct EMRSETPIXELV
    {
        public EMR emr;

        public Point ptlPixel;

        public int crColor;
    }

    /// <summary>
    /// crColor is uint here and int in sibling records; both hold the same 32-bit COLORREF.
    /// </summary>
    public struct EMRSETTEXTCOLOR
    {
        public EMR emr;

        public uint crColor;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct EMRSETVIEWPORTEXTEX
    {
        public EMR emr;

        public SIZEL szlExtent;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct EMRSETVIEWPORTORGEX
    {
        public EMR emr;

        public POINTL ptlOrigin;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct EMRSETWORLDTRANSFORM
    {
        public EMR emr;

        public XFORM xform;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct EMRSTRETCHBLT
    {
        public EMR emr;

        public RECTL rclBounds;

        public int xDest;

        public int yDest;

        public int cxDest;

        public int cyDest;

        public uint dwRop;

        public int xSrc;

        public int ySrc;

        public XFORM xformSrc;

        public int crBkColorSrc;

        public uint iUsageSrc;

        public uint offBmiSrc;

        public uint cbBmiSrc;

        public uint offBitsSrc;

        public uint cbBitsSrc;

        public int cxSrc;

        public int cySrc;
    }

    /// <summary>
    /// The field order differs from EMRSTRETCHBLT: dwRop and the destination size come after the
    /// bitmap fields. Sequential layout follows the native order, so the fields must not be
    /// rearranged.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct EMRSTRETCHDIBITS
    {
        public EMR emr;

        public RECTL rclBounds;

        public int xDest;

        public int yDest;

        public int xSrc;

        public int ySrc;

        public int cxSrc;

        public int cySrc;

        public uint offBmiSrc;

        public uint cbBmiSrc;

        public uint offBitsSrc;

        public uint cbBitsSrc;

        public uint iUsageSrc;

        public uint dwRop;

        public int cxDest;

        public int cyDest;
    }

    /// <summary>
    /// offString and offDx are measured from the start of the enclosing record, not from this
    /// struct. The offDx array holds nChars advance values, and rcl is used when fOptions requests
    /// clipping or an opaque background.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct EMRTEXT
    {
        public POINTL ptlReference;

        public uint nChars;

        public uint offString;

        public uint fOptions;

        public RECTL rcl;

        public uint offDx;
    }

    /// <summary>
    /// In this record, dwRop carries the color treated as transparent rather than a raster
    /// operation.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct EMRTRANSPARENTBLT
    {
        public EMR emr;

        public RECTL rclBounds;

        public int xDest;

        public int yDest;

        public int cxDest;

        public int cyDest;

        public uint dwRop;

        public int xSrc;

        public int ySrc;

        public XFORM xformSrc;

        public int crBkColorSrc;

        public uint iUsageSrc;

        public uint offBmiSrc;

        public uint cbBmiSrc;

        public uint offBitsSrc;

        public uint cbBitsSrc;

        public int cxSrc;

        public int cySrc;
    }

    /// <summary>
    /// With Unicode CharSet, elfFullName takes 64 wide characters (128 bytes) and elfStyle 32 (64
    /// bytes), matching LF_FULLFACESIZE and LF_FACESIZE.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Unicode)]
    public struct EXTLOGFONTW
    {
        public LOGFONTW elfLogFont;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string? elfFullName;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string? elfStyle;

        public uint elfVersion;

        public uint elfStyleSize;

        public uint elfMatch;

        public uint elfReserved;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[]? elfVendorId;

        public uint elfCulture;

        public PANOSE elfPanose;
    }

    /// <summary>
    /// elpNumEntries counts the custom dash entries; only the first is marshaled, and the rest
    /// follow in the native bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct EXTLOGPEN
    {
        public uint elpPenStyle;

        public uint elpWidth;

        public int elpBrushStyle;

        public int elpColor;

        public uint elpHatch;

        public uint elpNumEntries;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
        public uint[]? elpStyleEntry;
    }

    /// <summary>
    /// The handle table handed to enumeration callbacks; slot 0 holds the metafile itself, and
    /// record indexes refer to the slots after it.
    /// </summary>
    public struct HANDLETABLE
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
        public IntPtr[]? objectHandle;
    }

    /// <summary>
    /// lbHatch is kept as a fixed 32-bit int, so the struct is 12 bytes in every process.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct LOGBRUSH32
    {
        public int lbStyle;

        public int lbColor;

        public int lbHatch;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct LOGCOLORSPACEA
    {
        public uint lcsSignature;

        public uint lcsVersion;

        public uint lcsSize;

        public int lcsCSType;

        public int lcsIntent;

        public CIEXYZTRIPLE lcsEndpoints;

        public uint lcsGammaRed;

        public uint lcsGammaGreen;

        public uint lcsGammaBlue;

        /// <summary>
        /// The 260-character buffer matches MAX_PATH above, and it fixes the size of the whole
        /// struct.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string? lcsFilename;
    }

    /// <summary>
    /// Unicode CharSet makes the 260-character filename buffer 520 bytes, while LOGCOLORSPACEA,
    /// with default ANSI marshaling, uses 260 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Unicode)]
    public struct LOGCOLORSPACEW
    {
        public uint lcsSignature;

        public uint lcsVersion;

        public uint lcsSize;

        public int lcsCSType;

        public int lcsIntent;

        public CIEXYZTRIPLE lcsEndpoints;

        public uint lcsGammaRed;

        public uint lcsGammaGreen;

        public uint lcsGammaBlue;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string? lcsFilename;
    }

    /// <summary>
    /// Twenty bytes of ints, eight single bytes, then 64 bytes of face name, for 92 bytes in all. A
    /// negative lfHeight asks for character height, and a positive one for cell height.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Unicode)]
    public struct LOGFONTW
    {
        public int lfHeight;

        public int lfWidth;

        public int lfEscapement;

        public int lfOrientation;

        public int lfWeight;

        public byte lfItalic;

        public byte lfUnderline;

        public byte lfStrikeOut;

        public byte lfCharSet;

        public byte lfOutPrecision;

        public byte lfClipPrecision;

        public byte lfQuality;

        public byte lfPitchAndFamily;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string? lfFaceName;
    }

    public struct LOGPALETTE
    {
        public short palVersion;

        public short palNumEntries;

        public PALETTEENTRY[]? palPalEntry;
    }

    /// <summary>
    /// Only lopnWidth.x gives the pen width; the y member is not used.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct LOGPEN
    {
        public int lopnStyle;

        public POINT lopnWidth;

        public int lopnColor;
    }

    /// <summary>
    /// mm is the mapping mode, and xExt and yExt the picture size, which for the isotropic and
    /// anisotropic modes is in hundredths of a millimetre.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct METAFILEPICT
    {
        public int mm;

        public int xExt;

        public int yExt;

        public IntPtr hMF;
    }

    /// <summary>
    /// Pack 2 gives the classic 18-byte header. Size lands at offset 6 and MaxRecord at 12, where
    /// natural int alignment would push Size to offset 8.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public sealed class METAHEADER
    {
        public short Type;

        public short HeaderSize;

        public short Version;

        public int Size;

        public short NoObjects;

        public int MaxRecord;

        public short NoParameters;
    }

    /// <summary>
    /// Classic-metafile callback; nObj is a short, unlike the int used by ENHMFENUMPROC.
    /// </summary>
    public delegate int MFENUMPROC(IntPtr hDC, IntPtr lpHTable, IntPtr lpMFR, short nObj, IntPtr lpClientData);

    public class PALETTEENTRYMarshaler : ICustomMarshaler
    {
        private static PALETTEENTRYMarshaler? _marshaler;

        public void CleanUpManagedData(object ManagedObj)
        {
        }

        public void CleanUpNativeData(IntPtr pNativeData)
        {
        }

        /// <summary>
        /// The cookie is ignored; the first call creates the shared instance, and later calls
        /// return it.
        /// </summary>
        public static ICustomMarshaler GetInstance(string cookie)
        {
            if (_marshaler == null)
            {
                _marshaler = new();
            }

            return _marshaler;
        }

        public int GetNativeDataSize()
        {
            return -1;
        }

        /// <summary>
        /// Throws, so this marshaler supports only the native-to-managed direction.
        /// </summary>
        public IntPtr MarshalManagedToNative(object ManagedObj)
        {
            throw new NotSupportedException();
        }

        public object MarshalNativeToManaged(IntPtr pNativeData)
        {
            return new LOGPALETTE();
        }
    }

    /// <summary>
    /// Four bytes per entry, in red, green, blue, flags order, as palette records store them.
    /// </summary>
    public struct PALETTEENTRY
    {
        public byte peRed;

        public byte peGreen;

        public byte peBlue;

        public byte peFlags;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct PANOSE
    {
        public byte bFamilyType;

        public byte bSerifStyle;

        public byte bWeight;

        public byte bProportion;

        public byte bContrast;

        public byte bStrokeVariation;

        public byte bArmStyle;

        public byte bLetterform;

        public byte bMidline;

        public byte bXHeight;
    }

    /// <summary>
    /// Two shorts, a uint, twenty bytes and three uints make the 40-byte descriptor carried by
    /// EMR_PIXELFORMAT.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct PIXELFORMATDESCRIPTOR
    {
        public short nSize;

        public short nVersion;

        public uint dwFlags;

        public byte iPixelType;

        public byte cColorBits;

        public byte cRedBits;

        public byte cRedShift;

        public byte cGreenBits;

        public byte cGreenShift;

        public byte cBlueBits;

        public byte cBlueShift;

        public byte cAlphaBits;

        public byte cAlphaShift;

        public byte cAccumBits;

        public byte cAccumRedBits;

        public byte cAccumGreenBits;

        public byte cAccumBlueBits;

        public byte cAccumAlphaBits;

        public byte cDepthBits;

        public byte cStencilBits;

        public byte cAuxBuffers;

        public byte iLayerType;

        public byte bReserved;

        public uint dwLayerMask;

        public uint dwVisibleMask;

        public uint dwDamageMask;
    }

    /// <summary>
    /// Channels are 16-bit, with the 8-bit intensity in the high byte. For example, 0x8000 shifted
    /// right by 8 gives 128.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct TRIVERTEX
    {
        public int x;

        public int y;

        public ushort Red;

        public ushort Green;

        public ushort Blue;

        public ushort Alpha;
    }

    /// <summary>
    /// Maps (x, y) to (x·eM11 + y·eM21 + eDx, x·eM12 + y·eM22 + eDy). For example, eM11 = eM22 = 2
    /// and eDx = 10 send (3, 4) to (16, 8).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct XFORM
    {
        public float eM11;

        public float eM12;

        public float eM21;

        public float eM22;

        public float eDx;

        public float eDy;
    }
}
