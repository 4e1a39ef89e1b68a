/*
 * Builds the child entities of a gradient scale label object. These are an optional coloured
 * range-indicator gauge, a background entity carrying the scale-area fill, an optional border and
 * one filled tick shape per mark, and optional rich-text number labels. Build lays everything out
 * in landscape axes, swapping width and height first when the object is taller than wide. It then
 * transposes the built points with ConvertToPortrait and restores the size. CalculateMarkInfos
 * turns the interval or division settings into mark positions and labels, picks font size and tick
 * lengths through one of three height-policy helpers, then places labels and trims end marks that
 * overflow. The GetMin methods rerun parts of this to report the smallest sizes the settings
 * allow, and FontInfo supplies the text-size conversions all of them share.
 */
using PrintEngine.Common.Framework.Extensions;
using PrintEngine.LabelEditor;
using PrintEngine.UDF;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Enumerable = System.Linq.Enumerable;
using Math = System.Math;

namespace LabelEditor.EquipmentVisuals 
{
	/// <summary>
	/// Reads every layout setting from the adapter and writes back into it the built children, the
	/// chosen font size and, when a gauge is built, its in-range values. Apart from that adapter
	/// and the readonly tuning fields, the builder keeps no state between calls.
	/// </summary>
	public class GradientScaleBuilder
	{
		/// <summary>
		/// No null check is made, so a null adapter only fails when a method first reads
		/// LabelEntity.
		/// </summary>
		public GradientScaleBuilder(GradientScalePropertyAdapter labelEntity)
		{
			this.LabelEntity = labelEntity;
		}

		/// <summary>
		/// Settable, so one builder can be pointed at another adapter; every method reads its
		/// values afresh instead of caching them.
		/// </summary>
		public GradientScalePropertyAdapter LabelEntity { get; set; }

		/// <summary>
		/// Screen build: the range indicator is normalized and buildForPrinting is false, so none
		/// of the cut-overlap adjustments apply.
		/// </summary>
		public void Build()
		{
			this.Build(true, false);
		}

		/// <summary>
		/// Keeps normalization on and only chooses whether the cut-overlap adjustments for printing
		/// a cuttable label are applied.
		/// </summary>
		public void Build(bool buildForPrinting)
		{
			this.Build(true, buildForPrinting);
		}

