using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using PrintEngine.Common.Framework.Extensions;
using PrintEngine.LabelEditor;
using PrintEngine.Renderers;
using PrintEngine.UDF;
using PrintEngine.UDF.Databinding;
using PrintEngine.UDF.Databinding.CombinedFields;
using PrintEngine.UDF.Databinding.DateTimeData;
using PrintEngine.UDF.Databinding.Extensions;
using PrintEngine.UDF.Extensions;

namespace SolriVia.Extensions
{
    /// <summary>
    /// Some handy routines borrowed from the LabelPrintService's implementation of the processing of label designs
    /// </summary>
    public static class LabelDesignExtensions
    {
        /// <summary>
        /// isOpening picks which refresh flag applies: RefreshDataWhenOpened on open,
        /// RefreshDataBeforePrinted before printing. Returns true when any scheme was refreshed.
        /// </summary>
        public static bool RefreshDateTimeData( this Design design , bool isOpening )
        {
            bool hasChanges = false;
            IEnumerable<UdfDataScheme> dateTimeSchemesToRefresh = design
                                                                .GetDataSchemes( x => x.TypeId == BoundDataTypeGuids.DateTimeData )
                                                                .Where( scheme => ( isOpening && scheme.RefreshDataWhenOpened ) || ( !isOpening && scheme.RefreshDataBeforePrinted ) );

            // One timestamp is taken for all schemes so every date field on a label shows the same
            // moment.
            var referenceDateTime = DateTime.Now;
            foreach ( var scheme in dateTimeSchemesToRefresh )
            {
                // Every scheme selected by the DateTimeData type id is expected to carry a
                // DateTimeDataAdapter; any other adapter makes this null and the next line throws.
                DateTimeDataAdapter dateTimeAdapter = scheme.DataAdapter as DateTimeDataAdapter;

                // first case: "now" is used as the reference
                if ( !dateTimeAdapter.UseCustomDateTimeValue )
                {
                    dateTimeAdapter.DateTimeValue = referenceDateTime;
                    hasChanges = true;

                    foreach ( DateTimeToken token in dateTimeAdapter.Expression.Tokens )
                    {
                        var commandToken = token as CommandToken;
                        if ( commandToken != null )
                        {
                            // Command tokens keep their own date, so they are moved to the same
                            // reference as the adapter or they would format the old time.
                            commandToken.Date = referenceDateTime;
                        }
                    }

                    scheme.RefreshDesignData( design );
                }
                // second case: the reference is set by the user
                // We only want to refresh if the reference is set and the user wants to advance the increments
                else if ( dateTimeAdapter.DateTimeIncrements.Count > 0 )
                {
                    hasChanges = true;
                    scheme.RefreshDesignData( design );
                }
            }

            return hasChanges;
        }
        
