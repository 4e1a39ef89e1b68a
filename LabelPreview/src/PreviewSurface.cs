/*
 * Shows a label design as a paged WPF preview, one label per page. DisplayDesign rebuilds the
 * children: first an optional half-transparent shadow rectangle, then one Label for each printable
 * label of the design's first region. All of these labels share one PreviewSurfaceProperties
 * object as their editor-surface context, and the first becomes current. The page methods move
 * CurrentLabel by hiding the old label and showing the new one, and they must follow
 * DisplayDesign, because Labels stays null until then. MeasureOverride and ArrangeOverride size
 * the surface to the current label and place the shadow 30 units down and right of it, while
 * ZoomFactor scales everything through a LayoutTransform.
 */
using PrintEngine.LabelEditor.EventArguments;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Label = PrintEngine.LabelEditor.Label;
using Matrix = System.Windows.Media.Matrix;
using PrintEngine.Common.Framework.Extensions;
using System.Collections;
using PrintEngine.LabelEditor;

namespace LabelPreview
{
    public class PreviewSurface : BasePreviewSurface, ILabelSurface
    {
        /// <summary>
        /// Created once in the constructor and reused by every DisplayDesign call, which overwrites
        /// its region, label count, part info and single-label-size flag. Every Label built there
        /// receives this same instance.
        /// </summary>
        private PreviewSurfaceProperties SurfaceProperties { get; set; }

        /// <summary>
        /// Used twice: as the right margin reserved on each label and as the X position of the
        /// shadow rectangle, so the shadow shows 30 units to the right of the label.
        /// </summary>
        private const int DropShadowOffsetX = 30;

        /// <summary>
        /// Vertical counterpart of DropShadowOffsetX: the bottom margin on each label and the Y
        /// position of the shadow rectangle.
        /// </summary>
        private const int DropShadowOffsetY = 30;

        /// <summary>
        /// Replaced by a new rectangle on each AddDropShadowRectangle call; ArrangeOverride
        /// arranges it only while ShowShadowRectangle is true.
        /// </summary>
        private Rectangle DropShadowRectangle { get; set; }

        

        /// <summary>
        /// Read once, when ZoomFactorProperty registers its metadata, so assigning this static
        /// field later does not change the property's default; 100 means 100 percent, a scale of
        /// 1.0.
        /// </summary>
        public static int DefaultZoomFactor = 100;

        /// <summary>
        /// Default value of MinimumZoomFactorProperty, in percent.
        /// </summary>
        public const int MinimumZoomFactorConstant = 10;

        /// <summary>
        /// Default value of MaximumZoomFactorProperty, in percent.
        /// </summary>
        public const int MaximumZoomFactorConstant = 1000;

        

        /// <summary>
        /// Bubbles up the element tree when the left mouse button is released over the surface, so
        /// an enclosing control can learn which preview was picked.
        /// </summary>
        public static readonly RoutedEvent PreviewSelectedEvent =
            EventManager.RegisterRoutedEvent("PreviewSelected",
                RoutingStrategy.Bubble, typeof(EventHandler<PreviewSelectedEventArgs>), typeof(PreviewSurface));

        /// <summary>
        /// CLR wrapper that stores handlers in the routed-event system instead of a delegate field.
        /// </summary>
        public event EventHandler<PreviewSelectedEventArgs> PreviewSelected
        {
            add { AddHandler(PreviewSelectedEvent, value); }
            remove { RemoveHandler(PreviewSelectedEvent, value); }
        }


        /// <summary>
        /// Zoom in percent; OnZoomFactorChanged turns it into a scale transform.
        /// </summary>
        public static readonly DependencyProperty ZoomFactorProperty =
            DependencyProperty.Register("ZoomFactor", typeof(int), typeof(PreviewSurface),
                new PropertyMetadata(DefaultZoomFactor,
                    OnZoomFactorChanged));