		/// <summary>
		/// Lays the whole scale out in landscape axes, with marks along Width and ticks across
		/// Height, then transposes for portrait objects. The cut line is added last, after the
		/// original size is restored, so it follows the final bounds.
		/// </summary>
		public void Build(bool normalizeInRangeIndicator, bool buildForPrinting)
		{
			// Only strictly taller than wide counts as portrait; a square object is laid out as
			// landscape. Example: Width 1 and Height 3 is portrait and is built as a 3-wide,
			// 1-high scale.
			var isPortrait = this.LabelEntity.Height > this.LabelEntity.Width;

			var originalHeight = this.LabelEntity.Height;
			var originalWidth = this.LabelEntity.Width;
			// Swapping lets the rest of the method place marks along Width exactly as in
			// landscape; the values captured above are written back after ConvertToPortrait.
			if (isPortrait)
			{
				this.LabelEntity.Height = originalWidth;
				this.LabelEntity.Width = originalHeight;
			}

			// Each Build recreates all children, so earlier ones are cleared before anything is
			// added.
			this.LabelEntity.ClearEntities();

			if (this.LabelEntity.IncludeRangeIndicator)
			{
				// The gauge is a group entity created from a fixed tool identifier and driven
				// through its own adapter, which copies the scale's colours and range areas below.
				var rectangleGaugeAdapter = new RectangleGaugePropertyAdapter(
					EntityFactory
						.GetLabelObject(new Guid(0x9db7aa25, 0x1328, 0x4a05, 0x88, 0x73, 0xba, 0xfa, 0xc4, 0x3d, 0x1e, 0x43)) as
					GroupEntity);
				rectangleGaugeAdapter.Initialize();
				rectangleGaugeAdapter.IsChildDepended = false;
				rectangleGaugeAdapter.CanPrint = this.LabelEntity.CanPrint;
				// ConvertToPortrait does not move the gauge's Position, so in portrait it is given
				// in portrait axes directly: the ScaleAreaYBottom offset used with FlipScale goes
				// on X instead of Y.
				if (!isPortrait)
				{
					rectangleGaugeAdapter.Position = new Point(0,
						this.LabelEntity.FlipScale ? this.LabelEntity.ScaleAreaYBottom : 0);
				}
				else
				{
					rectangleGaugeAdapter.Position = new Point(
						this.LabelEntity.FlipScale ? this.LabelEntity.ScaleAreaYBottom : 0, 0);
				}
				// The gauge takes whatever height the scale area leaves. Example: Height 1.0 and
				// ScaleAreaHeight 0.6 give a 0.4-high gauge across the full width, in the swapped
				// axes when portrait.
				rectangleGaugeAdapter.Height = this.LabelEntity.Height - this.LabelEntity.ScaleAreaHeight;
				rectangleGaugeAdapter.Width = this.LabelEntity.Width;
				rectangleGaugeAdapter.InRangeAreaColor = this.LabelEntity.InRangeAreaColor;
				rectangleGaugeAdapter.CautionAreaColor = this.LabelEntity.CautionAreaColor;
				rectangleGaugeAdapter.OutOfRangeAreaColor = this.LabelEntity.OutOfRangeAreaColor;
				rectangleGaugeAdapter.IsFillObject = this.LabelEntity.IsFillObject;
				rectangleGaugeAdapter.OutRangeAreaOneStart = this.LabelEntity.OutRangeAreaOneStart;
				rectangleGaugeAdapter.OutRangeAreaOneLength = this.LabelEntity.OutRangeAreaOneLength;
				rectangleGaugeAdapter.CautionRangeAreaOneStart = this.LabelEntity.CautionRangeAreaOneStart;
				rectangleGaugeAdapter.CautionRangeAreaOneLength = this.LabelEntity.CautionRangeAreaOneLength;
				rectangleGaugeAdapter.InRangeAreaStart = this.LabelEntity.InRangeAreaStart;
				rectangleGaugeAdapter.InRangeAreaLength = this.LabelEntity.InRangeAreaLength;
				rectangleGaugeAdapter.CautionRangeAreaTwoStart = this.LabelEntity.CautionRangeAreaTwoStart;
				rectangleGaugeAdapter.CautionRangeAreaTwoLength = this.LabelEntity.CautionRangeAreaTwoLength;
				rectangleGaugeAdapter.OutRangeAreaTwoStart = this.LabelEntity.OutRangeAreaTwoStart;
				rectangleGaugeAdapter.OutRangeAreaTwoLength = this.LabelEntity.OutRangeAreaTwoLength;
				// Angle zero and no gauge border; any outline is drawn once around the whole
				// object on the background entity instead.
				rectangleGaugeAdapter.InRangeAreaAngle = 0;
				rectangleGaugeAdapter.DrawBorder = false;

				if (normalizeInRangeIndicator)
					RectangleGaugeBuilder.BuildEntity(rectangleGaugeAdapter);
				else
					RectangleGaugeBuilder.BuildEntityWithoutNormalization(rectangleGaugeAdapter);

				// Copying the start and length back keeps the scale's stored in-range values equal
				// to whatever the gauge builder left on its adapter.
				this.LabelEntity.InRangeAreaStart = rectangleGaugeAdapter.InRangeAreaStart;
				this.LabelEntity.InRangeAreaLength = rectangleGaugeAdapter.InRangeAreaLength;

				this.LabelEntity.AddEntityAsLocal(rectangleGaugeAdapter.LabelEntity);
			}
			// Scale-area band: full width, starting at ScaleAreaYTop and ScaleAreaHeight high; the
			// background fill and the left and right clipping of tick caps both use it.
			var scaleAreaEntity = new Rect(0, this.LabelEntity.ScaleAreaYTop, this.LabelEntity.Width,
				this.LabelEntity.ScaleAreaHeight);
			// & on two bools evaluates both sides but gives the same result as &&. When printing a
			// cuttable label the band is replaced by GetCutOverlapBorder's result for the chosen
			// edges. With a range indicator only the left edge is passed, plus the top edge when
			// flipped or the bottom edge otherwise; without one, All is passed.
			if (this.LabelEntity.CanCut & buildForPrinting)
			{
				scaleAreaEntity = BuilderHelper.GetCutOverlapBorder(scaleAreaEntity,
					this.LabelEntity.IncludeRangeIndicator
						? (this.LabelEntity.FlipScale
							? OverlapPlacement.BorderNone | OverlapPlacement.BorderTop |
							  OverlapPlacement.BorderLeft
							: OverlapPlacement.BorderNone | OverlapPlacement.BorderBottom | OverlapPlacement.BorderLeft)
						: OverlapPlacement.All);
			}
			// One poly-polyline entity covering the whole object collects the background fill, the
			// optional border and every tick mark, so ConvertToPortrait can transpose them
			// together.
			var backgroundEntity =
				(PolyPolyLineEntity)EntityFactory.GetLabelObject(PolyPolyLineTool.ToolGuid);
			backgroundEntity.ZOrder = this.LabelEntity.ZOrder;
			backgroundEntity.CanPrint = this.LabelEntity.CanPrint;
			backgroundEntity.Position = new Point(0, 0);
			backgroundEntity.Height = this.LabelEntity.Height;
			backgroundEntity.Width = this.LabelEntity.Width;
			backgroundEntity.Initialize();
			// Closed four-corner polygon with zero thickness and a transparent stroke, so only the
			// BackgroundColor fill shows.
			var backgroundLine = new PolyLine();
			backgroundLine.Points.Add(scaleAreaEntity.TopLeft);
			backgroundLine.Points.Add(scaleAreaEntity.TopRight);
			backgroundLine.Points.Add(scaleAreaEntity.BottomRight);
			backgroundLine.Points.Add(scaleAreaEntity.BottomLeft);
			backgroundLine.Thickness = 0;
			backgroundLine.StrokeColor = Colors.Transparent;
			backgroundLine.FillColor = this.LabelEntity.BackgroundColor;
			backgroundLine.Closed = true;
			backgroundEntity.PolyLines.Add(backgroundLine);

			// The border spans the whole object, gauge included, not just the scale area;
			// BorderWidth is held in dots and converted with DotsToInches.
			if (this.LabelEntity.DrawBorder)
			{
				var borderRectangle = new Rect(0, 0, this.LabelEntity.Width, this.LabelEntity.Height);
				if (this.LabelEntity.CanCut & buildForPrinting)
					borderRectangle = BuilderHelper.GetCutOverlapBorder(borderRectangle);
				var borderLine = new PolyLine();
				borderLine.Points.Add(borderRectangle.TopLeft);
				borderLine.Points.Add(borderRectangle.TopRight);
				borderLine.Points.Add(borderRectangle.BottomRight);
				borderLine.Points.Add(borderRectangle.BottomLeft);
				borderLine.Closed = true;
				borderLine.Thickness = this.LabelEntity.BorderWidth.DotsToInches();
				backgroundEntity.PolyLines.Add(borderLine);
			}

			// Added after the gauge group; ConvertToPortrait later finds both entities by type
			// with FirstOrDefault.
			this.LabelEntity.AddEntityAsLocal(backgroundEntity);

			// Marks are laid out over the full Width with end trimming on. The resulting font size
			// is stored on the adapter, so an automatically chosen size becomes what later readers
			// of FontSize see.
			double fontSize;
			var markInfos = this.CalculateMarkInfos(this.LabelEntity.Width, this.LabelEntity.FontSizeCalculation, true, out fontSize);
			this.LabelEntity.FontSize = fontSize;
			foreach (var markInfo in markInfos)
			{
				var lineEntity = new PolyLine();
				// When printing a cuttable label without a range indicator, ticks are built 0.0625
				// longer and then shifted back by the same amount, so their base reaches that far
				// past the scale edge. Otherwise the overlap is zero.
				lineEntity.Points.AddRange(this.CalculateMarkLinePoints(
					markInfo, scaleAreaEntity.Left, scaleAreaEntity.Right,
					this.LabelEntity.CanCut & buildForPrinting && !this.LabelEntity.IncludeRangeIndicator
						? 0.0625
						: 0)
				);
				// Each tick is a closed, black-filled outline with no stroke, so its rounded end
				// comes entirely from the outline points.
				lineEntity.Closed = true;
				lineEntity.Thickness = 0;
				lineEntity.Filled = true;
				lineEntity.FillColor = Colors.Black;
				backgroundEntity.PolyLines.Add(lineEntity);

				// Labels are added only when PrintNumbers is set and FontSizeInDots is positive,
				// so a zero size suppresses them even with PrintNumbers on.
				if (this.LabelEntity.PrintNumbers && this.LabelEntity.FontSizeInDots > 0)
				{
					// Rich text is created from a fixed tool identifier. Setting size and bold on
					// index 0 requires Initialize to leave at least one paragraph holding one run.
					var valueEntity = (RichTextEntity)EntityFactory.GetLabelObject(new Guid(0xcfbe4eb0, 0x037b, 0x11de, 0x8c, 0x30, 0x08, 0x00, 0x20, 0x0c, 0x9a, 0x66));
					valueEntity.Initialize();
					valueEntity.CanPrint = this.LabelEntity.CanPrint;
					valueEntity.Value.Text = markInfo.Value;
					valueEntity.Value.Paragraphs[0].Runs[0].Font.Size = this.LabelEntity.FontSizeInDots;
					valueEntity.Value.Paragraphs[0].Runs[0].Font.Bold = true;
					// ConvertToPortrait does not move text positions, so portrait labels get X and
					// Y swapped here, with offsets of fontSize/6 and fontSize/4. Example: fontSize
					// 0.12, ValueX 0.5 and ValueY 0.2 give Position (0.22, 0.47).
					valueEntity.Position = (isPortrait
						? new Point(markInfo.ValueY + fontSize / 6, markInfo.ValueX - fontSize / 4)
						: new Point(markInfo.ValueX, markInfo.ValueY));
					// CalculateMarkInfos sets ValueRotation to 90 only for vertical numbers.
					valueEntity.Rotation = markInfo.ValueRotation;
					this.LabelEntity.AddEntityAsLocal(valueEntity);
				}
			}

			// Transposes the built points, then restores the caller's size. The gauge and label
			// positions above were already chosen for this step.
			if (isPortrait)
			{
				GradientScaleBuilder.ConvertToPortrait(this.LabelEntity);
				this.LabelEntity.Height = originalHeight;
				this.LabelEntity.Width = originalWidth;
			}

			// The cut-out rectangle uses Bounds after the size restore. It is skipped when either
			// dimension of Bounds is zero or negative.
			if (this.LabelEntity.CanCut)
			{
				if (this.LabelEntity.Bounds.Width > 0 && this.LabelEntity.Bounds.Height > 0)
				{
					var line = BuilderHelper.CreateSlavePolyLine(this.LabelEntity, true);
					line.PolyLines.Add(BuilderHelper.CreateCutOutRectanglePolyline(this.LabelEntity.Bounds));
					this.LabelEntity.AddEntity(line);
				}
			}
		}

