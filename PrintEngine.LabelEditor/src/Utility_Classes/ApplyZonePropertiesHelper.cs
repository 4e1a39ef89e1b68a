using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

using PrintEngine.Common.Framework.Extensions;
using PrintEngine.LabelEditor.CommandHistory;
using PrintEngine.LabelProperties;
using PrintEngine.Renderers;
using PrintEngine.UDF;
using PrintEngine.UDF.Extensions;

namespace PrintEngine.LabelEditor.Utility_Classes
{
	public struct LabelPropertiesApplyErrorConditions
	{
		public bool FoundTextContent;
		public bool LineCountChangeRemovesData;
		public bool LinesOrDataWontFit;

		public LabelPropertiesApplyErrorConditions(bool foundText, bool removedData, bool linesWontFit)
		{
			FoundTextContent = foundText;
			LineCountChangeRemovesData = removedData;
			LinesOrDataWontFit = linesWontFit;
		}
	}

	public class ApplyZonePropertiesHelper
	{
		private EditorControl _editorControl;
		private Design _udfDesign;

		public ApplyZonePropertiesHelper(Design design, EditorControl editorControl)
		{
			_editorControl = editorControl;
			_udfDesign = design;
		}

		public LabelPropertiesApplyErrorConditions EvaluateZoneContainersForConflicts(IEnumerable<ZoneContainerEntity> zoneContainers, int? selectedLineCount,
		double? selectedRotation, double? selectedFontSize, string selectedFontFamily, bool useNewAutoFit)
		{
			/*
			- evaluate if we have any error conditions to report - do this first for efficiency, so we don't need to test
			  other things if we already know we have an error condition.
			  1) Empty check - will the selected parameter remove data?  data gets deleted when a fixed line count takes
				 effect and there is no room left in the container.  RTE's that won't be visible are deleted, and text can be
				 lost if there are too few RTE's to contain the text.
			  2) End of text check - selections that cause more data to display that will fit
				 in the zone container anyway.
			   - temporarily change the property value on a temporary copy of this zone
			   - run the arrange routine on the copy and then examine the copy to see if there will be too many
				 lines in this container.
			 */
			LabelPropertiesApplyErrorConditions errorResult = new LabelPropertiesApplyErrorConditions(false, false, false);

			if (zoneContainers == null)
			{
				return errorResult;
			}

			// see if the container has any existing data so we can notify the user that changing dimensions will also clear
			// the data
			foreach (var zoneContainer in zoneContainers)
			{
				// Once all three flags are set, later containers cannot change the result, so the
				// loop exits early. Each flag is only ever set from false to true, so one
				// container that hits a condition is enough to report it.
				if (errorResult.LineCountChangeRemovesData && errorResult.LinesOrDataWontFit && errorResult.FoundTextContent)
				{
					break;
				}

				if (!errorResult.FoundTextContent)
				{
					//only check for content for size changes, not other selections. (2/17/17)
					if ((selectedFontFamily != null || selectedFontSize != null) ||
						useNewAutoFit)
					{
						errorResult.FoundTextContent = ZoneContainerEntityHasExistingData(zoneContainer);
					}
				}

				// LINECOUNT_VARIES is a marker value, not a real count, so it is skipped here.
				// Counts below 1 are also rejected inside FixedLineCountChangeRemovesData.
				if (!errorResult.LineCountChangeRemovesData && selectedLineCount != null && selectedLineCount != ZoneContainerEntity.LINECOUNT_VARIES)
				{
					errorResult.LineCountChangeRemovesData = FixedLineCountChangeRemovesData(zoneContainer, selectedLineCount.Value);
				}

				// first make a copy of the zone container, then change the property on the COPY, then run the arrange.
				// if the arrange doesn't show any text text overflowed, then we're done
				if (!errorResult.LinesOrDataWontFit)
				{
					if (selectedFontFamily != null || selectedFontSize != null || selectedLineCount != null || selectedRotation != null)
					{
						// Every check below changes rotation, line count, fonts and sizes, so it
						// runs on a clone. The user's container is left untouched until one of the
						// Apply methods is called.
						var tempZoneContainer = (ZoneContainerEntity)zoneContainer.Clone(false);

						// remove the binding since we won't be passing our data to this fake container.
						foreach (RichTextEntity labelEntity in tempZoneContainer.LabelEntities)
						{
							// The clone's entities are unbound from their data by clearing
							// property collections and the scheme id. That way the measurement
							// reflects only the text in the clone.
							labelEntity.ClearAllPropertyCollections();
							labelEntity.DataSchemeId = Guid.Empty;
						}

						if (tempZoneContainer.IsWiremarked)
						{
							// Wiremarking is stopped on the clone so the arrange pass runs on
							// plain text, just as the Apply methods do by stopping the wiremark
							// before arranging.
							tempZoneContainer.StopWireMark(false);
						}

						errorResult.LinesOrDataWontFit = AppliedSelectionsCauseOverflow(tempZoneContainer, selectedLineCount, selectedRotation, selectedFontSize, selectedFontFamily);
					}
				}
			}

			return errorResult;
		}

