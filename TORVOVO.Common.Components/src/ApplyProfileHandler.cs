using Link360.Common;
using TORVOVO.Common.Components.Properties;
using TORVOVO.Core;
using TORVOVO.Core.Application;
using PrintEngine.Common;
using PrintEngine.Common.Framework.Extensions;
using PrintEngine.Common.Framework.Utilities;
using PrintEngine.LabelEditor;
using PrintEngine.LabelPartsDB;
using PrintEngine.LabelProperties;
using PrintEngine.PrinterSpecificInfo;
using PrintEngine.Printing;
using PrintEngine.Renderers;
using PrintEngine.UDF;
using PrintEngine.UDF.Extensions;
using PrintEngine.UDF.Logic;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Media;

namespace TORVOVO.Common.Components
{
    /// <summary>
    /// This class is responsible for initializing the label contents based on the profile design and coordinating label contents updates
    /// </summary>
    /// <remarks>
    /// This class contains the bulk of the code related to updating label contents when a profile is selected or saved.
    ///
    /// The main methods that should be publicly used are:
    ///     ApplyProfileToLabelDesign: Use this method to coordinate all of the updates to apply the selected profile to the label design
    ///     MapZoneIds: Use this method to define the mappings between the profile design and the label design by zone (which zones should be updated based on which other zones)
    ///     SelectedProfileIsCompatibleWithLabelFile: Use this method to determine if a profile is compatible with a label design and what issues, if any, are encountered.
    ///
    /// Some extra methods are in this file to help with the logic
    ///     ConvertDefaultLabelProperties: This method updates default styling (fonts, etc.) from the profile to the label file.
    ///     SavingProfileIsCompatibleWithLabelFile: This method determines if the label content has changes and if a label needs to be saved as a different name.  Alt formatting detection
    ///         may be made more robust to be similar to SelectedProfileIsCompatibleWithLabelFile
    ///     SelectedProfileIsCompatibleWithLabelFilePartandLineCount: Used when switching printable zones when a profile for a certain part is already loaded.
    ///     LabelsHaveUniqueProperties: Determines if any of the first 10 labels has unique formatting unique from the first label (for example alt line unique).  If sample zone lines unique
    ///         formatting were also present, that could be added to this method too.
    ///
    /// Private helper methods:
    ///     PropertiesAreCompatible: This method is the bulk of the evaluation method to determine if the profile will work on the label.  It also returns user-facing error messages.
    ///         The method ProfileIsGoodFitForLabel determines if there is one or more labels that are too small for the data.
    ///     AnyZoneContainerHasContent is called to determine if a longer text label has matching lines with the profile line count used.  If not, it's not a hard stop, because the
    ///         lines would not be used anyway (because they're empty)
    ///     ProfileLineCountIsSafeForData determines if a profile can't be applied because of differences in line count.  Again, it ignores empty line count.  For example,
    ///         if there are unique lines (like alt lines) and the profile contains them and the label file does not, nothing stops the user from continuing, because those
    ///         lines are not empty.  TORVOVO decided that's OK for now, because the user putting unique lines on labels presumably know what they're doing.
    /// </remarks>
    public class ApplyProfileHandler
    {
        private const string TOPPER_PREFIX_LOWER = "tree";
        private const string ZONE_LABEL = "Zone{0}";
        private const int LABEL_QTY_TO_CHECK_CONTENT = 50;
        private const int LABEL_QTY_TO_CHECK_UNIQUENESS = 10;

        /// <summary>
        /// Applies the that selected profile to the label design
        /// </summary>
        /// <param name="profileDesignFile">The profile design being applied</param>
        /// <param name="labelDesignFile">The label design to have the profile applied</param>
        /// <param name="colors">The colors being used to print the label design</param>
        /// <param name="editorSurface">The current editor surface being looked at by the user</param>
        /// <returns>Whether the label design has been modified by the application of the profile</returns>
        // This method is called from the UDF! Any changes here need to be validated by the people using TORVOVO Gold Labels.
        public static bool ApplyProfileToLabelDesign(ProfileDesignFile profileDesignFile, LabelDesignFile labelDesignFile, IEnumerable<Color> colors, EditorSurface editorSurface)
        {
            bool designChanged = false;

            // Map the label zones to the profile label zones
            List<LabelToProfileZoneMap> zoneMaps = MapZoneIds(profileDesignFile.LabelDesignFile.PartInfo, labelDesignFile.PartInfo);

            // Update document label properties to account for major font family size changes
            ConvertDefaultLabelProperties(profileDesignFile, labelDesignFile, editorSurface, zoneMaps);

            // Set profile association on the label design file
            labelDesignFile.AssociatedProfileId = profileDesignFile.ProfileId;
            // The profile's save time is stored so that later profile saves can be detected
            // against this label.
            labelDesignFile.AssociatedProfileLastSavedDateTime = profileDesignFile.LabelDesignFile.LastSavedDate;

            // Is this an XXY-Cuttable connection part?
            bool isXYCutter = labelDesignFile.PartInfo.IsXYCuttable && PrinterSpecificInfoDataBase.Instance.HasXYCutter(labelDesignFile.PrinterDriverName);

            // Get references to the UD Designs
            Design profileUDFDesign = profileDesignFile.LabelDesignFile.UDFDesign;
            Design labelUDFDesign = labelDesignFile.UDFDesign;

            // Get the alternate color renderer defined by the label design
            IRenderer alternateColorRenderer = null;

            // Define lookup table so specific existing runs have their data copied over to new profile
            Dictionary<Guid, EntityBase> profileCompatibleRuns = new Dictionary<Guid, EntityBase>();

            // This must run before any content is converted, because the conversions below depend
            // on whether profile label properties are overridden.
            LabelContentFactory.CheckIfProfileLabelPropsOverridden();

            // Apply the profile to the label design
            foreach (Region region in labelUDFDesign.Regions)
            {
                // Get the corresponding profile region for the current region
                Region profileRegion = LabelContentFactory.GetProfileRegion(region, profileUDFDesign);
                int maxProfileLabelContent = profileRegion.LabelContents.Count;

                // Convert each label content in the label design
                foreach (LabelContent labelContent in region.LabelContents)
                {
                    // Get the index of the corresponding profile label content
                    int profileLabelContentIndex = LabelContentFactory.FindProfileLabelContentIndex(labelContent.LabelNumber, profileRegion);

                    // Convert the current label content from the label design based on the corresponding label content from the profile design
                    if (LabelContentFactory.ConvertLabelContent(profileRegion.LabelContents.Find(profileLabelContentIndex), labelContent,
                        labelUDFDesign.Regions.IndexOf(region), zoneMaps, alternateColorRenderer, colors, isXYCutter, true, profileCompatibleRuns)
                        && labelContent.LabelNumber < maxProfileLabelContent)
                    {
                        // When a label content converts and its number lies inside the profile's
                        // range, labels 0 through that number are converted again. This repeats
                        // earlier conversions with the same shared run lookup. Reordering it could
                        // change which run data is copied.
                        for (int i = 0; i <= labelContent.LabelNumber; ++i)
                        {
                            LabelContent currentProfileLabelContent = region.LabelContents.Find(i);
                            int currentProfileLabelContentIndex = LabelContentFactory.FindProfileLabelContentIndex(i, profileRegion);
                            LabelContentFactory.ConvertLabelContent(profileRegion.LabelContents.Find(currentProfileLabelContentIndex), currentProfileLabelContent,
                                labelUDFDesign.Regions.IndexOf(region), zoneMaps, alternateColorRenderer, colors, isXYCutter, true, profileCompatibleRuns);
                        }
                        designChanged = true;
                    }
                }
            }

            if (labelDesignFile.PartInfo.ColorType == ColorType.SingleColor && profileDesignFile.LabelDesignFile.PartInfo.ColorType == ColorType.SingleColor)
            {
                // On single color parts, the editor default color is taken from the first
                // non-container entity of the first region. This throws if there is no region or
                // no such entity.
                Color? color = labelUDFDesign.Regions.FirstOrDefault().LabelEntities.GetNonContainerEntities().FirstOrDefault().ForeColor;
                editorSurface.DefaultProperties.LabelEntityProperties.ForeColor = color;
            }

            // Ensure length of label is appropriate
            ReconcileAutoCalcAndSetLengths(profileDesignFile, labelDesignFile, editorSurface);

            return designChanged;
        }

