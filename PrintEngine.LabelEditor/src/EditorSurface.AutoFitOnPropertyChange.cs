using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Automation.Peers;
using PrintEngine.LabelProperties;
using PrintEngine.Renderers;
using PrintEngine.Renderers.AutoFit;
using PrintEngine.UDF;
using Color = System.Windows.Media.Color;
using Extensions = PrintEngine.UDF.Extensions;
using Matrix = System.Windows.Media.Matrix;
using PrintEngine.UDF.Extensions;

namespace PrintEngine.LabelEditor
{
	using System.Windows.Controls;
	using CommandHistory;
	using PrintEngine.LabelPartsDB;

	/// <summary>
	/// The <see cref="EditorSurface" /> presents a <see cref="Region.ActiveLabelNumber">
	/// specific view</see> of a region to the end user allowing the user to directly interact with the shapes (via selection, dragging, etc)
	/// to create a label within the bounds of a specific print engine "part".
	///
	/// The <see cref="EditorSurface" /> directly maps to the WPF namespace's <see cref="System.Windows.Controls.VirtualizingPanel"/> concept.
	/// In WPF projects, each <see cref="System.Windows.Controls.VirtualizingPanel">VirtualizingPanel<see cref="System.Windows.Controls.Panel.Children">will directly
	/// represent one child physical </see>  <see cref="System.Windows.UIElement"/> on the visual tree for each
	/// <see cref="System.Windows.Controls.Panel.Children"/> to be rendered
	///
	/// In the case of PrintEngine, the WPF <see cref="System.Windows.Controls.Panel.Children">UIElement children</see> are
	/// the actual <see cref="IShape"/> instances that represent each <see cref="PrintEngine.UDF.EntityBase"/>
	/// to the end user on a <see cref="System.Windows.Media.GeneralTransform">specifically translated</see> canvas.
	///
	/// However to help ensure performance, for sufficiently complex regions, the panel's children represent only those shapes that are visible to the end user.
	/// </summary>
	public partial class EditorSurface : System.Windows.Controls.VirtualizingPanel, System.Windows.Controls.Primitives.IScrollInfo, System.ComponentModel.INotifyPropertyChanged, IEditorSurface, System.IDisposable
	{
		private void CheckIfAutoFitPropertyChanged(AppChangedPropertiesEventArgs e)
		{
			try
			{
				var autoFitData = new Dictionary<string, IList<AutoFitData>>();
				bool performedAutofit = false;

				// The label-to-entity map is built once and reused both for the related data-bound
				// entities and for finding each changed entity's label number below.
				var labelsToEntities = this.ActiveRegion.GetEntitiesByLabelNumber();
				// Entities data-bound to the changed ones are refit too, since their text may have
				// changed through the binding.
				var relatedEntitiesByLabelNumber = Region.GetAllRelatedDataBoundEntitesByLabelNumber(labelsToEntities, e.PreviousState.Keys.ToArray());

				foreach (var entity in e.PreviousState.Keys)
				{
					var originalProps = (PrintEngine.LabelProperties.CompositeLabelEntityProperties)e.PreviousState[entity];
					PrintEngine.LabelProperties.CompositeLabelEntityProperties newProps = null;
					if (e.NewState.Keys.Contains(entity))
					{
						newProps = (PrintEngine.LabelProperties.CompositeLabelEntityProperties)e.NewState[entity];
					}
					
					if (originalProps != null && newProps != null)
					{
						var originalRichTextProps = (RichTextProperties) originalProps.Get(typeof (RichTextProperties));
						var newRichTextProps = (RichTextProperties) newProps.Get(typeof (RichTextProperties));

						if (newRichTextProps != null)
						{
							// A null AutoFit counts as off, so only a switch from off or unset to
							// on triggers a refit.
							bool oldFitProp = (originalRichTextProps.AutoFit != null && originalRichTextProps.AutoFit.Value) ? true : false;
							bool newFitProp = (newRichTextProps.AutoFit != null && newRichTextProps.AutoFit.Value) ? true : false;

							if (!oldFitProp && newFitProp)
							{
								// Pending edits are committed before measuring so the autofit sees
								// the current text, and the edit session is cancelled afterwards
								// once sizing is done.
								CommitEditingChanges();
								bool isDataBoundEntity = entity is IDataBoundEntity && ((IDataBoundEntity)entity).IsDataBound;

								if (isDataBoundEntity)
								{
									// Let AutoSize occur upon a restore selection later in the process
									//  That will ensure that updates to other entities that get autofit too are handled correctly
									performedAutofit = true;
								}
								else
								{
									foreach (LabelContent labelContent in ActiveRegion.LabelContents.ToList())
									{
										if (labelContent.LabelEntities.GetNonContainerEntities().Contains(entity))
										{
											// Only the first autofit pass runs with notification
											// suppressed; performedAutofit is never set true on
											// this branch, so suppressUpdate stays true throughout
											// the loop.
											bool suppressUpdate = !performedAutofit;
											this.AutoSizeRichText(labelContent.LabelNumber, entity.ID, suppressUpdate, autoFitData);
										}
									}
								}

								CancelEditingChanges();
							}
						}
					}
				}

				foreach (var entry in relatedEntitiesByLabelNumber)
				{
					// All refits share one autoFitData dictionary, so results gathered for one
					// entity are available to the later calls in this pass.
					foreach (var autofitEntity in entry.Value.OfType<RichTextEntity>().Where(x => x.AutoFit))
					{
						this.AutoSizeRichText(entry.Key, autofitEntity.ID, updateUI: true, cache: autoFitData);
					}
				}

				foreach (var entity in e.Entities.OfType<RichTextEntity>().Where(x => x.AutoFit))
				{
					// First throws if the entity belongs to no label; the catch below then logs it
					// and skips the remaining autofit work and the selection restore.
					int labelNumber = labelsToEntities.First(x => x.Value.Contains(entity)).Key;

					this.AutoSizeRichText(labelNumber, entity.ID, updateUI: true, cache: autoFitData);
				}


				// Restoring selection re-pushes the labels to the UDF, which is where the deferred
				// autosize of data-bound entities actually happens.
				if (performedAutofit)
				{
					// At this point, the binding has occured, but the rerender is not done
					RestoreSelection();
				}
			}
			catch (Exception ex)
			{
				Logging.ProxyLogger.Instance.Debug(ex);

			}
		}