		/// <returns>True if an error condition. False is no error.</returns>
		private bool AppliedSelectionsCauseOverflow(ZoneContainerEntity clonedZoneContainerEntity, int? selectedLineCount,
		double? selectedRotation, double? selectedFontSize, string selectedFontFamily)
		{
			if (clonedZoneContainerEntity == null)
			{
				return false;
				// nothing to work with
			}

			if (selectedRotation != null)
			{
				clonedZoneContainerEntity.Rotation = selectedRotation.Value;
				// Entities are adjusted for the new rotation and arranged right away, before the
				// line count and fonts are applied, so the later steps work on the rotated layout.
				clonedZoneContainerEntity.AdjustEntitiesBasedOnRotation();
				clonedZoneContainerEntity.ArrangeTextItems();
			}

			if (selectedLineCount != null)
			{
				clonedZoneContainerEntity.EnforceFixedLineCount(selectedLineCount.Value);
			}

			// If the font size changes could cause the font size to get bigger, then we have to check if the changes wouldn't fit. Need to change the font size of EVERYTHING
			// on the zone container.
			if (selectedFontSize != null)
			{
				// Converts the selected size with a 96/72 factor before writing it to the fonts,
				// the same conversion ApplyFontSizeChanges uses at apply time. For example, a
				// selection of 12 is stored as 16, and 9 as 12. If the two places drift apart,
				// this check measures a different size than the one actually applied.
				var newFontSizeInPts = selectedFontSize.Value * 96 / 72;

				// change font size to the selected font size
				foreach (var rte in clonedZoneContainerEntity.LabelEntities.OfType<RichTextEntity>())
				{
					var richTextDoc = rte.Value;
					richTextDoc.Font.Size = newFontSizeInPts;

					foreach (RichTextParagraph richTextParagraph in richTextDoc.Paragraphs)
					{
						richTextParagraph.Font.Size = newFontSizeInPts;

						foreach (RichTextRun richTextRun in richTextParagraph.Runs)
						{
							richTextRun.Font.Size = newFontSizeInPts;
						}
					}

					// check and update the baseline for this font/size if needed
					TextBaselineTools.CheckBaseline(richTextDoc);

					CommonTextHelper.UpdateTextEntityMetrics(rte);
					rte.IsWrapText = false;
					// change it so we can determine what fits before we wordwrap it. For the final rendering it
					// will word wrap as needed

					Rect renderedSize = RendererFactory.GetRenderer(rte.ShapeTypeId).CalculateBounds(rte).DotsToInches();
					rte.RenderedWidthInLinemode = renderedSize.Width;
					rte.Height = renderedSize.Height;

					// set it back to the way it was
					rte.IsWrapText = true;
				}
			}

			if (selectedFontFamily != null)
			{
				/* Changing the font family forces us to check if the resulting text will fit on the zone container as expected.
				 */
				// change font family to the selected font family
				foreach (RichTextEntity rte in clonedZoneContainerEntity.LabelEntities)
				{
					var richTextDoc = rte.Value;
					richTextDoc.Font.FontFamily = selectedFontFamily;

					foreach (RichTextParagraph richTextParagraph in richTextDoc.Paragraphs)
					{
						richTextParagraph.Font.FontFamily = selectedFontFamily;

						foreach (RichTextRun richTextRun in richTextParagraph.Runs)
						{
							richTextRun.Font.FontFamily = selectedFontFamily;
						}
					}

					// Calculate the rendered width so the check below will work properly.
					Rect renderedSize = RendererFactory.GetRenderer(rte.ShapeTypeId).CalculateBounds(rte).DotsToInches();
					rte.RenderedWidthInLinemode = renderedSize.Width;
					rte.Height = renderedSize.Height;
				}
			}

			// The final arrange uses the sizes written above, so every selected change has to be
			// applied before it runs. Overflow is read only after this arrange.
			clonedZoneContainerEntity.ArrangeTextItems();
			return clonedZoneContainerEntity.IsAnyLineOverflowed();
		}