        /// <summary>
        /// Applies a new zoom by replacing LayoutTransform, which makes WPF re-measure and
        /// re-arrange the surface at the new scale. Each Label child is then invalidated so that it
        /// redraws.
        /// </summary>
        private static void OnZoomFactorChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var surface = sender as PreviewSurface;
            if (surface != null)
            {
                var value = (int)e.NewValue;
                if (e.NewValue != e.OldValue)
                {
                    // Percent to scale factor: 150 gives 1.5 and 25 gives 0.25, applied equally to
                    // X and Y.
                    var zoom = value / 100.0;
                    surface.LayoutTransform = new ScaleTransform(zoom, zoom);
                    foreach (Label label in surface.Children.OfType<Label>())
                    {
                        label.InvalidateVisual();
                    }
                }
            }
        }


        public int ZoomFactor
        {
            get { return (int)GetValue(ZoomFactorProperty); }
            set { SetValue(ZoomFactorProperty, value); }
        }

        public static readonly DependencyProperty MinimumZoomFactorProperty =
            DependencyProperty.Register("MinimumZoomFactor", typeof(int), typeof(PreviewSurface),
                new PropertyMetadata(MinimumZoomFactorConstant,
                    MinimumZoomFactorChanged));


        public static readonly DependencyProperty MaximumZoomFactorProperty =
            DependencyProperty.Register("MaximumZoomFactor", typeof(int), typeof(PreviewSurface),
                new PropertyMetadata(MaximumZoomFactorConstant,
                    MaximumZoomFactorChanged));