        /// <summary>
        /// Creates mappings that match a label zone with a profile zone
        /// </summary>
        /// <param name="profilePartInfo">The part info of the profile</param>
        /// <param name="labelPartInfo">The part info of the label design file</param>
        /// <returns>A list of zone mappings that match a label zone with a profile zone</returns>
        public static List<LabelToProfileZoneMap> MapZoneIds(LabelPartInfo profilePartInfo, LabelPartInfo labelPartInfo)
        {
            List<LabelToProfileZoneMap> zoneMaps = new List<LabelToProfileZoneMap>();

            // Return an empty list if part infos are null
            if (profilePartInfo == null || labelPartInfo == null)
                return zoneMaps;

            // Return rigid part mappings if need be
            if (labelPartInfo.IsRigid)
                return MapZonesForRigidPart(profilePartInfo, labelPartInfo);

            List<LabelZoneInfo> profilePartZones = profilePartInfo.GetAllPrintableZones().ToList();
            List<LabelZoneInfo> labelPartZones = labelPartInfo.GetAllPrintableZones().ToList();

            // Adjust printable zone counts to handle hybrid labels
            int adjustedProfilePartZones = GetAdjustedPrintableZoneCount(profilePartInfo);
            int adjustedLabelPartZones = GetAdjustedPrintableZoneCount(labelPartInfo);

            // Special case where we want to map each zone to a single zone
            if (labelPartInfo.IsDoubleSided && !profilePartInfo.IsDoubleSided && adjustedProfilePartZones == 2 && adjustedLabelPartZones == 1)
            {
                LabelZoneInfo profileZone1 = profilePartZones.Where(z => z.Name == string.Format(ZONE_LABEL, 1)).FirstOrDefault();
                LabelZoneInfo profileZone2 = profilePartZones.Where(z => z.Name == string.Format(ZONE_LABEL, 2)).FirstOrDefault();
                Guid profileZone1Id = profileZone1 != null ? profileZone1.Id : Guid.Empty;
                Guid profileZone2Id = profileZone2 != null ? profileZone2.Id : Guid.Empty;
                Guid labelZoneId = labelPartZones.FirstOrDefault() != null ? labelPartZones.FirstOrDefault().Id : Guid.Empty;
                zoneMaps.Add(new LabelToProfileZoneMap(0, labelZoneId, profileZone1Id));
                zoneMaps.Add(new LabelToProfileZoneMap(1, labelZoneId, profileZone2Id));
            }
            else
            {
                // Loop through the label design printable zones       
                for (int i = 1; i <= adjustedLabelPartZones; ++i)
                {
                    string zoneName = string.Format(ZONE_LABEL, i);
                    LabelZoneInfo labelZone = null;
                    Guid labelZoneId = Guid.Empty;

                    // Label zones are taken by position while the label has that many zones. Past
                    // that point, the synthetic name "Zone{i}" is used to look for a profile zone
                    // by name.
                    if (labelPartZones.Count >= i)
                    {
                        labelZone = labelPartZones[i - 1];
                        labelZoneId = labelZone.Id;
                        zoneName = labelZone.Name;
                    }

                    // If profile design has 1 printable zone, everything will map to 1 zone
                    if (adjustedProfilePartZones == 1)
                    {
                        Guid profileZoneId = profilePartZones.FirstOrDefault() != null ? profilePartZones.FirstOrDefault().Id : Guid.Empty;
                        zoneMaps.Add(new LabelToProfileZoneMap(0, labelZoneId, profileZoneId));
                        if (labelPartInfo.IsDoubleSided)
                            zoneMaps.Add(new LabelToProfileZoneMap(1, labelZoneId, profileZoneId));
                    }
                    else // profiles have more than 1 printable zone
                    {
                        // Attempt to find a matching profile zone by length
                        LabelZoneInfo profileZone = null;

                        // This checks the label zone count, not the profile count. If the label
                        // has more zones than the profile, indexing here throws before the later
                        // fallbacks are reached.
                        if (labelPartZones.Count >= i)
                            profileZone = profilePartZones[i - 1];
                        else
                            profileZone = profilePartZones.FirstOrDefault(z => z.Name == zoneName);

                        // Matching zone was found
                        if (profileZone != null)
                        {
                            zoneMaps.Add(new LabelToProfileZoneMap(0, labelZoneId, profileZone.Id));
                            if (labelPartInfo.IsDoubleSided)
                                zoneMaps.Add(new LabelToProfileZoneMap(1, labelZoneId, profileZone.Id));
                        }
                        // Can't find profile zone by name but there are at least as many zones in the profile as there are in the current label file
                        else if (adjustedProfilePartZones >= i)
                        {
                            zoneMaps.Add(new LabelToProfileZoneMap(0, labelZoneId, profilePartZones[i - 1].Id));
                            if (labelPartInfo.IsDoubleSided)
                                zoneMaps.Add(new LabelToProfileZoneMap(1, labelZoneId, profilePartZones[i - 1].Id));
                        }
                        // If more printable zones on label file than there are on the profile, and we have no suitable pairing, add a mapping that will simply set the side the same as the profile
                        else
                        {
                            // Guid.Empty as the profile zone means there is no source zone; the
                            // entry keeps the side set the same as the profile.
                            zoneMaps.Add(new LabelToProfileZoneMap(0, labelZoneId, Guid.Empty));
                            if (labelPartInfo.IsDoubleSided)
                                zoneMaps.Add(new LabelToProfileZoneMap(1, labelZoneId, Guid.Empty));
                        }
                    }
                }
            }

            return zoneMaps;
        }

        public static IEnumerable<Color> GetColorsForObjects(LabelDesignFile labelDesignFile, EditorSurface editorSurface)
        {
            List<Color> colorCollection = new List<Color>();
            if (labelDesignFile.PartInfo.ColorType == ColorType.SingleColor)
            {
                // Colors are based on the color on the design rather than on the settings of the profile, so they persist
                Color colorToReturn = editorSurface.DefaultProperties.LabelEntityProperties.ForeColor.HasValue ? editorSurface.DefaultProperties.LabelEntityProperties.ForeColor.Value : Color.FromRgb(0, 0, 0);
                colorCollection.Add(colorToReturn); // Always return a collection               
                return colorCollection;
            }

            if (labelDesignFile.PartInfo.ColorType == ColorType.Ribbon)
            {
                foreach (RibbonColor color in CustomLocatorExtension.GetMetaPartsDatabase(BWServiceLocator.Current).RibbonColors)
                {
                    colorCollection.Add(Color.FromRgb(color.Color.R, color.Color.G, color.Color.B));
                }
                return colorCollection;
            }
            if (labelDesignFile.PartInfo.ColorType == ColorType.MultiColor)
            {
                Guid colorId;
                // A multi-color label without a parsable alternate color id gets black only.
                if (Guid.TryParse(labelDesignFile.AlternateColorId, out colorId))
                {
                    colorCollection = AlternateColorHelper.GetAlternateColorSetById(colorId).GetAllDisplayColors().ToList();
                }
                else
                {
                    colorCollection.Add(Color.FromRgb(0, 0, 0));
                }
                return colorCollection;
            }
            return colorCollection;
        }

        /// <summary>
        /// Determines if the selected profile is compatible with the label design
        /// </summary>
        /// <param name="profileDesignFile">The profile design</param>
        /// <param name="labelDesignFile">The label design</param>
        /// <returns>An eventargs object containing information about compatibility issues</returns>
        public static ProfileEvaluationEventArgs SelectedProfileIsCompatibleWithLabelFile(ProfileDesignFile profileDesignFile, LabelDesignFile labelDesignFile)
        {
            ProfileEvaluationEventArgs returnValueArgs = new ProfileEvaluationEventArgs();
            if (profileDesignFile == null || labelDesignFile == null)
                return returnValueArgs;

            int adjustedProfilePartZones = GetAdjustedPrintableZoneCount(profileDesignFile.LabelDesignFile.PartInfo);

            // A duplicate ends label with a multi-zone profile that is not duplicate ends is
            // blocked, as are incompatible parts. Analytics failures are swallowed so that
            // tracking never blocks the check.
            if ((labelDesignFile.IsDuplicateEnds && adjustedProfilePartZones != 1 && !profileDesignFile.LabelDesignFile.IsDuplicateEnds) || !PartsAreCompatible(profileDesignFile.LabelDesignFile.PartInfo, labelDesignFile.PartInfo))
            {
                returnValueArgs.IssuesFound = true;
                returnValueArgs.IsHardStop = true;
                returnValueArgs.ErrorMessageContents.Add(Resources.Profile_Error_IncompatibleParts);
                try
                {
                    IAnalyticsService analytics = BWServiceLocator.Current.GetAnalyticsService();
                    if (adjustedProfilePartZones > 1)
                    {
                        analytics.TrackEvent("Profiles. Errors in applying profile", "Incompatible number of zones");
                    }
                    else
                    {
                        analytics.TrackEvent("Profiles. Errors in applying profile", "Data loss");
                    }
                }
                catch
                {

                }
                return returnValueArgs;
            }

            bool isHardStop = false;
            List<string> errorMessageStrings = new List<string>();
            List<LabelToProfileZoneMap> zoneMaps = MapZoneIds(profileDesignFile.LabelDesignFile.PartInfo, labelDesignFile.PartInfo);
            // The message list and hard stop flag are passed through unchanged. The analytics
            // event is the same for warnings and hard stops.
            if (!PropertiesAreCompatible(profileDesignFile, labelDesignFile, zoneMaps, out isHardStop, out errorMessageStrings))
            {
                returnValueArgs.IssuesFound = true;
                returnValueArgs.IsHardStop = isHardStop;
                returnValueArgs.ErrorMessageContents.AddRange(errorMessageStrings);
                try
                {
                    BWServiceLocator.Current.GetAnalyticsService().TrackEvent("Profiles. Errors in applying profile", "Profile does not fit label size");
                }
                catch
                {

                }
                return returnValueArgs;
            }

            return returnValueArgs;
        }