		/// <summary>
		/// Computes mark X positions and label strings for the given width, then picks the font and
		/// tick lengths for the active MarkHeightPolicy. It then places each label and can trim end
		/// marks whose labels overflow. It only reads the adapter; width is a parameter so the
		/// GetMin methods can lay out for a width other than the current one.
		/// </summary>
		public List<MarkInfo> CalculateMarkInfos(double width, FontSizeType fontSizeCalculation, bool cutLastMarks, out double fontSize)
		{
			var markInfos = new List<MarkInfo>();
			var markInterval = this.GetMarkInterval(width);
			switch (this.LabelEntity.NumberingFlow)
			{
				case NumberingDirection.LeftToRight:
					{
						// Marks start one interval in from the left edge, not at zero. Interval
						// mode keeps adding marks while X <= width, numbering up by one from
						// StartingValue. Example: width 1.0 and Interval 0.25 give marks at 0.25,
						// 0.5, 0.75 and 1.0.
						var x = markInterval;
						switch (this.LabelEntity.EndingCalcType)
						{
							case EndingType.Interval:
								{
									var value = this.LabelEntity.StartingValue;
									while (x <= width)
									{
										markInfos.Add(new MarkInfo { X = x, Value = value.ToString() });
										++value;
										x += markInterval;
									}
									break;
								}
							case EndingType.Value:
								{
									// Value mode makes one mark per value from StartingValue to
									// EndingValue without checking width. Example: width 2.0 and
									// DivisionCount 4 give interval 0.5, so values 0 to 3 land at
									// 0.5, 1.0, 1.5 and 2.0. An EndingValue below StartingValue
									// gives no marks.
									for (var value = this.LabelEntity.StartingValue; value <= this.LabelEntity.EndingValue; ++value)
									{
										markInfos.Add(new MarkInfo { X = x, Value = value.ToString() });
										x += markInterval;
									}
									break;
								}
						}
						break;
					}
				case NumberingDirection.RightToLeft:
					{
						// Mirror of the left-to-right case: the first mark sits one interval in
						// from the right edge, and values still rise as X moves left.
						var x = width - markInterval;
						switch (this.LabelEntity.EndingCalcType)
						{
							case EndingType.Interval:
								{
									var value = this.LabelEntity.StartingValue;
									while (x >= 0)
									{
										markInfos.Add(new MarkInfo { X = x, Value = value.ToString() });
										++value;
										x -= markInterval;
									}
									break;
								}
							case EndingType.Value:
								{
									for (var value = this.LabelEntity.StartingValue; value <= this.LabelEntity.EndingValue; ++value)
									{
										markInfos.Add(new MarkInfo { X = x, Value = value.ToString() });
										x -= markInterval;
									}
									break;
								}
						}
						break;
					}
			}

			// An empty list returns early with the adapter's current FontSize, which also keeps
			// Max below from throwing on an empty sequence.
			if (markInfos.Count == 0)
			{
				fontSize = this.LabelEntity.FontSize;
				return markInfos;
			}

			// Character count of the longest label, so a minus sign counts as a digit; all font
			// fitting below works in these character units.
			var maxValueDigits = markInfos.Select(lamValueItem => lamValueItem.Value.Length).Max();

			// Only the out values of the selected policy are assigned; the others stay zero and
			// are not read for that policy.
			double markLineLength = 0;
			double markMaxLineLength = 0,
				markMinLineLength = 0,
				markMiddleLineLength = 0;

			FontInfo fontInfo;
			switch (this.LabelEntity.MarkHeightPolicy)
			{
				case TickMarkHeight.Equal:
					fontInfo = this.GetMarkValueFontSizeForTickMarkHeightEqual(fontSizeCalculation, maxValueDigits,
						markInterval, out markLineLength);
					break;
				case TickMarkHeight.TwoHeights:
					fontInfo = this.GetMarkValueFontSizeForTickMarkHeightTwoHeights(fontSizeCalculation, maxValueDigits,
						markInterval, out markMaxLineLength, out markMinLineLength);
					break;
				case TickMarkHeight.ThreeHeights:
					fontInfo = this.GetMarkValueFontSizeForTickMarkHeightThreeHeights(fontSizeCalculation, maxValueDigits,
						markInterval, out markMaxLineLength, out markMiddleLineLength, out markMinLineLength);
					break;
				default:
					throw new NotSupportedException();
			}

			// If when using custom font size – the text font can’t fit completely
			if (cutLastMarks && this.LabelEntity.EndingCalcType == EndingType.Interval &&
				this.LabelEntity.NumbersOrientation == Orientation.Vertical)
			{
				// Rotated labels are centred on their mark and span AreaHeight along X, so marks
				// at the far end of the list are dropped while half that span crosses the edge.
				// The loop stops at the first mark that fits, so only a trailing run is removed.
				// Example: width 1.0, last X 1.0 and AreaHeight 0.1 give 1.05 > 1.0, so that mark
				// goes.
				var removedItems = false;
				switch (this.LabelEntity.NumberingFlow)
				{
					case NumberingDirection.LeftToRight:
						for (var i = markInfos.Count - 1; i >= 0; --i)
						{
							if (markInfos[i].X + fontInfo.AreaHeight / 2 > width)
							{
								removedItems = true;
								markInfos.RemoveAt(i);
							}
							else break;
						}
						break;
					case NumberingDirection.RightToLeft:
						for (var i = markInfos.Count - 1; i >= 0; --i)
						{
							if (markInfos[i].X - fontInfo.AreaHeight / 2 < 0)
							{
								removedItems = true;
								markInfos.RemoveAt(i);
							}
							else break;
						}
						break;
				}

				// With fewer labels the longest may be shorter, so the font and markLineLength are
				// recomputed by the equal-height helper from the new digit count.
				if (removedItems && markInfos.Count > 0)
				{
					maxValueDigits = markInfos.Select(lamValueItem => lamValueItem.Value.Length).Max();
					fontInfo = this.GetMarkValueFontSizeForTickMarkHeightEqual(fontSizeCalculation, maxValueDigits,
						markInterval, out markLineLength);
				}
			}

			// fontSize reports the text Height, not AreaHeight, which FontInfo derives from it
			// through FontAreaFactor.
			fontSize = fontInfo.Height;
			switch (this.LabelEntity.MarkHeightPolicy)
			{
				// Horizontal labels are centred on the mark and start just past the tick end:
				// below ScaleAreaYTop plus the tick length, or, when flipped, ending at
				// ScaleAreaYBottom minus it. Vertical labels are rotated 90 degrees and also
				// shifted by half the difference between the widest label and AreaHeight. Example:
				// Height 0.185 with 3 digits gives widest 0.3, AreaHeight 0.21275 and a shift of
				// 0.043625.
				case TickMarkHeight.Equal:
					markInfos.ForEach(lamItem => lamItem.LineLength = markLineLength);
					foreach (var markInfo in markInfos)
					{
						switch (this.LabelEntity.NumbersOrientation)
						{
							case Orientation.Horizontal:
								markInfo.ValueX = markInfo.X - fontInfo.GetValueAreaWidth(markInfo.Value.Length) / 2;
								markInfo.ValueY = this.LabelEntity.FlipScale
									? this.LabelEntity.ScaleAreaYBottom - markInfo.LineLength - fontInfo.AreaHeight
									: this.LabelEntity.ScaleAreaYTop + markInfo.LineLength;
								break;
							case Orientation.Vertical:
								{
									var totalVerticalSpace = fontInfo.GetValueAreaWidth(maxValueDigits);
									var valueWidth = fontInfo.GetValueAreaWidth(markInfo.Value.Length);

									markInfo.ValueX = markInfo.X - valueWidth / 2;
									markInfo.ValueY = this.LabelEntity.FlipScale
										? this.LabelEntity.ScaleAreaYBottom - markInfo.LineLength - fontInfo.AreaHeight -
										  (totalVerticalSpace - fontInfo.AreaHeight) / 2
										: this.LabelEntity.ScaleAreaYTop + markInfo.LineLength + (totalVerticalSpace - fontInfo.AreaHeight) / 2;
									markInfo.ValueRotation = 90;
									break;
								}
							default:
								throw new NotSupportedException();
						}
					}
					break;
				// Even indices, meaning the first mark from the start edge and every second one
				// after it, get the long tick and odd ones the short tick. Label placement is the
				// same as in the equal-height case.
				case TickMarkHeight.TwoHeights:
					for (var lineIdx = 0; lineIdx < markInfos.Count; ++lineIdx)
					{
						markInfos[lineIdx].LineLength = (lineIdx % 2 == 0 ? markMaxLineLength : markMinLineLength);

						switch (this.LabelEntity.NumbersOrientation)
						{
							case Orientation.Horizontal:
								markInfos[lineIdx].ValueX = markInfos[lineIdx].X -
															fontInfo.GetValueAreaWidth(markInfos[lineIdx].Value.Length) /
															2;
								markInfos[lineIdx].ValueY = this.LabelEntity.FlipScale
									? this.LabelEntity.ScaleAreaYBottom - markInfos[lineIdx].LineLength - fontInfo.AreaHeight
									: this.LabelEntity.ScaleAreaYTop + markInfos[lineIdx].LineLength;
								break;
							case Orientation.Vertical:
								{
									var totalVerticalSpace = fontInfo.GetValueAreaWidth(maxValueDigits);
									var valueWidth = fontInfo.GetValueAreaWidth(markInfos[lineIdx].Value.Length);

									markInfos[lineIdx].ValueX = markInfos[lineIdx].X - valueWidth / 2;
									markInfos[lineIdx].ValueY = this.LabelEntity.FlipScale
										? this.LabelEntity.ScaleAreaYBottom - markInfos[lineIdx].LineLength - fontInfo.AreaHeight -
										  (totalVerticalSpace - fontInfo.AreaHeight) / 2
										: this.LabelEntity.ScaleAreaYTop + markInfos[lineIdx].LineLength + (totalVerticalSpace - fontInfo.AreaHeight) / 2;
									markInfos[lineIdx].ValueRotation = 90;
									break;
								}
							default:
								throw new NotSupportedException();
						}
					}
					break;
				case TickMarkHeight.ThreeHeights:
					for (var lineIdx = 0; lineIdx < markInfos.Count; ++lineIdx)
					{
						// Every fourth mark is long, the other even ones middle and the odd ones
						// short; indices 0 to 4 give long, short, middle, short, long.
						markInfos[lineIdx].LineLength = (lineIdx % 4 == 0
							? markMaxLineLength
							: (lineIdx % 2 == 0 ? markMiddleLineLength : markMinLineLength));
						switch (this.LabelEntity.NumbersOrientation)
						{
							case Orientation.Horizontal:
								markInfos[lineIdx].ValueX = markInfos[lineIdx].X -
															fontInfo.GetValueAreaWidth(markInfos[lineIdx].Value.Length) /
															2;
								markInfos[lineIdx].ValueY = this.LabelEntity.FlipScale
									? this.LabelEntity.ScaleAreaYBottom - markInfos[lineIdx].LineLength - fontInfo.AreaHeight
									: this.LabelEntity.ScaleAreaYTop + markInfos[lineIdx].LineLength;
								break;
							case Orientation.Vertical:
								{
									var totalVerticalSpace = fontInfo.GetValueAreaWidth(maxValueDigits);
									var valueWidth = fontInfo.GetValueAreaWidth(markInfos[lineIdx].Value.Length);

									markInfos[lineIdx].ValueX = markInfos[lineIdx].X - valueWidth / 2;
									markInfos[lineIdx].ValueY = this.LabelEntity.FlipScale
										? this.LabelEntity.ScaleAreaYBottom - markInfos[lineIdx].LineLength - fontInfo.AreaHeight -
										  (totalVerticalSpace - fontInfo.AreaHeight) / 2
										: this.LabelEntity.ScaleAreaYTop + markInfos[lineIdx].LineLength + (totalVerticalSpace - fontInfo.AreaHeight) / 2;
									markInfos[lineIdx].ValueRotation = 90;
									break;
								}
							default:
								throw new NotSupportedException();
						}
					}
					break;
				default:
					throw new NotSupportedException();
			}

			// Horizontal labels are trimmed only now, once ValueX is known. Left-to-right drops
			// trailing marks whose label ends past width, and right-to-left drops those whose
			// label starts below zero. The font is not recomputed after this trim.
			if (cutLastMarks && this.LabelEntity.EndingCalcType == EndingType.Interval && this.LabelEntity.NumbersOrientation == Orientation.Horizontal)
			{
				switch (this.LabelEntity.NumberingFlow)
				{
					case NumberingDirection.LeftToRight:
						for (var i = markInfos.Count - 1; i >= 0; --i)
						{
							if (markInfos[i].ValueX + fontInfo.GetValueAreaWidth(markInfos[i].Value.Length) > width)
								markInfos.RemoveAt(i);
							else break;
						}
						break;
					case NumberingDirection.RightToLeft:
						for (var i = markInfos.Count - 1; i >= 0; --i)
						{
							if (markInfos[i].ValueX < 0)
								markInfos.RemoveAt(i);
							else
								break;
						}
						break;
				}
			}

			return markInfos;
		}

