/*
 * Cuts a TrueType font down to the glyphs that a set of BMP code points needs, and rebuilds a
 * complete font file from them. Subset reads the table directory, the loca offsets and the best
 * cmap subtable, and collects the glyph ids to keep, including composite components. It then
 * rewrites glyf, loca, cmap and head, drops DSIG and copies every other table byte for byte. Glyph
 * ids are not renumbered: a dropped glyph stays in place as a zero-length loca entry, so tables
 * indexed by glyph id still line up. AssembleFont lays out the tables, and FixHeadChecksum runs
 * last, over the finished bytes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace TORVOVO.Common.Components.FontEmbedding
{
    /// <summary>
    /// Produces a TrueType font that contains only the glyphs needed for a
    /// given set of code points.
    /// </summary>
    /// <remarks>
    /// Returns null on any structural problem or unsupported input instead of
    /// throwing.
    /// </remarks>
    internal static class TrueTypeSubsetter
    {
        /// <summary>
        /// One table directory record. Offset and Length are absolute positions within the source
        /// font bytes, and Checksum is kept only as it was read.
        /// </summary>
        private struct TableEntry
        {
            public int Checksum;
            public int Offset;
            public int Length;
        }

        /// <summary>
        /// A run of code points from Start to End, each mapped to a glyph id by adding Delta modulo
        /// 65536, as written into the format 4 subtable.
        /// </summary>
        private struct Segment
        {
            public int Start;
            public int End;
            public short Delta;
        }

        /// <summary>
        /// Returns null in these cases: null input, input shorter than the 12-byte header, a
        /// collection, an unaccepted scaler, a table record outside the file, a missing required
        /// table, an unusable cmap, any code point above 0xFFFF, or any exception. A code point
        /// with no glyph is left out rather than failing the call.
        /// </summary>
        public static byte[] Subset(byte[] fontBytes, ICollection<int> codePoints)
        {
            if (fontBytes == null || fontBytes.Length < 12 || codePoints == null)
            {
                return null;
            }

            try
            {
                // TTC collections carry several fonts; fall back to not subsetting.
                if (fontBytes[0] == (byte)'t' && fontBytes[1] == (byte)'t' &&
                    fontBytes[2] == (byte)'c' && fontBytes[3] == (byte)'f')
                {
                    return null;
                }

                // The first four bytes are the scaler value. Only the two values tested below are
                // accepted, and anything else returns null before any table is read.
                uint scaler = unchecked((uint)ReadInt32BE(fontBytes, 0));
                if (scaler != 0x00010000 && scaler != 0x74727565)
                {
                    return null;
                }

                // Each directory record is 16 bytes long and the records follow the 12-byte
                // header, so record i starts at 12 + 16*i. A repeated tag overwrites the earlier
                // record.
                int tableCount = ReadUInt16BE(fontBytes, 4);
                Dictionary<string, TableEntry> tables =
                    new Dictionary<string, TableEntry>(StringComparer.Ordinal);
                for (int i = 0; i < tableCount; i++)
                {
                    int rec = 12 + i * 16;
                    string tag = ReadTag(fontBytes, rec);
                    int checksum = ReadInt32BE(fontBytes, rec + 4);
                    int offset = ReadInt32BE(fontBytes, rec + 8);
                    int length = ReadInt32BE(fontBytes, rec + 12);
                    // Rejects a record whose declared range runs past the end of the file.
                    if (offset < 0 || length < 0 || offset + length > fontBytes.Length)
                    {
                        return null;
                    }
                    tables[tag] = new TableEntry { Checksum = checksum, Offset = offset, Length = length };
                }

                if (!tables.ContainsKey("head") || !tables.ContainsKey("maxp") ||
                    !tables.ContainsKey("loca") || !tables.ContainsKey("glyf") ||
                    !tables.ContainsKey("cmap"))
                {
                    return null;
                }

                TableEntry headEntry = tables["head"];
                // indexToLocFormat, at offset 50 of head, selects short (0) or long loca entries.
                // It is needed only to read the source loca, because the rebuilt loca is always
                // long.
                int indexToLocFormat = ReadUInt16BE(fontBytes, headEntry.Offset + 50);

                TableEntry maxpEntry = tables["maxp"];
                // numGlyphs, at offset 4 of maxp, sizes both the old and the new loca. maxp is
                // copied unchanged, so the output declares the same glyph count as the source.
                int numGlyphs = ReadUInt16BE(fontBytes, maxpEntry.Offset + 4);
                if (numGlyphs <= 0)
                {
                    return null;
                }

                TableEntry locaEntry = tables["loca"];
                // Null here means that loca is too short to hold numGlyphs + 1 entries.
                int[] glyphOffsets = ReadLoca(fontBytes, locaEntry.Offset, locaEntry.Length,
                                              numGlyphs, indexToLocFormat);
                if (glyphOffsets == null)
                {
                    return null;
                }

                TableEntry cmapEntry = tables["cmap"];
                // Holds only the code points that map to a nonzero glyph. Null means that no
                // usable subtable was found or that a code point lies outside the BMP.
                Dictionary<int, int> codeToGlyph =
                    MapCodepointsToGlyphs(fontBytes, cmapEntry.Offset, cmapEntry.Length, codePoints);
                if (codeToGlyph == null)
                {
                    return null;
                }

                TableEntry glyfEntry = tables["glyf"];

                // Keep glyph 0 (.notdef), every glyph the text uses, and anything
                // a composite glyph references - transitively.
                HashSet<int> kept = new HashSet<int> { 0 };
                // Two code points that share a glyph add it only once, because kept is a set.
                foreach (int gid in codeToGlyph.Values)
                {
                    kept.Add(gid);
                }
                // This must run before BuildGlyfAndLoca, which copies only the glyphs found in
                // kept.
                AddCompositeDependencies(fontBytes, glyfEntry.Offset, glyphOffsets, kept);

                byte[] newGlyf;
                byte[] newLoca;
                BuildGlyfAndLoca(fontBytes, glyfEntry.Offset, glyphOffsets, numGlyphs, kept,
                                 out newGlyf, out newLoca);

                // The original glyph ids stay valid in the new cmap, because ids are never
                // renumbered.
                byte[] newCmap = BuildCmapFormat4(codeToGlyph);
                if (newCmap == null)
                {
                    return null;
                }

                // head is copied with indexToLocFormat forced to 1 and its
                // checkSumAdjustment cleared; the adjustment is recomputed
                // once the font is assembled.
                byte[] newHead = new byte[headEntry.Length];
                // The head table is copied rather than edited in place, so the source bytes are
                // left untouched.
                Buffer.BlockCopy(fontBytes, headEntry.Offset, newHead, 0, headEntry.Length);
                // Offset 8 is checkSumAdjustment. Zeroing it here means the directory checksum
                // that AssembleFont computes for head leaves the adjustment out.
                WriteInt32BE(newHead, 8, 0);
                // Setting indexToLocFormat to 1 matches the long loca that BuildGlyfAndLoca always
                // writes.
                WriteUInt16BE(newHead, 50, 1);

                // Ordinal sorting makes AssembleFont write the directory in ascending tag order,
                // which the binary search fields in the font header assume.
                SortedDictionary<string, byte[]> newTables =
                    new SortedDictionary<string, byte[]>(StringComparer.Ordinal);
                foreach (KeyValuePair<string, TableEntry> pair in tables)
                {
                    switch (pair.Key)
                    {
                        case "head":
                            newTables[pair.Key] = newHead;
                            break;
                        case "glyf":
                            newTables[pair.Key] = newGlyf;
                            break;
                        case "loca":
                            newTables[pair.Key] = newLoca;
                            break;
                        case "cmap":
                            newTables[pair.Key] = newCmap;
                            break;
                        case "DSIG":
                            // The digital signature no longer matches the
                            // subset; it is dropped.
                            break;
                        // Every other table, such as maxp or a table indexed by glyph id, is
                        // copied unchanged. This works because glyph ids and the glyph count are
                        // kept.
                        default:
                            byte[] copy = new byte[pair.Value.Length];
                            Buffer.BlockCopy(fontBytes, pair.Value.Offset, copy, 0, pair.Value.Length);
                            newTables[pair.Key] = copy;
                            break;
                    }
                }

                byte[] result = AssembleFont(newTables);
                // The adjustment is written into result only; the head array in newTables keeps
                // its zeroed field.
                FixHeadChecksum(result, newTables);
                return result;
            }
            catch (Exception ex)
            {
                // Errors such as an index out of range on a truncated table end up here. They are
                // traced and turned into null.
                Trace.TraceWarning("TrueType subsetting failed: {0}", ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Returns glyph start offsets into glyf, numGlyphs + 1 entries long.
        /// </summary>
        private static int[] ReadLoca(byte[] data, int offset, int length, int numGlyphs, int indexToLocFormat)
        {
            // One extra entry marks the end of the last glyph, so glyph i occupies result[i] up to
            // result[i+1] within glyf.
            int count = numGlyphs + 1;
            int[] result = new int[count];

            // Any value other than 0 is read as the long format.
            if (indexToLocFormat == 0)
            {
                // The table must hold count two-byte entries, otherwise the method returns null.
                if (length < count * 2)
                {
                    return null;
                }
                for (int i = 0; i < count; i++)
                {
                    // Short entries store half the byte offset, so a stored 0x0010 becomes offset
                    // 32.
                    result[i] = ReadUInt16BE(data, offset + i * 2) * 2;
                }
            }
            else
            {
                // The table must hold count four-byte entries, otherwise the method returns null.
                if (length < count * 4)
                {
                    return null;
                }
                for (int i = 0; i < count; i++)
                {
                    result[i] = ReadInt32BE(data, offset + i * 4);
                }
            }
            return result;
        }

        /// <summary>
        /// Picks the highest-scoring encoding record, then looks up each code point in that one
        /// subtable.
        /// </summary>
        private static Dictionary<int, int> MapCodepointsToGlyphs(
            byte[] data, int cmapOffset, int cmapLength, ICollection<int> codePoints)
        {
            // numTables sits at offset 2 of cmap, and the 8-byte encoding records start at offset
            // 4.
            int numTables = ReadUInt16BE(data, cmapOffset + 2);

            int bestSubtable = -1;
            int bestScore = -1;
            for (int i = 0; i < numTables; i++)
            {
                int rec = cmapOffset + 4 + i * 8;
                int platform = ReadUInt16BE(data, rec);
                int encoding = ReadUInt16BE(data, rec + 2);
                int subOffset = ReadInt32BE(data, rec + 4);
                // Subtable offsets are relative to the start of cmap.
                int subtable = cmapOffset + subOffset;
                int format = ReadUInt16BE(data, subtable);

                int score = ScoreCmap(platform, encoding, format);
                // Because the comparison is strict, the first of several equally scored records
                // wins.
                if (score > bestScore)
                {
                    bestScore = score;
                    bestSubtable = subtable;
                }
            }

            if (bestSubtable < 0)
            {
                return null;
            }

            int formatId = ReadUInt16BE(data, bestSubtable);
            Dictionary<int, int> result = new Dictionary<int, int>();

            foreach (int cp in codePoints)
            {
                // One code point outside the BMP abandons the whole lookup, and with it the
                // subset.
                if (cp < 0 || cp > 0xFFFF)
                {
                    return null;
                }

                int glyph;
                if (formatId == 4)
                {
                    glyph = LookupFormat4(data, bestSubtable, cp);
                }
                else if (formatId == 0)
                {
                    glyph = LookupFormat0(data, bestSubtable, cp);
                }
                else if (formatId == 6)
                {
                    glyph = LookupFormat6(data, bestSubtable, cp);
                }
                else
                {
                    // A format other than 0, 4 or 6 can still be chosen when it is the best
                    // available, and then this returns null.
                    return null;
                }

                // Glyph 0 means unmapped, so that code point gets no entry and is absent from the
                // new cmap.
                if (glyph > 0)
                {
                    result[cp] = glyph;
                }
            }

            return result;
        }

        /// <summary>
        /// Ranks encoding records so that a Windows Unicode BMP subtable in format 4 or 6 wins,
        /// followed by Unicode-platform format 4, then Macintosh Roman format 0. Any unlisted
        /// combination scores 10. For example, a font whose only subtable is format 12 still
        /// selects it, and the lookup then fails.
        /// </summary>
        private static int ScoreCmap(int platformId, int encodingId, int format)
        {
            if (platformId == 3 && encodingId == 1 && (format == 4 || format == 6))
            {
                return 100;
            }
            if (platformId == 0 && (encodingId == 3 || encodingId == 4) && format == 4)
            {
                return 90;
            }
            if (platformId == 0 && format == 4)
            {
                return 80;
            }
            if (platformId == 1 && encodingId == 0 && format == 0)
            {
                return 50;
            }
            if (format == 4)
            {
                return 40;
            }
            return 10;
        }

        /// <summary>
        /// Format 0 holds 256 one-byte glyph ids right after its 6-byte header. A code point above
        /// 255 maps to glyph 0.
        /// </summary>
        private static int LookupFormat0(byte[] data, int subtableOffset, int cp)
        {
            if (cp < 0 || cp > 255)
            {
                return 0;
            }
            return data[subtableOffset + 6 + cp];
        }

        /// <summary>
        /// Format 6 covers entryCount consecutive codes starting at firstCode. With firstCode 32,
        /// code point 65 reads entry 33, at subtable offset 10 + 66.
        /// </summary>
        private static int LookupFormat6(byte[] data, int subtableOffset, int cp)
        {
            int firstCode = ReadUInt16BE(data, subtableOffset + 6);
            int entryCount = ReadUInt16BE(data, subtableOffset + 8);
            int index = cp - firstCode;
            if (index < 0 || index >= entryCount)
            {
                return 0;
            }
            return ReadUInt16BE(data, subtableOffset + 10 + index * 2);
        }

        /// <summary>
        /// Segments are sorted by end code, so the first segment whose end is at or above cp is the
        /// only candidate. If that segment starts above cp, then cp falls in a gap and maps to
        /// glyph 0.
        /// </summary>
        private static int LookupFormat4(byte[] data, int subtableOffset, int cp)
        {
            int segCountX2 = ReadUInt16BE(data, subtableOffset + 6);
            int segCount = segCountX2 / 2;

            int endCodes = subtableOffset + 14;
            // A 2-byte reservedPad sits between the endCode and startCode arrays, which is why 2
            // is added.
            int startCodes = endCodes + segCountX2 + 2;
            int idDeltas = startCodes + segCountX2;
            int idRangeOffsets = idDeltas + segCountX2;

            for (int i = 0; i < segCount; i++)
            {
                int end = ReadUInt16BE(data, endCodes + i * 2);
                if (end < cp)
                {
                    continue;
                }

                int start = ReadUInt16BE(data, startCodes + i * 2);
                if (start > cp)
                {
                    return 0;
                }

                short delta = (short)ReadUInt16BE(data, idDeltas + i * 2);
                int rangeOffset = ReadUInt16BE(data, idRangeOffsets + i * 2);

                if (rangeOffset == 0)
                {
                    // With no range offset the glyph is cp + delta modulo 65536. For example, cp
                    // 0x41 with delta -29 gives glyph 36.
                    return (ushort)((cp + delta) & 0xFFFF);
                }

                // A nonzero idRangeOffset is a byte distance from that entry's own position to the
                // glyph id for start. Adding (cp - start) * 2 steps forward to cp's entry.
                int glyphIdAddress = idRangeOffsets + i * 2 + rangeOffset + (cp - start) * 2;
                int glyph = ReadUInt16BE(data, glyphIdAddress);
                // A zero found in the glyph array stays 0; the delta is not added to it.
                if (glyph == 0)
                {
                    return 0;
                }
                return (ushort)((glyph + delta) & 0xFFFF);
            }
            return 0;
        }

        /// <summary>
        /// Adds every glyph a composite glyph references, transitively, to the
        /// kept set. Without this such glyphs would lose their components.
        /// </summary>
        private static void AddCompositeDependencies(
            byte[] data, int glyfOffset, int[] glyphOffsets, HashSet<int> kept)
        {
            // The queue starts with every kept id. Each component seen for the first time is
            // queued too, so components of components are found as well.
            Queue<int> pending = new Queue<int>(kept);

            // Bounded so a corrupt glyf cannot spin forever.
            int safety = 0;
            // At most 200000 glyphs are dequeued, which caps the work on a glyf table that
            // references itself.
            while (pending.Count > 0 && safety++ < 200000)
            {
                int gid = pending.Dequeue();
                int start = glyphOffsets[gid];
                int end = glyphOffsets[gid + 1];
                // A zero-length glyph has no outline data to inspect.
                if (end <= start)
                {
                    continue;
                }

                // A negative numberOfContours marks a composite glyph. Simple glyphs reference
                // nothing, so they are skipped.
                int numberOfContours = (short)ReadUInt16BE(data, glyfOffset + start);
                if (numberOfContours >= 0)
                {
                    continue;
                }

                // Skips the 10-byte glyph header (the contour count and the bounding box) to reach
                // the first component record.
                int pos = glyfOffset + start + 10;
                while (true)
                {
                    int flags = ReadUInt16BE(data, pos);
                    pos += 2;
                    int component = ReadUInt16BE(data, pos);
                    pos += 2;
                    if (kept.Add(component))
                    {
                        pending.Enqueue(component);
                    }

                    // After the flags and the glyph index come the two arguments, as two 2-byte
                    // words when bit 0x0001 is set and as two single bytes otherwise.
                    bool arg1And2AreWords = (flags & 0x0001) != 0;
                    pos += arg1And2AreWords ? 4 : 2;

                    // An optional transform follows: 2, 4 or 8 bytes, selected by flags 0x0008,
                    // 0x0040 or 0x0080 in that order of precedence.
                    if ((flags & 0x0008) != 0)
                    {
                        pos += 2;
                    }
                    else if ((flags & 0x0040) != 0)
                    {
                        pos += 4;
                    }
                    else if ((flags & 0x0080) != 0)
                    {
                        pos += 8;
                    }

                    // Bit 0x0020 clear means this was the last component record of the glyph.
                    if ((flags & 0x0020) == 0)
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Works in two passes over the glyph ids: the first assigns new offsets and the second
        /// copies the kept outlines. A dropped glyph occupies zero bytes but keeps its id.
        /// </summary>
        private static void BuildGlyfAndLoca(
            byte[] data, int glyfOffset, int[] glyphOffsets, int numGlyphs,
            HashSet<int> kept, out byte[] newGlyf, out byte[] newLoca)
        {
            int[] newOffsets = new int[numGlyphs + 1];
            int total = 0;
            for (int gid = 0; gid < numGlyphs; gid++)
            {
                // A dropped glyph receives the same offset as the next glyph, so its length comes
                // out as zero. For example, with kept lengths 10 and 7 and one dropped glyph in
                // between, the offsets are 0, 10, 10 and 18.
                newOffsets[gid] = total;
                if (kept.Contains(gid))
                {
                    int length = glyphOffsets[gid + 1] - glyphOffsets[gid];
                    // A negative source length is treated as an empty glyph instead of shifting
                    // the later offsets backwards.
                    if (length < 0)
                    {
                        length = 0;
                    }
                    // Glyphs are padded out to an even length.
                    if ((length & 1) != 0)
                    {
                        length++;
                    }
                    total += length;
                }
            }
            newOffsets[numGlyphs] = total;

            // The new array is zero-filled, so the pad byte after an odd-length glyph is zero.
            newGlyf = new byte[total];
            for (int gid = 0; gid < numGlyphs; gid++)
            {
                if (!kept.Contains(gid))
                {
                    continue;
                }
                int length = glyphOffsets[gid + 1] - glyphOffsets[gid];
                // Only the original unpadded length is copied; the offsets already include the
                // padding.
                if (length > 0)
                {
                    Buffer.BlockCopy(data, glyfOffset + glyphOffsets[gid],
                                     newGlyf, newOffsets[gid], length);
                }
            }

            // Long format, so the offsets need no further interpretation.
            newLoca = new byte[(numGlyphs + 1) * 4];
            // Each offset is written as a 4-byte value to match indexToLocFormat 1 in the new
            // head.
            for (int i = 0; i <= numGlyphs; i++)
            {
                WriteInt32BE(newLoca, i * 4, newOffsets[i]);
            }
        }

        /// <summary>
        /// Builds a cmap holding a single Windows/Unicode BMP format 4 subtable.
        /// Each run of consecutive code points that also map to consecutive
        /// glyph ids becomes one segment, addressed through its delta alone.
        /// </summary>
        private static byte[] BuildCmapFormat4(Dictionary<int, int> codeToGlyph)
        {
            // Sorting puts the segments in ascending code order, which LookupFormat4-style
            // searches rely on.
            List<int> codes = new List<int>(codeToGlyph.Keys);
            codes.Sort();

            List<Segment> segments = new List<Segment>();
            int i = 0;
            while (i < codes.Count)
            {
                int startCode = codes[i];
                // Compares deltas modulo 65536. For example, codes 65, 66 and 67 mapping to glyphs
                // 36, 37 and 38 all share the delta (36 - 65) & 0xFFFF, so they become one
                // segment. If 68 maps to 40 instead, it starts a new one.
                int delta = (codeToGlyph[startCode] - startCode) & 0xFFFF;
                int endCode = startCode;
                int j = i + 1;
                while (j < codes.Count)
                {
                    int nextCode = codes[j];
                    if (nextCode != endCode + 1)
                    {
                        break;
                    }
                    int nextDelta = (codeToGlyph[nextCode] - nextCode) & 0xFFFF;
                    if (nextDelta != delta)
                    {
                        break;
                    }
                    endCode = nextCode;
                    j++;
                }
                // Casting to short keeps the same 16 bits, and those bits are what gets written
                // out.
                segments.Add(new Segment { Start = startCode, End = endCode, Delta = (short)delta });
                i = j;
            }

            // Required terminating segment (0xFFFF-0xFFFF -> glyph 0).
            segments.Add(new Segment { Start = 0xFFFF, End = 0xFFFF, Delta = 1 });

            // The terminator added above maps 0xFFFF to (0xFFFF + 1) & 0xFFFF, which is 0, so it
            // points at glyph 0.
            int segCount = segments.Count;
            int segCountX2 = segCount * 2;
            int subtableLength = 16 + segCountX2 * 4 + 2;

            // A 4-byte cmap header and one 8-byte encoding record come before the subtable, which
            // is why the subtable offset written below is 12.
            int size = 4 + 8 + subtableLength;
            byte[] result = new byte[size];

            // cmap header
            WriteUInt16BE(result, 0, 0);
            // Declares one encoding record, after version 0 is written above.
            WriteUInt16BE(result, 2, 1);

            // encoding record: platform 3, encoding 1 (Windows Unicode BMP)
            WriteUInt16BE(result, 4, 3);
            WriteUInt16BE(result, 6, 1);
            WriteInt32BE(result, 8, 12);

            int pos = 12;
            WriteUInt16BE(result, pos, 4); pos += 2;                    // format
            WriteUInt16BE(result, pos, subtableLength); pos += 2;       // length
            WriteUInt16BE(result, pos, 0); pos += 2;                    // language
            WriteUInt16BE(result, pos, segCountX2); pos += 2;           // segCountX2

            // For example, segCount 5 gives searchRange 8, entrySelector 2 and rangeShift 10 - 8 =
            // 2.
            int searchRange = 2 * LargestPowerOfTwoLE(segCount);
            int entrySelector = Log2(searchRange / 2);
            int rangeShift = segCountX2 - searchRange;
            WriteUInt16BE(result, pos, searchRange); pos += 2;
            WriteUInt16BE(result, pos, entrySelector); pos += 2;
            WriteUInt16BE(result, pos, rangeShift); pos += 2;

            for (int s = 0; s < segCount; s++) { WriteUInt16BE(result, pos, segments[s].End); pos += 2; }
            WriteUInt16BE(result, pos, 0); pos += 2; // reservedPad
            for (int s = 0; s < segCount; s++) { WriteUInt16BE(result, pos, segments[s].Start); pos += 2; }
            for (int s = 0; s < segCount; s++) { WriteUInt16BE(result, pos, (ushort)segments[s].Delta); pos += 2; }
            // Every idRangeOffset is zero, so every lookup resolves through the delta alone.
            for (int s = 0; s < segCount; s++) { WriteUInt16BE(result, pos, 0); pos += 2; } // range offsets

            return result;
        }

        /// <summary>
        /// Gives the largest power of two not above n, or 1 when n is below 2. For example, 10
        /// gives 8.
        /// </summary>
        private static int LargestPowerOfTwoLE(int n)
        {
            int result = 1;
            while (result * 2 <= n)
            {
                result *= 2;
            }
            return result;
        }

        /// <summary>
        /// Gives floor(log2 n), or 0 when n is 1 or less. For example, 8 gives 3.
        /// </summary>
        private static int Log2(int n)
        {
            int result = 0;
            while ((1 << (result + 1)) <= n)
            {
                result++;
            }
            return result;
        }

        /// <summary>
        /// The directory takes 12 + 16 bytes per table. Each table then starts on a 4-byte
        /// boundary, and the padding stays zero because the array is new.
        /// </summary>
        private static byte[] AssembleFont(SortedDictionary<string, byte[]> newTables)
        {
            int count = newTables.Count;
            int dataStart = 12 + count * 16;

            int total = 0;
            foreach (KeyValuePair<string, byte[]> pair in newTables)
            {
                total += Align4(pair.Value.Length);
            }

            byte[] result = new byte[dataStart + total];

            // TrueType outlines (glyf) require version 1.0.
            WriteInt32BE(result, 0, 0x00010000);
            WriteUInt16BE(result, 4, count);

            // For example, 10 tables give searchRange 16 * 8 = 128, entrySelector 3 and rangeShift
            // 160 - 128 = 32.
            int searchRange = 16 * LargestPowerOfTwoLE(count);
            int entrySelector = Log2(searchRange / 16);
            int rangeShift = count * 16 - searchRange;
            WriteUInt16BE(result, 6, searchRange);
            WriteUInt16BE(result, 8, entrySelector);
            WriteUInt16BE(result, 10, rangeShift);

            int current = dataStart;
            int index = 0;
            foreach (KeyValuePair<string, byte[]> pair in newTables)
            {
                byte[] content = pair.Value;
                int rec = 12 + index * 16;

                WriteTag(result, rec, pair.Key);
                // The checksum covers the unpadded length. ComputeTableChecksum treats a trailing
                // partial word as zero-padded, which gives the same sum as the padded bytes in the
                // file.
                WriteInt32BE(result, rec + 4,
                    ComputeTableChecksum(content, 0, content.Length, pair.Key == "head"));
                WriteInt32BE(result, rec + 8, current);
                // The recorded length is unpadded, while the next offset advances by the padded
                // length.
                WriteInt32BE(result, rec + 12, content.Length);

                Buffer.BlockCopy(content, 0, result, current, content.Length);
                current += Align4(content.Length);
                index++;
            }

            return result;
        }

        /// <summary>
        /// Sets head.checkSumAdjustment so the whole file sums to
        /// 0xB1B0AFBA, as the TrueType specification requires.
        /// </summary>
        private static void FixHeadChecksum(byte[] font, SortedDictionary<string, byte[]> newTables)
        {
            // Walks newTables in the same sorted order AssembleFont used, so the index matches
            // head's directory record.
            int headOffset = -1;
            int index = 0;
            foreach (KeyValuePair<string, byte[]> pair in newTables)
            {
                if (pair.Key == "head")
                {
                    int rec = 12 + index * 16;
                    headOffset = ReadInt32BE(font, rec + 8);
                    break;
                }
                index++;
            }
            if (headOffset < 0)
            {
                return;
            }

            // Zeroing the field first keeps any earlier value out of the sum.
            WriteInt32BE(font, headOffset + 8, 0);

            uint sum = 0;
            int wholeCount = font.Length & ~3;
            for (int i = 0; i < wholeCount; i += 4)
            {
                sum += unchecked((uint)ReadInt32BE(font, i));
            }
            if (wholeCount != font.Length)
            {
                uint tail = 0;
                for (int i = wholeCount; i < font.Length; i++)
                {
                    tail |= (uint)font[i] << (24 - (i - wholeCount) * 8);
                }
                sum += tail;
            }

            // The subtraction wraps modulo 2^32. Because the field counted as zero in the sum,
            // storing this value makes the whole file sum to the target.
            uint adjustment = unchecked(0xB1B0AFBAu - sum);
            WriteInt32BE(font, headOffset + 8, unchecked((int)adjustment));
        }

        /// <summary>
        /// Sums big-endian 32-bit words, wrapping modulo 2^32. Leftover bytes are placed high as
        /// though zero-padded, so leftover bytes AB CD add 0xABCD0000.
        /// </summary>
        private static int ComputeTableChecksum(byte[] data, int offset, int length, bool isHead)
        {
            uint sum = 0;
            int whole = length & ~3;
            int end = offset + whole;
            for (int p = offset; p < end; p += 4)
            {
                sum += unchecked((uint)ReadInt32BE(data, p));
            }
            int remainder = length - whole;
            if (remainder > 0)
            {
                uint tail = 0;
                for (int i = 0; i < remainder; i++)
                {
                    tail |= (uint)data[offset + whole + i] << (24 - i * 8);
                }
                sum += tail;
            }
            return unchecked((int)sum);
        }

        /// <summary>
        /// Rounds up to a multiple of 4. For example, 5 becomes 8, and 8 stays 8.
        /// </summary>
        private static int Align4(int n)
        {
            return (n + 3) & ~3;
        }

        /// <summary>
        /// Returns an unsigned value from 0 to 65535. Callers cast the result to short where the
        /// field is signed.
        /// </summary>
        private static int ReadUInt16BE(byte[] data, int offset)
        {
            return (data[offset] << 8) | data[offset + 1];
        }

        /// <summary>
        /// A first byte of 0x80 or more yields a negative int. Callers that need the unsigned value
        /// cast it with unchecked.
        /// </summary>
        private static int ReadInt32BE(byte[] data, int offset)
        {
            return (data[offset] << 24) | (data[offset + 1] << 16) | (data[offset + 2] << 8) | data[offset + 3];
        }

        private static void WriteUInt16BE(byte[] data, int offset, int value)
        {
            data[offset] = (byte)((value >> 8) & 0xFF);
            data[offset + 1] = (byte)(value & 0xFF);
        }

        private static void WriteInt32BE(byte[] data, int offset, int value)
        {
            data[offset] = (byte)((value >> 24) & 0xFF);
            data[offset + 1] = (byte)((value >> 16) & 0xFF);
            data[offset + 2] = (byte)((value >> 8) & 0xFF);
            data[offset + 3] = (byte)(value & 0xFF);
        }

        private static string ReadTag(byte[] data, int offset)
        {
            return new string(new char[]
            {
                (char)data[offset], (char)data[offset + 1], (char)data[offset + 2], (char)data[offset + 3]
            });
        }

        /// <summary>
        /// A tag shorter than four characters is padded with spaces.
        /// </summary>
        private static void WriteTag(byte[] data, int offset, string tag)
        {
            for (int i = 0; i < 4; i++)
            {
                data[offset + i] = (byte)(i < tag.Length ? tag[i] : ' ');
            }
        }
    }
}
