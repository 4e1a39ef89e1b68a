/*
 * Implements keyboard-style size nudges for the shape chosen by GetShapeToResize, navigation and
 * selection of label surfaces by number, PNG thumbnail generation into LabelDesign.ThumbnailView,
 * and a tri-state wire-mark query. Each nudge snapshots size, position, line endpoints and barcode
 * density per entity, resizes the shape from its top-left corner by ShapeNudgeDelta, propagates
 * the change to data-bound entities and related shapes, and then raises a resize event on the
 * active region's label of the first selected surface. Next/previous navigation realizes surfaces
 * on demand, and moving past the last label grows the label count. Thumbnails are drawn through
 * the monochromizing drawing context onto a 96 DPI bitmap.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using PrintEngine.BarcodeLibrary;
using PrintEngine.Common.Framework.Extensions;
using PrintEngine.Common.Framework.Renderers;
using PrintEngine.LabelEditor.CommandHistory;
using PrintEngine.LabelPartsDB;
using PrintEngine.Logging;
using PrintEngine.Renderers;
using PrintEngine.UDF;
using PrintEngine.UDF.Extensions;
using PrintEngine.LabelEditor;

namespace PrintEngine.LabelEditor
{
	public partial class EditorSurface : VirtualizingPanel, IScrollInfo, INotifyPropertyChanged, IEditorSurface, IDisposable
	{
		/// <summary>
		/// Shrinks the shape's height by ShapeNudgeDelta, doing nothing unless the height exceeds
		/// the delta so the result stays positive. Were the delta 0.1 inch and the height 2.0
		/// inches, the vertical factor is (2.0 - 0.1) / 2.0 = 0.95 and the width factor stays 1.0.
		/// </summary>
		public void DecreaseShapeHeight()
		{
			IShape shapeToResize = this.GetShapeToResize();
			if (shapeToResize != null)
			{
				if (shapeToResize.BoundsInInches.Height > EditorSurface.ShapeNudgeDelta)
				{
					// Before-resize snapshots keyed by entity; the lookups after the resize
					// require the shape to hold the same entities, since an entity missing here
					// would make the indexer throw.
					Dictionary<EntityBase, Size> oldSizes = new Dictionary<EntityBase, Size>();
					Dictionary<EntityBase, Point> oldPositions = new Dictionary<EntityBase, Point>();
					Dictionary<EntityBase, Point> oldPoint1s = new Dictionary<EntityBase, Point>();
					Dictionary<EntityBase, Point> oldPoint2s = new Dictionary<EntityBase, Point>();
					Dictionary<EntityBase, double> oldDensities = new Dictionary<EntityBase, double>();
					foreach (EntityBase entity in shapeToResize.GetLabelObjects())
					{
						LineEntity lineEntity = entity as LineEntity;
						BarcodeEntity barcodeEntity = entity as BarcodeEntity;
						oldSizes.Add(entity, new Size(entity.Width, entity.Height));
						oldPositions.Add(entity, entity.Position);
						// Entities that are not lines store default points and non-barcodes store
						// 0 density, so those fields compare equal before and after for other
						// entity types.
						oldPoint1s.Add(entity, (lineEntity != null) ? lineEntity.Point1 : default(Point));
						oldPoint2s.Add(entity, (lineEntity != null) ? lineEntity.Point2 : default(Point));
						oldDensities.Add(entity, (barcodeEntity != null) ? barcodeEntity.Density : 0.0);
					}
					// Scaling is anchored at the top-left of the bounds, so the top edge stays put
					// and only the bottom moves up.
					shapeToResize.ResizeShape(1.0, (shapeToResize.BoundsInInches.Height - EditorSurface.ShapeNudgeDelta) / shapeToResize.BoundsInInches.Height, shapeToResize.BoundsInInches.TopLeft, ResizeType.UseVertical);
					// Data-bound entities and related shapes are updated before the new values are
					// read, so the collected sizes include their effects.
					this.UpdateAllDatboundEntitiesFromShape(shapeToResize, null);
					this.UpdateAllRelatedShapes(shapeToResize);
					List<ResizedEntity> resizedEntities = new List<ResizedEntity>();
					foreach (EntityBase resized in shapeToResize.GetLabelObjects())
					{
						LineEntity newLineEntity = resized as LineEntity;
						BarcodeEntity newBarcodeEntity = resized as BarcodeEntity;
						Size size = new Size(resized.Width, resized.Height);
						Point newPoint1 = (newLineEntity != null) ? newLineEntity.Point1 : default(Point);
						Point newPoint2 = (newLineEntity != null) ? newLineEntity.Point2 : default(Point);
						double density = (newBarcodeEntity != null) ? newBarcodeEntity.Density : 0.0;
						ResizedEntity resizedEntity = new ResizedEntity(resized, oldSizes[resized], size, oldPositions[resized], resized.Position, oldPoint1s[resized], newPoint1, oldPoint2s[resized], newPoint2, oldDensities[resized], density);
						// Only entities whose recorded values actually differ are reported, and
						// the event is skipped entirely when nothing changed.
						if (resizedEntity.HasChanges())
						{
							resizedEntities.Add(resizedEntity);
						}
					}
					if (resizedEntities.Count > 0)
					{
						this.SelectedLabelSurfaces.First<LabelSurface>().GetLabelForRegion(this.ActiveRegion).RaiseSelectionResizedEvent(resizedEntities);
					}
				}
			}
		}
		/// <summary>
		/// Width nudges are offered only when no object is open for editing and a resizable shape
		/// exists.
		/// </summary>
		public bool CanIncreaseDecreaseWidth()
		{
			bool result;
			if (this.HasObjectOpenForEditing())
			{
				result = false;
			}
			else if (this.GetShapeToResize() == null)
			{
				result = false;
			}
			else
			{
				result = true;
			}
			return result;
		}

		/// <summary>
		/// Horizontal counterpart of DecreaseShapeHeight: requires the width to exceed
		/// ShapeNudgeDelta and scales width by (width - delta) / width from the top-left corner.
		/// </summary>
		public void DecreaseShapeWidth()
		{
			IShape shapeToResize = this.GetShapeToResize();
			if (shapeToResize != null)
			{
				if (shapeToResize.BoundsInInches.Width > EditorSurface.ShapeNudgeDelta)
				{
					Dictionary<EntityBase, Size> oldSizes = new Dictionary<EntityBase, Size>();
					Dictionary<EntityBase, Point> oldPositions = new Dictionary<EntityBase, Point>();
					Dictionary<EntityBase, Point> oldPoint1s = new Dictionary<EntityBase, Point>();
					Dictionary<EntityBase, Point> oldPoint2s = new Dictionary<EntityBase, Point>();
					Dictionary<EntityBase, double> oldDensities = new Dictionary<EntityBase, double>();
					foreach (EntityBase entity in shapeToResize.GetLabelObjects())
					{
						LineEntity lineEntity = entity as LineEntity;
						BarcodeEntity barcodeEntity = entity as BarcodeEntity;
						oldSizes.Add(entity, new Size(entity.Width, entity.Height));
						oldPositions.Add(entity, entity.Position);
						oldPoint1s.Add(entity, (lineEntity != null) ? lineEntity.Point1 : default(Point));
						oldPoint2s.Add(entity, (lineEntity != null) ? lineEntity.Point2 : default(Point));
						oldDensities.Add(entity, (barcodeEntity != null) ? barcodeEntity.Density : 0.0);
					}
					shapeToResize.ResizeShape((shapeToResize.BoundsInInches.Width - EditorSurface.ShapeNudgeDelta) / shapeToResize.BoundsInInches.Width, 1.0, shapeToResize.BoundsInInches.TopLeft, ResizeType.UseHorizontal);
					this.UpdateAllDatboundEntitiesFromShape(shapeToResize, null);
					this.UpdateAllRelatedShapes(shapeToResize);
					List<ResizedEntity> resizedEntities = new List<ResizedEntity>();
					foreach (EntityBase resized in shapeToResize.GetLabelObjects())
					{
						LineEntity newLineEntity = resized as LineEntity;
						BarcodeEntity newBarcodeEntity = resized as BarcodeEntity;
						Size size = new Size(resized.Width, resized.Height);
						Point newPoint1 = (newLineEntity != null) ? newLineEntity.Point1 : default(Point);
						Point newPoint2 = (newLineEntity != null) ? newLineEntity.Point2 : default(Point);
						double density = (newBarcodeEntity != null) ? newBarcodeEntity.Density : 0.0;
						// Every entity of the shape is added here, without a HasChanges filter,
						// and the event is raised even if the list holds no changes.
						resizedEntities.Add(new ResizedEntity(resized, oldSizes[resized], size, oldPositions[resized], resized.Position, oldPoint1s[resized], newPoint1, oldPoint2s[resized], newPoint2, oldDensities[resized], density));
					}
					this.SelectedLabelSurfaces.First<LabelSurface>().GetLabelForRegion(this.ActiveRegion).RaiseSelectionResizedEvent(resizedEntities);
				}
			}
		}
		/// <summary>
		/// Grows the width by ShapeNudgeDelta, but only while the new width still fits within the
		/// label's width converted from dots to inches; a wider result leaves the shape untouched.
		/// </summary>
		public void IncreaseShapeWidth()
		{
			IShape shapeToResize = this.GetShapeToResize();
			if (shapeToResize != null)
			{
				Dictionary<EntityBase, Size> oldSizes = new Dictionary<EntityBase, Size>();
				Dictionary<EntityBase, Point> oldPositions = new Dictionary<EntityBase, Point>();
				Dictionary<EntityBase, Point> oldPoint1s = new Dictionary<EntityBase, Point>();
				Dictionary<EntityBase, Point> oldPoint2s = new Dictionary<EntityBase, Point>();
				Dictionary<EntityBase, double> oldDensities = new Dictionary<EntityBase, double>();
				foreach (EntityBase entity in shapeToResize.GetLabelObjects())
				{
					LineEntity lineEntity = entity as LineEntity;
					BarcodeEntity barcodeEntity = entity as BarcodeEntity;
					oldSizes.Add(entity, new Size(entity.Width, entity.Height));
					oldPositions.Add(entity, entity.Position);
					oldPoint1s.Add(entity, (lineEntity != null) ? lineEntity.Point1 : default(Point));
					oldPoint2s.Add(entity, (lineEntity != null) ? lineEntity.Point2 : default(Point));
					oldDensities.Add(entity, (barcodeEntity != null) ? barcodeEntity.Density : 0.0);
				}
				Label label = this.SelectedLabelSurfaces.First<LabelSurface>().GetLabelForRegion(this.ActiveRegion);
				double newWidth = shapeToResize.BoundsInInches.Width + EditorSurface.ShapeNudgeDelta;
				if (newWidth <= label.Width.DotsToInches())
				{
					// The resize, the move back inside the label and the dependent updates run
					// inside one change block.
					using (this.DeclareChangeBlock())
					{
						shapeToResize.ResizeShape(newWidth / shapeToResize.BoundsInInches.Width, 1.0, shapeToResize.BoundsInInches.TopLeft, ResizeType.UseHorizontal);
						// Widening can push the rotated bounds past the label edge; the returned
						// translation is applied to the top-left to pull the shape back inside.
						TranslateTransform translateTransform = label.ConstrainRectToLabel(shapeToResize.RotatedBoundsInDots);
						shapeToResize.MoveShape(translateTransform.Transform(shapeToResize.BoundsInDots.TopLeft), false);
						this.UpdateAllDatboundEntitiesFromShape(shapeToResize, null);
						this.UpdateAllRelatedShapes(shapeToResize);
						List<ResizedEntity> resizedEntities = new List<ResizedEntity>();
						foreach (EntityBase resized in shapeToResize.GetLabelObjects())
						{
							LineEntity newLineEntity = resized as LineEntity;
							BarcodeEntity newBarcodeEntity = resized as BarcodeEntity;
							Size size = new Size(resized.Width, resized.Height);
							Point newPoint1 = (newLineEntity != null) ? newLineEntity.Point1 : default(Point);
							Point newPoint2 = (newLineEntity != null) ? newLineEntity.Point2 : default(Point);
							double density = (newBarcodeEntity != null) ? newBarcodeEntity.Density : 0.0;
							ResizedEntity resizedEntity = new ResizedEntity(resized, oldSizes[resized], size, oldPositions[resized], resized.Position, oldPoint1s[resized], newPoint1, oldPoint2s[resized], newPoint2, oldDensities[resized], density);
							if (resizedEntity.HasChanges())
							{
								resizedEntities.Add(resizedEntity);
							}
						}
						if (resizedEntities.Count > 0)
						{
							label.RaiseSelectionResizedEvent(resizedEntities);
						}
					}
				}
			}
		}
		/// <summary>
		/// Returns the surface before the current one, realizing and laying it out when it isn't
		/// yet realized; for label 0 it returns null.
		/// </summary>
		public LabelSurface GetPreviousLabelSurface(LabelSurface current)
		{
			LabelSurface labelSurface = null;
			int labelNumber = current.LabelSurfaceNumber - 1;
			if (labelNumber >= 0)
			{
				labelSurface = this.GetLabelSurfaceFromLabelNumberInternal(labelNumber);
				if (labelSurface == null && labelNumber >= 0)
				{
					labelSurface = this.RealizeAndLayoutLabelSurface(labelNumber);
				}
			}
			return labelSurface;
		}

		/// <summary>
		/// Returns the following surface. If its number is at or past TotalNumberOfLabels, the
		/// total grows by one, and in line mode the current label's content is first duplicated
		/// into the new number, before the surface is realized.
		/// </summary>
		public LabelSurface GetNextLabelSurface(LabelSurface current)
		{
			LabelSurface labelSurface = null;
			int nextNumber = current.LabelSurfaceNumber + 1;
			labelSurface = this.GetLabelSurfaceFromLabelNumberInternal(nextNumber);
			if (labelSurface == null)
			{
				if (this.TotalNumberOfLabels <= nextNumber)
				{
					if (this.IsLineMode)
					{
						this.ActiveRegion.DuplicateLineModeLabel(current.LabelSurfaceNumber, nextNumber, true);
					}
					this.AddLabelsToTotal(1);
				}
				labelSurface = this.RealizeAndLayoutLabelSurface(nextNumber);
			}
			return labelSurface;
		}

		/// <summary>
		/// Out-of-range numbers (below 0 or above MaximumSupportedLabels, the maximum itself
		/// allowed) throw, but the exception is caught and logged here, so callers never see it.
		/// </summary>
		public void SelectLabelSurface(int labelNumber, bool removeBlankLabels)
		{
			try
			{
				if (labelNumber < 0 || labelNumber > this.MaximumSupportedLabels)
				{
					throw new ArgumentOutOfRangeException("labelNumber");
				}
				LabelSurface labelSurface = this.GetLabelSurfaceFromLabelNumberInternal(labelNumber);
				if (labelSurface != null)
				{
					this.SelectLabelSurface(labelSurface, removeBlankLabels);
				}
				else
				{
					// For a surface that isn't realized, only its number is recorded as selected;
					// removeBlankLabels has no effect on this path.
					this.SelectedLabelSurfaceNumbers.Add(labelNumber);
				}
			}
			catch (Exception exceptionObject)
			{
				ProxyLogger.Instance.Error(exceptionObject);
			}
		}

		public void SelectLabelSurface(int labelNumber)
		{
			this.SelectLabelSurface(labelNumber, true);
		}

		/// <summary>
		/// Unlike SelectLabelSurface, the range exception reaches the caller. A number with no
		/// realized surface is ignored.
		/// </summary>
		public void DeselectLabelSurface(int labelNumber)
		{
			if (labelNumber < 0 || labelNumber > this.MaximumSupportedLabels)
			{
				throw new ArgumentOutOfRangeException("labelNumber");
			}
			LabelSurface labelSurface = this.GetLabelSurfaceFromLabelNumberInternal(labelNumber);
			if (labelSurface != null)
			{
				this.DeselectLabelSurface(labelSurface);
			}
		}

		/// <summary>
		/// Renders label 0 of the first region at 96 DPI into a square bitmap and stores it as PNG.
		/// The longer label side is fitted to the bitmap: a 4 by 2 inch label is 384 by 192 units,
		/// so a 200 pixel thumbnail uses a scale of 200 / 384, about 0.52.
		/// </summary>
		public void MakeThumbnail(int thumbnailSize)
		{
			Label label = this.GetLabel(0, 0);
			double scale = 1.0;
			RenderTargetBitmap renderTargetBitmap = null;
			renderTargetBitmap = new RenderTargetBitmap(thumbnailSize, thumbnailSize, 96.0, 96.0, PixelFormats.Pbgra32);
			double labelHeight = this.PartInfo.Height.PartDimensionInInches() * 96.0;
			// With auto-sizing, an override length on label 0 of the first side replaces the part
			// height; it is converted with InchesToDots rather than multiplied by 96.
			if (this.AutoSizeLabel)
			{
				LabelContent labelContent = this.LabelDesign.FirstSide.LabelContents.FirstOrDefault((LabelContent l) => l.LabelNumber == 0);
				if (labelContent != null)
				{
					if (labelContent.OverrideLabelLength.HasValue)
					{
						labelHeight = labelContent.OverrideLabelLength.Value.PartDimensionInInches().InchesToDots();
					}
				}
			}
			double labelWidth = this.PartInfo.Width.PartDimensionInInches() * 96.0;
			scale = (double)thumbnailSize / Math.Max(labelHeight, labelWidth);
			DrawingVisual drawingVisual = new DrawingVisual();
			using (SyranexDrawingContext context = SyranexDrawingContext.Create(drawingVisual.RenderOpen(), SyranexDrawingContext.AutoClose.True, SyranexDrawingContext.MonochromizeMode.True, null, null, new bool?(false)))
			{
				SolidColorBrush solidColorBrush = new SolidColorBrush(label.LabelColor);
				context.PushTransform(new ScaleTransform(scale, scale));
				Rect rect;
				// Portrait output swaps the part's width and height for the background rectangle.
				if (LabelOutputOrientation.Portrait == this.PartInfo.OutputOrientation)
				{
					rect = new Rect(new Size(labelHeight, labelWidth));
				}
				else
				{
					rect = new Rect(new Size(labelWidth, labelHeight));
				}
				// A first zone whose back color is not fully transparent is painted by the
				// background renderer; otherwise the label area is filled with the label color.
				if (this.PartInfo.Zones.Count > 0 && this.PartInfo.Zones[0].BackColor != Color.FromArgb(0, 0, 0, 0))
				{
					LabelBackgroundRenderer.CalculateAndDrawBackgroundAreaForEnhancedInkjetPrinter(this.LabelDesign.Regions[0], context, solidColorBrush, rect, this.PartInfo, 0.0, 0.0);
				}
				else
				{
					context.DrawRectangle(solidColorBrush, new Pen(solidColorBrush, 0.0), rect);
				}
				foreach (ShapeBase shapeBase in label.GetShapes())
				{
					bool pushed = false;
					StackedTextShape stackedTextShape = shapeBase as StackedTextShape;
					// Stacked text shapes carry their own render transform, pushed around the draw
					// and popped right after so it doesn't leak onto later shapes.
					if (stackedTextShape != null)
					{
						context.PushTransform(stackedTextShape.RenderTransform);
						pushed = true;
					}
					shapeBase.Draw(context);
					if (pushed)
					{
						context.Pop();
					}
				}
				// Pops the scale transform pushed before the background was drawn.
				context.Pop();
			}
			renderTargetBitmap.Render(drawingVisual);
			PngBitmapEncoder pngBitmapEncoder = new PngBitmapEncoder();
			pngBitmapEncoder.Frames.Add(BitmapFrame.Create(renderTargetBitmap));
			this.LabelDesign.ThumbnailView = new MemoryStream();
			pngBitmapEncoder.Save(this.LabelDesign.ThumbnailView);
		}

		/// <summary>
		/// Renders every label of surface 0 stacked vertically. Each label is drawn at the active
		/// region's label size, and the bitmap's longer side equals thumbnailMaxSize.
		/// </summary>
		public void MakeThumbnailEx(int thumbnailMaxSize)
		{
			LabelSurface labelSurface = this.GetLabelSurfaceFromLabelNumber(0);
			int labelCount = labelSurface.Labels.Count;
			int regionIndex = this.LabelDesign.Regions.IndexOf(this.ActiveRegion);
			double totalHeight = (double)labelCount * labelSurface.Labels[regionIndex].ActualHeight;
			double totalWidth = (double)labelCount * labelSurface.Labels[regionIndex].ActualWidth;
			// With 2 labels of 400 by 200 and a maximum of 300: totals are 800 by 400, scale is
			// 300 / 800 = 0.375, and because the width wins the bitmap is 300 by 150.
			double scale = (double)thumbnailMaxSize / Math.Max(totalWidth, totalHeight);
			RenderTargetBitmap renderTargetBitmap = (totalHeight >= totalWidth) ? new RenderTargetBitmap((int)(totalWidth * scale), thumbnailMaxSize, 96.0, 96.0, PixelFormats.Pbgra32) : new RenderTargetBitmap(thumbnailMaxSize, (int)(totalHeight * scale), 96.0, 96.0, PixelFormats.Pbgra32);
			DrawingVisual drawingVisual = new DrawingVisual();
			using (SyranexDrawingContext context = SyranexDrawingContext.Create(drawingVisual.RenderOpen(), SyranexDrawingContext.AutoClose.True, SyranexDrawingContext.MonochromizeMode.True, null, null, new bool?(false)))
			{
				// The horizontal scale is multiplied by labelCount because only the height is
				// stacked. In the example that is 0.75 across and 0.375 down, so each 400 by 200
				// cell becomes 300 by 75 pixels.
				context.PushTransform(new ScaleTransform(scale * (double)labelCount, scale));
				Rect rect = new Rect(new Size(totalWidth, totalHeight));
				double offsetY = 0.0;
				foreach (Label label in labelSurface.Labels)
				{
					context.PushTransform(new TranslateTransform(0.0, offsetY));
					// Fills each cell with a visual brush of the label itself, in a rectangle of
					// one label's width and height (total divided by labelCount).
					context.DrawRectangle(new VisualBrush(label), new Pen(new SolidColorBrush(label.LabelColor), 0.0), new Rect(new Size(rect.Width / (double)labelCount, rect.Height / (double)labelCount)));
					// Shapes drawn here are deselected for the drawing so they appear unselected;
					// the finally block reselects them even if drawing throws.
					List<IShape> deselectedShapes = new List<IShape>();
					try
					{
						foreach (IShape shape in label.GetShapes())
						{
							ShapeBase shapeBase = shape as ShapeBase;
							if (shapeBase != null)
							{
								StackedTextShape stackedTextShape = shapeBase as StackedTextShape;
								if (stackedTextShape != null)
								{
									Point center = stackedTextShape.RotatedBoundsInDots.GetCenter();
									// Stacked text is rotated about the center of its rotated
									// bounds. Its selected child lines are deselected rather than
									// the stacked shape itself.
									context.PushTransform(new RotateTransform(stackedTextShape.Rotation, center.X, center.Y));
									foreach (IShape childShape in stackedTextShape.Shapes)
									{
										if (childShape.IsSelected)
										{
											label.DeselectTheShapeInternal(childShape);
											deselectedShapes.Add(childShape);
										}
									}
									stackedTextShape.Draw(context);
									context.Pop();
								}
								else
								{
									if (shapeBase.IsSelected)
									{
										label.DeselectTheShapeInternal(shapeBase);
										deselectedShapes.Add(shapeBase);
									}
									shapeBase.Draw(context);
								}
							}
						}
					}
					finally
					{
						foreach (IShape deselectedShape in deselectedShapes)
						{
							label.SelectTheShapeInternal(deselectedShape);
						}
					}
					context.Pop();
					// Advances by one label's height, so labels at 0, 200 in the example land at
					// pixel rows 0 and 75.
					offsetY += rect.Height / (double)labelCount;
				}
				context.Pop();
			}
			renderTargetBitmap.Render(drawingVisual);
			PngBitmapEncoder pngBitmapEncoder = new PngBitmapEncoder();
			pngBitmapEncoder.Frames.Add(BitmapFrame.Create(renderTargetBitmap));
			this.LabelDesign.ThumbnailView = new MemoryStream();
			pngBitmapEncoder.Save(this.LabelDesign.ThumbnailView);
		}

		/// <summary>
		/// Wire marking can be toggled only in line mode with at least one label surface selected.
		/// </summary>
		public bool CanToggleWireMark()
		{
			if (this.IsLineMode && this.SelectedLabelSurfaceNumbers.Count > 0)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Returns true or false when every collected wire-mark state agrees, and null when the
		/// states are mixed or none were found.
		/// </summary>
		public bool? AreSelectedShapesWireMarkMode()
		{
			List<bool> states = new List<bool>();
			bool found = false;
			IEnumerable<bool> source;
			// With exactly one surface selected, the first stacked text shape open for editing
			// decides alone. Otherwise each stacked shape with selected lines contributes its
			// state.
			if (this.SelectedLabelSurfaceNumbers.Count == 1)
			{
				Label label = this.SelectedLabelSurfaces.First<LabelSurface>().GetLabelForRegion(this.ActiveRegion);
				foreach (IStackedTextShape openShape in label.GetShapes().OfType<IStackedTextShape>())
				{
					if (openShape.IsOpenForEditing)
					{
						states.Add(openShape.IsWiremarkMode);
						found = true;
						break;
					}
				}
				if (!found)
				{
					foreach (IStackedTextShape stackedShape in label.GetShapes().OfType<IStackedTextShape>())
					{
						if (stackedShape.SelectedLineNumbers.Count<int>() > 0)
						{
							states.Add(stackedShape.IsWiremarkMode);
							found = true;
						}
					}
				}
			}
			// Fallback: every zone container in every region's content for each selected label
			// number contributes its wire-mark flag.
			if (!found)
			{
				foreach (int labelNumber in this.SelectedLabelSurfaceNumbers)
				{
					foreach (Region region in this.Regions)
					{
						LabelContent labelContent = region.LabelContents.Find(labelNumber);
						if (labelContent != null)
						{
							foreach (ZoneContainerEntity zoneContainer in labelContent.LabelEntities.OfType<ZoneContainerEntity>())
							{
								states.Add(zoneContainer.IsWiremarked);
							}
						}
					}
				}
			}
			source = (from v in states
			select v).Distinct<bool>();
			bool? result;
			// Zero distinct values (nothing found) and two distinct values (mixed) both give null.
			if (source.Count<bool>() != 1)
			{
				result = null;
				return result;
			}
			result = source.First<bool>();
			return result;
		}
	}
}
