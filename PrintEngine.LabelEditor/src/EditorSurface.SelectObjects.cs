/*
 * Checks and changes the shape selection on the selected label surfaces. In line mode only shapes
 * inside stacked text containers count as content. Selecting all clears the selection, then
 * selects top-level and container shapes of the active region while selection-changed
 * notifications are held back, and SelectShapeOnLabel selects one shape by its entity ID.
 */
using System;
using System.Linq;

using PrintEngine.UDF;
using IShapeContainer = PrintEngine.LabelEditor.IShapeContainer;

namespace PrintEngine.LabelEditor
{
	public partial class EditorSurface
	{
		#region Select/Deselect objects
		/// <summary>
		/// Determines whether this instance [can select all shapes on selected labels].
		/// </summary>
		/// <returns>
		/// 	<c>true</c> if this instance [can select all shapes on selected labels]; otherwise, <c>false</c>.
		/// </returns>
		public bool CanSelectAllShapesOnSelectedLabels()
		{
			// Outside line mode any shape makes the result true; in line mode only a stacked text
			// shape that contains shapes does.
			if (!IsLineMode)
			{
				foreach (LabelSurface surface in SelectedLabelSurfaces)
				{
					foreach (Label label in surface.Labels)
					{
						if (label.GetShapes().Count() > 0)
						{
							return true;
						}
					}
				}
			}
			else
			{
				foreach (LabelSurface surface in SelectedLabelSurfaces)
				{
					foreach (Label label in surface.Labels)
					{
						foreach (IStackedTextShape shape in label.GetShapes().OfType<IStackedTextShape>())
						{
							if (shape.Shapes.Count > 0)
							{
								return true;
							}
						}
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Selects all shapes on selected labels.
		/// </summary>
		/// <param name="doNotSelectWiremarkedShape">if set to <c>true</c> [do not select wiremarked shape].</param>
		public void SelectAllShapesOnSelectedLabelsOnActiveRegion(bool doNotSelectWiremarkedShape = false)
		{
			DeselectAllShapes();

			using (SelectionChangedController.SuppressSelectionChanged())
			{
				foreach (LabelSurface surface in SelectedLabelSurfaces)
				{
					foreach (Label label in surface.Labels)
					{
						foreach (IShape shape in label.GetShapes())
						{
							// A rich text shape counts as selected only when both its
							// RichTextShape and IShape IsSelected report true; already selected,
							// unselectable or other-region shapes are left alone.
							if (!((shape is RichTextShape) ? ((RichTextShape)shape).IsSelected && shape.IsSelected : shape.IsSelected))
							{
								if (shape.CanSelect)
								{
									// With doNotSelectWiremarkedShape, stacked text containers
									// themselves are skipped, but their inner shapes are still
									// visited below, minus those whose entity is wiremark
									// generated.
									if (!doNotSelectWiremarkedShape || !(shape is StackedTextShape))
									{
										if (shape.Region == ActiveRegion)
											label.SelectTheShape(shape);
									}
								}
							}
							IShapeContainer container = shape as IShapeContainer;

							if (container != null)
							{
								foreach (IShape innerShape in container.Shapes)
								{
									bool innerShapeIsSelected = (innerShape is RichTextShape) ? ((RichTextShape)innerShape).IsSelected && innerShape.IsSelected : innerShape.IsSelected;
									RichTextEntity innderShapeLabelEntity = innerShape.LabelEntity as RichTextEntity;

									if (!innerShapeIsSelected)
									{
										if (innerShape.CanSelect)
										{
											if (!doNotSelectWiremarkedShape || (innderShapeLabelEntity == null || !innderShapeLabelEntity.IsWiremarkGenerated()))
											{
												// The region test uses the outer shape's region.
												if (shape.Region == ActiveRegion)
													label.SelectTheShape(innerShape);
											}
										}
									}
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Selects the specified shape on the specified label number
		/// </summary>
		/// <param name="shapeGuid"></param>
		/// <param name="labelNumber"></param>
		public void SelectShapeOnLabel(Guid shapeGuid, int labelNumber)
		{
			LabelSurface surface = GetLabelSurfaceFromLabelNumber(labelNumber);

			if (surface == null)
				return;

			foreach (var label in surface.Labels)
			{
				if (label != null)
				{
					IShape shapeToSelect = null;
					// In line mode only shapes inside stacked text containers are searched and the
					// first match wins; otherwise top-level shapes are searched. Each label of the
					// surface selects its own match.
					if (IsLineMode)
					{
						foreach (var shape in label.GetShapes())
						{
							if (shape is StackedTextShape)
							{
								shapeToSelect = ((StackedTextShape)shape).Shapes.Where(x => x.LabelEntity.ID == shapeGuid).FirstOrDefault();

								if (shapeToSelect != null)
									break;
							}
						}
					}
					else
						shapeToSelect = label.GetShapes().Where(x => x.LabelEntity.ID == shapeGuid).FirstOrDefault();

					if (shapeToSelect != null)
						label.SelectTheShape(shapeToSelect);
				}
			}
		}
		#endregion
	}
}
