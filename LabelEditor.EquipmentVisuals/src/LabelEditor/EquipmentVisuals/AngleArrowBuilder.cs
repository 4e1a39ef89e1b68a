/*
 * Turns the properties of an angle arrow label entity into closed polygon outlines. BuildEntity
 * first clamps the adapter's sizes in place through NormalizeProperties and then rebuilds its
 * child entities; BuildEntityWithoutNormalization skips the clamping. Point lists are built in a
 * local frame from (0,0) to (width,height) and can take a straight, left-sided, right-sided or
 * both-sided shape, each with or without a head. In the angled shapes the horizontal stem lies
 * along y = height and the vertical arm runs toward y = 0. When the entity can be cut and is built
 * for printing, the dimensions are enlarged and the points shifted before they fill the drawing
 * polyline. A second, unfilled outline from the unenlarged values is added whenever CanCut is set
 * and both sizes are positive.
 */
using PrintEngine.UDF;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace LabelEditor.EquipmentVisuals
{
	/// <summary>
	/// Holds no mutable state: each method works on its arguments or on the adapter passed in, and
	/// the Normalize methods write their results back into that adapter.
	/// </summary>
	public static class AngleArrowBuilder
	{
		public static readonly double MaxAllowedCornerRadius = 4;
		/// <summary>
		/// Floor for CornerRadius; NormalizeCornerRadius raises any smaller or negative radius to
		/// this value.
		/// </summary>
		public static readonly double MinAllowedCornerRadius = 0.01;
		/// <summary>
		/// Minimum Width and Height for angled arrows; MinSizeForStraightArrow is the minimum for
		/// straight ones, and NormalizeSizesSubjectToConstants picks between them by
		/// IsStraightArrow.
		/// </summary>
		public static readonly double MinArrowSize = 0.001;
		public static readonly double MinSizeForStraightArrow = 0.002;
		public static readonly double MinRotationPointOffset = 2;

		/// <summary>
		/// Upper clamps for head length, head width and stem width, applied by the matching
		/// Normalize methods; each is paired with a Min value below.
		/// </summary>
		public static readonly double MaxAllowedArrowHeadLength = 2.1;
		public static readonly double MaxAllowedArrowHeadWidth = 2.1;
		public static readonly double MaxAllowedArrowStemWidth = 2.1;

		/// <summary>
		/// Lower clamps: a value below one of these is raised to it, and a value between the pair
		/// is kept unchanged.
		/// </summary>
		public static readonly double MinAllowedArrowHeadLength = 0.005;
		public static readonly double MinAllowedArrowHeadWidth = 0.005;
		public static readonly double MinAllowedArrowStemWidth = 0.001;

		/// <summary>
		/// Raises the radius to MinAllowedCornerRadius, then caps it at the smaller of Width and
		/// Height, but only when it also exceeds ArrowStemWidth. For example, radius 5 with stem
		/// 0.5, width 3 and height 2 becomes 2, while radius 5 with stem 6 stays at 5.
		/// </summary>
		private static void NormalizeCornerRadius(AngleArrowPropertyAdapter labelEntity)
		{
			labelEntity.CornerRadius = Math.Max(MinAllowedCornerRadius, labelEntity.CornerRadius);
			double width = labelEntity.Width;
			double height = labelEntity.Height;
			if (labelEntity.CornerRadius > labelEntity.ArrowStemWidth &&
				labelEntity.CornerRadius > Math.Min(height, width))
			{
				labelEntity.CornerRadius = Math.Min(height, width);
			}
		}

		/// <summary>
		/// Gives Width and Height a floor of 0.002 for straight arrows and 0.001 otherwise; larger
		/// values pass unchanged.
		/// </summary>
		private static void NormalizeSizesSubjectToConstants(AngleArrowPropertyAdapter labelEntity)
		{
			double minSize = labelEntity.IsStraightArrow
				? MinSizeForStraightArrow
				: MinArrowSize;
			labelEntity.Width = Math.Max(minSize, labelEntity.Width);
			labelEntity.Height = Math.Max(minSize, labelEntity.Height);
		}
		/// <summary>
		/// Angled arrows get Width and Height of at least ArrowStemWidth + 0.001, so each side is
		/// longer than the stem is thick; for example, stem 0.5 with Height 0.3 becomes 0.501.
		/// Straight arrows are left alone.
		/// </summary>
		private static void NormalizeSizesSubjectToStem(AngleArrowPropertyAdapter labelEntity)
		{
			if (!labelEntity.IsStraightArrow)
			{
				labelEntity.Width = Math.Max(labelEntity.ArrowStemWidth + MinAllowedArrowStemWidth, labelEntity.Width);
				labelEntity.Height = Math.Max(labelEntity.ArrowStemWidth + MinAllowedArrowStemWidth, labelEntity.Height);
			}
		}

		/// <summary>
		/// Clamps ArrowHeadLength into 0.005 to 2.1; the bounds are checked in turn, so at most one
		/// assignment happens.
		/// </summary>
		private static void NormalizeArrowHeadLength(AngleArrowPropertyAdapter labelEntity)
		{
			if (labelEntity.ArrowHeadLength < MinAllowedArrowHeadLength)
			{
				labelEntity.ArrowHeadLength = MinAllowedArrowHeadLength;
			}
			else if (labelEntity.ArrowHeadLength > MaxAllowedArrowHeadLength)
			{
				labelEntity.ArrowHeadLength = MaxAllowedArrowHeadLength;
			}
		}

		/// <summary>
		/// Same clamp for ArrowHeadWidth, range 0.005 to 2.1.
		/// </summary>
		private static void NormalizeArrowHeadWidth(AngleArrowPropertyAdapter labelEntity)
		{
			if (labelEntity.ArrowHeadWidth < MinAllowedArrowHeadWidth)
			{
				labelEntity.ArrowHeadWidth = MinAllowedArrowHeadWidth;
			}
			else if (labelEntity.ArrowHeadWidth > MaxAllowedArrowHeadWidth)
			{
				labelEntity.ArrowHeadWidth = MaxAllowedArrowHeadWidth;
			}
		}

		/// <summary>
		/// Clamps ArrowStemWidth into 0.001 to 2.1.
		/// </summary>
		private static void NormalizeArrowStemWidth(AngleArrowPropertyAdapter labelEntity)
		{
			if (labelEntity.ArrowStemWidth < MinAllowedArrowStemWidth)
			{
				labelEntity.ArrowStemWidth = MinAllowedArrowStemWidth;
			}
			else if (labelEntity.ArrowStemWidth > MaxAllowedArrowStemWidth)
			{
				labelEntity.ArrowStemWidth = MaxAllowedArrowStemWidth;
			}
		}

		/// <summary>
		/// Picks a shape from the adapter's flags: straight wins over sidedness, and a non-straight
		/// arrow that is not left-sided is built as right-sided. This overload reads the stored
		/// values without any printing enlargement and never yields the both-sided shape.
		/// </summary>
		private static List<Point> CreateArrow(AngleArrowPropertyAdapter entityAdapter)
		{
			if (!entityAdapter.IsStraightArrow)
			{
				if (!entityAdapter.IsLeftSidedArrow)
				{
					return CreateRightSidedArrow(entityAdapter);
				}
				return CreateLeftSidedArrow(entityAdapter);
			}
			return CreateStraightArrow(entityAdapter);
		}

		/// <summary>
		/// Dispatcher used by BuildEntityWithoutNormalization. For non-straight arrows, both side
		/// flags together select the both-sided shape; otherwise isRightSidedArrow is not consulted
		/// and isLeftSidedArrow alone decides. Straight arrows ignore the side flags, the rounded
		/// corner and the radius.
		/// </summary>
		private static List<Point> CreateArrow(bool isStraightArrow,
											   bool isLeftSidedArrow,
											   bool isRightSidedArrow,
											   double width,
											   double height,
											   bool useRoundedCorner,
											   double cornerRadius,
											   bool includeArrowHead,
											   double arrowStemWidth,
											   double arrowHeadWidth,
											   double arrowHeadLength)
		{
			if (!isStraightArrow)
			{
				if (isLeftSidedArrow && isRightSidedArrow)
				{
					return CreateBothSidedArrow(width,
										 height,
										 useRoundedCorner,
										 cornerRadius,
										 includeArrowHead,
										 arrowStemWidth,
										 arrowHeadWidth,
										 arrowHeadLength);
				}
				if (!isLeftSidedArrow)
				{
					return CreateRightSidedArrow(width,
											 height,
											 useRoundedCorner,
											 cornerRadius,
											 includeArrowHead,
											 arrowStemWidth,
											 arrowHeadWidth,
											 arrowHeadLength);
				}
				return CreateLeftSidedArrow(width,
								   height,
								   useRoundedCorner,
								   cornerRadius,
								   includeArrowHead,
								   arrowStemWidth,
								   arrowHeadWidth,
								   arrowHeadLength);
			}
			return CreateStraightArrow(width, height, includeArrowHead, arrowStemWidth, arrowHeadWidth, arrowHeadLength);
		}

		/// <summary>
		/// Adapter overloads unpack the stored properties into the value-based builders, passing
		/// ArrowHeadLength as the head height.
		/// </summary>
		private static List<Point> CreateRightSidedArrow(AngleArrowPropertyAdapter labelEntity)
		{
			return CreateRightSidedArrow(labelEntity.Width,
									   labelEntity.Height,
									   labelEntity.UseRoundedCorner,
									   labelEntity.CornerRadius,
									   labelEntity.IncludeArrowHead,
									   labelEntity.ArrowStemWidth,
									   labelEntity.ArrowHeadWidth,
									   labelEntity.ArrowHeadLength);
		}

		private static List<Point> CreateLeftSidedArrow(AngleArrowPropertyAdapter labelEntity)
		{
			return CreateLeftSidedArrow(labelEntity.Width,
									  labelEntity.Height,
									  labelEntity.UseRoundedCorner,
									  labelEntity.CornerRadius,
									  labelEntity.IncludeArrowHead,
									  labelEntity.ArrowStemWidth,
									  labelEntity.ArrowHeadWidth,
									  labelEntity.ArrowHeadLength);
		}
		private static List<Point> CreateStraightArrow(AngleArrowPropertyAdapter labelEntity)
		{
			return CreateStraightArrow(labelEntity.Width,
									 labelEntity.Height,
									 labelEntity.IncludeArrowHead,
									 labelEntity.ArrowStemWidth,
									 labelEntity.ArrowHeadWidth,
									 labelEntity.ArrowHeadLength);
		}

		/// <summary>
		/// Traces the outline: right along y = height, up the arm's outer edge, around the head,
		/// down the arm's inner edge, then left along y = height - stem, ending on the start point.
		/// headOverhang is how far the head sticks out past each side of the arm. Example: width 3,
		/// height 2, stem 0.5, head width 1.5 and length 0.6 give overhang 0.5, an arm from x 2 to
		/// 2.5, a head base at y 0.6 and the inner corner (2, 1.5).
		/// </summary>
		private static List<Point> CreateRightSidedArrow(double width,
														double height,
														bool useRoundedCorner,
														double cornerRadius,
														bool includeArrowHead,
														double arrowStemWidth,
														double arrowHeadWidth,
														double arrowHeadHeight)
		{
			if (!includeArrowHead)
			{
				return CreateRightSidedArrowNoArrowHead(width,
													height,
													useRoundedCorner,
													cornerRadius,
													arrowStemWidth);
			}
			List<Point> list = new List<Point>();
			double orgY = 0;
			double orgX = 0;
			double headOverhang = (arrowHeadWidth - arrowStemWidth) / 2.0;
			Point item = new Point(orgX, orgY + height);
			list.Add(item);
			// With a rounded corner this point moves cornerRadius further left but stays on y =
			// height; this shape adds no arc.
			double x = useRoundedCorner ? orgX + width - cornerRadius : orgX + width;
			item = new Point(x - arrowStemWidth - headOverhang, orgY + height);
			list.Add(item);
			// The arm's outer edge is inset from width by headOverhang, so the head, which is
			// wider than the arm, still ends at x = width.
			item = new Point(orgX + width - headOverhang, orgY + height);
			list.Add(item);
			if (includeArrowHead)
			{
				// The head base spans the top of the arm at y = arrowHeadHeight, with point 1 on
				// the inner edge and point 2 on the outer edge, so the segment is exactly
				// arrowStemWidth long.
				Point stemConnectionPoint1 = new Point
				{
					X = orgX + width - (arrowHeadWidth + arrowStemWidth) / 2.0,
					Y = orgY + arrowHeadHeight
				};
				Point stemConnectionPoint2 = new Point
				{
					X = orgX + width - ((arrowHeadWidth - arrowStemWidth) / 2.0),
					Y = orgY + arrowHeadHeight
				};
				// GenerateArrowHead starts at point 2 and ends at point 1, matching the outline's
				// travel from the outer edge to the inner edge.
				list.AddRange(GenerateArrowHead(stemConnectionPoint1, stemConnectionPoint2, arrowHeadWidth, arrowHeadHeight));
			}

			x = orgX + width - arrowStemWidth - headOverhang;
			double y = orgY + height - arrowStemWidth;
			item = new Point(x, y);
			list.Add(item);
			item = new Point(orgX, orgY + height - arrowStemWidth);
			list.Add(item);
			item = new Point(orgX, orgY + height);
			list.Add(item);
			return list;
		}

		/// <summary>
		/// Builds an arrow with a head on both the horizontal stem and the vertical arm; without
		/// heads it falls back to the plain right-sided L. orgX is set to arrowHeadHeight so the
		/// first head has room on the low-x side. The outer corner is an arc around vertex, and the
		/// inner corner is that same arc shifted by arrowStemWidth on both axes rather than an arc
		/// of smaller radius.
		/// </summary>
		private static List<Point> CreateBothSidedArrow(double width,
													   double height,
													   bool useRoundedCorner,
													   double cornerRadius,
													   bool includeArrowHead,
													   double arrowStemWidth,
													   double arrowHeadWidth,
													   double arrowHeadHeight)
		{
			if (!includeArrowHead)
			{
				return CreateRightSidedArrowNoArrowHead(width,
													height,
													useRoundedCorner,
													cornerRadius,
													arrowStemWidth);
			}
			List<Point> list = new List<Point>();
			double orgY = 0;
			double orgX = 0 + arrowHeadHeight;
			double headOverhang = (arrowHeadWidth - arrowStemWidth) / 2.0;
			if (includeArrowHead)
			{
				// The first head sits on a vertical base at x = orgX that spans the stem's
				// thickness, inset by the overhang from y = height. Its length is negated and its
				// points reversed, so it is generated on the other side of that base from the
				// positive case.
				Point stemConnectionPoint1 = new Point
				{
					X = orgX,
					Y = orgY + height - (arrowHeadWidth - arrowStemWidth) / 2.0 - arrowStemWidth
				};
				Point stemConnectionPoint2 = new Point
				{
					X = orgX,
					Y = orgY + height - (arrowHeadWidth - arrowStemWidth) / 2.0
				};
				list.AddRange(GenerateArrowHead(stemConnectionPoint1, stemConnectionPoint2, arrowHeadWidth, -arrowHeadHeight).Reverse());
			}

			// Because orgX equals arrowHeadHeight, this works out to width - cornerRadius -
			// headOverhang; for example, width 3, radius 1 and overhang 0.5 put the vertex at x =
			// 1.5.
			double x1 = orgX + width - arrowHeadHeight - cornerRadius - (headOverhang);
			double y1 = orgY + height - cornerRadius - (headOverhang);
			Point vertex = new Point(x1, y1);
			list.AddRange(PolyLineHelper.MakeArc(vertex, cornerRadius, 90, 180, 1, 1).Reverse());
			if (includeArrowHead)
			{
				// The second head sits on top of the vertical arm at y = arrowHeadHeight. With
				// orgX cancelled, its base runs from width - headOverhang - arrowStemWidth to
				// width - headOverhang, the same as in the right-sided shape.
				Point stemConnectionPoint1 = new Point
				{
					X = orgX + width - (arrowHeadWidth + arrowStemWidth) / 2.0 - arrowHeadHeight,
					Y = orgY + arrowHeadHeight
				};
				Point stemConnectionPoint2 = new Point
				{
					X = orgX + width - ((arrowHeadWidth - arrowStemWidth) / 2.0) - arrowHeadHeight,
					Y = orgY + arrowHeadHeight
				};
				list.AddRange(GenerateArrowHead(stemConnectionPoint1, stemConnectionPoint2, arrowHeadWidth, arrowHeadHeight));
			}
			// A fresh arc is built instead of reusing the reversed one above, and each point is
			// moved by -arrowStemWidth in x and y to form the inner corner. It ends the list, and
			// the polyline's Closed flag joins it back to the first point.
			IList<Point> vertices = PolyLineHelper.MakeArc(vertex, cornerRadius, 90, 180, 1, 1);
			for (int i = 0; i < vertices.Count; i++)
			{
				vertices[i] = new Point(vertices[i].X - arrowStemWidth,
										vertices[i].Y - arrowStemWidth);
			}
			list.AddRange(vertices);
			return list;
		}


		/// <summary>
		/// Traces a plain L: along y = height, up x = width to y = 0, across the arm top by
		/// arrowStemWidth, down to (width - stem, height - stem), back to x = 0, then the start
		/// point again. The rounded-corner point lies on the same edge, so the corner stays square.
		/// </summary>
		private static List<Point> CreateRightSidedArrowNoArrowHead(double width,
															  double height,
															  bool useRoundedCorner,
															  double cornerRadius,
															  double arrowStemWidth)
		{
			List<Point> list = new List<Point>();
			double orgY = 0;
			double orgX = 0;
			Point item = new Point(orgX, orgY + height);
			list.Add(item);
			double x = useRoundedCorner ? orgX + width - cornerRadius : orgX + width;
			item = new Point(x, orgY + height);
			list.Add(item);
			item = new Point(orgX + width, orgY + height);
			list.Add(item);
			item = new Point(orgX + width, orgY);
			list.Add(item);
			item = new Point(orgX + width - arrowStemWidth, orgY);
			list.Add(item);
			x = orgX + width - arrowStemWidth;
			double y = orgY + height - arrowStemWidth;
			item = new Point(x, y);
			list.Add(item);
			item = new Point(orgX, orgY + height - arrowStemWidth);
			list.Add(item);
			item = new Point(orgX, orgY + height);
			list.Add(item);
			return list;
		}

		/// <summary>
		/// Mirror of the right-sided head shape: the outline starts at x = width and runs toward x
		/// = 0. The vertical arm occupies x from headOverhang to headOverhang + arrowStemWidth, so
		/// the head's outer flank reaches x = 0. The head list is reversed so it runs from the
		/// arm's outer edge (x = headOverhang) to its inner edge.
		/// </summary>
		private static List<Point> CreateLeftSidedArrow(double width,
													  double height,
													  bool useRoundedCorner,
													  double cornerRadius,
													  bool includeArrowHead,
													  double arrowStemWidth,
													  double arrowHeadWidth,
													  double arrowHeadHeight)
		{
			if (!includeArrowHead)
			{
				return CreateLeftSidedArrowNoArrowHead(width,
													   height,
													   useRoundedCorner,
													   cornerRadius,
													   arrowStemWidth);
			}
			
			List<Point> list = new List<Point>();
			double orgY = 0;
			double orgX = 0;
			double headOverhang = (arrowHeadWidth - arrowStemWidth) / 2.0;
			Point item = new Point(orgX + width, orgY + height);
			list.Add(item);
			// A rounded corner moves this point right by cornerRadius along y = height; no arc is
			// drawn in this shape.
			double x = useRoundedCorner ? orgX + cornerRadius : orgX;
			item = new Point(x + arrowStemWidth + headOverhang, orgY + height);
			list.Add(item);
			item = new Point(orgX + headOverhang, orgY + height);
			list.Add(item);
			if (includeArrowHead)
			{
				Point stemConnectionPoint1 = new Point
				{
					X = orgX + headOverhang,
					Y = orgY + arrowHeadHeight
				};
				// arrowHeadWidth - headOverhang equals headOverhang + arrowStemWidth, which is the
				// arm's inner edge.
				Point stemConnectionPoint2 = new Point
				{
					X = orgX + arrowHeadWidth - headOverhang,
					Y = orgY + arrowHeadHeight
				};
				list.AddRange(GenerateArrowHead(stemConnectionPoint1, stemConnectionPoint2, arrowHeadWidth, arrowHeadHeight).Reverse());
			}
			x = orgX + arrowStemWidth + headOverhang;
			double y = orgY + height - arrowStemWidth;
			item = new Point(x, y);
			list.Add(item);
			item = new Point(orgX + width, orgY + height - arrowStemWidth);
			list.Add(item);
			item = new Point(orgX + width, orgY + height);
			list.Add(item);
			return list;
		}
		/// <summary>
		/// When rounded, the outer corner is an arc of radius cornerRadius around (cornerRadius,
		/// height - cornerRadius) from 180 to 270. The inner corner is an arc of radius
		/// cornerRadius - arrowStemWidth around the same centre, reversed because the outline comes
		/// back the other way. Example: width 3, height 2, radius 1 and stem 0.5 give centre (1, 1)
		/// with radii 1 and 0.5.
		/// </summary>
		private static List<Point> CreateLeftSidedArrowNoArrowHead(double width,
															  double height,
															  bool useRoundedCorner,
															  double cornerRadius,
															  double arrowStemWidth)
		{
			List<Point> list = new List<Point>();
			double orgY = 0;
			double orgX = 0;
			Point item = new Point(orgX + width, orgY + height);
			list.Add(item);
			double x = useRoundedCorner ? orgX + cornerRadius : orgX;
			item = new Point(x, orgY + height);
			list.Add(item);
			double y = orgY + height - cornerRadius;
			var vertex = new Point(x, y);
			if (useRoundedCorner)
			{
				list.AddRange(PolyLineHelper.MakeArc(vertex, cornerRadius, 180, 270, 1, 1));
			}
			else
			{
				item = new Point(orgX, orgY + height);
				list.Add(item);
			}
			item = new Point(orgX, orgY);
			list.Add(item);
			item = new Point(orgX + arrowStemWidth, orgY);
			list.Add(item);
			// An inner radius of zero or less would give no arc, so a stem at least as thick as
			// the radius falls back to the square inner corner.
			if (useRoundedCorner && cornerRadius > arrowStemWidth)
			{
				list.AddRange(PolyLineHelper.MakeArc(vertex, cornerRadius - arrowStemWidth, 180, 270, 1, 1).Reverse());
			}
			else
			{
				x = orgX + arrowStemWidth;
				y = orgY + height - arrowStemWidth;
				item = new Point(x, y);
				list.Add(item);
			}
			item = new Point(orgX + width, orgY + height - arrowStemWidth);
			list.Add(item);
			item = new Point(orgX + width, orgY + height);
			list.Add(item);
			return list;
		}

		/// <summary>
		/// Builds a vertical arrow with its head toward y = 0. The stem occupies x from
		/// headOverhang to headOverhang + arrowStemWidth and runs from y = arrowHeadHeight to y =
		/// height, so the head spans x from 0 to arrowHeadWidth. The outline goes up the stem's
		/// higher-x edge, around the head, down the other edge and back across y = height.
		/// </summary>
		private static List<Point> CreateStraightArrow(double width,
													  double height,
													  bool includeArrowHead,
													  double arrowStemWidth,
													  double arrowHeadWidth,
													  double arrowHeadHeight)
		{
			if (!includeArrowHead)
			{
				return CreateStraightArrowNoArrowHead(width, height);
			}
			List<Point> list = new List<Point>();
			double orgY = 0;
			double orgX = 0;
			double headOverhang = (arrowHeadWidth - arrowStemWidth) / 2.0;
			Point item = new Point(orgX + headOverhang + arrowStemWidth, orgY + height);
			list.Add(item);
			item = new Point(orgX + headOverhang + arrowStemWidth, orgY + arrowHeadHeight);
			list.Add(item);
			Point stemConnectionPoint1 = new Point
			{
				X = orgX + headOverhang,
				Y = orgY + arrowHeadHeight
			};
			// Reusing the stem's top corner as the head's right base point means the head list
			// begins on the point just added.
			Point stemConnectionPoint2 = item;
			list.AddRange(GenerateArrowHead(stemConnectionPoint1, stemConnectionPoint2, arrowHeadWidth, arrowHeadHeight));
			item = new Point(orgX + headOverhang, orgY + height);
			list.Add(item);
			item = new Point(orgX + headOverhang + arrowStemWidth, orgY + height);
			list.Add(item);
			// When the shape is wider than the head, every point moves right to centre the head
			// within width; for example, width 2 and head width 1 shift by 0.5. A head as wide as
			// width or wider keeps its left flank at x = 0.
			if (arrowHeadWidth < width)
			{
				double centeringShift = width / 2 - arrowHeadWidth / 2;
				for (int i = 0; i < list.Count; i++)
				{
					list[i] = new Point(list[i].X + centeringShift, list[i].Y);
				}	
			}
			return list;
		}
		
		/// <summary>
		/// A straight arrow without a head is a plain width by height rectangle, closed by
		/// repeating its first corner.
		/// </summary>
		private static List<Point> CreateStraightArrowNoArrowHead(double width,
												  double height)
		{
			List<Point> list = new List<Point>();
			double orgY = 0;
			double orgX = 0;
			Point item = new Point(orgX, orgY + height);
			list.Add(item);
			item = new Point(orgX + width, orgY + height);
			list.Add(item);
			item = new Point(orgX + width, orgY);
			list.Add(item);
			item = new Point(orgX, orgY);
			list.Add(item);
			item = new Point(orgX, orgY + height);
			list.Add(item);
			return list;
		}

		/// <summary>
		/// Returns, in radians, the arctangent of the head length over stemWidth/2 + headWidth. It
		/// is used only for the printing enlargement of the head width.
		/// </summary>
		private static double GetHeadSideAngle(double arrowStemWidth, double arrowHeadWidth, double arrowHeadLength)
		{
			return Math.Atan(arrowHeadLength / ((arrowStemWidth / 2) + arrowHeadWidth));
		}

		/// <summary>
		/// Returns the complement of GetHeadSideAngle for positive inputs, so the two sum to pi/2.
		/// It is used for the printing enlargement of the head length.
		/// </summary>
		private static double GetHeadTopAngle(double arrowStemWidth, double arrowHeadWidth, double arrowHeadLength)
		{
			return Math.Atan(((arrowStemWidth / 2) + arrowHeadWidth) / arrowHeadLength);
		}

		/// <summary>
		/// Builds five head points from the two base points: the right base point, a flank from
		/// PointOnLine at distance headOverhang, the tip from PointPerpendicularToLine at
		/// ArrowHeadheight from the base midpoint, the other flank, and the left base point.
		/// headOverhang is half of head width minus base length, so head width 1.5 on a 0.5 base
		/// gives 0.5. Callers needing the opposite order reverse the result.
		/// </summary>
		private static IList<Point> GenerateArrowHead(Point LeftStemConnectionPoint, Point RightStemConnectionPoint, double ArrowHeadwidth, double ArrowHeadheight)
		{
			List<Point> list = new List<Point>();
			double headOverhang = (ArrowHeadwidth - PolyLineHelper.SegmentLengthFloat(LeftStemConnectionPoint, RightStemConnectionPoint)) / 2.0;
			list.Add(RightStemConnectionPoint);
			list.Add(PolyLineHelper.PointOnLine(LeftStemConnectionPoint, RightStemConnectionPoint, headOverhang));
			Point midpoint = PolyLineHelper.Midpoint(LeftStemConnectionPoint, RightStemConnectionPoint);
			Point pointPerpendicularToLine = PolyLineHelper.PointPerpendicularToLine(RightStemConnectionPoint, midpoint, ArrowHeadheight);
			list.Add(pointPerpendicularToLine);
			list.Add(PolyLineHelper.PointOnLine(RightStemConnectionPoint, LeftStemConnectionPoint, headOverhang));
			list.Add(LeftStemConnectionPoint);
			return list;
		}

		/// <summary>
		/// Clamps in a fixed order: the sizes first, then the stem, head length and head width,
		/// then the corner radius, which reads the clamped stem, Width and Height. The stem-based
		/// size floor comes last, so it uses the final stem width.
		/// </summary>
		public static void NormalizeProperties(AngleArrowPropertyAdapter labelEntity)
		{
			NormalizeSizesSubjectToConstants(labelEntity);
			NormalizeArrowStemWidth(labelEntity);
			NormalizeArrowHeadLength(labelEntity);
			NormalizeArrowHeadWidth(labelEntity);
			NormalizeCornerRadius(labelEntity);
			NormalizeSizesSubjectToStem(labelEntity);
		}

		public static void BuildEntity(AngleArrowPropertyAdapter labelEntity)
		{
			BuildEntity(labelEntity, false);
		}

		/// <summary>
		/// Normalizes the adapter in place, then rebuilds it; buildForPrinting has an effect only
		/// when CanCut is set.
		/// </summary>
		public static void BuildEntity(AngleArrowPropertyAdapter labelEntity, bool buildForPrinting)
		{
			NormalizeProperties(labelEntity);
			BuildEntityWithoutNormalization(labelEntity, buildForPrinting);
		}
		public static void BuildEntityWithoutNormalization(AngleArrowPropertyAdapter entityAdapter)
		{
			BuildEntityWithoutNormalization(entityAdapter, false);
		}

		/// <summary>
		/// Discards the existing child entities and adds a fresh drawing polyline entity before it
		/// has any points; the points are filled in below through the same instance.
		/// </summary>
		public static void BuildEntityWithoutNormalization(AngleArrowPropertyAdapter entityAdapter, bool buildForPrinting)
		{
			entityAdapter.ClearEntities();
			PolyPolyLineEntity entityInstance = BuilderHelper.CreateSlavePolyLine(entityAdapter, false);
			entityAdapter.AddEntityAsLocal(entityInstance);

			// The enlargement applies only to a cuttable entity built for printing. Width and stem
			// grow by 0.125, and the points later shift by -0.0625 in x, so the shape grows 0.0625
			// on each side; for example, width 3 becomes 3.125 and spans x from -0.0625 to 3.0625.
			bool applyBuilderOffset = entityAdapter.CanCut && buildForPrinting;

			double width = applyBuilderOffset
				? entityAdapter.Width + 0.125
				: entityAdapter.Width;
			// Height grows only for headless arrows; with a head, the head height is enlarged
			// instead.
			double height = applyBuilderOffset && !entityAdapter.IncludeArrowHead
				? entityAdapter.Height + 0.125
				: entityAdapter.Height;

			double cornerRadius = applyBuilderOffset
				? entityAdapter.CornerRadius + 0.0625
				: entityAdapter.CornerRadius;

			double arrowStemWidth = applyBuilderOffset
				? entityAdapter.ArrowStemWidth + 0.125
				: entityAdapter.ArrowStemWidth;

			// Head width and length grow by terms built from the head angles of the stored values.
			// Example: stem 0.5, head width 1.5 and length 0.6 give a side angle near 0.33 rad.
			// The width then becomes about 1.5 - 0.0625 + 0.375 = 1.81, and the length about 0.6 +
			// 0.0625 + 0.066 = 0.73.
			double arrowHeadWidth = applyBuilderOffset ? entityAdapter.ArrowHeadWidth - 0.0625 +
				0.0625 / Math.Tan(GetHeadSideAngle(entityAdapter.ArrowStemWidth, entityAdapter.ArrowHeadWidth, entityAdapter.ArrowHeadLength) / 2)
				: entityAdapter.ArrowHeadWidth;
			double arrowHeadHeight = applyBuilderOffset ? entityAdapter.ArrowHeadLength + 0.0625 +
				0.0625 / Math.Sin(GetHeadTopAngle(entityAdapter.ArrowStemWidth, entityAdapter.ArrowHeadWidth, entityAdapter.ArrowHeadLength))
				: entityAdapter.ArrowHeadLength;

			List<Point> list = CreateArrow(entityAdapter.IsStraightArrow,
										   entityAdapter.IsLeftSidedArrow,
										   entityAdapter.IsRightSidedArrow,
										   width,
										   height,
										   entityAdapter.UseRoundedCorner,
										   cornerRadius,
										   entityAdapter.IncludeArrowHead,
										   arrowStemWidth,
										   arrowHeadWidth,
										   arrowHeadHeight);

			if (applyBuilderOffset)
			{
				// Every point moves -0.0625 in x; in y the shift is +0.0625 when a head is drawn
				// and -0.0625 without one, matching the 0.125 growth of height in the headless
				// case.
				list = list
				.Select(lamItem => new Point(lamItem.X - 0.0625, lamItem.Y + (entityAdapter.IncludeArrowHead ? 0.0625 : -0.0625)))
				.ToList();
			}

			entityInstance.PolyLines.Clear();
			// Nonzero fills every region the outline winds around, including any place where the
			// outline overlaps itself.
			entityInstance.FillRule = FillRule.Nonzero;
			entityInstance.IsClosed = true;
			// Fill and stroke share ForeColor, and Filled follows IsFilled, so an unfilled arrow
			// shows only its LineThickness stroke.
			PolyLine item = new PolyLine
			{
				Points = list,
				Filled = entityAdapter.IsFilled,
				Closed = true,
				Thickness = entityAdapter.LineThickness,
				FillColor = entityAdapter.ForeColor,
				StrokeColor = entityAdapter.ForeColor,
				IsLineRounded = true
			};
			entityInstance.PolyLines.Add(item);

			// A cuttable entity with positive size also gets a second, unfilled outline built from
			// the stored, unenlarged values, with Width and Height reduced by
			// 0.0033333333333333335. It is added as its own local entity after the drawing one.
			if (entityAdapter.CanCut && entityAdapter.Width > 0 && entityAdapter.Height > 0)
			{
				PolyPolyLineEntity entity = BuilderHelper.CreateSlavePolyLine(entityAdapter, true);
				PolyLine line = new PolyLine();
				line.Closed = true;
				line.Filled = false;
				line.Points = CreateArrow(entityAdapter.IsStraightArrow,
										 entityAdapter.IsLeftSidedArrow,
										  entityAdapter.IsRightSidedArrow,
										  entityAdapter.Width - 0.0033333333333333335,
										  entityAdapter.Height - 0.0033333333333333335,
										  entityAdapter.UseRoundedCorner,
										  entityAdapter.CornerRadius,
										  entityAdapter.IncludeArrowHead,
										  entityAdapter.ArrowStemWidth,
										  entityAdapter.ArrowHeadWidth,
										  entityAdapter.ArrowHeadLength);
				entity.AddPolyLine(line);
				entityAdapter.AddEntityAsLocal(entity);
			}
		}
	}
}