        public static ProfileEvaluationEventArgs SelectedProfileIsCompatibleWithLabelFilePartandLineCount(ProfileDesignFile profileDesignFile, LabelDesignFile labelDesignFile, LabelPartInfo newLabelPart)
        {
            ProfileEvaluationEventArgs returnValueArgs = new ProfileEvaluationEventArgs();
            if (profileDesignFile == null || labelDesignFile == null)
            { return returnValueArgs; }

            // Prevent escape from variable line part outside of Label Editor validation - MulDotLine
            int adjustedProfilePartZones = GetAdjustedPrintableZoneCount(profileDesignFile.LabelDesignFile.PartInfo);

            // Changing parts is allowed only under a profile with one printable zone. Any other
            // profile is a hard stop.
            if (adjustedProfilePartZones != 1 || !PartsAreCompatible(profileDesignFile.LabelDesignFile.PartInfo, labelDesignFile.PartInfo))
            {
                returnValueArgs.IssuesFound = true;
                returnValueArgs.IsHardStop = true;
                returnValueArgs.ErrorMessageContents.Add(Resources.Profile_Error_IncompatibleParts);
                return returnValueArgs;
            }

            bool isHardStop = false;
            List<string> errorMessageStrings = new List<string>();
            if (!IsNewPartFitWithLabelFile(labelDesignFile, newLabelPart, out isHardStop, ref errorMessageStrings))
            {
                returnValueArgs.IssuesFound = true;
                returnValueArgs.IsHardStop = isHardStop;
                returnValueArgs.ErrorMessageContents.AddRange(errorMessageStrings);
            }

            return returnValueArgs;
        }


        /// <summary>
        /// Converts the default label properties of the current label design to create label contents that match the selected profile
        /// </summary>
        /// <param name="profileDesignFile">The profile design</param>
        /// <param name="labelDesignFile">The label design</param>
        /// <param name="editorSurface">The editor surface</param>
        /// <param name="zoneMaps">The zone maps generated between the profile design and label design</param>
        public static void ConvertDefaultLabelProperties(ProfileDesignFile profileDesignFile, LabelDesignFile labelDesignFile, EditorSurface editorSurface, List<LabelToProfileZoneMap> zoneMaps)
        {
            // Get important references
            LabelPartInfo labelPart = labelDesignFile.PartInfo;
            DocumentLabelProperties labelDocumentLabelProperties = labelDesignFile.PersistedDocumentLabelProperties;
            DocumentLabelProperties profileDocumentLabelProperties = profileDesignFile.LabelDesignFile.PersistedDocumentLabelProperties;

            //Need to update profile label properties for flags and wraptor printers because the profile didn't have this logic before.
            DocumentZoneProperties profileSourceProperties = profileDocumentLabelProperties.GetZoneProperties();
            // The zone properties are read before the profile properties are updated, so the copy
            // source keeps its pre-update state. Whether they are the same object depends on
            // GetZoneProperties.
            LabelContentFactory.UpdateProfileDocumentLabelProperties(profileDocumentLabelProperties);

            // Don't copy styling if one or the other is null
            if (labelPart == null || profileSourceProperties == null)
            {
                LabelContentFactory.UpdateLabelFileDocumentLabelProperties(labelDocumentLabelProperties);
                return;
            }

            //Check if printer is a wraptor printer.
            bool isWraptor = !String.IsNullOrWhiteSpace(labelDesignFile.PrinterDriverName) && PrintEngine.Printing.Common.IsFlaggingWraptorPrinter(labelDesignFile.PrinterDriverName);
            //Check if the selected part file is a flagging part.
            bool isFlagging = !String.IsNullOrWhiteSpace(labelDesignFile.PartInfo.Name) && PrintEngine.Printing.Common.IsFlagPartByName(labelDesignFile.PartInfo.Name);
            //Is it a chiclet or non chiclet part?
            bool isChiclet = PrintEngine.Printing.Common.IsChicletPart(labelPart);
            //Only copy wire mark properties if not a Wraptor printer, Chiclet or Flag part. False tells CopyProperties method not to apply the update to the wireMark
            bool copyWireMarkProperties = !isWraptor && !isFlagging && !isChiclet;

            // Don't copy styling if label will autofit auto the profile style
            bool copyAutoFitProperties = !labelPart.IsContinuous || !editorSurface.AutoSizeLabel;

            // Do the profiles have mismatched styling?
            //"mismatched styling" means that the profile contains zone data that varies from the default styling, and that zone data needs to be copied appropriately when the profile is applied
            bool profileHasMismatchedStyling = false;
            foreach (DocumentZoneProperties zoneStyle in profileDocumentLabelProperties.ZoneProperties)
            {
                // The comparison is by reference first, so the source entry itself is never
                // counted as a mismatch.
                if (zoneStyle != profileSourceProperties && !zoneStyle.HasEquivalentProperties(profileSourceProperties))
                {
                    profileHasMismatchedStyling = true;
                    break;
                }
            }

            // Convert the label default properties to match the profile defaults
            // If the current label has at least one entry in the sides we're assuming it was set up for use with a profile
            if (labelDocumentLabelProperties.ZoneProperties.Count > 0)
            {
                // First evaluate document zone sides (profile sides should either exist or not exist in a more perfect world.  We can assume (and have to) that everything is OK.
                foreach (DocumentZoneProperties zoneStyling in labelDocumentLabelProperties.ZoneProperties)
                {
                    // Handle mismatched styling before applying, but if all styling matches, just apply the default profile default properties to every zone side.
                    if (profileHasMismatchedStyling)
                    {
                        // A zone entry with no zone id and side index -1 is the part-wide default,
                        // so it takes the profile defaults.
                        if (zoneStyling.ZoneInfoId == null && zoneStyling.SideIndex == -1)
                        {
                            // This will be true if the part in the label file has no color zones and no logo zones
                            zoneStyling.CopyProperties(profileSourceProperties, !editorSurface.IsRotateEnds, copyWireMarkProperties, copyAutoFitProperties);
                        }
                        else
                        {
                            Guid? zoneId = zoneStyling.ZoneInfoId;
                            int sideIndex = zoneStyling.SideIndex;

                            if (zoneId != null)
                            {
                                // Only the side 0 mapping is looked up. Zones with no mapping keep
                                // their current styling.
                                LabelToProfileZoneMap zoneMapping = LabelToProfileZoneMap.FindMapFromLabelZoneIdAndIndex(zoneMaps, zoneId.Value, 0);
                                if (zoneMapping != null)
                                {
                                    DocumentZoneProperties profileZoneStyling = profileDocumentLabelProperties.GetZoneProperties(zoneMapping.ProfileZoneId);
                                    zoneStyling.CopyProperties(profileZoneStyling, !editorSurface.IsRotateEnds, copyWireMarkProperties, copyAutoFitProperties);
                                }
                            }
                            else if (sideIndex > -1)
                            {
                                DocumentZoneProperties profileSideStyling = profileDocumentLabelProperties.GetZoneProperties(null, sideIndex);
                                if (profileSideStyling != null)
                                    zoneStyling.CopyProperties(profileSideStyling, !editorSurface.IsRotateEnds, copyWireMarkProperties, copyAutoFitProperties);
                                else
                                {
                                    LabelPartInfo profilePart = profileDesignFile.LabelDesignFile.PartInfo;
                                    // When the side has no styling of its own, the fallback uses
                                    // the color zone named after the one-based side. For example,
                                    // side index 1 looks up "Zone2".
                                    string zoneName = string.Format(ZONE_LABEL, (sideIndex + 1).ToString());

                                    LabelZoneInfo profileZone = profilePart.Zones.FirstOrDefault(z => z.ZoneType == ZoneType.Color && z.Name == zoneName);
                                    profileSideStyling = profileDocumentLabelProperties.GetZoneProperties(profileZone == null ? (Guid?)null : profileZone.Id);

                                    // Prevent a null reference exception
                                    if (profileSideStyling != null)
                                        zoneStyling.CopyProperties(profileSideStyling, !editorSurface.IsRotateEnds, copyWireMarkProperties, copyAutoFitProperties);
                                }
                            }
                        }
                    }
                    else
                    {
                        zoneStyling.CopyProperties(profileSourceProperties, !editorSurface.IsRotateEnds, copyWireMarkProperties, copyAutoFitProperties);
                    }
                }
            }
            else  // The label file doesn't have any side styling (DocumentZoneProperties) in its DocumentLabelProperties
            {
                // Give the label file some side styling
                DocumentZoneProperties defaultColorZoneProperties = new DocumentZoneProperties();
                // A label with no zone styling gets one default entry from the profile defaults.
                // That copy passes true and always copies rotation, whatever the rotate-ends
                // setting is.
                defaultColorZoneProperties.CopyProperties(profileSourceProperties, true);

                // Add the side styling to the label file
                labelDocumentLabelProperties.ZoneProperties.Add(defaultColorZoneProperties);
            }

            // Create DocumentLabelProperties to represent the defaults for the editor.
            // Copy from the default properties for the editor surface
            DocumentZonePropertiesWrapper newDefaultProperties = editorSurface.DefaultProperties.DocumentZonePropertiesWrapper();

            // Copy the profile to the new document zone properties
            newDefaultProperties.FontFamily = profileSourceProperties.FontFamily;
            newDefaultProperties.FontSize = profileSourceProperties.FontSize;
            newDefaultProperties.FixedLineCount = profileSourceProperties.LineCount;
            newDefaultProperties.VerticalAlignment = profileSourceProperties.VerticalAlignment;

            // Apply editor surface properties to the new document zone properties
            if (!editorSurface.IsRotateEnds)
            {
                newDefaultProperties.Rotation = profileSourceProperties.Rotation;
            }

            if (copyWireMarkProperties)
            {
                newDefaultProperties.IsWireMarked = profileSourceProperties.IsWireMarked;
            }

            if (copyAutoFitProperties)
            {
                newDefaultProperties.IsAutoFit = profileSourceProperties.IsAutoFit;
            }

            // Save the edited label document label properties back to the label design file
            LabelContentFactory.UpdateLabelFileDocumentLabelProperties(labelDocumentLabelProperties);
            // The updated properties are reassigned so that the persisted label properties are
            // written back through the setter.
            labelDesignFile.PersistedDocumentLabelProperties = labelDocumentLabelProperties;
        }