		private bool FixedLineCountChangeRemovesData(ZoneContainerEntity zoneContainerEntity, int selectedLineCount)
		{
			if (zoneContainerEntity == null || selectedLineCount < 1)
			{
				return false;
			}

			var existingLineCount = zoneContainerEntity.LabelEntities.Count;

			if (existingLineCount <= selectedLineCount)
			{
				return false;
			}

			// Entities at positions from selectedLineCount onward are the ones a fixed line count
			// would drop. For example, with 5 entities and a count of 3, indexes 3 and 4 are
			// checked. If the count is equal to or greater than the number of entities, the method
			// returns false earlier.
			for (int i = selectedLineCount; i < zoneContainerEntity.LabelEntities.Count; i++)
			{
				if (RichTextEntityHasContent((RichTextEntity)zoneContainerEntity.LabelEntities[i]))
				{
					return true;
				}
			}

			return false;
		}

		private bool ZoneContainerEntityHasExistingData(ZoneContainerEntity zoneContainerEntity)
		{
			if (zoneContainerEntity == null)
			{
				return false;
			}

			return zoneContainerEntity.LabelEntities.Where(e => RichTextEntityHasContent((RichTextEntity)e)).Any();
		}

		/// <summary>
		/// Only makes sense to pass in rte's
		/// </summary>
		/// <param name="rte"></param>
		/// <returns></returns>
		private bool RichTextEntityHasContent(RichTextEntity rte)
		{
			if (rte == null)
			{
				return false;
			}

			// An entity counts as content when it has text, or when it is a placeholder or has a
			// pick list even though its text is empty.
			return rte.Value.Text != string.Empty || rte.IsPlaceholderOrHasPickList();
		}

		public void ApplyRotationChanges(IEnumerable<ZoneContainerEntity> zoneContainers, double selectedRotation)
		{
			if (_editorControl?.EditorSurface == null)
			{
				return;
			}

			_editorControl.EditorSurface.DefaultProperties.DocumentZonePropertiesWrapper().Rotation = selectedRotation;
			foreach (var zoneContainer in zoneContainers)
			{
				// Undo/Redo buffer entry
				var wiremarked = false;
				// The undo item is pushed before Rotation is assigned, so it captures the
				// container's old rotation together with the new one.
				_editorControl.EditorSurface.PushUndoItem(new RotatedGroupHistoryItem(zoneContainer, zoneContainer.Rotation, selectedRotation));

				if (zoneContainer.IsWiremarked)
				{
					wiremarked = true;
					zoneContainer.StopWireMark(false);
				}

				zoneContainer.Rotation = selectedRotation;
				zoneContainer.AdjustEntitiesBasedOnRotation();
				zoneContainer.ArrangeTextItems();

				if (wiremarked)
				{
					zoneContainer.StartWireMark(); // so if the item itself is rotated then the wiremark will also rotate.
				}
			}
		}

		public void ApplyVerticalAlignmentChanges(IEnumerable<ZoneContainerEntity> zoneContainers, VerticalAlignment selectedVerticalAlignment)
		{
			if (_editorControl?.EditorSurface == null)
			{
				return;
			}

			_editorControl.EditorSurface.DefaultProperties.DocumentZonePropertiesWrapper().VerticalAlignment = selectedVerticalAlignment;

			// Both the child entities and the containers themselves are included in the before and
			// after property snapshots. This lets a single undo item restore the alignment on each
			// of them.
			var allEntities = zoneContainers.SelectMany(z => z.LabelEntities).ToList();
			allEntities.AddRange(zoneContainers);
			// The original properties are captured before anything is changed. The matching new
			// properties are captured only after every container has been arranged.
			var originalProperties = _editorControl.EditorSurface.GetEntityProperties(allEntities);
			foreach (var zoneContainer in zoneContainers)
			{
				var wiremarked = false;
				if (zoneContainer.IsWiremarked)
				{
					wiremarked = true;
					zoneContainer.StopWireMark(false);
				}

				zoneContainer.VerticalAlignment = selectedVerticalAlignment;

				foreach (EntityBase t in zoneContainer.LabelEntities)
				{
					var entity = (RichTextEntity)t;
					entity.VerticalTextAlignment = selectedVerticalAlignment;
				}

				zoneContainer.ArrangeTextItems();

				if (wiremarked)
				{
					zoneContainer.StartWireMark(); // so if the item itself is rotated then the wiremark will also rotate.
				}
			}
			var newProperties = _editorControl.EditorSurface.GetEntityProperties(allEntities);
			var undoItemEntry = new PropertiesChangedHistoryItem(_editorControl.EditorSurface, allEntities, originalProperties, newProperties);
			_editorControl.EditorSurface.PushUndoItem(undoItemEntry);
		}

