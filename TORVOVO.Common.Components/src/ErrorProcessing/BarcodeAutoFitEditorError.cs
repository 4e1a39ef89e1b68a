/*
 * Repairs a barcode that does not fit its print zone. It moves the barcode, trims its height and
 * steps down density and font size until the rendered bounds lie inside the label zone the barcode
 * overlaps most. FixError finds the barcode by label number and entity id, and FixBarcode picks
 * the zone and calls the static Fit. Fit runs the search inside a change block and pushes an undo
 * item for each property it changed. As in the text auto-fit error, one failure is remembered, and
 * later attempts only warn.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using TORVOVO.Common.Components.Properties;
using PrintEngine.BarcodeLibrary;
using PrintEngine.Common.Framework.Extensions;
using PrintEngine.LabelEditor;
using PrintEngine.LabelEditor.CommandHistory;
using PrintEngine.LabelProperties;
using PrintEngine.Renderers;
using PrintEngine.UDF;
using BarcodeProperties = PrintEngine.LabelProperties.BarcodeProperties;

namespace TORVOVO.Common.Components.ErrorProcessing
{
    public class BarcodeAutoFitEditorError : AbstractEditorError
    {
        /// <summary>
        /// Set from every attempt's result and never cleared in this class, so it switches
        /// FixCaption to the can't-fix text permanently.
        /// </summary>
        private bool failedToFix;

        public BarcodeAutoFitEditorError(EditorSurface editorSurface, EntityErrorState entityErrorState) : base(
            editorSurface,
            entityErrorState)
        {
        }

        public override bool CanFix
        {
            get
            {
                // No barcode with this entity id on this label means there is nothing to fix.
                BarcodeEntity barcode = FindBarcodeEntity();
                if (barcode == null)
                {
                    return false;
                }

                try
                {
                    // A found print-zone size means the error is fixable. An
                    // InvalidLengthException or ArgumentException also counts as fixable, whether
                    // thrown directly or as the inner exception of another exception. Any other
                    // exception propagates to the caller.
                    ZoneItem[] zones = CreateZones(barcode.ParentRegion);
                    Size? zoneSize = UdfObjectOperations.GetSizePrintZoneForEntity(barcode.ParentRegion, barcode, LabelNumber, zones);

                    return zoneSize.HasValue;
                }
                catch (InvalidLengthException)
                {
                    return true;
                }
                catch (ArgumentException)
                {
                    return true;
                }
                catch (Exception ex)
                {
                    if (ex.InnerException is InvalidLengthException || ex.InnerException is ArgumentException)
                        return true;

                    throw;
                }
            }
        }

        public override string FixCaption
        {
            get
            {
                // Each read runs CanFix, which searches the regions and builds the zones again.
                if (!CanFix)
                    return string.Empty;

                if (!failedToFix)
                {
                    return Resources.GeometryOutsideOfBoundsEditorError_FixCaption;
                }
                return Resources.GeometryOutsideOfBoundsEditorError_CantFixCaption;
            }
        }

        protected override bool FixError(bool batchFix)
        {
            EditorSurface editorSurface = EditorSurface;

            if (failedToFix)
            {
                if (!batchFix && RequestWarning != null)
                {
                    string message = editorSurface.PartInfo.IsContinuous ? Resources.BarcodeAutoFitEditorError_CantFixBarcodeContinuous : Resources.BarcodeAutoFitEditorError_CantFixBarcode;
                    RequestWarning(message);
                }

                return false;
            }

            BarcodeEntity barcode = FindBarcodeEntity();

            // A barcode that can no longer be found counts as a failed fix and sets failedToFix.
            bool isFixed = barcode != null ? FixBarcode(barcode) : false;
            failedToFix = !isFixed;

            NotifyFixStatusChanged();

            return isFixed;
        }

        private BarcodeEntity FindBarcodeEntity()
        {
            // Returns the first match across the regions for this label number. An entity with
            // this id that is not a BarcodeEntity is skipped, and the search continues.
            foreach (Region region in EditorSurface.Regions)
            {
                LabelContent labelContent = region.LabelContents.Find(LabelNumber);
                if (labelContent != null)
                {
                    BarcodeEntity barcode = labelContent.LabelEntities.FindLabelEntity(EntityId) as BarcodeEntity;
                    if (barcode != null)
                    {
                        return barcode;
                    }
                }
            }

            return null;
        }

        private const decimal StepDensity = 0.001M;

        private bool FixBarcode(BarcodeEntity barcode)
        {
            IRenderer renderer = RendererFactory.GetRenderer(barcode.TypeId);
            // The target is the label zone with the largest intersection with the barcode's
            // current rendered bounds. If no zone is found, the fix fails without changing
            // anything.
            ZoneItem zone = UdfObjectOperations.GetZoneWithLargestIntersection(
                CreateZones(barcode.ParentRegion),
                renderer.CalculateBounds(barcode),
                new Size(0, 0.1));
            if (null == zone)
            {
                return false;
            }

            bool autoFitResult =
                Fit(barcode, LabelNumber, EditorSurface, zone.BoundsRect);
            // The label is written back to the UDF whatever Fit returned. After a success in line
            // mode, Fix writes it back again.
            EditorSurface.UpdateLabelsToUdf(LabelNumber, LabelNumber);
            return autoFitResult;
        }

        /// <summary>
        /// zoneBounds and rendered bounds are in dots, while Position and Height are set in inches,
        /// hence the DotsToInches conversions. Font.Size is in dots and is compared in points.
        /// Returns true only if the bounds ended up inside the zone.
        /// </summary>
        public static bool Fit(BarcodeEntity barcode, int labelNumber, EditorSurface editorSurface, Rect zoneBounds)
        {
            // The starting values are used to restore the barcode on failure and to decide which
            // undo items to push.
            double originalDensity = barcode.Density;
            double originalFontSize = barcode.Font.Size;
            Point originalPosition = barcode.Position;

            IRenderer renderer = RendererFactory.GetRenderer(barcode.TypeId);
            bool isAutoFitted = false, decreaseDensity = true;
            // Density steps in decimal so that repeated subtraction does not drift. For example,
            // 0.010 - 0.001 gives exactly 0.009 before it is converted back to double. Font size
            // steps by half a point, expressed in dots.
            const decimal StepDensity = (decimal)0.001;
            double stepFontSize = DoubleExtensions.PointsToDots(0.5);
            Rect bestCaseBoundsWithoutText = Rect.Empty, bestCaseBounds = Rect.Empty;
            Nullable<double> backUpDensity = null, backUpFontSize = null;
            // isMinValue is true only until the first pass has recorded a baseline.
            // isNecessaryDecreaseMoreEntity records that one switch between density and font size
            // was already tried after a step that changed nothing.
            bool isNecessaryDecreaseMoreEntity = false, isMinValue = true;
            // The original height is the ceiling when height is grown back after a fit.
            double height = barcode.Height;
            Rect zoneInches = zoneBounds.DotsToInches();
            // When called through FixError, this block is nested inside the one Fix already
            // opened.
            using (editorSurface.DeclareChangeBlock())
            {
                // The search continues while density stays at or above the type's minimum and the
                // font is at least half a point. Leaving through either bound without a fit counts
                // as failure.
                while (barcode.Density >= barcode.DensityMinimumByBarcodeType && barcode.Font.Size.DotsToPoints() >= 0.5)
                {
                    try
                    {
                        // Each pass adjusts the vertical position first. A barcode shorter than
                        // the zone is shifted by its overlap, and a taller one is set to the
                        // zone's height and placed at the zone's top. Bounds are recalculated
                        // after every change.
                        Rect barcodeBounds = renderer.CalculateBounds(barcode);
                        // Move an entity that is out of a zone print bottom
                        if (barcodeBounds.Bottom > zoneBounds.Bottom && barcodeBounds.Height < zoneBounds.Height)
                        {
                            double moveToTop = barcodeBounds.Bottom - zoneBounds.Bottom;
                            barcode.Position = new Point(barcode.Position.X, barcode.Position.Y - moveToTop.DotsToInches());
                            barcodeBounds = renderer.CalculateBounds(barcode);
                        }
                        // Shrink an entity that is higher than a zone print and out of its bottom
                        else if (barcodeBounds.Bottom > zoneBounds.Bottom && barcodeBounds.Height > zoneBounds.Height)
                        {
                            barcode.Height = zoneBounds.Height.DotsToInches();
                            double locationY = zoneBounds.TopLeft.Y.DotsToInches();
                            barcode.Position = new Point(barcode.Position.X, locationY);
                            barcodeBounds = renderer.CalculateBounds(barcode);
                        }
                        // Move an entity that is out of a zone print top
                        else if (barcodeBounds.Top < zoneBounds.Top && barcodeBounds.Height < zoneBounds.Height)
                        {
                            double moveToTop = barcodeBounds.Top - zoneBounds.Top;
                            // Top lies above the zone's top in this branch, so the difference is
                            // negative and is flipped. For example, top 90 and zone top 100 give
                            // -10, so the barcode moves down 10 dots.
                            if (moveToTop <= 0)
                                moveToTop *= -1;

                            barcode.Position = new Point(barcode.Position.X, barcode.Position.Y + moveToTop.DotsToInches());
                            barcodeBounds = renderer.CalculateBounds(barcode);
                        }
                        // Shrink an entity that is higher than a zone print and out of its top
                        else if (barcodeBounds.Top < zoneBounds.Top && barcodeBounds.Height > zoneBounds.Height)
                        {
                            barcode.Height = zoneBounds.Height.DotsToInches();
                            barcode.Position = new Point(barcode.Position.X, zoneBounds.TopLeft.Y.DotsToInches());
                            barcodeBounds = renderer.CalculateBounds(barcode);
                        }

                        // Move an entity that is out of a zone print right
                        if (barcodeBounds.Right > zoneBounds.Right && barcodeBounds.Width < zoneBounds.Width)
                        {
                            double moveToRight = barcodeBounds.Right - zoneBounds.Right;
                            barcode.Position = new Point((barcode.Position.X  - moveToRight.DotsToInches()), barcode.Position.Y);
                            barcodeBounds = renderer.CalculateBounds(barcode);
                        }
                        // Move an entity that is out of a zone print left
                        else if (barcodeBounds.Left < zoneBounds.Left && barcodeBounds.Width < zoneBounds.Width)
                        {
                            double moveToLeft = barcodeBounds.Left - zoneBounds.Left;
                            if (moveToLeft <= 0)
                                moveToLeft *= -1;
                            
                            barcode.Position = new Point((barcode.Position.X + moveToLeft.DotsToInches()), barcode.Position.Y);
                            barcodeBounds = renderer.CalculateBounds(barcode);
                        }

                        // The fit test rounds to 3, matching the per-edge checks below.
                        if (zoneBounds.ContainsWithRound(barcodeBounds, 3))
                        {
                            isAutoFitted = true;
                            break;
                        }

                        // A second set of bounds is measured with height set to zero and the
                        // renderer's second argument set to false, and then the height is
                        // restored. It lets the comparison below detect a change that the full
                        // bounds may not show.
                        var entityHeight = barcode.Height;
                        barcode.Height = 0;
                        Rect barcodeBoundsWithoutText = renderer.CalculateBounds(barcode, false);
                        barcode.Height = entityHeight;

                        // From the second pass on, the last step counts as useful if, on each
                        // axis, the barcode is inside the zone or one of its bounds changed, and
                        // the bounds differ from the previous pass. A useless step reverts the
                        // parameter just changed and switches to stepping the other one. A second
                        // useless step in a row ends the search.
                        if (isMinValue == false)
                        {
                            bool isInVertical = zoneBounds.Top.Round(3) <= barcodeBounds.Top.Round(3) && zoneBounds.Bottom.Round(3) >= barcodeBounds.Bottom.Round(3);
                            bool isInHorizontal = zoneBounds.Left.Round(3) <= barcodeBounds.Left.Round(3) && zoneBounds.Right.Round(3) >= barcodeBounds.Right.Round(3);
                            bool isChangedVertical = (barcodeBounds.Height != bestCaseBounds.Height || barcodeBoundsWithoutText.Height != bestCaseBoundsWithoutText.Height);
                            bool isChangedHorizontal = (barcodeBounds.Width != bestCaseBounds.Width || barcodeBoundsWithoutText.Width != bestCaseBoundsWithoutText.Width);
                            if ((isInVertical || isChangedVertical) && (isInHorizontal || isChangedHorizontal) && (barcodeBounds != bestCaseBounds || barcodeBoundsWithoutText != bestCaseBoundsWithoutText))
                            {
                                isNecessaryDecreaseMoreEntity = false;
                            }
                            else
                            {
                                if (!isNecessaryDecreaseMoreEntity)
                                {
                                    decreaseDensity = !decreaseDensity;
                                    if (backUpDensity.HasValue)
                                        barcode.Density = backUpDensity.Value;
                                    if (backUpFontSize.HasValue)
                                        barcode.Font.Size = backUpFontSize.Value;

                                    isNecessaryDecreaseMoreEntity = true;
                                }
                                else
                                    break;
                            }
                        }

                        isMinValue = false;
                        bestCaseBounds = barcodeBounds;
                        bestCaseBoundsWithoutText = barcodeBoundsWithoutText;

                        // The next step lowers density unless that would go below the type's
                        // minimum, in which case the font shrinks instead. A font that would drop
                        // under half a point forces density again. For example, density 0.0105
                        // with minimum 0.01 gives 0.0095, so the font is stepped instead.
                        var density =(double)((decimal)barcode.Density - StepDensity);
                        if (density < barcode.DensityMinimumByBarcodeType)
                            decreaseDensity = false;
                        var fontSize = barcode.Font.Size - stepFontSize;
                        if (fontSize.DotsToPoints() < 0.5)
                            decreaseDensity = true;

                        // Only the parameter changed on this pass is backed up, so a later switch
                        // reverts just that one step.
                        backUpDensity = null;
                        backUpFontSize = null;

                        if (decreaseDensity)
                        {
                            backUpDensity = barcode.Density;
                            barcode.Density = density;
                        }
                        else
                        {
                            backUpFontSize = barcode.Font.Size;
                            barcode.Font.Size = fontSize;
                        }
                    }
                    catch { break; }
                }
            }

            // Density and font size go back to their starting values, while position and height
            // keep the values the loop last set.
            if (isAutoFitted == false)
            {
                barcode.Density = originalDensity;
                barcode.Font.Size = originalFontSize;
            }
            else
            {
                // The height is grown in 0.01 steps from its fitted value up to the original
                // height, and growth stops one step back as soon as the bounds no longer fit
                // inside the zone.
                for (double i = barcode.Height + 0.01; barcode.Height < height; i += 0.01)
                {
                    double previousHeight = barcode.Height;
                    barcode.Height = Math.Min(i, height);
                    if (!zoneBounds.ContainsWithRound(renderer.CalculateBounds(barcode), 3))
                    {
                        barcode.Height = previousHeight;
                        break;
                    }
                }

                // Undo items are pushed only for properties that actually changed: position,
                // height, then density, then font size. The font size is recorded in points.
                if (originalPosition != barcode.Position)
                {
                    // MovedEntity carries the start and end positions, so undo returns the barcode
                    // to where it was before Fit.
                    editorSurface.PushUndoItem(new MoveSelectionHistoryItem(new MovedEntity(barcode, originalPosition, barcode.Position), editorSurface));
                }

                if (height != barcode.Height)
                {
                    // Each undo item carries only the changed property, with the starting value as
                    // the old state and the fitted value as the new state.
                    var oldState = new Dictionary<EntityBase, IEntityProperties>
                    {
                        {
                            barcode, new EntityProperties
                                {
                                    Height = height
                                }
                        }
                    };
                    var newState = new Dictionary<EntityBase, IEntityProperties>
                    {
                        {
                            barcode, new EntityProperties
                                {
                                    Height = barcode.Height
                                }
                        }
                    };

                    PropertiesChangedHistoryItem item = new PropertiesChangedHistoryItem(
                            editorSurface,
                            new[] { barcode },
                            oldState,
                            newState);

                    editorSurface.PushUndoItem(item);
                }

                if (originalDensity != barcode.Density)
                {
                    var oldState = new Dictionary<EntityBase, IEntityProperties>
                    {
                        {
                            barcode, new BarcodeProperties
                                {
                                    Density = originalDensity
                                }
                        }
                    };
                    var newState = new Dictionary<EntityBase, IEntityProperties>
                    {
                        {
                            barcode, new BarcodeProperties
                                {
                                    Density = barcode.Density
                                }
                        }
                    };

                    PropertiesChangedHistoryItem item = new PropertiesChangedHistoryItem(
                            editorSurface,
                            new[] { barcode },
                            oldState,
                            newState);

                    editorSurface.PushUndoItem(item);
                }

                if (originalFontSize != barcode.Font.Size)
                {
                    var oldState = new Dictionary<EntityBase, IEntityProperties>
                    {
                        {
                            barcode, new FontProperties
                                {
                                    FontSize = originalFontSize.DotsToPoints()
                                }
                        }
                    };
                    var newState = new Dictionary<EntityBase, IEntityProperties>
                    {
                        {
                            barcode, new FontProperties
                                {
                                    FontSize = barcode.Font.Size.DotsToPoints()
                                }
                        }
                    };

                    PropertiesChangedHistoryItem item = new PropertiesChangedHistoryItem(
                            editorSurface,
                            new[] { barcode },
                            oldState,
                            newState);

                    editorSurface.PushUndoItem(item);
                }
            }

            return isAutoFitted;
        }

        /// <summary>
        /// Only zones of type Label are kept. Both CanFix and FixBarcode search this list.
        /// </summary>
        private ZoneItem[] CreateZones(Region region)
        {
            return UdfObjectOperations.CreateZones(region, LabelNumber, EditorSurface.PartInfo)
                                      .Where(x => x.Type == PrintEngine.LabelPartsDB.ZoneType.Label)
                                      .ToArray();
        }
    }
}
