using System;
using System.Collections.Generic;
using System.Linq;
using PrintEngine.Common;
using System.Collections.ObjectModel;
using PrintEngine.UDF.Extensions;
using PrintEngine.UDF.Databinding.CombinedFields;
using PrintEngine.UDF.Databinding;

namespace PrintEngine.UDF
{
    /// <summary>
    /// Extensions methods for IEnumerable of LabelContent
    /// </summary>
    public static class LabelContentsExtensions
    {
        /// <summary>
        /// Finds the minimal LabelNumber in collection
        /// </summary>
        /// <param name="collection">Collection of LabelContent</param>
        /// <returns></returns>
        public static int MinLabelNumber(this IEnumerable<LabelContent> collection)
        {
            // The value -1 doubles as the "nothing seen yet" marker, so an empty collection
            // returns -1. A label numbered -1 would also be treated as unseen.
            int min = -1;
            foreach (var item in collection)
            {
                if (min == -1)
                {
                    min = item.LabelNumber;
                }
                else if (min > item.LabelNumber)
                    min = item.LabelNumber;
            }

            return min;
        }

        /// <summary>
        /// Finds the maximal LabelNumber in collection
        /// </summary>
        /// <param name="collection">Collection of LabelContent</param>
        /// <returns></returns>
        public static int MaxLabelNumber(this IEnumerable<LabelContent> collection)
        {
            // An empty collection returns -1.
            int max = -1;
            foreach (var item in collection)
            {
                if (max == -1)
                {
                    max = item.LabelNumber;
                }
                else if (max < item.LabelNumber)
                    max = item.LabelNumber;
            }

            return max;
        }

        /// <summary>
        /// Returns true if entity is printable or has RFID data
        /// </summary>
        public static bool ContainsPrintableEntities(this LabelContent labelContent)
        {
            // Any RFID data makes the content printable, whatever its entities are.
            return labelContent == null ? false : //Null LabelContent
                   labelContent.RfidData != null ? true : //If it has RFID Data
                   labelContent.LabelEntities.Any(entity =>
                   {
                       if (entity is ZoneContainerEntity zoneContainer)
                       {
                           foreach (var zoneContainerEntity in zoneContainer.LabelEntities.OfType<RichTextEntity>())
                           {
                               // In a wiremarked container, text lines past the last original line
                               // are not considered. Once one is reached, the remaining children
                               // are skipped.
                               if (zoneContainer.IsWiremarked && zoneContainer.LineNumberOfLastOriginalText < zoneContainerEntity.LineNumber)
                                   break;
                               // A child counts only if it can print, has non-blank text, is not a
                               // template default, and is not copied to all labels or all-or-X.
                               if (zoneContainerEntity.CanPrint && !string.IsNullOrWhiteSpace(zoneContainerEntity.Value.Text) && !zoneContainerEntity.IsTemplateEntityWithDefaultValue())
                                   if (!zoneContainerEntity.IsCopiedToAllLabels() && !zoneContainerEntity.IsEntityObjectCopiedToAllOrX())
                                       //If at least one child text entity have a value, zone container is printable
                                       return true;
                           }
                       }
                       else //Entity is not printable if it cant print and cant cut
                       {
                           bool canPrintOrCut = entity.CanPrint || entity.CanCut;

                           //Not printable if entity is copied to all labels or to all or X labels
                           bool isOnlyActioning = !entity.IsCopiedToAllLabels() && !entity.IsEntityObjectCopiedToAllOrX();

                           // ParentRegion and its OwnerDesign are dereferenced here without a null
                           // check.
                           bool isNotSerializedEntity = !entity.IsEntityInTemplateWithDataSchemeType(entity.ParentRegion.OwnerDesign, DataBindingConstants.SerializedCounterDataAdapterTypeId);

                           bool isNotPlaceholderDefaultValueEntity = !entity.IsTemplateEntityWithDefaultValue() ||
                                                                      entity.IsFirstPlaceholderPickListEntityWithNonEmptyDefaultValue();
                           bool containsRealData = true;
                           //Additional check for InterLeaves, InterLeaves with all fake values is not printable 
                           if (entity.IsEntityInTemplateWithDataSchemeType(entity.ParentRegion.OwnerDesign, DataBindingConstants.MultiSchemeAdapterTypeId))
                           {
                               // This assumes a multi-scheme entity implements IDataBoundEntity,
                               // its scheme exists and its adapter is a MultiSchemeAdapter.
                               // Otherwise a cast or null access throws.
                               var scheme = entity.ParentRegion.OwnerDesign.GetDataScheme(((IDataBoundEntity)entity).DataSchemeId);
                               var adapter = scheme.DataAdapter as MultiSchemeAdapter;
                               // The data is assumed fake until a combined field proves real data
                               // exists.
                               containsRealData = false;
                               foreach (var combinedField in adapter.CombineFields)
                               {
                                   if (combinedField.Type == CombinedFieldObjectType.Separator || combinedField.Type == CombinedFieldObjectType.NewSeparator)
                                       continue;
                                   UdfDataScheme childScheme = null;
                                   // The scheme is looked up in the design first, then among the
                                   // adapter's own schemes.
                                   if (combinedField.SchemeId != Guid.Empty)
                                   {
                                       childScheme = entity.ParentRegion.OwnerDesign.GetDataScheme(combinedField.SchemeId);
                                       if (childScheme == null)
                                           childScheme = adapter.Schemes.FirstOrDefault(x => x.SchemeId == combinedField.SchemeId);
                                   }
                                   // Serialized counter and date-time child schemes always have
                                   // values, so they do not by themselves make the label
                                   // printable.
                                   if (childScheme != null && (childScheme.DataAdapter.TypeId == DataBindingConstants.SerializedCounterDataAdapterTypeId ||
                                      childScheme.DataAdapter.TypeId == DataBindingConstants.DateTimeDataAdapterTypeId))
                                       continue; //does not influence printability
                                   else if (childScheme != null)
                                   {
                                       containsRealData = true;
                                       break;
                                   }
                                   else
                                   {
                                       //Scheme is null, must be that template is OLD
                                       //check checkedField.LabelEntityId and look for that entity inside LabelContent.LabelEntities
                                       var labelEntity = labelContent.LabelEntities.FirstOrDefault(e => e.TemplateObjectId == combinedField.LabelEntityId);
                                       if (labelEntity == null && combinedField.SchemeId != Guid.Empty)//Must be that label is redesigned, and label entity id is id of the main template, and not current design, 
                                                                                      //fallback to look by scheme id
                                       {
                                           labelEntity = labelContent.LabelEntities.FirstOrDefault(e =>
                                            (e is IDataBoundEntity) && ((IDataBoundEntity)e).DataSchemeId == combinedField.SchemeId);
                                       }
                                       //No entity with data, this child schem is not counted for printability
                                       if (labelEntity != null && !labelEntity.IsTemplateEntityWithDefaultValue())
                                       {
                                           containsRealData = true;
                                           break;
                                       }

                                   }
                               }
                           }


                           //Entity is printable if it is ACTIONING
                           return (canPrintOrCut && isOnlyActioning && isNotSerializedEntity && isNotPlaceholderDefaultValueEntity && containsRealData);
                       }
                       // This is reached only by a zone container with no qualifying child text.
                       return false;

                   });

        }