        /// <summary>
        /// Determines if the selected profile is compatible with the label design
        /// </summary>
        /// <param name="profileDesignFile">The profile design</param>
        /// <param name="labelDesignFile">The label design</param>
        /// <param name="errorMessageStrings">Reference to a list of strings that will be modified to contain any issues found</param>
        /// <param name="isShowSaveAsDialog">Reference that is set to whether the user should be asked to rename the document to maintain a profile's formatting without overwriting the original label design properties</param>
        /// <param name="showStandardMessageBox">Reference that defines whether a basic message box can be shown to the user to allow the save operation to proceed</param>
        public static void SavingProfileIsCompatibleWithLabelFile(ProfileDesignFile profileDesignFile, LabelDesignFile labelDesignFile, out List<string> errorMessageStrings, out bool isShowSaveAsDialog, out bool showStandardMessageBox)
        {
            isShowSaveAsDialog = false;
            errorMessageStrings = new List<string>();
            StringBuilder sb = new StringBuilder();
            showStandardMessageBox = false;

            // A true result here means line formatting is unique inside a variable line zone. The
            // user gets a plain warning box and no save-as prompt.
            if (CompatibleLineProperties(profileDesignFile, labelDesignFile))
            {
                errorMessageStrings.Add(Resources.Profiles_UniqueFormatting_Save_Warning);
                isShowSaveAsDialog = false;
                showStandardMessageBox = true;
                try
                {
                    BWServiceLocator.Current.GetAnalyticsService().TrackEvent("Profiles. Errors in applying profile", "Incompatible Line properties");
                }
                catch
                {

                }
            }

            // The zone-count check runs only when the parts differ. Equal counts produce a
            // combined warning and clear both dialog flags, even if the line check above set
            // showStandardMessageBox. Different counts ask for save-as.
            if (profileDesignFile.LabelDesignFile.PartInfo.Id != labelDesignFile.PartInfo.Id)
            {
                int adjustedProfilePartZones = GetAdjustedPrintableZoneCount(profileDesignFile.LabelDesignFile.PartInfo);
                int adjustedLabelPartZones = GetAdjustedPrintableZoneCount(labelDesignFile.PartInfo);

                if (adjustedProfilePartZones == adjustedLabelPartZones)
                {
                    sb.AppendLine(Resources.Profiles_MatchingZones_Save_Warning);
                    sb.AppendLine();
                    sb.Append(Resources.Profiles_UniqueFormatting_Save_Warning_Continuation);
                    errorMessageStrings.Add(sb.ToString());
                    isShowSaveAsDialog = false;
                    showStandardMessageBox = false;
                    try
                    {
                        BWServiceLocator.Current.GetAnalyticsService().TrackEvent("Profiles. Errors in applying profile", "Incompatible number of zones");
                    }
                    catch
                    {

                    }
                }
                else
                {
                    isShowSaveAsDialog = true;
                    showStandardMessageBox = false;
                }
            }
        }

        /// <summary>
        /// Determines if any text entity's properties are unique by comparing them to another text entity's properties
        /// </summary>
        /// <param name="firstTextEntity">The first text entity to evaluate</param>
        /// <param name="secondTextEntity">The second text entity to evaluate</param>
        /// <returns>Whether or not the text entities have matching properties</returns>
        public static bool AreLinePropertiesTheSame(RichTextEntity firstTextEntity, RichTextEntity secondTextEntity)
        {
            // Check Zone Properties
            RichTextProperties firstRichTextProperties = new RichTextProperties();
            firstRichTextProperties.ReadFrom(firstTextEntity);

            RichTextProperties secondRichTextProperties = new RichTextProperties();
            secondRichTextProperties.ReadFrom(secondTextEntity);

            if (!firstRichTextProperties.Equals(secondRichTextProperties))
                return false;

            // Also check first run's font
            UdfFont firstFont = firstTextEntity.Value.Paragraphs.FirstOrDefault().Runs.FirstOrDefault().Font;
            UdfFont secondFont = secondTextEntity.Value.Paragraphs.FirstOrDefault().Runs.FirstOrDefault().Font;

            if (!firstFont.Equals(secondFont))
                return false;

            return true;
        }

        #region Private Methods
        /// <summary>
        /// Reconciles when continuous autocalc labels require the length of the label to dynamically change based on content, and does the opposite
        /// </summary>
        /// <param name="profileDesignFile"></param>
        /// <param name="labelDesignFile"></param>
        /// <param name="editorSurface"></param>
        private static void ReconcileAutoCalcAndSetLengths(ProfileDesignFile profileDesignFile, LabelDesignFile labelDesignFile, EditorSurface editorSurface)
        {
            if (!labelDesignFile.PartInfo.IsContinuous)
                return;

            LabelPartInfo profilePartInfo = profileDesignFile.LabelDesignFile.PartInfo;
            bool profileIsAutoSizeLabel = profileDesignFile.LabelDesignFile.IsAutoSizeLabel;

            // Reconcile autocalc
            if (profilePartInfo.IsContinuous && profileIsAutoSizeLabel && labelDesignFile.PartInfo.OutputOrientation == LabelOutputOrientation.Landscape && !editorSurface.AutoSizeLabel)
            {
                double desiredZoneWidth = 0.25;
                editorSurface.AllowResizeLabelOnAutoSize = true;
                editorSurface.AutoSizeLabel = true;
                editorSurface.DefaultProperties.RichTextProperties.AutoFit = false;

                // Apply autowidth formatting
                foreach (Region region in editorSurface.LabelDesign.Regions)
                {
                    foreach (ZoneContainerEntity zoneContainer in region.LabelEntities.OfType<ZoneContainerEntity>())
                    {
                        zoneContainer.IsFixedSize = false;
                        zoneContainer.Height = editorSurface.PartInfo.Width.PartDimensionInInches();
                        zoneContainer.Width = desiredZoneWidth;
                        zoneContainer.AddRemoveLinesToStackedText(false);
                        zoneContainer.ArrangeTextItems();

                        // Untie content definition lengths from the zone widths
                        foreach (LabelContent content in zoneContainer.Contents)
                        {
                            // The content length is pinned to the container width in dots, so it
                            // no longer follows the part zone width.
                            content.OverrideLabelLength = (int)zoneContainer.Width.InchesToDots();
                        }
                    }

                    // Apply overflow formatting
                    foreach (EntityBase entity in region.LabelEntities.GetNonContainerEntities())
                    {
                        RichTextEntity textEntity = entity as RichTextEntity;
                        if (textEntity != null && !textEntity.Value.IsEmpty)
                        {
                            LineModeHelper.SetRichTextEntityToRenderedLength(textEntity);

                            // A zone grows to its widest rendered line, and its contents' lengths
                            // follow. A zone never shrinks below 0.25 inch.
                            if (textEntity.ParentZoneContainer.Width < textEntity.RenderedWidthInLinemode)
                            {
                                textEntity.ParentZoneContainer.Width = textEntity.RenderedWidthInLinemode;

                                foreach (LabelContent content in textEntity.Contents)
                                {
                                    content.OverrideLabelLength = (int)textEntity.ParentZoneContainer.Width.InchesToDots();
                                }
                            }

                            textEntity.AutoFit = false;
                        }
                        else if (textEntity != null)
                        {
                            // Empty lines fill their zone's width so that they do not set the
                            // size.
                            textEntity.Width = textEntity.ParentZoneContainer.Width;
                            textEntity.AutoFit = false;
                        }
                    }
                }

                editorSurface.RecalculateAutosizePositions();
            }
            // Reconcile non-autocalc with apply to specific length shapes or labels
            else if ((profilePartInfo.IsContinuous && !profileIsAutoSizeLabel) || !profilePartInfo.IsContinuous)
            {
                // Apply autowidth formatting
                if (labelDesignFile.PartInfo.OutputOrientation == LabelOutputOrientation.Landscape)
                {
                    double newLength = profilePartInfo.LabelPageLength;
                    double oldLength = editorSurface.PartInfo.LabelPagePrintableLength;

                    if (newLength > editorSurface.MaxLabelLength)
                        newLength = editorSurface.MaxLabelLength;
                    if (newLength < editorSurface.MinLabelLength)
                        newLength = editorSurface.MinLabelLength;

                    editorSurface.AutoSizeLabel = false;
                    editorSurface.SetPageLength(newLength);
                    editorSurface.PreviousSetLength = oldLength;
                }
            }
        }

