/*
 * Presents a zone container entity as one editable block of stacked text lines. Each
 * RichTextEntity line in the zone gets a child rich text shape, and this container draws those
 * lines, dashed separators and hatched empty bands, and moves editing between them. Enter,
 * Backspace and the arrow keys find their target line through FindNextLineToOpen or
 * FindPreviousLineToOpen, which stay in this shape when they can and otherwise use routed events
 * to ask for a sibling shape or a shape on the next or previous label. Child shapes are looked up
 * by line number, so ResetAllShapesInStackedText must run after any change to the zone's entities
 * to bring the shapes back in step. In wiremark mode, lines after the last original text line are
 * generated copies that navigation skips and that open as their original line; adding or removing
 * a line pushes an undo item and, with duplicate ends, repeats the change in the paired zone.
 */
using PrintEngine.Common.Framework.Extensions;
using PrintEngine.Common.Framework.Renderers;
using PrintEngine.LabelProperties;
using PrintEngine.UDF;
using PrintEngine.UDF.Extensions;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Input;
using System.Windows.Media;

namespace PrintEngine.LabelEditor
{
    /// <summary>
    /// Container shape whose LabelEntity is a ZoneContainerEntity; most geometry, rotation and
    /// line-count members below read straight through GetZoneContainer and rely on that cast
    /// succeeding.
    /// </summary>
    public class StackedTextShape : ShapeContainerBase, IStackedTextShape
    {
        public static readonly Guid GroupTypeGuid = new Guid("B120EE7A-3CEC-47B7-922E-52B5E7366534");
        /// <summary>
        /// Color of the separator pens and hatch, DarkGray by default; a change rebuilds every pen
        /// and brush through OnDashedLineColorChanged.
        /// </summary>
        public static readonly DependencyProperty DashedLineColorProperty = DependencyProperty.Register(nameof(DashedLineColor), typeof(Color), typeof(StackedTextShape), new PropertyMetadata(Colors.DarkGray, OnDashedLineColorChanged));
        /// <summary>
        /// The zone item this shape sits in; setting it copies the zone's bounds and id onto the
        /// container entity in OnParentZoneChanged, and clearing it resets them.
        /// </summary>
        public static readonly DependencyProperty ParentZoneProperty = DependencyProperty.Register(nameof(ParentZone), typeof(ZoneItem), typeof(StackedTextShape), new PropertyMetadata(null, OnParentZoneChanged));
        private Region m_region;

        static StackedTextShape()
        {
            // Re-registers the inherited ZoneId property for this type with a callback, so any
            // change of zone id re-centres the rotation transform through OnGroupChanged.
            ZoneIdProperty.OverrideMetadata(typeof(StackedTextShape), new PropertyMetadata(OnGroupChanged));
        }

        public Color DashedLineColor
        {
            get { return (Color)GetValue(DashedLineColorProperty); }
            set { SetValue(DashedLineColorProperty, value); }
        }
        public int CurrentHoveredOverLine { get; set; }
        public ZoneItem ParentZone
        {
            get { return (ZoneItem)GetValue(ParentZoneProperty); }
            set { SetValue(ParentZoneProperty, value); }
        }
        private System.Windows.Media.Brush Brush { get; set; }
        private System.Windows.Media.Pen SolidPen { get; set; }
        private System.Windows.Media.Pen DashedPen { get; set; }
        private ForwardHatchPattern ForwardHatchPattern { get; set; }
        private VisualBrush ForwardHatchVisualBrush { get; set; }
        /// <summary>
        /// Stays true until OpenForEditing finds a line shape to open; NeedsToOpenDefaultLine
        /// combines it with HasAnyContent to decide whether a first click opens the default line.
        /// </summary>
        internal bool IsFirstMouseClick { get; set; }
        public override Rect BoundsInInches => GetZoneContainer().GetBounds();
        /// <summary>
        /// Reads and writes the zone container entity's rotation, so Rotate below changes the
        /// entity rather than a field of this shape.
        /// </summary>
        public override double Rotation
        {
            get { return GetZoneContainer().Rotation; }
            set { GetZoneContainer().Rotation = value; }
        }
        public VerticalAlignment VerticalAlignment => GetZoneContainer().VerticalAlignment;
        /// <summary>
        /// One past the zone's last original text line, so in wiremark mode navigation may open
        /// exactly one line beyond the original text; a last original line of 2 gives 3.
        /// </summary>
        public int LastWiremarkLineNumber => GetZoneContainer().LineNumberOfLastOriginalText + 1;
        public int LastUsedLineNumber => GetZoneContainer().GetLastUsedLineNumber();
        /// <summary>
        /// Highest valid line index: a zone with four entities gives 3, an empty zone gives -1.
        /// </summary>
        public int MaxLineNumber => GetZoneContainer().LabelEntities.Count - 1;
        public bool IsWiremarkMode => GetZoneContainer().IsWiremarked;

        /// <summary>
        /// Yields lazily, so each Count() or First() call in the key handlers walks Shapes again;
        /// children that aren't rich text shapes are skipped.
        /// </summary>
        public IEnumerable<int> SelectedLineNumbers
        {
            get
            {
                foreach (IShape shape in Shapes)
                {
                    if (shape is IRichTextShape richTextShape && richTextShape.IsSelected)
                    {
                        yield return richTextShape.UdfRichText.LineNumber;
                    }
                }
            }
        }
        /// <summary>
        /// Line number of the first child open for editing, or -1 when none is, which every key
        /// handler reads as nothing being open.
        /// </summary>
        public int CurrentLineOpenForEditing
        {
            get
            {
                foreach (IShape shape in Shapes)
                {
                    if (shape is IRichTextShape richTextShape && richTextShape.IsOpenForEditing)
                    {
                        return richTextShape.UdfRichText.LineNumber;
                    }
                }
                return -1;
            }
        }
        /// <summary>
        /// True as soon as any one child shape is open for editing.
        /// </summary>
        public override bool IsOpenForEditing
        {
            get
            {
                foreach (IShape shape in Shapes)
                {
                    if (shape.IsOpenForEditing)
                    {
                        return true;
                    }
                }
                return false;
            }
        }
        public override Region Region
        {
            get { return m_region; }
            set { m_region = value; }
        }
        /// <summary>
        /// Must be set before any key navigation or line opening, since those call
        /// SuppressSelectionChanged on it without a null check.
        /// </summary>
        public SelectionChangedController SelectionChangedController { get; internal set; }
        #region Constructors
        /// <summary>
        /// Starts with the stacked text edit tool as mouse tool, allows opening for edit but not
        /// user rotation, and rotates the rendering about the centre of the entity's rotated bounds
        /// converted to dots.
        /// </summary>
        public StackedTextShape(EntityBase labelEntity, int labelNumber) : base(labelEntity, labelNumber)
        {
            MouseDownTool = StackedTextEditTool.ToolGuid;
            CanOpenForEditing = true;
            CanRotate = false;
            IsFirstMouseClick = true;
            var rotatedBoundsInDots = labelEntity.GetRotatedBounds().InchesToDots();
            RenderTransform = new RotateTransform(labelEntity.Rotation, rotatedBoundsInDots.GetCenter().X, rotatedBoundsInDots.GetCenter().Y);
        }
        #endregion

        #region IShape Implementation
        /// <summary>
        /// Lets the base draw first, then adds the zone frame and the lines through DrawInternal.
        /// </summary>
        public override void Draw(SyranexDrawingContext drawingContext)
        {
            base.Draw(drawingContext);
            DrawInternal(drawingContext);
        }
        #endregion

        #region Base Class Overrides
        /// <summary>
        /// WPF render pass; wraps the WPF context in the editor's drawing context and disposes it
        /// afterwards, and draws only DrawInternal output, without base.Draw.
        /// </summary>
        protected sealed override void OnRender(DrawingContext wpfDrawingContext)
        {
            using (var drawingContext = SyranexDrawingContext.Create(wpfDrawingContext))
            {
                DrawInternal(drawingContext);
            }
        }
        /// <summary>
        /// Does nothing when no child is open. Otherwise the base closes first, then each open
        /// child is closed with the same commit flag; the loop runs over a copy of Shapes taken by
        /// ToList.
        /// </summary>
        public override void CloseEditing(bool commitChanges)
        {
            if (!IsOpenForEditing)
                return;

            base.CloseEditing(commitChanges);

            foreach (var shape in Shapes.ToList())
            {
                if (shape.IsOpenForEditing)
                    shape.CloseEditing(commitChanges);
            }
        }

        /// <summary>
        /// Passes the property change on to every child so the line shapes refresh together with
        /// the container.
        /// </summary>
        public override void OnLabelEntityPropertyChanged()
        {
            base.OnLabelEntityPropertyChanged();

            foreach (IShape shape in Shapes)
            {
                shape.OnLabelEntityPropertyChanged();
            }
        }

        /// <summary>
        /// Cancels the container's own changes, then those of each child still open; unlike
        /// CloseEditing it has no early return.
        /// </summary>
        public override void CancelEditingChanges()
        {
            base.CancelEditingChanges();
            foreach (var shape in Shapes.ToList())
            {
                if (shape.IsOpenForEditing)
                    shape.CancelEditingChanges();
            }
        }

