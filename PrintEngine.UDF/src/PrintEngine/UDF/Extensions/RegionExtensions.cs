using PrintEngine.Common.Framework.Extensions;
using PrintEngine.UDF.Databinding;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace PrintEngine.UDF.Extensions
{
	/// <summary>
	/// Provides extensions to <see cref="Region"/>.
	/// </summary>
	public static class RegionExtensions
	{
		/// <summary>
		/// Returns the matching <see cref="EntityBase"/> for a given Guid.
		/// </summary>
		/// <param name="source">Region to search for the <see cref="EntityBase"/> in.</param>
		/// <param name="id">Guid identifying the object to find.</param>
		public static EntityBase Find(this Region source, Guid id)
		{
			if (source == null) return null;

			// First check the top-level entities...
			var entity = source.LabelEntities.SingleOrDefault(x => x.ID == id);

			// ...then the entities in containers
			if (entity == null)
				entity = source.LabelEntities.GetNonContainerEntities().SingleOrDefault(x => x.ID == id);

			// Simply return null if not found.
			return entity;
		}

		/// <summary>
		/// Fully remove an entity, including data schemes if necessary 
		/// </summary>
		/// <param name="sourceRegions">The region object</param>
		/// <param name="labelEntity">the entity to delete</param>
		/// <param name="deleteAllLinkedToDataItem">if its a data bound gedeleteAllLinkedToDataItem if set to <c>false</c> only one entity are deleted, if <c> true</c> all based on the same data item</param>
		public static IEnumerable<DeletedEntity> DeleteEntityAndDataScheme(this Region sourceRegions, EntityBase labelEntity, bool deleteAllLinkedToDataItem)
		{
			var deletedEntities = new List<DeletedEntity>();

			// Nothing is deleted and an empty list comes back when the entity is not found on any
			// label.
			if (sourceRegions.LabelContents.FindLabelEntity(labelEntity).Labels.Any())
			{
				var entitiesToDelete = new List<EntityBase>();
				entitiesToDelete.Add(labelEntity);
				// Label number 0 is used when the entity has no contents.
				int labelNumber = labelEntity.Contents.FirstOrDefault()?.LabelNumber ?? 0;

				// Entities in a zone record the zone id, and wiremarked zones also record the last
				// original text line, so the deletion can be restored into the same zone.
				if (labelEntity.Parent is ZoneContainerEntity)
				{
					if (((ZoneContainerEntity)labelEntity.Parent).IsWiremarked)
						deletedEntities.Add(new DeletedEntity(labelEntity, sourceRegions,
							labelNumber, ((ZoneContainerEntity)labelEntity.Parent).ZoneId,
							((ZoneContainerEntity)labelEntity.Parent).LineNumberOfLastOriginalText));
					else
						deletedEntities.Add(new DeletedEntity(labelEntity, sourceRegions, labelNumber, 
							((ZoneContainerEntity)labelEntity.Parent).ZoneId));
				}
				else
				{
					deletedEntities.Add(new DeletedEntity(labelEntity, sourceRegions, labelNumber));

					// Only entities outside a zone pull in their linked human readable entities.
					var humanReadablesToDelete = labelEntity.GetHumanReadableEntitiesToDelete(sourceRegions);
					if (humanReadablesToDelete.Count() > 0)
					{
						entitiesToDelete.AddRange(humanReadablesToDelete.Select(de => de.LabelEntity).ToList());
						deletedEntities.AddRange(humanReadablesToDelete);
					}
				}

				var labelDataBoundEntity = labelEntity as IDataBoundEntity;
				// When asked, every entity bound to the same scheme, column and column format is
				// deleted too, across all labels.
				if (deleteAllLinkedToDataItem && labelDataBoundEntity != null && labelDataBoundEntity.IsDataBound)
				{
					foreach (var labelContent in sourceRegions.LabelContents)
					{
						foreach (var entity in labelContent.LabelEntities.GetNonContainerEntities<IDataBoundEntity>())
						{
							if (entity.DataSchemeId == labelDataBoundEntity.DataSchemeId
								&& entity.DataColumn == labelDataBoundEntity.DataColumn
								&& entity.ColumnFormatIndex == labelDataBoundEntity.ColumnFormatIndex)
							{
								var ent = entity as EntityBase;
								if (ent == null) continue;

								// Checking the list stops an entity from being recorded twice when
								// it matches on more than one label.
								if (!entitiesToDelete.Contains(ent))
								{
									entitiesToDelete.Add(ent);

									if (ent.Parent == null)
									{
										deletedEntities.Add(new DeletedEntity(ent, sourceRegions, labelContent.LabelNumber));
										var humanReadablesToDelete = ent.GetHumanReadableEntitiesToDelete(sourceRegions);
										if (humanReadablesToDelete.Count() > 0)
										{
											entitiesToDelete.AddRange(humanReadablesToDelete.Select(de => de.LabelEntity).ToList());
											deletedEntities.AddRange(humanReadablesToDelete);
										}
									}
									else if (ent.Parent is ZoneContainerEntity)
									{
										if (((ZoneContainerEntity)ent.Parent).IsWiremarked)
											deletedEntities.Add(new DeletedEntity(ent, sourceRegions,
												labelContent.LabelNumber, ((ZoneContainerEntity)ent.Parent).ZoneId,
												((ZoneContainerEntity)ent.Parent).LineNumberOfLastOriginalText));
										else
											deletedEntities.Add(new DeletedEntity(ent, sourceRegions,
												labelContent.LabelNumber, ((ZoneContainerEntity)ent.Parent).ZoneId));
									}
								}
							}
						}
					}
				}

				foreach (var entity in entitiesToDelete)
				{
					// Entities already removed, such as human readables deleted with their owner,
					// match no label and are skipped.
					var labelContents = sourceRegions.LabelContents.Where(c => c.LabelEntities.GetNonContainerEntities().Contains(entity));
					var labelList = labelContents.ToList();

					// Skipping here also avoids removing an entity twice.
					if (labelList.Count == 0)
						continue;


					// Zone entities must be removed through their zone id; others are removed from
					// the region directly.
					var zoneIdToDeleteFrom = sourceRegions.LabelContents.FindZoneIdByLabelEntity(entity);
					if (zoneIdToDeleteFrom != null)
						sourceRegions.RemoveLabelEntity(entity, zoneIdToDeleteFrom.Value, true);
					else
						sourceRegions.RemoveLabelEntity(entity);

					// Check wiremarked text lines in all labels...if text's LineNumberInBtw is greater than the TextSectionLinesCount, then delete
					foreach (var labelContent in labelList)
					{
						var zoneContainer = (ZoneContainerEntity)null;
						LabelRange labelNumberChecker = new LabelRange();
						labelNumberChecker.AddLabel(labelContent.LabelNumber);
						if (zoneIdToDeleteFrom != null)
							zoneContainer = labelContent.LabelEntities.FindZoneContainer(zoneIdToDeleteFrom.Value);

						if (zoneContainer != null && zoneContainer.IsWiremarked)
						{
							// is wiremarked
							foreach (var richText in labelContent.LabelEntities.GetNonContainerEntities().ToArray())
							{
								var richTextLoop = richText as RichTextEntity;
								if (richTextLoop != null) // don't want barcodes!
								{
									// In a wiremarked zone, text lines below the last original
									// text line are removed from this label.
									if (richTextLoop.LineNumber > zoneContainer.LineNumberOfLastOriginalText)
									{
										sourceRegions.RemoveLabelEntity(richTextLoop, labelContent.LabelNumber, (Guid)zoneIdToDeleteFrom, true);
									}
								}
							}
						}
						int? lastWiremarkedLineFromHaveLabelBeenSet = null;
						if (zoneContainer != null && zoneContainer.IsWiremarked)
							lastWiremarkedLineFromHaveLabelBeenSet = zoneContainer.LineNumberOfLastOriginalText;
					}

					// This check uses the entity passed in, not the loop entity, so the scheme is
					// removed only when it is no longer used.
					if (labelEntity.SupportsDataBinding && ((IDataBoundEntity)labelEntity).IsDataBound)
					{
						// clean up the wiremark item in labelEntity
						var design = labelEntity.ParentRegion.OwnerDesign;
						UdfDataScheme dataScheme = design.GetDataScheme(((IDataBoundEntity)labelEntity).DataSchemeId);
						if (dataScheme != null)
						{
							design.RemoveSchemeIfNotUsed(dataScheme.SchemeId);
						}
					}
				}
			}
			return deletedEntities;
		}

		/// <summary>
		/// Gets all entities linked to entity in a mirror relationship
		/// </summary>
		/// <param name="sourceRegion">The region.</param>
		/// <param name="entity">The entity.</param>
		public static EntityWithDynamicProperties[] GetAllMirrorLinkedEntities(this Region sourceRegion, EntityBase entity)
		{
			// Returns every entity whose mirror link ids include the given entity's ID; the entity
			// itself is left out unless it links to itself.
			return sourceRegion.LabelEntities.GetNonContainerEntities()
				.OfType<EntityWithDynamicProperties>().Where(e => e.GetMirrorLinkedEntityIds().Contains(entity.ID)).ToArray();
		}

		/// <summary>
		/// Ensures mirrored links are set for rich text entities in zone containers
		/// </summary>
		/// <param name="sourceRegion">The source region.</param>
		/// <param name="labelContent">The label content.</param>
		public static void EnsureEntitiesAreMirrorLinked(this Region sourceRegion, LabelContent labelContent)
		{
			// The first and last zone containers are paired; with only one zone both are the same
			// container.
			var zone1 = labelContent.LabelEntities.OfType<ZoneContainerEntity>().FirstOrDefault();
			var zone2 = labelContent.LabelEntities.OfType<ZoneContainerEntity>().LastOrDefault();

			if (zone1 != null && zone2 != null)
			{
				// Line numbers 0 up to the zone1 text count minus 1 are tried, so text on a higher
				// line number is never linked.
				for (int i = 0; i < zone1.LabelEntities.OfType<RichTextEntity>().Count(); i++)
				{
					var zone1item = zone1.LabelEntities.OfType<RichTextEntity>().Where(a => a.LineNumber == i).FirstOrDefault();
					var zone2item = zone2.LabelEntities.OfType<RichTextEntity>().Where(le => le.LineNumber == i).FirstOrDefault();

					if (zone1item != null && zone2item != null)
					{
						// Each matched pair links both ways, and this overwrites any earlier
						// mirror link on either entity.
						zone1item.SetProperty("MirrorLinksToEntities", zone2item.ID.ToString());
						zone2item.SetProperty("MirrorLinksToEntities", zone1item.ID.ToString());
					}
				}
			}
		}

		/// <summary>
		/// Rotates the zone on bottom of tuckon tiger 3s map correctly if in tiger 3s labels tuckon mode
		/// </summary>
		/// <param name="sourceRegion">The source region.</param>
		/// <param name="labelContent">Content of the label.</param>
		public static void RotateBottomZoneLabelContents(this Region sourceRegion, LabelContent labelContent)
		{
			if (labelContent == null)
				return;

			var zones = labelContent.LabelEntities.OfType<ZoneContainerEntity>();
			// Only labels with exactly two zones are rotated.
			if (!(zones.Count() == 2))
				return;

			var lowerZone = zones.FirstOrDefault();
			var upperZone = zones.LastOrDefault();
			// The zone with the smaller Top is the upper one, whatever order the zones are stored
			// in.
			if (lowerZone.ZoneBounds.Top > upperZone.ZoneBounds.Top)
			{
				lowerZone = zones.LastOrDefault();
				upperZone = zones.FirstOrDefault();
			}
			// Only the upper zone gets the 180 degree rotation; the lower zone is left unchanged.
			upperZone.Rotation = 180;
		}

		/// <summary>
		/// Takes the line mode label sent in from qtp and either duplicates it to another target label, or duplicates it over the whole printhead.
		/// This function doesn't handle multiple wiremark zones - it also assumes the textsections all contain the same text
		/// </summary>
		/// <param name="sourceRegion">The source region.</param>
		/// <param name="fromLabelIndex">the index of the label sent in from qtp for linemode printing</param>
		/// <param name="toLabelIndex">the end index of the destination label sent in for linemode printing</param>
		/// <param name="removeEmptyBottomLines">if set to <c>true</c> it will remove blank lines at the bottom of the template for a zone or labelcontents</param>
		public static void DuplicateLineModeLabel(this Region sourceRegion, int fromLabelIndex, int toLabelIndex, bool removeEmptyBottomLines = true)
		{
			// Only duplicate if doesn't already exist
			var targetLabel = sourceRegion.LabelContents.Find(toLabelIndex); 
			// Nothing is created when a label at toLabelIndex already exists, so calling this
			// again adds no duplicates.
			if (targetLabel == null)
			{
				var labelsToCreateList = new List<int>();
				// One index per column is made starting at toLabelIndex; with 3 columns and
				// toLabelIndex 4 the list is 4, 5, 6.
				for (int i = 0; i < sourceRegion.PageProperties.ColumnsPerSheet; i++)
				{
					labelsToCreateList.Add(toLabelIndex + i);
				}
				UdfLabelContentHelper.CreateDuplicateLineModeLabelContentsForData(sourceRegion, fromLabelIndex, toLabelIndex, labelsToCreateList, removeEmptyBottomLines);
			}
		}

		/// <summary>
		///  Takes the line mode source label sent in and either duplicates it to another target label, or duplicates it over the whole printhead. 
		///  This function doesn't handle multiple wiremark zones - it also assumes the textsections all contain the same text
		/// </summary>
		/// <param name="regionToAddTo">This is where the label content is added to, it is also where the label to duplicate labelcontent is</param>
		/// <param name="sourceLabelContents">This is the sourceLabelContent, the source, which will be duplicated or set to the endtargetindex</param>
		/// <param name="endTargetLabelIndex">This is the last index in a range.
		/// If this value is 6, then the sourceLabelContent will be duplicated into 5 further label contents that will be 
		/// copied into the remainder of the line mode label</param>
		/// <param name="removeEmptyBottomLines">if set to <c>true</c> then the empty lines below the last text line will be removed - it won't remove them
		/// from the source or target</param>
		public static void DuplicateLineModeLabel(this Region regionToAddTo, List<LabelContent> sourceLabelContents, int endTargetLabelIndex, bool removeEmptyBottomLines = true)
		{
			// Only duplicate if doesn't already exist
			var targetLabel = regionToAddTo.LabelContents.Find(endTargetLabelIndex);
			// Nothing is created if a label already exists at the end index.
			if (targetLabel == null)
			{
				UdfLabelContentHelper.CreateDuplicateLineModeLabelContentsForData(regionToAddTo, sourceLabelContents, endTargetLabelIndex, removeEmptyBottomLines);
			}
		}

		/// <summary>
		/// Determines whether [should create label contents from entity] [the specified entity].
		/// </summary>
		/// <param name="source">The source.</param>
		public static bool ShouldCreateLabelContentsFromEntity(this Region source, EntityBase entity)
		{
			if (entity == null)
			{
				return false;
			}
			// An exact type check is used, so types derived from ZoneContainerEntity are not
			// excluded here.
			if (entity.GetType() == typeof(ZoneContainerEntity))
			{
				return false;
			}
			// Don't create labels since these will be shown in every label anyway
			if (entity.IsPreprintedGraphic() || entity.TemplateObjectId != Guid.Empty)
			{
				return false;
			}
			if (entity.IsCopiedToAllLabels())
			{
				return false;
			}
			if (entity.IsEntityObjectCopiedToAllOrX())
			{
				return false;
			}
			// Don't need to create a labelcontent for a serialized counter entity, becuase it will always show up in every label
			if (entity.IsEntityInTemplateWithDataSchemeType(source.OwnerDesign, DataBindingConstants.SerializedCounterDataAdapterTypeId))
			{
				return false;
			}
			return true;
		}
	}
}