		public void ApplyFontFamilyChanges(IEnumerable<ZoneContainerEntity> zoneContainers, string fontFamilyName)
		{
			if (_editorControl?.EditorSurface == null)
			{
				return;
			}

			_editorControl.EditorSurface.DefaultProperties.DocumentZonePropertiesWrapper().FontFamily = fontFamilyName;

			var allEntities = zoneContainers.SelectMany(z => z.LabelEntities).ToList();
			allEntities.AddRange(zoneContainers);
			var originalProperties = _editorControl.EditorSurface.GetEntityProperties(allEntities);
			IRenderer renderer = null;
			foreach (var zoneContainer in zoneContainers)
			{
				if (zoneContainer != null)
				{
					var wiremarked = false;
					if (zoneContainer.IsWiremarked)
					{
						wiremarked = true;
						zoneContainer.StopWireMark(false);
					}

					foreach (RichTextEntity rte in zoneContainer?.LabelEntities.OfType<RichTextEntity>())
					{
						var richTextDoc = rte.Value;
						richTextDoc.Font.FontFamily = fontFamilyName;

						foreach (RichTextParagraph richTextParagraph in richTextDoc.Paragraphs)
						{
							richTextParagraph.Font.FontFamily = fontFamilyName;

							foreach (RichTextRun richTextRun in richTextParagraph.Runs)
							{
								richTextRun.Font.FontFamily = fontFamilyName;
							}
						}

						// check and update the baseline for this font/size if needed
						TextBaselineTools.CheckBaseline(richTextDoc);

						// Keeps the renderer from the first entity and reuses it for later ones.
						// This relies on all rich text entities sharing the first one's
						// ShapeTypeId.
						renderer = RecalculateEntityBoundsAndMetrics(rte, renderer);
					}

					zoneContainer.ArrangeTextItems();

					if (wiremarked)
					{
						zoneContainer.StartWireMark();
						// so if the item itself is rotated then the wiremark will also rotate.
					}
				}
			}
			var newProperties = _editorControl.EditorSurface.GetEntityProperties(allEntities);
			var undoItemEntry = new PropertiesChangedHistoryItem(_editorControl.EditorSurface, allEntities, originalProperties, newProperties);
			_editorControl.EditorSurface.PushUndoItem(undoItemEntry);
		}

		public void ApplyFontSizeChanges(IEnumerable<ZoneContainerEntity> zoneContainers, double selectedFontSize)
		{
			if (_editorControl?.EditorSurface == null)
			{
				return;
			}

			_editorControl.EditorSurface.DefaultProperties.DocumentZonePropertiesWrapper().FontSize = selectedFontSize;

			var allEntities = zoneContainers.SelectMany(z => z.LabelEntities).ToList();
			allEntities.AddRange(zoneContainers);
			var originalProperties = _editorControl.EditorSurface.GetEntityProperties(allEntities);
			IRenderer renderer = null;
			// Computed once, before the loop, because every run in every container gets the same
			// value. It must stay in step with the conversion in AppliedSelectionsCauseOverflow,
			// or the overflow warning will not match the result.
			var newFontSizeInPts = selectedFontSize * 96 / 72;
			foreach (var zoneContainer in zoneContainers)
			{
				// stop the wiremark temporarily so the text can be moved
				var wiremarked = false;
				if (zoneContainer.IsWiremarked)
				{
					wiremarked = true;
					zoneContainer.StopWireMark(false);
				}

				foreach (RichTextEntity rte in zoneContainer.LabelEntities.OfType<RichTextEntity>())
				{
					var richTextDoc = rte.Value;

					// change font size
					richTextDoc.Font.Size = newFontSizeInPts;

					foreach (RichTextParagraph richTextParagraph in richTextDoc.Paragraphs)
					{
						richTextParagraph.Font.Size = newFontSizeInPts;

						foreach (RichTextRun richTextRun in richTextParagraph.Runs)
						{
							richTextRun.Font.Size = newFontSizeInPts;
						}
					}

					// check and update the baseline for this font/size if needed
					TextBaselineTools.CheckBaseline(richTextDoc);

					// The renderer returned here is discarded, so renderer stays null and a
					// renderer is looked up again for every entity. ApplyFontFamilyChanges keeps
					// the returned value and reuses the first renderer for the rest.
					RecalculateEntityBoundsAndMetrics(rte, renderer);
				}

				zoneContainer.ArrangeTextItems();

				if (wiremarked)
				{
					zoneContainer.StartWireMark(); // so if the item itself is rotated then the wiremark will also rotate.
				}
			}
			var newProperties = _editorControl.EditorSurface.GetEntityProperties(allEntities);
			var undoItemEntry = new PropertiesChangedHistoryItem(_editorControl.EditorSurface, allEntities, originalProperties, newProperties);
			_editorControl.EditorSurface.PushUndoItem(undoItemEntry);
		}