		/// <summary>
		/// Returns true on the first entity with a differing font or layout property; the out
		/// values then hold that entity's new properties, or the last ones examined if nothing
		/// differed.
		/// </summary>
		private bool CheckIfFontPropertiesChanged(AppChangedPropertiesEventArgs e, out FontProperties newFontProperties,
			out RichTextProperties newRichTextProperty)
		{
			newFontProperties = null;
			newRichTextProperty = null;

			foreach (var entity in e.PreviousState.Keys)
			{
				var originalProps = (PrintEngine.LabelProperties.CompositeLabelEntityProperties)e.PreviousState[entity];
				PrintEngine.LabelProperties.CompositeLabelEntityProperties newProps = null;
				if (e.NewState.Keys.Contains(entity))
				{
					newProps = (PrintEngine.LabelProperties.CompositeLabelEntityProperties)e.NewState[entity];
				}

				if (originalProps != null && newProps != null)
				{
					var originalFontProp = (FontProperties)originalProps.Get(typeof(FontProperties));
					newFontProperties = (FontProperties)newProps.Get(typeof(FontProperties));

					if (originalFontProp != null && newFontProperties != null)
					{
						Type type = typeof(FontProperties);
						// These members are left out of the comparison, so a change limited to
						// them never counts as a font change.
						List<string> skipTheseProperties = new List<string> { "ID", "Tag", "SelectionProperties", "RichTextBox" };
						foreach (var prop in type.GetProperties(BindingFlags.Instance | BindingFlags.Public))
						{
							if (!skipTheseProperties.Contains(prop.Name))
							{
								object originalValue = type.GetProperty(prop.Name).GetValue(originalFontProp, null) as object;
								object newValue = type.GetProperty(prop.Name).GetValue(newFontProperties, null) as object;
								// A property that changes to or from null is not counted as a
								// change; only two non-null, non-equal values are.
								if (originalValue != newValue && newValue != null && originalValue != null && !originalValue.Equals(newValue))
								{
									return true;
								}
							}
						}
					}

					var originalRichTextProp = (RichTextProperties)originalProps.Get(typeof(RichTextProperties));
					newRichTextProperty = (RichTextProperties)newProps.Get(typeof(RichTextProperties));


					if (originalRichTextProp != null && newRichTextProperty != null)
					{
						// Line spacing, expand/condense percentage and horizontal alignment are
						// checked even when no font property differed, because they affect layout
						// as well.
						if (originalRichTextProp.LineSpacing != newRichTextProperty.LineSpacing)
						{
							return true;
						}

						if (originalRichTextProp.ExpandCondensePercentage != newRichTextProperty.ExpandCondensePercentage)
						{
							return true;
						}

						if (originalRichTextProp.HorizontalAlignment != newRichTextProperty.HorizontalAlignment)
						{
							return true;
						}
					}

				}
			}

			return false;
		}

