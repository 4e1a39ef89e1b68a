/*
 * Turns a grid entity's structure into one PolyPolyLineEntity of drawing primitives: filled
 * rectangles for non-transparent cell backgrounds, and open two-point stroke segments for column
 * and row borders. The public builders share private renderers that append to the entity they are
 * given. Each renderer recurses into cells holding nested grids, at an origin built from the
 * parent entity's position and the cell bounds. Border renderers take each segment's color and
 * thickness from grid defaults, override them from neighbouring cells or merge groups, and join
 * adjacent runs of equal style into one line. RenderLineCrosses must run after the borders exist,
 * because it lengthens thick segments that meet at shared points so their ends overlap at corners.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using PrintEngine.Common.Framework;
using PrintEngine.Common.Framework.Comparers;
using PrintEngine.Common.Framework.Extensions;

namespace PrintEngine.UDF
{
	public static class GridOutlineBuilder
	{
		#region GRID OUTLITE

		/// <summary>
		///     Creates an outline Poly entity of all of the grid's walls
		/// </summary>
		/// <param name="gridEntity"> The grid structure to create the outline of </param>
		/// <returns> The resulting polypolyline </returns>
		public static PolyPolyLineEntity BuildGridOutlite(GridEntity gridEntity)
		{
			// FillRule.Nonzero is set only in this builder; BuildGridBackground and
			// BuildGridBorders leave the entity's default fill rule.
			var gridOutline = new PolyPolyLineEntity
			{
				BackColor = gridEntity.BackColor,
				ForeColor = gridEntity.ForeColor,
				FillRule = FillRule.Nonzero
			};
			// Backgrounds are appended before the borders. The cross pass at the end only picks
			// two-point lines thicker than one dot, so the four-point, zero-thickness background
			// rectangles are never adjusted.
			RenderGridBackground(gridOutline, gridEntity.Position, gridEntity.Structure);
			RenderVerticalGridBorders(gridOutline, gridEntity.Position, gridEntity.Structure);
			RenderHorizontalGridBorders(gridOutline, gridEntity.Position, gridEntity.Structure);
			// Must follow both border passes, because it reads the lines already added to
			// gridOutline.
			RenderLineCrosses(gridOutline);
			return gridOutline;
		}

		/// <summary>
		/// Builds only the cell and merge-group fills, with no borders and no corner adjustment.
		/// </summary>
		public static PolyPolyLineEntity BuildGridBackground(GridEntity gridEntity)
		{
			var gridOutline = new PolyPolyLineEntity
			{
				BackColor = gridEntity.BackColor,
				ForeColor = gridEntity.ForeColor
			};
			RenderGridBackground(gridOutline, gridEntity.Position, gridEntity.Structure);
			return gridOutline;
		}

		/// <summary>
		/// Builds only the border segments and then applies the corner extensions; no fills are
		/// added.
		/// </summary>
		public static PolyPolyLineEntity BuildGridBorders(GridEntity gridEntity)
		{
			var gridOutline = new PolyPolyLineEntity
			{
				BackColor = gridEntity.BackColor,
				ForeColor = gridEntity.ForeColor
			};
			RenderVerticalGridBorders(gridOutline, gridEntity.Position, gridEntity.Structure);
			RenderHorizontalGridBorders(gridOutline, gridEntity.Position, gridEntity.Structure);
			RenderLineCrosses(gridOutline);
			return gridOutline;
		}

		/// <summary>
		///     Renders the grid's background with transparency or not.
		/// </summary>
		/// <param name="gridOutline"> The poly entity which contains the lines to create </param>
		/// <param name="position">
		///     In the case of a nested cell the position must be changed based on the
		///     containing cells position
		/// </param>
		/// <param name="structure"> The grid structure which defines the cells and borders </param>
		private static void RenderGridBackground(PolyPolyLineEntity gridOutline, Point position, GridStructure structure)
		{
			// Columns are the outer loop and rows the inner, so each grid cell is visited once,
			// and nested grids are emitted in column-major order.
			for (var col = 0; col < structure.ColumnCount; col++)
			for (var row = 0; row < structure.RowCount; row++)
			{
				// Any cell inside a merge group, root included, is skipped here along with its
				// nested grid; the loop over MergeGroups below draws each group once through its
				// root cell.
				if (structure.MergeGroups.Any(lamItem => ((col >= lamItem.StartCol) && (col <= lamItem.EndCol))
				                                         && ((row >= lamItem.StartRow) && (row <= lamItem.EndRow))))
				{
					continue;
				}

				// A transparent cell produces no polygon, but its nested grid is still rendered
				// below.
				if (structure[col, row].BackColor != Colors.Transparent)
				{
					// Fill-only rectangle: zero thickness and a transparent stroke, so only the
					// fill shows, closed so the four corners form one polygon.
					var background = new PolyLine
					{
						Filled = true,
						Closed = true,
						StrokeColor = Colors.Transparent,
						Thickness = 0,
						FillColor = structure[col, row].BackColor
					};

					// Bounds are relative to the grid, so shifting by position places the
					// rectangle in the outline's coordinates; e.g. bounds at (10,5) with position
					// (100,200) give a top-left of (110,205).
					var cellRect = structure[col, row].Bounds;
					cellRect.Offset(position.X, position.Y);

					// Corners go clockwise with Y growing downward: top-left, top-right,
					// bottom-right, bottom-left.
					background.Points.Add(cellRect.TopLeft);
					background.Points.Add(cellRect.TopRight);
					background.Points.Add(cellRect.BottomRight);
					background.Points.Add(cellRect.BottomLeft);

					gridOutline.AddPolyLine(background);
				}

				if (structure[col, row].IsParentCell)
				{
					// The nested grid's origin is the parent entity's position plus the cell's
					// top-left bounds, not the position parameter passed in.
					RenderGridBackground(gridOutline, new Point(structure[col, row].Parent.ParentEntity.Position.X
					                                + structure[col, row].Bounds.Left,
						structure[col, row].Parent.ParentEntity.Position.Y + structure[col, row].Bounds.Top),
						structure[col, row].Structure);
				}
			}

			// Each merge group is filled once over its root cell's Bounds, offset like an ordinary
			// cell; a root holding a nested grid recurses the same way.
			foreach (var mergeGroup in structure.MergeGroups)
			{
				if (mergeGroup.RootCell.BackColor != Colors.Transparent)
				{
					var background = new PolyLine
					{
						Filled = true,
						Closed = true,
						StrokeColor = Colors.Transparent,
						Thickness = 0,
						FillColor = mergeGroup.RootCell.BackColor
					};

					var cellRect = mergeGroup.RootCell.Bounds;
					cellRect.Offset(position.X, position.Y);

					background.Points.Add(cellRect.TopLeft);
					background.Points.Add(cellRect.TopRight);
					background.Points.Add(cellRect.BottomRight);
					background.Points.Add(cellRect.BottomLeft);

					gridOutline.AddPolyLine(background);
				}

				if (mergeGroup.RootCell.IsParentCell)
				{
					RenderGridBackground(gridOutline, new Point(mergeGroup.RootCell.Parent.ParentEntity.Position.X
					                                + mergeGroup.RootCell.Bounds.Left,
						mergeGroup.RootCell.Parent.ParentEntity.Position.Y + mergeGroup.RootCell.Bounds.Top),
						mergeGroup.RootCell.Structure);
				}
			}
		}

		/// <summary>
		///     Render the vertical grid borders, lines between each culumn; the outer left and right
		///     borders are only rendered for a grid that is not nested in a cell
		/// </summary>
		/// <param name="gridOutline"> The poly entity which contains the lines to create </param>
		/// <param name="position">
		///     In the case of a nested cell the position must be changed based on the
		///     containing cells position
		/// </param>
		/// <param name="structure"> The grid structure which defines the cells and borders </param>
		private static void RenderVerticalGridBorders(PolyPolyLineEntity gridOutline, Point position,
			GridStructure structure)
		{
			// A top-level grid (no ParentCell) runs leftCol from -1 to ColumnCount-1, which
			// includes the outer left and right edges. A nested grid runs from 0 to ColumnCount-2,
			// which gives inner lines only. E.g. with 3 columns, the top level uses -1,0,1,2 (4
			// lines), and a nested grid uses 0,1 (2 lines).
			for (var leftCol = structure.ParentCell == null ? -1 : 0;
				leftCol <= (structure.ParentCell == null ? structure.ColumnCount - 1 : structure.ColumnCount - 2);
				leftCol++)
			{
				// rightCol equals ColumnCount on the outer right edge, where it is never used as
				// an index.
				var rightCol = leftCol + 1;

				// One entry per row, seeded with the grid-wide column border style; a null entry
				// later means that row gets no segment. The lists follow RowHeights while the
				// loops run to RowCount, so RowHeights needs at least RowCount entries.
				var colorColl = structure.RowHeights.Select(_ => (Color?) structure.ColumnBorderColor).ToList();
				var thicknessColl = structure.RowHeights.Select(_ => (double?) structure.ColumnBorderThickness).ToList();

				//Find colors that may be obscured by the cell merge groups
				if ((leftCol >= 0) && (leftCol <= (structure.ColumnCount - 1)))
				{
					// If StartCol <= leftCol < EndCol for a group covering this row, the line runs
					// through the merged cell, so both entries are nulled. E.g. a group over
					// columns 1-3 hides the lines with leftCol 1 and 2, but not 3.
					for (var row = 0; row < structure.RowCount; row++)
					{
						if (structure.MergeGroups.Any(group => ((leftCol >= group.StartCol) && (leftCol < group.EndCol))
						                                       && ((row >= group.StartRow) && (row <= group.EndRow))))
						{
							colorColl[row] = null;
							thicknessColl[row] = null;
						}
					}
				}

				//Find colors from the merge cells inthe left column
				if (leftCol >= 0)
				{
					// Left side: the left cell's Right border replaces the default when it is set.
					// If the left column ends a merge group covering this row, the group's root
					// cell supplies it instead. Rows already hidden are skipped.
					for (var row = 0; row < structure.RowCount; row++)
					{
						if (colorColl[row].HasValue)
						{
							var mergeCell =
								structure.MergeGroups.FirstOrDefault(
									group => (leftCol == group.EndCol) && (row >= group.StartRow) && (row <= group.EndRow));
							if (mergeCell != null)
							{
								if (mergeCell.RootCell.BorderColor.Right != null)
								{
									colorColl[row] = mergeCell.RootCell.BorderColor.Right;
								}
							}
							else
							{
								if (structure[leftCol, row].BorderColor.Right != null)
								{
									colorColl[row] = structure[leftCol, row].BorderColor.Right;
								}
							}
						}

						// Thickness is resolved separately from color, so a cell may override only
						// one of the two.
						if (thicknessColl[row] != null)
						{
							var mergeCell =
								structure.MergeGroups.FirstOrDefault(
									group => (leftCol == group.EndCol) && (row >= group.StartRow) && (row <= group.EndRow));
							if (mergeCell != null)
							{
								if (mergeCell.RootCell.BorderThickness.Right != null)
								{
									thicknessColl[row] = mergeCell.RootCell.BorderThickness.Right;
								}
							}
							else
							{
								if (structure[leftCol, row].BorderThickness.Right != null)
								{
									thicknessColl[row] = structure[leftCol, row].BorderThickness.Right;
								}
							}
						}
					}
				}

				//Find colors from the merge cells inthe right column
				if (leftCol < structure.ColumnCount - 1)
				{
					// The right side runs after the left, so the right cell's Left border wins
					// when both neighbours set one. It is skipped on the outer right edge. E.g. a
					// left cell's Right of red and a right cell's Left of blue give blue.
					for (var row = 0; row < structure.RowCount; row++)
					{
						if (colorColl[row].HasValue)
						{
							var mergeCell =
								structure.MergeGroups.FirstOrDefault(
									group => (rightCol == group.StartCol) && (row >= group.StartRow) && (row <= group.EndRow));
							if (mergeCell != null)
							{
								if (mergeCell.RootCell.BorderColor.Left != null)
								{
									colorColl[row] = mergeCell.RootCell.BorderColor.Left;
								}
							}
							else
							{
								if (structure[rightCol, row].BorderColor.Left != null)
								{
									colorColl[row] = structure[rightCol, row].BorderColor.Left;
								}
							}
						}

						if (thicknessColl[row] != null)
						{
							var mergeCell =
								structure.MergeGroups.FirstOrDefault(
									group => (rightCol == group.StartCol) && (row >= group.StartRow) && (row <= group.EndRow));
							if (mergeCell != null)
							{
								if (mergeCell.RootCell.BorderThickness.Left != null)
								{
									thicknessColl[row] = mergeCell.RootCell.BorderThickness.Left;
								}
							}
							else
							{
								if (structure[rightCol, row].BorderThickness.Left != null)
								{
									thicknessColl[row] = structure[rightCol, row].BorderThickness.Left;
								}
							}
						}
					}
				}


				// Walks down the rows, joining consecutive rows of equal color and thickness into
				// one two-point segment; currentLine holds the open run.
				PolyLine currentLine = null;
				for (var row = 0; row < structure.RowCount; row++)
				{
					//If the line merged skip it for startup
					if ((colorColl[row] == null) && (thicknessColl[row] == null))
					{
						// A hidden row closes the current run, so no segment crosses a merged
						// area.
						if (currentLine != null)
						{
							gridOutline.AddPolyLine(currentLine);
							currentLine = null;
						}

						continue;
					}

					if (currentLine == null)
					{
						// Thickness is stored after DotsToInches, so the comparison below converts
						// the row's value the same way before testing equality.
						currentLine = new PolyLine
						{
							Filled = false,
							Closed = false
						};
						if (colorColl[row] != null)
						{
							currentLine.StrokeColor = colorColl[row].Value;
						}

						if (thicknessColl[row] != null)
						{
							currentLine.Thickness = thicknessColl[row].Value.DotsToInches();
						}
						// X adds the widths of columns 0..leftCol, which is zero for leftCol -1; Y
						// adds the heights of the earlier rows. E.g. widths 30,40 with leftCol 0
						// give X = position.X + 30, and heights 10,20 at row 2 give Y = position.Y
						// + 30.
						currentLine.Points.Add(new Point(position.X + structure.ColumnWidths.Take(leftCol + 1).Sum(),
							position.Y + structure.RowHeights.Take(row).Sum()));
						currentLine.Points.Add(new Point(currentLine.Points[0].X,
							currentLine.Points[0].Y + structure.RowHeights[row]));
					}
					else if ((currentLine.StrokeColor == colorColl[row].Value)
					         && (currentLine.Thickness == thicknessColl[row].Value.DotsToInches()))
					{
						// Same style: only the end point moves down by this row's height.
						currentLine.Points[1] = new Point(currentLine.Points[1].X, currentLine.Points[1].Y + structure.RowHeights[row]);
					}
					else
					{
						// Style change: the run is emitted and row is decremented, so the next
						// pass starts a new run at this same row; currentLine is then null, so the
						// row is not repeated again.
						gridOutline.AddPolyLine(currentLine);
						currentLine = null;
						//Start a new line at this row
						row--;
					}
				}

				// Emits the run still open after the last row.
				if (currentLine != null)
				{
					gridOutline.AddPolyLine(currentLine);
				}
			}

			//Render nested cells
			for (var col = 0; col < structure.ColumnCount; col++)
			for (var row = 0; row < structure.RowCount; row++)
			{
				// Every parent cell recurses here, merged or not, unlike the background pass.
				if (structure[col, row].IsParentCell)
				{
					RenderVerticalGridBorders(gridOutline, new Point(structure[col, row].Parent.ParentEntity.Position.X
					                                    + structure[col, row].Bounds.Left,
						structure[col, row].Parent.ParentEntity.Position.Y + structure[col, row].Bounds.Top),
						structure[col, row].Structure);
				}
			}
		}

		/// <summary>
		///     Renders the horizontal grid borders, lines between each of the rows; the outer top and bottom
		///     borders are only rendered for a grid that is not nested in a cell
		/// </summary>
		private static void RenderHorizontalGridBorders(PolyPolyLineEntity gridOutline, Point position,
			GridStructure structure)
		{
			for (var topRow = structure.ParentCell == null ? -1 : 0;
				topRow <= (structure.ParentCell == null ? structure.RowCount - 1 : structure.RowCount - 2);
				topRow++)
			{
				var bottomRow = topRow + 1;

				// One entry per column, seeded from the grid-wide row border style; ColumnWidths
				// needs at least ColumnCount entries.
				var colorColl = structure.ColumnWidths.Select(_ => (Color?) structure.RowBorderColor).ToList();
				var thicknessColl = structure.ColumnWidths.Select(_ => (double?) structure.RowBorderThickness).ToList();

				//Find colors that may be obscured by the cell merge groups
				if ((topRow >= 0) && (topRow <= (structure.RowCount - 1)))
				{
					for (var col = 0; col < structure.ColumnCount; col++)
					{
						// Lines with StartRow <= topRow < EndRow pass through a merged cell and
						// are hidden for that group's columns.
						if (structure.MergeGroups.Any(group => (topRow >= group.StartRow) && (topRow < group.EndRow)
						                                       && ((col >= group.StartCol) && (col <= group.EndCol))))
						{
							colorColl[col] = null;
							thicknessColl[col] = null;
						}
					}
				}

				//Handle the top row merge cells
				if (topRow >= 0)
				{
					// The upper cell's Bottom border, or its merge root's when a group ends at
					// topRow, overrides the default.
					for (var col = 0; col < structure.ColumnCount; col++)
					{
						if (colorColl[col].HasValue)
						{
							var mergeCell =
								structure.MergeGroups.FirstOrDefault(
									group => (topRow == group.EndRow) && (col >= group.StartCol) && (col <= group.EndCol));
							if (mergeCell != null)
							{
								if (mergeCell.RootCell.BorderColor.Bottom != null)
								{
									colorColl[col] = mergeCell.RootCell.BorderColor.Bottom;
								}
							}
							else
							{
								if (structure[col, topRow].BorderColor.Bottom != null)
								{
									colorColl[col] = structure[col, topRow].BorderColor.Bottom;
								}
							}
						}

						if (thicknessColl[col] != null)
						{
							var mergeCell =
								structure.MergeGroups.FirstOrDefault(
									group => (topRow == group.EndRow) && (col >= group.StartCol) && (col <= group.EndCol));
							if (mergeCell != null)
							{
								if (mergeCell.RootCell.BorderThickness.Bottom != null)
								{
									thicknessColl[col] = mergeCell.RootCell.BorderThickness.Bottom;
								}
							}
							else
							{
								if (structure[col, topRow].BorderThickness.Bottom != null)
								{
									thicknessColl[col] = structure[col, topRow].BorderThickness.Bottom;
								}
							}
						}
					}
				}

				//Handle the bottom row merge cells
				if (topRow < structure.RowCount - 1)
				{
					// The lower cell's Top border, or its merge root's when a group starts at
					// bottomRow, is applied last and so takes precedence. It is skipped on the
					// bottom edge.
					for (var col = 0; col < structure.ColumnCount; col++)
					{
						if (colorColl[col].HasValue)
						{
							var mergeCell =
								structure.MergeGroups.FirstOrDefault(
									group => (bottomRow == group.StartRow) && (col >= group.StartCol) && (col <= group.EndCol));
							if (mergeCell != null)
							{
								if (mergeCell.RootCell.BorderColor.Top != null)
								{
									colorColl[col] = mergeCell.RootCell.BorderColor.Top;
								}
							}
							else
							{
								if (structure[col, bottomRow].BorderColor.Top != null)
								{
									colorColl[col] = structure[col, bottomRow].BorderColor.Top;
								}
							}
						}

						if (thicknessColl[col] != null)
						{
							var mergeCell =
								structure.MergeGroups.FirstOrDefault(
									group => (bottomRow == group.StartRow) && (col >= group.StartCol) && (col <= group.EndCol));
							if (mergeCell != null)
							{
								if (mergeCell.RootCell.BorderThickness.Top != null)
								{
									thicknessColl[col] = mergeCell.RootCell.BorderThickness.Top;
								}
							}
							else
							{
								if (structure[col, bottomRow].BorderThickness.Top != null)
								{
									thicknessColl[col] = structure[col, bottomRow].BorderThickness.Top;
								}
							}
						}
					}
				}


				// Runs left to right, joining columns of equal style into one segment.
				PolyLine currentLine = null;
				for (var col = 0; col < structure.ColumnCount; col++)
				{
					if ((colorColl[col] == null) && (thicknessColl[col] == null))
					{
						if (currentLine != null)
						{
							gridOutline.AddPolyLine(currentLine);
							currentLine = null;
						}

						continue;
					}

					if (currentLine == null)
					{
						currentLine = new PolyLine
						{
							Filled = false,
							Closed = false
						};
						if (colorColl[col] != null)
						{
							currentLine.StrokeColor = colorColl[col].Value;
						}

						if (thicknessColl[col] != null)
						{
							currentLine.Thickness = thicknessColl[col].Value.DotsToInches();
						}

						// Y is the total height of rows 0..topRow, which is zero for the top edge
						// at -1; X is the width of the earlier columns. E.g. heights 10,20 with
						// topRow 1 give Y = position.Y + 30.
						currentLine.Points.Add(new Point(position.X + structure.ColumnWidths.Take(col).Sum(),
							position.Y + structure.RowHeights.Take(topRow + 1).Sum()));
						currentLine.Points.Add(new Point(currentLine.Points[0].X + structure.ColumnWidths[col],
							currentLine.Points[0].Y));
					}
					else if ((currentLine.StrokeColor == colorColl[col].Value)
					         && (currentLine.Thickness == thicknessColl[col].Value.DotsToInches()))
					{
						currentLine.Points[1] = new Point(currentLine.Points[1].X + structure.ColumnWidths[col],
							currentLine.Points[1].Y);
					}
					else
					{
						// Style change: the run is emitted and this column is processed again as
						// the start of a new run.
						gridOutline.AddPolyLine(currentLine);
						currentLine = null;
						//Start a new line at this column
						col--;
					}
				}

				if (currentLine != null)
				{
					gridOutline.AddPolyLine(currentLine);
				}
			}

			//Render nested cells
			for (var col = 0; col < structure.ColumnCount; col++)
			for (var row = 0; row < structure.RowCount; row++)
			{
				// Every parent cell recurses here, merged or not, as in the vertical pass.
				if (structure[col, row].IsParentCell)
				{
					RenderHorizontalGridBorders(gridOutline, new Point(structure[col, row].Parent.ParentEntity.Position.X
					                                      + structure[col, row].Bounds.Left,
						structure[col, row].Parent.ParentEntity.Position.Y + structure[col, row].Bounds.Top),
						structure[col, row].Structure);
				}
			}
		}

		/// <summary>
		/// Only border-like lines qualify: thicker than one dot, exactly two points, and the first
		/// point not beyond the last on either axis, i.e. running left-to-right or top-to-bottom.
		/// </summary>
		private static void RenderLineCrosses(PolyPolyLineEntity gridOutline)
		{
			bool TwoPointRuleFilter(PolyLine line)
			{
				return line.Points.Count == 2;
			}

			var bottomToTopPointsRuleFilter = new Func<PolyLine, bool>(line =>
				(line.Points.First().X <= line.Points.Last().X) && (line.Points.First().Y <= line.Points.Last().Y));

			bool OnlyRenderLargerIconnessesThan1PixelRuleFilter(PolyLine line)
			{
				return line.Thickness > 1.0d.DotsToInches();
			}

			// The corner passes edit the points of the PolyLine objects in this list in place,
			// rather than building new lines.
			var lines = gridOutline.PolyLines.Where(OnlyRenderLargerIconnessesThan1PixelRuleFilter)
				.Where(TwoPointRuleFilter)
				.Where(bottomToTopPointsRuleFilter)
				.ToList();

			// The order matters because each pass groups lines by start or end points that earlier
			// passes may already have moved. E.g. RenderBottomLeft groups horizontals by a start
			// point that RenderTopLeft may have shifted.
			RenderTopLeft(lines);
			RenderTopRight(lines);
			RenderBottomRight(lines);
			RenderBottomLeft(lines);
		}

		/// <summary>
		/// Horizontal when the end and start Y agree under IsEqualTo.
		/// </summary>
		private static bool IsHorizontal(PolyLine line)
		{
			return line.Points.Last().Y.IsEqualTo(line.Points.First().Y);
		}

		private static bool IsVertical(PolyLine line)
		{
			return line.Points.Last().X.IsEqualTo(line.Points.First().X);
		}

		/// <summary>
		/// Finds joins where horizontal lines end at the same point where vertical lines start, and
		/// moves each vertical's start up by half the thickness of the next line in the join list.
		/// E.g. a 0.04-thick horizontal ending at (5,0) and a vertical starting there move the
		/// vertical's start to (5,-0.02).
		/// </summary>
		private static void RenderTopRight(List<PolyLine> gridOutline)
		{
			var fixSortingOrderCollection = new List<List<PolyLine>>();

			//Group the vertical lines by their start point
			var verticalLines = gridOutline
				.Where(IsVertical)
				.GroupBy(line => line.Points[0], new PointComparer())
				.ToList();

			//Group the horizontal lines by their end point
			var horizontalLines = gridOutline
				.Where(IsHorizontal)
				.GroupBy(line => line.Points[1], new PointComparer())
				.ToList();

			//For each group of horizontal lines search for vertical lines starting at their end point (the JOIN!)
			foreach (var endPointsLine in horizontalLines.ToList())
			{
				// Keys are matched with PointComparer, the same comparer used to build the groups.
				if (verticalLines.Any(g => new PointComparer().Equals(g.Key, endPointsLine.Key)))
				{
					//Build a collection of lines that share intersecting corners
					var currentFixSortingOrderList = new List<PolyLine>();

					//Add the horizontal lines that end at the join
					currentFixSortingOrderList.AddRange(endPointsLine.ToList());

					// Horizontals come first and verticals after, so the last vertical wraps
					// around to the first horizontal as its other line.
					currentFixSortingOrderList.AddRange(verticalLines.Where(g => new PointComparer().Equals(g.Key, endPointsLine.Key))
						.SelectMany(g => g.ToList()));

					//Add that collection of lines into a collection that needs sorting fixes
					fixSortingOrderCollection.Add(currentFixSortingOrderList);
				}
			}

			//foreach list of join lines try to balance everything out
			foreach (var lines in fixSortingOrderCollection.Where(list => list.Count > 1))
			for (var i = 0; i < lines.Count(); i++)
			{
				//Get the line after the current line, wrap around to first for last line
				var otherLine = i == lines.Count() - 1 ? lines[0] : lines[i + 1];
				//Fix only vertical lines
				if (IsHorizontal(lines[i]))
				{
					continue;
				}

				// Shift the Y value for the first point of the vertical lines to account for 
				// the thickness of the next line in the join
				var startPoint = lines[i].Points[0];
				// Only Points[0] moves, so later passes that group by Points[1] see the same end
				// points.
				lines[i].Points[0] = new Point(startPoint.X, startPoint.Y - (otherLine.Thickness / 2.0d));
			}
		}

		/// <summary>
		/// Mirror of RenderTopRight for points where vertical lines end and horizontal lines start:
		/// each vertical's end is pushed down by half the thickness of the next line in the join
		/// list, where verticals come first.
		/// </summary>
		private static void RenderBottomLeft(List<PolyLine> gridOutline)
		{
			var fixSortingOrderCollection = new List<List<PolyLine>>();

			var horizontalLines = gridOutline
				.Where(IsHorizontal)
				.GroupBy(line => line.Points[0], new PointComparer())
				.ToList();

			var verticalLines = gridOutline
				.Where(IsVertical)
				.GroupBy(line => line.Points[1], new PointComparer())
				.ToList();


			foreach (var endPointsLine in verticalLines.ToList())
			{
				if (!horizontalLines.Any(g => new PointComparer().Equals(g.Key, endPointsLine.Key)))
				{
					continue;
				}

				var currentFixSortingOrderList = new List<PolyLine>();

				currentFixSortingOrderList.AddRange(endPointsLine.ToList());

				currentFixSortingOrderList.AddRange(horizontalLines.Where(g => new PointComparer().Equals(g.Key, endPointsLine.Key))
					.SelectMany(g => g.ToList()));

				fixSortingOrderCollection.Add(currentFixSortingOrderList);
			}

			foreach (var lines in fixSortingOrderCollection.Where(list => list.Count > 1))
			for (var i = 0; i < lines.Count; i++)
			{
				var otherLine = i == lines.Count - 1 ? lines[0] : lines[i + 1];

				if (IsHorizontal(lines[i]))
				{
					continue;
				}

				var endPoint = lines[i].Points[1];
				// After filtering, Points has two entries, so the last point is the same Points[1]
				// read into endPoint.
				lines[i].Points[lines[i].Points.Count - 1] = new Point(endPoint.X, endPoint.Y + (otherLine.Thickness / 2.0d));
			}
		}

		/// <summary>
		/// Groups every filtered line by end point, keeps groups of two or more, and extends each
		/// horizontal line's end right by half its neighbour's thickness. E.g. a horizontal ending
		/// at (8,4) grouped with a 0.06-thick vertical ending there moves to (8.03,4).
		/// </summary>
		private static void RenderBottomRight(List<PolyLine> gridOutline)
		{
			var fixSortingOrderCollection = gridOutline.GroupBy(line => line.Points[1], new PointComparer())
				.Select(group => group.ToList())
				.ToList()
				.Where(list => list.Count > 1)
				.ToList();

			foreach (var lines in fixSortingOrderCollection)
			for (var i = 0; i < lines.Count; i++)
			{
				var otherLine = i == lines.Count - 1 ? lines[0] : lines[i + 1];

				var sharedPoint = lines[i].Points[1];

				if (!IsHorizontal(lines[i]))
				{
					continue;
				}

				lines[i].Points[lines[i].Points.Count - 1] = new Point(sharedPoint.X + (otherLine.Thickness / 2.0d),
					sharedPoint.Y);
			}
		}

		/// <summary>
		/// Groups lines by start point and moves each horizontal line's start left by half its
		/// neighbour's thickness, where the neighbour is the next line in the group, wrapping
		/// around. E.g. a horizontal and a 0.04-thick vertical both starting at (0,0) move the
		/// horizontal's start to (-0.02,0).
		/// </summary>
		private static void RenderTopLeft(List<PolyLine> gridOutline)
		{
			var fixSortingOrderCollection = gridOutline.GroupBy(line => line.Points[0], new PointComparer())
				.Select(group => group.ToList())
				.ToList()
				.Where(list => list.Count > 1)
				.ToList();

			foreach (var lines in fixSortingOrderCollection)
			for (var i = 0; i < lines.Count; i++)
			{
				var otherLine = i == lines.Count - 1 ? lines[0] : lines[i + 1];

				var sharedPoint = lines[i].Points[0];

				if (!IsHorizontal(lines[i]))
				{
					continue;
				}

				lines[i].Points[0] = new Point(sharedPoint.X - (otherLine.Thickness / 2.0d), sharedPoint.Y);
			}
		}

		#endregion
	}
}