        /// <summary>
        /// After rendering, update the barcodes to have new bounds
        /// They might have changed after we pushed new value
        /// </summary>
        /// <param name="design"></param>
        public static void UpdateBarcodeFitToFrameBounds(this Design design)
        {
            foreach (var region in design.Regions)
            {
                // Regions without any fit-to-frame barcode are skipped to avoid rendering bounds
                // for nothing.
                var hasFitToFrameBarcode = region.LabelContents.Any(x => x.LabelEntities.OfType<BarcodeEntity>().Any(a => a.IsFitToFrame));
                if (!hasFitToFrameBarcode)
                {
                    continue;
                }

                // Sizes come from the template region at the same index, so Regions and
                // TemplateRegions must stay aligned by position.
                var oldBarcodeBounds = design.GetFitToFrameBarcodeBounds(design.Regions.IndexOf(region));
                foreach (BarcodeEntity barcodeEntity in region.LabelEntities.GetNonContainerEntities().OfType<BarcodeEntity>())
                {
                    // Matched by TemplateObjectId against template entity ID; barcodes with no
                    // template counterpart keep their current size.
                    if (barcodeEntity.IsFitToFrame && oldBarcodeBounds.TryGetValue(barcodeEntity.TemplateObjectId, out Size originalSize))
                    {
                        // Resets to the template frame size before AdjustBarcode, so fitting
                        // always starts from the designed frame rather than the last printed
                        // value's size.
                        barcodeEntity.Width = originalSize.Width;
                        barcodeEntity.Height = originalSize.Height;
                        AdjustBarcode(barcodeEntity);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the size of the barcodes
        /// This is used primarily when rendering to ensure the fit to frame features continues to be respected
        /// </summary>
        /// <param name="design"></param>
        /// <param name="indexOfRegion"></param>
        public static Dictionary<Guid, Size> GetFitToFrameBarcodeBounds(this Design design, int indexOfRegion)
        {
            var result = new Dictionary<Guid, Size>();
            // An index past the template regions yields an empty map instead of throwing.
            if (design.TemplateRegions.Count() - 1 < indexOfRegion)
            {
                return result;
            }

            var barcodes = design.TemplateRegions[indexOfRegion].LabelEntities.Where(x => x is BarcodeEntity).Cast<BarcodeEntity>();
            foreach (BarcodeEntity barcodeEntity in barcodes)
            {
                if (barcodeEntity.IsFitToFrame)
                {
                    // Assumes every barcode type resolves to a BarcodeRenderer; another renderer
                    // leaves this null and the next line throws.
                    BarcodeRenderer renderer = RendererFactory.GetRenderer(barcodeEntity.TypeId) as BarcodeRenderer;
                    Rect bounds = renderer.CalculateBounds(barcodeEntity);
                    
                    Size sizeInInches = GetSizeInInches(bounds.Size);
                    
                    var newSize = new Size() { Height = sizeInInches.Height, Width = sizeInInches.Width };

                    // Throws on a duplicate ID within the region.
                    result.Add(barcodeEntity.ID, newSize);
                }
            }

            return result;
        }

        /// <summary>
        /// Scale the barcode down to the bounds of the fit to frame (if it is active) along with the random quiet zone (if it is active)
        /// </summary>
        /// <param name="barCodeEntity"></param>
        public static void AdjustBarcode(BarcodeEntity barCodeEntity)
        {
            // If we are in fit to frame mode, the size will change when we call the renderer, so we need to preserve the position
            var renderer = RendererFactory.GetRenderer(barCodeEntity.TypeId) as BarcodeRenderer;
            // The centre is captured before resizing so a top-left anchored template barcode can
            // be re-centred horizontally afterwards.
            var point = new Rect(barCodeEntity.Position, new Size(barCodeEntity.Width, barCodeEntity.Height)).GetCenter();

            var newSize = renderer.CalculateBounds(barCodeEntity).Size;
            var newSizeInInches = GetSizeInInches(newSize);

            if (barCodeEntity.IsFitToFrame)
            {
                // Fit-to-frame replaces the rendered size with one scaled into the frame, using
                // the inch size computed above.
                newSize = renderer.CalculateFitToFrameBounds(barCodeEntity, newSizeInInches);
            }

            barCodeEntity.Width = newSize.Width;
            barCodeEntity.Height = newSize.Height;

            // reposition the barcode due to the change in size
            if (barCodeEntity.IsTemplate && barCodeEntity.RotationAnchor == PositionPoint.TOP_LEFT)
            {
                // Only X is recentred; Y stays, so the barcode grows or shrinks downward. Example:
                // centre X 2.0 and new width 1.0 puts X at 1.5.
                barCodeEntity.Position = new Point(point.X - (barCodeEntity.Width / 2), barCodeEntity.Position.Y);
            }
        }

        /// <summary>
        /// Get the size in inches from a Point (size in dot)
        /// Note: this method does not consider average DPI of device, output always 96 dpi
        /// </summary>
        /// <param name="size">size to be converted</param>
        /// <returns></returns>
        static Size GetSizeInInches(Size size)
        {
            // Fixed 96 units per inch: a 192 x 48 size becomes 2 x 0.5 inches.
            return new Size(size.Width / 96, size.Height / 96);
        }

        /// <summary>
        /// This method must be called in application space since this is view model logic
        /// The manner in which each fields value is assigned from a group (combined field) is not typed into the design in a similar manner to other databinding.
        /// It needs to check the size of the text size for all matching element sources and defensively assign the longest one.
        /// This means that a series of fields may align but might not be adjacent to each other.  The service will not deliberately handle this condition as this 
        /// data cannot be ''reverse merged'' back into the modified lines.
        /// With a scheme id, only the entities bound to that scheme are updated.
        /// </summary>
        /// 
        internal static void UpdateCombinedFields(this PrintEngine.UDF.Design design, Guid? schemeId = null)
        {
            if (design == null)
            {
                return;
            }

            // Returns early when no scheme uses a MultiSchemeAdapter, skipping the walk over every
            // entity.
            if (design.GetDataSchemes( x=>x.DataAdapter is MultiSchemeAdapter).Count() == 0 )
            {
                return;
            }

            foreach (var region in design.Regions)
            {
                foreach (var labelContent in region.LabelContents)
                {
                    var allEntities = labelContent.LabelEntities;
                    foreach (var entity in allEntities)
                    {
                        if (entity is IDataBoundEntity dataBoundEntity && (schemeId == null || dataBoundEntity.DataSchemeId == schemeId))
                        {
                            var scheme = design.GetDataScheme(dataBoundEntity.DataSchemeId);
                            if (scheme == null)
                            {
                                continue;
                            }

                            if (!(scheme.DataAdapter is MultiSchemeAdapter multiAdapter))
                            {
                                continue;
                            }

                            if (scheme.RefreshDataBeforePrinted)
                            {
                                // Refreshed once per bound entity using this scheme, not once per
                                // scheme.
                                multiAdapter.RefreshCombinedFieldsData();
                            }

                            foreach (var parentEntity in allEntities)
                            {
                                // Batch number and default barcode data parts are never
                                // overwritten from entity values.
                                IEnumerable<SerializedCombinedField> parentFields = multiAdapter.CombineFields.Where(x => x.LabelEntityId == parentEntity.TemplateObjectId && x.Type != CombinedFieldObjectType.BatchNumber && x.Type != CombinedFieldObjectType.DefaultBarcodeData); //no batch number support
                                if (!parentFields.Any())
                                {
                                    // for entitys loaded from LD created in an older applications (SBS) version fix TemplateObjectID issue (LabelUDF.AdornerAdapter.FindAssociatedEntitys)
                                    parentFields = multiAdapter.CombineFields.Where(x => x.LabelEntityId == parentEntity.ID && x.Type != CombinedFieldObjectType.BatchNumber && x.Type != CombinedFieldObjectType.DefaultBarcodeData);
                                }

                                if (!parentFields.Any())
                                {
                                    if (parentEntity is PrintEngine.UDF.IDataBoundEntity )
                                    {
                                        // Fallback by scheme id is used only when exactly one
                                        // field matches, so an ambiguous scheme leaves fields
                                        // untouched.
                                        var parentFieldsBySchemeID = multiAdapter.CombineFields.Where(x => x.SchemeId == (parentEntity as PrintEngine.UDF.IDataBoundEntity).DataSchemeId && x.Type != CombinedFieldObjectType.BatchNumber && x.Type != CombinedFieldObjectType.DefaultBarcodeData).ToList();
                                        if (parentFieldsBySchemeID.Count == 1)
                                        {
                                            parentFields = parentFieldsBySchemeID;
                                        }
                                    }
                                }

                                foreach (var parentField in parentFields)
                                {
                                    var value = string.Empty;
                                    if (parentEntity is RichTextEntity)
                                    {
                                        value = ((RichTextEntity)parentEntity).Value.Text;
                                    }
                                    else if (parentEntity is BarcodeEntity)
                                    {
                                        value = ((BarcodeEntity)parentEntity).Value;
                                    }

                                    // An empty or whitespace entity value falls back to the
                                    // field's description so the combined text keeps a
                                    // placeholder.
                                    if (string.IsNullOrWhiteSpace(value))
                                    {
                                        parentField.Value = parentField.Description;
                                    }
                                    else
                                    {
                                        parentField.Value = value;
                                    }
                                }
                            }

                            // The combined entity gets every field's value concatenated in stored
                            // order, including values just copied from other entities on this
                            // label.
                            if (entity is RichTextEntity)
                            {
                                ((RichTextEntity)entity).Value.Text = ParseCombinedFields(multiAdapter.CombineFields);
                            }
                            else if (entity is BarcodeEntity barcodeEntity)
                            {
                                barcodeEntity.Value = ParseCombinedFields(multiAdapter.CombineFields);

                                // Human-readable text follows the new barcode value; otherwise it
                                // would show the previous data.
                                barcodeEntity.UpdateValueForHumanReadableEntities(); // update human readable entities
                            }
                        }
                    }
                }
            }
        }
       
        /// <summary>
        /// Plain concatenation with no separator: fields "AB", "12" give "AB12"; a null value adds
        /// nothing.
        /// </summary>
        static string ParseCombinedFields(SerializedCombinedFields combineFields)
        {
            StringBuilder sBuilder = new StringBuilder();
            foreach (SerializedCombinedField field in combineFields)
            {
                sBuilder.Append(field.Value);
            }

            return sBuilder.ToString();
        }
    }
}
