/*
 * Resizes barcode entities to the bounds their renderer computes. When an entity opts in through
 * its dynamic properties, it also pulls the density back within a maximum width and minimum and
 * maximum X-dimension limits. AdjustBarcodeAndEnforceMinMaxBounds and
 * ApplyCombinedFieldBarcodeValue first re-measure through AdjustBarcode and then call
 * EnforceMinMaxBounds, which re-measures again only when it changes the density. One
 * CommonBarcodeRenderer is created lazily and shared by AdjustBarcode and CalculateBounds. For
 * barcodes without flexible sizing, the density is snapped to valid options computed per printer
 * DPI and barcode type, which can be memoized in a dictionary the caller supplies;
 * AdjustBarcodeForSmallLabel separately derives a scale factor from the label size.
 */
namespace TORVOVO.Common.Components
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;

    using TORVOVO.MEF.Contracts;
    using TORVOVO.Core;

    using PrintEngine.BarcodeLibrary;
    using PrintEngine.BarcodeLibrary.Renderer;
    using PrintEngine.LabelPartsDB;
    using PrintEngine.LabelProperties;
    using PrintEngine.UDF;
    using PrintEngine.UDF.Extensions;

    public static class BarcodeLayoutHelper
    {
        /// <summary>
        /// Divides the per-type sizes from BarcodeTypesInfo so the resulting X-dimension limits can
        /// be compared directly with Density.
        /// </summary>
        private const double DensityMultiplier = 1000.0;
        /// <summary>
        /// Density changes no larger than this count as no change, so EnforceMinMaxBounds leaves
        /// the entity untouched and returns false.
        /// </summary>
        private const double DensityComparisonTolerance = 0.00001;
        /// <summary>
        /// Slack allowed above the maximum width before isMaxWidthViolated is set, so rounding in
        /// the projected width does not report a violation.
        /// </summary>
        private const double WidthComparisonTolerance = 0.0001;
        /// <summary>
        /// Used only when neither the caller's DPI nor a PrinterDpiForDensity property is
        /// available.
        /// </summary>
        private const int DefaultPrinterDpi = 300;
        /// <summary>
        /// Created on first use by AdjustBarcode or CalculateBounds and reused for every later
        /// call.
        /// </summary>
        private static CommonBarcodeRenderer _barCodeRenderer;

        /// <summary>
        /// Re-measures first so EnforceMinMaxBounds works from the width for the current value and
        /// settings; the width-violation flag is discarded, and a null entity is ignored.
        /// </summary>
        public static void AdjustBarcodeAndEnforceMinMaxBounds(
            BarcodeEntity barCodeEntity,
            int currentPrinterDpi = 0,
            IDictionary<Tuple<int, BarcodeType>, double[]> validDensityValuesCache = null)
        {
            if (barCodeEntity == null)
            {
                return;
            }

            AdjustBarcode(barCodeEntity);
            EnforceMinMaxBounds(barCodeEntity, out _, currentPrinterDpi, validDensityValuesCache);
        }

        /// <summary>
        /// Returns true only when the density was changed and the barcode re-measured.
        /// isMaxWidthViolated reports whether the width at the chosen density would still exceed
        /// the maximum, which happens when the minimum X-dimension or snapping forces a density
        /// above the one that fits.
        /// </summary>
        public static bool EnforceMinMaxBounds(
            BarcodeEntity barCodeEntity,
            out bool isMaxWidthViolated,
            int currentPrinterDpi = 0,
            IDictionary<Tuple<int, BarcodeType>, double[]> validDensityValuesCache = null)
        {
            isMaxWidthViolated = false;
            // The limits are opt-in: a missing UseMinMaxValues key counts as false.
            if (barCodeEntity == null || !GetDynamicBool(barCodeEntity, "UseMinMaxValues", false))
            {
                return false;
            }

            var currentDensity = barCodeEntity.Density;
            var currentWidth = barCodeEntity.Width;
            // Zero or negative values would make the width ratio meaningless and the projection
            // below divide by zero, so such entities are left as they are.
            if (currentDensity <= 0 || currentWidth <= 0)
            {
                return false;
            }

            // Each limit comes from a dynamic property when present; otherwise the width is
            // unbounded and the X-dimension limits come from the barcode type's sizes divided by
            // 1000.
            var maxWidth = GetDynamicDouble(barCodeEntity, "BarcodeMaxWidth", double.MaxValue);
            var minXDim = GetDynamicDouble(
                barCodeEntity,
                "BarcodeMinXDim",
                BarcodeTypesInfo.GetMinMilSize(barCodeEntity.BarcodeType) / DensityMultiplier);
            var maxXDim = GetDynamicDouble(
                barCodeEntity,
                "BarcodeMaxXDim",
                BarcodeTypesInfo.GetMaxMilSize(barCodeEntity.BarcodeType) / DensityMultiplier);

            var targetDensity = currentDensity;
            // Width scales linearly with density, so the density is scaled by the same ratio:
            // width 200, maximum 150 and density 0.02 give 0.015.
            if (currentWidth > maxWidth)
            {
                targetDensity = (maxWidth / currentWidth) * currentDensity;
            }

            // The clamps run after the width fit, so the minimum X-dimension overrides the maximum
            // width; the maximum is applied last, so it prevails if the two limits cross.
            if (targetDensity < minXDim)
            {
                targetDensity = minXDim;
            }

            if (targetDensity > maxXDim)
            {
                targetDensity = maxXDim;
            }

            // Fixed-size barcodes can only use discrete densities, so the target is snapped to an
            // allowed value.
            if (!barCodeEntity.AllowsFlexibleSizing)
            {
                var availableDensityOptions = GetValidDensityOptions(
                    barCodeEntity,
                    currentPrinterDpi,
                    validDensityValuesCache);

                if (availableDensityOptions != null)
                {
                    // Prefers the largest allowed density at or below the target so the width does
                    // not grow: options 0.01, 0.013 and 0.017 with target 0.015 give 0.013.
                    var densityBelowTargetDensity = availableDensityOptions.Where(v => v <= targetDensity);
                    if (densityBelowTargetDensity.Any())
                    {
                        var closestBarcodeDensity = densityBelowTargetDensity.Max();
                        // If that pick is under the minimum, the smallest option at or above the
                        // minimum is used instead, or the raw minimum when none reaches it; when
                        // no option lies at or below the target, the unsnapped target is kept.
                        if (closestBarcodeDensity < minXDim)
                        {
                            var densityAboveMin = availableDensityOptions.Where(v => v >= minXDim);
                            if (densityAboveMin.Any())
                            {
                                closestBarcodeDensity = densityAboveMin.Min();
                            }
                            else
                            {
                                closestBarcodeDensity = minXDim;
                            }
                        }

                        targetDensity = closestBarcodeDensity;
                    }
                }
            }

            // Uses the same linear width-to-density relation as the width fit above.
            var projectedWidth = currentWidth * (targetDensity / currentDensity);
            isMaxWidthViolated = projectedWidth > (maxWidth + WidthComparisonTolerance);

            if (Math.Abs(currentDensity - targetDensity) <= DensityComparisonTolerance)
            {
                return false;
            }

            // AdjustBarcode then recomputes Width and Height for the new density.
            barCodeEntity.Density = targetDensity;
            AdjustBarcode(barCodeEntity);
            return true;
        }

        /// <summary>
        /// Both paths call the same calculator with step 1 and a flag that is true for Pdf417 and
        /// MicroPdf417; they differ only in caching.
        /// </summary>
        private static double[] GetValidDensityOptions(
            BarcodeEntity barCodeEntity,
            int currentPrinterDpi,
            IDictionary<Tuple<int, BarcodeType>, double[]> validDensityValuesCache)
        {
            // A positive caller DPI wins over the entity's PrinterDpiForDensity property, which
            // wins over the default of 300.
            var printerDpi = currentPrinterDpi > 0 ? currentPrinterDpi : GetPrinterDpiForDensity(barCodeEntity);
            if (validDensityValuesCache == null)
            {
                return DensityCalculatorHelper.GetValidDensityOptions(
                    printerDpi,
                    1,
                    barCodeEntity.BarcodeType == BarcodeType.Pdf417 ||
                    barCodeEntity.BarcodeType == BarcodeType.MicroPdf417);
            }

            // Keyed by DPI and barcode type; the caller's dictionary is written to here, so it
            // must allow writes and can be shared across calls.
            var cacheKey = Tuple.Create(printerDpi, barCodeEntity.BarcodeType);
            if (!validDensityValuesCache.TryGetValue(cacheKey, out var validDensityValues))
            {
                validDensityValues = DensityCalculatorHelper.GetValidDensityOptions(
                    printerDpi,
                    1,
                    barCodeEntity.BarcodeType == BarcodeType.Pdf417 ||
                    barCodeEntity.BarcodeType == BarcodeType.MicroPdf417);

                validDensityValuesCache[cacheKey] = validDensityValues;
            }

            return validDensityValues;
        }

        /// <summary>
        /// Replaces Width and Height with the renderer's bounds, fitted to the frame when
        /// IsFitToFrame is set, and keeps the horizontal centre for centre-anchored templates.
        /// </summary>
        public static void AdjustBarcode(BarcodeEntity barCodeEntity)
        {
            if (_barCodeRenderer == null)
            {
                _barCodeRenderer = new CommonBarcodeRenderer();
            }

            // The centre must be taken from the old bounds, before Width and Height are
            // overwritten below.
            var center = new Rect(barCodeEntity.Position, new Size(barCodeEntity.Width, barCodeEntity.Height)).GetCenter();

            var size = _barCodeRenderer.CalculateBounds(barCodeEntity).Size;

            if (barCodeEntity.IsFitToFrame)
            {
                size = _barCodeRenderer.CalculateFitToFrameBounds(barCodeEntity, size);
            }

            barCodeEntity.Width = size.Width;
            barCodeEntity.Height = size.Height;

            // Only X moves, so the top edge stays put: an old centre of 100 and a new width of 60
            // give X = 70.
            if (barCodeEntity.IsTemplate && barCodeEntity.RotationAnchor == PositionPoint.Center)
            {
                barCodeEntity.Position = new Point(
                    center.X - (barCodeEntity.Width / 2),
                    barCodeEntity.Position.Y);
            }
        }

        /// <summary>
        /// Returns 1 unless the controlling dimension is positive and at most 10000. In that case
        /// it returns 90 percent of the dimension divided by 10000, and it also sets the editor
        /// font size to 8.
        /// </summary>
        public static double AdjustBarcodeForSmallLabel(EditorStateDto currentEditorState)
        {
            // A stock zone, when present, defines the usable size; otherwise the part's own width
            // and height are used.
            var stockZone = currentEditorState.EditorPartInfo.Zones.FirstOrDefault(z => z.ZoneType == ZoneType.Stock);

            var effectiveLabelHeight = stockZone?.Height ?? currentEditorState.EditorPartInfo.Height;
            var effectiveLabelWidth = stockZone?.Width ?? currentEditorState.EditorPartInfo.Width;

            double scaleFactor = 1;

            // Only exact 90 or 270 degree values count as rotated; any other angle keeps the
            // output orientation.
            var isRotated = currentEditorState.Rotation == 90.0
                            || currentEditorState.Rotation == 270.0;

            // XOR flips the orientation when rotated, so landscape output rotated by 90 degrees is
            // treated as portrait.
            var isLandscape =
            (currentEditorState.EditorPartInfo.OutputOrientation == LabelOutputOrientation.Landscape) ^ isRotated;

            // Width controls in landscape and height in portrait: a portrait height of 5000 gives
            // 0.5 and a scale factor of 0.45.
            var scaleFactorCheck = isLandscape
                ? effectiveLabelWidth / 10000.0
                : effectiveLabelHeight / 10000.0;

            // Proceed only if it's a small label
            if (scaleFactorCheck > 0 && scaleFactorCheck <= 1)
            {
                scaleFactor = scaleFactorCheck * 0.9;

                currentEditorState.CurrentEditorProperties.FontProperties.FontSize = 8;
            }

            return scaleFactor;
        }

        /// <summary>
        /// Returns the renderer's natural size without fit-to-frame and without changing the
        /// entity.
        /// </summary>
        public static Size CalculateBounds(BarcodeEntity barCodeEntity)
        {
            if (_barCodeRenderer == null)
            {
                _barCodeRenderer = new CommonBarcodeRenderer();
            }

            var icodeResult = _barCodeRenderer.CalculateBounds(barCodeEntity);

            return icodeResult.Size;
        }

        /// <summary>
        /// Passing 0 as the DPI lets it come from the entity's property or the default.
        /// </summary>
        public static void ApplyCombinedFieldBarcodeValue(
            BarcodeEntity barcodeEntity,
            string combinedFieldString,
            IDictionary<Tuple<int, BarcodeType>, double[]> validDensityValuesCache = null)
        {
            if (barcodeEntity == null)
            {
                return;
            }

            barcodeEntity.Value = combinedFieldString;
            AdjustBarcodeAndEnforceMinMaxBounds(barcodeEntity, 0, validDensityValuesCache);
        }

        private static int GetPrinterDpiForDensity(BarcodeEntity barCodeEntity)
        {
            if (barCodeEntity.ContainsIntPropertyKey("PrinterDpiForDensity"))
            {
                return barCodeEntity.GetIntProperty("PrinterDpiForDensity");
            }

            return DefaultPrinterDpi;
        }

        /// <summary>
        /// Returns the fallback for a null entity, a blank key or a key with no boolean value;
        /// GetDynamicDouble applies the same rules to doubles.
        /// </summary>
        public static bool GetDynamicBool(
            EntityWithDynamicProperties entity,
            string propertyKey,
            bool fallbackValue)
        {
            if (entity == null ||
                string.IsNullOrWhiteSpace(propertyKey) ||
                !entity.ContainsBooleanPropertyKey(propertyKey))
            {
                return fallbackValue;
            }

            return entity.GetBoolProperty(propertyKey);
        }

        public static double GetDynamicDouble(
            EntityWithDynamicProperties entity,
            string propertyKey,
            double fallbackValue)
        {
            if (entity == null ||
                string.IsNullOrWhiteSpace(propertyKey) ||
                !entity.ContainsDoublePropertyKey(propertyKey))
            {
                return fallbackValue;
            }

            return entity.GetDoubleProperty(propertyKey);
        }
    }
}
