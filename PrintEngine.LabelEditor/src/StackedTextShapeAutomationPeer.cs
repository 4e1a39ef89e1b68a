/*
 * Exposes a stacked text shape to UI Automation as an item container with one child peer per text
 * line. Both the container and line peers report screen bounds by scaling dot bounds by the label
 * zoom and offsetting by the shape's screen origin. Each line peer also reports a "<Key> value"
 * status string. Line peers support selection, value, invoke and text patterns, running UI changes
 * on the dispatcher. FindItemByProperty locates a line peer by its line number.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Documents;
using System.Windows.Media;

using PrintEngine.UDF;
using PrintEngine.LabelProperties;
using PrintEngine.UDF.Extensions;
using PrintEngine.UI.Common.Utils;

using AutomationElement = System.Windows.Automation.AutomationElement;

#endregion

namespace PrintEngine.LabelEditor
{
	public class StackedTextShapeAutomationPeer : UIElementAutomationPeer, IItemContainerProvider
	{
		/// <summary>
		/// Walks the visual tree on every access, and returns null when the shape is not under a
		/// Label.
		/// </summary>
		protected Label ParentLabel
		{
			get
			{
				return VisualUtils.FindAncestor(StackedTextShape, typeof(Label)) as Label;
			}
		}

		private StackedTextShape StackedTextShape
		{
			get { return Owner as StackedTextShape; }
		}

		private ZoneItem ParentZone
		{
			get { return StackedTextShape.ParentZone; }
		}

        /// <summary>
        /// Falls back to "Zone1" when the shape has no zone or the zone has no info.
        /// </summary>
        private string ZoneName
        {
            get
            {
                if (ParentZone != null && ParentZone.LabelZoneInfo != null)
                {
                    return ParentZone.LabelZoneInfo.Name;
                }
                return "Zone1";
            }
        }

        public StackedTextShapeAutomationPeer(StackedTextShape shape) : base(shape)
        {
        }

		protected override List<AutomationPeer> GetChildrenCore()
		{
			List<AutomationPeer> result = new List<AutomationPeer>();

			for (int i = 0; i <= StackedTextShape.MaxLineNumber; i++)
			{
				result.Add(new StackedTextShapeItemAutomationPeer(i, StackedTextShape.GetTextShape(i), this));
			}
			return result;
		}

		protected override Rect GetBoundingRectangleCore()
		{
			if (StackedTextShape != null)
			{
				Rect bounds = StackedTextShape.BoundsInDots;

                // The shape's origin in screen coordinates becomes the final translation.
                Point offset = StackedTextShape.PointToScreen(new Point(0,0));

                // The label may be zoomed. So, we need to zoom the bounds rectangle by the zoom factor, too.
                double incrementFactor = ParentLabel.EditorSurfaceProperties.ZoomFactor / 100;
                // ZoomFactor is a percentage divided by 100. For example, zoom 200 turns bounds
                // (10,20,100,30) into (20,40,200,60), and an offset of (500,300) then gives
                // (520,340,200,60).
                bounds = new ScaleTransform(incrementFactor, incrementFactor).TransformBounds(bounds);
                bounds = new TranslateTransform(offset.X, offset.Y).TransformBounds(bounds);

                return bounds;
			}
			return base.GetBoundingRectangleCore();
		}

		protected override Point GetClickablePointCore()
		{
			// Uses the centre of the same screen-space rectangle that GetBoundingRectangleCore
			// returns.
			return GetBoundingRectangleCore().GetCenter();
		}

		protected override string GetClassNameCore()
		{
			return "StackedTextShape";
		}

		protected override string GetNameCore()
		{
            return ZoneName;
		}

        public override object GetPattern(PatternInterface patternInterface)
        {
            // Advertising ItemContainer lets clients call FindItemByProperty on this peer.
            if (patternInterface == PatternInterface.ItemContainer)
            {
                return this;
            }
            else
            {
                return base.GetPattern(patternInterface);
            }
        }

		protected override string GetLocalizedControlTypeCore()
		{
			return "stacked text";
		}

        /// <summary>
        /// Casts the entity to ZoneContainerEntity. The zone bounds and rotated bounds are rounded
        /// to one decimal, and fields are joined as comma-separated "&lt;Key&gt; value" pairs.
        /// </summary>
        protected override string GetItemStatusCore()
        {
            var stackedText = StackedTextShape.LabelEntity as ZoneContainerEntity;

            Rect bounds = stackedText.ZoneBounds;
            string retVal = "<Bounds> " + Convert.ToString(Math.Round(bounds.X, 1)) + " " + Convert.ToString(Math.Round(bounds.Y, 1))
                + " " + Convert.ToString(Math.Round(bounds.Width, 1)) + " " + Convert.ToString(Math.Round(bounds.Height, 1));

            retVal += ",<ForeColor> " + stackedText.ForeColor.ToString();

            retVal += ",<BackColor> " + stackedText.BackColor.ToString(); //might changes later if needed.

            retVal += ",<Rotation> " + stackedText.Rotation.ToString();

            Rect rotatedBounds = stackedText.GetRotatedBounds();
            retVal += ",<RotatedBounds> " + Convert.ToString(Math.Round(rotatedBounds.X, 1)) + " " + Convert.ToString(Math.Round(rotatedBounds.Y, 1))
                + " " + Convert.ToString(Math.Round(rotatedBounds.Width, 1)) + " " + Convert.ToString(Math.Round(rotatedBounds.Height, 1));
            return retVal;
        }

        public IRawElementProviderSimple FindItemByProperty(IRawElementProviderSimple startAfter, int propertyId, object value)
        {
            if (propertyId == AutomationElement.NameProperty.Id)
            {
                // The value goes through Convert.ToInt32 and is compared with the zero-based
                // LineNumber, so value 0 finds the child named "Line1". Any other property id
                // returns null.
                var children = GetChildrenCore().OfType<StackedTextShapeItemAutomationPeer>().FirstOrDefault(x=>x.LineNumber == Convert.ToInt32(value));

                // When no line matches, children is null and null is returned.
                return children != null ? ProviderFromPeer(children) : null;
            }
            return null;
        }

		#region StackedTextShapeItemAutomationPeer

		/// <summary>
		/// Automation peer for one line of the stacked shape. Its base owner is the stacked shape,
		/// while Shape holds the line's own rich text shape.
		/// </summary>
		class StackedTextShapeItemAutomationPeer : ShapeBaseAutomationPeer, ISelectionItemProvider, IValueProvider, IInvokeProvider
		{
			public int LineNumber { get; private set; }

			private RichTextShape Shape { get; set; }
			private StackedTextShapeAutomationPeer StackedTextShapeAutomationPeer;

			public StackedTextShapeItemAutomationPeer(int lineNumber, IShape shape, StackedTextShapeAutomationPeer stackPeer)
				: base(stackPeer.StackedTextShape)
			{
				LineNumber = lineNumber;
				// Null when the line shape is not a RichTextShape. Most members then fall back to
				// empty or null results.
				Shape = shape as RichTextShape;
                StackedTextShapeAutomationPeer = stackPeer;
			}

			protected override Rect GetBoundingRectangleCore()
			{
				if (Shape != null)
				{
					Rect bounds = Shape.BoundsInDots;

                    // The line's dot bounds are placed relative to the stacked shape's screen
                    // origin, using the same zoom scaling as the container.
                    Point offset = this.StackedTextShapeAutomationPeer.StackedTextShape.PointToScreen(new Point(0, 0));

                    // The label may be zoomed. So, we need to zoom the bounds rectangle by the zoom factor, too.
                    double incrementFactor = ParentLabel.EditorSurfaceProperties.ZoomFactor / 100;
                    bounds = new ScaleTransform(incrementFactor, incrementFactor).TransformBounds(bounds);
                    bounds = new TranslateTransform(offset.X, offset.Y).TransformBounds(bounds);

                    return bounds;
				}
				return base.GetBoundingRectangleCore();
			}

			protected override string GetItemStatusCore()
			{
				string retVal = string.Empty;

				try
				{
					if (Shape != null && Shape.LabelEntity != null)
					{
						EntityBase entity = Shape.LabelEntity;

                        
                        // Entity bounds are rounded to three decimals; the rotated bounds below
                        // use one.
                        retVal = "<Bounds> " + Convert.ToString(Math.Round(entity.Position.X, 3))
                      + " " + Convert.ToString(Math.Round(entity.Position.Y, 3))
                      + " " + Convert.ToString(Math.Round(entity.Width, 3))
                      + " " + Convert.ToString(Math.Round(entity.Height, 3));


						retVal += ",<ForeColor> " + entity.ForeColor.ToString();
						retVal += ",<BackColor> " + entity.BackColor.ToString(); //might changes later if needed.

						retVal += ",<IsLocked> " + entity.IsLocked.ToString();

						retVal += ",<Rotation> " + entity.Rotation.ToString();

                        retVal += ",<IsVisibleOnScreen> " + entity.CanShowOnScreen.ToString();
                        bool isInError = false;
                        
                        // Error state when the shape is rendered out of label bounds.
                        isInError |= !(ParentLabel.IsInBounds(Shape));

                        retVal += ",<IsInErrorState> " + isInError;
                        
                        Rect rotatedBounds = entity.GetRotatedBounds();
                        retVal += ",<RotatedBounds> " + Convert.ToString(Math.Round(rotatedBounds.X, 1)) + " " + Convert.ToString(Math.Round(rotatedBounds.Y, 1))
                            + " " + Convert.ToString(Math.Round(rotatedBounds.Width, 1)) + " " + Convert.ToString(Math.Round(rotatedBounds.Height, 1));

                        //FontFamily and FontSize
                        List<UdfFont> fonts = new List<UdfFont>();
                        if (entity is RichTextEntity)
                        {
                            // Takes one font per run of the first paragraph. A null Value leaves
                            // fonts null, and the font loop is skipped.
                            fonts = ((RichTextEntity)entity).Value?.Paragraphs.FirstOrDefault()?.Runs.Select(x => x.Font).ToList();
                        }
                        else if (entity is BarcodeEntity)
                        {
                            fonts.Add(((BarcodeEntity)entity).Font);
                        }

                        if(fonts != null && fonts.Any())
                        {
                            foreach (var font in fonts)
                            {
                                retVal += ",<FontFamily> " + font.FontFamily;
                                // Each font adds its own FontFamily and FontSize pair, with the
                                // size scaled by 0.75.
                                retVal += ",<FontSize> " + (font.Size * 0.75);
                            }
                        }
                    }
                }
                catch (System.NullReferenceException)
                {
                  // Null reference exceptions have been observed occasionally when using core automation tools to give appropriate status.
                  // However, the backup solution of reading UIA GetPropertyValue(itemStatus) appears to be a novel approach,
                  // not described by any UIA documentation, and returns the sum of all properties available plus a non-custom
                  // element ID... meaning if we do not catch these exceptions, we risk crashing the Print Engine app, as the
                  // automation peer property itemStatus is only being overridden in this critical space
                
                }									
				// If a null reference occurs partway through, the fields appended so far are still
				// returned.
				return retVal;
			}

			public override object GetPattern(PatternInterface patternInterface)
			{
				// These three patterns are implemented on this peer itself.
				if (patternInterface == PatternInterface.SelectionItem ||
					patternInterface == PatternInterface.Value ||
					patternInterface == PatternInterface.Invoke)
				{
					return this;
				}
				if (patternInterface == PatternInterface.Text)
				{
					RichTextShape textShape = Shape;
					if (textShape != null)
					{
						// A fresh FlowDocument peer is built from the line's value on each
						// request. Its events are routed through this line peer.
						var textPeer = ContentElementAutomationPeer.CreatePeerForElement(textShape.Value.ToFlowDocument());
						textPeer.EventsSource = this;
						return textPeer.GetPattern(PatternInterface.Text);
					}
					return null;
				}
				return base.GetPattern(patternInterface);
			}

			protected override string GetLocalizedControlTypeCore()
			{
				return "line text";
			}

			protected override AutomationControlType GetAutomationControlTypeCore()
			{
				return AutomationControlType.Text;
			}

			protected override string GetNameCore()
			{
				return "Line" + (LineNumber + 1).ToString();
			}

			protected override string GetClassNameCore()
			{
				return "RichTextShape";
			}

			protected override string GetHelpTextCore()
			{
				// Hint text is offered only for template entities.
				if (Shape.LabelEntity.IsTemplate && Shape.UdfRichText.HintText != null)
				{
					return Shape.UdfRichText.HintText.Text;
				}
				return string.Empty;
			}

			#region ISelectionItemProvider

			public void AddToSelection()
			{
				// BeginInvoke followed by Wait blocks the automation caller until the UI thread
				// has applied the selection.
				Dispatcher.BeginInvoke(new Action(() =>
				{
					var shape = Shape;
					if (shape != null)
					{
						ParentLabel.SelectTheShape(shape);
					}
				})).Wait();
			}

			public bool IsSelected
			{
				get
				{
					var shape = Shape;
					return shape != null &&
                        shape.IsSelected;
				}
			}

			public void RemoveFromSelection()
			{
				Dispatcher.BeginInvoke(new Action(() =>
				{
					var shape = Shape;
					if (shape != null)
					{
						ParentLabel.DeselectTheShape(shape);
					}
				})).Wait();
			}

			public void Select()
			{
				// Clears every other selection first, so the line ends up as the only selected
				// shape.
				Dispatcher.BeginInvoke(new Action(() =>
				{
					var shape = Shape;
					if (shape != null)
					{
						ParentLabel.DeselectAllShapes();
						ParentLabel.SelectTheShape(shape);
					}
				})).Wait();
			}

			public IRawElementProviderSimple SelectionContainer
			{
				get
				{
					var shape = Shape;
					// Returns the provider of the line shape's own UIElement peer.
					return (ParentLabel != null && shape != null) ?
						ProviderFromPeer(UIElementAutomationPeer.FromElement(shape)) : null;
				}
			}

			#endregion ISelectionItemProvider

			#region IValueProvider

			public bool IsReadOnly
			{
				get
				{
					var shape = Shape;
					// Reports read-only when there is no line shape or its entity is locked.
					return shape == null ||
						   shape.LabelEntity.IsLocked;
				}
			}

			public void SetValue(string value)
			{
				// There is no Wait here, so SetValue returns before the text is changed on the UI
				// thread.
				Dispatcher.BeginInvoke(new Action(() =>
				{
					var shape = Shape;
					if (shape != null)
					{
						shape.Value.Text = value;
                        // The stacked shape is invalidated so the changed line is repainted.
                        this.StackedTextShapeAutomationPeer.StackedTextShape.InvalidateVisual();
					}
				}));
			}

			public string Value
			{
				get
				{
					RichTextShape shape = Shape;
					return shape != null ?
						shape.Value.Text : String.Empty;
				}
			}

			#endregion IValueProvider

			#region IInvokeProvider

			public void Invoke()
			{
				// Clears the selection, then opens this line for text editing at point (0,0), and
				// waits for the UI thread to finish.
				Dispatcher.BeginInvoke(new Action(() =>
				{
					ParentLabel.DeselectAllShapes();
                    StackedTextShapeAutomationPeer.StackedTextShape.OpenLineForEditing(LineNumber, new Point(0, 0));
				})).Wait();
			}

			#endregion IInvokeProvider
		}
		#endregion StackedTextShapeItemAutomationPeer
    }
}