		/// <summary>
		/// Only entities that were already autofit are refit when they move, since their available
		/// space depends on where they sit.
		/// </summary>
		private void AutoFitTextIfLeftOrTopPropertyChanged(AppChangedPropertiesEventArgs e)
		{
			var autoFitData = new Dictionary<string, IList<AutoFitData>>();
			bool performedAutofit = false;

			foreach (var entity in e.PreviousState.Keys)
			{
				var originalRichTextEntity = entity as RichTextEntity;
				if (originalRichTextEntity != null && originalRichTextEntity.AutoFit)
				{

					var originalProps = (PrintEngine.LabelProperties.CompositeLabelEntityProperties)e.PreviousState[entity];
					PrintEngine.LabelProperties.CompositeLabelEntityProperties newProps = null;
					if (e.NewState.Keys.Contains(entity))
					{
						newProps = (PrintEngine.LabelProperties.CompositeLabelEntityProperties)e.NewState[entity];
					}

					if (originalProps != null && newProps != null)
					{

						var originalEntityProp = (EntityProperties)originalProps.Get(typeof(EntityProperties));
						var newEntityProp = (EntityProperties)newProps.Get(typeof(EntityProperties));
						if (newEntityProp != null && originalEntityProp != null)
						{
							if (originalEntityProp.Left != newEntityProp.Left || originalEntityProp.Top != newEntityProp.Top)
							{
								CommitEditingChanges();
								bool isDataBoundEntity = entity is IDataBoundEntity && ((IDataBoundEntity)entity).IsDataBound;

								if (isDataBoundEntity)
								{
									// Let AutoSize occur upon a restore selection later in the process
									//  That will ensure that updates to other entities that get autofit too are handled correctly
									performedAutofit = true;
								}
								else
								{
									foreach (var labelContent in ActiveRegion.LabelContents.ToList())
									{
										if (labelContent.LabelEntities.GetNonContainerEntities().Contains(entity))
										{
											bool suppressUpdate = !performedAutofit;
											this.AutoSizeRichText(labelContent.LabelNumber, entity.ID, suppressUpdate, autoFitData);
										}
									}
								}

								CancelEditingChanges();
							}
						}
					}
				}
			}


			if (performedAutofit)
			{
				// At this point, the binding has occured, but the rerender is not done
				RestoreSelection();
			}
		}