		/// <summary>
		/// Interval mode uses the stored Interval, and Value mode splits the width evenly, for
		/// example 2.0 / 4 = 0.5. With a positive width, a DivisionCount of zero yields an infinite
		/// interval in double arithmetic.
		/// </summary>
		public double GetMarkInterval(double width)
		{
			switch (this.LabelEntity.EndingCalcType)
			{
				case EndingType.Interval:
					return this.LabelEntity.Interval;
				case EndingType.Value:
					return width / this.LabelEntity.DivisionCount;
			}
			throw new NotSupportedException();
		}

		/// <summary>
		/// Smallest width that still fits the marks. Interval mode imposes none, while Value mode
		/// needs DivisionCount × TickMarkWidth and, for a custom font, half a label per division.
		/// Example: DivisionCount 4, TickMarkWidth 0.02, FontSize 0.185 and 2-digit horizontal
		/// labels compare 0.08 with 2 × 0.185 / 1.85 / 2 × 4 = 0.4, giving 0.4.
		/// </summary>
		public double GetMinScaleWidth()
		{
			var rectangleWidth = this.LabelEntity.IncludeRangeIndicator
				? 0D
				: 0D;

			double calcWidth;
			switch (this.LabelEntity.EndingCalcType)
			{
				case EndingType.Interval:
					calcWidth = 0;
					break;
				case EndingType.Value:
					var minInterval = this.LabelEntity.DivisionCount * this.LabelEntity.TickMarkWidth;
					switch (this.LabelEntity.FontSizeCalculation)
					{
						case FontSizeType.Automatic:
							calcWidth = minInterval;
							break;
						case FontSizeType.Custom:
							// The horizontal case lays out marks at the current Width to find the
							// longest label; if that yields no marks, Max throws
							// InvalidOperationException.
							calcWidth = Math.Max(
								this.LabelEntity.NumbersOrientation == Orientation.Horizontal
									? FontInfo.GetValueAreaWidth(
										  this.CalculateMarkInfos(this.LabelEntity.Width, this.LabelEntity.FontSizeCalculation,
											  true, out _).Select(lamValueItem => lamValueItem.Value.Length).Max(),
										  this.LabelEntity.FontSize)/2d*this.LabelEntity.DivisionCount
									: this.LabelEntity.NumbersOrientation == Orientation.Vertical
										? FontInfo.GetFontAreaHeight(this.LabelEntity.FontSize)/2d*
										  this.LabelEntity.DivisionCount
										: throw new NotSupportedException(), minInterval);
							break;
						default:
							throw new NotSupportedException();
					}
					break;
				default:
					throw new NotSupportedException();
			}

			return Math.Max(rectangleWidth, calcWidth);
		}

		/// <summary>
		/// Automatic fonts impose no minimum. For a custom font the scale area's minimum is scaled
		/// up to a total height, treating RangeIndicatorHeight as a percentage when the indicator
		/// is included. Example: 0.3 with an indicator of 40 gives 0.3 × 100 / 60 = 0.5.
		/// </summary>
		public double GetMinScaleHeight()
		{
			switch (this.LabelEntity.FontSizeCalculation)
			{
				case FontSizeType.Automatic:
					return 0D;
				case FontSizeType.Custom:
					return this.GetMinScaleAreaHeightForCustomFontSize() * 100 /
						   (100 - (this.LabelEntity.IncludeRangeIndicator ? this.LabelEntity.RangeIndicatorHeight : 0));
			}
			throw new NotSupportedException();
		}

		/// <summary>
		/// The label plus the shortest allowed long tick, MinLineHeightFactorOfMaxLine of the area,
		/// must fit, so the label extent is divided by 1 − 0.15. Example: FontSize 0.2 gives area
		/// height 0.23 and a minimum of about 0.2706. Vertical labels use the widest label's length
		/// instead.
		/// </summary>
		public double GetMinScaleAreaHeightForCustomFontSize()
		{
			switch (this.LabelEntity.NumbersOrientation)
			{
				case Orientation.Horizontal:
					return FontInfo.GetFontAreaHeight(this.LabelEntity.FontSize) /
						   (1 - this.MinLineHeightFactorOfMaxLine);
				case Orientation.Vertical:
					{
						double minInterval;
						bool considerEnding;
						switch (this.LabelEntity.EndingCalcType)
						{
							case EndingType.Interval:
								// Laying out over at least one Interval means the first mark, at X
								// = Interval, always fits, and trimming is off, so Max below sees
								// at least one label. In Value mode the true flag changes nothing,
								// because both trimming passes require Interval mode.
								minInterval = this.LabelEntity.Width < this.LabelEntity.Interval
									? this.LabelEntity.Interval
									: this.LabelEntity.Width;
								considerEnding = false;
								break;
							case EndingType.Value:
								minInterval = this.LabelEntity.Width;
								considerEnding = true;
								break;
							default:
								throw new NotSupportedException();
						}
						return FontInfo.GetValueAreaWidth(this.CalculateMarkInfos(minInterval,
										   this.LabelEntity.FontSizeCalculation, considerEnding, out _)
									   .Select(lamValueItem => lamValueItem.Value.Length).Max(),
								   this.LabelEntity.FontSize) /
							   (1 - this.MinLineHeightFactorOfMaxLine);
					}
			}
			throw new NotSupportedException();
		}
		/// <summary>
		/// Smallest tick spacing: TickMarkWidth for automatic fonts. For a custom font it is at
		/// least half the first label's width when horizontal, or half the font area height when
		/// vertical. Example: FontSize 0.185 and a 2-character horizontal first label give 0.1,
		/// compared against TickMarkWidth. With no marks it falls back to TickMarkWidth.
		/// </summary>
		public double GetMinMarkInterval()
		{
			switch (this.LabelEntity.FontSizeCalculation)
			{
				case FontSizeType.Automatic:
					return this.LabelEntity.TickMarkWidth;
				case FontSizeType.Custom:
					{
						var markInfos = this.CalculateMarkInfos(this.LabelEntity.Width, this.LabelEntity.FontSizeCalculation,
							true, out _);
						if (markInfos.Count > 0)
						{
							var firstMarkVerticalSize = this.LabelEntity.NumbersOrientation == Orientation.Horizontal
								? FontInfo.GetValueAreaWidth(markInfos[0].Value.Length, this.LabelEntity.FontSize) / 2
								: this.LabelEntity.NumbersOrientation == Orientation.Vertical
									? FontInfo.GetFontAreaHeight(this.LabelEntity.FontSize) / 2
									: throw new NotSupportedException();

							return Math.Max(this.LabelEntity.TickMarkWidth, firstMarkVerticalSize);
						}

						// fallback
						return this.LabelEntity.TickMarkWidth;
					}
			}
			throw new NotSupportedException();
		}

