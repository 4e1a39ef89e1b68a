/*
 * Remembers a label entity taken out of a region, together with the single label number or label
 * range it sat on, an optional group hint and optional wiremark info, so it can be put back or
 * taken out again. The constructor used decides the mode: a non-null LabelRange means the range's
 * labels, otherwise the single LabelNumber. AddEntityToRegion restores the group membership, the
 * label placement and the wiremark info, while RemoveEntityFromRegion only takes the entity off
 * the same labels.
 */
namespace PrintEngine.UDF.Version1
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using PrintEngine.UDF.Obsolete;

	public class DeletedEntity
	{
		public DeletedEntity(EntityBase labelEntity, Region region, int labelNumber, Group groupHint, WiremarkInfo wiremarkInfo)
		{
			LabelEntity = labelEntity;
			Region = region;
			LabelNumber = labelNumber;
			GroupHint = groupHint;
			WiremarkInfo = wiremarkInfo;
		}

		public DeletedEntity(EntityBase labelEntity, Region region, LabelRange labelRange, Group groupHint, WiremarkInfo wiremarkInfo)
		{
			LabelEntity = labelEntity;
			Region = region;
			LabelRange = labelRange;
			GroupHint = groupHint;
			WiremarkInfo = wiremarkInfo;
		}

		public EntityBase LabelEntity { get; set; }
		public Region Region { get; private set; }
		public Group GroupHint { get; private set; }
		private WiremarkInfo WiremarkInfo { get; set; }
		private int LabelNumber { get; set; }
		private LabelRange LabelRange { get; set; }

		/// <summary>
		/// The group is matched on ZoneHint and GroupType; if none matches, a new group with those
		/// two values is created and added to the region before the entity joins it. A null range
		/// given to the second constructor falls back to LabelNumber, which is 0 there.
		/// </summary>
		public void AddEntityToRegion()
		{
			if (GroupHint != null)
			{
				var group = Region.Groups.Where(x => x.ZoneHint == GroupHint.ZoneHint && x.GroupType == GroupHint.GroupType).FirstOrDefault();
				if (group == null)
				{
					group = new Group { ZoneHint = GroupHint.ZoneHint, GroupType = GroupHint.GroupType };
					Region.Groups.Add(group);
				}
				group.Add(LabelEntity);
			}

			if (LabelRange == null)
			{
				Region.AddLabelEntity(LabelEntity, LabelNumber);
				if (WiremarkInfo != null)
				{
					var content = Region.LabelContents.Find(LabelNumber);
					ReplaceWiremarkInfo(content);
				}
			}
			else
			{
				Region.AddLabelEntity(LabelEntity, LabelRange.Labels);
				if (WiremarkInfo != null)
				{
					foreach (int label in LabelRange.Labels)
					{
						var content = Region.LabelContents.Find(label);
						ReplaceWiremarkInfo(content);
					}
				}
			}
		}

		public void RemoveEntityFromRegion()
		{
			if (LabelRange == null)
			{
				Region.RemoveLabelEntity(LabelEntity, LabelNumber);
			}
			else
			{
				Region.RemoveLabelEntity(LabelEntity, LabelRange.Labels);
			}
		}

		/// <summary>
		/// Removes the first entry for the stored info's ZoneId, then adds the stored info. Zones
		/// [1, 2] with stored zone 2 become [1, stored].
		/// </summary>
		private void ReplaceWiremarkInfo(LabelContent content)
		{
			WiremarkInfo wiremarkInfo = content.WiremarkInfoCollection.Where(x => x.ZoneId== this.WiremarkInfo.ZoneId).FirstOrDefault();
			if (wiremarkInfo != null)
			{
				content.WiremarkInfoCollection.Remove(wiremarkInfo);
			}
			content.WiremarkInfoCollection.Add(this.WiremarkInfo);
		}

		/// <summary>
		/// Checks the single number or membership in the range, following the same mode as add and
		/// remove.
		/// </summary>
		public bool ContainsLabelNumber(int labelNumber)
		{
			if (LabelRange == null)
			{
				return LabelNumber == labelNumber;
			}

			return LabelRange.Labels.Contains(labelNumber);
		}
	}
}