        /// <summary>
        /// Empty override, so none of the base handle creation runs for this shape.
        /// </summary>
        protected override void CreateHandles(Color handleColor, Color secondaryHandleColor)
        {
        }

        /// <summary>
        /// Single-argument entry point; data-bound lines may open here (doNotOpenDataBoundText is
        /// false) and the template flag is left for the inner call to work out.
        /// </summary>
        public override bool OpenForEditing(Point openPosition)
        {
            return OpenForEditing(openPosition, false);
        }

        public bool OpenForEditing(Point openPosition, bool doNotOpenDataBoundText, bool? isEditingTemplate = null)
        {
            if (IsOpenForEditing)
                CloseEditing();

            int lineToOpenForEdit = GetLineNumberByLocation(openPosition);
            var shapeToOpen = OpenLineForEditing(lineToOpenForEdit, openPosition, doNotOpenDataBoundText, isEditingTemplate);
            if (shapeToOpen != null)
            {
                IsFirstMouseClick = false;
            }
            return IsOpenForEditing;
        }

        /// <summary>
        /// Only Return, Back and the four arrow keys are handled; any other key leaves e untouched
        /// for the caller.
        /// </summary>
        public override void HandleKeyPress(KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Return:
                    OnEnterKeyPressed(e);
                    break;
                case Key.Back:
                    OnBackKeyPressed(e);
                    break;
                case Key.Up:
                    OnUpKeyPressed(e);
                    break;
                case Key.Down:
                    OnDownKeyPressed(e);
                    break;
                case Key.Left:
                    OnLeftKeyPressed(e);
                    break;
                case Key.Right:
                    OnRightKeyPressed(e);
                    break;
            }
        }

        /// <summary>
        /// Returns the first child whose entity bounds in dots contain the point, so the earliest
        /// line in Shapes wins on overlap; only a miss on every child falls back to the base hit
        /// test.
        /// </summary>
        public override IShape HitTestInShape(Point hitPoint)
        {
            IShape theShape = null;
            foreach (IShape shape in Shapes)
            {
                if (shape.LabelEntity.GetBoundsInDots().Contains(hitPoint))
                {
                    theShape = shape;
                    break;
                }
            }
            if (theShape == null)
                theShape = base.HitTestInShape(hitPoint);

            return theShape;
        }

        /// <summary>
        /// A negative step is turned into its positive equivalent before adding: -90 % 360 is -90,
        /// plus 360 gives 270, so from rotation 0 the result is 270; -450 also gives 270. The sum
        /// is then wrapped with % 360, so 300 plus 90 becomes 30.
        /// </summary>
        public override void Rotate(double degrees)
        {
            if (degrees < 0)
            {
                degrees %= 360;
                degrees = 360 + degrees;
            }
            double newRotation = (Rotation + degrees) % 360.0;
            Rotation = newRotation;
        }

        /// <summary>
        /// Child lines are locked in place: they can't move or rotate on their own and take the
        /// container's mouse tool, so mouse presses on them use the stacked text tool.
        /// </summary>
        public override void AddShape(IShape shape)
        {
            base.AddShape(shape);
            shape.CanMove = false;
            shape.CanRotate = false;
            shape.MouseDownTool = MouseDownTool;
        }

        /// <summary>
        /// A selected child asks its parent group for deselection before it is removed, so a
        /// removed line does not stay in the selection.
        /// </summary>
        public override void RemoveShape(IShape shape)
        {
            if (shape != null && shape.IsSelected && shape.ParentGroup != null)
            {
                shape.ParentGroup.RaiseDeselectionRequest(shape);
            }
            base.RemoveShape(shape);
        }
        #endregion

        /// <summary>
        /// Ignores which child changed; the zone container lays out all its text items again.
        /// </summary>
        public override void ArrangeShape(IShape theShape)
        {
            GetZoneContainer().ArrangeTextItems();
        }

        /// <summary>
        /// Picks the child nearest the point by distance to its rectangle edge. On an equal edge
        /// distance, a shape replaces the current pick only if its centre distance is below the
        /// smallest centre distance recorded on an earlier tie. Returns null for an empty container
        /// or when the nearest child isn't a RichTextShape.
        /// </summary>
        internal RichTextShape GetClosestRichTextShapeFromPoint(Point hitPoint)
        {
            RichTextShape closestShape = null;
            double shortestDistance = double.MaxValue;
            double shortestDistanceToCenter = double.MaxValue;
            foreach (IShape shape in Shapes)
            {
                double distanceToCenter = double.MaxValue;
                // Bounds are converted from inches to dots, the units the other hit tests in this
                // class compare points against.
                double distance = PointerTool.CalculateShortestPointToRectDistance(hitPoint, shape.LabelEntity.GetBounds().InchesToDots(), out distanceToCenter);
                if (distance < shortestDistance)
                {
                    shortestDistance = distance;
                    closestShape = shape as RichTextShape;
                }
                else if (distance == shortestDistance && distanceToCenter < shortestDistanceToCenter)
                {
                    closestShape = shape as RichTextShape;
                    shortestDistanceToCenter = distanceToCenter;
                }
            }
            return closestShape;
        }

        /// <summary>
        /// Always builds the line through the free-form rich text shape type, whatever the entity's
        /// own ShapeTypeId, and hands it the container's mouse tool before AddShape locks it.
        /// </summary>
        public RichTextShape AddShapeToStackedText(EntityBase entity)
        {
            var shape = (RichTextShape)ShapeFactory.GetShape(FreeFormRichTextTool.ToolGuid, entity, OwnerLabelNumber);
            shape.MouseDownTool = MouseDownTool;
            AddShape(shape);
            return shape;
        }

        /// <summary>
        /// Brings the child shapes back in step with the zone's entities, matching by line number;
        /// it has to run after any add, remove or renumber of lines because navigation and
        /// GetTextShape look shapes up by number. First each RichTextEntity is given to the shape
        /// with its number or gets a new shape; then shapes whose number no longer exists are
        /// removed and the rest redrawn.
        /// </summary>
        public void ResetAllShapesInStackedText(ZoneContainerEntity zoneContainer)
        {
            // Add/Change lines that are in the zone container
            foreach (RichTextEntity richTextEntity in zoneContainer.LabelEntities.OfType<RichTextEntity>())
            {
                RichTextShape match = Shapes.FirstOrDefault(x => ((RichTextEntity)x.LabelEntity).LineNumber == richTextEntity.LineNumber) as RichTextShape;
                if (match != null)
                {
                    match.LabelEntity = richTextEntity;
                }
                else
                {
                    // A new shape's label number comes from the first entry of the entity's
                    // Contents, so that collection must not be empty here.
                    var shape = ShapeFactory.GetShape(richTextEntity.ShapeTypeId, richTextEntity, richTextEntity.Contents.First().LabelNumber);
                    AddShape(shape);
                }
            }

            // Remove any shapes that no longer exist
            List<IShape> shapesToRemove = new List<IShape>();
            // Removals are collected and done after this loop so Shapes isn't changed while it is
            // being enumerated. This pass casts every zone entity and every child's entity to
            // RichTextEntity.
            foreach (IShape shape in Shapes)
            {
                // Remove shapes that don't exist in the zone container
                if (!zoneContainer.LabelEntities.Any(x => ((RichTextEntity)x).LineNumber == ((RichTextEntity)shape.LabelEntity).LineNumber))
                {
                    shapesToRemove.Add(shape);
                }
                else
                {
                    shape.Draw();
                }
            }
            foreach (IShape shape in shapesToRemove)
            {
                // Removal goes through base.RemoveShape, not this class's override, so no
                // deselection request is raised; the visual is also taken off the current label.
                ToolBase.CurrentLabel.RemoveVisualFromLabel((ShapeBase)shape);
                base.RemoveShape(shape);
            }
        }

        /// <summary>
        /// Matches by reference to the entity, not by line number; null when no child holds that
        /// exact entity.
        /// </summary>
        public RichTextShape GetTextShapeForEntity(EntityBase textEntity)
        {
            foreach (RichTextShape shape in Shapes.OfType<RichTextShape>())
            {
                if (shape.UdfRichText == textEntity)
                    return shape;
            }
            return null;
        }

        /// <summary>
        /// Measures "Wg", which has a capital and a descender, in the default font to get one
        /// line's height, then adds the default line spacing. The size is in points and converted
        /// at 96 pixels to 72 points: the fallback 12 pt gives 12 × 96 / 72 = 16 px. Missing bold
        /// or italic settings count as normal.
        /// </summary>
        public static double GetDefaultLineHeight(DefaultProperties defaultProperties)
        {
            FontProperties defaultFontProperties = defaultProperties.FontProperties;
            RichTextProperties defaultRichTextProperties = defaultProperties.RichTextProperties;

            double fontSizeInPixels = (defaultFontProperties.FontSize ?? 12) * 96.0 / 72.0;
            FormattedText testText = new FormattedText("Wg", CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface(new FontFamily(defaultFontProperties.FontFamily), defaultFontProperties.Italic == true ? FontStyles.Italic : FontStyles.Normal, defaultFontProperties.Bold == true ? FontWeights.Bold : FontWeights.Normal, FontStretches.Normal), fontSizeInPixels, Brushes.Black);
            double lineSpacing = defaultRichTextProperties.LineSpacing ?? 0;
            return testText.Height + lineSpacing;
        }

