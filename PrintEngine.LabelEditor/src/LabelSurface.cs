using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using LabelMark.Common.Controls;
using PrintEngine.Common.Framework.Extensions;
using PrintEngine.LabelPartsDB;
using PrintEngine.UDF;

namespace PrintEngine.LabelEditor
{
    /// <summary>
    /// One printable surface of the editor surface (one label number): it holds a <see cref="Label"/>
    /// for each region of the design (front and back on double-sided parts), the label number in
    /// its ellipse, the copies spinner and the RFID watermark, and lays them out side by side.
    /// </summary>
    public class LabelSurface : Panel, ILabelSurface, IDisposable
    {
        #region Dependency properties and events

        /// <summary>
        /// Changing the spacing re-measures the surface, because the editor surface's layout uses
        /// it.
        /// </summary>
        public static readonly DependencyProperty LabelSpacingProperty = DependencyProperty.Register(
            "LabelSpacing", typeof(double), typeof(LabelSurface),
            new FrameworkPropertyMetadata(Constants.DefaultLabelSpacing, FrameworkPropertyMetadataOptions.AffectsMeasure));

        public static readonly DependencyProperty BorderThicknessProperty = DependencyProperty.Register(
            "BorderThickness", typeof(double), typeof(LabelSurface),
            new FrameworkPropertyMetadata(Constants.BorderThickness, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty BorderBrushProperty = DependencyProperty.Register(
            "BorderBrush", typeof(Brush), typeof(LabelSurface),
            new FrameworkPropertyMetadata(Brushes.Black, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty SelectedBrushProperty = DependencyProperty.Register(
            "SelectedBrush", typeof(Brush), typeof(LabelSurface),
            new FrameworkPropertyMetadata(Brushes.DodgerBlue, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// The callback shows or hides the ellipse and the number together. The copies spinner is
        /// not affected.
        /// </summary>
        public static readonly DependencyProperty ShowLabelNumberProperty = DependencyProperty.Register(
            "ShowLabelNumber", typeof(bool), typeof(LabelSurface),
            new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.AffectsMeasure, OnShowLabelNumberChanged));

        public static readonly DependencyProperty ShowShadowProperty = DependencyProperty.Register(
            "ShowShadow", typeof(bool), typeof(LabelSurface),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>Raised (bubbling) when the auto-size length of the surface changes.</summary>
        public static readonly RoutedEvent AutosizeLengthChangedEvent = EventManager.RegisterRoutedEvent(
            "AutosizeLengthChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(LabelSurface));

        #endregion

        private readonly List<Label> m_labels = new List<Label>();
        private readonly TextBlock m_numberText;
        private readonly TextBox m_copiesBox;
        /// <summary>
        /// Stays at the minimum when the first region has no label content for this surface.
        /// </summary>
        private int m_labelCopies = Constants.MinLabelCopies;
        private double m_autoSizeCalculatedLength;
        private bool m_disposed;

        static LabelSurface()
        {
            // The default style is set through metadata, so every surface gets it without a theme
            // resource.
            StyleProperty.OverrideMetadata(typeof(LabelSurface), new FrameworkPropertyMetadata(GetDefaultStyle()));
        }

        /// <summary>
        /// Creates the surface of label number <paramref name="labelSurfaceNumber"/> (-1 for a surface
        /// that is only measured) with one label per region of the editor surface.
        /// </summary>
        public LabelSurface(Design design, int labelSurfaceNumber, EditorSurface editorSurface)
        {
            Design = design;
            LabelSurfaceNumber = labelSurfaceNumber;
            EditorSurfaceProperties = editorSurface;

            NumberBackgroundEllipse = new Ellipse { Fill = Brushes.White, Stroke = Brushes.Black, StrokeThickness = Constants.BorderThickness };
            // The number shown is one-based: surface 0 shows "1", and a measuring surface (-1)
            // shows "0".
            m_numberText = new TextBlock
            {
                Text = (labelSurfaceNumber + 1).ToString(CultureInfo.CurrentCulture),
                FontFamily = new FontFamily(Constants.DefaultFont),
                FontSize = Math.Max(Constants.MinimumLabelNumberFontSize, 11),
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };
            // Children are drawn in the order they are added. The text goes after the ellipse so
            // it sits on it; the watermarks are added after the labels so they sit over them.
            Children.Add(NumberBackgroundEllipse);
            Children.Add(m_numberText);

            RfidWatermarkImage = new Image { Visibility = Visibility.Collapsed, IsHitTestVisible = false };
            RfidTextWatermarkTextBlock = new TextBlock { Text = "RFID", Foreground = Brushes.Gray, IsHitTestVisible = false };
            RfidTextWatermarkBorder = new Border
            {
                Child = RfidTextWatermarkTextBlock,
                BorderBrush = Brushes.Gray,
                BorderThickness = new Thickness(Constants.BorderThickness),
                Visibility = Visibility.Collapsed,
                IsHitTestVisible = false
            };

            m_copiesBox = new TextBox { MinWidth = 30, Visibility = Visibility.Collapsed, HorizontalContentAlignment = HorizontalAlignment.Right };
            // Leaving the spinner commits what was typed, just as Enter does.
            m_copiesBox.LostKeyboardFocus += (s, e) => StopEditingLabelCopies();
            m_copiesBox.KeyDown += OnCopiesBoxKeyDown;
            Children.Add(m_copiesBox);

            // At least one label is created even when the editor surface has no regions.
            int regionCount = Math.Max(1, editorSurface.Regions.Count());
            for (int regionNumber = 0; regionNumber < regionCount; regionNumber++)
            {
                var label = new Label(regionNumber, labelSurfaceNumber, editorSurface, this);
                m_labels.Add(label);
                Children.Add(label);
            }

            Children.Add(RfidWatermarkImage);
            Children.Add(RfidTextWatermarkBorder);

            // Copies and the RFID mark are read from the first region's content only. Only the
            // text watermark is switched on here; the image stays collapsed.
            LabelContent content = FindLabelContent(0);
            if (content != null)
            {
                m_labelCopies = content.LabelCopies;
                if (content.RfidData != null)
                {
                    RfidTextWatermarkBorder.Visibility = Visibility.Visible;
                }
            }

            m_copiesBox.Text = m_labelCopies.ToString(CultureInfo.CurrentCulture);
        }

        #region Properties

        /// <summary>The design the surface's labels show.</summary>
        public Design Design { get; private set; }

        /// <summary>The editor surface that owns this surface.</summary>
        public IEditorSurface EditorSurfaceProperties { get; private set; }

        public int LabelSurfaceNumber { get; private set; }

        /// <summary>The label number this surface shows (its surface number).</summary>
        public int LabelNumber
        {
            get { return LabelSurfaceNumber; }
        }

        public IList<Label> Labels
        {
            get { return m_labels; }
        }

        public LabelPartInfo PartInfo
        {
            get { return EditorSurfaceProperties != null ? EditorSurfaceProperties.PartInfo : null; }
        }

        public bool IsSelected { get; private set; }

        /// <summary>Space (in dots) kept around the surface by the editor surface's layout.</summary>
        public double LabelSpacing
        {
            get { return (double)GetValue(LabelSpacingProperty); }
            set { SetValue(LabelSpacingProperty, value); }
        }

        /// <summary>Thickness of the label outline; 0 hides it.</summary>
        public double BorderThickness
        {
            get { return (double)GetValue(BorderThicknessProperty); }
            set { SetValue(BorderThicknessProperty, value); }
        }

        public Brush BorderBrush
        {
            get { return (Brush)GetValue(BorderBrushProperty); }
            set { SetValue(BorderBrushProperty, value); }
        }

        public Brush SelectedBrush
        {
            get { return (Brush)GetValue(SelectedBrushProperty); }
            set { SetValue(SelectedBrushProperty, value); }
        }

        public bool ShowLabelNumber
        {
            get { return (bool)GetValue(ShowLabelNumberProperty); }
            set { SetValue(ShowLabelNumberProperty, value); }
        }

        /// <summary>Whether a selected surface draws its labels' outlines in the selection brush.</summary>
        public bool ShowSelectionRectangle { get; set; } = true;

        public bool ShowShadow
        {
            get { return (bool)GetValue(ShowShadowProperty); }
            set { SetValue(ShowShadowProperty, value); }
        }

        /// <summary>The ellipse behind the label number (null when it isn't shown).</summary>
        public Ellipse NumberBackgroundEllipse { get; private set; }

        public Image RfidWatermarkImage { get; private set; }

        public Border RfidTextWatermarkBorder { get; private set; }

        public TextBlock RfidTextWatermarkTextBlock { get; private set; }

        /// <summary>Copies are set per display row rather than per label.</summary>
        public bool UseRowCopies { get; set; }

        public bool ShowLabelCopiesSpinControl
        {
            get { return m_copiesBox.Visibility == Visibility.Visible; }
            set { m_copiesBox.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        /// <summary>
        /// Liner of a continuous part shown around the labels: the distance (dots) from the
        /// surface origin to the printable corner of the first label; empty when the liner is hidden.
        /// </summary>
        public Size EditorSurfaceLinerSpacing { get; set; }

        /// <summary>
        /// The label length (dots) that holds every shape when the label is sized automatically;
        /// 0 until it is computed.
        /// </summary>
        public double AutoSizeCalculatedLength
        {
            get { return m_autoSizeCalculatedLength; }
        }

        #endregion

        #region Styles

        /// <summary>The style every surface starts with when the theme gives none.</summary>
        public static Style GetDefaultStyle()
        {
            var style = new Style(typeof(LabelSurface));
            style.Setters.Add(new Setter(LabelSpacingProperty, Constants.DefaultLabelSpacing));
            style.Setters.Add(new Setter(BorderThicknessProperty, Constants.BorderThickness));
            style.Setters.Add(new Setter(ShowLabelNumberProperty, true));
            style.Setters.Add(new Setter(MarginProperty, new Thickness(Constants.LabelSurfacePadding)));
            // The style is shared by every surface, so it is sealed against changes.
            style.Seal();
            return style;
        }

        private static void OnShowLabelNumberChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var surface = (LabelSurface)d;
            var visibility = (bool)e.NewValue ? Visibility.Visible : Visibility.Collapsed;
            surface.NumberBackgroundEllipse.Visibility = visibility;
            surface.m_numberText.Visibility = visibility;
        }

        #endregion

        #region Selection

        internal void SelectLabelSurface()
        {
            // Selecting again is a no-op, so no redraw happens. Selecting the surface does not
            // select any of its labels.
            if (IsSelected)
            {
                return;
            }

            IsSelected = true;
            InvalidateVisual();
        }

        internal void DeselectLabelSurface()
        {
            if (!IsSelected)
            {
                return;
            }

            IsSelected = false;
            // Deselecting the surface also deselects its selected labels; selecting it does not do
            // the reverse.
            foreach (var label in m_labels)
            {
                if (label.IsSelected)
                {
                    label.DeselectLabel();
                }
            }

            InvalidateVisual();
        }

        /// <summary>The label of this surface that shows <paramref name="region"/> (the first label when none does).</summary>
        public Label GetLabelForRegion(Region region)
        {
            // When no label shows the region, the first label is returned.
            return m_labels.FirstOrDefault(l => l.Region == region) ?? m_labels.FirstOrDefault();
        }

        /// <summary>Shows the front, the back, both or neither label of a double-sided surface.</summary>
        public void UpdateLabelSurfaceViewType(LabelSurfaceViewType viewType)
        {
            for (int i = 0; i < m_labels.Count; i++)
            {
                // A single-label surface is shown whatever the view type. With two labels, Front
                // shows index 0, Back shows index 1, and any other type except Both hides both.
                bool visible = m_labels.Count == 1
                               || viewType == LabelSurfaceViewType.Both
                               || (viewType == LabelSurfaceViewType.Front && i == 0)
                               || (viewType == LabelSurfaceViewType.Back && i == 1);
                m_labels[i].Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
            }

            // The surface width is the sum of the visible labels, so it must be measured again.
            InvalidateMeasure();
        }

        public bool HasObjectOpenForEditing()
        {
            return m_labels.Any(l => l.GetShapes().Any(s => s.IsOpenForEditing));
        }

        public void SetPrintableVisual()
        {
            foreach (var label in m_labels)
            {
                label.UpdatePrintableVisual();
            }
        }

        #endregion

        #region Navigation between the labels of the surface

        private IEnumerable<Label> VisibleLabels
        {
            get { return m_labels.Where(l => l.Visibility == Visibility.Visible); }
        }

        public Label GetNextLabel(Label current)
        {
            var visible = VisibleLabels.ToList();
            int index = visible.IndexOf(current);
            // Returns null at the last visible label, and also when current is hidden or belongs
            // to another surface.
            return index >= 0 && index + 1 < visible.Count ? visible[index + 1] : null;
        }

        public Label GetPreviousLabel(Label current, bool includePreviousLabelSurface)
        {
            var visible = VisibleLabels.ToList();
            int index = visible.IndexOf(current);
            if (index > 0)
            {
                return visible[index - 1];
            }

            // Only the backward step can cross into the previous surface. The private navigation
            // helpers pass false, so they stay on this surface.
            if (includePreviousLabelSurface && EditorSurfaceProperties != null)
            {
                var previous = EditorSurfaceProperties.GetPreviousLabelSurface(this);
                if (previous != null)
                {
                    return previous.VisibleLabels.LastOrDefault();
                }
            }

            return null;
        }

        public bool CanMoveToNextElement(Label currentLabel)
        {
            return NextLabelWithShapes(currentLabel) != null;
        }

        public bool CanMoveToPreviousElement(Label currentLabel)
        {
            return PreviousLabelWithShapes(currentLabel) != null;
        }

        public bool MoveToNextElement(Label currentLabel)
        {
            return MoveTo(currentLabel, NextLabelWithShapes(currentLabel), ShapeDirection.First);
        }

        public bool MoveToPreviousElement(Label currentLabel)
        {
            return MoveTo(currentLabel, PreviousLabelWithShapes(currentLabel), ShapeDirection.Last);
        }

        public bool MoveToElementAbove(Label currentLabel)
        {
            return MoveTo(currentLabel, PreviousLabelWithShapes(currentLabel), ShapeDirection.Bottom);
        }

        public bool MoveToElementBelow(Label currentLabel)
        {
            return MoveTo(currentLabel, NextLabelWithShapes(currentLabel), ShapeDirection.Top);
        }

        public bool MoveToElementAtLeft(Label currentLabel)
        {
            return MoveTo(currentLabel, PreviousLabelWithShapes(currentLabel), ShapeDirection.Right);
        }

        public bool MoveToElementAtRight(Label currentLabel)
        {
            return MoveTo(currentLabel, NextLabelWithShapes(currentLabel), ShapeDirection.Left);
        }

        private Label NextLabelWithShapes(Label current)
        {
            // Visible labels without shapes are skipped. Null means no later label has shapes.
            for (var next = GetNextLabel(current); next != null; next = GetNextLabel(next))
            {
                if (next.GetShapes().Any())
                {
                    return next;
                }
            }

            return null;
        }

        private Label PreviousLabelWithShapes(Label current)
        {
            for (var previous = GetPreviousLabel(current, false); previous != null; previous = GetPreviousLabel(previous, false))
            {
                if (previous.GetShapes().Any())
                {
                    return previous;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns false and changes nothing when there is no target. Otherwise the current label
        /// is deselected before the target is selected, and direction picks the target's shape (for
        /// example, Top when moving down).
        /// </summary>
        private static bool MoveTo(Label current, Label target, ShapeDirection direction)
        {
            if (target == null)
            {
                return false;
            }

            if (current != null)
            {
                current.DeselectLabel();
            }

            target.SelectLabel();
            target.SelectTheShape(direction);
            return true;
        }

        #endregion

        #region Copies

        public int GetLabelCopies()
        {
            return m_labelCopies;
        }

        /// <summary>Sets the copies printed of this label (kept within 1..999) and shows them in the spinner.</summary>
        public void SetLabelCopies(int labelCopies)
        {
            // The value is clamped to the copies constants, so 0 becomes the minimum. The contents
            // are written and the surface marked dirty only when the value really changes.
            labelCopies = Math.Max(Constants.MinLabelCopies, Math.Min(Constants.MaxLabelCopies, labelCopies));
            if (labelCopies != m_labelCopies)
            {
                m_labelCopies = labelCopies;
                UpdateLabelSurfaceToUdf();
                if (EditorSurfaceProperties != null)
                {
                    EditorSurfaceProperties.SetDirtyBit();
                }
            }

            // The text is always rewritten, so a clamped or re-typed entry shows the value that
            // was kept.
            m_copiesBox.Text = m_labelCopies.ToString(CultureInfo.CurrentCulture);
        }

        public void OpenCopiesSpinControlForEditing()
        {
            // Does nothing while the spinner is hidden.
            if (!ShowLabelCopiesSpinControl)
            {
                return;
            }

            m_copiesBox.Focus();
            m_copiesBox.SelectAll();
        }

        /// <summary>Takes the value typed in the spinner (an unreadable value restores the current count).</summary>
        public void StopEditingLabelCopies()
        {
            int copies;
            // Parsing uses the current culture. Text that is not a number, or that overflows an
            // int, restores the current count instead.
            if (int.TryParse(m_copiesBox.Text, NumberStyles.Integer, CultureInfo.CurrentCulture, out copies))
            {
                SetLabelCopies(copies);
            }
            else
            {
                m_copiesBox.Text = m_labelCopies.ToString(CultureInfo.CurrentCulture);
            }
        }

        private void OnCopiesBoxKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                StopEditingLabelCopies();
                e.Handled = true;
            }
            else if (e.Key == Key.Escape)
            {
                // Escape throws away the typed text without changing the copies.
                m_copiesBox.Text = m_labelCopies.ToString(CultureInfo.CurrentCulture);
                e.Handled = true;
            }
        }

        /// <summary>Writes the surface's settings (the copies) to the label contents of each region.</summary>
        public void UpdateLabelSurfaceToUdf()
        {
            // A measuring surface (-1) has no label contents to write.
            if (LabelSurfaceNumber < 0)
            {
                return;
            }

            foreach (var label in m_labels)
            {
                LabelContent content = label.Region.LabelContents.Find(LabelSurfaceNumber);
                // A content is created only when the copies differ from the minimum, so default
                // copies add nothing. Existing contents are always updated, including back to the
                // minimum.
                if (content == null && m_labelCopies != Constants.MinLabelCopies)
                {
                    content = label.Region.LabelContents.CreateLabelContent(LabelSurfaceNumber);
                }

                if (content != null)
                {
                    content.LabelCopies = m_labelCopies;
                }
            }
        }

        private LabelContent FindLabelContent(int labelIndex)
        {
            // Returns null for an index past the labels and for a measuring surface.
            if (labelIndex >= m_labels.Count || LabelSurfaceNumber < 0)
            {
                return null;
            }

            return m_labels[labelIndex].Region.LabelContents.Find(LabelSurfaceNumber);
        }

        #endregion

        #region Auto size

        /// <summary>
        /// Works out the label length (dots) that holds every shape of the surface, never shorter
        /// than the editor's minimum label length, and tells the rulers when it changed.
        /// </summary>
        public void UpdateAutoSizeShapePositions()
        {
            // The length is the furthest right edge of any shape's rotated bounds, in dots. Shapes
            // with empty bounds are ignored.
            double length = 0;
            foreach (var label in m_labels)
            {
                foreach (var shape in label.GetShapes())
                {
                    Rect bounds = shape.RotatedBoundsInDots;
                    if (!bounds.IsEmpty)
                    {
                        length = Math.Max(length, bounds.Right);
                    }
                }
            }

            if (EditorSurfaceProperties != null)
            {
                // The minimum length is given in inches and converted to dots before comparing.
                length = Math.Max(length, EditorSurfaceProperties.MinLabelLength.InchesToDots());
            }

            SetAutoSizeCalculatedLength(length);
        }

        /// <summary>Forgets the computed length; the part's own length applies again.</summary>
        public void ResetAutoSizeShapePositions()
        {
            SetAutoSizeCalculatedLength(0);
        }

        private void SetAutoSizeCalculatedLength(double length)
        {
            // double.Epsilon is the smallest positive double, so this is in effect an
            // exact-equality test. An unchanged length causes no re-layout and no event.
            if (Math.Abs(length - m_autoSizeCalculatedLength) < double.Epsilon)
            {
                return;
            }

            m_autoSizeCalculatedLength = length;
            InvalidateMeasure();
            // The event is raised only after the new length is stored, so handlers read the new
            // value.
            RaiseEvent(new RoutedEventArgs(AutosizeLengthChangedEvent, this));
        }

        #endregion

        #region Layout

        /// <summary>
        /// The point (in this surface) where the first label starts: right of the label number and
        /// the copies spinner.
        /// </summary>
        public Point GetStartLocationForLabels()
        {
            double left = 0;
            if (ShowLabelNumber)
            {
                // The start moves right only when the number is shown. A spinner shown without the
                // number does not move the labels.
                left += NumberColumnWidth + Constants.LabelNumberSpacing;
            }

            return new Point(left + Constants.LabelSurfacePadding + EditorSurfaceLinerSpacing.Width,
                             Constants.LabelSurfacePadding + EditorSurfaceLinerSpacing.Height);
        }

        private double NumberColumnWidth
        {
            get
            {
                double width = 0;
                if (ShowLabelNumber)
                {
                    // DesiredSize is only valid after Measure, so MeasureOverride measures the
                    // ellipse and spinner before asking for the start point.
                    width = NumberBackgroundEllipse.DesiredSize.Width;
                }

                if (ShowLabelCopiesSpinControl)
                {
                    width = Math.Max(width, m_copiesBox.DesiredSize.Width);
                }

                return width;
            }
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            var infinite = new Size(double.PositiveInfinity, double.PositiveInfinity);
            m_numberText.Measure(infinite);
            // The diameter follows the larger side of the text, keeping the ellipse round. For
            // example, text 14 wide and 16 high with a spacing of 4 gives 20.
            double diameter = Math.Max(m_numberText.DesiredSize.Width, m_numberText.DesiredSize.Height) + Constants.LabelNumberSpacing;
            NumberBackgroundEllipse.Width = diameter;
            NumberBackgroundEllipse.Height = diameter;
            NumberBackgroundEllipse.Measure(infinite);
            m_copiesBox.Measure(infinite);
            RfidWatermarkImage.Measure(infinite);
            RfidTextWatermarkBorder.Measure(infinite);

            // This must come after the number and spinner are measured, because the start point
            // depends on their sizes.
            Point start = GetStartLocationForLabels();
            double width = 0;
            double height = 0;
            foreach (var label in VisibleLabels)
            {
                label.Measure(infinite);
                // Labels sit side by side, so their widths add up and the tallest label sets the
                // height.
                width += label.DesiredSize.Width;
                height = Math.Max(height, label.DesiredSize.Height);
            }

            double numberHeight = (ShowLabelNumber ? NumberBackgroundEllipse.DesiredSize.Height : 0)
                                  + (ShowLabelCopiesSpinControl ? m_copiesBox.DesiredSize.Height : 0);
            // start.X already holds the left padding and liner width; the right side adds the same
            // again. The height is the larger of the labels and the number column, plus the bottom
            // padding.
            return new Size(start.X + width + Constants.LabelSurfacePadding + EditorSurfaceLinerSpacing.Width,
                            Math.Max(start.Y + height + EditorSurfaceLinerSpacing.Height, numberHeight) + Constants.LabelSurfacePadding);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            double numberTop = Constants.LabelSurfacePadding;
            NumberBackgroundEllipse.Arrange(new Rect(new Point(0, numberTop), NumberBackgroundEllipse.DesiredSize));
            // The text is centred in the ellipse. For example, an ellipse of 20 and text 14 wide
            // puts the text at x = 3.
            m_numberText.Arrange(new Rect(
                (NumberBackgroundEllipse.DesiredSize.Width - m_numberText.DesiredSize.Width) / 2,
                numberTop + ((NumberBackgroundEllipse.DesiredSize.Height - m_numberText.DesiredSize.Height) / 2),
                m_numberText.DesiredSize.Width,
                m_numberText.DesiredSize.Height));
            // The spinner goes under the ellipse when the number is shown, and at the top
            // otherwise.
            double copiesTop = ShowLabelNumber ? numberTop + NumberBackgroundEllipse.DesiredSize.Height : numberTop;
            m_copiesBox.Arrange(new Rect(new Point(0, copiesTop), m_copiesBox.DesiredSize));

            Point start = GetStartLocationForLabels();
            double left = start.X;
            foreach (var label in m_labels)
            {
                if (label.Visibility != Visibility.Visible)
                {
                    // Hidden labels get a zero size at the current position, so they take no
                    // space.
                    label.Arrange(new Rect(left, start.Y, 0, 0));
                    continue;
                }

                label.Arrange(new Rect(new Point(left, start.Y), label.DesiredSize));
                left += label.DesiredSize.Width;
            }

            // The watermark sits in the top right corner of the first label.
            Label first = VisibleLabels.FirstOrDefault();
            // When no label is visible, the watermarks align to the right edge of the surface.
            double right = first != null ? start.X + first.DesiredSize.Width : finalSize.Width;
            RfidWatermarkImage.Arrange(new Rect(new Point(right - RfidWatermarkImage.DesiredSize.Width, start.Y), RfidWatermarkImage.DesiredSize));
            RfidTextWatermarkBorder.Arrange(new Rect(new Point(right - RfidTextWatermarkBorder.DesiredSize.Width, start.Y), RfidTextWatermarkBorder.DesiredSize));
            return finalSize;
        }

        /// <summary>Draws the outline of each visible label, in the selection brush while the surface is selected.</summary>
        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
            var editorSurface = EditorSurfaceProperties as EditorSurface;
            // The liner is painted only when liner spacing is set, and only for a full
            // EditorSurface. It fills the area right of the number column and lies under the
            // outlines.
            if (editorSurface != null && (EditorSurfaceLinerSpacing.Width > 0 || EditorSurfaceLinerSpacing.Height > 0))
            {
                double numberWidth = ShowLabelNumber ? NumberColumnWidth + Constants.LabelNumberSpacing : 0;
                dc.DrawRectangle(new SolidColorBrush(editorSurface.LinerColor), null,
                                 new Rect(numberWidth, 0, Math.Max(0, RenderSize.Width - numberWidth), RenderSize.Height));
            }

            // A thickness of 0 or less draws no outlines and no shadow; the liner is still drawn.
            if (BorderThickness <= 0)
            {
                return;
            }

            bool showSelected = IsSelected && ShowSelectionRectangle;
            // A selected outline is twice as thick. For example, a thickness of 1 becomes 2.
            var pen = new Pen(showSelected ? SelectedBrush : BorderBrush, showSelected ? BorderThickness * 2 : BorderThickness);
            foreach (var label in VisibleLabels)
            {
                // The offset is the position that ArrangeOverride gave the label.
                Vector offset = VisualTreeHelper.GetOffset(label);
                var bounds = new Rect(new Point(offset.X, offset.Y), label.RenderSize);
                if (ShowShadow)
                {
                    var shadow = new SolidColorBrush(Colors.Gray) { Opacity = Constants.LabelShadowBrushOpacity };
                    // The shadow is two strips along the right and bottom edges, each shifted by
                    // ShadowThickness.
                    dc.DrawRectangle(shadow, null, new Rect(bounds.Right, bounds.Top + Constants.ShadowThickness, Constants.ShadowThickness, bounds.Height));
                    dc.DrawRectangle(shadow, null, new Rect(bounds.Left + Constants.ShadowThickness, bounds.Bottom, bounds.Width, Constants.ShadowThickness));
                }

                dc.DrawRectangle(null, pen, bounds);
            }
        }

        #endregion

        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new LabelSurfaceAutomationPeer(this);
        }

        /// <summary>Detaches the labels' shapes so that a surface that is thrown away holds no events.</summary>
        public void Dispose()
        {
            // A second call does nothing. Only the first call detaches the shapes.
            if (m_disposed)
            {
                return;
            }

            m_disposed = true;
            foreach (var label in m_labels)
            {
                label.NotifyAllShapesRemovingFromLabel();
            }

            // Removes the children from the panel. m_labels still holds the labels afterwards.
            Children.Clear();
        }
    }
}
