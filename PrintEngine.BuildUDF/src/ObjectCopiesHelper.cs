/*
 * Finds, creates, deletes and rebuilds copies of label entities, where the copies are tied
 * together by the "ObjectCopiedSetIdKey" and "ObjectCopyLayoutType" string properties. The public
 * copy, delete and update methods check design.IsLineMode() and hand off to a graphic-mode or
 * line-mode private method, collecting added and removed entities in one
 * CreatedAndDeletedEntityModel that is returned to the caller. Graphic mode clones a whole entity
 * onto each target label, and for barcodes also clones its human-readable text entities. Line mode
 * instead replaces a single line inside the matching zone container on each target label. Deletion
 * locates copies through GetRelatedEntities, while updating clones the sources, calls the caller's
 * deleteOriginalSet callback, re-adds the clones and then copies them again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using PrintEngine.UDF;
using PrintEngine.UDF.Databinding;
using PrintEngine.UDF.Extensions;
using PrintEngine.UDF.Logic;

namespace PrintEngine.BuildUDF
{
	/// <summary>
	/// Declares no fields, so all shared state lives in the entities' dynamic properties and in the
	/// design's regions.
	/// </summary>
	public static class ObjectCopiesHelper
	{
		/// <summary>
		/// Walks every region of the design and returns each non-container entity whose copied id
		/// equals the source's. The source is left out by ID. Throws ArgumentException for a null
		/// source and returns an empty list when the source carries no copied id.
		/// </summary>
		public static IEnumerable<EntityBase> GetRelatedEntities(this Design design, EntityBase sourceEntity)
		{
			var relatedObjects = new List<EntityBase>();
			Guid initialCopiedId = Guid.Empty;
			Guid currentCopiedId = Guid.Empty;

			if (sourceEntity == null)
			{
				throw new ArgumentException("sourceEntity cannot be null");
			}

			// An entity with no copied id has no related copies, so the region scan is skipped.
			if (sourceEntity.GetObjectCopiedId(out initialCopiedId) == false)
			{
				return relatedObjects;
			}

			foreach (Region r in design.Regions)
			{
				foreach (EntityBase e in r.LabelEntities.GetNonContainerEntities())
				{
					if (e.GetObjectCopiedId(out currentCopiedId) == true
						&& currentCopiedId == initialCopiedId
						&& e.ID != sourceEntity.ID)
					{
						relatedObjects.Add(e);
					}
				}
			}

			return relatedObjects;
		}

		/// <summary>
		/// Resolves the design through the entity's region, throwing ArgumentNullException when the
		/// region has no owner design.
		/// </summary>
		public static IEnumerable<EntityBase> GetRelatedEntities(this EntityBase sourceEntity)
		{
			Design design = sourceEntity.ParentRegion.OwnerDesign;

			if(design == null)
			{
				throw new ArgumentNullException("Design Is null");
			}

			return design.GetRelatedEntities(sourceEntity);
		}

		/// <summary>
		/// Creates copies of the source on the target labels using the path that fits the design's
		/// mode. The returned model lists every entity added.
		/// </summary>
		public static CreatedAndDeletedEntityModel CopyObject(this Design design, EntityBase sourceEntity, IList<int> TargetLabelNumbers, ObjectCopyLayoutType layoutType, int? objectCopyStepNumber)
		{
			var createdDeletedEntities = new CreatedAndDeletedEntityModel();
			if (design.IsLineMode())
			{
				design.CopyObjectLineMode(sourceEntity, TargetLabelNumbers, layoutType, objectCopyStepNumber, createdDeletedEntities);
			}
			else
			{
				design.CopyObjectGraphicMode(sourceEntity, TargetLabelNumbers, layoutType, objectCopyStepNumber, createdDeletedEntities);
			}

			return createdDeletedEntities;
		}

		/// <summary>
		/// Runs the per-entity overload for each source, sharing one model so the caller gets a
		/// single combined record.
		/// </summary>
		public static CreatedAndDeletedEntityModel DeleteRelatedCopiedEntities(this Design design, IEnumerable<EntityBase> sourceEntities)
		{
			var createdDeletedEntities = new CreatedAndDeletedEntityModel();
			foreach (EntityBase sourceEntity in sourceEntities)
			{
                DeleteRelatedCopiedEntities(design, sourceEntity, createdDeletedEntities);
			}

            return createdDeletedEntities;
		}

		public static void DeleteRelatedCopiedEntities(this Design design, EntityBase sourceEntity, CreatedAndDeletedEntityModel createdDeletedEntities)
		{
			// Entities that were never copied are left untouched and add nothing to the model.
			if (!sourceEntity.IsEntityObjectCopied())
			{
				return;
			}

			if (design.IsLineMode())
			{
				design.DeleteCopiesOfObjectLineMode(sourceEntity, createdDeletedEntities);
			}
			else
			{
				design.DeleteObjectGraphicMode(sourceEntity, createdDeletedEntities);
			}
		}

		/// <summary>
		/// The chosen mode method calls deleteOriginalSet after it has cloned the sources and
		/// before it adds them back. The caller's callback therefore runs in the middle of this
		/// operation.
		/// </summary>
		public static CreatedAndDeletedEntityModel UpdateCopiedObject(this Design design, IEnumerable<EntityBase> sourceEntities, IList<int> TargetLabelNumbers, ObjectCopyLayoutType layoutType, int objectCopyStepNumber, Action<bool, bool> deleteOriginalSet)
		{
			var createdDeletedEntities = new CreatedAndDeletedEntityModel();
			if (design.IsLineMode())
			{
				design.UpdateObjectCopiedEntityLineMode(sourceEntities, TargetLabelNumbers, layoutType, objectCopyStepNumber, deleteOriginalSet, createdDeletedEntities);
			}
			else
			{
				design.UpdateObjectCopiedEntityGraphicMode(sourceEntities, TargetLabelNumbers, layoutType, objectCopyStepNumber, deleteOriginalSet, createdDeletedEntities);
			}

			return createdDeletedEntities;
		}

		/// <summary>
		/// Only checks its arguments, throwing ArgumentException when the design, source or label
		/// list is null or the label list is empty.
		/// </summary>
		public static void UpdateObjectCopyLayoutType(this Design design, EntityBase sourceEntity, IList<int> TargetLabelNumbers, ObjectCopyLayoutType layoutType)
		{
			if (design == null
				|| sourceEntity == null
				|| TargetLabelNumbers == null
				|| TargetLabelNumbers.Any() == false)
			{
				throw new ArgumentException();
			}
		}

		private static void CopyObjectGraphicMode(this Design design, IEnumerable<EntityBase> sourceEntities, IList<int> TargetLabelNumbers, ObjectCopyLayoutType layoutType, int? objectCopyStepNumber, CreatedAndDeletedEntityModel createdAndDeletedEntities)
		{
			foreach (EntityBase sourceEntity in sourceEntities)
			{
				CopyObjectGraphicMode(design, sourceEntity, TargetLabelNumbers, layoutType, objectCopyStepNumber, createdAndDeletedEntities);
			}
		}

		/// <summary>
		/// Marks the source with a new set id and layout type, then adds one clone to each target
		/// label in the source's region and records each clone as created. Entities that are not
		/// EntityWithDynamicProperties are not copied, although for ExtendLabelCount the label
		/// contents are still created first.
		/// </summary>
		private static void CopyObjectGraphicMode(this Design design, EntityBase sourceEntity, IList<int> TargetLabelNumbers, ObjectCopyLayoutType layoutType, int? objectCopyStepNumber, CreatedAndDeletedEntityModel createdAndDeletedEntities)
		{
			if (layoutType == ObjectCopyLayoutType.ExtendLabelCount)
			{
				//create the label contents, if required, for the entity they are copying to
				UdfLabelContentHelper.CreateLabelContentsForData(design, TargetLabelNumbers, objectCopyStepNumber);
			}

			EntityWithDynamicProperties sourceEntityWithProperties = sourceEntity as EntityWithDynamicProperties;

			//entity does not allow copies
			if (sourceEntityWithProperties == null)
			{
				return;
			}

            // The step number is stored on the source only for a StepLabel copy with no target
            // labels.
            if (TargetLabelNumbers.Count == 0 && layoutType == ObjectCopyLayoutType.StepLabel)
            {
                sourceEntityWithProperties.SetProperty("ObjectCopyStepNumber", objectCopyStepNumber.ToString());
            }

			bool entityHasHREntities = sourceEntity.HasHumanReadableEntities();

			// A new Guid is made per call, so each copy operation forms its own set. The
			// properties are set on the source and its human-readable entities before the loop
			// below clones the source.
			Guid newCopiedSetId = Guid.NewGuid();
			//set copy ID for object to be copied
			IEnumerable<RichTextEntity> humanReadableentities = new List<RichTextEntity>();
			if (entityHasHREntities)
			{
				humanReadableentities = sourceEntity.GetAllHumanReadableEntities();
				foreach (RichTextEntity h in humanReadableentities)
				{
                    h.SetProperty("ObjectCopiedSetIdKey", newCopiedSetId.ToString());
                    h.SetProperty("ObjectCopyLayoutType", layoutType.ToString());
				}
			}

            sourceEntityWithProperties.SetProperty("ObjectCopiedSetIdKey", newCopiedSetId.ToString());
            sourceEntityWithProperties.SetProperty("ObjectCopyLayoutType", layoutType.ToString());
			Region parentRegion = sourceEntity.ParentRegion;
			foreach (int labelNumber in TargetLabelNumbers)
			{
				if (TargetLabelNumbers.Contains(labelNumber))
				{
					EntityWithDynamicProperties copyToEntity = (EntityWithDynamicProperties)((EntityBase)sourceEntityWithProperties).Clone();
					// ZOrder is read from the clone before AddLabelEntity and written back after
					// it, so the clone ends with the z-order it was cloned with.
					double copyZOrder = copyToEntity.ZOrder;
					parentRegion.AddLabelEntity(copyToEntity, labelNumber);
					copyToEntity.ZOrder = copyZOrder;
                    // DeletedEntity is used here as the record of a created entity, with its
                    // region and label number and no zone or wiremark cutoff.
                    createdAndDeletedEntities.CreatedEntities.Add(new DeletedEntity(copyToEntity, parentRegion, labelNumber, null, null));
					// A cloned barcode drops its human-readable list and gets fresh clones of the
					// source's text entities on the same label, so each copy refers to its own
					// text rather than the source's.
					if (entityHasHREntities && copyToEntity is BarcodeEntity)
					{
						BarcodeEntity copyToBarcode = copyToEntity as BarcodeEntity;
						copyToBarcode.HumanReadableEntities.Clear();
						foreach (RichTextEntity h in humanReadableentities)
						{
							RichTextEntity hr = (RichTextEntity)(((EntityBase)h).Clone());
							parentRegion.AddLabelEntity(hr, labelNumber);
                            createdAndDeletedEntities.CreatedEntities.Add(new DeletedEntity(hr, parentRegion, labelNumber, null, null));
							if (copyToBarcode != null)
							{
								copyToBarcode.HumanReadableEntities.Add(hr.ID);
							}
						}
					}
				}
			}
            // Sorting runs once after all clones are added, rather than after each add.
            parentRegion.SortByZOrder();
		}

		private static void CopyObjectLineMode(this Design design, IEnumerable<EntityBase> sourceEntities, IList<int> TargetLabelNumbers, ObjectCopyLayoutType layoutType, int? objectCopyStepNumber, CreatedAndDeletedEntityModel createdAndDeletedEntities)
		{
			foreach (EntityBase sourceEntity in sourceEntities)
			{
				CopyObjectLineMode(design, sourceEntity, TargetLabelNumbers, layoutType, objectCopyStepNumber, createdAndDeletedEntities);
			}
		}

		/// <summary>
		/// Copies a text line into the same zone, by ZoneId, and the same line number on each
		/// target label. The source must be a RichTextEntity whose parent is a ZoneContainerEntity,
		/// or ArgumentNullException is thrown.
		/// </summary>
		private static void CopyObjectLineMode(this Design design, EntityBase sourceEntity, IList<int> TargetLabelNumbers, ObjectCopyLayoutType layoutType, int? objectCopyStepNumber, CreatedAndDeletedEntityModel createdAndDeletedEntities)
		{
			RichTextEntity sourceRTE = sourceEntity as RichTextEntity;
			ZoneContainerEntity sourceZone = sourceRTE?.Parent as ZoneContainerEntity;

			if (sourceRTE == null
				|| sourceZone == null)
			{
				throw new ArgumentNullException();
			}

			// Unlike graphic mode, the step number is stored when there are zero or one target
			// labels.
			if (TargetLabelNumbers.Count <= 1 && layoutType == ObjectCopyLayoutType.StepLabel)
			{
				sourceRTE.SetProperty("ObjectCopyStepNumber", objectCopyStepNumber.ToString());
			}

			sourceRTE.SetProperty("ObjectCopiedSetIdKey", Guid.NewGuid().ToString());
			sourceRTE.SetProperty("ObjectCopyLayoutType", layoutType.ToString());

			// For ExtendLabelCount, the last label index needed is computed from the highest
			// target plus one. Label contents are generated only when that label does not exist
			// yet.
			if (layoutType == ObjectCopyLayoutType.ExtendLabelCount && TargetLabelNumbers.Any())
			{
				int targetLabelIndex = TargetLabelNumbers.Min();
				int lastLabelIndexNeeded = UdfLabelContentHelper.CalculateLastNeededLabelIndex(design.FirstSide, TargetLabelNumbers.Max() + 1);
				if (design.FirstSide.LabelContents.Find(lastLabelIndexNeeded) == null)
				{
					// The first generated label is moved back by the step number. With min target
					// 5 and step 2, the first subtraction gives 3 and the second gives 1. With
					// step 1, only the second subtraction applies, giving 4. A null or zero step
					// keeps the minimum.
					if (objectCopyStepNumber != null)
					{
						if (objectCopyStepNumber != 0)
						{
							if (objectCopyStepNumber > 1)
							{
								targetLabelIndex = targetLabelIndex - objectCopyStepNumber.Value;
							}

							if (targetLabelIndex - objectCopyStepNumber.Value >= 0)
							{
								targetLabelIndex -= objectCopyStepNumber.Value;
							}
						}
					}
					// Labels between targetLabelIndex+1 and lastLabelIndexNeeded-1 are generated
					// in EmptyEntities mode. The last needed label is then generated in its own
					// call without that mode argument.
					var contentCollection = LabelContentFactory.GetSampleLabelContentCollection(targetLabelIndex + 1, lastLabelIndexNeeded - 1, LabelContentGenerationMode.EmptyEntities, targetLabelIndex);
					UdfLabelContentHelper.CreateLabelContentsForData(design, contentCollection, true);
					var newContentCollection = LabelContentFactory.GetSampleLabelContentCollection(lastLabelIndexNeeded, lastLabelIndexNeeded);
					UdfLabelContentHelper.CreateLabelContentsForData(design, newContentCollection, true);
				}
			}
            foreach (int labelNumber in TargetLabelNumbers)
            {
                // Each target label gets its own clone. The label is looked up by number in the
                // clone's region, and the zone is matched by the source zone's ZoneId.
                RichTextEntity clonedRichTextEntity = ((EntityBase)sourceRTE).Clone() as RichTextEntity;
                LabelContent label = clonedRichTextEntity.ParentRegion.LabelContents.Find(labelNumber);
                ZoneContainerEntity targetZone = label.LabelEntities.FindZoneContainer(sourceZone.ZoneId);
                // SingleOrDefault returns null when no line has this number and throws if more
                // than one does.
                EntityBase sourceRTEOnTarget = targetZone.LabelEntities.Where(e => (e as RichTextEntity).LineNumber == clonedRichTextEntity.LineNumber).SingleOrDefault();

                // When the target zone has no line at this number, lines are appended until it
                // should exist. For example, with LineNumber 4 and 3 entities, 4-(3-1)=2 lines are
                // added. Adding stops early when AddLineIfFits returns null, so the lookup below
                // can still come back empty.
                if (sourceRTEOnTarget == null)
                {
                    clonedRichTextEntity.Parent = targetZone;
                    var linesToAdd = clonedRichTextEntity.LineNumber - (targetZone.LabelEntities.Count() - 1);
                    if (linesToAdd < 0)
                    {
                        linesToAdd = 0;
                    }
                    for (int x = 0; x < linesToAdd; x++)
                    {
                        RichTextEntity newLine = targetZone.AddLineIfFits();
                        if (newLine == null)
                        {
                            break;
                        }
                        int? wireMarkCutoffLine = null;
                        if (targetZone.IsWiremarked)
                        {
                            // Each added line is recorded with the zone's current
                            // last-original-text line as its wiremark cutoff, when the zone is
                            // wiremarked.
                            wireMarkCutoffLine = targetZone.LineNumberOfLastOriginalText;
                        }
                        DeletedEntity newEntity = new DeletedEntity(newLine, targetZone.ParentRegion, label.LabelNumber, targetZone.ZoneId, wireMarkCutoffLine);
                        createdAndDeletedEntities.CreatedEntities.Add(newEntity);
                    }
                    sourceRTEOnTarget = targetZone.LabelEntities.Where(e => (e as RichTextEntity).LineNumber == clonedRichTextEntity.LineNumber).SingleOrDefault();
                }

                if (layoutType == ObjectCopyLayoutType.ExtendLabelCount)
                {
                    //force copied zone to be the same size as parent
                    targetZone.FormatParentZoneContainer(sourceRTE);
                }

                // The clone takes the target zone as its parent and the zone's vertical alignment,
                // replacing the source zone's.
                clonedRichTextEntity.Parent = targetZone;
                clonedRichTextEntity.VerticalTextAlignment = targetZone.VerticalAlignment;
                int indexOfRTE = targetZone.LabelEntities.IndexOf(sourceRTEOnTarget);
                // The replacement runs only when the target line was found and is not already the
                // clone.
                if (indexOfRTE != -1
                    && targetZone.LabelEntities[indexOfRTE] != clonedRichTextEntity)  //make sure sourceRTE does not equal new entity
                {
                    int? wireMarkCutoffLine = null;
                    if (targetZone.IsWiremarked)
                    {
                        wireMarkCutoffLine = targetZone.LineNumberOfLastOriginalText;
                        createdAndDeletedEntities.WasWireMarked = true;
                    }

                    // The old and new line are recorded with the same label, zone and cutoff, so
                    // the model describes a one-for-one swap.
                    DeletedEntity oldEntity = new DeletedEntity(targetZone.LabelEntities[indexOfRTE], targetZone.ParentRegion, label.LabelNumber, targetZone.ZoneId, wireMarkCutoffLine);
                    DeletedEntity newEntity = new DeletedEntity(clonedRichTextEntity, targetZone.ParentRegion, label.LabelNumber, targetZone.ZoneId, wireMarkCutoffLine);
                    createdAndDeletedEntities.DeletedEntities.Add(oldEntity);
                    createdAndDeletedEntities.CreatedEntities.Add(newEntity);

                    // The clone replaces the old line in place, keeping its position.
                    // LineNumberOfLastOriginalText is raised to that index if it is lower, e.g.
                    // index 4 over a value of 2 gives 4.
                    targetZone.LabelEntities[indexOfRTE] = clonedRichTextEntity;
                    if (targetZone.LineNumberOfLastOriginalText < indexOfRTE)
                    {
                        targetZone.LineNumberOfLastOriginalText = indexOfRTE;
                    }

                    // Entities are re-adjusted only when the target zone's rotation differs from
                    // the source zone's.
                    if (targetZone.Rotation != sourceZone.Rotation)
                    {
                        targetZone.AdjustEntitiesBasedOnRotation();
                    }

                    // A wiremarked zone restarts its wiremark; other zones just re-arrange their
                    // text.
                    if (targetZone.IsWiremarked)
                    {
                        targetZone.StartWireMark();
                    }
                    else
                    {
                        targetZone.ArrangeTextItems();
                    }
                }
            }
        }

		/// <summary>
		/// Removes every related copy, along with its human-readable entities, from its region and
		/// records each removal. It then strips the set properties from the source and the source's
		/// human-readable entities.
		/// </summary>
		private static void DeleteObjectGraphicMode(this Design design, EntityBase sourceEntity, CreatedAndDeletedEntityModel createdDeletedEntities)
		{
			// The related entities are put into a list first because the loop body removes
			// entities from the regions being searched.
			foreach (EntityBase copiedEntity in design.GetRelatedEntities(sourceEntity).ToList())
			{
				foreach (Region r in design.Regions)
				{
					//check to see if copied entity is in this region
					if (copiedEntity.ParentRegion == r)
					{
						//check if all HR entities need to be deleted
						if (copiedEntity.HasHumanReadableEntities())
						{
							foreach (RichTextEntity hrEntity in copiedEntity.GetAllHumanReadableEntities())
							{
								// The label number comes from the entity's first content entry.
								// First() throws if Contents is empty.
								createdDeletedEntities.DeletedEntities.Add(new DeletedEntity(hrEntity, r, hrEntity.Contents.First().LabelNumber, null, null));
								hrEntity.ParentRegion.RemoveLabelEntity(hrEntity);
							}
						}

						createdDeletedEntities.DeletedEntities.Add(new DeletedEntity(copiedEntity, r, copiedEntity.Contents.First().LabelNumber, null, null));
						r.RemoveLabelEntity(copiedEntity);
					}
				}
			}

			// The source stays in place; only the two set properties added by the copy step are
			// removed, from it and its text entities.
			if (sourceEntity.HasHumanReadableEntities())
			{
				foreach (RichTextEntity rte in sourceEntity.GetAllHumanReadableEntities())
				{
                    rte.RemoveStringProperty("ObjectCopiedSetIdKey");
                    rte.RemoveStringProperty("ObjectCopyLayoutType");
				}
			}

            EntityWithDynamicProperties sourceEntityWithProperties = sourceEntity as EntityWithDynamicProperties;
			if (sourceEntityWithProperties != null)
			{
                sourceEntityWithProperties.RemoveStringProperty("ObjectCopiedSetIdKey");
                sourceEntityWithProperties.RemoveStringProperty("ObjectCopyLayoutType");
			}
		}

		/// <summary>
		/// In line mode, copies are not removed but replaced at their line index by a blank clone.
		/// The blank clone has no set properties, no data scheme, empty text and the default text
		/// name. Both the swap-in and the swap-out are recorded.
		/// </summary>
		private static void DeleteCopiesOfObjectLineMode(this Design design, EntityBase sourceEntity, CreatedAndDeletedEntityModel createdDeletedEntities)
		{
			// Related entities are listed before the loop, and only RichTextEntity copies are
			// handled.
			foreach (RichTextEntity copiedEntity in design.GetRelatedEntities(sourceEntity).ToList().OfType<RichTextEntity>())
			{
				RichTextEntity newEntity = ((EntityBase)copiedEntity).Clone() as RichTextEntity;

				int labelNumber = copiedEntity.Contents.First().LabelNumber;

				newEntity.RemoveStringProperty("ObjectCopiedSetIdKey");
                newEntity.RemoveStringProperty("ObjectCopyLayoutType");
                newEntity.DataSchemeId = Guid.Empty;
				newEntity.Value.Text = "";
				newEntity.Name = PrintEngine.UDF.Properties.Resources.DefaultTextObjectName;
				ZoneContainerEntity copiedEntityParentZone = copiedEntity.ParentZoneContainer;

				// The swap happens only when the line number is a valid index in the zone;
				// otherwise that copy is left as it is.
				if (copiedEntityParentZone.LabelEntities.Count() > copiedEntity.LineNumber)
				{
					copiedEntityParentZone.LabelEntities[copiedEntity.LineNumber] = newEntity;
					createdDeletedEntities.CreatedEntities.Add(new DeletedEntity(newEntity, newEntity.ParentRegion, labelNumber, copiedEntityParentZone.ZoneId, null));
					createdDeletedEntities.DeletedEntities.Add(new DeletedEntity(copiedEntity, copiedEntity.ParentRegion, labelNumber, copiedEntity.ParentZoneContainer.ZoneId, null));

					//wiremark
					if (copiedEntityParentZone != null
						&& copiedEntityParentZone.IsWiremarked)
					{
						// WasWireMarked tells the caller that at least one affected zone was
						// wiremarked before its wiremark was restarted.
						createdDeletedEntities.WasWireMarked = true;
						copiedEntityParentZone.StartWireMark();
					}
				}
			}

            // The source keeps its content; only its set and layout properties are removed.
            EntityWithDynamicProperties sourceEntityAsEWDP = sourceEntity as EntityWithDynamicProperties;
			if (sourceEntityAsEWDP != null)
			{
                sourceEntityAsEWDP.RemoveStringProperty("ObjectCopiedSetIdKey");
                sourceEntityAsEWDP.RemoveStringProperty("ObjectCopyLayoutType");
			}
		}

		/// <summary>
		/// Clones each source and removes the set properties from the clone. Barcode human-readable
		/// entities are kept as they are, minus those properties. The method captures data schemes
		/// and label numbers, invokes deleteOriginalSet, re-adds everything, and then makes fresh
		/// copies of the main entities.
		/// </summary>
		private static void UpdateObjectCopiedEntityGraphicMode(this Design design, IEnumerable<EntityBase> sourceEntities, IList<int> TargetLabelNumbers, ObjectCopyLayoutType layoutType, int? objectCopyStepNumber, Action<bool, bool> deleteOriginalSet, CreatedAndDeletedEntityModel createdDeletedEntitiesTuple)
		{
			bool entitiesHaveHR = false;
			List<EntityBase> processedSourceEntities = new List<EntityBase>();
			List<EntityBase> HREntities = new List<EntityBase>();
			List<int> labelNumbers = new List<int>();
			List<UdfDataScheme> schemes = new List<UdfDataScheme>();

			EntityBase clonedEntity = null;
			BarcodeEntity sourceEntityAsBarcode = null;
			foreach (EntityBase sourceEntity in sourceEntities)
			{
				clonedEntity = sourceEntity.Clone();
				sourceEntityAsBarcode = sourceEntity as BarcodeEntity;

				((EntityWithDynamicProperties)clonedEntity).RemoveStringProperty("ObjectCopiedSetIdKey");
                ((EntityWithDynamicProperties)clonedEntity).RemoveStringProperty("ObjectCopyLayoutType");
                
				processedSourceEntities.Add(clonedEntity);
				IDataBoundEntity db = clonedEntity as IDataBoundEntity;
				if (db != null
					&& db.IsDataBound)
				{
					// Schemes are captured now, before deleteOriginalSet runs, so they can be
					// added back to the design later. A null entry keeps the schemes list aligned
					// by index.
					schemes.Add(design.GetDataScheme(db.DataSchemeId));
				}
				else
				{
					schemes.Add(null);
				}

				if (sourceEntityAsBarcode != null
					&& sourceEntityAsBarcode.HumanReadableEntities.Any())
				{
					entitiesHaveHR = true;
					IEnumerable<RichTextEntity> humanReadableentities = sourceEntity.GetAllHumanReadableEntities();
					foreach (RichTextEntity h in humanReadableentities)
					{
                        h.RemoveStringProperty("ObjectCopiedSetIdKey");
                        h.RemoveStringProperty("ObjectCopyLayoutType");
						labelNumbers.Add(h.Contents.First().LabelNumber);
						// A null scheme is added for each text entity so the schemes list keeps
						// one entry per entity added.
						schemes.Add(null);
					}
					processedSourceEntities.AddRange(humanReadableentities);
					HREntities.AddRange(humanReadableentities);
				}

				labelNumbers.Add(sourceEntity.Contents.First().LabelNumber);
			}

			//delete original set if entities are human readable
			if (entitiesHaveHR)
			{
				deleteOriginalSet(false, true);
			}
			else
			{
				deleteOriginalSet(false, false);
			}

			int index = 0;
			foreach (EntityBase entity in processedSourceEntities.Union(HREntities))
			{
				IDataBoundEntity dbEntity = entity as IDataBoundEntity;
				// The schemes and labelNumbers lists are read by the same running index as the
				// entities, so their order must match the order the entities were added.
				UdfDataScheme scheme = schemes[index];

				if (dbEntity != null
					&& dbEntity.IsDataBound
					&& scheme != null)
				{
					design.AddDataScheme(scheme);
				}

				// GenerateEmptyLabelContents is turned off only for this add, and the region's
				// previous setting is restored straight after.
				bool currentGenerateWarnings = entity.ParentRegion.GenerateEmptyLabelContents;
				entity.ParentRegion.GenerateEmptyLabelContents = false;
				entity.ParentRegion.AddLabelEntity(entity, labelNumbers[index]);
				entity.ParentRegion.GenerateEmptyLabelContents = currentGenerateWarnings;
				createdDeletedEntitiesTuple.CreatedEntities.Add(new DeletedEntity(entity, entity.ParentRegion, labelNumbers[index], null, null));
				index++;
			}

			// Text entities are dropped from the list by ID, so the copy step gets only main
			// entities. It then clones barcode text entities on its own.
			foreach (EntityBase hrEntity in HREntities)
			{
				processedSourceEntities.RemoveAll(x => x.ID == hrEntity.ID);
			}

			CopyObjectGraphicMode(design, processedSourceEntities, TargetLabelNumbers, layoutType, objectCopyStepNumber, createdDeletedEntitiesTuple);
		}

		/// <summary>
		/// Re-adds clones of the sources, with all property collections cleared, into their
		/// original label and zone after deleteOriginalSet has run. It then copies them again in
		/// line mode. The three lists are filled and read by the same index.
		/// </summary>
		private static void UpdateObjectCopiedEntityLineMode(this Design design, IEnumerable<EntityBase> sourceEntities, IList<int> TargetLabelNumbers, ObjectCopyLayoutType layoutType, int? objectCopyStepNumber, Action<bool, bool> deleteOriginalSet, CreatedAndDeletedEntityModel createdDeletedEntitiesTuple)
		{
			List<EntityBase> processedSourceEntities = new List<EntityBase>();
			List<int> labelNumbers = new List<int>();
			List<Guid> zones = new List<Guid>();
			List<UdfDataScheme> schemes = new List<UdfDataScheme>();

			EntityBase clonedEntity = null;
			foreach (EntityBase sourceEntity in sourceEntities)
			{
				if (sourceEntity is RichTextEntity
					&& (sourceEntity as RichTextEntity).IsWiremarkGenerated())
				{
					continue; //dont update wiremark drop due to ripple updating sourcezone that triggers dropupdate
				}
				else
				{
					clonedEntity = sourceEntity.Clone();
					IDataBoundEntity db = clonedEntity as IDataBoundEntity;
					if (db != null
						&& db.IsDataBound)
					{
						schemes.Add(design.GetDataScheme(db.DataSchemeId));
					}
					else
					{
						schemes.Add(null);
					}

					((EntityWithDynamicProperties)clonedEntity).ClearAllPropertyCollections();
					processedSourceEntities.Add(clonedEntity);
					labelNumbers.Add(sourceEntity.Contents.First().LabelNumber);
					// The zone id is saved because the clone is re-added by label number and zone
					// id once the originals are gone.
					zones.Add((sourceEntity.Parent as ZoneContainerEntity).ZoneId);
				}
			}

			//delete original set before adding to not overwrite the new entities
			deleteOriginalSet(false, false);

			int index = 0;
			foreach (EntityBase entity in processedSourceEntities)
			{
				IDataBoundEntity dbEntity = entity as IDataBoundEntity;
				UdfDataScheme scheme = schemes[index];

				if (dbEntity != null
					&& dbEntity.IsDataBound
					&& scheme != null)
				{
					design.AddDataScheme(scheme);
				}

				entity.ParentRegion.AddLabelEntity(entity, labelNumbers[index], zones[index]);
				createdDeletedEntitiesTuple.CreatedEntities.Add(new DeletedEntity(entity, entity.ParentRegion, labelNumbers[index], zones[index], null));

				// The clone's parent is set to the zone found by label and zone id.
				// CopyObjectLineMode needs each clone to be a RichTextEntity whose Parent is a
				// ZoneContainerEntity, or it throws ArgumentNullException.
				ZoneContainerEntity zone = entity.ParentRegion.LabelContents.Find(labelNumbers[index])
														.LabelEntities.FindZoneContainer(zones[index]);
				entity.Parent = zone;

				ZoneContainerEntity zoneContainerEntity = entity.Parent as ZoneContainerEntity;
				if (zoneContainerEntity != null
					&& zoneContainerEntity.IsWiremarked)
				{
					// Each re-added line causes a wiremark restart or a text re-arrange in its
					// zone before the next clone is added.
					zoneContainerEntity.StartWireMark();
				}
				else
				{
					zoneContainerEntity.ArrangeTextItems();
				}
				index += 1;
			}

			// The re-added clones become the new sources, each getting a fresh set id.
			CopyObjectLineMode(design, processedSourceEntities, TargetLabelNumbers, layoutType, objectCopyStepNumber, createdDeletedEntitiesTuple);
		}
	}
}
