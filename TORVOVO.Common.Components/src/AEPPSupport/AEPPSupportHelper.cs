/*
 * Decides whether a label design can be printed through a printer's built-in engine or stored on
 * the printer as a VELMENIX file, and reports which entities, symbologies and fonts stand in the
 * way. A static list of feature sets, one per engine version, is loaded lazily from a JSON file
 * under the application directory and sorted by version. GetSupportedVersionFeatures maps a
 * printer's reported engine version onto one entry of that list. Version and font strings come
 * from the printer's bidirectional info or, for print-to-file printers, from a per-printer cache
 * with built-in defaults. CanItSendVELMENIXFileToThePrinter first checks the application and
 * printer, then either collects store errors or runs the entity and font checks, and shows a
 * dialog when the design is refused.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using Ionic.Zip;
using log4net;
using TORVOVO.CommonData;
using TORVOVO.Core;
using TORVOVO.Core.Application;
using TORVOVO.Core.Application.Events;
using TORVOVO.Core.Application.Events.Data;
using TORVOVO.Presentation;
using TORVOVO.Common.Components.DataAdapters;
using TORVOVO.Common.Components.Extensions;
using TORVOVO.Common.Components.FontEmbedding;
using TORVOVO.Common.Components.Messages;
using TORVOVO.Common.Components.Properties;
using TORVOVO.Common.Components.TransferStatus;
using PrintEngine.PrinterServices;
using PrintEngine.PrinterServices.PICL;
using PrintEngine.UDF;
using PrintEngine.UDF.Databinding;
using PrintEngine.UDF.ValueProviders;
using PrintersDiscovery;
using static TORVOVO.Common.Components.Properties.Resources;
using static PrintEngine.PrinterSpecificInfo.PrinterSpecificInfoDataBase;

namespace TORVOVO.Common.Components.AEPPSupport;

/// <summary>
/// All members are static; the only mutable state is the feature-version list, which is filled on
/// first use and then read by every check without locking.
/// </summary>
public class AEPPSupportHelper
{
    /// <summary>
    /// Resolved against the application directory in GetAeppFeaturesFromJsonFile; when the file is
    /// absent the feature list stays empty and every later version lookup throws.
    /// </summary>
    private const string PE_VERSION_FEATURES_JSON = @"AEPPSupport\printengine_version_features.json";
    /// <summary>
    /// Used when the cache holds no version for a printer; with a single dot it passes
    /// UpdatePEVersion unchanged and parses to 1.0.
    /// </summary>
    private const string PE_MINIMUM_VERSION = "1.0";
    /// <summary>
    /// Kept comma-separated with no spaces, because callers split on ',' without trimming and
    /// compare family names exactly; a list written as 'Arial, Tahoma' would yield ' Tahoma', which
    /// matches no font.
    /// </summary>
    private const string PE_SUPPORTED_FONTS_V1 = "Arial,Courier New,MS Gothic,Malgun Gothic,MingLiU,SimSun,Tahoma,Times New Roman,Trebuchet MS,Verdana";
    /// <summary>
    /// Applications allowed to store files on printers that report that capability;
    /// IsApplicationEligibleForPrintAsVELMENIX consults the set only when the printer can store
    /// files.
    /// </summary>
    private static readonly HashSet<string> AppsThatSupportVELMENIXFileStoring = new()
    {
        ApplicationConstants.CUSTOM_LITE_APP_NAME,
        ApplicationConstants.CUSTOM_PRO_APP_NAME,
        ApplicationConstants.TEXTLABELS,
        ApplicationConstants.PRINTSTATION
    };

    /// <summary>
    /// Feature sets in ascending engine-version order, null until InitializeFeatureVersions runs;
    /// GetSupportedVersionFeatures reads it directly, so it must be filled before that method is
    /// called.
    /// </summary>
    private static List<AEPPPrintEngineFeatureVersion> _aeppFeatureVersions;

    public static string DefaultPrintEngineVersion => PE_MINIMUM_VERSION;

    public static string DefaultSupportedFonts => PE_SUPPORTED_FONTS_V1;

    /// <summary>
    /// Lists the entities on one label of every region that the engine version cannot render for
    /// the given driver; a region with labelIndex or fewer labels contributes nothing. The
    /// driver-model flags decide which of the symbology, type-name and font checks run. The list
    /// can hold the same entity twice, for example a barcode whose symbology is unsupported and
    /// whose visible text also uses an unlisted font.
    /// </summary>
    internal static IList<EntityBase> GetUnsupportedEntities(Design design, int labelIndex, string currentPEVersion, string peSupportedFonts, string driverName)
    {
        var result = new List<EntityBase>();

        // Loads the feature list on first use, since the lookup below reads it directly.
        if (_aeppFeatureVersions == null)
        {
            InitializeFeatureVersions();
        }

        // The version is first cut to one dot, so '2.1.7' is looked up as 2.1; an empty or
        // unparsable version, or an empty feature list, throws here.
        var supportedFeatures = GetSupportedVersionFeatures(currentPEVersion);

        // Each flag is derived from the driver name alone; together the five flags pick which
        // checks below run.
        bool isBradyi7500Printer = PrintEngine.Printing.Common.IsBradyi7500Printer(driverName);
        bool isBradyi4311Printer = PrintEngine.Printing.Common.IsBradyi4311Printer(driverName);
        bool isSyranexM811JPrinter = PrintEngine.Printing.Common.IsSyranexM811JPrinter(driverName);
        bool isBradyi3311 = PrintEngine.Printing.Common.IsBradyi3311Printer(driverName);
        bool isBradyi5311Printer = PrintEngine.Printing.Common.IsBradyi5311Printer(driverName);

        if (supportedFeatures != null)
        {
            foreach (var region in design.Regions)
            {
                if (labelIndex < region.LabelContents.Count)
                {
                    var labelContent = region.LabelContents.ElementAt(labelIndex);

                    IEnumerable<BarcodeEntity> barcodes;
                    var groupEntities = labelContent.LabelEntities.OfType<GroupEntity>();
                    // For these five models only the MAXICODE_MODE_2_AND_3 symbology is reported,
                    // both at top level and inside groups, whatever the version's symbology list
                    // says. Any other driver gets every top-level barcode whose type is missing
                    // from SupportedSymbologies; barcodes inside groups are not examined in that
                    // branch.
                    if (isBradyi7500Printer || isBradyi4311Printer || isBradyi3311 || isSyranexM811JPrinter || isBradyi5311Printer)
                    {
                        barcodes = labelContent.LabelEntities.OfType<BarcodeEntity>().Where(b => b.BarcodeType == BarcodeType.MAXICODE_MODE_2_AND_3);

                        foreach (var groupEntity in groupEntities)
                        {
                            // Concat is deferred, so the chain is only walked when AddRange
                            // enumerates it below.
                            barcodes = barcodes.Concat(groupEntity.EntityList.OfType<BarcodeEntity>().Where(b => b.BarcodeType == BarcodeType.MAXICODE_MODE_2_AND_3));
                        }
                    }
                    else
                    {
                        barcodes = labelContent.LabelEntities.OfType<BarcodeEntity>().Where(b => supportedFeatures.SupportedSymbologies.Contains(b.BarcodeType) == false);
                    }

                    result.AddRange(barcodes);
                    // Skipped when any of these four model flags is set; the fifth flag tested in
                    // the barcode condition is not part of it, so that model still gets the
                    // type-name check.
                    if (!isBradyi7500Printer
                        && !isBradyi4311Printer
                        && !isBradyi3311
                        && !isBradyi5311Printer)
                    {
                        // Matches the runtime type's simple Name, so a JSON entry must spell the
                        // class name exactly, without namespace.
                        var unsupportedEntities = labelContent.LabelEntities.Where(a => supportedFeatures.UnsupportedEntityNames.Contains(a.GetType().Name));
                        result.AddRange(unsupportedEntities);
                    }

                    // A group is reported as a whole when any entity in its EntityList has an
                    // unsupported type name; the members themselves are not added.
                    foreach (var groupEntity in groupEntities)
                    {
                        if (groupEntity.EntityList.Any(g => supportedFeatures.UnsupportedEntityNames.Contains(g.GetType().Name)) &&
                            !isBradyi7500Printer && !isBradyi4311Printer && !isBradyi3311 && !isBradyi5311Printer)
                        {
                            result.Add(groupEntity);
                        }
                    }

                    // Font checks run for every driver except when the first model flag is set.
                    if (isBradyi7500Printer == false)
                    {
                        // An empty or whitespace font string gives an empty array, so every rich
                        // text with at least one run and every barcode that shows its text is then
                        // reported.
                        string[] peFontNames = !string.IsNullOrWhiteSpace(peSupportedFonts)
                            ? peSupportedFonts.Split(',')
                            : [];
                        var richTextContents = labelContent.LabelEntities.GetNonContainerEntities().OfType<RichTextEntity>();
                        result.AddRange(GetUnsupportedFontEntities(peFontNames, richTextContents));

                        foreach (var groupEntity in groupEntities)
                        {
                            // Distinct removes repeated entries in the group's list, so each is
                            // checked once per group.
                            var richTextElements = groupEntity.EntityList.OfType<RichTextEntity>().Distinct();
                            result.AddRange(GetUnsupportedFontEntities(peFontNames, richTextElements));
                        }

                        // Reassigns barcodes to all top-level barcodes regardless of symbology; a
                        // barcode is reported only if its human-readable text is shown, meaning
                        // neither Off nor Embed_Background, and its font family is not in the
                        // list.
                        barcodes = labelContent.LabelEntities.OfType<BarcodeEntity>();
                        foreach (var barcode in barcodes)
                        {
                            if (!peFontNames.Contains(barcode.Font.FontFamily)
                                && (barcode.HumanReadableLocation != PositionPoint.Off
                                    && barcode.HumanReadableLocation != PositionPoint.Embed_Background))
                            {
                                result.Add(barcode);
                            }
                        }
                    }
                }
            }
        }
        else
        {
            throw new Exception("ErrorReadingJsonfile");
        }

        return result;
    }

    /// <summary>
    /// Lazily yields each rich text with a non-null value whose runs use at least one font family
    /// not in peFontNames. With 'Arial,Verdana' and runs in Arial and Tahoma, Except leaves Tahoma
    /// and the entity is yielded; a rich text with no runs yields nothing. Callers that only call
    /// Any stop at the first hit.
    /// </summary>
    private static IEnumerable<RichTextEntity> GetUnsupportedFontEntities(string[] peFontNames, IEnumerable<RichTextEntity> richTextEntities)
    {
        foreach (var richText in richTextEntities)
        {
            if (richText.Value != null)
            {
                var richTextEntityFonts = richText.Value.Paragraphs.SelectMany(p => p.Runs).Select(r => r.Font.FontFamily).Distinct();
                var notSupportedFonts = richTextEntityFonts.Except(peFontNames);
                if (notSupportedFonts.Any())
                {
                    yield return richText;
                }
            }
        }
    }

    /// <summary>
    /// Gathers, across every label of every region, unsupported symbology and entity type names
    /// plus the unsupported rich-text font families, each as a comma-terminated string for
    /// analytics. Item1 holds the fonts, for example 'Tahoma,', and Item2 the symbology and type
    /// names. Only top-level entities are inspected, and null is returned when no feature entry
    /// comes back. The feature list is read without being loaded here, so a method that loads it
    /// has to have run first.
    /// </summary>
    internal static Tuple<string,string> GetUnsupportedEntitiesForDesignForAnalytics(Design design, string currentPEVersion, string peSupportedFonts)
    {
        var result = new List<EntityBase>();
        var aeppFeatures = GetSupportedVersionFeatures(currentPEVersion);

        if (aeppFeatures == null)
        {
            return null;
        }

        var fonts = String.Empty;
        var unsupportedEntitiesList = String.Empty;

        foreach (var region in design.Regions)
        {
            foreach (var labelContent in region.LabelContents)
            {
                // Each name is appended with a trailing comma, so a non-empty result always ends
                // in ','.
                foreach (var unsupportedSymbology in labelContent.LabelEntities.OfType<BarcodeEntity>().Where(b => aeppFeatures.SupportedSymbologies.Contains(b.BarcodeType) == false).Select(m => m.BarcodeType.ToString()))
                {
                    if (!unsupportedEntitiesList.Contains(unsupportedSymbology))
                    {
                        unsupportedEntitiesList += unsupportedSymbology + ",";
                    }
                }

                var groupEntities = labelContent.LabelEntities.OfType<GroupEntity>();

                foreach (var unsupportedEntity in labelContent.LabelEntities.Where(a => aeppFeatures.UnsupportedEntityNames.Contains(a.GetType().Name)))
                {
                    if (!unsupportedEntitiesList.Contains(unsupportedEntity.GetType().Name))
                    {
                        unsupportedEntitiesList += unsupportedEntity.GetType().Name + ",";
                    }
                }

                foreach (var groupEntity in groupEntities)
                {
                    if (groupEntity.EntityList.Any(g => aeppFeatures.UnsupportedEntityNames.Contains(g.GetType().Name)))
                    {
                        result.Add(groupEntity);
                    }
                }

                // The same array is rebuilt for each label; an empty font string makes every
                // rich-text font count as unsupported.
                string[] peFontNames = !string.IsNullOrWhiteSpace(peSupportedFonts)
                    ? peSupportedFonts.Split(',')
                    : [];

                foreach (var richText in labelContent.LabelEntities.GetNonContainerEntities().OfType<RichTextEntity>())
                {
                    // Rich text with null or empty text is ignored here, whereas
                    // GetUnsupportedFontEntities checks any non-null value.
                    if (richText.Value != null && !string.IsNullOrEmpty(richText.Value.Text))
                    {
                        var richTextEntityFonts = richText.Value.Paragraphs.SelectMany(p => p.Runs.ToList()).Select(run => run.Font.FontFamily).Distinct();
                        foreach (var font in richTextEntityFonts)
                        {
                            if (!peFontNames.Contains(font))
                            {
                                if (!fonts.Contains(font))
                                {
                                    fonts += font + ",";
                                }
                            }
                        }
                    }
                }
            }
        }

        return new Tuple<string, string>(fonts, unsupportedEntitiesList);
    }

    /// <summary>
    /// Returns true only when, in every region, no barcode symbology, entity type or group member
    /// type is unsupported and every font used by rich text or shown barcode text is in
    /// peSupportedFonts. It walks region.LabelEntities rather than per-label contents and returns
    /// false at the first failure. A design with no regions returns true, while an empty or
    /// whitespace font string returns false at the first region.
    /// </summary>
    public static bool AreAllEntitiesAndFontsSupported(Design design, string currentPEVersion, string peSupportedFonts)
    {
        if (_aeppFeatureVersions == null)
        {
            InitializeFeatureVersions();
        }

        var supportedFeatures = GetSupportedVersionFeatures(currentPEVersion);

        if (supportedFeatures == null)
        {
            return false;
        }

        foreach (var region in design.Regions)
        {
            // Distinct is deferred and re-evaluated by each Any call, including the human-readable
            // font check further down.
            var barcodes = region.LabelEntities.OfType<BarcodeEntity>().Distinct();
            if (barcodes.Any())
            {
                if (barcodes.Any(b => supportedFeatures.SupportedSymbologies.Contains(b.BarcodeType) == false))
                {
                    return false;
                }
            }

            // Only top-level types are tested here; members of groups are tested in the block that
            // follows.
            var types = region.LabelEntities.Select(a => a.GetType()).Distinct();
            if (types.Any())
            {
                if (types.Any(e => supportedFeatures.UnsupportedEntityNames.Contains(e.Name)))
                {
                    return false;
                }

                // Group members are tested one level deep; a group nested inside a group is judged
                // by its own type name only.
                if (types.Any(t => t.Name == typeof(GroupEntity).Name))
                {
                    var entities = region.LabelEntities.OfType<GroupEntity>().Distinct()
                        .Select(g => g.EntityList).ToList();

                    foreach (var entityList in entities)
                    {
                        if (entityList.Any(e => supportedFeatures.UnsupportedEntityNames.Contains(e.GetType().Name)))
                        {
                            return false;
                        }
                    }
                }
            }

            // Without a font list the design is refused, so a printer that reports no fonts never
            // passes this check.
            if (!string.IsNullOrWhiteSpace(peSupportedFonts))
            {
                string[] peFontNames = peSupportedFonts.Split(',');

                var richTextEntities = region.LabelEntities.GetNonContainerEntities().OfType<RichTextEntity>().Distinct();
                if (richTextEntities.Any())
                {
                    // Only rich text with non-empty text contributes fonts, and the distinct names
                    // are collected across all such entities before any comparison.
                    var richTextEntityFonts =
                        richTextEntities.Select(t => t.Value)
                            .Where(v => v != null && !string.IsNullOrEmpty(v.Text))
                            .SelectMany(v => v.Paragraphs)
                            .SelectMany(p => p.Runs)
                            .Select(r => r.Font.FontFamily)
                            .Distinct()
                            .ToList();

                    foreach (var fontName in richTextEntityFonts)
                    {
                        if (!peFontNames.Contains(fontName))
                        {
                            return false;
                        }
                    }
                }

                // Any shown barcode text in an unlisted font refuses the design; otherwise the
                // loop moves on to the next region.
                if (!barcodes.Any(b =>
                        b.HumanReadableLocation != PositionPoint.Off &&
                        b.HumanReadableLocation != PositionPoint.Embed_Background &&
                        !peFontNames.Contains(b.Font.FontFamily)))
                {
                    continue;
                }

                return false;
            }
            else
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Decides whether the design may be sent to the selected printer as a VELMENIX file; when it
    /// may not, a dialog may be shown and its CustomResult passed out, and the out value stays 0
    /// when no dialog is shown. Printers that can store files go through the store-error checks;
    /// other printers need a refreshable date-time scheme, engine support and a passing entity and
    /// font check.
    /// </summary>
    public static bool CanItSendVELMENIXFileToThePrinter(PrinterComboBoxModel selectedPrinter, LabelDesignFile labelDesignFile, PrinterServicesWrapper printerServices, CommonUserSettingsManager commonSettings,
        out int unsupportedObjectDialogResult)
    {
        unsupportedObjectDialogResult = 0;
        // Held separately because print-to-file printers swap in the design's saved driver name
        // further down.
        var driverName = selectedPrinter?.DriverName;
        var canPrinterStoreVELMENIXFiles = selectedPrinter != null && PrintEngine.PrinterSpecificInfo.PrinterSpecificInfoDataBase.Instance.CanStoreVELMENIXFiles(selectedPrinter.DriverName);
        // The store capability is passed in so that the application set above is honoured only for
        // printers that can store files.
        if (selectedPrinter == null || string.IsNullOrEmpty(selectedPrinter.DriverName) || IsApplicationEligibleForPrintAsVELMENIX(canPrinterStoreVELMENIXFiles) == false)
        {
            return false;
        }

        if (canPrinterStoreVELMENIXFiles)
        {
            CanSendVELMENIXFileToPrinter(labelDesignFile, printerServices, selectedPrinter, labelDesignFile.PartInfo.IsRfidPart, out var errors);
            // A firmware error is returned before any dialog is shown, since
            // CanSendVELMENIXFileToPrinter stops checking at that point.
            if (errors.Contains(Properties.Resources.StoreErrors_FirmwareVersion))
            {
                return false;
            }

            if (errors.Any())
            {
                // True only for a template on a printer that can access stored templates; the font
                // flag is then set only when the font error is present.
                var shouldUseAdvancedTemplateMessage = ShouldUseAdvancedTemplateWarning(selectedPrinter, labelDesignFile);

                var hasUnsupportedFonts = shouldUseAdvancedTemplateMessage && errors.Contains(Properties.Resources.StoreErrors_Font);

                var dialog = new UnsupportedObjectsDialog(driverName, errors, shouldUseAdvancedTemplateMessage, hasUnsupportedFonts);
                // SetTitle picks the title from the error set, with the size-related errors taking
                // precedence over the double-sided error.
                UserInteractionServiceExtension.GetUiService().Show(dialog, SetTitle(errors));
                unsupportedObjectDialogResult = dialog.CustomResult;
                return false;
            }

            return true;
        }

        // Printers that cannot store files are used here only when the design has a refreshable
        // date-time scheme.
        if (!labelDesignFile.UDFDesign.HasRefreshableDateTimeScheme())
        {
            return false;
        }

        // Engine support for a print-to-file printer is judged by the driver name stored with the
        // design.
        if (selectedPrinter.IsPrintToFilePrinter())
        {
            driverName = labelDesignFile.PrinterDriverName;
        }

        if (!PrintEngine.PrinterSpecificInfo.PrinterSpecificInfoDataBase.Instance.HasPrintEngineSupport(driverName))
        {
            return false;
        }

        // An unknown printer reports no print engine, so the file is not sent and no
        // unsupported-objects dialog is shown; the job takes the normal print path. The printer
        // found here is the one asked for its print engine below.
        var printer = selectedPrinter.IsPrintToFilePrinter() ? null : printerServices.GetPrinterByName(selectedPrinter.PrinterName);
        if (!selectedPrinter.IsPrintToFilePrinter() && printer == null)
        {
            return false;
        }

        // For print-to-file printers this checks against cached or default version and fonts
        // rather than a live query.
        if (AreAllEntitiesAndFontsSupportedByPrintEngine(selectedPrinter, labelDesignFile, printer))
        {
            // After a successful check, print-to-file users are told that the firmware version
            // could not be detected; the returned don't-show choice is stored and saved, so later
            // calls skip the message once it is set.
            if (commonSettings != null && !commonSettings.DoNotShowUpdateFirmwareMessageWhenPrintToVELMENIX && selectedPrinter.IsPrintToFilePrinter())
            {
                var messageService = BWServiceLocator.Current.GetMessageService();
                if (messageService != null)
                {
                    messageService.ShowInformationWithNotShowMeAgainOption(null,
                        Resources.AEPP_CannotDetectFirmwareVersion,
                        Resources.AEPP_LatestFirmwareMessage,
                        out var shouldNotShowPopup);
                    commonSettings.DoNotShowUpdateFirmwareMessageWhenPrintToVELMENIX = shouldNotShowPopup;
                    commonSettings.SaveToStorage();
                }
            }

            return true;
        }
        
        // The entity and font check failed, so a dialog with the default title is shown and its
        // result passed out.
        var title = Resources.UnsupportedObjectsDialog_Title;

        var unsupportedObjectsDialog = new UnsupportedObjectsDialog();
        UserInteractionServiceExtension.GetUiService().Show(unsupportedObjectsDialog, title);
        unsupportedObjectDialogResult = unsupportedObjectsDialog.CustomResult;

        return false;
    }

    /// <summary>
    /// Fills each missing or whitespace cached value with its default, so callers always get a
    /// non-empty version and font list, for example '1.0' and the built-in list for a printer never
    /// cached.
    /// </summary>
    public static void GetCachedSupportedVersionAndFonts(string printerName, out string peVersion, out string peSupportedFonts)
    {
        ManualDeviceWatcher.GetCachedPrinterEngineVersionAndSupportedFonts(printerName, out peVersion, out peSupportedFonts);

        if (string.IsNullOrWhiteSpace(peVersion))
        {
            peVersion = DefaultPrintEngineVersion;
        }

        if (string.IsNullOrWhiteSpace(peSupportedFonts))
        {
            peSupportedFonts = DefaultSupportedFonts;
        }
    }

    /// <summary>
    /// Stores the printer's reported engine version and font list under its name for
    /// GetCachedSupportedVersionAndFonts; it returns without caching when the printer, either name,
    /// engine support, the printer lookup or the engine info is missing.
    /// </summary>
    public static void CacheAeppPrintEngineVersionAndSupportedFonts(PrinterComboBoxModel selectedPrinter, PrinterServicesWrapper printerServices)
    {
        if (selectedPrinter == null ||
            selectedPrinter.PrinterName == null ||
            selectedPrinter.DriverName == null)
        {
            return;
        }

        if (!PrintEngine.PrinterSpecificInfo.PrinterSpecificInfoDataBase.Instance.HasPrintEngineSupport(selectedPrinter.DriverName))
        {
            return;
        }

        var printer = printerServices.GetPrinterByName(selectedPrinter.PrinterName);
        if (printer is null)
        {
            return;
        }

        if (printer.BidirectionalInfo is not IAeppPrintEngineInfo printerInfo)
        {
            return;
        }

        // Caching failures are logged at debug level and swallowed, so the caller never sees a
        // caching exception.
        try
        {
            ManualDeviceWatcher.CachePrinterEngineVersionAndSupportedFonts(printer.Name, printerInfo.PrintEngineVersion, printerInfo.PrintEngineSupportedFonts);
        }
        catch (Exception ex)
        {
            PrintEngine.Logging.ProxyLogger.Instance.Debug("Cannot CacheLastUsedPrintEnginVersionAndSupportedFonts " + selectedPrinter.PrinterName, ex);
        }
    }

    /// <summary>
    /// Returns true when the firmware is below the driver's minimum for storing files or cannot be
    /// read; '2.3.1-beta' sanitizes to 2.3.1 and is compared with the minimum, while an empty
    /// version gives 0.0.0 and returns true. A printer reporting RFID encoding support skips the
    /// version test, and the answer is then whether the part is an RFID part.
    /// </summary>
    public static bool DoesNotMeetMinFWVersionToStoreAsVELMENIX(PrinterServicesWrapper printerServices, PrinterComboBoxModel selectedPrinter, bool isRfidPart)
    {
        // 0.0.0 stands for an unknown version, and any failure below leaves it in place.
        var printerFWVersion = new Version(0, 0, 0);
        try
        {
            var printerInfo = printerServices.GetPrinterByName(selectedPrinter.PrinterName);
            if (printerInfo?.BidirectionalInfo?.EncodeRfidDataSupported == true)
            {
                return isRfidPart;
            }

            printerFWVersion = GetSanitizedVersion(printerInfo?.BidirectionalInfo?.FirmwareVersion);
        }
        catch
        {
            PrintEngine.Logging.ProxyLogger.Instance.Warn("Could not retrieve valid printer FW Version.");
        }

        if (printerFWVersion == new Version(0, 0, 0))
        {
            return true;
        }

        var minPrinterFWVersionToStoreFile = GetSanitizedVersion(PrintEngine.PrinterSpecificInfo.PrinterSpecificInfoDataBase.Instance.MinimumVersionToStoreAsVELMENIX(selectedPrinter.DriverName));
        return printerFWVersion < minPrinterFWVersionToStoreFile;
    }
    
    /// <summary>
    /// Asks the printer database whether the driver can store counters at the reported firmware
    /// version, passed as text such as '0.0.0' when unknown; a null printer or name, or any
    /// exception, gives false.
    /// </summary>
    public static bool PrinterCanStoreCounter(PrinterServicesWrapper printerServices, PrinterComboBoxModel selectedPrinter)
    {
        try
        {
            if (selectedPrinter == null || selectedPrinter.PrinterName == null) return false;
            var printerFWVersion = GetSanitizedVersion(printerServices?.GetPrinterByName(selectedPrinter.PrinterName)?.BidirectionalInfo?.FirmwareVersion);
            return PrintEngine.PrinterSpecificInfo.PrinterSpecificInfoDataBase.Instance.CanStoreCounter(selectedPrinter.DriverName, printerFWVersion.ToString());
        }
        catch
        {
            return false;
        }
    }
    
    public static Version GetSanitizedVersion(string rawVersion)
    {
        if (string.IsNullOrWhiteSpace(rawVersion))
        {
            return new Version(0, 0, 0);
        }

        var match = Regex.Match(rawVersion, @"^\d+(\.\d+){0,3}");
        if (!match.Success)
        {
            return new Version(0, 0, 0);
        }

        return Version.TryParse(match.Value, out Version fwVersion)
            ? fwVersion
            : new Version(0, 0, 0);
    }

    /// <summary>
    /// With no application instance the answer is false. An id in
    /// AppsThatSupportVELMENIXFileStoring passes only for a printer that can store files, while
    /// CUSTOM_PRO_APP_NAME, TEXTLABELS and PRINTSTATION pass for any printer, so
    /// CUSTOM_LITE_APP_NAME qualifies only through the first test.
    /// </summary>
    private static bool IsApplicationEligibleForPrintAsVELMENIX(bool canPrinterStoreVELMENIXFiles)
    {
        var app = BWServiceLocator.Current.GetInstance<ApplicationBase>();
        if (app != null)
        {
            if (canPrinterStoreVELMENIXFiles && AppsThatSupportVELMENIXFileStoring.Contains(app.Id))
            {
                return true;
            }

            if (app.Id == ApplicationConstants.CUSTOM_PRO_APP_NAME ||
                app.Id == ApplicationConstants.TEXTLABELS ||
                app.Id == ApplicationConstants.PRINTSTATION)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Picks the version and fonts to check against, cached values with defaults for print-to-file
    /// printers and live bidirectional info otherwise, then defers to
    /// AreAllEntitiesAndFontsSupported. A found printer whose info carries no engine data makes it
    /// throw.
    /// </summary>
    private static bool AreAllEntitiesAndFontsSupportedByPrintEngine(PrinterComboBoxModel selectedPrinter, LabelDesignFile labelDesignFile,
        IPrinter printer)
    {
        if (selectedPrinter == null || selectedPrinter.PrinterName == null)
        {
            return false;
        }

        string currentPEVersion = string.Empty;
        string peSupportedFonts = string.Empty;
        var PEVersionCached = string.Empty;
        var fontsCached = string.Empty;

        if (selectedPrinter.IsPrintToFilePrinter())
        {
            GetCachedSupportedVersionAndFonts(selectedPrinter.PrinterName, out PEVersionCached, out fontsCached);
            currentPEVersion = PEVersionCached;
            peSupportedFonts = fontsCached;
        }
        else
        {
            // The caller has already turned away a printer that is not found.
            if (printer != null)
            {
                if (printer.BidirectionalInfo is IAeppPrintEngineInfo printerInfo)
                {
                    currentPEVersion = printerInfo.PrintEngineVersion;
                    peSupportedFonts = printerInfo.PrintEngineSupportedFonts;
                }
                else
                {
                    throw new Exception("ErrorGettingBidiInformation");
                }
            }
        }

        return AreAllEntitiesAndFontsSupported(labelDesignFile.UDFDesign, currentPEVersion, peSupportedFonts);
    }
    /// <summary>
    /// Reduces a version to at most one dot so it can be parsed as a double: '5' and '1.2' are
    /// returned as they are, '1.2.3' is cut at the second dot to '1.2', and a null or empty value
    /// throws.
    /// </summary>
    private static string UpdatePEVersion(string currentPEVersion)
    {
        if (!string.IsNullOrEmpty(currentPEVersion))
        {
            var occurences = currentPEVersion.Count(x => x == '.');
            if (occurences <= 1)
            {
                return currentPEVersion;
            }
        }
        if (!string.IsNullOrEmpty(currentPEVersion))
        {
            var occurences = currentPEVersion.Count(x => x == '.');
            if (occurences > 1)
            {
                try
                {
                    // Searching from just past the first dot finds the second one; for '10.4.1'
                    // that is index 4, giving '10.4'.
                    var firstPart = currentPEVersion.IndexOf('.', currentPEVersion.IndexOf('.') + 1);
                    return currentPEVersion.Substring(0, firstPart);
                }
                catch (ArgumentOutOfRangeException)
                {
                    return currentPEVersion.Substring(0, 3);
                }
            }
        }
        throw new Exception($"In GetSupportedVersionFeatures() current print engine version is not valid, version: {currentPEVersion}");
    }

    /// <summary>
    /// Resolves a version string to an entry of the sorted list. An exact numeric match wins;
    /// otherwise the first entry at or above the version is chosen, so with entries 1.0, 2.0, 3.0 a
    /// version of 1.5 gets 2.0 and 0.5 gets 1.0. Because versions compare as doubles, '1.2' and
    /// '1.20' find the same entry.
    /// </summary>
    private static AEPPPrintEngineFeatureVersion GetSupportedVersionFeatures(string currentPEVersion)
    {
        currentPEVersion = UpdatePEVersion(currentPEVersion);
        if (double.TryParse(currentPEVersion, NumberStyles.Any, CultureInfo.InvariantCulture, out var peVersion))
        {
            // Exact equality on doubles holds here because both sides come from parsing decimal
            // text with the invariant culture.
            var versionResult = _aeppFeatureVersions.Where(a => a.AeppPrintEngineVersion == peVersion);
            if (versionResult.Any())
            {
                return versionResult.First();
            }

            var listCount = _aeppFeatureVersions.Count;

            // With a single entry the loop body never runs and that entry is returned for any
            // version.
            if (listCount > 0)
            {
                var predecessor = _aeppFeatureVersions[0];
                // The loop walks every entry, so a version above every entry resolves to the last
                // entry; with entries 1.0, 2.0, 3.0, a version of 3.5 gets 3.0's features.
                for (int i = 1; i < listCount; i++)
                {
                    if (peVersion <= predecessor.AeppPrintEngineVersion)
                    {
                        return predecessor;
                    }

                    predecessor = _aeppFeatureVersions[i];
                }

                /*
                 getting here means one of two things:
                 1. no features available for the current version being tested
                 2. the version being tested is greater than the max version specified in the version features collection
                */
                return predecessor;
            }

            throw new Exception(
                "In GetSupportedVersionFeatures() print engine feature version list count is equal to zero, list must contain items");
        }

        throw new Exception(
            $"In GetSupportedVersionFeatures() current print engine version cannot parse into a double datatype, version: {currentPEVersion}");
    }

    /// <summary>
    /// Reads the JSON under the application directory, or relative to the working directory when no
    /// application instance is registered, and returns its version list; a missing file gives an
    /// empty list.
    /// </summary>
    private static List<AEPPPrintEngineFeatures> GetAeppFeaturesFromJsonFile()
    {
        var app = BWServiceLocator.Current.GetInstance<ApplicationBase>();
        var fileLocation = Path.Combine(app?.ApplicationDir ?? "", PE_VERSION_FEATURES_JSON);
        var versionFeatures = new List<AEPPPrintEngineFeatures>();

        if (File.Exists(fileLocation))
        {
            var json = File.ReadAllText(fileLocation);
            using var ms = new MemoryStream(Encoding.UTF8.GetBytes(json));
            // The known types let DataContractJsonSerializer build the nested feature list inside
            // AEPPPrintEngineVersionsInfo.
            var ser = new DataContractJsonSerializer(typeof(AEPPPrintEngineVersionsInfo), new List<Type> { typeof(List<AEPPPrintEngineFeatures>), typeof(AEPPPrintEngineFeatures) });
            if (ser.ReadObject(ms) is AEPPPrintEngineVersionsInfo versionsInfo)
            {
                versionFeatures = versionsInfo.AEPPPrintEngineVersions;
            }
        }

        return versionFeatures;
    }

    /// <summary>
    /// Fills the shared feature list from the JSON file, skipping entries whose version text does
    /// not parse as a number. The field is set to a new list before reading, so once this has run,
    /// even unsuccessfully, the callers' null checks see a list and do not load again; a failure is
    /// logged and rethrown as a generic exception.
    /// </summary>
    private static void InitializeFeatureVersions()
    {
        _aeppFeatureVersions = new List<AEPPPrintEngineFeatureVersion>();
        try
        {
            var jsonFeatures = GetAeppFeaturesFromJsonFile();

            foreach (var f in jsonFeatures)
            {
                double versionValue = 0;

                // Invariant culture keeps '1.5' meaning one and a half regardless of the user's
                // locale.
                if (double.TryParse(f.aeppPrintEngineVersion, NumberStyles.Any, CultureInfo.InvariantCulture,
                        out versionValue))
                {
                    var featureVersion = new AEPPPrintEngineFeatureVersion
                    {
                        AeppPrintEngineVersion = versionValue,
                        UnsupportedEntityNames = GetUnsupportedEntityNames(f),
                        UnsupportedSVGFiles = GetUnsupportedSVGFiles(f),
                        SupportedSymbologies = GetSupportedSymbologies(f)
                    };

                    _aeppFeatureVersions.Add(featureVersion);
                }
            }

            // Ascending order is required, since the fallback search in
            // GetSupportedVersionFeatures assumes increasing versions.
            _aeppFeatureVersions = _aeppFeatureVersions.OrderBy(i => i.AeppPrintEngineVersion).ToList();
        }
        catch (Exception e)
        {
            var log = BWServiceLocator.Current.GetLogger<AEPPSupportHelper>();
            log?.Debug("InitializeFeatureVersions failed.", e);
            throw new Exception("ErrorReadingJsonfile");
        }
    }

    /// <summary>
    /// Converts JSON symbology names to BarcodeType values; names that do not parse are dropped,
    /// and this Enum.TryParse overload is case-sensitive, so the JSON must match the member names'
    /// case.
    /// </summary>
    private static List<BarcodeType> GetSupportedSymbologies(AEPPPrintEngineFeatures features)
    {
        var symbologies = new List<BarcodeType>();

        if (features != null && features.supportedSymbologies != null)
        {
            foreach (var symbology in features.supportedSymbologies)
            {
                if (Enum.TryParse(symbology, out BarcodeType barcodeType))
                {
                    symbologies.Add(barcodeType);
                }
            }
        }

        return symbologies;
    }

    /// <summary>
    /// Copies the array so a missing JSON field becomes an empty list rather than null.
    /// </summary>
    private static List<string> GetUnsupportedSVGFiles(AEPPPrintEngineFeatures features)
    {
        var names = new List<string>();
        if (features != null && features.unsupportedSVGFiles != null)
        {
            names.AddRange(features.unsupportedSVGFiles);
        }

        return names;
    }

    /// <summary>
    /// The JSON missingEntities field becomes UnsupportedEntityNames; a missing array yields an
    /// empty list, so no entity type is blocked.
    /// </summary>
    private static List<string> GetUnsupportedEntityNames(AEPPPrintEngineFeatures definedFeatures)
    {
        var missingEntities = new List<string>();
        if (definedFeatures != null && definedFeatures.missingEntities != null)
        {
            missingEntities.AddRange(definedFeatures.missingEntities);
        }

        return missingEntities;
    }

    internal static bool IsBarcodeSupported(BarcodeType barcodeType, string printEngineVersion)
    {
        var supportedFeature = GetSupportedVersionFeatures(printEngineVersion);
        return supportedFeature != null && (supportedFeature.SupportedSymbologies.Contains(barcodeType) == false);
    }

    /// <summary>
    /// Collects every reason the design cannot be stored into errors, adding one entry per failed
    /// rule and carrying on, so the dialog can list them all. The no-connection error is added when
    /// no feature entry was found, yet the later checks still run.
    /// </summary>
    private static void CanSendVELMENIXFileToPrinter(LabelDesignFile labelDesignFile, PrinterServicesWrapper printerServices, PrinterComboBoxModel selectedPrinter, bool isRfidPart,
        out HashSet<string> errors)
    {
        errors = new HashSet<string>();

        if (_aeppFeatureVersions == null)
        {
            InitializeFeatureVersions();
        }

        // Throws when the printer is known but reports no print engine info; an unknown printer
        // yields an empty version, which leaves no supported features.
        var currentPEVersion = GetPEVersionAndFonts(printerServices, selectedPrinter, out var peSupportedFonts);
        var supportedFeatures = string.IsNullOrEmpty(currentPEVersion) ? null : GetSupportedVersionFeatures(currentPEVersion);
        // Read once here for the template checks at the end.
        var canPrinterStoreTemplates = PrintEngine.PrinterSpecificInfo.PrinterSpecificInfoDataBase.Instance.CanAccessStoredTemplate(selectedPrinter.DriverName);

        if (supportedFeatures == null)
        {
            errors.Add(Properties.Resources.StoreErrors_NoConnectionFound);
        }

        if (DoesNotMeetMinFWVersionToStoreAsVELMENIX(printerServices, selectedPrinter, isRfidPart))
        {
            errors.Add(Properties.Resources.StoreErrors_FirmwareVersion);
            return;
        }

        // The label-count rule reads the first region only; a last printable number above 499 adds
        // the error.
        var lastLabelIndex = labelDesignFile.UDFDesign.Regions[0].LabelContents.LastPrintableLabelNbr;
        if (lastLabelIndex > 499)
        {
            errors.Add(Properties.Resources.StoreErrors_LabelCount);
        }

        // A counter scheme is refused only when the printer cannot store counters at its firmware
        // version.
        var hasCounterScheme = CounterPrintingHelper.IsDesignCountainsACounterScheme(labelDesignFile.UDFDesign, true);
        if (hasCounterScheme && !PrinterCanStoreCounter(printerServices, selectedPrinter))
        {
            errors.Add(Properties.Resources.StoreErrors_Counter);
        }

        // Excel-backed data schemes set to refresh when opened or before printing add the refresh
        // error.
        if (HasImportedDataWithRefresh(labelDesignFile.UDFDesign))
        {
            errors.Add(Properties.Resources.StoreErrors_Refresh);
        }

        // Groups count unless they carry an ImagePath string property key; see HasGroupEntities.
        if (labelDesignFile.UDFDesign.Regions.Any(HasGroupEntities))
        {
            errors.Add(Properties.Resources.StoreErrors_Group);
        }

        if (labelDesignFile.UDFDesign.Regions.Any(HasUnsupportedBarcodes))
        {
            errors.Add(Properties.Resources.StoreErrors_Barcode);
        }
        
        // Embedded fonts are measured only for non-template designs that embed them; a total of
        // 2,000,000 bytes or more adds the size error, which SetTitle turns into the
        // file-too-large title.
        if (labelDesignFile.EmbedTrueTypeFonts
            && !labelDesignFile.IsTemplate
            && FontEmbeddingHelper.GetEmbeddedFontsByteSize(FontEmbeddingHelper.CollectFontsFromDesign(labelDesignFile.UDFDesign,labelDesignFile.SubsetFonts))
            >= 2000000)
        {
            errors.Add(Properties.Resources.StoreErrors_EmbeddedFontsByteSize);
        }

        // The template rules apply only to these three models, and only when the design is a
        // template and the printer can access stored templates.
        if (PrintEngine.Printing.Common.IsBradyi3311Printer(selectedPrinter.DriverName) ||
            PrintEngine.Printing.Common.IsBradyi4311Printer(selectedPrinter.DriverName) ||
            PrintEngine.Printing.Common.IsBradyi5311Printer(selectedPrinter.DriverName))
        {
            // Fonts are checked only when not embedded; HasUnsupportedFonts also reports true when
            // the printer gave no font list.
            if (labelDesignFile.IsTemplate && canPrinterStoreTemplates && !labelDesignFile.EmbedTrueTypeFonts &&
                labelDesignFile.UDFDesign.Regions.Any(region => HasUnsupportedFonts(region, peSupportedFonts)))
            {
                errors.Add(Properties.Resources.StoreErrors_Font);
            }

            if (labelDesignFile.IsTemplate && canPrinterStoreTemplates)
            {
                // Any last printable number above zero adds the template label-count error.
                if (labelDesignFile.UDFDesign.Regions[0].LabelContents.LastPrintableLabelNbr > 0)
                {
                    errors.Add(Properties.Resources.StoreErrors_i4311_TemplateLabelCount);
                }

                if (labelDesignFile.PartInfo.IsDoubleSided)
                {
                    errors.Add(Properties.Resources.StoreErrors_i4311_DoubleSidedPart_Title);
                }

                if (labelDesignFile.UDFDesign.Regions.Any(HasPlaceholderImages))
                {
                    errors.Add(Properties.Resources.StoreErrors_PlaceholderImage);
                }
            }
        }
    }

    /// <summary>
    /// Returns true when the printer gave no font list, or when any rich text or shown barcode
    /// text, at top level or inside a group, uses a font not in the list; it stops at the first
    /// hit.
    /// </summary>
    private static bool HasUnsupportedFonts(Region region, string supportedFonts)
    {
        if (!string.IsNullOrWhiteSpace(supportedFonts))
        {
            var fontNames = supportedFonts.Split(',');
            var richTextEntities = region.LabelEntities.GetNonContainerEntities().OfType<RichTextEntity>().Distinct();
            if (GetUnsupportedFontEntities(fontNames, richTextEntities).Any())
            {
                return true;
            }

            if (region.LabelEntities.OfType<BarcodeEntity>().Distinct()
                .Any(b => b.HumanReadableLocation != PositionPoint.Off &&
                          b.HumanReadableLocation != PositionPoint.Embed_Background &&
                          !fontNames.Contains(b.Font.FontFamily)))
            {
                return true;
            }

            var groupEntities = region.LabelEntities.GetAllEntities().OfType<GroupEntity>();
            foreach (var groupEntity in groupEntities)
            {
                var richTextElements = groupEntity.EntityList.OfType<RichTextEntity>().Distinct();
                if (GetUnsupportedFontEntities(fontNames, richTextElements).Any())
                {
                    return true;
                }

                if (groupEntity.EntityList.OfType<BarcodeEntity>().Distinct()
                    .Any(b => b.HumanReadableLocation != PositionPoint.Off &&
                              b.HumanReadableLocation != PositionPoint.Embed_Background &&
                              !fontNames.Contains(b.Font.FontFamily)))
                {
                    return true;
                }
            }
        }
        else
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Looks through every entity returned by GetAllEntities for an image entity that reports
    /// itself as a placeholder.
    /// </summary>
    private static bool HasPlaceholderImages(Region region)
    {
        return region.LabelEntities.GetAllEntities().Any(x => x is ImageEntity imageEntity && imageEntity.IsPlaceholder());
    }

    /// <summary>
    /// Only schemes whose adapter is one of the two Excel reader adapters are considered, and
    /// either refresh flag is enough.
    /// </summary>
    private static bool HasImportedDataWithRefresh(Design design)
    {
        return design.GetDataSchemes(s => s.DataAdapter is ExcelDataReaderAdapter || s.DataAdapter is AdvancedExcelDataReaderAdapter)
            .Any(dataSchemes => dataSchemes.RefreshDataBeforePrinted || dataSchemes.RefreshDataWhenOpened);
    }

    /// <summary>
    /// Groups carrying an ImagePath string property key are not counted; any other group makes the
    /// region fail the store check.
    /// </summary>
    private static bool HasGroupEntities(Region region)
    {
        return region.LabelEntities.GetAllEntities().OfType<GroupEntity>().Any(g => !g.ContainsStringPropertyKey("ImagePath"));
    }

    /// <summary>
    /// Looks for the MAXICODE_MODE_2_AND_3 symbology among all entities from GetAllEntities and
    /// then in each group's own list.
    /// </summary>
    private static bool HasUnsupportedBarcodes(Region region)
    {
        if (region.LabelEntities.GetAllEntities().Any(x => x is BarcodeEntity barcodeEntity && barcodeEntity.BarcodeType == BarcodeType.MAXICODE_MODE_2_AND_3))
        {
            return true;
        }

        var groupEntities = region.LabelEntities.GetAllEntities().OfType<GroupEntity>();
        foreach (var groupEntity in groupEntities)
        {
            if (groupEntity.EntityList.Any(x => x is BarcodeEntity barcodeEntity && barcodeEntity.BarcodeType == BarcodeType.MAXICODE_MODE_2_AND_3))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// An unknown printer gives an empty version and empty fonts, which the caller turns into the
    /// no-connection error; a known printer without engine info throws.
    /// </summary>
    private static string GetPEVersionAndFonts(PrinterServicesWrapper printerServices, PrinterComboBoxModel selectedPrinter, out string supportedFonts)
    {
        var printer = printerServices.GetPrinterByName(selectedPrinter.PrinterName);
        if (printer != null)
        {
            if (printer.BidirectionalInfo is IAeppPrintEngineInfo printerInfo)
            {
                supportedFonts = printerInfo.PrintEngineSupportedFonts;
                return printerInfo.PrintEngineVersion;
            }
            else
            {
                throw new Exception("ErrorGettingBidiInformation");
            }
        }

        supportedFonts = "";
        return string.Empty;
    }

    /// <summary>
    /// Passes true to the dialog only for a template on a printer that can access stored templates.
    /// </summary>
    private static bool ShouldUseAdvancedTemplateWarning(PrinterComboBoxModel selectedPrinter, LabelDesignFile labelDesignFile)
    {
        if (!labelDesignFile.IsTemplate)
        {
            return false;
        }

        return PrintEngine.PrinterSpecificInfo.PrinterSpecificInfoDataBase.Instance.CanAccessStoredTemplate(selectedPrinter.DriverName);
    }

    /// <summary>
    /// Chooses the title by priority: any of the three size-related errors gives the file-too-large
    /// title, then the double-sided error gives its own title, and otherwise the default; a set
    /// holding both a size error and the double-sided error gets the file-too-large title.
    /// </summary>
    private static string SetTitle(HashSet<string> errors)
    {
        if (errors.Contains(Properties.Resources.StoreErrors_LabelCount) ||
            errors.Contains(Properties.Resources.StoreErrors_i4311_TemplateLabelCount) ||
            errors.Contains(Properties.Resources.StoreErrors_EmbeddedFontsByteSize))
        {
            return Properties.Resources.UnsupportedObjectsDialog_FileTooLarge;
        }
        
        if (errors.Contains(Properties.Resources.StoreErrors_i4311_DoubleSidedPart_Title))
        {
            return Properties.Resources.StoreErrors_i4311_DoubleSidedPart_Title;
        }

        return Properties.Resources.UnsupportedObjectsDialog_Title;
    }
}