        /// <summary>
        /// Linear search by line number; null when no child has that number, which the navigation
        /// code reads as the line not existing.
        /// </summary>
        public RichTextShape GetTextShape(int lineNumber)
        {
            foreach (RichTextShape shape in Shapes.OfType<RichTextShape>())
            {
                if (shape.UdfRichText.LineNumber == lineNumber)
                    return shape;
            }
            return null;
        }

        /// <summary>
        /// Uses an as cast, so it returns null when LabelEntity is another entity type; most
        /// members of this class dereference the result directly.
        /// </summary>
        public ZoneContainerEntity GetZoneContainer()
        {
            return LabelEntity as ZoneContainerEntity;
        }

        /// <summary>
        /// Acts only in wiremark mode. If the changed line is blank, isn't a generated wiremark
        /// line, and the zone's last original line is above 0, editing is closed first. Wiremarking
        /// is then stopped and restarted so the generated lines are rebuilt from the current text,
        /// and the child shapes are re-synced to the new entity set.
        /// </summary>
        public void UpdateWireMarkText(RichTextShape changedShape)
        {
            if (!IsWiremarkMode)
                return;

            ZoneContainerEntity zoneContainerEntity = GetZoneContainer();
            RichTextEntity currentShapeEntity = changedShape.LabelEntity as RichTextEntity;

            if (String.IsNullOrWhiteSpace(currentShapeEntity.Value.Text) && !currentShapeEntity.IsWiremarkGenerated() && zoneContainerEntity.LineNumberOfLastOriginalText > 0)
            {
                CloseEditing();
            }

            zoneContainerEntity.StopWireMark(true);
            zoneContainerEntity.StartWireMark();
            ResetAllShapesInStackedText(zoneContainerEntity);
        }

        public void UpdateWireMarkText()
        {
            if (!IsWiremarkMode)
                return;

            ZoneContainerEntity zoneContainerEntity = GetZoneContainer();

            foreach (RichTextShape currentShape in Shapes.OfType<RichTextShape>())
            {
                // Only original-text lines are processed; an open edit box first reloads its
                // document from the entity's value before the lines are regenerated.
                if (currentShape.UdfRichText.LineNumber <= zoneContainerEntity.LineNumberOfLastOriginalText)
                {
                    if (currentShape.IsOpenForEditing)
                        currentShape.RichTextEditBox.Document = currentShape.UdfRichText.Value.ToFlowDocument();
                    UpdateWireMarkText(currentShape);
                }
            }
        }

        public void AutoSizeTextToFitPrintZone()
        {
        }

        public bool IncreaseLengthAndAddLine()
        {
            return true;
        }

        /// <summary>
        /// Uses the sub-label height in landscape and the width otherwise, then rounds up to four
        /// decimals: 2.00001 becomes 20000.1, its ceiling 20001, result 2.0001.
        /// </summary>
        public double GetDefaultLabelLength()
        {
            return (int)Math.Ceiling(((Region.PageProperties.PageOrientation == PageOrientation.Landscape ? Region.PageProperties.SubLabelHeight : Region.PageProperties.SubLabelWidth)) * 10000) / 10000.0;
        }

        /// <summary>
        /// A single line is always the default. Otherwise only a zone whose line count varies
        /// chooses by alignment: Bottom takes the last line and Center the middle, the upper middle
        /// for an even count (4 lines give 4 / 2 = 2, minus 1 = 1; 5 lines give 2). Top alignment
        /// and any fixed line count fall through to index 0. Shapes is indexed by position.
        /// </summary>
        public RichTextShape GetDefaultLineToOpen()
        {
            if (Shapes.Count == 1)
                return Shapes[0] as RichTextShape;

            int middle = 0;
            var zoneContainerEntity = LabelEntity as ZoneContainerEntity;
            if (zoneContainerEntity.FixedLineCount == ZoneContainerEntity.LINECOUNT_VARIES)
            {
                if (zoneContainerEntity.VerticalAlignment == VerticalAlignment.Bottom)
                    middle = Shapes.Count - 1;
                else if (zoneContainerEntity.VerticalAlignment == VerticalAlignment.Center)
                {
                    middle = Shapes.Count / 2;
                    if ((Shapes.Count % 2) == 0)
                        middle--;
                }
            }
            return Shapes.ElementAt(middle) as RichTextShape;
        }

        /// <summary>
        /// The stored override is divided by 10000, so 25000 gives 2.5; a missing override stays
        /// null through the division and the default length is used instead. A label content for
        /// the current label is created through CreateLabelContent to read the value.
        /// </summary>
        public double GetLabelLengthOrDefault()
        {
            double? newLabelLength = Region.LabelContents.CreateLabelContent(ToolBase.CurrentLabel.LabelNumber).OverrideLabelLength / 10000.0;
            if (!newLabelLength.HasValue)
                return GetDefaultLabelLength();

            return newLabelLength.Value;
        }

        public bool SizeLengthToFitContent()
        {
            return true;
        }

        public bool SizeLengthToFitTextShape(RichTextShape shape, System.Windows.Size newTextSize)
        {
            return true;
        }

        public double GetMaxHeightNeeded()
        {
            return this.GetZoneContainer().GetMaxHeight();
        }

        /// <summary>
        /// Converts the length from dots to inches before handing it to UpdateLength.
        /// </summary>
        public bool UpdateLengthInPixels(double length, bool pushUndoItem)
        {
            return UpdateLength(length.DotsToInches(), pushUndoItem);
        }

        public bool UpdateLength(double newLength, bool pushUndoItem)
        {
            return true;
        }

        /// <summary>
        /// Rebuilds the rotation about the centre of the zone container's bounds in dots and forces
        /// a redraw; runs whenever the parent zone or the zone id changes.
        /// </summary>
        public void UpdateRenderTransform()
        {
            Point center = GetZoneContainer().GetBoundsInDots().GetCenter();
            RenderTransform = new RotateTransform(Rotation, center.X, center.Y);
            InvalidateVisual();
        }
        #region Helper Methods
        /// <summary>
        /// Collects the stacked text shapes on every label of the label surface for this owner
        /// label number that share this shape's ZoneId; empty when there is no editor surface.
        /// </summary>
        private IEnumerable<StackedTextShape> GetSiblingShapes()
        {
            var labelSurface = this.GetEditorSurface();
            if (labelSurface != null)
            {
                return labelSurface.GetLabelSurfaceFromLabelNumber(this.OwnerLabelNumber).Labels.SelectMany(x => x.GetShapes().OfType<StackedTextShape>()).Where(x => x.ZoneId == this.ZoneId);
            }
            return Enumerable.Empty<StackedTextShape>();
        }

        /// <summary>
        /// Accepts sizes above zero up to and including the editor surface's maximum.
        /// </summary>
        private bool IsLabelSizeWithinBounds(double newSize)
        {
            return newSize > 0 && newSize <= EditorSurface.MaxLableLength;
        }

        public IEnumerable<EntityBase> GetLabelObjectsWithoutWiremarkDuplicates()
        {
            if (!this.IsWiremarkMode)
            {
                throw new InvalidOperationException("The StackedTextShape is not in Wiremark mode");
            }
            List<EntityBase> labelObjects = new List<EntityBase>();

            int lastLineNumber = ((ZoneContainerEntity)this.LabelEntity).LineNumberOfLastOriginalText;
            for (int i = 0; i <= lastLineNumber; ++i)
            {
                var textShape = GetTextShape(i);
                if (textShape != null)
                {
                    labelObjects.AddRange(textShape.GetLabelObjects());
                }
            }
            return labelObjects;
        }

        /// <summary>
        /// Same range and rules as GetLabelObjectsWithoutWiremarkDuplicates, but returns the line
        /// shapes themselves.
        /// </summary>
        public IEnumerable<IShape> GetTextShapesWithoutWiremarkDuplicates()
        {
            if (!this.IsWiremarkMode)
            {
                throw new InvalidOperationException("The StackedTextShape is not in Wiremark mode");
            }
            List<IShape> theShapes = new List<IShape>();
            int lastLineNumber = ((ZoneContainerEntity)this.LabelEntity).LineNumberOfLastOriginalText;
            for (int i = 0; i <= lastLineNumber; ++i)
            {
                var textShape = GetTextShape(i);
                if (textShape != null)
                {
                    theShapes.Add(textShape);
                }
            }
            return theShapes;
        }