		/// <summary>
		/// Builds one tick's outline as a rounded cap plus base points. In local coordinates Y runs
		/// from the scale edge at 0 to the tip at LineLength plus the overlap. The cap is an arc of
		/// LineEndRadius centred one radius back from the tip toward the base, cut off where it
		/// would pass the scale area's left or right edge. The points are then shifted back by the
		/// overlap and mapped onto the scale area, hanging from ScaleAreaYTop or, with FlipScale,
		/// rising from ScaleAreaYBottom.
		/// </summary>
		private List<Point> CalculateMarkLinePoints(MarkInfo mark, double scaleAreaLeft, double scaleAreaRight, double markHeightOverlap)
		{
			var result = new List<Point>();

			var markLineEnd = mark.LineLength + markHeightOverlap;

			var lineEnd = new Point(mark.X, markLineEnd - this.LabelEntity.LineEndRadius);

			double distanceToCenter;
			// A tick shorter than the radius puts the centre below the base line, so the left base
			// X is where the circle crosses Y = 0. Example: radius 0.02 and tip 0.01 give centre Y
			// −0.01 and a half-chord of about 0.01732. Otherwise the base edge is one radius left
			// of the mark.
			if ((markLineEnd) < this.LabelEntity.LineEndRadius)
			{
				var delta = this.GetLineEndCircleWithLineIntersectionDelta(lineEnd.Y);
				distanceToCenter = lineEnd.X - delta;
			}
			else
				distanceToCenter = lineEnd.X - this.LabelEntity.LineEndRadius;
			// If that base X lies left of the scale area, the outline is cut at scaleAreaLeft,
			// meeting the circle at the centre's Y plus the half-chord for that horizontal
			// distance.
			var left = (distanceToCenter < scaleAreaLeft);
			Point lineEndPoint;
			if (left)
			{
				var delta = this.GetLineEndCircleWithLineIntersectionDelta(lineEnd.X - scaleAreaLeft);

				lineEndPoint = new Point(scaleAreaLeft, lineEnd.Y + delta);
			}
			else
				lineEndPoint = new Point(distanceToCenter, 0);

			// Angle in degrees by which this side's arc end moves so it lands where the cut or the
			// base line meets the circle; it is zero for an uncut tick longer than the radius. In
			// the short-tick example, asin(0.01 / 0.02) gives 30 degrees.
			var arcAngleFactorLeft =
				((left || markLineEnd < this.LabelEntity.LineEndRadius)
					? (Math.Asin(Math.Abs(lineEndPoint.Y - lineEnd.Y) / this.LabelEntity.LineEndRadius) * 180 /
					   Math.PI)
					: 0);

			// and for the right point
			if (markLineEnd < this.LabelEntity.LineEndRadius)
			{
				var delta = this.GetLineEndCircleWithLineIntersectionDelta(lineEnd.Y);
				distanceToCenter = lineEnd.X + delta;
			}
			else
				distanceToCenter = lineEnd.X + this.LabelEntity.LineEndRadius;
			var right = (distanceToCenter > scaleAreaRight);
			Point lineEndPoint2;
			if (right)
			{
				var delta = this.GetLineEndCircleWithLineIntersectionDelta(scaleAreaRight - lineEnd.X);

				lineEndPoint2 = new Point(scaleAreaRight, lineEnd.Y + delta);
			}
			else
				lineEndPoint2 = new Point(distanceToCenter, 0);

			var arcAngleFactorRight =
				((right || markLineEnd < this.LabelEntity.LineEndRadius)
					? (Math.Asin(Math.Abs(lineEndPoint2.Y - lineEnd.Y) / this.LabelEntity.LineEndRadius) * 180 /
					   Math.PI)
					: 0);

			// With both factors zero the arc runs from 90 to −90 degrees around the cap centre,
			// and each factor moves its own end of the sweep by that many degrees. The base points
			// follow the arc, left first and then right.
			result.AddRange(PolyLineHelper.MakeArc(lineEnd, this.LabelEntity.LineEndRadius, 90+arcAngleFactorRight, (90+arcAngleFactorLeft)*-1, 1, 1));
			
			// Base points are added only for cut sides and for ticks longer than the radius; an
			// uncut tick exactly one radius long adds neither.
			if (left || markLineEnd > this.LabelEntity.LineEndRadius)
				result.Add(new Point(lineEndPoint.X, 0));

			if (right || markLineEnd > this.LabelEntity.LineEndRadius)
				result.Add(new Point(lineEndPoint2.X, 0));

			// normalize to middle of tick mark
			for (var i = 0; i < result.Count; ++i)
				result[i] = new Point(result[i].X, result[i].Y - markHeightOverlap);

			// flip and offset scale area results
			for (var i = 0; i < result.Count; ++i)
			{
				if (this.LabelEntity.FlipScale)
					result[i] = new Point(result[i].X, this.LabelEntity.ScaleAreaYBottom - result[i].Y);
				else
					result[i] = new Point(result[i].X,
						this.LabelEntity.ScaleAreaYTop + result[i].Y);
			}

			return result;
		}
		/// <summary>
		/// Half-chord of the cap circle at the given distance from its centre, sqrt(r² − d²).
		/// Example: radius 0.02 and distance 0.01 give about 0.01732. Math.Sqrt returns NaN when
		/// the distance exceeds the radius.
		/// </summary>
		private double GetLineEndCircleWithLineIntersectionDelta(double distanceToCenter)
		{
			return Math.Sqrt(Math.Pow(this.LabelEntity.LineEndRadius, 2) - Math.Pow(distanceToCenter, 2));
		}

		public readonly double MinAllowedInterval = 0.1;
		public readonly double MaxAllowedInterval = 100;
		public readonly int MaxAllowedDiffBetweenValues = 150;
		/// <summary>
		/// Extra character widths of gap added to the longest label when fitting it between marks;
		/// for example, 2 digits are fitted as 2.3 characters.
		/// </summary>
		public readonly double MinDistanceBetweenValues = 0.3;
		/// <summary>
		/// Share of the scale area height that the long tick and its label may use together, one
		/// share per mark height policy.
		/// </summary>
		public readonly double MaxLineHeightFactorForEqualHeights = 0.6;
		public readonly double MaxLineHeightFactorForTwoHeights = 0.8;
		public readonly double MaxLineHeightFactorForThreeHeights = 0.9;
		/// <summary>
		/// Short and middle ticks as fractions of the long tick.
		/// </summary>
		public readonly double MaxLineHeightFactorOfMinLine = 0.5;
		public readonly double MaxLineHeightFactorOfMiddleLine = 0.75;
		/// <summary>
		/// Floors as fractions of the scale area height. The long-tick floor also sets the divisor
		/// in GetMinScaleAreaHeightForCustomFontSize.
		/// </summary>
		public readonly double MinLineHeightFactorOfMaxLine = 0.15;
		public readonly double MinLineHeightFactorOfMiddleLine = 0.14;
		public readonly double MinLineHeightFactorOfMinLine = 0.13;

		private const double InRangeAreaDefaultPercentage = 0.25;
		private const double InCautionAreaDefaultPercentage = 0.1;