        /// <summary>
        /// Throws InvalidOperationException when the new maximum is 0 or less, or when it is below
        /// the current MinimumZoomFactor. With a minimum of 10, setting the maximum to 5 throws.
        /// </summary>
        private static void MaximumZoomFactorChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var surface = sender as PreviewSurface;
            if (surface != null)
            {
                if ((int)e.NewValue <= 0)
                {
                    throw new InvalidOperationException("MaximumZoomFactor must be greater than 0");
                }
                if ((int)e.NewValue < surface.MinimumZoomFactor)
                {
                    throw new InvalidOperationException("MaximumZoomFactor must be greater than or equal to MinimumZoomFactor");
                }
            }
        }


        /// <summary>
        /// Mirror of MaximumZoomFactorChanged: throws when the new minimum is 0 or less, or when it
        /// is above the current MaximumZoomFactor. To move both bounds above 1000, raise the
        /// maximum first. Setting the minimum to 1200 first would throw against the default maximum
        /// of 1000.
        /// </summary>
        private static void MinimumZoomFactorChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var surface = sender as PreviewSurface;
            if (surface != null)
            {
                if ((int)e.NewValue <= 0)
                {
                    throw new InvalidOperationException("MinimumZoomFactor must be greater than 0");
                }
                if ((int)e.NewValue > surface.MaximumZoomFactor)
                {
                    throw new InvalidOperationException("MinimumZoomFactor must be less than or equal to MaximumZoomFactor");
                }
            }
        }

        public int MinimumZoomFactor
        {
            get { return (int)GetValue(MinimumZoomFactorProperty); }
            set { SetValue(MinimumZoomFactorProperty, value); }
        }

        public int MaximumZoomFactor
        {
            get { return (int)GetValue(MaximumZoomFactorProperty); }
            set { SetValue(MaximumZoomFactorProperty, value); }
        }

        /// <summary>
        /// Copied onto each label inside DisplayDesign, so a change takes effect only at the next
        /// DisplayDesign call; the constructor sets it to true.
        /// </summary>
        public bool IsMatchZoneHeightForContinuousParts { get; set; }

        /// <summary>
        /// Handed to each label built by DisplayDesign: the layout spans the three terminal-strip zones.
        /// </summary>
        public bool IsLayoutAcrossTerminalStripZones { get; set; }

        /// <summary>
        /// Count recorded by the last DisplayDesign call; 0 before the first one. GoToPage uses it
        /// as the upper bound for page numbers.
        /// </summary>
        public int LabelsCount
        {
            get
            {
                return SurfaceProperties.TotalNumberOfPrintableLabels;
            }
        }

        /// <summary>
        /// Zero-based index of the current label in Labels. It returns 0 both when there is no
        /// current label and when the first label is current.
        /// </summary>
        public int CurrentLabelNumber
        {
            get
            {
                if (CurrentLabel == null)
                {
                    return 0;
                }

                return Labels.IndexOf(CurrentLabel);
            }
        }

        /// <summary>
        /// Whether to show a drop shadow behind the label.
        /// </summary>
        public bool ShowShadowRectangle { get; set; }

        /// <summary>
        /// Places the surface in a Grid cell and resets Width and Height to NaN, meaning automatic
        /// size, so the surface's size comes from MeasureOverride.
        /// </summary>
        public void SetRowAndColumn(int row, int column)
        {
            SetValue(Grid.RowProperty, row);
            SetValue(Grid.ColumnProperty, column);
            Width = double.NaN;
            Height = double.NaN;
        }

        /// <summary>
        /// The surface is both the visual and the logical parent of this collection;
        /// VisualChildrenCount and GetVisualChild expose it to WPF, and index order is drawing
        /// order.
        /// </summary>
        public UIElementCollection Children { get; set; }

        /// <summary>
        /// Label currently shown; null before DisplayDesign or when the design has no printable
        /// labels.
        /// </summary>
        public Label CurrentLabel { get; set; }

        /// <summary>
        /// Defaults: drop shadow on, layout across terminal-strip zones off, zone-height matching
        /// on.
        /// </summary>
        public PreviewSurface()
        {
            Children = new UIElementCollection(this, this);
            CurrentLabel = null;
            SurfaceProperties = new PreviewSurfaceProperties();
            ShowShadowRectangle = true;
            IsLayoutAcrossTerminalStripZones = false;
            IsMatchZoneHeightForContinuousParts = true;
        }

        /// <summary>
        /// Rebuilds the preview from the design's first region. The shadow is added before the
        /// labels, so it comes earlier in Children and is drawn beneath them. ChangeSingleLabelSize
        /// is set if any region of the design has ChangeSingleLabel.
        /// </summary>
        public override void DisplayDesign(PrintEngine.UDF.Design udfDesign,
            PrintEngine.LabelPartsDB.LabelPartInfo partInfo)
        {
            // Removes the previous labels and shadow before anything new is added, so repeated
            // calls do not stack children.
            Children.Clear();
            if (ShowShadowRectangle)
            {
                AddDropShadowRectangle();
            }
            Labels = new List<Label>();
            // Only the first region is previewed; Labels and the printable count come from it
            // alone.
            SurfaceProperties.ActiveRegion = udfDesign.Regions[0];
            SurfaceProperties.TotalNumberOfPrintableLabels = SurfaceProperties.ActiveRegion.LabelContents.GetPrintableLabelQty();
            SurfaceProperties.PartInfo = partInfo;
            SurfaceProperties.ChangeSingleLabelSize = udfDesign.Regions.Any(r => r.ChangeSingleLabel);
          

            for (int i = 0; i < SurfaceProperties.TotalNumberOfPrintableLabels; i++)
            {
                // Each label gets its zero-based index, the shared SurfaceProperties and this
                // surface. Its two layout flags are set before CreateLabelDrawingParts and
                // RefreshLabelShapes run.
                Label label = new Label(SurfaceProperties.ActiveRegion, i, SurfaceProperties, this);
                label.IsLayoutAcrossTerminalStripZones = IsLayoutAcrossTerminalStripZones;
                label.IsMatchZoneHeightForContinuousParts = IsMatchZoneHeightForContinuousParts;
                label.CreateLabelDrawingParts();
                label.RefreshLabelShapes();
                if (ShowShadowRectangle)
                {
                    // Reserves 30 units at the right and bottom of the label, so its desired size
                    // includes room for the shadow. ArrangeOverride subtracts these amounts back
                    // out.
                    label.Margin = new Thickness(0, 0, DropShadowOffsetX, DropShadowOffsetY);
                }
                label.InvalidateArrange();
                Children.Add(label);
                Labels.Add(label);
            }

            // An empty design leaves CurrentLabel null, so CanGoNextPage and CanGoPrevPage both
            // return false.
            CurrentLabel = Labels.Count > 0 ? Labels[0] : null;
        }

        /// <returns>true if there is at least one more page after the current page; otherwise false.</returns>
        public override bool CanGoNextPage()
        {
            // With three labels and the second current, index 1 is less than 2, so the result is
            // true; with the third current, 2 is less than 2 is false.
            return Labels != null && CurrentLabelNumber < Labels.Count - 1;
        }

        /// <returns>true if there is a previous page; otherwise false.</returns>
        public override bool CanGoPrevPage()
        {
            // False when the first label is current, index 0.
            return Labels != null && CurrentLabelNumber > 0;
        }
        
        /// <summary>
        /// Moves to the label just before the current one in Labels.
        /// </summary>
        public override void GoPrevPage()
        {
            if (CanGoPrevPage())
            {
                SwapPage(GetPreviousLabel(CurrentLabel, false));
            }
        }

        /// <summary>
        /// Moves to the label just after the current one in Labels.
        /// </summary>
        public override void GoNextPage()
        {
            if (CanGoNextPage())
            {
                SwapPage(GetNextLabel(CurrentLabel));
            }
        }

        /// <summary>
        /// Takes a one-based page number: page 1 shows Labels[0]. Numbers of 0 or less, or greater
        /// than LabelsCount, are ignored. LabelsCount equals Labels.Count after DisplayDesign,
        /// because the loop there creates exactly that many labels.
        /// </summary>
        public override void GoToPage(int pageNumber)
        {
            if (pageNumber > 0 && pageNumber <= LabelsCount)
            {
                SwapPage(Labels[pageNumber - 1]);
            }
        }

        /// <summary>
        /// Swaps the shadow for a new black rectangle at 50 percent opacity; the old one is removed
        /// first so that only one shadow stays in Children.
        /// </summary>
        private void AddDropShadowRectangle()
        {
            if (DropShadowRectangle != null)
            {
                Children.Remove(DropShadowRectangle);
            }
            DropShadowRectangle = new Rectangle
            {
                Fill = new SolidColorBrush(Colors.Black) { Opacity = 0.5 }
            };
            Children.Add(DropShadowRectangle);
        }
        
        /// <summary>
        /// Dereferences CurrentLabel, so it relies on a current label existing; every caller first
        /// passes a CanGo check or the LabelsCount bound, and both hold only after DisplayDesign
        /// has built labels.
        /// </summary>
        private void SwapPage(Label newLabel)
        {
            CurrentLabel.Visibility = Visibility.Hidden;
            CurrentLabel = newLabel;
            CurrentLabel.Visibility = Visibility.Visible;
            InvalidateVisual();
        }

        /// <summary>
        /// Raises PreviewSelected carrying this surface and CurrentFileName on every left-button
        /// release, without calling the base handler.
        /// </summary>
        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            RaiseEvent(new PreviewSelectedEventArgs(PreviewSelectedEvent, this, CurrentFileName));
        }

        /// <summary>
        /// Arranges the current label at the origin with its margin removed, and the shadow
        /// rectangle at the shadow offset. Labels that are not current are not arranged here.
        /// Designer mode falls back to the base layout.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            if (DesignerProperties.GetIsInDesignMode(this))
            {
                return base.ArrangeOverride(finalSize);
            }

            var location = new Point(0, 0);
            var dropShadowOffset = ShowShadowRectangle
                ? new Point(DropShadowOffsetX, DropShadowOffsetY)
                : new Point(0, 0);
            if (CurrentLabel != null)
            {
               
                
                // The shadow margin is taken back off the desired height and width and each result
                // is kept at 0 or more.
                double CurrentLabelHeight = CurrentLabel.DesiredSize.Height - dropShadowOffset.Y;
                if (CurrentLabelHeight < 0)
                {
                    CurrentLabelHeight = 0;
                }
                Size currentLabelSize = new Size(Math.Max(0, CurrentLabel.DesiredSize.Width - dropShadowOffset.X), CurrentLabelHeight);
                CurrentLabel.Arrange(new Rect { Location = location, Size = currentLabelSize });
            }

            // Shadow size: the final size minus the offsets when there is no label; the sub-label
            // size converted with InchesToDots in portrait; the same size with width and height
            // swapped in landscape; otherwise 0 by 0.
            if (ShowShadowRectangle)
            {
                var shadowSize = new Size(0, 0);
                if (CurrentLabel == null)
                {
                    shadowSize.Height = finalSize.Height - dropShadowOffset.Y;
                    shadowSize.Width = finalSize.Width - dropShadowOffset.X;
                }

                else if (CurrentLabel.Region.PageProperties.PageOrientation == PrintEngine.UDF.PageOrientation.Portrait)
                {
                   
                    shadowSize.Height = CurrentLabel.Region.PageProperties.SubLabelHeight.InchesToDots();
                    shadowSize.Width = CurrentLabel.Region.PageProperties.SubLabelWidth.InchesToDots();
                }
                else if (CurrentLabel.Region.PageProperties.PageOrientation == PrintEngine.UDF.PageOrientation.Landscape)
                {
                    shadowSize.Height = CurrentLabel.Region.PageProperties.SubLabelWidth.InchesToDots();
                    shadowSize.Width = CurrentLabel.Region.PageProperties.SubLabelHeight.InchesToDots();
                }
               
                if (DropShadowRectangle != null)
                {
                    DropShadowRectangle.Arrange(new Rect { Location = dropShadowOffset, Size = shadowSize });
                }
            }
            
            return finalSize;
        }

        /// <summary>
        /// Measures only visible children whose measure is out of date, then reports the current
        /// label's desired size, which includes the 30-unit shadow margin. With no label, it takes
        /// all finite available space, or 190 by 190 when either dimension is unbounded.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            if (DesignerProperties.GetIsInDesignMode(this))
            {
                return base.MeasureOverride(availableSize);
            }

            foreach (UIElement child in Children)
            {
                if (child.Visibility == Visibility.Visible && !child.IsMeasureValid)
                {
                    child.Measure(availableSize);
                }
            }

            double finalWidth, finalHeight;
            if (CurrentLabel != null)
            {
                finalWidth = CurrentLabel.DesiredSize.Width;
                finalHeight = CurrentLabel.DesiredSize.Height;
            }
            else if (double.IsInfinity(availableSize.Width) || double.IsInfinity(availableSize.Height))
            {
                finalWidth = 190;
                finalHeight = 190;
            }
            else
            {
                finalWidth = availableSize.Width;
                finalHeight = availableSize.Height;
            }

            return new Size(finalWidth, finalHeight);
        }

        /// <summary>
        /// Exposes Children as the visual tree, so the children are rendered and hit-tested.
        /// </summary>
        protected override int VisualChildrenCount
        {
            get { return Children.Count; }
        }

        protected override Visual GetVisualChild(int index)
        {
            return Children[index];
        }

        #region ILabelSurface

        /// <summary>
        /// Fixed ILabelSurface answers for a preview: it is never selected, shows no copies spin
        /// control and has surface number 0.
        /// </summary>
        public bool IsSelected { get { return false; } }

        public bool ShowLabelCopiesSpinControl { get { return false; } set { } }
        public IList<Label> Labels { get; private set; }

        public void OpenCopiesSpinControlForEditing()
        {
            throw new NotImplementedException();
        }

        public void SetPrintableVisual()
        {
        }

        public int LabelSurfaceNumber { get { return 0; } }

        /// <summary>
        /// Moving to a previous element is never offered by the preview.
        /// </summary>
        public bool CanMoveToPreviousElement(Label currentLabel)
        {
            return false;
        }

        public bool MoveToPreviousElement(Label currentLabel)
        {
            return false;
        }

        /// <summary>
        /// Linear scan that returns the label after current. It returns null when current is the
        /// last label or is not in Labels. For Labels [A, B, C], passing B returns C.
        /// </summary>
        public Label GetNextLabel(Label current)
        {
            Label next = null;
            bool foundCurrent = false;
            foreach (var currentLabel in Labels)
            {
                if (foundCurrent)
                {
                    next = currentLabel;
                    break;
                }
                if (currentLabel == current)
                {
                    foundCurrent = true;
                }
            }

            return next;
        }

        /// <summary>
        /// Returns the label before current. It returns null when current is first or is not in
        /// Labels. For [A, B, C], passing C stops at index 2 and returns B; passing A stops at
        /// index 0 and returns null.
        /// </summary>
        public Label GetPreviousLabel(Label current, bool includePreviousLabelSurface)
        {
            Label previous = null;
            bool foundCurrent = false;
            for (int i = 0; i < Labels.Count; i++)
            {
                if (Labels[i] == current)
                {
                    foundCurrent = true;
                }
                if (foundCurrent && i > 0)
                {
                    previous = Labels[i - 1];
                    break;
                }
                if (foundCurrent)
                {
                    previous = null;
                    break;
                }
            }

            return previous;
        }

        #endregion
    }
}