        /// <summary>
        /// Opens a line for editing.  If the shapes have no content and the zone is not in wiremark mode
        /// the search starts at the default line (depending on the vertical alignment), otherwise at the first line.
        /// </summary>
        public void OpenDefaultLineForEdit(bool? isEditingTemplate = null)
        {
            StackedTextShape shapeToOpen;
            int lineToOpen;
            bool movedToNewLabel;
            bool movedToNetLabelSurface;
            int lineToOpenForEdit = 0;

            if (!this.HasAnyContent() && !this.IsWiremarkMode)
            {
                lineToOpenForEdit = GetDefaultLineToOpen().LabelEntity.As<RichTextEntity>().LineNumber;
            }

            // The search may land on a sibling shape or the next label; OpenTheLine then opens
            // what it found, or does nothing when shapeToOpen is null.
            FindNextLineToOpen(this, lineToOpenForEdit, out shapeToOpen, out lineToOpen, out movedToNewLabel, out movedToNetLabelSurface);
            OpenTheLine(shapeToOpen, lineToOpen, movedToNewLabel, isEditingTemplate);
        }

        public void OpenFirstLineForEdit(bool? isEditingTemplate = null)
        {
            StackedTextShape shapeToOpen;
            int lineToOpen;
            bool movedToNewLabel;
            bool movedToNetLabelSurface;
            FindNextLineToOpen(this, 0, out shapeToOpen, out lineToOpen, out movedToNewLabel, out movedToNetLabelSurface);
            OpenTheLine(shapeToOpen, 0, movedToNewLabel, isEditingTemplate);
        }

        /// <summary>
        /// Announces a move to another label with NavigateToShapeEvent before opening. Lines open
        /// at the zone origin with data-bound text kept closed; in wiremark mode the template flag
        /// is not passed, so the inner call works it out from the current editor surface.
        /// </summary>
        private void OpenTheLine(StackedTextShape theStackedText, int lineToOpen, bool movedToNewLabel, bool? isEditingTemplate = null)
        {
            if (theStackedText != null)
            {
                if (movedToNewLabel)
                    theStackedText.RaiseEvent(new RoutedEventArgs(NavigateToShapeEvent, this));
                ZoneContainerEntity zoneContainerEntity = theStackedText.GetZoneContainer();
                if (theStackedText.IsWiremarkMode)
                {
                    theStackedText.OpenLineForEditing(lineToOpen, new Point(0, 0), true);
                }
                else
                {
                    theStackedText.OpenLineForEditing(lineToOpen, new Point(0, 0), true, isEditingTemplate);
                }
            }
        }

        public int GetLineNumberByLocation(Point location)
        {
            int lineNumber = 0;
            foreach (IShape shape in Shapes)
            {
                if (shape.LabelEntity.GetBoundsInDots().Contains(location))
                {
                    RichTextEntity richTextEntity = shape.LabelEntity as RichTextEntity;
                    if (richTextEntity == null)
                        break;
                    lineNumber = richTextEntity.LineNumber;
                    break;
                }
            }
            return lineNumber;
        }

        /// <summary>
        /// Pens, brushes and the hatch pattern are rebuilt only when missing or when the zone's
        /// rotated size differs from the hatch size, so repeated renders reuse them. Everything is
        /// drawn inside a clip to the zone rectangle, and the PushClip must stay paired with the
        /// Pop at the end.
        /// </summary>
        private void DrawInternal(SyranexDrawingContext drawingContext)
        {
            var rect = GetZoneContainer().RotatedBoundsInDots();

            if (Brush == null || ForwardHatchPattern.Width != rect.Width || ForwardHatchPattern.Height != rect.Height)
            {
                Brush = new SolidColorBrush(DashedLineColor);
                SolidPen = new Pen(Brush, 1);
                DashedPen = new Pen(Brush, 1) { DashStyle = DashStyles.Dash };
                ForwardHatchPattern = new ForwardHatchPattern() { Pen = SolidPen, Width = rect.Width, Height = rect.Height };
                ForwardHatchVisualBrush = new VisualBrush(ForwardHatchPattern) { Stretch = Stretch.None };
            }
            drawingContext.PushClip(new RectangleGeometry(rect));
            drawingContext.DrawRectangle(Brushes.Transparent, null, rect); // This rectangle is drawn specifically to ensure that the click point for mouse events on the zone is inside the zone rectangle.

            // Open lines re-place their edit boxes on each draw so the box follows the rendered
            // line.
            foreach (IRichTextShape richText in Shapes.OfType<IRichTextShape>().ToList())
            {
                if (richText.IsOpenForEditing)
                    richText.InvalidateRichTextEditBoxPosition();
            }

            OnRenderLines(drawingContext);
            drawingContext.Pop();
        }

        /// <summary>
        /// Enter moves editing to the next line, starting from the open line or else the first
        /// selected one; with neither, the key is marked handled and nothing happens.
        /// Selection-changed notifications are suppressed while the current line is deselected and
        /// the next opened, and the search may add a line when the editor surface allows Enter to
        /// add lines.
        /// </summary>
        private void OnEnterKeyPressed(KeyEventArgs e)
        {
            int lineOpenedForEdit = CurrentLineOpenForEditing;
            if (lineOpenedForEdit < 0)
            {
                if (SelectedLineNumbers.Count() > 0)
                {
                    lineOpenedForEdit = SelectedLineNumbers.First();
                }
            }

            if (lineOpenedForEdit < 0)
            {
                e.Handled = true;
                return;
            }

            using (SelectionChangedController.SuppressSelectionChanged())
            {
                RichTextShape currentOpenRichTextShape = GetTextShape(lineOpenedForEdit);
                currentOpenRichTextShape.ParentGroup.RaiseDeselectionRequest(currentOpenRichTextShape);
                StackedTextShape shapeToOpen;
                int lineToOpen;
                bool movedToNewLabel;
                bool movedToNewLabelSurface;

                var editorSurface = this.GetEditorSurface();
                bool allowEnterToAddLine = editorSurface != null ? editorSurface.AllowEnterToAddLine : false;
                FindNextLineToOpen(this, lineOpenedForEdit + 1, out shapeToOpen, out lineToOpen, out movedToNewLabel, out movedToNewLabelSurface, allowEnterToAddLine);

                // When the search left this label and the surface can auto-update the repeat
                // length, editing stays in this shape on the following line instead of moving to
                // the next label.
                if (movedToNewLabel && editorSurface != null && editorSurface.CanAutoUpdateRepeatLength() && IncreaseLengthAndAddLine())
                {
                    lineToOpen = lineOpenedForEdit + 1;
                    movedToNewLabel = false;
                    movedToNewLabelSurface = false;
                    shapeToOpen = this;
                }

                if (shapeToOpen != null)
                {
                    // Raised when the target is on another label or is a different shape, so the
                    // surface can navigate to it.
                    if (movedToNewLabel || shapeToOpen != this)
                        shapeToOpen.RaiseEvent(new RoutedEventArgs(NavigateToShapeEvent, this));

                    ZoneContainerEntity zoneContainerEntity = shapeToOpen.GetZoneContainer();
                    // Within a wiremarked zone on the same label, Enter appends a fresh line
                    // rather than opening the found one; the shapes are re-synced so the new
                    // entity has a shape before it is opened.
                    if (zoneContainerEntity.IsWiremarked && !movedToNewLabel)
                    {
                        RichTextEntity theNewLine = zoneContainerEntity.AppendLineForWireMarkMode();
                        shapeToOpen.ResetAllShapesInStackedText(zoneContainerEntity);
                        if (theNewLine != null)
                        {
                            shapeToOpen.OpenLineForEditing(theNewLine.LineNumber, new Point(0, 0), true);

                            // Value from copy line will be removed after first edit
                            if (theNewLine != null && theNewLine.IsEntityObjectCopied())
                            {
                                theNewLine.RemoveStringProperty("ObjectCopiedSetIdKey");
                                theNewLine.RemoveStringProperty("ObjectCopyLayoutType");
                            }
                        }
                    }
                    else
                    {
                        shapeToOpen.OpenLineForEditing(lineToOpen, new Point(0, 0), true);
                    }
                }
            }

            // Enter is marked handled on every path, including when no target line was found.
            e.Handled = true;
        }

        private void OnBackKeyPressed(KeyEventArgs e)
        {
            int lineOpenedForEdit = CurrentLineOpenForEditing;

            if (lineOpenedForEdit < 0 || Shapes.Count == 1 || !CanLineBeRemoved(lineOpenedForEdit))
            {
                e.Handled = true;
                return;
            }

            if (RemoveTheOpenLine(lineOpenedForEdit))
            {
                int lineToOpen = lineOpenedForEdit - 1;
                if (lineToOpen < 0)
                    lineToOpen = 0;

                OpenLineForEditing(lineToOpen, GetPointAtEndOfTheLineInDot(lineToOpen), true);
                e.Handled = true;
            }
        }

