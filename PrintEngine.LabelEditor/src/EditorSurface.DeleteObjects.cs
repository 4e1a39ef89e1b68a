/*
 * Deletes selected or label-wide objects at the data level and then refreshes the labels through
 * UpdateLabelsToUdf. The selection-driven deletes run inside a change block. Linked or data-bound
 * entities are split off while being deleted, the bulk delete gathers every selected entity per
 * region before clearing the selection and also drops data scheme column info, and the date/time
 * delete filters by entity kind. CanDeleteSelectedObjects reports whether any label holds a
 * selected shape.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PrintEngine.LabelEditor.CommandHistory;
using PrintEngine.UDF;
using PrintEngine.UDF.Databinding;

namespace PrintEngine.LabelEditor
{
    public partial class EditorSurface
    {
        #region Delete Objects

        /// <summary>
        /// Delete the current selection and split any connect objects 
        /// into full objects aka change them into fixed print.
        /// </summary>
        public void DeleteSelectedObjectsAndSplitIfLinked()
        {
            using (DeclareChangeBlock())
            {
                foreach (int selectedLabelNumber in this.SelectedLabelSurfaceNumbers)
                {
                    foreach (Region region in Regions)
                    {
                        // The selection is copied into an array ordered from highest to lowest
                        // ZOrder before any entity is deleted, so deletions do not change the
                        // sequence being walked.
                        foreach (EntityBase entity in this.SelectionManager.GetSelectedEntitiesOnLabel(selectedLabelNumber, region).OrderByDescending(e => e.ZOrder).ToArray())
                        {
                            // Data-bound or linked entities are split with delete, passing this
                            // label number as both range ends; other entities are deleted without
                            // their linked items.
                            if ((entity.SupportsDataBinding && ((IDataBoundEntity)entity).IsDataBound)
                                || region.IsLabelEntityLinked(entity))
                            {
                                SplitLinkedObjectsWithDelete(region, entity, selectedLabelNumber, selectedLabelNumber, true);
                            }
                            else
                            {
                                DeleteShapeAtDataLevel(region, entity, false);
                            }
                        }
                    }
                }
            }

            // Labels are pushed to UDF once, after the change block closes.
            UpdateLabelsToUdf();
        }

        /// <summary>
        /// Deletes all selected objects across all label number.
        /// </summary>
        /// <param name="shouldPushRemovedDbDataSourceHistoryItem"></param>
        /// <param name="shouldDeleteBarcodesAssociatedWithSelectedHrText"></param>
        public void DeleteSelectedObjects(bool shouldPushRemovedDbDataSourceHistoryItem = true, bool shouldDeleteBarcodesAssociatedWithSelectedHrText = false)
        {
            using (DeclareChangeBlock())
            {
                CloseOpenShapes();

                // Entities are gathered for every region and selected label before anything
                // changes, because DeselectAllShapes below clears the selection the lookup reads.
                // Each region gets a list, even an empty one.
                Dictionary<Region, List<EntityBase>> entitiesToDelete = new Dictionary<Region, List<EntityBase>>();

                // Collect the entities to delete
                foreach (Region region in Regions)
                {
                    var regionEntities = new List<EntityBase>();
                    entitiesToDelete.Add(region, regionEntities);

                    foreach (int selectedLabelNumber in this.SelectedLabelSurfaceNumbers)
                    {
                        regionEntities.AddRange(this.SelectionManager.GetSelectedEntitiesOnLabel(selectedLabelNumber, region));
                    }
                }

                DeselectAllShapes();

                // Selection-changed notifications are held back while entities are removed.
                using (SelectionChangedController.SuppressSelectionChanged())
                {
                    foreach (KeyValuePair<Region, List<EntityBase>> entry in entitiesToDelete)
                    {
                        foreach (EntityBase entity in entry.Value)
                        {
                            IDataBoundEntity dbEntity = entity as IDataBoundEntity;
                            if (dbEntity != null)
                            {
                                // Data-bound entities first have their column info removed from
                                // the data scheme; then the region's entities are deleted
                                // together, with the caller's flags passed through.
                                PlaceAllRemoveColumnFromDataScheme(dbEntity);
                            }
                        }

                        DeleteEntities(entry.Key, entry.Value.ToArray(), true, shouldPushRemovedDbDataSourceHistoryItem, shouldDeleteBarcodesAssociatedWithSelectedHrText);
                    }
                }
            }

            UpdateLabelsToUdf();
            SetAllPrintableVisuals();
        }

        private void PlaceAllRemoveColumnFromDataScheme(IDataBoundEntity dbEntity)
        {
            // Column info is removed only when the scheme exists, has more than one column and
            // DataColumn is a valid index into TableToUse.Columns; ElementAtOrDefault yields null
            // out of range, so DataColumn 5 against three columns removes nothing, and a scheme's
            // only column is kept.
            var DataScheme = dbEntity.ParentRegion.OwnerDesign.GetDataScheme(dbEntity.DataSchemeId);
            if (DataScheme != null && DataScheme.Columns.Count() > 1 && DataScheme.TableToUse.Columns.ElementAtOrDefault(dbEntity.DataColumn) != null)
            {
                var col = DataScheme.TableToUse.Columns[dbEntity.DataColumn];
                DataScheme.RemoveUdfDataColumnInfo(col);
            }
        }

        /// <summary>
        /// Deletes all the shapes on the given label number.
        /// </summary>
        /// <param name="labelNum">The label number.</param>
        /// <param name="deleteLinkedItems">Whether to delete associated items. (duplicate/mirror text, associated barcode, linked barcode)</param>
        public void DeleteAllObjectsOnLabel(int labelNum, bool deleteLinkedItems)
        {
            foreach (UDF.Region region in Regions)
            {
                LabelContent content = region.LabelContents.Find(labelNum);
                if (content != null)
                {
                    // The entities are copied to an array first because each deletion changes
                    // LabelEntities. No change block is declared here.
                    EntityBase[] entities = content.LabelEntities.ToArray();

                    for (int i = 0; i < entities.Length; i++)
                    {
                        DeleteShapeAtDataLevel(region, entities[i], deleteLinkedItems);
                    }
                }
            }

            UpdateLabelsToUdf();
        }

        /// <summary>
        /// Deletes the selected Date/Time objects.
        /// </summary>
        public void DeleteSelectedDateTimeObjects()
        {
            using (DeclareChangeBlock())
            {
                // Open shapes are closed before the selection is read.
                CloseOpenShapes();
                foreach (int selectedLabelNumber in SelectedLabelSurfaceNumbers)
                {
                    foreach (UDF.Region region in Regions)
                    {
                        // ToList takes a snapshot before deletion; only the selected date and
                        // time entities are deleted.
                        foreach (EntityBase entity in this.SelectionManager.GetSelectedEntitiesOnLabel(selectedLabelNumber, region).Where(e => e.IsDateTimeEntity(LabelDesign)).ToList())
                        {
                            DeleteShapeAtDataLevel(region, entity, false);
                        }
                    }
                }
            }

            UpdateLabelsToUdf();
            SetAllPrintableVisuals();
        }

        /// <summary>
        /// Gets a value indicating whether [can delete selected objects].
        /// </summary>
        /// <value>
        /// <c>true</c> if [can delete selected objects]; otherwise, <c>false</c>.
        /// </value>
        public bool CanDeleteSelectedObjects()
        {
            // Nothing can be deleted while the move tool is active.
            if (Label.CurrentTool is MoveTool)
            {
                return false;
            }

            bool value = false;
            // Each child is cast to LabelSurface and every label is checked; any label with a
            // selected shape makes the result true, and the scan does not stop early.
            for (int i = 0; i < InternalChildren.Count; i++)
            {
                foreach (Label label in ((LabelSurface)InternalChildren[i]).Labels)
                {
                    if (label.SelectionGroup.Shapes.Count > 0)
                    {
                        value = true;
                    }
                }
            }

            return value;
        }
        #endregion
    }
}