		/// <summary>
		/// Font and single tick length for equal-height marks, within
		/// MaxLineHeightFactorForEqualHeights of the area height. Automatic fonts start at half the
		/// area height, capped by the interval, and shrink until the widest label plus gap fits one
		/// interval; custom fonts take FontSize as is. Example: area 0.5, interval 0.2 and 2 digits
		/// give AreaHeight 0.2, Height about 0.1739 and a label 0.2162 wide, too wide, so Height
		/// becomes 0.2 / 2.3 × 1.85 ≈ 0.1609.
		/// </summary>
		private FontInfo GetMarkValueFontSizeForTickMarkHeightEqual(FontSizeType fontSizeCalculation, int maxValueDigits,
			double interval, out double markLineLength)
		{
			var maxMarkLineLength = this.LabelEntity.ScaleAreaHeight * this.MaxLineHeightFactorForEqualHeights;

			// calculate max font size
			var fontInfo = new FontInfo();
			switch (fontSizeCalculation)
			{
				case FontSizeType.Automatic:
					fontInfo.AreaHeight = Math.Min(this.LabelEntity.ScaleAreaHeight / 2, interval);
					if (fontInfo.GetValueAreaWidth(maxValueDigits + this.MinDistanceBetweenValues) > interval)
					{
						fontInfo.SetFontHeight(maxValueDigits + this.MinDistanceBetweenValues, interval);
					}

					switch (this.LabelEntity.NumbersOrientation)
					{
						case Orientation.Horizontal:
							break;
						case Orientation.Vertical:
							// Rotated labels stack along X, so their thickness is also capped at
							// one interval.
							if (fontInfo.AreaHeight > interval)
								fontInfo.AreaHeight = interval;
							break;
						default:
							throw new NotSupportedException();
					}

					break;
				case FontSizeType.Custom:
					fontInfo.Height = this.LabelEntity.FontSize;
					break;
				default:
					throw new NotSupportedException();
			}

			// calculation mark line length
			switch (this.LabelEntity.NumbersOrientation)
			{
				// Horizontal labels sit after the tick, so the tick gets the budget minus
				// AreaHeight; rotated labels run along the tick, so their width is subtracted
				// instead. Continuing the example: 0.3 − 0.185 = 0.115, above the 0.075 floor.
				case Orientation.Horizontal:
					markLineLength = maxMarkLineLength - fontInfo.AreaHeight;
					break;
				case Orientation.Vertical:
					markLineLength = maxMarkLineLength - fontInfo.GetValueAreaWidth(maxValueDigits);
					break;
				default:
					throw new NotSupportedException();
			}

			// Verifying minimum required mark line length
			if (markLineLength < this.LabelEntity.ScaleAreaHeight * this.MinLineHeightFactorOfMaxLine)
			{
				// Below the floor, the tick is raised to it and the font shrunk until tick plus
				// label fit the whole area height; this can shrink a custom font too.
				markLineLength = this.LabelEntity.ScaleAreaHeight * this.MinLineHeightFactorOfMaxLine;
				switch (this.LabelEntity.NumbersOrientation)
				{
					case Orientation.Horizontal:
						if (markLineLength + fontInfo.AreaHeight > this.LabelEntity.ScaleAreaHeight)
							fontInfo.AreaHeight = this.LabelEntity.ScaleAreaHeight - markLineLength;
						break;
					case Orientation.Vertical:
						if (markLineLength + fontInfo.GetValueAreaWidth(maxValueDigits) >
							this.LabelEntity.ScaleAreaHeight)
							fontInfo.SetFontHeight(maxValueDigits,
								this.LabelEntity.ScaleAreaHeight - markLineLength);
						break;
					default:
						throw new NotSupportedException();
				}
			}

			return fontInfo;
		}

		/// <summary>
		/// Like the equal-height helper but with a 0.8 budget and long and short ticks. For
		/// automatic fonts, provisional lengths steer the fit. If long minus short is less than the
		/// label's extent, the widest label plus gap must fit one interval; otherwise it is fitted
		/// to 0.6 × (2 × interval − TickMarkWidth). Final lengths are then recomputed from the
		/// chosen font for both font modes.
		/// </summary>
		private FontInfo GetMarkValueFontSizeForTickMarkHeightTwoHeights(FontSizeType fontSizeCalculation,
			int maxValueDigits,
			double interval, out double maxMarkLineLength, out double minMarkLineLength)
		{
			var fixedMaxMarkLineLength = this.LabelEntity.ScaleAreaHeight * this.MaxLineHeightFactorForTwoHeights;

			// calculate max font size
			var fontInfo = new FontInfo();
			switch (fontSizeCalculation)
			{
				case FontSizeType.Automatic:
					fontInfo.AreaHeight = Math.Min(this.LabelEntity.ScaleAreaHeight / 2, interval);
					break;
				case FontSizeType.Custom:
					fontInfo.Height = this.LabelEntity.FontSize;
					break;
				default:
					throw new NotSupportedException();
			}

			switch (fontSizeCalculation)
			{
				case FontSizeType.Automatic:
					double localMaxMarkLineLength, localMinMarkLineLength;
					switch (this.LabelEntity.NumbersOrientation)
					{
						case Orientation.Horizontal:
							localMaxMarkLineLength = fixedMaxMarkLineLength - fontInfo.AreaHeight;

							// Verifying minimum required mark line length
							if (localMaxMarkLineLength < this.LabelEntity.ScaleAreaHeight * this.MinLineHeightFactorOfMaxLine)
							{
								localMaxMarkLineLength = this.LabelEntity.ScaleAreaHeight * this.MinLineHeightFactorOfMaxLine;
								if (localMaxMarkLineLength + fontInfo.AreaHeight > this.LabelEntity.ScaleAreaHeight)
									fontInfo.AreaHeight = this.LabelEntity.ScaleAreaHeight - localMaxMarkLineLength;
							}

							localMinMarkLineLength = localMaxMarkLineLength * this.MaxLineHeightFactorOfMinLine;

							// Verifying minimum required mark line length
							if (localMinMarkLineLength < this.LabelEntity.ScaleAreaHeight * this.MinLineHeightFactorOfMinLine)
								localMinMarkLineLength = this.LabelEntity.ScaleAreaHeight * this.MinLineHeightFactorOfMinLine;

							if (localMaxMarkLineLength - localMinMarkLineLength < fontInfo.AreaHeight)
							{
								if (fontInfo.GetValueAreaWidth(maxValueDigits + this.MinDistanceBetweenValues) >
									interval)
								{
									fontInfo.SetFontHeight(maxValueDigits + this.MinDistanceBetweenValues, interval);
								}
							}
							else
							{
								// Employing 2 rows for numbers
								var maxAllowedFontHeightFor2Rows = 0.6 * (2 * interval - this.LabelEntity.TickMarkWidth);
								// Example: interval 0.2 and TickMarkWidth 0.02 allow 0.6 × 0.38 =
								// 0.228 for the widest label plus gap.
								if (fontInfo.GetValueAreaWidth(maxValueDigits + this.MinDistanceBetweenValues) >
									maxAllowedFontHeightFor2Rows)
								{
									fontInfo.SetFontHeight(maxValueDigits + this.MinDistanceBetweenValues,
										maxAllowedFontHeightFor2Rows);
								}
							}

							break;
						case Orientation.Vertical:
							localMaxMarkLineLength = fixedMaxMarkLineLength - fontInfo.GetValueAreaWidth(maxValueDigits);

							// Verifying minimum required mark line length
							if (localMaxMarkLineLength < this.LabelEntity.ScaleAreaHeight * this.MinLineHeightFactorOfMaxLine)
							{
								localMaxMarkLineLength = this.LabelEntity.ScaleAreaHeight * this.MinLineHeightFactorOfMaxLine;
								if (localMaxMarkLineLength + fontInfo.GetValueAreaWidth(maxValueDigits) >
									this.LabelEntity.ScaleAreaHeight)
									fontInfo.SetFontHeight(maxValueDigits,
										this.LabelEntity.ScaleAreaHeight - localMaxMarkLineLength);
							}

							localMinMarkLineLength = localMaxMarkLineLength * this.MaxLineHeightFactorOfMinLine;

							// Verifying minimum required mark line length
							if (localMinMarkLineLength < this.LabelEntity.ScaleAreaHeight * this.MinLineHeightFactorOfMinLine)
								localMinMarkLineLength = this.LabelEntity.ScaleAreaHeight * this.MinLineHeightFactorOfMinLine;

							if (localMaxMarkLineLength - localMinMarkLineLength < fontInfo.GetValueAreaWidth(maxValueDigits))
							{
								if (fontInfo.GetValueAreaWidth(maxValueDigits + this.MinDistanceBetweenValues) >
									interval)
								{
									fontInfo.SetFontHeight(maxValueDigits + this.MinDistanceBetweenValues, interval);
								}
							}
							else
							{
								// Employing 2 rows for numbers
								var maxAllowedFontHeightFor2Rows = 0.6 * (2 * interval - this.LabelEntity.TickMarkWidth);
								if (fontInfo.GetValueAreaWidth(maxValueDigits + this.MinDistanceBetweenValues) >
									maxAllowedFontHeightFor2Rows)
								{
									fontInfo.SetFontHeight(maxValueDigits + this.MinDistanceBetweenValues,
										maxAllowedFontHeightFor2Rows);
								}
							}

							break;
						default:
							throw new NotSupportedException();
					}
					break;
				case FontSizeType.Custom:
					break;
			}

			// Final lengths come from the fitted font, so the provisional locals above only
			// influence which font is chosen.
			switch (this.LabelEntity.NumbersOrientation)
			{
				case Orientation.Horizontal:
					maxMarkLineLength = fixedMaxMarkLineLength - fontInfo.AreaHeight;
					break;
				case Orientation.Vertical:
					maxMarkLineLength = fixedMaxMarkLineLength - fontInfo.GetValueAreaWidth(maxValueDigits);
					break;
				default:
					throw new NotSupportedException();
			}

			// Verifying minimum required mark line length
			if (maxMarkLineLength < this.LabelEntity.ScaleAreaHeight * this.MinLineHeightFactorOfMaxLine)
			{
				maxMarkLineLength = this.LabelEntity.ScaleAreaHeight * this.MinLineHeightFactorOfMaxLine;
				switch (this.LabelEntity.NumbersOrientation)
				{
					case Orientation.Horizontal:
						if (maxMarkLineLength + fontInfo.AreaHeight > this.LabelEntity.ScaleAreaHeight)
							fontInfo.AreaHeight = this.LabelEntity.ScaleAreaHeight - maxMarkLineLength;
						break;
					case Orientation.Vertical:
						if (maxMarkLineLength + fontInfo.GetValueAreaWidth(maxValueDigits) >
							this.LabelEntity.ScaleAreaHeight)
							fontInfo.SetFontHeight(maxValueDigits,
								this.LabelEntity.ScaleAreaHeight - maxMarkLineLength);
						break;
					default:
						throw new NotSupportedException();
				}
			}

			// calculate min line length
			minMarkLineLength = maxMarkLineLength * this.MaxLineHeightFactorOfMinLine;

			// Verifying minimum required mark line length
			if (minMarkLineLength < this.LabelEntity.ScaleAreaHeight * this.MinLineHeightFactorOfMinLine)
				minMarkLineLength = this.LabelEntity.ScaleAreaHeight * this.MinLineHeightFactorOfMinLine;

			return fontInfo;
		}