		public void ApplyAutoFitChanges(IEnumerable<ZoneContainerEntity> zoneContainers, bool isAutoFit)
		{
			if (_editorControl?.EditorSurface == null)
			{
				return;
			}

			_editorControl.EditorSurface.DefaultProperties.DocumentZonePropertiesWrapper().IsAutoFit = isAutoFit;

			var allEntities = zoneContainers.SelectMany(z => z.LabelEntities).ToList();
			allEntities.AddRange(zoneContainers);
			var originalProperties = _editorControl.EditorSurface.GetEntityProperties(allEntities);
			foreach (var zoneContainer in zoneContainers)
			{
				var wiremarked = false;
				if (zoneContainer.IsWiremarked)
				{
					wiremarked = true;
					zoneContainer.StopWireMark(false);
				}

				foreach (RichTextEntity rte in zoneContainer.LabelEntities.OfType<RichTextEntity>())
				{
					if (rte.IsPlaceholder() == false && rte.HasPickList() == false)
					{
						// cannot have both of these set, so turn it off
						if (rte.IsFixedSize && rte.Parent != null)
						{
							// If the font didn't actually resize due to options being turned off, then don't do this. Prints self-expanding text empty field
							rte.IsFixedSize = false;
						}
					}

					if (isAutoFit)
					{
						rte.AutoFit = true;
						// Turning auto-fit on resets the expand/condense percentage to 100.
						// Turning it off leaves the percentage as it is.
						rte.ExpandCondensePercentage = 100;
					}
					else
					{
						rte.AutoFit = false;
					}
				}

				zoneContainer.ArrangeTextItems();

				if (wiremarked)
				{
					zoneContainer.StartWireMark(); // so if the item itself is rotated then the wiremark will also rotate.
				}
			}
			var newProperties = _editorControl.EditorSurface?.GetEntityProperties(allEntities);
			var undoItemEntry = new PropertiesChangedHistoryItem(_editorControl.EditorSurface, allEntities, originalProperties, newProperties);
			_editorControl.EditorSurface.PushUndoItem(undoItemEntry);
		}

		public void ApplyIsWireMarkedChanges(IEnumerable<ZoneContainerEntity> zoneContainers, bool turnWireMarkOn)
		{
			if (_editorControl?.EditorSurface == null)
			{
				return;
			}

			_editorControl.EditorSurface.DefaultProperties.DocumentZonePropertiesWrapper().IsWireMarked = turnWireMarkOn;

			// Store the value of IsWireMarked on all zone containers that match the value specified otherwise some history entries are recorded
			// in the undo buffer even though those zone containers are already wiremarked.
			var trackWireMarkValues = new List<Tuple<Guid, int>>();
			foreach (var zoneContainer in zoneContainers)
			{
				var alreadyMatches = zoneContainer.IsWiremarked == turnWireMarkOn;
				if (turnWireMarkOn)
				{
					zoneContainer.StartWireMark();
				}
				else
				{
					zoneContainer.StopWireMark(false);
				}

				var regionPosition = _udfDesign.Regions.IndexOf(zoneContainer.ParentRegion);
				// A container is identified for undo by its zone id and the position of its
				// region, not by the object itself. Distinct() below then pushes only one history
				// item for each zone id and region pair.
				if (!alreadyMatches)
				{
					trackWireMarkValues.Add(new Tuple<Guid, int>(zoneContainer.ZoneId, regionPosition));
				}
			}

			foreach (var wireMarkValue in trackWireMarkValues.Distinct())
			{
				var undoItemEntry = new ToggleWiremarkForZoneHistoryItem(wireMarkValue.Item1, wireMarkValue.Item2, turnWireMarkOn);
				_editorControl.EditorSurface.PushUndoItem(undoItemEntry);
			}
		}