        private bool CanLineBeRemoved(int lineNumberToRemove)
        {
            var currentZone = GetZoneContainer() as ZoneContainerEntity;
            if (currentZone.GetLastUsedLineNumber() < lineNumberToRemove)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Fails for a zone with one line or fewer, an out-of-range number, a fixed line count, or
        /// when no child is open. Editing is closed before the change block. The history item is
        /// built before the entity is removed; then the zone is renumbered and re-arranged and the
        /// shapes re-synced. With duplicate ends the same line number is also removed from the
        /// paired zone in the same content.
        /// </summary>
        private bool RemoveTheOpenLine(int lineNumberToRemove)
        {
            var currentZone = GetZoneContainer() as ZoneContainerEntity;
            if (currentZone.LabelEntities.Count <= 1 || lineNumberToRemove >= currentZone.LabelEntities.Count || currentZone.FixedLineCount > 0)
                return false;

            IShape openShape = Shapes.Where(s => s.IsOpenForEditing).FirstOrDefault();
            if (openShape == null)
                return false;

            EditorSurface editorSurface = GetEditorSurface();
            CloseEditing();
            RichTextEntity entityToRemove;

            using (editorSurface.DeclareChangeBlock())
            {
                entityToRemove = currentZone.LabelEntities.OfType<RichTextEntity>().Where(e => e.LineNumber == lineNumberToRemove).FirstOrDefault();
                if (entityToRemove == null)
                    return false;

                var labelNumber = entityToRemove.Contents.FirstOrDefault().LabelNumber;
                // The last original text line is recorded only for wiremarked zones, null
                // otherwise.
                int? zoneLastLineNumber = currentZone.IsWiremarked ? currentZone.LineNumberOfLastOriginalText : (int?)null;

                var deleteHistoryItem = new CommandHistory.DeleteSelectionHistoryItem(entityToRemove, entityToRemove.ParentRegion, labelNumber, currentZone.ZoneId, zoneLastLineNumber, false);

                currentZone.LabelEntities.Remove(entityToRemove);
                currentZone.RenumberLines();
                currentZone.ArrangeTextItems();
                openShape.ParentGroup.RaiseDeselectionRequest(openShape);
                ResetAllShapesInStackedText(currentZone);
                // The plain case pushes the single history item built above; with duplicate ends
                // that item is not pushed, and a combined item covering both zones is pushed only
                // when the paired line exists.
                if (!editorSurface.IsDuplicateEnds)
                {
                    editorSurface.PushUndoItem(deleteHistoryItem);
                }
                else
                {
                    // Handle second zone line deletion
                    var secondZoneShapePair = currentZone.Contents.FirstOrDefault().LabelEntities.OfType<ZoneContainerEntity>().Where(le => le.ID != currentZone.ID).FirstOrDefault();
                    var secondZoneEntityToRemove = secondZoneShapePair.LabelEntities.OfType<RichTextEntity>().Where(e => e.LineNumber == lineNumberToRemove).FirstOrDefault();
                    if (secondZoneEntityToRemove != null)
                    {
                        List<DeletedEntity> deletedEntitiesList = new List<DeletedEntity>();
                        deletedEntitiesList.Add(new DeletedEntity(entityToRemove, entityToRemove.ParentRegion, labelNumber, currentZone.ZoneId, zoneLastLineNumber, false));
                        deletedEntitiesList.Add(new DeletedEntity(secondZoneEntityToRemove, secondZoneEntityToRemove.ParentRegion, labelNumber, secondZoneShapePair.ZoneId, zoneLastLineNumber, false));
                        var deletedHistoryItem = new CommandHistory.DeleteSelectionHistoryItem(deletedEntitiesList);
                        editorSurface.PushUndoItem(deletedHistoryItem);
                        secondZoneShapePair.LabelEntities.Remove(secondZoneEntityToRemove);
                        secondZoneShapePair.RenumberLines();
                        secondZoneShapePair.ArrangeTextItems();
                    }

                    // Re-links mirrored entities across the two zones and re-syncs the paired
                    // zone's stacked text shape, which the editor surface looks up from that zone
                    // entity.
                    currentZone.ParentRegion.EnsureEntitiesAreMirrorLinked(currentZone.Contents.FirstOrDefault());
                    editorSurface.GetShapesForStackedTextEntity(secondZoneShapePair).FirstOrDefault().As<StackedTextShape>().ResetAllShapesInStackedText(secondZoneShapePair);
                }
            }

            return true;
        }

        private void OnDownKeyPressed(KeyEventArgs e)
        {
            int lineOpenedForEdit = CurrentLineOpenForEditing;
            if (lineOpenedForEdit < 0)
            {
                if (SelectedLineNumbers.Count() > 0)
                {
                    lineOpenedForEdit = SelectedLineNumbers.First();
                }
            }

            using (SelectionChangedController.SuppressSelectionChanged())
            {
                if (lineOpenedForEdit >= 0)
                {
                    RichTextShape currentOpenRichTextShape = GetTextShape(lineOpenedForEdit);
                    currentOpenRichTextShape.ParentGroup.RaiseDeselectionRequest(currentOpenRichTextShape);
                }

                StackedTextShape shapeToOpen = null;
                // On the last original line of a wiremark zone the start is pushed past every
                // line: with 3 shapes the search starts at 4, fails locally and goes to the next
                // shape or label, skipping the generated lines.
                if (IsWiremarkMode && lineOpenedForEdit == GetZoneContainer().LineNumberOfLastOriginalText)
                    lineOpenedForEdit = Shapes.Count;

                int lineNumber;
                bool movedToNewLabel;
                bool movedToNetLabelSurface;
                FindNextLineToOpen(this, lineOpenedForEdit + 1, out shapeToOpen, out lineNumber, out movedToNewLabel, out movedToNetLabelSurface);

                if (shapeToOpen != null)
                {
                    if (movedToNewLabel)
                        shapeToOpen.RaiseEvent(new RoutedEventArgs(NavigateToShapeEvent, this));

                    // Opens only if no earlier handler claimed the key; wiremark targets open at
                    // the zone origin, others at the start of the target line.
                    if (!e.Handled)
                    {
                        if (shapeToOpen.IsWiremarkMode)
                            shapeToOpen.OpenLineForEditing(lineNumber, new Point(0, 0), true);
                        else
                            shapeToOpen.OpenLineForEditing(lineNumber, shapeToOpen.GetPointAtBeginningOfTheLineInDot(lineNumber), true);
                        e.Handled = true;
                    }
                }
            }
        }

        private void OnUpKeyPressed(KeyEventArgs e)
        {
            int lineOpenedForEdit = CurrentLineOpenForEditing;
            if (lineOpenedForEdit < 0)
            {
                if (SelectedLineNumbers.Count() > 0)
                {
                    lineOpenedForEdit = SelectedLineNumbers.First();
                }
            }

            using (SelectionChangedController.SuppressSelectionChanged())
            {
                if (lineOpenedForEdit >= 0)
                {
                    if (IsAtBeginningOfFirstLabel(lineOpenedForEdit))
                        return;

                    RichTextShape currentOpenRichTextShape = GetTextShape(lineOpenedForEdit);
                    currentOpenRichTextShape.ParentGroup.RaiseDeselectionRequest(currentOpenRichTextShape);
                }

                StackedTextShape shapeToOpen;
                int lineToOpen;
                bool movedToNewLabel;
                bool movedToNewLabelSurface;
                FindPreviousLineToOpen(this, lineOpenedForEdit, out shapeToOpen, out lineToOpen, out movedToNewLabel, out movedToNewLabelSurface);

                if (shapeToOpen != null)
                {
                    if (movedToNewLabel)
                        shapeToOpen.RaiseEvent(new RoutedEventArgs(NavigateToShapeEvent, this));

                    shapeToOpen.OpenLineForEditing(lineToOpen, shapeToOpen.GetPointAtEndOfTheLineInDot(lineToOpen), true);
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Right leaves the line only when the caret is at the end of its text or the line is
        /// data-bound; otherwise e is left unhandled. The target opens at the start of its line,
        /// with the same wiremark jump past generated lines as Down.
        /// </summary>
        private void OnRightKeyPressed(KeyEventArgs e)
        {
            int lineOpenedForEdit = CurrentLineOpenForEditing;
            if (lineOpenedForEdit < 0)
            {
                if (SelectedLineNumbers.Count() > 0)
                {
                    lineOpenedForEdit = SelectedLineNumbers.First();
                }
            }

            if (lineOpenedForEdit < 0)
                return;

            RichTextShape shape = GetTextShape(lineOpenedForEdit);
            if ((shape.RichTextEditBox != null  && shape.RichTextEditBox.IsCaretAtEndOfText) || (shape.LabelEntity as RichTextEntity).IsDataBound)
            {
                using (SelectionChangedController.SuppressSelectionChanged())
                {
                    shape.ParentGroup.RaiseDeselectionRequest(shape);
                    if (IsWiremarkMode && lineOpenedForEdit == GetZoneContainer().LineNumberOfLastOriginalText)
                        lineOpenedForEdit = Shapes.Count;

                    StackedTextShape shapeToOpen;
                    int lineToOpen;
                    bool movedToNewLabel;
                    bool movedToNetLabelSurface;
                    FindNextLineToOpen(this, lineOpenedForEdit + 1, out shapeToOpen, out lineToOpen, out movedToNewLabel, out movedToNetLabelSurface);

                    if (shapeToOpen != null)
                    {
                        if (movedToNewLabel)
                            shapeToOpen.RaiseEvent(new RoutedEventArgs(NavigateToShapeEvent, this));

                        shapeToOpen.OpenLineForEditing(lineToOpen, shapeToOpen.GetPointAtBeginningOfTheLineInDot(lineToOpen), true);
                        e.Handled = true;
                    }
                }
            }
        }

        /// <summary>
        /// Counterpart of Right: leaves the line only with the caret at the start or on a
        /// data-bound line, never from the very beginning of the first label, and opens the
        /// previous line at its end.
        /// </summary>
        private void OnLeftKeyPressed(KeyEventArgs e)
        {
            int lineOpenedForEdit = CurrentLineOpenForEditing;
            if (lineOpenedForEdit < 0)
            {
                if (SelectedLineNumbers.Count() > 0)
                {
                    lineOpenedForEdit = SelectedLineNumbers.First();
                }
            }

            if (lineOpenedForEdit < 0 || IsAtBeginningOfFirstLabel(lineOpenedForEdit))
                return;

            RichTextShape shape = GetTextShape(lineOpenedForEdit);
            if ((shape.RichTextEditBox != null && shape.RichTextEditBox.IsCaretAtBeginningOfText) || (shape.LabelEntity as RichTextEntity).IsDataBound)
            {
                using (SelectionChangedController.SuppressSelectionChanged())
                {
                    shape.ParentGroup.RaiseDeselectionRequest(shape);
                    StackedTextShape shapeToOpen;
                    int lineToOpen;
                    bool movedToNewLabel;
                    bool movedToNewLabelSurface;
                    FindPreviousLineToOpen(this, lineOpenedForEdit, out shapeToOpen, out lineToOpen, out movedToNewLabel, out movedToNewLabelSurface);

                    if (shapeToOpen != null)
                    {
                        if (movedToNewLabel)
                            shapeToOpen.RaiseEvent(new RoutedEventArgs(NavigateToShapeEvent, this));

                        shapeToOpen.OpenLineForEditing(lineToOpen, shapeToOpen.GetPointAtEndOfTheLineInDot(lineToOpen), true);
                        e.Handled = true;
                    }
                }
            }
        }

        private bool IsAtBeginningOfFirstLabel(int lineNumber)
        {
            if (lineNumber == 0)
            {
                ZoneContainerEntity zone = LabelEntity as ZoneContainerEntity;
                if (zone != null && zone.Contents.Count() > 0 && zone.Contents.First().LabelNumber == 0)
                    return zone.Contents.First().LabelEntities.ElementAt(0).ID == zone.ID;
            }

            return false;
        }

        private void HandleRemovingLine()
        {
        }

        #endregion

        #region Static callbacks
        /// <summary>
        /// Rebuilds the brush, both pens, the hatch pattern and its visual brush from the new
        /// color, sized to the shape's rotated bounds; DrawInternal rebuilds them again whenever
        /// the hatch size no longer matches the zone.
        /// </summary>
        private static void OnDashedLineColorChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var shape = sender as StackedTextShape;
            if (shape != null)
            {
                var rect = shape.RotatedBoundsInDots;
                shape.Brush = new SolidColorBrush(shape.DashedLineColor);
                shape.SolidPen = new Pen(shape.Brush, 1);
                shape.DashedPen = new Pen(shape.Brush, 1) { DashStyle = DashStyles.Dash };
                shape.ForwardHatchPattern = new ForwardHatchPattern() { Pen = shape.SolidPen, Width = rect.Width, Height = rect.Height };
                shape.ForwardHatchVisualBrush = new VisualBrush(shape.ForwardHatchPattern) { Stretch = Stretch.None };
            }
        }

        /// <summary>
        /// On a new parent zone, copies its bounds onto the container entity and takes its id. For
        /// a fixed-size template zone each line's width becomes the zone's rotated width, and a
        /// line with a parent also sets its parent zone container's width to the rotated width at 0
        /// or 180 degrees and to the rotated height otherwise. Clearing the parent empties the
        /// bounds and sets the id to Guid.Empty; the rotation transform is rebuilt either way.
        /// </summary>
        private static void OnParentZoneChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var shape = sender as StackedTextShape;
            if (shape != null)
            {
                if (shape.ParentZone != null)
                {
                    var zoneContainerEntity = shape.LabelEntity as ZoneContainerEntity;
                    if (zoneContainerEntity != null)
                    {
                        zoneContainerEntity.ZoneBounds = shape.ParentZone.BoundsRectInInches;
                        if (zoneContainerEntity.IsTemplate && zoneContainerEntity.IsFixedSize)
                        {
                            foreach (var lineEntity in zoneContainerEntity.LabelEntities)
                            {
                                lineEntity.Width = zoneContainerEntity.RotatedBoundsInInches().Width;
                                // If zone container is placed in another container then we need to adjust width of the entity
                                // so the text will fit correctly
                                if (lineEntity.Parent != null)
                                {
                                    lineEntity.As<RichTextEntity>().ParentZoneContainer.Width = (zoneContainerEntity.Rotation == 0 || zoneContainerEntity.Rotation == 180) ? zoneContainerEntity.RotatedBoundsInInches().Width : zoneContainerEntity.RotatedBoundsInInches().Height;
                                }
                            }
                        }
                    }
                    // A changed ZoneId also fires OnGroupChanged, which rebuilds the transform as
                    // well.
                    shape.ZoneId = shape.ParentZone.Id;
                }
                else
                {
                    var zoneContainerEntity = shape.LabelEntity as ZoneContainerEntity;
                    if (zoneContainerEntity != null)
                    {
                        zoneContainerEntity.ZoneBounds = Rect.Empty;
                    }
                    shape.ZoneId = Guid.Empty;
                }

                shape.UpdateRenderTransform();
            }
        }

        private static void OnGroupChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var shape = sender as StackedTextShape;

            if (shape != null)
            {
                shape.UpdateRenderTransform();
            }
        }
        #endregion
        #region RectangleTextShape Specific 

        /// <summary>
        /// Indexes Shapes by position, so child order must match line numbers; an out-of-range
        /// number gives (0, 0).
        /// </summary>
        private Point GetPointAtBeginningOfTheLineInDot(int lineNumber)
        {
            if (lineNumber >= 0 && lineNumber < Shapes.Count)
            {
                return (Shapes[lineNumber] as RichTextShape).GetPointAtBeginningOfTheLineInDot();
            }
            return new Point(0, 0);
        }

        /// <summary>
        /// Same position-based lookup as the beginning point, returning the end of the line or (0,
        /// 0) when out of range.
        /// </summary>
        private Point GetPointAtEndOfTheLineInDot(int lineNumber)
        {
            if (lineNumber >= 0 && lineNumber < Shapes.Count)
            {
                return (Shapes[lineNumber] as RichTextShape).GetPointAtEndOfTheLineInDot();
            }
            return new Point(0, 0);
        }

        /// <summary>
        /// Selects the shape first, then opens its content only if allowed. The template flag is
        /// the explicit argument, else the current editor surface's flag, else false. Opening needs
        /// data-bound text allowed or the object not validly data-bound, no pick list, and, when
        /// editing a template, no placeholder; so a placeholder opens outside template editing but
        /// not inside it. The container redraws either way.
        /// </summary>
        private void OpenLineForEditing(IRichTextShape theShape, Point openPosition, bool doNotOpenDataBoundText, bool? isEditingTemplate = null)
        {
            if (theShape == null)
                return;

            using (SelectionChangedController.SuppressSelectionChanged())
            {
                // Open the shape for edit.  The shape is only selected.
                // When deselect the shape the label surface may need
                // to do other actions, such as for sibling labels such
                // as wire markers, after deselection.  If the label
                // surface removes any lines then the line number text
                // shape we are opening for edit may no longer be
                // in the stacked text shape.  We need to deselect the shapes
                // first.  Another thing that we may need to do is remove
                // any lines that don't have content within the wiremarks.
                theShape.ParentGroup.RaiseSelectionRequest(theShape);

                EntityWithDynamicProperties udfRichText = theShape.LabelEntity as EntityWithDynamicProperties;
                bool isEditingTemplateParam = false;
                bool openForEditing = false;
                // In this case we will get a valid boolean so lets use it
                if (isEditingTemplate.HasValue)
                {
                    isEditingTemplateParam = isEditingTemplate.Value;
                }
                else if (ToolBase.CurrentEditorSurface != null) // Else make a guess
                {
                    isEditingTemplateParam = ToolBase.CurrentEditorSurface.IsEditingTemplate;
                }

                if (udfRichText != null)
                {
                    openForEditing = ((!doNotOpenDataBoundText || !theShape.IsValidDataBoundObject) && isEditingTemplateParam &&
                        !udfRichText.IsPlaceholder() &&
                        !udfRichText.HasPickList()) ||
                        ((!doNotOpenDataBoundText || !theShape.IsValidDataBoundObject) &&
                        !isEditingTemplateParam &&
                        !udfRichText.HasPickList());
                }

                if (openForEditing)
                {
                    var boundsInDots = RotatedBoundsInDots;
                    // The open position is made relative to the zone: a click at (150, 80) in a
                    // zone at (100, 50) opens at (50, 30).
                    openPosition.Offset(-boundsInDots.X, -boundsInDots.Y);
                    theShape.OpenForEditing(openPosition);
                }
                Draw();
            }
        }
        
        /// <summary>
        /// Draws each line shape in entity order with a dashed separator along its bottom edge,
        /// then hatches the empty band above the first line and, for Top or Center alignment, the
        /// band below the last one, each bounded by a solid line.
        /// </summary>
        private void OnRenderLines(SyranexDrawingContext drawingContext)
        {
            ZoneContainerEntity zoneContainerEntity = LabelEntity as ZoneContainerEntity;
            var lineRect = new Rect(zoneContainerEntity.RotatedBoundsInDots().TopLeft.X, zoneContainerEntity.RotatedBoundsInDots().TopLeft.Y, zoneContainerEntity.RotatedBoundsInDots().Width, zoneContainerEntity.RotatedBoundsInDots().Height);
            Point start = new Point();
            if (zoneContainerEntity == null)
                return;

            foreach (RichTextEntity udfRichText in zoneContainerEntity.LabelEntities.OfType<RichTextEntity>())
            {
                RichTextShape textShape = GetTextShape(udfRichText.LineNumber);
                if (textShape != null)
                {
                    textShape.Draw(drawingContext);
                }

                // The subtraction and the addition cancel, leaving y1 at the line's bottom in
                // dots.
                double y1 = udfRichText.GetBoundsInDots().Bottom - zoneContainerEntity.GetBoundsInDots().Top;
                y1 += zoneContainerEntity.GetBoundsInDots().Top;
                double x1 = udfRichText.Position.X.InchesToDots();
                start = new Point(x1, y1);

                Point end = new Point(x1 + lineRect.Width.InchesToDots(), y1);

                drawingContext.DrawLine(DashedPen, start, end);
            }

            // With no entities the whole zone height counts as the gap above, so an empty zone is
            // hatched entirely. Zone top 100 and first line top 130 give a 30-dot band from 100 to
            // 130 with a solid line at 130.
            double gapAbove = zoneContainerEntity.LabelEntities.Any() ? zoneContainerEntity.LabelEntities.First().GetBoundsInDots().Top - lineRect.Top : lineRect.Height;
            if (gapAbove > 0)
            {
                start = new Point(lineRect.X, lineRect.Y);
                Point end = new Point(start.X + lineRect.Width, start.Y);
                var size = new Size(lineRect.Width, gapAbove);
                var region = new Rect(start, size);

                start.Offset(0, gapAbove);
                end.Offset(0, gapAbove);
                drawingContext.DrawLine(SolidPen, start, end);
                drawingContext.DrawRectangle(ForwardHatchVisualBrush, null, region);
            }

            // With no lines, gapBelow is 0, so nothing is drawn below.
            double gapBelow = zoneContainerEntity.LabelEntities.Any() ? lineRect.Bottom - zoneContainerEntity.LabelEntities.Last().GetBoundsInDots().Bottom : 0;
            if (gapBelow > 0)
            {
                // Bottom-aligned zones get no band below; only Top and Center alignment draw it.
                if (zoneContainerEntity.VerticalAlignment == VerticalAlignment.Top || zoneContainerEntity.VerticalAlignment == VerticalAlignment.Center)
                {
                    start = new Point(lineRect.Left, zoneContainerEntity.LabelEntities.Last().GetBounds().Bottom.InchesToDots());
                    Point end = new Point(start.X + lineRect.Width, start.Y);
                    var size = new Size(lineRect.Width, gapBelow);
                    var region = new Rect(start, size);
                    drawingContext.DrawLine(SolidPen, start, end);
                    if (size.Height > 0)
                    {
                        drawingContext.DrawRectangle(ForwardHatchVisualBrush, null, region);
                    }
                }
            }
        }

        private static void FindNextLineToOpen(StackedTextShape startShape, int startLineNumber, out StackedTextShape foundShape, out int lineToOpen, out bool movedToNewLabel, out bool movedToNewLabelSurface, bool addLineIfAllowed = false)
        {
            foundShape = null;
            lineToOpen = 0;
            movedToNewLabel = false;
            movedToNewLabelSurface = false;
            lineToOpen = FindNextLineToOpen(startShape, startLineNumber, addLineIfAllowed);
            if (lineToOpen > -1)
            {
                foundShape = startShape;
            }
            else
            {
                FindNextShapeEventArgs findNextShapeArgs = new FindNextShapeEventArgs(StackedTextShape.FindNextShapeEvent, startShape);
                findNextShapeArgs.FilterType = startShape.GetType();
                startShape.RaiseEvent(findNextShapeArgs);
                if (findNextShapeArgs.FoundNextShape)
                {
                    var currentLabel = findNextShapeArgs.NextShape as StackedTextShape;
                    foundShape = currentLabel;
                    lineToOpen = 0;
                }
                else
                {
                    FindShapeOnNextLabelEventArgs findShapeOnNextLabelArgs = new FindShapeOnNextLabelEventArgs(StackedTextShape.FindShapeOnNextLabelEvent, startShape);
                    findShapeOnNextLabelArgs.FilterOutNonVisibleLabels = true;
                    findShapeOnNextLabelArgs.ShapeFilterType = startShape.GetType();
                    startShape.RaiseEvent(findShapeOnNextLabelArgs);
                    if (findShapeOnNextLabelArgs.FoundNextShape)
                    {
                        StackedTextShape newLabelStackedText = findShapeOnNextLabelArgs.NextShape as StackedTextShape;
                        lineToOpen = FindNextLineToOpen(newLabelStackedText, 0, addLineIfAllowed);
                        if (lineToOpen > -1)
                        {
                            foundShape = newLabelStackedText;
                            movedToNewLabel = true;
                            movedToNewLabelSurface = findShapeOnNextLabelArgs.MovedToNewLabelSurface;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns startLineNumber if that line may be opened, else -1. A missing line may first be
        /// added. The line must then be below the entity count and be missing or selectable.
        /// Outside wiremark mode, a surface editing a template or allowed to change non-template
        /// items accepts it; otherwise wiremark zones accept up to LastWiremarkLineNumber and other
        /// zones an existing line up to LastUsedLineNumber.
        /// </summary>
        private static int FindNextLineToOpen(StackedTextShape startShape, int startLineNumber, bool addLineIfAllowed = false)
        {
            int lineToOpen = startLineNumber;
            ZoneContainerEntity zoneEntity = (ZoneContainerEntity)startShape.LabelEntity;
            int shapeCount = zoneEntity.LabelEntities.Count;
            var editorSurface = startShape.GetEditorSurface();

            RichTextShape textShape = startShape.GetTextShape(lineToOpen);
            if (textShape == null)
            {
                // Adding needs the caller's permission and room within the fixed line count. It
                // runs in one change block: the line is appended if it fits, the zone re-arranged,
                // the shapes re-synced, copy markers removed from the new line and an undo item
                // pushed; with duplicate ends the paired zone gets a line too and both go into one
                // undo item.
                if (addLineIfAllowed)
                {
                    if (zoneEntity.CanAddLinesWithinFixedLineCount(1))
                    {
                        using (editorSurface.DeclareChangeBlock())
                        {
                            var addedLineEntity = zoneEntity.AddLineIfFits();
                            var entityContent = zoneEntity.Contents.FirstOrDefault();
                            if (addedLineEntity != null && entityContent != null)
                            {
                                // Does the new line fit?
                                var lineEntity = zoneEntity.LabelEntities.Where(a => (a as RichTextEntity).LineNumber == lineToOpen).FirstOrDefault();
                                if (lineEntity != null)
                                {
                                    zoneEntity.ArrangeTextItems();
                                    startShape.ResetAllShapesInStackedText(zoneEntity);
                                    textShape = startShape.GetTextShape(lineToOpen);
                                    // The count is re-read so the range check below sees the added
                                    // line.
                                    shapeCount = zoneEntity.LabelEntities.Count;

                                    if (textShape != null)
                                    {
                                        EntityWithDynamicProperties udfRichText = textShape.LabelEntity as EntityWithDynamicProperties;
                                        udfRichText.RemoveStringProperty("ObjectCopiedSetIdKey");
                                        udfRichText.RemoveStringProperty("ObjectCopyLayoutType");
                                    }

                                    if (editorSurface.IsDuplicateEnds == false)
                                    {
                                        var addHistoryItem = new CommandHistory.CreateShapeHistoryItem(true, lineEntity.ParentRegion, lineEntity, lineEntity.Contents.FirstOrDefault().LabelNumber, zoneEntity.ZoneId, false);
                                        editorSurface.PushUndoItem(addHistoryItem);
                                    }
                                    else
                                    {
                                        // Handle second zone line addition
                                        var secondZoneShapePair = zoneEntity.Contents.FirstOrDefault().LabelEntities.OfType<ZoneContainerEntity>().Where(le => le.ID != zoneEntity.ID).FirstOrDefault();
                                        var secondEntityAdded = secondZoneShapePair.AddLineIfFits();
                                        secondZoneShapePair.ArrangeTextItems();
                                        zoneEntity.ParentRegion.EnsureEntitiesAreMirrorLinked(zoneEntity.Contents.FirstOrDefault());
                                        editorSurface.GetShapesForStackedTextEntity(secondZoneShapePair).FirstOrDefault().As<StackedTextShape>().ResetAllShapesInStackedText(secondZoneShapePair);

                                        List<CommandHistory.CreatedEntity> createdEntities = new List<CommandHistory.CreatedEntity>();
                                        createdEntities.Add(new CommandHistory.CreatedEntity(lineEntity.ParentRegion, lineEntity, lineEntity.Contents.FirstOrDefault().LabelNumber, zoneEntity.ZoneId, false));
                                        createdEntities.Add(new CommandHistory.CreatedEntity(secondEntityAdded.ParentRegion, secondEntityAdded, secondEntityAdded.Contents.FirstOrDefault().LabelNumber, secondZoneShapePair.ZoneId, false));
                                        var createHistoryItem = new CommandHistory.CreateShapeHistoryItem(true, createdEntities);
                                        editorSurface.PushUndoItem(createHistoryItem);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            if (textShape == null || textShape.CanSelect)
            {
                if (startLineNumber < shapeCount)
                {
                    if (!startShape.IsWiremarkMode)
                    {
                        if (editorSurface != null && (editorSurface.IsEditingTemplate || editorSurface.CanChangeNonTemplateItems))
                        {
                            return startLineNumber;
                        }
                    }

                    if (startShape.IsWiremarkMode && lineToOpen <= startShape.LastWiremarkLineNumber)
                    {
                        return startLineNumber;
                    }
                    else if (!startShape.IsWiremarkMode && textShape != null && lineToOpen <= startShape.LastUsedLineNumber)
                    {
                        return startLineNumber;
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// Tries the line above in startShape when the current line is above 0. Otherwise it asks
        /// for a previous sibling shape through FindPreviousShapeEvent and targets its last line,
        /// or failing that the previous visible label's shape, targeting the larger of its last
        /// line and last used line and setting movedToNewLabel.
        /// </summary>
        private static void FindPreviousLineToOpen(StackedTextShape startShape, int currentLineNumber, out StackedTextShape foundShape, out int lineToOpen, out bool movedToNewLabel, out bool movedToNewLabelSurface)
        {
            foundShape = null;
            lineToOpen = 0;
            movedToNewLabel = false;
            movedToNewLabelSurface = false;
            if (currentLineNumber > 0)
            {
                lineToOpen = FindPreviousLineToOpen(startShape, currentLineNumber);
                if (lineToOpen > -1)
                {
                    foundShape = startShape;
                }
            }
            if (foundShape == null)
            {
                FindPreviousShapeEventArgs findPreviousShapeArgs = new FindPreviousShapeEventArgs(StackedTextShape.FindPreviousShapeEvent, startShape);
                findPreviousShapeArgs.FilterType = startShape.GetType();
                startShape.RaiseEvent(findPreviousShapeArgs);
                if (findPreviousShapeArgs.FoundPreviousShape)
                {
                    foundShape = findPreviousShapeArgs.PreviousShape as StackedTextShape;
                    lineToOpen = foundShape.MaxLineNumber;
                }
                else
                {
                    FindShapeOnPreviousLabelEventArgs findShapeOnPreviousLabelArgs = new FindShapeOnPreviousLabelEventArgs(StackedTextShape.FindShapeOnPreviousLabelEvent, startShape);
                    findShapeOnPreviousLabelArgs.FilterOutNonVisibleLabels = true;
                    findShapeOnPreviousLabelArgs.ShapeFilterType = startShape.GetType();
                    startShape.RaiseEvent(findShapeOnPreviousLabelArgs);
                    if (findShapeOnPreviousLabelArgs.FoundPreviousShape)
                    {
                        StackedTextShape newLabelStackedText = findShapeOnPreviousLabelArgs.PreviousShape as StackedTextShape;
                        int lineNumber = Math.Max(newLabelStackedText.MaxLineNumber, newLabelStackedText.LastUsedLineNumber);
                        lineToOpen = lineNumber;
                        foundShape = newLabelStackedText;
                        movedToNewLabel = true;
                        movedToNewLabelSurface = findShapeOnPreviousLabelArgs.MovedToNewLabelSurface;
                    }
                }
            }
        }

        /// <summary>
        /// Each child whose line number is listed is selected and each other child deselected, so
        /// the selection becomes exactly that set; every child entity is cast to RichTextEntity.
        /// </summary>
        private void SelectShapesByLineNumber(List<int> lineNumbersToSelect)
        {
            foreach (IShape shape in Shapes)
            {
                RichTextEntity udfRichText = shape.LabelEntity as RichTextEntity;
                if (lineNumbersToSelect.Contains(udfRichText.LineNumber))
                {
                    shape.Select();
                }
                else
                {
                    shape.Deselect();
                }
            }
        }

        /// <summary>
        /// True only while the zone has no content and no first open has succeeded yet.
        /// </summary>
        internal bool NeedsToOpenDefaultLine()
        {
            return !HasAnyContent() && IsFirstMouseClick;
        }

        /// <summary>
        /// Content means any line whose text differs from the empty string; failing that, any line
        /// that is a placeholder or has a pick list still counts.
        /// </summary>
        internal bool HasAnyContent()
        {
            var hasContent = Shapes.Where(a => (a.LabelEntity as RichTextEntity).Value.Text != string.Empty).Any();
            if (!hasContent)
            {
                foreach (var shape in Shapes)
                {
                    if (shape.LabelEntity.IsPlaceholderOrHasPickList())
                    {
                        hasContent = true;
                        break;
                    }
                }
            }

            return hasContent;
        }

        /// <summary>
        /// Same acceptance rules as the forward check but for currentLineNumber - 1 and without the
        /// entity-count bound; a missing or selectable line is accepted outright when the editor
        /// surface edits a template or may change non-template items.
        /// </summary>
        internal static int FindPreviousLineToOpen(StackedTextShape startShape, int currentLineNumber)
        {
            int lineNumber = currentLineNumber - 1;
            var editorSurface = startShape.GetEditorSurface();
            RichTextShape textShape = startShape.GetTextShape(lineNumber);
            if (textShape == null || textShape.CanSelect)
            {
                if (editorSurface.IsEditingTemplate || editorSurface.CanChangeNonTemplateItems)
                {
                    return lineNumber;
                }

                if (startShape.IsWiremarkMode && lineNumber <= startShape.LastWiremarkLineNumber)
                {
                    return lineNumber;
                }
                else if (!startShape.IsWiremarkMode && textShape != null && lineNumber <= startShape.LastUsedLineNumber)
                {
                    return lineNumber;
                }
            }
            return -1;
        }

        /// <summary>
        /// Opens a line by number and returns its shape, or null when the number is negative or has
        /// no shape; editing is closed first. Outside wiremark mode a linked object is left closed
        /// but still returned. In wiremark mode the line is mapped to its parent wiremarked entity,
        /// that line is opened and the whole wiremarked set of line numbers selected together.
        /// </summary>
        internal RichTextShape OpenLineForEditing(int lineNumber, Point openPosition, bool doNotOpenDataBoundText = true, bool? isEditingTemplate = null)
        {
            if (lineNumber < 0)
                return null;

            RichTextShape textShape = GetTextShape(lineNumber);
            if (textShape == null)
                return null;

            this.CloseEditing();

            if (!textShape.IsLinkedObject && !IsWiremarkMode)
            {
                OpenLineForEditing(textShape, openPosition, doNotOpenDataBoundText, isEditingTemplate);
            }
            else if (IsWiremarkMode)
            {
                ZoneContainerEntity zoneContainerEntity = GetZoneContainer();
                RichTextEntity wiremarkedEntity = zoneContainerEntity.GetParentWiremarkedEntity(textShape.LabelEntity as RichTextEntity);
                if (wiremarkedEntity != null && zoneContainerEntity.IsWiremarked)
                {
                    RichTextShape wmTextShape = GetTextShape(wiremarkedEntity.LineNumber);
                    if (wmTextShape != null)
                    {
                        OpenLineForEditing(wmTextShape, openPosition, doNotOpenDataBoundText, isEditingTemplate);
                        List<int> lineNumbersToSelect = zoneContainerEntity.GetTheSetOfWireMarkedLineNumbers(wiremarkedEntity.LineNumber);
                        SelectShapesByLineNumber(lineNumbersToSelect);
                    }
                }
            }
            return textShape;
        }
        #endregion

        /// <summary>
        /// Supplies the automation peer that UI automation uses for this shape.
        /// </summary>
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new StackedTextShapeAutomationPeer(this);
        }
    }
}