        /// <summary>
        /// Determines if two parts are compatible with each other
        /// </summary>
        /// <param name="profilePartInfo">The profile design part info</param>
        /// <param name="labelPartInfo">The label design part info</param>
        /// <returns>Whether the parts are compatible</returns>
        private static bool PartsAreCompatible(LabelPartInfo profilePartInfo, LabelPartInfo labelPartInfo)
        {
            if (profilePartInfo == null || labelPartInfo == null)
                return false;

            // The same part is compatible without further checks unless it is a slit sleeve. Slit
            // sleeves always go through the zone count rules below.
            if (profilePartInfo.Id == labelPartInfo.Id && !labelPartInfo.IsSlitSleeve)
                return true;

            // Adjust printable zone counts to handle hybrid labels
            int adjustedProfilePrintableZoneCount = GetAdjustedPrintableZoneCount(profilePartInfo);
            int adjustedLabelPrintableZoneCount = GetAdjustedPrintableZoneCount(labelPartInfo);

            //If the label part is double sided - the profile part must be double sided. Otherwise, the printable zone counts are the same
            if (labelPartInfo.IsDoubleSided)
            {
                // Special case, if we're opening a single sided label on a double sided label profile
                if (!profilePartInfo.IsDoubleSided && adjustedProfilePrintableZoneCount == 2 && adjustedLabelPrintableZoneCount == 1)
                {
                    return true;
                }
                else if (adjustedProfilePrintableZoneCount != 1 && adjustedProfilePrintableZoneCount != adjustedLabelPrintableZoneCount)
                {
                    return false;
                }
            }
            else if (adjustedProfilePrintableZoneCount != adjustedLabelPrintableZoneCount && adjustedProfilePrintableZoneCount != 1)
            {
                return false;
            }
            else if (labelPartInfo.IsRigid)
            {
                if (adjustedProfilePrintableZoneCount != 1)
                {
                    if (profilePartInfo.IsRigid)
                    {
                        // Doubled topper counts must match
                        int profileToppersCount = profilePartInfo.Zones.Count(z => z.ZoneType == ZoneType.Color && z.Name.ToLower().Contains(TOPPER_PREFIX_LOWER));
                        int labelToppersCount = labelPartInfo.Zones.Count(z => z.ZoneType == ZoneType.Color && z.Name.ToLower().Contains(TOPPER_PREFIX_LOWER));

                        if (profileToppersCount != labelToppersCount)
                            return false;
                    }
                    else
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Creates mappings that match a label zone with a profile zone. Mappings will be out of order, but that is OK.
        /// </summary>
        /// <param name="profilePartInfo">The part info of the profile</param>
        /// <param name="labelPartInfo">The part info of the label design file</param>
        /// <returns>A list of zone mappings that match a label zone with a profile zone</returns>
        private static List<LabelToProfileZoneMap> MapZonesForRigidPart(LabelPartInfo profilePartInfo, LabelPartInfo labelPartInfo)
        {
            List<LabelToProfileZoneMap> zoneMaps = new List<LabelToProfileZoneMap>();

            // Return an empty list if part infos are null
            if (profilePartInfo == null || labelPartInfo == null)
                return zoneMaps;

            // Adjust printable zone counts to handle hybrid labels
            int side = 0;
            if (GetAdjustedPrintableZoneCount(profilePartInfo) == 1)
            {
                IEnumerable<LabelZoneInfo> profilePrintableZones = profilePartInfo.GetAllPrintableZones();
                Guid profileZoneId = profilePrintableZones.Any() ? profilePrintableZones.FirstOrDefault().Id : Guid.Empty;

                // All label color zones map to the profile's single printable zone, on side 0.
                IEnumerable<LabelZoneInfo> labelPrintableZones = labelPartInfo.Zones.Where(z => z.ZoneType == ZoneType.Color);
                foreach (LabelZoneInfo zone in labelPrintableZones)
                {
                    zoneMaps.Add(new LabelToProfileZoneMap(side, zone.Id, profileZoneId));
                }
            }
            else
            {
                // We have, and are relying on, the fact that the zones are sorted by OffsetY before OffsetX within a specific part (as they are for all parts)

                // Organize topper rows by side
                Dictionary<int, LabelZoneInfo[]> profileTopperMap = OrganizeRigidPart(profilePartInfo);
                Dictionary<int, LabelZoneInfo[]> labelTopperMap = OrganizeRigidPart(labelPartInfo);

                // At this point, the sides are mapped and we just need to apply the topper zones that match up
                foreach (KeyValuePair<int, LabelZoneInfo[]> labelSide in labelTopperMap)
                {
                    LabelZoneInfo[] profileSide = null;
                    if (profileTopperMap.TryGetValue(labelSide.Key, out profileSide))
                    {
                        for (int i = 0; i < labelSide.Value.Length; i++)
                        {
                            // Will be empty if topperCount varies
                            zoneMaps.Add(new LabelToProfileZoneMap(side, labelSide.Value[i].Id, profileSide[i].Id));
                        }
                    }
                }
            }

            return zoneMaps;
        }

        /// <summary>
        /// Gets the adjusted printable zone count of the specified part info
        /// </summary>
        /// <param name="partInfo">The part info to evaluate</param>
        /// <returns>The number of color zones (adjusted for hybrid parts without color zones)</returns>
        private static int GetAdjustedPrintableZoneCount(LabelPartInfo partInfo)
        {
            // Parts without color zones count as 1, so hybrid parts take the single zone paths
            // everywhere. The result is never 0.
            return partInfo.Zones.Count(z => z.ZoneType == ZoneType.Color) > 0 ? partInfo.Zones.Count(z => z.ZoneType == ZoneType.Color) : 1;
        }

        /// <summary>
        /// Organizes the rigid part by side and tier (as an assumption that we have not broken our zone id convention). Because this is based on assumptions,
        /// if things go wrong this should be changed to organize by y offset valules
        /// </summary>
        /// <param name="rigidPartInfo">The rigid part to organize</param>
        /// <returns>A dictionary where the key is the side index and the value is an ordered array of topper tiers. If the part is not rigid, the dictionary will be empty</returns>
        private static Dictionary<int, LabelZoneInfo[]> OrganizeRigidPart(LabelPartInfo rigidPartInfo)
        {
            Dictionary<int, LabelZoneInfo[]> sidesToTopperRows = new Dictionary<int, LabelZoneInfo[]>();

            if (rigidPartInfo == null || !rigidPartInfo.IsRigid)
                return sidesToTopperRows;

            IEnumerable<LabelZoneInfo> printableZones = rigidPartInfo.GetAllPrintableZones();
            int toppersCount = printableZones.Count(z => z.Name.ToLower().Contains(TOPPER_PREFIX_LOWER));
            // The side count is the number of printable zones divided by the number of topper
            // zones. For example, 6 zones with 3 toppers gives 2 sides. If the part has no zone
            // whose name contains the topper prefix, this divides by zero.
            int numberOfSides = printableZones.Count() / toppersCount;

            List<LabelZoneInfo> allTopperZones = printableZones.OrderBy(z => z.OffsetX).ToList<LabelZoneInfo>();

            // The order in which these "sides" are added to the dictionary is the order in which the MapZonesForRigidPart method iterates through them, and so
            // they must be registered in the correct order.
            int startingX = allTopperZones.First().OffsetX;
            for (int i = 0; i < numberOfSides; ++i)
            {
                startingX = allTopperZones.First().OffsetX;
                // All zones that share the leftmost X form one side. They are ordered from the
                // bottom up by OffsetY, so the tier indices line up between profile and label.
                LabelZoneInfo[] sideTopperZones = allTopperZones.Where(z => z.OffsetX == startingX).OrderByDescending(z => z.OffsetY).ToArray(); // Order tier indices BOTTOM -> TOP if rigid X
                sidesToTopperRows.Add(i, sideTopperZones);

                // Remove doubled topper counts to get ready for next pass
                if (allTopperZones.Count > toppersCount)
                    allTopperZones.RemoveRange(0, toppersCount);
            }

            return sidesToTopperRows;
        }

        /// <summary>
        /// Determines wether a profile is compatible with a label design but sends back properties about the compatibility
        /// </summary>
        /// <param name="profileDesignFile">The profile design</param>
        /// <param name="labelDesignFile">The label design</param>
        /// <param name="zoneMaps">The zone maps that have been generated between the two designs</param>
        /// <param name="isHardStop">Reference that will be modified to whether or not the user should be prevented from applying the profile</param>
        /// <param name="errorMessageStrings">Reference to a list of strings that will be modified to contain any issues found</param>
        /// <returns>Whether or not the properties are compatible</returns>
        private static bool PropertiesAreCompatible(ProfileDesignFile profileDesignFile, LabelDesignFile labelDesignFile, IEnumerable<LabelToProfileZoneMap> zoneMaps, out bool isHardStop, out List<string> errorMessageStrings)
        {
            bool compatible = true;
            isHardStop = false;
            errorMessageStrings = new List<string>();

            Design profileDesign = profileDesignFile.LabelDesignFile.UDFDesign;
            Design labelDesign = labelDesignFile.UDFDesign;

            // Ensure that label on profile contents all fit within label file's zone container capacities
            if (!ProfileIsGoodFitForLabel(profileDesign, labelDesign, zoneMaps, out isHardStop, ref errorMessageStrings))
            {
                if (isHardStop)
                    return false;
                else
                    compatible = false;
            }

            // If extra labels are added on the profile labels that can't fit on the profile, this is a different kind of issue that can't be resolved with shrinking content (since shrinking
            // content would delete lines and make it not comply with profiles with varying line counts on extra labels
            if (compatible && !ProfileLineCountIsSafeForData(profileDesign, labelDesign, zoneMaps, ref errorMessageStrings))
                compatible = false;

            // If any of the first 10 labels of the label design have any unique sample data as compared to the first label, it should be a hard stop because they would lose this data
            // with profile switching events.  This example case is not exhaustive.
            if (LabelsHaveUniqueProperties(labelDesign, ref errorMessageStrings, LABEL_QTY_TO_CHECK_UNIQUENESS))
                compatible = false;

            return compatible;
        }

        /// <summary>
        /// Determines if the selected profile is compatible with the label design
        /// </summary>
        /// <param name="profileDesign">The profile design</param>
        /// <param name="labelDesign">The label design</param>
        /// <param name="zoneMaps">The zone maps that have been generated between the two designs</param>
        /// <param name="isHardStop">Reference that will be modified to whether or not the user should be prevented from applying the profile</param>
        /// <param name="errorMessageStrings">Reference to a list of strings that will be modified to contain any issues found</param>
        /// <returns>Whether the profile is compatible</returns>
        private static bool ProfileIsGoodFitForLabel(PrintEngine.UDF.Design profileDesign, PrintEngine.UDF.Design labelDesign, IEnumerable<LabelToProfileZoneMap> zoneMaps, out bool isHardStop, ref List<string> errorMessageStrings)
        {
            isHardStop = false;
            #region AutoFit Trial run

            // Section created for the purpose of determining if autofit should be enabled on a label file when a
            // profile is selected.  This will attempt to convert the profiles to contents, and then try estimating the length of the contents
            // to see if they would fit on the actual label file that is already in the designer

            // Initialize renderers for test data conversions
            IRenderer barcodeRenderer = RendererFactory.GetRenderer(new Guid("CFBE4EB0-037B-11DE-8C30-0800200C9A66"));

            // Test all label content sides to see if there are edge conditions where they won't fit
            int maxLabelContent = profileDesign.FirstSide.LabelContents.Count;
            // The loop goes through every profile label content. Each one is converted onto a
            // fresh deep clone of label 0 of the label region, so the label design itself is never
            // changed by this trial run.
            for (int i = 0; i < maxLabelContent; i++)
            {
                // Check all regions
                for (int r = 0; r < labelDesign.Regions.Count; r++)
                {
                    // Initialize label content object
                    LabelContent testedLabelContent = labelDesign.Regions[r].LabelContents.Find(0).DeepClone(false);

                    // Get the profile region
                    int profileRegionIndex = profileDesign.Regions.Count > 1 ? r : 0;
                    LabelContent profileLabelContent = profileDesign.Regions[profileRegionIndex].LabelContents.Find(i);

                    // Verify label content objects
                    if (profileLabelContent != null && testedLabelContent != null)
                    {
                        // Convert text (for the purpose of detecting content issues with scaling
                        foreach (LabelToProfileZoneMap map in zoneMaps.Where(m => m.SideIndex == r))
                        {
                            ZoneContainerEntity labelZone = testedLabelContent.LabelEntities.OfType<ZoneContainerEntity>().Where(z => z.ZoneId == map.LabelZoneId).FirstOrDefault();
                            ZoneContainerEntity profileZone = profileLabelContent.LabelEntities.OfType<ZoneContainerEntity>().Where(z => z.ZoneId == map.ProfileZoneId).FirstOrDefault();

                            if (labelZone != null && profileZone != null)
                            {
                                // Set the label text to conform to the profile text
                                LabelContentFactory.ConvertZoneContainer(labelZone, profileZone, barcodeRenderer, null, false, false);

                                // Move on to determine if there's an issue with scaling that will show an issue
                                Rect r1 = labelZone.GetRotatedBounds();
                                double totalLineHeight = labelZone.GetTotalLineHeight();

                                // If line heights don't fit, the profile application may not work
                                if (r1.Height < totalLineHeight)
                                {
                                    // Create new zone line settings dict and add all zone ids to it with 0 lines
                                    Dictionary<Guid, int> zoneLinesToVerify = new Dictionary<Guid, int>();

                                    // In our case, just check all zones of the label file. Researched getting unique lines in profile designs, but that function is not written yet
                                    foreach (ZoneContainerEntity zone in testedLabelContent.LabelEntities.OfType<ZoneContainerEntity>())
                                    {
                                        // 0 will check all zone container lines
                                        zoneLinesToVerify.Add(zone.ZoneId, 0);
                                    }

                                    if (AnyZoneContainerHasContent(labelDesign, zoneLinesToVerify))
                                    {
                                        // Profile will not fit on label, and has content, we can't safely apply this profile to this label part
                                        isHardStop = true;
                                        errorMessageStrings.Add(Resources.Profiles_Error_DoesNotFitError);
                                        return false;
                                    }
                                    else
                                    {
                                        // Profile will not fit on label, nor does it contain content, show a non-hard-stop warning
                                        errorMessageStrings.Add(Resources.Profiles_Error_DoesNotFitWarning);
                                        return false;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            #endregion

            return true;
        }

        /// <summary>
        /// Determines if applying a profile would cause an issue with label design line count
        /// </summary>
        /// <param name="profileDesign">The profile design</param>
        /// <param name="labelDesign">The label design</param>
        /// <param name="zoneMaps">The zone maps that have been generated between the two designs</param>
        /// <param name="errorMessageStrings">Reference to a list of strings that will be modified to contain any issues found</param>
        /// <returns>Whether the profile can be applied</returns>
        private static bool ProfileLineCountIsSafeForData(PrintEngine.UDF.Design profileDesign, PrintEngine.UDF.Design labelDesign, IEnumerable<LabelToProfileZoneMap> zoneMaps, ref List<string> errorMessageStrings)
        {
            // Only check for 0 label, we're not writing code to check all labels, yet

            // Currently TORVOVO is only checking the first labels for both profiles and labels differing in line counts.
            // Only needs to do this once, because line counts for a zone never change (affective overrides don't affect this value).
            int i = 0;
            {
                // Check all regions
                for (int r = 0; r < labelDesign.Regions.Count; r++)
                {
                    LabelContent labelLabelContent = labelDesign.Regions[r].LabelContents.Find(i);
                    // A profile with a single region is reused for every label region, so every
                    // label side is measured against the profile's first region.
                    int profileRegionIndex = profileDesign.Regions.Count > 1 ? r : 0;
                    LabelContent profileLabelContent = profileDesign.Regions[profileRegionIndex].LabelContents.Find(i);
                    // The entry check is an OR, but both contents are dereferenced below. A map
                    // with no matching zone on either side is skipped.
                    if (profileLabelContent != null || labelLabelContent != null)
                    {
                        // Create new zone lines map and any label file zones to the map
                        IEnumerable<LabelToProfileZoneMap> mapsOnSide = zoneMaps.Where(m => m.SideIndex == r);
                        Dictionary<Guid, int> zoneLinesToVerify = new Dictionary<Guid, int>();

                        foreach (LabelToProfileZoneMap map in mapsOnSide)
                        {
                            ZoneContainerEntity zone = labelLabelContent.LabelEntities.OfType<ZoneContainerEntity>().Where(z => z.ZoneId == map.LabelZoneId).FirstOrDefault();
                            ZoneContainerEntity zone2 = profileLabelContent.LabelEntities.OfType<ZoneContainerEntity>().Where(z => z.ZoneId == map.ProfileZoneId).FirstOrDefault();

                            // Line counts are compared only when the profile zone has a fixed
                            // count. A label zone with a varying count or a larger fixed count is
                            // checked for text on lines at or beyond the profile's count. For
                            // example, profile 2 and label 4 means text on line 2 or 3 blocks the
                            // profile.
                            if (zone != null && zone2 != null && zone2.FixedLineCount != ZoneContainerEntity.LINECOUNT_VARIES)
                            {
                                if (zone.FixedLineCount == ZoneContainerEntity.LINECOUNT_VARIES || zone.FixedLineCount > zone2.FixedLineCount)
                                    zoneLinesToVerify.Add(zone.ZoneId, zone2.FixedLineCount); // With variable line count lengths, count must be the same
                            }
                        }

                        if (AnyZoneContainerHasContent(labelDesign.Regions[r], zoneLinesToVerify))
                        {
                            // Profile has extra content in its label content, we can't allow this.
                            errorMessageStrings.Add(Resources.Profiles_Error_LineCountChange);
                            return false;
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Analyzes a label file to see if the first label has sample values that should be saved on other labels
        /// </summary>
        /// <param name="labelDesign">The label design file</param>
        /// <param name="errorMessageStrings">Error message strings that reference and cause the check for uniqueness of labels</param>
        /// <param name="labelsToCheckForUniqueness">The number of labels to check for uniqueness in the first nine labels (since label 0 will obviously have data)</param>
        /// <returns>Whether the quick scan has detected that data will be lost</returns>
        private static bool LabelsHaveUniqueProperties(Design labelDesign, ref List<string> errorMessageStrings, int labelsToCheckForUniqueness = 10)
        {
            // The scan is limited by the first side's content count and by the parameter, and it
            // applies to every region.
            int maxLabelContent = Math.Min(labelDesign.FirstSide.LabelContents.Count, labelsToCheckForUniqueness);

            // Check if the first few labels have unique properties
            foreach (Region currentRegion in labelDesign.Regions)
            {
                Dictionary<Guid, StackedTextProperties> zoneContainerData = new Dictionary<Guid, StackedTextProperties>();
                Dictionary<Guid, List<RichTextProperties>> zoneRichTextData = new Dictionary<Guid, List<RichTextProperties>>();
                Dictionary<Guid, List<FontProperties>> zoneFontData = new Dictionary<Guid, List<FontProperties>>();

                // Evaluate base label properties
                LabelContent baseLabelContent = currentRegion.LabelContents.Find(0);

                if (baseLabelContent == null)
                    continue;

                // Label 0 is the baseline. Zone ids are assumed to be unique within a label, since
                // a repeated id would make Add throw.
                foreach (ZoneContainerEntity zone in baseLabelContent.LabelEntities.OfType<ZoneContainerEntity>())
                {
                    StackedTextProperties containerProperties = new StackedTextProperties();
                    containerProperties.ReadFrom(zone);

                    // Add entity to the lookup
                    zoneContainerData.Add(zone.ZoneId, containerProperties);

                    List<RichTextProperties> richTextProperties = new List<RichTextProperties>();
                    List<FontProperties> fontProperties = new List<FontProperties>();

                    foreach (RichTextEntity text in zone.LabelEntities.OfType<RichTextEntity>())
                    {
                        RichTextProperties richTextLineProperties = new RichTextProperties();
                        FontProperties fontLineProperties = new FontProperties();

                        richTextLineProperties.ReadFrom(text);
                        fontLineProperties.ReadFrom(text);

                        richTextProperties.Add(richTextLineProperties);
                        fontProperties.Add(fontLineProperties);
                    }

                    zoneRichTextData.Add(zone.ZoneId, richTextProperties);
                    zoneFontData.Add(zone.ZoneId, fontProperties);
                }

                // We already checked label content 0, so only do 1-8
                for (int i = 1; i < maxLabelContent; i++)
                {
                    LabelContent labelContent = currentRegion.LabelContents.Find(i);

                    if (labelContent == null)
                        break;

                    if (!LabelContentPropertiesMatch(labelContent, zoneContainerData, zoneRichTextData, zoneFontData))
                    {
                        errorMessageStrings.Add(Resources.Profiles_Error_UniqueLabels);
                        return true;
                    }
                }
            }

            return false;
        }

        private static bool AnyZoneContainerHasContent(Design design, Dictionary<Guid, int> zoneLinesToVerify, int maxToCheck = LABEL_QTY_TO_CHECK_CONTENT)
        {
            foreach (Region region in design.Regions)
            {
                if (AnyZoneContainerHasContent(region, zoneLinesToVerify, maxToCheck))
                    return true;
            }

            return false;
        }

        private static bool AnyZoneContainerHasContent(Region region, Dictionary<Guid, int> zoneLinesToVerify, int maxToCheck = LABEL_QTY_TO_CHECK_CONTENT)
        {
            // At most 50 label contents are scanned per region. Each Find result is used without a
            // null check, so a gap in label numbers below the count would throw.
            int contentToCheck = Math.Min(region.LabelContents.Count, maxToCheck);
            for (int i = 0; i < contentToCheck; i++)
            {
                // Initialize label content object
                LabelContent content = region.LabelContents.Find(i);
                foreach (KeyValuePair<Guid, int> zoneDefinition in zoneLinesToVerify)
                {
                    ZoneContainerEntity zone = content.LabelEntities.OfType<ZoneContainerEntity>().Where(z => z.ZoneId == zoneDefinition.Key).FirstOrDefault();
                    if (zone != null)
                    {
                        // >= comparison allows us to check whether any lines exist on the zone that are not part of the profile
                        if (zone.LabelEntities.Any(e => ((RichTextEntity)e).LineNumber >= zoneDefinition.Value && !string.IsNullOrWhiteSpace(((RichTextEntity)e).Value.Text)))
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Compares a given label content's properties to the collections of label data that have already been established
        /// </summary>
        /// <param name="labelContentToCompare">The label content to compare properties with</param>
        /// <param name="stackedTextPropsDict">Stacked text properties that have been defined in previously iterated label contents</param>
        /// <param name="richTextPropsDict">Rich text properties that have been defined in previously iterated label contents</param>
        /// <param name="fontPropsDict">Font properties that have been defined in previously iterated label contents</param>
        /// <returns>Whether the properties match or not</returns>
        private static bool LabelContentPropertiesMatch(LabelContent labelContentToCompare, Dictionary<Guid, StackedTextProperties> stackedTextPropsDict, Dictionary<Guid, List<RichTextProperties>> richTextPropsDict, Dictionary<Guid, List<FontProperties>> fontPropsDict)
        {
            // A null label content counts as a mismatch, but the caller stops at null before it
            // gets here.
            if (labelContentToCompare == null)
                return false;

            // Determine if any zones/lines don't match the original property sets
            foreach (ZoneContainerEntity zone in labelContentToCompare.LabelEntities.OfType<ZoneContainerEntity>())
            {
                StackedTextProperties zoneProperties = new StackedTextProperties();
                zoneProperties.ReadFrom(zone);

                StackedTextProperties checkStacked;
                if (stackedTextPropsDict.TryGetValue(zone.ZoneId, out checkStacked))
                {
                    // Only alignment, wire mark and rotation are compared at the container level.
                    if (checkStacked.VerticalAlignment != zoneProperties.VerticalAlignment || checkStacked.WireMark != zoneProperties.WireMark || checkStacked.Rotation != zoneProperties.Rotation)
                        return false;
                }

                List<RichTextProperties> checkRichText;
                List<FontProperties> checkFont;
                if (richTextPropsDict.TryGetValue(zone.ZoneId, out checkRichText))
                {
                    if (fontPropsDict.TryGetValue(zone.ZoneId, out checkFont))
                    {
                        // Check text attributes per line
                        foreach (RichTextEntity line in zone.LabelEntities.OfType<RichTextEntity>())
                        {
                            RichTextProperties loopRichTextProps = new RichTextProperties();
                            FontProperties loopFontProps = new FontProperties();
                            loopRichTextProps.ReadFrom(line);
                            loopFontProps.ReadFrom(line);

                            // Handles issues where the number of entities and properties sets differ
                            if (checkRichText.Count > line.LineNumber && checkFont.Count > line.LineNumber)
                            {
                                RichTextProperties checkRichTextProps = checkRichText[line.LineNumber];
                                if (!loopRichTextProps.Equals(checkRichTextProps))
                                    return false;

                                FontProperties checkFontProps = checkFont[line.LineNumber];
                                if (!loopFontProps.Equals(checkFontProps))
                                    return false;
                            }
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Detects issues that would be caused by forcing uniform formatting on label files
        /// </summary>
        /// <param name="profileDesignFile">The profile design file</param>
        /// <param name="labelDesignFile">The label design file</param>
        /// <returns>Whether the profile and label have contentious line properties</returns>
        private static bool CompatibleLineProperties(ProfileDesignFile profileDesignFile, LabelDesignFile labelDesignFile)
        {
            // This is the highest last printable label number across all regions. First() throws
            // if the design has no regions.
            int maxLabelCount = new int[] { labelDesignFile.UDFDesign.Regions.Select(r => r.LabelContents.LastPrintableLabelNbr).OrderByDescending(i => i).First() }.First();

            for (int r = 0; r < labelDesignFile.UDFDesign.Regions.Count(); r++)
            {
                // Only label numbers 0 through 2 are checked, or fewer when the design has fewer
                // printable labels.
                for (int i = 0; i <= Math.Min(2, maxLabelCount); i++)
                {
                    LabelContent labelToCheck = labelDesignFile.UDFDesign.Regions[r].LabelContents.Find(i);
                    if (labelToCheck != null)
                    {
                        foreach (ZoneContainerEntity zone in labelToCheck.LabelEntities.OfType<ZoneContainerEntity>())
                        {
                            // Lines are compared only in variable line count zones. Each line 1
                            // through N is compared with line 0. A true result means the
                            // formatting differs, despite the method's name.
                            if (zone.FixedLineCount == ZoneContainerEntity.LINECOUNT_VARIES)
                            {
                                RichTextEntity zero = zone.LabelEntities.OfType<RichTextEntity>().Where(l => l.LineNumber == 0).FirstOrDefault();

                                // The loop goes up to the entity count, inclusive, so it covers
                                // line numbers up to N. Line numbers that are not present are
                                // skipped because FirstOrDefault returns null for them.
                                for (int j = 1; j <= zone.LabelEntities.Count; j++)
                                {
                                    RichTextEntity line = zone.LabelEntities.OfType<RichTextEntity>().Where(l => l.LineNumber == j).FirstOrDefault();

                                    if (zero != null && line != null && !AreLinePropertiesTheSame(zero, line))
                                        return true;
                                }
                            }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Get zone ids of new part mapped to id of old part's zones
        /// </summary>
        /// <param name="newPartZones">New part zone info</param>
        /// <param name="oldPartZones">Old part zone info</param>
        /// <returns>Dictionary mapping new label zone ids to old label zone ids</returns>
        private static Dictionary<Guid, Guid> GetZoneIdMappingsOfNewPartAndOldPart(LabelZoneInfo[] newPartZones, LabelZoneInfo[] oldPartZones)
        {
            Dictionary<Guid, Guid> zoneIdMappings = new Dictionary<Guid, Guid>();
            // Name matching is used only when either side has more than one zone. With a single
            // zone or none on both sides, one map entry pairs the two first zones, or Guid.Empty
            // where a side has no zone.
            if (newPartZones.Count() > 1 || oldPartZones.Count() > 1)
            {
                foreach (LabelZoneInfo newPartZone in newPartZones)
                {
                    string zoneName = newPartZone.Name;

                    LabelZoneInfo labelOldZoneInfo = oldPartZones.Where(z => z.Name == zoneName).FirstOrDefault();
                    if (labelOldZoneInfo != null)
                    {
                        // The key is the old zone id and the value is the new one. This runs
                        // against the summary's wording, and callers look up by old id. A new zone
                        // whose name matches an old zone that is already keyed would make Add
                        // throw on the duplicate key.
                        zoneIdMappings.Add(labelOldZoneInfo.Id, newPartZone.Id);
                    }
                    else
                    {
                        // If no name matches, the zones are paired by position. New zones beyond
                        // the old count share one Guid.Empty entry, and only the first of them is
                        // recorded.
                        int i = Array.IndexOf(newPartZones, newPartZone);

                        if (i < oldPartZones.Count())
                        {
                            labelOldZoneInfo = oldPartZones[i];
                            zoneIdMappings.Add(labelOldZoneInfo.Id, newPartZone.Id);
                        }
                        else if (!zoneIdMappings.ContainsKey(Guid.Empty))
                        {
                            zoneIdMappings.Add(Guid.Empty, newPartZone.Id);
                        }
                    }
                }
            }
            else
            {
                Guid labelNewZoneId = newPartZones.FirstOrDefault() != null ? newPartZones.FirstOrDefault().Id : Guid.Empty;
                Guid labelOldZoneId = oldPartZones.FirstOrDefault() != null ? oldPartZones.FirstOrDefault().Id : Guid.Empty;
                zoneIdMappings.Add(labelOldZoneId, labelNewZoneId);
            }
            return zoneIdMappings;
        }

        /// <summary>
        /// Checks if text size of each zone on label fit with new selected part.
        /// </summary>
        /// <param name="labelDesignFile"></param>
        /// <param name="newLabelPart">New selected part</param>
        /// <param name="isHardStop"></param>
        /// <param name="errorMessageStrings"></param>
        /// <returns>Boolean with true if new part can fit label text data already loaded</returns>
        private static bool IsNewPartFitWithLabelFile(LabelDesignFile labelDesignFile, LabelPartInfo newLabelPart, out bool isHardStop, ref List<string> errorMessageStrings)
        {
            isHardStop = false;
            bool compatible = true;
            LabelPartInfo oldLabelPart = labelDesignFile.PartInfo;
            LabelZoneInfo[] labelNewZoneInfo = newLabelPart.Zones.Where(z => z.ZoneType == ZoneType.Color).ToArray();
            LabelZoneInfo[] labelOldZoneInfo = oldLabelPart.Zones.Where(z => z.ZoneType == ZoneType.Color).ToArray();

            // Get PartZoneIDs that are mapped
            Dictionary<Guid, Guid> zoneIdMappings = GetZoneIdMappingsOfNewPartAndOldPart(labelNewZoneInfo, labelOldZoneInfo);
            List<Tuple<Guid, double, double, double>> partZoneRegions = new List<Tuple<Guid, double, double, double>>();
            //variable finds zone's dimension on new selected part
            foreach (KeyValuePair<Guid, Guid> zoneIdMapping in zoneIdMappings)
            {
                Guid zoneId = zoneIdMapping.Value;
                LabelZoneInfo labelZoneInfo = newLabelPart.Zones.Where(x => x.Id == zoneId).FirstOrDefault();
                Tuple<Guid, double, double, double> guidAndZoneRegions = null;

                // In landscape output the part rotation is offset by 90 degrees so it can be
                // compared with zone rotations in the same frame. For example, a part rotation of
                // 0 gives 90 in landscape and 0 in portrait.
                double newRotationAngle = newLabelPart.OutputOrientation == LabelOutputOrientation.Portrait ? newLabelPart.Rotation : newLabelPart.Rotation + 90.0;

                // No matching zone is found when the mapping target is Guid.Empty, or when a part
                // reports no color zones. In that case the whole part width and height stand in
                // for the zone.
                if (labelZoneInfo == null)
                {
                    //For Slit Sleeves
                    guidAndZoneRegions = new Tuple<Guid, double, double, double>(zoneId, newRotationAngle, newLabelPart.Width, newLabelPart.Height);
                    partZoneRegions.Add(guidAndZoneRegions);
                }
                else
                {
                    guidAndZoneRegions = new Tuple<Guid, double, double, double>(zoneId, newRotationAngle, labelZoneInfo.Width, labelZoneInfo.Height);
                    partZoneRegions.Add(guidAndZoneRegions);
                }
            }

            // Check that all zone container objects fit within the label file's zone container capacities
            for (int r = 0; r < labelDesignFile.UDFDesign.Regions.Count(); r++)
            {
                // The loop runs while i is less than or equal to the limit, so label numbers 0
                // through 50 are checked, which is 51 labels. Labels missing from the region are
                // skipped.
                for (int i = 0; i <= LABEL_QTY_TO_CHECK_CONTENT; i++)
                {
                    LabelContent labelContent = labelDesignFile.UDFDesign.Regions[r].LabelContents.Find(i);
                    if (labelContent != null)
                    {
                        // Create new zone lines map and add any label file zones to the map
                        //Code identifies text container zoneIDs already present on label file
                        foreach (ZoneContainerEntity zone in labelContent.LabelEntities.OfType<ZoneContainerEntity>())
                        {
                            Guid oldZoneID = zone.ZoneId;
                            Guid newZoneId = new Guid();
                            if (zoneIdMappings.TryGetValue(oldZoneID, out newZoneId))
                            {
                                Tuple<Guid, double, double, double> partZone = partZoneRegions.Where(z => z.Item1 == newZoneId).FirstOrDefault();
                                if (partZone != null)
                                {
                                    // The multiplier turns the inch estimate into the same scale
                                    // as the part zone sizes compared below; changing it moves
                                    // every fit decision made in this loop.
                                    double totalLineHeight = zone.GetTotalLineHeight() * 10000; // (dots) convert inches into dots - height estimate is in inches... voila...
                                                                                                //reduced misreporting of non-fit dialog in contiuous labels
                                    if (((zone.Rotation == 90.0) || (zone.Rotation == 270.0)) && ((partZone.Item2 == 0.0) || (partZone.Item2 == 180.0)) || ((zone.Rotation == 0) || (zone.Rotation == 180.0)) && ((partZone.Item2 == 90.0) || (partZone.Item2 == 270.0)))
                                    {
                                        if (partZone.Item3 < totalLineHeight) // here the zone exchaged to column width 
                                        {
                                            compatible = false;
                                        }
                                    }
                                    else if (!newLabelPart.IsContinuous && (partZone.Item4 < totalLineHeight))
                                    {
                                        compatible = false;
                                    }

                                    //Checking placement condition for continuous part if all lines present on label
                                    if (!compatible)
                                    {
                                        // A zone that does not fit becomes a hard stop only when
                                        // one of its lines holds text. Every child is cast to
                                        // RichTextEntity, so any other entity type inside a zone
                                        // container would throw here.
                                        if (zone.LabelEntities.Any(e => ((RichTextEntity)e).Value.Text != string.Empty))
                                        {
                                            // The method returns at the first filled zone that
                                            // does not fit. Empty zones that do not fit only leave
                                            // compatible false, and that produces the single
                                            // warning after the loop.
                                            isHardStop = true;
                                            errorMessageStrings.Add(Resources.Profiles_Error_DoesNotFitError);
                                            return false;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            if (compatible == false)
            {
                errorMessageStrings.Add(Resources.Profiles_Error_DoesNotFitWarning);
                return false;
            }
            return true;
        }

        #endregion
    }
}