		/// <summary>
		/// Three-height variant with a 0.9 budget, middle ticks at 0.75 and short ticks at 0.5 of
		/// the long tick, each with its own floor. Custom fonts skip the fitting switch entirely
		/// and keep FontSize.
		/// </summary>
		private FontInfo GetMarkValueFontSizeForTickMarkHeightThreeHeights(FontSizeType fontSizeCalculation,
			int maxValueDigits,
			double interval, out double maxMarkLineLength, out double middleMarkLineLength,
			out double minMarkLineLength)
		{
			var fixedMaxMarkLineLength = this.LabelEntity.ScaleAreaHeight * this.MaxLineHeightFactorForThreeHeights;

			// calculate max font size
			var fontInfo = new FontInfo();
			switch (fontSizeCalculation)
			{
				case FontSizeType.Automatic:
					fontInfo.AreaHeight = Math.Min(this.LabelEntity.ScaleAreaHeight / 2, interval);
					break;
				case FontSizeType.Custom:
					fontInfo.Height = this.LabelEntity.FontSize;
					break;
				default:
					throw new NotSupportedException();
			}

			switch (fontSizeCalculation)
			{
				case FontSizeType.Automatic:
					double localMaxMarkLineLength, localMinMarkLineLength, localMiddleMarkLineLength;
					FontInfo fontInfoWith2Rows, fontInfoWith3Rows;
					double oneRowFontHeight;
					switch (this.LabelEntity.NumbersOrientation)
					{
						case Orientation.Horizontal:
							localMaxMarkLineLength = fixedMaxMarkLineLength - fontInfo.AreaHeight;

							// Verifying minimum required mark line length
							if (localMaxMarkLineLength < this.LabelEntity.ScaleAreaHeight * this.MinLineHeightFactorOfMaxLine)
							{
								localMaxMarkLineLength = this.LabelEntity.ScaleAreaHeight * this.MinLineHeightFactorOfMaxLine;
								if (localMaxMarkLineLength + fontInfo.AreaHeight > this.LabelEntity.ScaleAreaHeight)
									fontInfo.AreaHeight = this.LabelEntity.ScaleAreaHeight - localMaxMarkLineLength;
							}

							localMiddleMarkLineLength = localMaxMarkLineLength * this.MaxLineHeightFactorOfMiddleLine;
							if (localMiddleMarkLineLength < this.LabelEntity.ScaleAreaHeight * this.MinLineHeightFactorOfMiddleLine)
								localMiddleMarkLineLength = this.LabelEntity.ScaleAreaHeight * this.MinLineHeightFactorOfMiddleLine;

							localMinMarkLineLength = localMaxMarkLineLength * this.MaxLineHeightFactorOfMinLine;
							if (localMinMarkLineLength < this.LabelEntity.ScaleAreaHeight * this.MinLineHeightFactorOfMinLine)
								localMinMarkLineLength = this.LabelEntity.ScaleAreaHeight * this.MinLineHeightFactorOfMinLine;

							// FontInfo is a struct, so these assignments make independent copies.
							// One is fitted for labels within one interval, the other to the
							// two-row limit, and the smaller height wins. Either condition, both
							// or neither may apply, and with neither both keep the starting font.
							fontInfoWith2Rows = fontInfo;
							fontInfoWith3Rows = fontInfo;

							oneRowFontHeight = fontInfo.GetValueAreaWidth(maxValueDigits + this.MinDistanceBetweenValues);
							if ((localMaxMarkLineLength - localMiddleMarkLineLength < fontInfo.AreaHeight) ||
								(localMiddleMarkLineLength - localMinMarkLineLength < fontInfo.AreaHeight))
							{
								if (oneRowFontHeight > interval)
								{
									fontInfoWith2Rows.SetFontHeight(maxValueDigits + this.MinDistanceBetweenValues, interval);
								}
							}

							if ((localMaxMarkLineLength - localMiddleMarkLineLength > fontInfo.AreaHeight) ||
								(localMiddleMarkLineLength - localMinMarkLineLength > fontInfo.AreaHeight))
							{
								var maxAllowedFontHeightFor2Rows = 0.6 * (2 * interval - this.LabelEntity.TickMarkWidth);
								if (oneRowFontHeight > maxAllowedFontHeightFor2Rows)
								{
									fontInfoWith3Rows.SetFontHeight(maxValueDigits + this.MinDistanceBetweenValues,
										maxAllowedFontHeightFor2Rows);
								}
							}

							// On equal heights, fontInfoWith3Rows is the one kept.
							fontInfo = fontInfoWith2Rows.Height < fontInfoWith3Rows.Height
								? fontInfoWith2Rows
								: fontInfoWith3Rows;
							break;
						case Orientation.Vertical:
							localMaxMarkLineLength = fixedMaxMarkLineLength - fontInfo.GetValueAreaWidth(maxValueDigits);

							// Verifying minimum required mark line length
							if (localMaxMarkLineLength < this.LabelEntity.ScaleAreaHeight * this.MinLineHeightFactorOfMaxLine)
							{
								localMaxMarkLineLength = this.LabelEntity.ScaleAreaHeight * this.MinLineHeightFactorOfMaxLine;
								if (localMaxMarkLineLength + fontInfo.GetValueAreaWidth(maxValueDigits) >
									this.LabelEntity.ScaleAreaHeight)
									fontInfo.SetFontHeight(maxValueDigits,
										this.LabelEntity.ScaleAreaHeight - localMaxMarkLineLength);
							}

							localMiddleMarkLineLength = localMaxMarkLineLength * this.MaxLineHeightFactorOfMiddleLine;
							if (localMiddleMarkLineLength < this.LabelEntity.ScaleAreaHeight * this.MinLineHeightFactorOfMiddleLine)
								localMiddleMarkLineLength = this.LabelEntity.ScaleAreaHeight * this.MinLineHeightFactorOfMiddleLine;
							localMinMarkLineLength = localMaxMarkLineLength * this.MaxLineHeightFactorOfMinLine;
							if (localMinMarkLineLength < this.LabelEntity.ScaleAreaHeight * this.MinLineHeightFactorOfMinLine)
								localMinMarkLineLength = this.LabelEntity.ScaleAreaHeight * this.MinLineHeightFactorOfMinLine;

							fontInfoWith2Rows = fontInfo;
							fontInfoWith3Rows = fontInfo;

							oneRowFontHeight = fontInfo.GetValueAreaWidth(maxValueDigits);
							if ((localMaxMarkLineLength - localMiddleMarkLineLength < fontInfo.GetValueAreaWidth(maxValueDigits)) ||
								(localMiddleMarkLineLength - localMinMarkLineLength < fontInfo.GetValueAreaWidth(maxValueDigits)))
							{
								if (oneRowFontHeight > interval)
								{
									fontInfoWith2Rows.SetFontHeight(maxValueDigits + this.MinDistanceBetweenValues, interval);
								}
							}

							if ((localMaxMarkLineLength - localMiddleMarkLineLength > fontInfo.GetValueAreaWidth(maxValueDigits)) ||
								(localMiddleMarkLineLength - localMinMarkLineLength > fontInfo.GetValueAreaWidth(maxValueDigits)))
							{
								var maxAllowedFontHeightFor2Rows = 0.6 * (2 * interval - this.LabelEntity.TickMarkWidth);
								if (oneRowFontHeight > maxAllowedFontHeightFor2Rows)
								{
									fontInfoWith3Rows.SetFontHeight(maxValueDigits + this.MinDistanceBetweenValues,
										maxAllowedFontHeightFor2Rows);
								}
							}

							fontInfo = fontInfoWith2Rows.Height < fontInfoWith3Rows.Height
								? fontInfoWith2Rows
								: fontInfoWith3Rows;
							break;
						default:
							throw new NotSupportedException();
					}
					break;
			}

			// As in the two-height helper, final lengths are recomputed from the chosen font and
			// then clamped to their floors.
			switch (this.LabelEntity.NumbersOrientation)
			{
				case Orientation.Horizontal:
					maxMarkLineLength = fixedMaxMarkLineLength - fontInfo.AreaHeight;
					break;
				case Orientation.Vertical:
					maxMarkLineLength = fixedMaxMarkLineLength - fontInfo.GetValueAreaWidth(maxValueDigits);
					break;
				default:
					throw new NotSupportedException();
			}

			// Verifying minimum required mark line length
			if (maxMarkLineLength < this.LabelEntity.ScaleAreaHeight * this.MinLineHeightFactorOfMaxLine)
			{
				maxMarkLineLength = this.LabelEntity.ScaleAreaHeight * this.MinLineHeightFactorOfMaxLine;
				switch (this.LabelEntity.NumbersOrientation)
				{
					case Orientation.Horizontal:
						if (maxMarkLineLength + fontInfo.AreaHeight > this.LabelEntity.ScaleAreaHeight)
							fontInfo.AreaHeight = this.LabelEntity.ScaleAreaHeight - maxMarkLineLength;
						break;
					case Orientation.Vertical:
						if (maxMarkLineLength + fontInfo.GetValueAreaWidth(maxValueDigits) >
							this.LabelEntity.ScaleAreaHeight)
							fontInfo.SetFontHeight(maxValueDigits,
								this.LabelEntity.ScaleAreaHeight - maxMarkLineLength);
						break;
					default:
						throw new NotSupportedException();
				}
			}

			// calculate min/middle line length
			middleMarkLineLength = maxMarkLineLength * this.MaxLineHeightFactorOfMiddleLine;

			// Verifying minimum required mark line length
			if (middleMarkLineLength < this.LabelEntity.ScaleAreaHeight * this.MinLineHeightFactorOfMiddleLine)
				middleMarkLineLength = this.LabelEntity.ScaleAreaHeight * this.MinLineHeightFactorOfMiddleLine;
			minMarkLineLength = maxMarkLineLength * this.MaxLineHeightFactorOfMinLine;

			// Verifying minimum required mark line length
			if (minMarkLineLength < this.LabelEntity.ScaleAreaHeight * this.MinLineHeightFactorOfMinLine)
				minMarkLineLength = this.LabelEntity.ScaleAreaHeight * this.MinLineHeightFactorOfMinLine;

			return fontInfo;
		}