		private void AutoFitTextIfExpandCondensePropertyChanged(AppChangedPropertiesEventArgs e)
		{
			var autoFitData = new Dictionary<string, IList<AutoFitData>>();
			bool performedAutofit = false;

			foreach (var entity in e.PreviousState.Keys)
			{
				var originalRichTextEntity = entity as RichTextEntity;
				if (originalRichTextEntity != null && originalRichTextEntity.AutoFit)
				{

					var originalProps = (PrintEngine.LabelProperties.CompositeLabelEntityProperties)e.PreviousState[entity];
					PrintEngine.LabelProperties.CompositeLabelEntityProperties newProps = null;
					if (e.NewState.Keys.Contains(entity))
					{
						newProps = (PrintEngine.LabelProperties.CompositeLabelEntityProperties)e.NewState[entity];
					}

					if (originalProps != null && newProps != null)
					{
						var originalRichTextProp = (RichTextProperties)originalProps.Get(typeof(RichTextProperties));
						var newRichTextProperty = (RichTextProperties)newProps.Get(typeof(RichTextProperties));

						if (newRichTextProperty != null)
						{
							if (originalRichTextProp.ExpandCondensePercentage != newRichTextProperty.ExpandCondensePercentage)
							{
								CommitEditingChanges();
								// Data-bound or linked entities are refit with notification on
								// every label they appear in, and the selection is restored
								// afterwards.
								if (originalRichTextEntity.IsDataBound || this.ActiveRegion.IsLabelEntityLinked(entity))
								{
									foreach (var labelContent in ActiveRegion.LabelContents)
									{
										if (labelContent.LabelEntities.Contains(entity))
										{
											this.AutoSizeRichText(labelContent.LabelNumber, entity.ID, updateUI: true, cache: autoFitData);
											performedAutofit = true;

										}
									}

								}
								else
								{
									// Unlike the position handler, this one searches all label
									// entities rather than only the non-container ones.
									foreach (var labelContent in ActiveRegion.LabelContents)
									{
										if (labelContent.LabelEntities.Contains(entity))
										{
											bool suppressUpdate = !performedAutofit;
											this.AutoSizeRichText(labelContent.LabelNumber, entity.ID, suppressUpdate, autoFitData);
										}
									}

								}

								CancelEditingChanges();
							}
						}
					}
				}
			}


			if (performedAutofit)
			{
				// At this point, the binding has occured, and the autofit is performed,  But the rerender is not done
				RestoreSelection();
			}
		}

		private void RestoreSelection()
		{
			// The selection is captured before the UDF update because the update rebuilds the
			// shapes; selection-changed events are suppressed so the rebuild does not fire
			// spurious changes.
			var selection = SelectionState.GetSelectionState(this);
			using (this.SelectionChangedController.SuppressSelectionChanged())
			{
				this.UpdateLabelsToUdf();

				// Backup selection info and restore, as this may be expensive
				SelectionState.RestoreSelection(this, selection);
			}
		}

		/// <summary>
		/// Returns the stacked text shape that holds the entity on the given label surface, or null
		/// if no stacked text contains it.
		/// </summary>
		private IStackedTextShape GetStackedTextContainingEntity(int labelNumber, Guid entityId)
		{
			var labelSurface = GetLabelSurfaceFromLabelNumber(labelNumber);

			foreach (var label in labelSurface.Labels)
			{
				foreach (var stackedtext in label.GetShapes().OfType<IStackedTextShape>())
				{
					foreach (var shape in stackedtext.Shapes)
					{
						if (shape.LabelEntity.ID == entityId)
						{
							return stackedtext;
						}
					}
				}
			}

			return null;
		}

		private Vector RecalculateShapeNudgeOffset(Vector offsetVector)
		{
			var rotationMatrix = new Matrix();
			// Rotating by the negative of the view rotation turns a screen-space nudge into label
			// space. For example, with a 90 degree view, a right-arrow nudge becomes movement
			// along the label's own axis.
			rotationMatrix.Rotate(-LabelViewRotation);
			return rotationMatrix.Transform(offsetVector);
		}