        /// <summary>
        /// Cleans zone container child attributes
        /// </summary>
        /// <param name="labelContent"></param>
        public static void CleanZoneContainerChildAttributes(this LabelContent labelContent)
        {
            foreach (var zoneContainerEntity in labelContent.LabelEntities.OfType<ZoneContainerEntity>())
            {
                foreach (var childZoneContainerEntity in zoneContainerEntity.LabelEntities.OfType<RichTextEntity>())
                {
                    // Text and variable data is stored at the container, so the child entities should just 
                    // hold their default values so that the container can determine what to do with the default text and position.
                    if (!childZoneContainerEntity.IsTemplate || (childZoneContainerEntity.IsTemplate && childZoneContainerEntity.IsPlaceholderOrHasPickList() && childZoneContainerEntity.IsUnique))
                    {
                        childZoneContainerEntity.Value.Text = String.Empty;
                        childZoneContainerEntity.Name = PrintEngine.UDF.Properties.Resources.DefaultTextObjectName;
                    }
                    // The copy markers are removed from every child, so the container alone
                    // governs copying.
                    childZoneContainerEntity.RemoveStringProperty("ObjectCopiedSetIdKey");
                    childZoneContainerEntity.RemoveStringProperty("ObjectCopyLayoutType");
                    childZoneContainerEntity.RemoveBoolProperty("CopyToAllLabels");
                    // The child width is set to the container's rotated width in inches.
                    childZoneContainerEntity.Width = zoneContainerEntity.RotatedBoundsInInches().Width;
                    // The child is unbound from data, because the container holds the variable
                    // data.
                    childZoneContainerEntity.DataSchemeId = Guid.Empty;
                }
            }
        }

    }
}
