using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;
using System.Windows.Markup;
using PrintEngine.UDF;

namespace TORVOVO.Common.Components.FontEmbedding
{
    /// <summary>
    /// Helper class for embedding fonts in UDF designs to ensure consistent printing across systems
    /// </summary>
    public static class FontEmbeddingHelper
    {
        #region Native Font Methods

        [DllImport("gdi32.dll")]
        private static extern IntPtr AddFontMemResourceEx(IntPtr pbFont, uint cbFont, IntPtr pdv, [In] ref uint pcFonts);

        [DllImport("gdi32.dll")]
        private static extern bool RemoveFontMemResourceEx(IntPtr fh);

        #endregion

        /// <summary>
        /// Collects all fonts used in a design
        /// </summary>
        /// <param name="design">The design to collect fonts from</param>
        /// <param name="includeSubset">Whether to include the subset flag information</param>
        /// <returns>List of fonts used in the design</returns>
        public static List<EmbeddedFont> CollectFontsFromDesign(Design design, bool includeSubset)
        {
            if (design == null)
                throw new ArgumentNullException(nameof(design));

            LogInfo("[FontEmbeddingHelper] Starting font collection. Regions: {0}, TemplateRegions: {1}",
                design.Regions?.Count ?? 0, design.TemplateRegions?.Count ?? 0);

            var embeddedFonts = new List<EmbeddedFont>();
            // Shared across regions, template regions, barcodes and human-readable texts, so each
            // family name is looked at once. The first entity that uses it decides, and a failed
            // or restricted font is not retried later. Names compare case-sensitively here, unlike
            // the template set.
            var processedFonts = new HashSet<string>();

            // Pre-collect font families from template regions so we can identify
            // which fonts are used by shared template content (headers/footers).
            // Those fonts must NOT be subsetted per-file — variable data spans all
            // files and cannot be predicted at serialization time.
            var templateFontFamilies = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            // This pass must run before any region is processed. A font shared by a region and a
            // template is first met in a region, and only this set makes it get the full file
            // instead of a subset.
            foreach (var templateRegion in design.TemplateRegions)
            {
                CollectFontFamiliesFromRegion(templateRegion, templateFontFamilies);
            }
            LogInfo("[FontEmbeddingHelper] Template fonts identified: {0}",
                string.Join(", ", templateFontFamilies));

            // A barcode's font is never subset either, since the characters a barcode prints are
            // not collected; this also holds when a rich text using that font is met first.
            foreach (var region in design.Regions)
            {
                foreach (var labelContent in region.LabelContents)
                {
                    foreach (var barcode in labelContent.LabelEntities.OfType<BarcodeEntity>())
                    {
                        if (barcode.Font != null && !string.IsNullOrEmpty(barcode.Font.FontFamily))
                        {
                            templateFontFamilies.Add(barcode.Font.FontFamily);
                        }
                    }
                }
            }

            // Collect from regions
            int regionIndex = 0;
            foreach (var region in design.Regions)
            {
                LogInfo("[FontEmbeddingHelper] Processing Region {0}, LabelContents: {1}",
                    regionIndex++, region.LabelContents?.Count ?? 0);
                // Regions are processed before template regions, so a font used by both is added
                // while handling a region. That is why the template set is needed as an input
                // here.
                CollectFontsFromRegion(region, processedFonts, embeddedFonts, includeSubset, design, templateFontFamilies);
            }

            // Collect from template regions
            int templateIndex = 0;
            foreach (var region in design.TemplateRegions)
            {
                LogInfo("[FontEmbeddingHelper] Processing TemplateRegion {0}", templateIndex++);
                CollectFontsFromRegion(region, processedFonts, embeddedFonts, includeSubset, design, templateFontFamilies);
            }

            LogInfo("[FontEmbeddingHelper] Font collection completed. Total fonts: {0} ({1})",
                embeddedFonts.Count, string.Join(", ", embeddedFonts.Select(f => f.FontName)));

            return embeddedFonts;
        }