		/// <summary>
		/// gets the unprintable rect of the part specified in the region
		///
		/// If no index is specified in the UDF call, the unprintable boarders will be based on the highest
		///  possible length of the part.
		/// If the index is specified, the unprintable boarders will be based
		///  on either the part itself or the length of the index in the UDF (if it is higher in either dimension).
		/// </summary>
		public System.Windows.Rect GetUnprintableRect(Region region, int index)
		{
			var unprintableRect = new System.Windows.Rect();
			unprintableRect.X = 0;
			unprintableRect.Y = 0;

			// Without part info an empty rect at the origin is returned.
			if (PartInfo == null)
			{
				return unprintableRect;
			}

			int? overrideLabelLength = null;
			// With no label contents, or no content at this index, the part height alone sets the
			// length.
			if (region.LabelContents.Count != 0)
			{
				var labelContent = region.LabelContents.Find(index);
				if (labelContent != null)
				{
					overrideLabelLength = labelContent.OverrideLabelLength;
				}
			}

			if (PartInfo.OutputOrientation == LabelOutputOrientation.Portrait)
			{
				// The unprintable margin is added on both sides, so the rect covers the part plus
				// two left margins across and two top margins along the length.
				unprintableRect.Width = PartInfo.Width + (PartInfo.UnPrintableLeft * 2);
				// An override label length can only grow the length, never shrink it below the
				// part height.
				var length = overrideLabelLength.HasValue
							? Math.Max(overrideLabelLength.Value, PartInfo.Height)
							: PartInfo.Height;

				unprintableRect.Height = length + (PartInfo.UnPrintableTop * 2);
			}
			else // (LabelOutputOrientation.Landscape)
			{
				// In landscape the part width runs vertically and the length runs horizontally, so
				// the two axes swap while the margins stay paired with the same part dimension.
				unprintableRect.Height = PartInfo.Width + (PartInfo.UnPrintableLeft * 2);
				var length = overrideLabelLength.HasValue
								? Math.Max(overrideLabelLength.Value, PartInfo.Height)
								: PartInfo.Height;

				unprintableRect.Width = length + (PartInfo.UnPrintableTop * 2);
			}

			// PartInfo sizes are in ten-thousandths of an inch; dividing by 10000 gives inches and
			// multiplying by 96 gives WPF device-independent pixels. Example: a width of 20000
			// plus UnPrintableLeft 500 on each side is 21000, which is 2.1 in, or 201.6 px.
			unprintableRect.Height /= 10000d;
			unprintableRect.Width /= 10000d;
			unprintableRect.X /= 10000d;
			unprintableRect.Y /= 10000d;

			unprintableRect.Height *= 96d;
			unprintableRect.Width *= 96d;
			unprintableRect.X *= 96d;
			unprintableRect.Y *= 96d;

			return unprintableRect;
		}

		private IEnumerable<IHistoryItem> SetWiremarkModeForSelectedLabelsWithUndo()
		{
			var options = new List<IHistoryItem>();
			foreach (var selectedLabelSurfaceNumber in this.SelectedLabelSurfaceNumbers)
			{
				foreach (var zoneId in GetSelectedZoneIds(ActiveRegion, selectedLabelSurfaceNumber))
				{
					var zoneContainer = ActiveRegion.GetZoneContainer(zoneId, selectedLabelSurfaceNumber, false);
					
					// We know all selected labels got updated, because we selected them all
					if (zoneContainer.IsWiremarked)
					{
						zoneContainer.StopWireMark(false);
						// One history item is recorded for each zone toggled, so undo reverses
						// each zone separately.
						options.Add(new StopWiremarkModeHistoryItem(ActiveRegion, selectedLabelSurfaceNumber, zoneContainer.ZoneId, true));
					}
					else
					{
						zoneContainer.StartWireMark();
						options.Add(new StartWiremarkModeHistoryItem(ActiveRegion, selectedLabelSurfaceNumber, zoneContainer.ZoneId, true));
					}
				}
			}

			return options;
		}

		#region LabelContent Helpers
		private static void PullEntityToFront(LabelContent labelContent, EntityBase entity)
		{
			labelContent.PullEntityToFront(entity);

		}

		private static void DropEntityToBack(LabelContent labelContent, EntityBase entity)
		{
			labelContent.DropEntityToBack(entity);
		}
		#endregion

	}
}