		public void ApplyLineCountChanges(IEnumerable<ZoneContainerEntity> zoneContainers, int selectedLineCount)
		{
			if (_editorControl?.EditorSurface == null || zoneContainers.Count() < 1)
			{
				return;
			}

			_editorControl.EditorSurface.DefaultProperties.DocumentZonePropertiesWrapper().FixedLineCount = selectedLineCount;

			var oldZoneContainers = new List<ZoneContainerEntity>();
			var newZoneContainers = new List<ZoneContainerEntity>();
			var allEntities = new List<LabelContent>();
			foreach (var zoneContainer in zoneContainers)
			{
				// This snapshot is taken before EnforceFixedLineCount, so it keeps the original
				// entity list for undo. The second copy, taken afterwards, keeps the new list.
				var zoneContainerCopy = CreateZoneContainerCopyWithOriginalEntities(zoneContainer);
				oldZoneContainers.Add(zoneContainerCopy);

				var wiremarked = false;
				if (zoneContainer.IsWiremarked)
				{
					wiremarked = true;
					zoneContainer.StopWireMark(false);
				}
				// Wiremarking is stopped around this call and started again after it, as the other
				// Apply methods do around their arrange step.
				zoneContainer.EnforceFixedLineCount(selectedLineCount, false);
				if (wiremarked)
				{
					zoneContainer.StartWireMark();
				}

				var newZoneContainer = CreateZoneContainerCopyWithOriginalEntities(zoneContainer);
				newZoneContainers.Add(newZoneContainer);

				allEntities.AddRange(zoneContainer.Contents);
			}

			if (oldZoneContainers.Count > 0 && newZoneContainers.Count > 0)
			{
				// add an undo/redo history entry
				var undoItemEntry = new LineCountChangedHistoryItem(oldZoneContainers, newZoneContainers, allEntities);
				_editorControl.EditorSurface.PushUndoItem(undoItemEntry);
			}
		}

		/// <summary>
		/// Makes a copy of the passed in zone container that holds the same entities as the original, and all the other properties of the zone container are
		/// the same, including the zone container's Id.
		/// </summary>
		/// <param name="entityToCopy"></param>
		/// <returns></returns>
		private ZoneContainerEntity CreateZoneContainerCopyWithOriginalEntities(ZoneContainerEntity entityToCopy)
		{
			// The copy keeps the original ID and holds references to the same entity objects, not
			// clones. The undo item can therefore swap entity lists back into the real container.
			var newEntity = entityToCopy.CreateCopyWithoutEntities();
			((ZoneContainerEntity)newEntity).ID = entityToCopy.ID;

			foreach (RichTextEntity origLabelEntity in entityToCopy.LabelEntities)
			{
				((ZoneContainerEntity)newEntity).LabelEntities.Add(origLabelEntity);
			}
			return (ZoneContainerEntity)newEntity;
		}

		private IRenderer RecalculateEntityBoundsAndMetrics(RichTextEntity richTextEntity, IRenderer renderer)
		{
			// recalculate the metrics and bounds of the entity because the font may be bigger.
			CommonTextHelper.UpdateTextEntityMetrics(richTextEntity);

			if (renderer == null)
			{
				renderer = RendererFactory.GetRenderer(richTextEntity.ShapeTypeId);
			}
			// Wrapping is turned off while measuring so the width comes out as the single-line
			// width stored in RenderedWidthInLinemode. It is turned back on afterwards so the
			// entity still wraps when arranged and rendered.
			richTextEntity.IsWrapText = false;
			Rect renderedSize = renderer.CalculateBounds(richTextEntity).DotsToInches();
			richTextEntity.RenderedWidthInLinemode = renderedSize.Width;

			// adjust the height also
			richTextEntity.Height = renderedSize.Height;

			// make sure we're set to wrap text to match the original settings
			richTextEntity.IsWrapText = true;

			return renderer;
		}
	}
}