		/// <summary>
		/// Only Height is stored. AreaHeight is Height × FontAreaFactor, and a label's width is
		/// characters × Height / FontFactor. SetFontHeight inverts the width formula; for example,
		/// 3 characters in 0.3 give Height 0.3 / 3 × 1.85 = 0.185. Being a struct, every copy is
		/// independent.
		/// </summary>
		public struct FontInfo
		{
			public double Height { get; set; }

			public double AreaHeight
			{
				get
				{
					return GetFontAreaHeight(this.Height);
				}
				set
				{
					this.Height = GetFontHeight(value);
				}
			}

			/// <summary>
			/// Every size conversion goes through these two factors, so changing either rescales
			/// all fitted fonts, label offsets and tick lengths.
			/// </summary>
			private const double FontAreaFactor = 1.15;
			private const double FontFactor = 1.85;

			public static double GetValueAreaWidth(double valueLength, double fontHeight)
			{
				return valueLength * fontHeight / FontFactor;
			}

			public double GetValueAreaWidth(double valueLength)
			{
				return GetValueAreaWidth(valueLength, this.Height);
			}

			/// <summary>
			/// With a positive width, a valueLength of zero gives an infinite height in double
			/// arithmetic.
			/// </summary>
			public static double GetFontHeight(double valueLength, double areaWidth)
			{
				return areaWidth / valueLength * FontFactor;
			}

			public void SetFontHeight(double valueLength, double areaWidth)
			{
				this.Height = GetFontHeight(valueLength, areaWidth);
			}

			public static double GetFontHeight(double fontAreaHeight)
			{
				return fontAreaHeight / FontAreaFactor;
			}

			public static double GetFontAreaHeight(double fontHeight)
			{
				return fontHeight * FontAreaFactor;
			}
		}

		/// <summary>
		/// Swaps X and Y of every point in the first group entity's first child, cast to
		/// PolyPolyLineEntity, and of the first PolyPolyLineEntity in the adapter's list; for
		/// example, (0.5, 0.1) becomes (0.1, 0.5). Positions, sizes and text entities are left
		/// alone, which is why Build sets those in portrait axes itself.
		/// </summary>
		private static void ConvertToPortrait(GradientScalePropertyAdapter adapter)
		{
			var localEntity =
				adapter.EntityList.FirstOrDefault(e => e is GroupEntity);
			if (localEntity != null)
			{
				foreach (var tempLine in ((localEntity as GroupEntity).EntityList[0] as PolyPolyLineEntity).PolyLines)
				{
					// Swapped points are collected first and written back after the enumeration
					// ends, so the point collection is not changed while it is being enumerated.
					var localPoints = new List<Point>();
					foreach (var tempPoint in tempLine.Points)
					{
						var localNEPoint = new Point(tempPoint.Y, tempPoint.X);
						localPoints.Add(localNEPoint);
					}
					tempLine.Points.Clear();
					tempLine.Points.AddRange(localPoints);
				}
			}

			// Targets a PolyPolyLineEntity added directly to the adapter, such as the background
			// entity that holds the fill, the border and the ticks.
			localEntity = adapter.EntityList.FirstOrDefault(e => e is PolyPolyLineEntity);
			if (localEntity != null)
			{
				foreach (var tempLine in (localEntity as PolyPolyLineEntity).PolyLines)
				{
					var localPoints = new List<Point>();
					foreach (var tempPoint in tempLine.Points)
					{
						var localNEPoint = new Point(tempPoint.Y, tempPoint.X);
						localPoints.Add(localNEPoint);
					}
					tempLine.Points.Clear();
					tempLine.Points.AddRange(localPoints);
				}
			}
		}
	}
}
