/*
 * Turns the label entities of a print region into pre-rendered monochrome image entities for
 * export, and also handles two checks for the print page: analytics for unsupported items and the
 * mirror-print warning. ProcessEntitiesForExport renders group, rich-text, polyline, image and
 * barcode entities to bitmaps at the printer's DPI. It wraps each bitmap in a new ImageEntity
 * placed and sized to cover the original, then merges these replacements back into each label's
 * entity list. CalculateOffsetForBarcodeBitmap supplies the per-axis placement for barcode
 * bitmaps. SendNotSupportedErrorsAnalytics reports unsupported fonts and objects together with the
 * user's dialog choice. DetermineMirrorLabelWarning reads the selected printer, the common
 * settings and the label part, then sets the warning visibility, the warning text and the
 * hyperlink command that text carries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ExportUDF;
using TORVOVO.Common.Components.AEPPSupport;
using TORVOVO.Common.Components.Helpers;
using TORVOVO.Presentation;
using PrintEngine.LabelPartsDB;
using PrintEngine.PrinterServices;
using PrintEngine.UDF;
using PrintEngine.UDF.Extensions;

namespace TORVOVO.Common.Components
{
    public partial class PrintControl
    {
        /// <summary>
        /// Goes through each label in the region and fills two lists. updatedEntities holds the
        /// replacement entities, and updatedEntitiesRefs holds the original entity each replacement
        /// came from. Once a label's entities are processed, the lists are merged into
        /// label.LabelEntities and then cleared, so nothing carries over to the next label.
        /// </summary>
        private void ProcessEntitiesForExport(PrintEngine.UDF.Region region, int printerDpi)
        {
            // In the non-container path the two lists are read in parallel: updatedEntities[i]
            // replaces updatedEntitiesRefs[i].
            var updatedEntities = new List<EntityBase>();
            var updatedEntitiesRefs = new List<EntityBase>();

            // Starts at 1 and goes up once per label. It is used only to name the debug image
            // folder.
            var labelCounter = 1;
            // Passed to SaveImageToFile, which writes nothing while this is false.
            var enableDebugImages = false;

            foreach (var label in region.LabelContents)
            {
                // Labels numbered past the last printable label lose all their entities here, so
                // the loops below find nothing to convert and the label stays empty.
                if (label.LabelNumber > region.LabelContents.GetLastPrintableLabelNbr())
                {
                    label.LabelEntities.Clear();
                }

                var entities = label.LabelEntities.ToList();

                var hasEntityContainer = false;

                // Only the first entity is checked for a container. When it is one, the work
                // continues on the flattened non-container entities and the label is cleared; it
                // is rebuilt later from updatedEntities alone.
                if (entities.Count > 0 && entities[0] is ZoneContainerEntity)
                {
                    hasEntityContainer = true;
                    entities = label.LabelEntities.GetNonContainerEntities().ToList();

                    label.LabelEntities.Clear();

                    //handle DateTime entities
                    List<EntityBase> dateTimeEntities = entities.Where(e => e.IsDateTimeEntity(LabelDesignFile.UDFDesign)).ToList();
                    // Date-time entities go into updatedEntities without being rendered, so they
                    // come back as live entities rather than as images.
                    foreach (var dtEntity in dateTimeEntities.ToList())
                    {
                        updatedEntities.Add(dtEntity);
                        entities.Remove(dtEntity);
                    }
                }

                // Each type is tested with its own if, not else-if. An entity matching no branch,
                // or skipped by one, stays in place in the non-container path. In the container
                // path it is not re-added, because the label was cleared.
                foreach (var entity in entities)
                {
                    if (entity == null)
                        continue;

                    // A group yields one image entity for each PolyPolyLineEntity it contains, and
                    // none if it has no polylines. All of these replacements record the same group
                    // as their original.
                    if (entity is GroupEntity groupEntity)
                    {
                        // Works on a clone, so forcing fill colors to black leaves the design's
                        // own group unchanged.
                        var clonedGroupEntity = (GroupEntity)groupEntity.Clone();
                        foreach (var polyEnity in clonedGroupEntity.EntityList.OfType<PolyPolyLineEntity>())
                        {
                            foreach (var polyLine in polyEnity.PolyLines)
                            {
                                polyLine.FillColor = Colors.Black;
                            }
                            // The whole cloned group is rendered inside the polyline loop. The
                            // bitmap made on the k-th pass therefore has the first k polylines
                            // filled black.
                            var bitmapImg = BitmapExporter.ExportToBitmap(clonedGroupEntity, printerDpi);

                            if (bitmapImg != null)
                            {
                                SaveImageToFile(bitmapImg, labelCounter, (int)polyEnity.ZOrder, enableDebugImages);

                                var imageEntity = new ImageEntity();
                                var imageStream = imageEntity.MonochromizationToStream(bitmapImg);

                                // The offset is half the margin by which the bitmap (pixels
                                // divided by DPI) exceeds the rotated bounds. For example, a 660
                                // px bitmap at 300 DPI is 2.2 wide; with bounds 2.0 wide the
                                // offset is 0.1, so the image starts 0.1 left of and above the
                                // entity.
                                var offset = (((double)bitmapImg.PixelWidth / printerDpi) - entity.GetRotatedBounds().Width) / 2.0;

                                imageEntity.Load(imageStream);
                                imageEntity.Position = new Point(
                                    entity.Position.X - offset,
                                    entity.Position.Y - offset);

                                // Landscape output takes its size straight from the bitmap.
                                // Otherwise the group's size is grown by the offset on both sides,
                                // so a 2.0 × 1.0 group with offset 0.1 becomes 2.2 × 1.2.
                                if (this.LabelDesignFile.PartInfo.OutputOrientation == LabelOutputOrientation.Landscape)
                                {
                                    imageEntity.Width = (double)bitmapImg.PixelWidth / printerDpi;
                                    imageEntity.Height = (double)bitmapImg.PixelHeight / printerDpi;
                                }
                                else
                                {
                                    imageEntity.Width = groupEntity.Width + (offset * 2.0);
                                    imageEntity.Height = groupEntity.Height + (offset * 2.0);
                                }
                                imageEntity.Rotation = groupEntity.Rotation;
                                imageEntity.ParentRegion = groupEntity.ParentRegion;
                                imageEntity.Contents = groupEntity.Contents;
                                // The copied dynamic properties leave out the entry whose key
                                // prints as "Placeholder". The other branches do the same.
                                imageEntity.DynamicProperties =
                                    groupEntity.DynamicProperties.Where(p => p.Key.ToString() != "Placeholder");
                                imageEntity.ZOrder = groupEntity.ZOrder;
                                imageEntity.Name = groupEntity.Name;

                                updatedEntities.Add(imageEntity);
                                updatedEntitiesRefs.Add(entity);
                            }
                        }
                    }

                    // Rich text is not converted when it is a date-time entity, has empty text, or
                    // has a white foreground.
                    if (entity is RichTextEntity)
                    {
                        var richTextEntity = entity as RichTextEntity;

                        if (entity.IsDateTimeEntity(LabelDesignFile.UDFDesign))
                            continue;

                        if (string.IsNullOrEmpty(richTextEntity.Value.Text))
                            continue;

                        var clonedRichTextEntity = (RichTextEntity)richTextEntity.Clone();

                        if (clonedRichTextEntity.ForeColor == Colors.White)
                            continue;

                        var bitmap = BitmapExporter.ExportToBitmap(clonedRichTextEntity, printerDpi);

                        if (bitmap == null)
                            continue;

                        SaveImageToFile(bitmap, labelCounter, (int) richTextEntity.ZOrder, enableDebugImages);

                        var imageEntity = new ImageEntity();
                        var imageStream = imageEntity.MonochromizationToStream(bitmap);

                        var offset = (((double) bitmap.PixelWidth / printerDpi) - entity.Width) / 2.0;

                        imageEntity.Load(imageStream);

                        // The position is read from BitmapExporter.EntityBitmapPosition after this
                        // entity is exported, instead of being derived from an offset as in the
                        // other branches. The size below always comes from the bitmap, whatever
                        // the orientation.
                        imageEntity.Position = new Point(BitmapExporter.EntityBitmapPosition.X, BitmapExporter.EntityBitmapPosition.Y);

                        imageEntity.Width = (double)bitmap.PixelWidth / printerDpi;
                        imageEntity.Height = (double)bitmap.PixelHeight / printerDpi;

                        imageEntity.ParentRegion = richTextEntity.ParentRegion;
                        imageEntity.Contents = richTextEntity.Contents;
                        imageEntity.DynamicProperties =
                            richTextEntity.DynamicProperties.Where(p => p.Key.ToString() != "Placeholder");
                        imageEntity.ZOrder = richTextEntity.ZOrder;
                        imageEntity.Name = richTextEntity.Name;

                        updatedEntities.Add(imageEntity);
                        updatedEntitiesRefs.Add(entity);
                    }

                    // A standalone polyline is handled the same way as a group, but it produces
                    // exactly one image entity.
                    if (entity is PolyPolyLineEntity)
                    {
                        var polyEntity = entity as PolyPolyLineEntity;

                        var clonedPolyEntity = (PolyPolyLineEntity)polyEntity.Clone();

                        foreach (var polyLine in clonedPolyEntity.PolyLines)
                        {
                            polyLine.FillColor = Colors.Black;
                        }

                        var bitmap = BitmapExporter.ExportToBitmap(clonedPolyEntity, printerDpi);

                        if (bitmap == null)
                            continue;

                        SaveImageToFile(bitmap, labelCounter, (int)polyEntity.ZOrder, enableDebugImages);

                        var imageEntity = new ImageEntity();

                        var imageStream = imageEntity.MonochromizationToStream(bitmap);

                        // Uses the rotated bounds width, so for a rotated shape the margin is
                        // measured against its axis-aligned box.
                        var offset = ((bitmap.PixelWidth / (double)printerDpi) - polyEntity.GetRotatedBounds().Width) / 2.0;

                        imageEntity.Load(imageStream);
                        imageEntity.Position = new Point(
                            polyEntity.Position.X - offset,
                            polyEntity.Position.Y - offset);

                        if (this.LabelDesignFile.PartInfo.OutputOrientation == LabelOutputOrientation.Landscape)
                        {
                            imageEntity.Width = (double)bitmap.PixelWidth / printerDpi;
                            imageEntity.Height = (double)bitmap.PixelHeight / printerDpi;
                        }
                        else
                        {
                            imageEntity.Width = polyEntity.Width + (offset * 2.0);
                            imageEntity.Height = polyEntity.Height + (offset * 2.0);
                        }
                        imageEntity.Rotation = polyEntity.Rotation;
                        imageEntity.ParentRegion = polyEntity.ParentRegion;
                        imageEntity.Contents = polyEntity.Contents;
                        imageEntity.DynamicProperties =
                            polyEntity.DynamicProperties.Where(p => p.Key.ToString() != "Placeholder");
                        imageEntity.ZOrder = polyEntity.ZOrder;
                        imageEntity.Name = polyEntity.Name;

                        updatedEntities.Add(imageEntity);
                        updatedEntitiesRefs.Add(entity);
                    }

                    // The image is first brought up to date with GetOriginalBitmapImage if either
                    // original dimension is zero. It is then rendered from a clone with a black
                    // foreground.
                    if (entity is ImageEntity)
                    {
                        var imageEntity = entity as ImageEntity;

                        // Update the bitmap for embedded images.
                        if (imageEntity.OriginalBitmapHeight == 0 || imageEntity.OriginalBitmapWidth == 0)
                        {
                            imageEntity.GetOriginalBitmapImage();
                        }

                        var clonedImageEntity = (ImageEntity)imageEntity.Clone();
                        clonedImageEntity.ForeColor = Colors.Black;

                        var bitmap = BitmapExporter.ExportToBitmap(clonedImageEntity, printerDpi);

                        if (bitmap == null)
                            continue;

                        SaveImageToFile(bitmap, labelCounter, (int)imageEntity.ZOrder, enableDebugImages);

                        var newImageEntity = new ImageEntity();
                        var imageStream = newImageEntity.MonochromizationToStream(bitmap);

                        var offset = (bitmap.PixelWidth / (double)printerDpi - imageEntity.GetRotatedBounds().Width) / 2.0;

                        newImageEntity.Load(imageStream);
                        newImageEntity.Position = new Point(
                            imageEntity.Position.X - offset,
                            imageEntity.Position.Y - offset);

                        if (this.LabelDesignFile.PartInfo.OutputOrientation == LabelOutputOrientation.Landscape)
                        {
                            newImageEntity.Width = (double)bitmap.PixelWidth / printerDpi;
                            newImageEntity.Height = (double)bitmap.PixelHeight / printerDpi;
                        }
                        else
                        {
                            newImageEntity.Width = imageEntity.Width + (offset * 2.0);
                            newImageEntity.Height = imageEntity.Height + (offset * 2.0);
                        }
                        newImageEntity.Rotation = imageEntity.Rotation;
                        newImageEntity.ParentRegion = imageEntity.ParentRegion;
                        newImageEntity.Contents = imageEntity.Contents;
                        newImageEntity.DynamicProperties =
                            imageEntity.DynamicProperties.Where(p => p.Key.ToString() != "Placeholder");
                        newImageEntity.ZOrder = imageEntity.ZOrder;
                        newImageEntity.Name = imageEntity.Name;

                        updatedEntities.Add(newImageEntity);
                        updatedEntitiesRefs.Add(entity);
                    }

                    // A barcode is converted only when its human-readable text has a location;
                    // with PositionPoint.None it is left as it is.
                    if (entity is BarcodeEntity)
                    {
                        var barcodeEntity = (BarcodeEntity)entity;
                        if (barcodeEntity.HumanReadableLocation != PositionPoint.None)
                        {
                            var clonedBarcodeEntity = (BarcodeEntity)barcodeEntity.Clone();
                            clonedBarcodeEntity.ForeColor = Colors.Black;
                            var bitmap = BitmapExporter.ExportToBitmap(clonedBarcodeEntity, printerDpi);

                            if (bitmap != null)
                            {
                                SaveImageToFile(bitmap, labelCounter, (int)barcodeEntity.ZOrder, enableDebugImages);

                                var newImageEntity = new ImageEntity();
                                var imageStream = newImageEntity.MonochromizationToStream(bitmap);

                                (var offsetX, var offsetY) = CalculateOffsetForBarcodeBitmap(barcodeEntity, bitmap, printerDpi);

                                newImageEntity.Load(imageStream);
                                newImageEntity.Position = new Point(
                                    barcodeEntity.Position.X - offsetX,
                                    barcodeEntity.Position.Y - offsetY); 
                                newImageEntity.Rotation = barcodeEntity.Rotation;
                                // The size always comes from the bitmap, whatever the output
                                // orientation.
                                newImageEntity.Width = (double)bitmap.PixelWidth / printerDpi;
                                newImageEntity.Height = (double)bitmap.PixelHeight / printerDpi;
                                newImageEntity.ParentRegion = barcodeEntity.ParentRegion;
                                newImageEntity.Contents = barcodeEntity.Contents;
                                newImageEntity.DynamicProperties = barcodeEntity.DynamicProperties.Where(p => p.Key.ToString() != "Placeholder");
                                newImageEntity.ZOrder = barcodeEntity.ZOrder;
                                newImageEntity.Name = barcodeEntity.Name;

                                updatedEntities.Add(newImageEntity);
                                updatedEntitiesRefs.Add(entity);
                            }
                        }
                    }
                }

                // Container path: every entry in updatedEntities is appended in list order. ZOrder
                // is saved before Add and written back afterwards, so each entity keeps the value
                // it had before insertion.
                if (hasEntityContainer)
                {
                    foreach(var updatedEntity in updatedEntities)
                    {
                        int zOrderValue = (int)updatedEntity.ZOrder;
                        label.LabelEntities.Add(updatedEntity);
                        updatedEntity.ZOrder = zOrderValue;
                    }
                }
                else
                {
                    // key: Original Entity, Value: Last used Idx
                    Dictionary<EntityBase, int> originalEntityRefs = new Dictionary<EntityBase, int>();

                    for (int i = 0; i < updatedEntitiesRefs.Count; i++)
                    {
                        EntityBase originalEntity = updatedEntitiesRefs[i];
                        EntityBase entityToBeAdded = updatedEntities[i];

                        int entityIdx = -1;
                        // Later replacements for the same original, such as the second polyline
                        // image of a group, go one slot after the previous one. For example, a
                        // group at index 3 with two polylines: the first image removes the group
                        // and is inserted at 3, and the second is inserted at 4.
                        if (originalEntityRefs.ContainsKey(originalEntity))
                        {
                            entityIdx = originalEntityRefs[originalEntity] + 1;
                            originalEntityRefs[originalEntity] = entityIdx;
                        }
                        else
                        {
                            // IndexOf is worked out fresh for each new original, so earlier
                            // inserts and removals are already reflected. If the original is not
                            // found, nothing is recorded and the replacement is appended.
                            entityIdx = label.LabelEntities.IndexOf(originalEntity);
                            if (entityIdx >= 0)
                            {
                                label.LabelEntities.RemoveAt(entityIdx);
                                originalEntityRefs[originalEntity] = entityIdx;
                            }
                        }

                        if (entityIdx >= 0)
                        {
                            label.LabelEntities.Insert(entityIdx, entityToBeAdded);
                            // The replacement takes the original's ZOrder after insertion.
                            entityToBeAdded.ZOrder = originalEntity.ZOrder;
                        }
                        else
                        {
                            label.LabelEntities.Add(entityToBeAdded);
                            entityToBeAdded.ZOrder = originalEntity.ZOrder;
                        }
                    }
                }

                // Both lists are cleared here so each label's merge sees only its own
                // replacements.
                updatedEntitiesRefs.Clear();
                updatedEntities.Clear();
                labelCounter++;
            }
        }

        /// <summary>
        /// Saves an Image to a file on c with the labelNum naming convention.
        /// </summary>
        /// <param name="bitmap">The bitmap.</param>
        /// <param name="labelNum">The label number.</param>
        private static void SaveImageToFile(BitmapSource bitmap, int labelNum, int entityZOrder, bool enableDebugImages)
        {
            // Returns at once unless debug images are enabled. When they are, the bitmap is
            // encoded as BMP into c:\temp\Label{labelNum}, creating the folder if needed. The file
            // is named by z-order, so two entities in one label with the same ZOrder write to the
            // same file.
            if (!enableDebugImages)
                return;

            using (var enCapstream = new MemoryStream())
            {
                BmpBitmapEncoder encoder = new BmpBitmapEncoder {Frames = {BitmapFrame.Create(bitmap)}};
                encoder.Save(enCapstream);


                var folderName = string.Format("c:\\temp\\Label{0}", labelNum);

                if (!Directory.Exists(folderName))
                {
                    Directory.CreateDirectory(folderName);
                }

                File.WriteAllBytes(string.Format("{0}\\PreRenderedImage_entity{1}.bmp", folderName, entityZOrder), enCapstream.ToArray());
            }
        }

        /// <summary>
        /// Computes the axis-aligned box of the rotated barcode as width·|cos| + height·|sin| by
        /// height·|cos| + width·|sin|, with Rotation converted from degrees to radians. Each offset
        /// is half the bitmap's excess over that box. Example: a 2 × 1 barcode at 90° gives a 1 × 2
        /// box. A 330 × 660 px bitmap at 300 DPI is 1.1 × 2.2, giving widthOffset 0.05 and
        /// heightOffset 0.1.
        /// </summary>
        private (double OffsetX, double OffsetY) CalculateOffsetForBarcodeBitmap(BarcodeEntity barcode, BitmapSource bitmap, int dpi)
        {
            var width = barcode.Width;
            var height = barcode.Height;

            var deg = barcode.Rotation * (Math.PI / 180);

            var sin = Math.Abs(Math.Sin(deg));

            var rotatedWidth =  Math.Abs(width * Math.Cos(deg)) + Math.Abs(height * Math.Sin(deg));
            var rotatedHeight = Math.Abs(width * Math.Sin(deg))  + Math.Abs(height * Math.Cos(deg));

            var widthOffset = (bitmap.PixelWidth / (double)dpi - rotatedWidth) / 2.0;
            var heightOffset = (bitmap.PixelHeight / (double)dpi - rotatedHeight) / 2.0;

            var offsetX = widthOffset;
            var offsetY = heightOffset;

            // If the barcode is vertical, swap the width and height offsets,
            // because we rotated around the wrong marker, so we need to move the
            // bitmap so it aligns fully with the rotated barcode
            if (barcode.Rotation == 90 || barcode.Rotation == 270)
            {
                offsetX = heightOffset;
                offsetY = widthOffset;
            }

            // For exactly 45 or 225, offsetX takes the height offset and offsetY adds width·|sin|.
            // For a barcode 2 wide that adds about 1.414.
            if (barcode.Rotation == 45 || barcode.Rotation == 225)
            {
                offsetX = heightOffset;
                //On 45+ degrees, to get the miny of the bitmap to align with the entity, we need to move the x
                //To an offset from an angled entity
                offsetY = widthOffset + width * sin;
            }

            return (offsetX, offsetY);
        }

        /// <summary>
        /// Sends analytics events for the unsupported fonts and objects found in the label design,
        /// together with the user's response to the unsupported objects dialog.
        /// </summary>
        /// <param name="dialogResult"></param>
        private void SendNotSupportedErrorsAnalytics(int dialogResult)
        {
            // The whole body sits in a catch-all with an empty handler, so a failure while
            // gathering or sending analytics never reaches the caller.
            try
            {
                if (!_analyticsService.IsAnalyticsEnabled)
                    return;

                // Sends nothing when analytics is off or no printer name is known. For other
                // printers it also sends nothing when the printer cannot be found or its
                // bidirectional info is not an IAeppPrintEngineInfo.
                if (this.SelectedPrinter != null && this.SelectedPrinter.PrinterName != null)
                {
                    var psVersion = string.Empty;
                    var psFonts = string.Empty;

                    // Print-to-file printers give their engine version and fonts from a cache
                    // looked up by printer name. Other printers give them from their live
                    // bidirectional info.
                    if (SelectedPrinter.IsPrintToFilePrinter())
                    {
                        AEPPSupportHelper.GetCachedSupportedVersionAndFonts(this.SelectedPrinter.PrinterName, out psVersion, out psFonts);
                    }
                    else
                    {
                        var prtr = _printerServices.GetPrinterByName(this.SelectedPrinter.PrinterName);
                        if (prtr == null) return;

                        var biDi = prtr.BidirectionalInfo as IAeppPrintEngineInfo;
                        if (biDi == null) return;

                        psVersion = biDi.PrintEngineVersion;
                        psFonts = biDi.PrintEngineSupportedFonts;
                    }

                    (var unSupportedFonts, var unSupportedObjects) = AEPPSupportHelper.GetUnsupportedEntitiesForDesignForAnalytics(this.LabelDesignFile.UDFDesign, psVersion, psFonts);

                    // Maps the dialog result to a label: Cancel_Print gives "Cancel",
                    // Ignore_DateTimeUpdateAtPrint gives "Ignore", and any other value gives
                    // "Fix".
                    var unsupportedItemResponse = "Fix";

                    if (dialogResult == UnsupportedObjectsDialog.Cancel_Print)
                    {
                        unsupportedItemResponse = "Cancel";
                    } else if (dialogResult == UnsupportedObjectsDialog.Ignore_DateTimeUpdateAtPrint)
                    {
                        unsupportedItemResponse = "Ignore";
                    }

                    // Each category raises its own event only when its string is non-empty, so one
                    // call can send zero, one or two events.
                    if (unSupportedFonts.Length > 0)
                    {
                        _analyticsService.TrackEvent("Print page. Unsupported font found", "Fonts: " + unSupportedFonts + ", User Action: " + unsupportedItemResponse, null);
                    }

                    if (unSupportedObjects.Length > 0)
                    {
                        _analyticsService.TrackEvent("Print page. Unsupported objects found", "Objects: " + unSupportedObjects + ", User Action: " + unsupportedItemResponse, null);
                    }
                }
            }
            catch
            {

            }
        }
        /// <summary>
        ///     Determines the mirror label warning.
        /// </summary>
        /// <param name="labelPartInfo">The label part information.</param>
        private void DetermineMirrorLabelWarning(LabelPartInfo labelPartInfo)
        {
            // Hides the warning and stops when there is no part info or no printer, when the
            // printer is not Ready, or when the driver matches either of the two Common printer
            // checks.
            if (labelPartInfo == null || SelectedPrinter == null || SelectedPrinter.Status != TORVOVO.Presentation.PrinterStatus.Ready ||
                PrintEngine.Printing.Common.IsBradyi5100Printer(SelectedPrinter.DriverName) || PrintEngine.Printing.Common.IsSyranexIPPrinter(SelectedPrinter.DriverName))
            {
                this.ShowWindowLabelWarningMessage = false;
                return;
            }


            // Builds the physical mirror-print text with the mirror-print resource closed off in
            // Run/Bold markup, for use as formatted text.
            string physicallyPrintedMirrorLabelWarningText =string.Format( Properties.Resources.LabelPartRequiresMirrorPrint, Properties.Resources.MirrorPrint, $"</Run><Bold>{Properties.Resources.MirrorPrint}</Bold><Run>");

            // Printers that can rotate by 180° get the alternate-orientation wording; others get
            // the mirror-print wording.
            bool is180Rotatable = this.Is180Rotatable(SelectedPrinter?.DriverName);
            string driverPrintMirrorText = is180Rotatable ? $"{Properties.Resources.AlternatePrintOrientationSelected}\n{Properties.Resources.ChangeAlternatePrintOrientationSelection}" : $"{Properties.Resources.MirrorPrintSelected}\n{Properties.Resources.ChangeMirrorPrintSelection}";

            TextBlock warningText;

            // The warning TextBlock is chosen from the landscape or portrait control to match the
            // part's output orientation.
            if (labelPartInfo.OutputOrientation == LabelOutputOrientation.Landscape)
            {
                warningText = this.printControlLandscape.labelPartControl.WarningText;
            }
            else
            {
                warningText = this.printControlPortrait.labelPartControl.WarningText;
            }

            // Visibility is reset before the checks, but mirrorLabelWarningTextFormat is not. When
            // no branch below matches, the text applied at the end is whatever was last stored.
            this.ShowWindowLabelWarningMessage = false;

            if (!string.IsNullOrEmpty(this.SelectedPrinter?.DriverName))
            {
                // Rotation by 180° counts only when the setting is on and the driver supports it.
                bool isLabelRotatedBy180 = _commonSettings.IsRotated180 && is180Rotatable;

                var isMirrorLabelPart = LabelPartInfoCommonExtensions.IsMirrorLabelPart(labelPartInfo.Name);

                // Direct printers show a warning only while the advanced settings button is
                // enabled. A mirror part with Print Mirrored off gets the physical text. A
                // non-mirror part with mirroring, 180° rotation or either stored driver flag on
                // gets the driver text.
                if (this.SelectedPrinter.IsDirectPrinter)
                {
                    if (isMirrorLabelPart && this.advancedSettingsButton.IsEnabled && !_commonSettings.IsMirrored)
                    {
                        // show mirror warning for a mirror label part when Print Mirrored is OFF
                        this.ShowWindowLabelWarningMessage = true;
                        this.mirrorLabelWarningTextFormat = physicallyPrintedMirrorLabelWarningText;
                    }
                    else if (!isMirrorLabelPart && this.advancedSettingsButton.IsEnabled &&
                             (_commonSettings.IsMirrored
                             || isLabelRotatedBy180 || _isJ7300DriverMirroredPrint.GetValueOrDefault() || _isJ7300DriverRotated180.GetValueOrDefault()))
                    {
                        // show driver mirror warning for a non-mirror label part when Print Mirrored or 180 rotation is ON
                        this.ShowWindowLabelWarningMessage = true;
                        this.mirrorLabelWarningTextFormat = driverPrintMirrorText;
                        
                    }
                }
                else if (isMirrorLabelPart && !this.DriverPrintMirrorFlag)
                {
                    this.ShowWindowLabelWarningMessage = true;
                    this.DriverPrintMirrorFlag = true;
                    this.mirrorLabelWarningTextFormat = physicallyPrintedMirrorLabelWarningText;
                    
                }
                else if (!isMirrorLabelPart && (this.DriverPrintMirrorFlag || _commonSettings.IsMirrored || isLabelRotatedBy180))
                {
                    //If the advanced setting is on, mirror should be displayed as what is shown in the preview,
                    //since mirror on the driver reverses the appearance.
                    this.ShowWindowLabelWarningMessage = true;
                    // Showing the driver text for a non-mirror part sets the flag back to false.
                    this.DriverPrintMirrorFlag = false;
                    this.mirrorLabelWarningTextFormat = driverPrintMirrorText;
                }
            }
            
            if (mirrorLabelWarningTextFormat!=null)
            {
                // Direct printers, and drivers matched by the Common check used here, link the
                // text to AdvancedSettingsLinkCommand and return before the branch below.
                if (this.SelectedPrinter.IsDirectPrinter || PrintEngine.Printing.Common.IsSyranexJ7300Printer(this.SelectedPrinter.DriverName))
                {
                    // append command: See the AdvancedSettingsLinkCommand method
                    var mirrorLabelWarningTextWithHyperlinkCommand =
                        OpenHyperlinkHelper.AddCommandToHyperlink(mirrorLabelWarningTextFormat, "AdvancedSettingsLinkCommand");
                    TextBlockBehavior.SetFormattedText(warningText, mirrorLabelWarningTextWithHyperlinkCommand);
                    return;
                }
            }

            // Other printers link the text to EditPrinterPropertiesCommand. If no text has ever
            // been stored, the TextBlock is not updated at all.
            if (mirrorLabelWarningTextFormat!=null && !this.SelectedPrinter.IsDirectPrinter)
            {
                var mirrorLabelWarningTextWithHyperlinkCommand =
                    OpenHyperlinkHelper.AddCommandToHyperlink(mirrorLabelWarningTextFormat, "EditPrinterPropertiesCommand");
                TextBlockBehavior.SetFormattedText(warningText, mirrorLabelWarningTextWithHyperlinkCommand);
            }
        }
    }
}