        /// <summary>
        /// Gets the font file data as Base64 string
        /// </summary>
        /// <param name="fontFamily">Font family name</param>
        /// <returns>Base64 encoded font data</returns>
        public static string ExtractFontAsBase64(string fontFamily)
        {
            try
            {
                // Try to find the font file
                string fontFilePath = FindFontFile(fontFamily);
                if (string.IsNullOrEmpty(fontFilePath))
                    return string.Empty;

                // WPF font resolution may return a file: URI — convert to plain path
                string filePath = fontFilePath;
                if (fontFilePath.StartsWith("file:///", StringComparison.OrdinalIgnoreCase) ||
                    fontFilePath.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
                {
                    if (Uri.TryCreate(fontFilePath, UriKind.Absolute, out var uri))
                        filePath = uri.LocalPath;
                }

                // Both the WPF path and the registry fallback can name a file that does not exist,
                // so existence is checked again before reading.
                if (!File.Exists(filePath))
                    return string.Empty;

                // Read font file and encode as Base64
                byte[] fontBytes = File.ReadAllBytes(filePath);
                return Convert.ToBase64String(fontBytes);
            }
            catch (Exception)
            {
                // Silent exception handling
                return string.Empty;
            }
        }

        /// <summary>
        /// Determines the embedding type of a font
        /// </summary>
        /// <param name="fontFamily">Font family name</param>
        /// <returns>The font embedding type</returns>
        public static EmbeddedFontType DetermineFontType(string fontFamily)
        {
            try
            {
                var typeface = new Typeface(new FontFamily(fontFamily), FontStyles.Normal, FontWeights.Normal, FontStretches.Normal);

                // Only the Normal style, weight and stretch face is checked. A family whose
                // regular face cannot be resolved counts as Restricted, even if other faces exist.
                if (!typeface.TryGetGlyphTypeface(out var glyphTypeface))
                    return EmbeddedFontType.Restricted;

                // Check embedding rights
                switch (glyphTypeface.EmbeddingRights)
                {
                    case FontEmbeddingRight.Installable:
                    case FontEmbeddingRight.InstallableButNoSubsetting:
                    case FontEmbeddingRight.InstallableButWithBitmapsOnly:
                    case FontEmbeddingRight.InstallableButNoSubsettingAndWithBitmapsOnly:
                        return EmbeddedFontType.Installable;

                    case FontEmbeddingRight.Editable:
                    case FontEmbeddingRight.EditableButNoSubsetting:
                    case FontEmbeddingRight.EditableButWithBitmapsOnly:
                    case FontEmbeddingRight.EditableButNoSubsettingAndWithBitmapsOnly:
                        return EmbeddedFontType.Editable;

                    case FontEmbeddingRight.PreviewAndPrint:
                    case FontEmbeddingRight.PreviewAndPrintButNoSubsetting:
                    case FontEmbeddingRight.PreviewAndPrintButWithBitmapsOnly:
                    case FontEmbeddingRight.PreviewAndPrintButNoSubsettingAndWithBitmapsOnly:
                        return EmbeddedFontType.PrintAndPreview;

                    // Any other right, including a font that forbids embedding, counts as
                    // Restricted and is never embedded.
                    default:
                        return EmbeddedFontType.Restricted;
                }
            }
            catch (Exception)
            {
                // Silent exception handling
                return EmbeddedFontType.Restricted;
            }
        }

        /// <summary>
        /// Collects characters used with a specific font in the design
        /// </summary>
        /// <param name="design">The design to analyze</param>
        /// <param name="fontFamily">Font family name</param>
        /// <returns>Set of characters used with the specified font</returns>
        public static HashSet<char> GetUsedCharactersForFont(Design design, string fontFamily)
        {
            // Characters from every region and template region are combined, so the result covers
            // the whole design and not a single entity.
            var usedCharacters = new HashSet<char>();

            // Collect from all regions
            foreach (var region in design.Regions.Concat(design.TemplateRegions))
            {
                foreach (var labelContent in region.LabelContents)
                {
                    foreach (var entity in labelContent.LabelEntities)
                    {
                        // Only rich text at the top level and directly inside a zone container is
                        // scanned. Barcode human-readable text is included only when it sits at
                        // one of these places.
                        if (entity is RichTextEntity richTextEntity)
                        {
                            CollectCharactersFromRichText(richTextEntity, fontFamily, usedCharacters);
                        }
                        else if (entity is ZoneContainerEntity zoneContainer)
                        {
                            foreach (var childEntity in zoneContainer.LabelEntities)
                            {
                                if (childEntity is RichTextEntity childRichText)
                                {
                                    CollectCharactersFromRichText(childRichText, fontFamily, usedCharacters);
                                }
                            }
                        }
                    }
                }
            }

            return usedCharacters;
        }

        /// <summary>
        /// Installs a font from memory for temporary use
        /// </summary>
        /// <param name="base64FontData">Base64 encoded font data</param>
        /// <returns>Handle to the installed font, or IntPtr.Zero if installation failed</returns>
        public static IntPtr InstallFontToMemory(string base64FontData)
        {
            // An empty input gives IntPtr.Zero with no exception. Invalid Base64 throws inside the
            // try block and also gives IntPtr.Zero.
            if (string.IsNullOrEmpty(base64FontData))
                return IntPtr.Zero;

            try
            {
                // Convert Base64 to bytes
                byte[] fontBytes = Convert.FromBase64String(base64FontData);
                if (fontBytes == null || fontBytes.Length == 0)
                    return IntPtr.Zero;

                // Allocate unmanaged memory
                IntPtr fontPtr = Marshal.AllocCoTaskMem(fontBytes.Length);
                Marshal.Copy(fontBytes, 0, fontPtr, fontBytes.Length);

                // Install font from memory
                uint cFonts = 0;
                // cFonts receives the number of fonts added from the buffer but is not used. A
                // zero handle means the call failed and is passed through to the caller unchanged.
                IntPtr fontHandle = AddFontMemResourceEx(fontPtr, (uint)fontBytes.Length, IntPtr.Zero, ref cFonts);

                // Free the allocated memory (font is still accessible through the handle)
                Marshal.FreeCoTaskMem(fontPtr);

                return fontHandle;
            }
            catch (Exception ex)
            {
                Trace.TraceWarning("Failed to install font to memory: {0}", ex.Message);
                return IntPtr.Zero;
            }
        }

        /// <summary>
        /// Removes a font installed from memory
        /// </summary>
        /// <param name="fontHandle">Handle to the font to remove</param>
        public static void RemoveFontFromMemory(IntPtr fontHandle)
        {
            // Zero is the failure value from InstallFontToMemory, so passing it through here is
            // allowed and does nothing.
            if (fontHandle != IntPtr.Zero)
            {
                RemoveFontMemResourceEx(fontHandle);
            }
        }

        /// <summary>
        /// Gets a dictionary of all installed fonts in the system grouped by embedding type
        /// </summary>
        /// <returns>Dictionary with font embedding types as keys and collections of font names as values</returns>
        public static Dictionary<EmbeddedFontType, List<string>> GetInstalledFontsByEmbeddingRight()
        {
            var result = new Dictionary<EmbeddedFontType, List<string>>
            {
                { EmbeddedFontType.Installable, new List<string>() },
                { EmbeddedFontType.Editable, new List<string>() },
                { EmbeddedFontType.PrintAndPreview, new List<string>() },
                { EmbeddedFontType.Restricted, new List<string>() }
            };

            foreach (var fontFamily in Fonts.SystemFontFamilies)
            {
                string familyName = GetFamilyName(fontFamily);
                if (string.IsNullOrEmpty(familyName))
                    continue;

                EmbeddedFontType fontType = DetermineFontType(familyName);
                // Every type key is created above, so this index never misses. Each family goes
                // into exactly one list.
                result[fontType].Add(familyName);
            }

            // Sort all lists alphabetically
            foreach (var list in result.Values)
            {
                // The sort ignores case, so the order does not depend on the order in which the
                // system lists its fonts.
                list.Sort(StringComparer.OrdinalIgnoreCase);
            }

            return result;
        }

        /// <summary>
        /// Gets total size in bytes of all embedded fonts
        /// </summary>
        /// <param name="embeddedFonts">List of embedded fonts</param>
        /// <returns>Total size in bytes</returns>
        public static long GetEmbeddedFontsByteSize(List<EmbeddedFont> embeddedFonts)
        {
            if (embeddedFonts == null || embeddedFonts.Count == 0)
                return 0;

            // Base64 stores 3 bytes in 4 characters, so this estimates the decoded size. For
            // example, a 4000-character string counts as 3000 bytes. Padding is ignored, so the
            // result can be up to 2 bytes high per font.
            return embeddedFonts.Sum(f => (f.FontFile?.Length ?? 0) * 3 / 4L); // Approximate Base64 to binary size ratio
        }

        /// <summary>
        /// Checks if a font can be embedded based on its licensing
        /// </summary>
        /// <param name="fontFamily">Font family name</param>
        /// <returns>True if the font can be embedded (not restricted)</returns>
        public static bool CanEmbedFont(string fontFamily)
        {
            // Installable, Editable and PrintAndPreview fonts are all allowed. Only Restricted,
            // which includes fonts that cannot be resolved, is refused.
            return DetermineFontType(fontFamily) != EmbeddedFontType.Restricted;
        }

        #region Private Helper Methods

        /// <summary>
        /// Extracts the family name from a FontFamily object
        /// </summary>
        private static string GetFamilyName(FontFamily family)
        {
            // Get names in US English if available, otherwise get the first available name
            LanguageSpecificStringDictionary familyNames = family.FamilyNames;
            // The en-US name is preferred so that the same family is listed under one name on any
            // UI language. Otherwise the first stored name is used, and a family with no names is
            // skipped by the caller.
            if (familyNames.TryGetValue(XmlLanguage.GetLanguage("en-us"), out string familyName))
            {
                return familyName;
            }

            foreach (string name in familyNames.Values)
            {
                return name;
            }

            return null;
        }

        /// <summary>
        /// Collects fonts from a region
        /// </summary>
        private static void CollectFontsFromRegion(Region region, HashSet<string> processedFonts,
            List<EmbeddedFont> embeddedFonts, bool includeSubset, Design design,
            HashSet<string> templateFontFamilies)
        {
            foreach (var labelContent in region.LabelContents)
            {
                LogInfo("[FontEmbeddingHelper] Processing LabelContent with {0} entities",
                    labelContent.LabelEntities?.Count ?? 0);

                foreach (var entity in labelContent.LabelEntities)
                {
                    LogInfo("[FontEmbeddingHelper] Entity type: {0}, ID: {1}", entity.GetType().Name, entity.ID);

                    if (entity is RichTextEntity richTextEntity)
                    {
                        CollectFontsFromRichText(richTextEntity, processedFonts, embeddedFonts, includeSubset, design, templateFontFamilies);
                    }
                    else if (entity is ZoneContainerEntity zoneContainer)
                    {
                        LogInfo("[FontEmbeddingHelper] ZoneContainer has {0} child entities",
                            zoneContainer.LabelEntities?.Count ?? 0);
                        // Also check for RichText elements inside ZoneContainer
                        foreach (var childEntity in zoneContainer.LabelEntities)
                        {
                            if (childEntity is RichTextEntity childRichText)
                            {
                                CollectFontsFromRichText(childRichText, processedFonts, embeddedFonts, includeSubset, design, templateFontFamilies);
                            }
                        }
                    }
                    else if (entity is BarcodeEntity barcodeEntity)
                    {
                        LogInfo("[FontEmbeddingHelper] Found BarcodeEntity, collecting font from barcode's Font property");

                        // Barcode entities have their own Font property
                        if (barcodeEntity.Font != null && !string.IsNullOrEmpty(barcodeEntity.Font.FontFamily))
                        {
                            string fontFamily = barcodeEntity.Font.FontFamily;

                            if (!processedFonts.Contains(fontFamily))
                            {
                                processedFonts.Add(fontFamily);
                                LogInfo("[FontEmbeddingHelper] Barcode uses font: {0}", fontFamily);

                                var fontType = DetermineFontType(fontFamily);
                                LogInfo("[FontEmbeddingHelper] Font '{0}' has type: {1}", fontFamily, fontType);

                                if (fontType != EmbeddedFontType.Restricted)
                                {
                                    // Barcode fonts always get the full file, because the
                                    // characters a barcode encodes are not collected for
                                    // subsetting.
                                    string fontData = ExtractFontAsBase64(fontFamily);

                                    if (!string.IsNullOrEmpty(fontData))
                                    {
                                        LogInfo("[FontEmbeddingHelper] Successfully embedded barcode font '{0}', size: {1} bytes",
                                            fontFamily, fontData.Length);
                                        embeddedFonts.Add(new EmbeddedFont(fontFamily, fontType, fontData));
                                    }
                                    else
                                    {
                                        Trace.TraceWarning("[FontEmbeddingHelper] Failed to extract barcode font data for '{0}'", fontFamily);
                                    }
                                }
                                else
                                {
                                    Trace.TraceWarning("[FontEmbeddingHelper] Barcode font '{0}' is restricted, skipping", fontFamily);
                                }
                            }
                            else
                            {
                                LogInfo("[FontEmbeddingHelper] Barcode font '{0}' already processed", fontFamily);
                            }
                        }
                        else
                        {
                            LogInfo("[FontEmbeddingHelper] Barcode has no font or font family is empty");
                        }

                        // Also check human-readable text entities for fonts
                        CollectFontsFromBarcodeHumanReadable(barcodeEntity, region, processedFonts, embeddedFonts, includeSubset, design, templateFontFamilies);
                    }
                }
            }
        }

        /// <summary>
        /// Collects font family names used in a region (for determining template fonts)
        /// </summary>
        private static void CollectFontFamiliesFromRegion(Region region, HashSet<string> fontFamilies)
        {
            foreach (var labelContent in region.LabelContents)
            {
                foreach (var entity in labelContent.LabelEntities)
                {
                    if (entity is RichTextEntity richTextEntity)
                    {
                        foreach (var family in GetFontFamiliesFromRichText(richTextEntity))
                        {
                            fontFamilies.Add(family);
                        }
                    }
                    else if (entity is ZoneContainerEntity zoneContainer)
                    {
                        foreach (var childEntity in zoneContainer.LabelEntities)
                        {
                            if (childEntity is RichTextEntity childRichText)
                            {
                                foreach (var family in GetFontFamiliesFromRichText(childRichText))
                                {
                                    fontFamilies.Add(family);
                                }
                            }
                        }
                    }
                    else if (entity is BarcodeEntity barcodeEntity)
                    {
                        if (barcodeEntity.Font != null && !string.IsNullOrEmpty(barcodeEntity.Font.FontFamily))
                        {
                            fontFamilies.Add(barcodeEntity.Font.FontFamily);
                        }
                        // Human-readable texts count as template fonts only when the barcode
                        // itself sits in a template region, since the lookup stays within that
                        // region.
                        foreach (var family in GetFontFamiliesFromBarcodeHumanReadable(barcodeEntity, region))
                        {
                            fontFamilies.Add(family);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Collects fonts from a rich text entity
        /// </summary>
        private static void CollectFontsFromRichText(RichTextEntity richTextEntity,
            HashSet<string> processedFonts, List<EmbeddedFont> embeddedFonts, bool includeSubset, Design design,
            HashSet<string> templateFontFamilies)
        {
            LogInfo("[FontEmbeddingHelper] CollectFontsFromRichText called for entity {0}", richTextEntity.ID);

            // Check if Value is null
            if (richTextEntity.Value == null)
            {
                // A rich text with no value is skipped, and its fonts are not added to
                // processedFonts.
                Trace.TraceWarning("[FontEmbeddingHelper] RichTextEntity.Value is null, skipping");
                return;
            }

            // Extract all font families used in the rich text
            var fontFamilies = GetFontFamiliesFromRichText(richTextEntity);
            LogInfo("[FontEmbeddingHelper] Found {0} font families in RichTextEntity: {1}",
                fontFamilies.Count, string.Join(", ", fontFamilies));

            foreach (var fontFamily in fontFamilies)
            {
                if (processedFonts.Contains(fontFamily))
                {
                    LogInfo("[FontEmbeddingHelper] Font '{0}' already processed, skipping", fontFamily);
                    continue;
                }

                processedFonts.Add(fontFamily);
                var fontType = DetermineFontType(fontFamily);
                LogInfo("[FontEmbeddingHelper] Font '{0}' has type: {1}", fontFamily, fontType);

                // Skip if the font is restricted
                if (fontType == EmbeddedFontType.Restricted)
                {
                    Trace.TraceWarning("[FontEmbeddingHelper] Font '{0}' is restricted, skipping", fontFamily);
                    continue;
                }

                // Never subset template fonts (headers/footers) because shared template
                // regions may contain variable data that exists in every file but is not
                // present in any single file. Subsetting would strip glyphs the printer
                // needs for other files' data. Template fonts always receive the full
                // file.
                bool isTemplateFont = templateFontFamilies != null && templateFontFamilies.Contains(fontFamily);

                // Get font data
                string fontData = includeSubset && !isTemplateFont
                    ? ExtractFontAsBase64Subset(fontFamily, GetUsedCharactersForFont(design, fontFamily))
                    : ExtractFontAsBase64(fontFamily);

                if (!string.IsNullOrEmpty(fontData))
                {
                    LogInfo("[FontEmbeddingHelper] Successfully embedded font '{0}', size: {1} bytes",
                        fontFamily, fontData.Length);
                    embeddedFonts.Add(new EmbeddedFont(fontFamily, fontType, fontData));
                }
                else
                {
                    Trace.TraceWarning("[FontEmbeddingHelper] Failed to extract font data for '{0}'", fontFamily);
                }
            }
        }

        /// <summary>
        /// Collects fonts from barcode entity's human-readable text entities
        /// </summary>
        private static void CollectFontsFromBarcodeHumanReadable(BarcodeEntity barcodeEntity, Region region,
            HashSet<string> processedFonts, List<EmbeddedFont> embeddedFonts, bool includeSubset, Design design,
            HashSet<string> templateFontFamilies)
        {
            if (barcodeEntity.HumanReadableEntities == null || barcodeEntity.HumanReadableEntities.Count == 0)
            {
                LogInfo("[FontEmbeddingHelper] Barcode {0} has no human-readable entities", barcodeEntity.ID);
                return;
            }

            LogInfo("[FontEmbeddingHelper] Processing barcode {0} with {1} human-readable entities",
                barcodeEntity.ID, barcodeEntity.HumanReadableEntities.Count);

            // Each GUID is searched for only in the barcode's own region. A text placed in another
            // region is logged as not found and its fonts are not collected through this barcode.
            foreach (Guid entityGuid in barcodeEntity.HumanReadableEntities)
            {
                // Find the actual entity in the region
                var humanReadableEntity = FindEntityByGuid(region, entityGuid);

                if (humanReadableEntity is RichTextEntity richTextEntity)
                {
                    LogInfo("[FontEmbeddingHelper] Found human-readable text entity {0}, collecting fonts", entityGuid);
                    CollectFontsFromRichText(richTextEntity, processedFonts, embeddedFonts, includeSubset, design, templateFontFamilies);
                }
                else
                {
                    Trace.TraceWarning("[FontEmbeddingHelper] Could not find human-readable text entity with GUID {0}", entityGuid);
                }
            }
        }

        /// <summary>
        /// Collects font families from barcode's human-readable text entities
        /// </summary>
        private static HashSet<string> GetFontFamiliesFromBarcodeHumanReadable(BarcodeEntity barcodeEntity, Region region)
        {
            var fontFamilies = new HashSet<string>();

            if (barcodeEntity.HumanReadableEntities == null || barcodeEntity.HumanReadableEntities.Count == 0)
            {
                return fontFamilies;
            }

            foreach (Guid entityGuid in barcodeEntity.HumanReadableEntities)
            {
                var humanReadableEntity = FindEntityByGuid(region, entityGuid);

                if (humanReadableEntity is RichTextEntity richTextEntity)
                {
                    foreach (var family in GetFontFamiliesFromRichText(richTextEntity))
                    {
                        fontFamilies.Add(family);
                    }
                }
            }

            return fontFamilies;
        }

        /// <summary>
        /// Finds an entity by its GUID within a region
        /// </summary>
        private static EntityBase FindEntityByGuid(Region region, Guid entityGuid)
        {
            LogInfo("[FontEmbeddingHelper] Searching for entity GUID: {0}", entityGuid);

            foreach (var labelContent in region.LabelContents)
            {
                foreach (var entity in labelContent.LabelEntities)
                {
                    // Check direct entity
                    if (entity.ID == entityGuid)
                    {
                        LogInfo("[FontEmbeddingHelper] Found entity at top level: {0}", entity.GetType().Name);
                        return entity;
                    }

                    // Check within ZoneContainer
                    if (entity is ZoneContainerEntity zoneContainer)
                    {
                        foreach (var childEntity in zoneContainer.LabelEntities)
                        {
                            if (childEntity.ID == entityGuid)
                            {
                                LogInfo("[FontEmbeddingHelper] Found entity inside ZoneContainer: {0}", childEntity.GetType().Name);
                                return childEntity;
                            }
                        }
                    }

                    // Check within GroupEntity
                    if (entity is GroupEntity groupEntity)
                    {
                        foreach (var childEntity in groupEntity.EntityList)
                        {
                            if (childEntity.ID == entityGuid)
                            {
                                LogInfo("[FontEmbeddingHelper] Found entity inside GroupEntity: {0}", childEntity.GetType().Name);
                                return childEntity;
                            }
                        }
                    }
                }
            }

            Trace.TraceWarning("[FontEmbeddingHelper] Entity GUID {0} not found in region", entityGuid);
            return null;
        }

        /// <summary>
        /// Extracts a font as Base64 including only the used glyphs (subset)
        /// </summary>
        private static string ExtractFontAsBase64Subset(string fontFamily, HashSet<char> usedCharacters)
        {
            try
            {
                byte[] fullFontBytes = ReadFontBytes(fontFamily);
                // A null result means the file was not found. It is turned into an empty string,
                // the same failure value ExtractFontAsBase64 uses.
                if (fullFontBytes == null) return string.Empty;

                // With no characters used, an empty set is still passed to the subsetter instead
                // of skipping it.
                if (usedCharacters == null) usedCharacters = new HashSet<char>();

                // Convert char codes to HashSet<int> for the subsetter
                var usedCodepoints = new System.Collections.Generic.HashSet<int>();
                foreach (var ch in usedCharacters) usedCodepoints.Add((int)ch);

                // A null or empty subset falls back to the full font, so a subsetting failure
                // makes the output larger but does not drop the font.
                byte[] subsetBytes = TrueTypeSubsetter.Subset(fullFontBytes, usedCodepoints);
                if (subsetBytes != null && subsetBytes.Length > 0)
                    return Convert.ToBase64String(subsetBytes);

                // Fallback to full font if subsetting fails
                return Convert.ToBase64String(fullFontBytes);
            }
            catch
            {
                // Unlike a subsetting failure, an exception while reading gives an empty string,
                // and the font is left out.
                return string.Empty;
            }
        }

        /// <summary>
        /// This mirrors the path handling in ExtractFontAsBase64, but returns null for a missing
        /// file so the subset path can tell failure apart from data.
        /// </summary>
        private static byte[] ReadFontBytes(string fontFamily)
        {
            string fontFilePath = FindFontFile(fontFamily);
            if (string.IsNullOrEmpty(fontFilePath)) return null;

            string filePath = fontFilePath;
            if (fontFilePath.StartsWith("file:///", StringComparison.OrdinalIgnoreCase) ||
                fontFilePath.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
            {
                if (Uri.TryCreate(fontFilePath, UriKind.Absolute, out var uri))
                    filePath = uri.LocalPath;
            }

            return File.Exists(filePath) ? File.ReadAllBytes(filePath) : null;
        }

        /// <summary>
        /// Collects all characters used with a specific font in a rich text entity
        /// </summary>
        private static void CollectCharactersFromRichText(RichTextEntity richTextEntity, string fontFamily, HashSet<char> usedChars)
        {
            // Empty or null values add nothing. A font used only in such entities gets an empty
            // character set when subsetting.
            if (richTextEntity.Value == null || richTextEntity.Value.IsEmpty) return;

            foreach (var para in richTextEntity.Value.Paragraphs)
            {
                foreach (var run in para.Runs)
                {
                    // A run without its own font family uses the paragraph's font, and then the
                    // entity's default font.
                    string runFamily = run.Font != null && !string.IsNullOrEmpty(run.Font.FontFamily)
                        ? run.Font.FontFamily
                        : para.Font != null && !string.IsNullOrEmpty(para.Font.FontFamily)
                            ? para.Font.FontFamily
                            : richTextEntity.Value.Font?.FontFamily;
                    if (string.Equals(runFamily, fontFamily, StringComparison.OrdinalIgnoreCase))
                    {
                        foreach (char c in run.Text)
                        {
                            usedChars.Add(c);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets all font families used in a rich text entity
        /// </summary>
        private static HashSet<string> GetFontFamiliesFromRichText(RichTextEntity richTextEntity)
        {
            // This set is case-sensitive, so names that differ only in case appear twice here. The
            // template set that receives them is case-insensitive.
            var fontFamilies = new HashSet<string>();

            // Check Value is not null
            if (richTextEntity.Value == null)
            {
                return fontFamilies;
            }

            // Check default font - both that Font is not null AND FontFamily is not empty
            if (richTextEntity.Value.Font != null && !string.IsNullOrEmpty(richTextEntity.Value.Font.FontFamily))
            {
                fontFamilies.Add(richTextEntity.Value.Font.FontFamily);
            }

            // Check fonts in runs and paragraphs
            foreach (var paragraph in richTextEntity.Value.Paragraphs)
            {
                // Check paragraph font
                if (paragraph.Font != null && !string.IsNullOrEmpty(paragraph.Font.FontFamily))
                {
                    fontFamilies.Add(paragraph.Font.FontFamily);
                }

                foreach (var run in paragraph.Runs)
                {
                    if (run.Font != null && !string.IsNullOrEmpty(run.Font.FontFamily))
                    {
                        fontFamilies.Add(run.Font.FontFamily);
                    }
                }
            }

            return fontFamilies;
        }

        /// <summary>
        /// Attempts to find a font file on the system
        /// </summary>
        private static string FindFontFile(string fontFamily)
        {
            try
            {
                string windowsFontsPath = Environment.GetFolderPath(Environment.SpecialFolder.Fonts);

                // Try WPF font resolution first — it reads the system font caches
                // and returns the exact file WPF would use (handles all naming styles)
                string wpfFontPath = FindFontUsingWpf(fontFamily, windowsFontsPath);
                if (!string.IsNullOrEmpty(wpfFontPath))
                    return wpfFontPath;

                // Get font extensions to check
                string[] extensions = { ".ttf", ".otf", ".ttc" };

                // Try filesystem search: exact name, no spaces, dashed, with "-Regular" suffix
                string[] nameVariants = new[]
                {
                    fontFamily,
                    fontFamily.Replace(" ", ""),
                    fontFamily.Replace(" ", "-"),
                    fontFamily + "Regular",
                    fontFamily + "-Regular"
                };

                foreach (string variant in nameVariants)
                {
                    foreach (string ext in extensions)
                    {
                        string exactPath = Path.Combine(windowsFontsPath, variant + ext);
                        if (File.Exists(exactPath))
                            return exactPath;
                    }
                }

                // Fallback: check Windows registry for font files by family name
                string registryKey = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Fonts";
                using (var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(registryKey))
                {
                    if (key != null)
                    {
                        foreach (string valueName in key.GetValueNames())
                        {
                            // The first value name that contains the family name anywhere,
                            // ignoring case, is used. The order follows GetValueNames.
                            if (valueName.IndexOf(fontFamily, StringComparison.OrdinalIgnoreCase) >= 0)
                            {
                                string relativePath = key.GetValue(valueName) as string;
                                if (!string.IsNullOrEmpty(relativePath))
                                {
                                    // Registry paths can be relative to Fonts folder or absolute
                                    if (Path.IsPathRooted(relativePath))
                                        return relativePath;
                                    // A relative registry value is taken as relative to the system
                                    // Fonts folder.
                                    return Path.Combine(windowsFontsPath, relativePath);
                                }
                            }
                        }
                    }
                }

                return null;
            }
            catch (Exception)
            {
                // Silent exception handling
                return null;
            }
        }

        /// <summary>
        /// Uses WPF font resolution to find the actual font file on disk.
        /// WPF reads the system font cache which is far more reliable than
        /// guessing filenames — it handles all naming conventions (GillSans.ttf,
        /// GillSans-Regular.ttf, Gill_Sans.ttf, etc.).
        /// </summary>
        private static string FindFontUsingWpf(string fontFamily, string windowsFontsPath)
        {
            try
            {
                var typeface = new Typeface(
                    new FontFamily(fontFamily),
                    FontStyles.Normal,
                    FontWeights.Normal,
                    FontStretches.Normal);

                // Only file-based fonts are accepted. A font resolved from a non-file URI returns
                // null, so the filesystem search is tried next.
                if (typeface.TryGetGlyphTypeface(out var glyphTypeface) &&
                    glyphTypeface.FontUri != null &&
                    glyphTypeface.FontUri.IsFile)
                {
                    // OriginalString keeps the URI form, which is why both file readers strip a
                    // file: prefix.
                    return glyphTypeface.FontUri.OriginalString;
                }
            }
            catch (Exception)
            {
                // WPF font resolution not available — fall through to filesystem search
            }

            return null;
        }

        /// <summary>
        /// Logs an informational message using the application's logger
        /// </summary>
        private static void LogInfo(string message, params object[] args)
        {
            // Without arguments the message is logged as is, so braces in it are not read as
            // format items.
            string formattedMessage = args != null && args.Length > 0
                ? string.Format(message, args)
                : message;

            PrintEngine.Logging.ProxyLogger.Instance.Info(formattedMessage);
        }

        #endregion
    }
}
