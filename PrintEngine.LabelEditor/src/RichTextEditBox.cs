/*
 * Turns a WPF RichTextBox into the in-place editor for one rich-text shape on a label canvas.
 * Keystrokes and pastes set flags in OnPreviewKeyDown and OnPaste; the next OnTextChanged reads
 * and clears them. That method reshapes the document for templates, vertical text, pasted RTF and
 * line mode. It then either rolls back to LastValidText or accepts the edit, commits line-mode
 * edits to the stacked container, auto-fits the font, and resizes the box through SetControlSize.
 * LastValidText and the selection offsets saved in OnSelectionChanged are the baseline that
 * UndoLastKey restores. SetControlSize also sets the vertical translate transform, which OnRender
 * and GetControlActualHeight rely on.
 */
namespace PrintEngine.LabelEditor
{
    using LabelProperties;
    using PrintEngine.Common.Framework.Extensions;
    using PrintEngine.UDF;
    using PrintEngine.UDF.Extensions;
    using Renderers;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Security;
    using System.Text;
    using System.Windows;
    using System.Windows.Automation.Peers;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Threading;
    using Shapes.ShapeEditUI;

    /// <summary>
    /// The box owns a text adorner, a paste handler and a render transform group, all created in
    /// the constructor. It must be given an IEditorSurface, which it treats as the concrete
    /// EditorSurface when subscribing to zoom changes.
    /// </summary>
    public class RichTextEditBox : RichTextBox, IDisposable
    {
        /// <summary>
        /// The number of symbol offsets one inserted paragraph break adds. VerticalizePastedText
        /// uses it to shift later break offsets, and OnTextChanged uses half of it to place the
        /// caret after a rejected backspace.
        /// </summary>
        public const int ParagraphBreakLength = 4;

        // Saving references in instance so it doesn't get garbage collected
        private EditRichTextAdorner textAdorner;
        /// <summary>
        /// Kept in a field so that Dispose can pass the same delegate instance to
        /// RemovePastingHandler.
        /// </summary>
        private readonly DataObjectPastingEventHandler pastingHandler;
        /// <summary>
        /// Set in OnPreviewKeyDown for both Back and Return. OnTextChanged clears it only in its
        /// final font-size step, so it also drives vertical-input handling after Enter.
        /// </summary>
        private bool backspaceKeyWasPressed = false;
        /// <summary>
        /// Set when Delete is pressed. OnTextChanged clears it only inside its vertical-input
        /// branch.
        /// </summary>
        private bool deleteKeyWasPressed = false;
        /// <summary>
        /// Set by OnPaste when vertical input is enabled. VerticalizePastedText then splits the
        /// pasted characters and clears it.
        /// </summary>
        private bool isTextPasted = false;
        /// <summary>
        /// The amount SetControlSize took off Height to centre or bottom-align the text.
        /// GetControlActualHeight adds it back.
        /// </summary>
        private double _paddingTop = 0;
        /// <summary>
        /// When true, the next text change skips the off-label rollback. OnTextChanged sets it
        /// after a vertical-input insertion leaves a single paragraph, and resets it once it has
        /// been read.
        /// </summary>
        private bool skipUndo = false;
        private TextSelection _textSelection;

        /// <summary>
        /// The last accepted document content. UndoLastKey restores it, IsTextOffTheLabel and
        /// AutoFitNoWrapValidation compare growth against it, and OnRichTextShapeChanged seeds it
        /// from the shape's value.
        /// </summary>
        private RichTextDocument LastValidText { get; set; }
        /// <summary>
        /// Selection bounds saved as document offsets on every selection change, so
        /// RestoreSelection can put the selection back after UndoLastKey replaces the blocks.
        /// </summary>
        private int LastValidSelectionStart { get; set; }
        private int LastValidSelectionEnd { get; set; }
        /// <summary>
        /// The tool that was active before the mouse entered this box. OnMouseLeave puts it back.
        /// </summary>
        private ITool ToolToRestoreOnMouseLeave { get; set; }
        /// <summary>
        /// Set by a paste that was not cancelled. The next OnTextChanged then trims trailing empty
        /// paragraphs and, in line mode, collapses the text to one paragraph.
        /// </summary>
        private bool DoEmptyLineCleanup { get; set; }
        /// <summary>
        /// Set when the pasted data carries RTF, or when checking for RTF throws. It makes
        /// OnTextChanged convert tables, normalise line spacing and rebuild the selection.
        /// </summary>
        private bool UserPastedRtfText { get; set; }
        private IEditorSurface EditorSurface { get; set; }

        /// <summary>
        /// Extra left and right page padding, 5 units each, when italic-caret widening is on.
        /// OnTextChanged applies it whenever the document's left padding differs.
        /// </summary>
        private double DocumentPagePaddingWidth
        {
            get
            {
                return IncreaseWidthForItalicCaret ? 5 : 0;
            }
        }

        /// <summary>
        /// Builds a TextRange over the whole document, so paragraphs come back separated by newline
        /// sequences.
        /// </summary>
        public String PlainText
        {
            get
            {
                FlowDocument textoRichTextBox = Document;
                TextRange textRange = new TextRange(textoRichTextBox.ContentStart, textoRichTextBox.ContentEnd);
                return textRange.Text;
            }
        }

        /// <summary>
        /// Gets whether the caret is located at the end of the last line in the text.
        /// </summary>
        public bool IsCaretAtEndOfText
        {
            // Returns true when the last block is not a Paragraph, when its last inline or the
            // caret's parent is not a Run, or when the caret sits in that last Run just before its
            // closing tag. A caret inside any other Run gives false.
            get
            {
                bool isCaretAtEndOfText = false;
                var lastParagraph = Document.Blocks.LastBlock as Paragraph;
                if (lastParagraph == null)
                {
                    isCaretAtEndOfText = true;
                }
                else
                {
                    var lastInline = lastParagraph.Inlines.LastInline as Run;
                    var caretParent = this.CaretPosition.Parent as Run;
                    if (lastInline == null || caretParent == null)
                    {
                        isCaretAtEndOfText = true;
                    }
                    else if (lastInline == caretParent && CaretPosition.GetPointerContext(LogicalDirection.Forward) == TextPointerContext.ElementEnd)
                    {
                        isCaretAtEndOfText = true;
                    }
                }

                return isCaretAtEndOfText;
            }
        }

        /// <summary>
        /// Returns whether the caret is located at the start of the first line in the text.
        /// </summary>
        public bool IsCaretAtBeginningOfText
        {
            // Checks only whether the caret is at the start of its line, so it is true at the
            // start of any line. OnPreviewKeyDown pairs it with a first-paragraph check.
            get
            {
                return this.CaretPosition.IsAtLineStartPosition;
            }
        }

        public bool HasVisualParent
        {
            get
            {
                return this.VisualParent != null;
            }
        }

        #region DependencyProperies
        /// <summary>
        /// Changing this property runs OnRichTextShapeChanged, which sets the Z-order and resets
        /// the undo baseline.
        /// </summary>
        public static readonly DependencyProperty RichTextShapeProperty =
            DependencyProperty.Register("RichTextShape", typeof(RichTextShape), typeof(RichTextEditBox),
            new PropertyMetadata(null, OnRichTextShapeChanged));

        /// <summary>
        /// SetControlSize assigns one of these two brushes to BorderBrush, depending on whether the
        /// text fits the label and zone. OnPropertyChanged then redraws the border.
        /// </summary>
        public static readonly DependencyProperty BorderColorNoErrorProperty =
           DependencyProperty.Register("BorderColorNoError", typeof(Brush), typeof(RichTextEditBox), new PropertyMetadata(Brushes.Blue, null));

        public static readonly DependencyProperty BorderColorErrorProperty =
            DependencyProperty.Register("BorderColorError", typeof(Brush), typeof(RichTextEditBox), new PropertyMetadata(Brushes.Red, null));

        public static readonly DependencyProperty PenBorderDashStyleProperty =
            DependencyProperty.Register("PenBorderDashStyle", typeof(double[]), typeof(RichTextEditBox), new PropertyMetadata(null, null));

        public static readonly DependencyProperty IncreaseWidthForItalicCaretProperty =
            DependencyProperty.Register("IncreaseWidthForItalicCaret", typeof(bool), typeof(RichTextEditBox), new PropertyMetadata(true, null));

        public static readonly DependencyProperty RotateRenderTransformProperty =
            DependencyProperty.Register("RotateRenderTransform", typeof(RotateTransform), typeof(RichTextEditBox), new PropertyMetadata(null, null));

        public static readonly DependencyProperty TranslateRenderTransformProperty =
            DependencyProperty.Register("TranslateRenderTransform", typeof(TranslateTransform), typeof(RichTextEditBox), new PropertyMetadata(null, null));
        #endregion

        /// <summary>
        /// Points the default style key at this type, so a theme style keyed on RichTextEditBox is
        /// used instead of the plain RichTextBox style.
        /// </summary>
        static RichTextEditBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RichTextEditBox), new FrameworkPropertyMetadata(typeof(RichTextEditBox)));
        }

        #region Public Properties
        public RichTextShape RichTextShape
        {
            get => (RichTextShape)GetValue(RichTextShapeProperty);
            set => SetValue(RichTextShapeProperty, value);
        }

        /// <summary>
        /// gets the text selection if any text has been selected.
        /// </summary>
        public TextSelection TextSelectionItem
        {
            get => _textSelection;
            set => _textSelection = value;
        }

        /// <summary>
        /// Rich edit box maintains a saved copy of the text content so that text changes can be detected
        /// faster - because this logic is called alot.
        /// </summary>
        public RichTextDocument SavedRichTextDocument { get; set; }

        public bool IsReverseColor
        {
            get
            {
                RichTextEntity entity = RichTextShape.LabelEntity as RichTextEntity;
                return entity != null && entity.IsReverseColor;
            }
        }

        /// <summary>
        /// Defaults to true in the constructor. While it stays true, OnTextChanged never rolls back
        /// an edit for running off the label.
        /// </summary>
        public bool IsTextAllowedOffLabel { get; set; }


        public Brush BorderColorNoError
        {
            get => (Brush)GetValue(BorderColorNoErrorProperty);
            set => SetValue(BorderColorNoErrorProperty, value);
        }

        public Brush BorderColorError
        {
            get => (Brush)GetValue(BorderColorErrorProperty);
            set => SetValue(BorderColorErrorProperty, value);
        }

        public double[] PenBorderDashStyle
        {
            get => (double[])GetValue(PenBorderDashStyleProperty);
            set => SetValue(PenBorderDashStyleProperty, value);
        }

        public bool IncreaseWidthForItalicCaret
        {
            get => (bool)GetValue(IncreaseWidthForItalicCaretProperty);
            set => SetValue(IncreaseWidthForItalicCaretProperty, value);
        }

        public RotateTransform RotateRenderTransform
        {
            get => (RotateTransform)GetValue(RotateRenderTransformProperty);
            set => SetValue(RotateRenderTransformProperty, value);
        }

        public TranslateTransform TranslateRenderTransform
        {
            get => (TranslateTransform)GetValue(TranslateRenderTransformProperty);
            set => SetValue(TranslateRenderTransformProperty, value);
        }
        #endregion

        #region Render Transformations
        /// <summary>
        /// The pen width OnRender uses for its own border rectangle. The rectangle also grows by
        /// twice this value in height.
        /// </summary>
        public double BlueBorderThickness = 0.3;
        /// <summary>
        /// Adds the border, control padding and document page padding on the left, then scales by
        /// the shape's expand/condense percentage. For example, 1 + 2 + 5 = 8 at 50% gives 4.
        /// </summary>
        public double LeftOffset
        {
            get
            {
                double offsetLeft = this.BorderThickness.Left + this.Padding.Left + this.Document.PagePadding.Left;
                if (this.RichTextShape != null)
                {
                    double expand = this.RichTextShape.UdfRichText.ExpandCondensePercentage / 100.0;
                    offsetLeft *= expand;
                }

                return offsetLeft;
            }
        }

        /// <summary>
        /// Unlike LeftOffset, this leaves out document page padding and is not scaled by the expand
        /// percentage.
        /// </summary>
        public double TopOffset
        {
            get
            {
                return this.BorderThickness.Top + this.Padding.Top;
            }
        }
        /// <summary>
        /// The third transform in the group built by the constructor, applied after the translate
        /// and rotate transforms.
        /// </summary>
        private TranslateTransform shiftTransform = new TranslateTransform();

        #endregion
        public Label ParentLabel { get; set; }

        /// <summary>
        /// Gives the text area inside the border, control padding and page padding. Left and right
        /// amounts are taken from the width, top and bottom amounts from the height.
        /// </summary>
        public Rect TextBounds
        {
            get
            {
                ITextRenderer textRenderer = RendererFactory.GetRenderer(RichTextShape.UdfRichText.TypeId) as ITextRenderer;
                Thickness whiteSpace = textRenderer.CalculateWhitespace(RichTextShape.UdfRichText);

                double vertPadding = this.Padding.Left + this.Padding.Right;
                double vertBorderSpace = this.BorderThickness.Left + this.BorderThickness.Right;
                double vertDocPadding = this.Document.PagePadding.Left + this.Document.PagePadding.Right;
                double horizPadding = this.Padding.Top + this.Padding.Bottom;
                double horizBorderSpace = this.BorderThickness.Top + this.BorderThickness.Bottom;
                double horizDocPadding = this.Document.PagePadding.Top + this.Document.PagePadding.Bottom;

                double offsetLeft = this.BorderThickness.Left + this.Padding.Left + this.Document.PagePadding.Left;
                double offsetTop = this.BorderThickness.Top + this.Padding.Top + this.Document.PagePadding.Top;

                // The fallback size used when the control has not been measured yet.
                double width = 10;
                double height = 5;

                // The renderer's top and bottom whitespace is added to the height and the top is
                // moved up by the top whitespace, so the rectangle covers the whitespace the
                // renderer reports.
                if (this.IsMeasureValid)
                {
                    width = this.ActualWidth - (vertPadding + vertBorderSpace + vertDocPadding);
                    height = this.ActualHeight - (horizPadding + horizBorderSpace + horizDocPadding);
                    height += whiteSpace.Top + whiteSpace.Bottom;
                    offsetTop -= whiteSpace.Top;
                }

                return new Rect(offsetLeft, offsetTop, width, height);
            }
        }
        /// <summary>
        /// Wires up the command blocks, zoom and size handlers, paste handling, the render
        /// transforms and the load/unload handlers. Dispose removes these subscriptions.
        /// </summary>
        public RichTextEditBox(IEditorSurface editor)
        {
            textAdorner = new EditRichTextAdorner(this);
            
            this.Background = Brushes.Transparent;
            this.EditorSurface = editor;

            #region Command Bindings
            //  Disable alignment, font size and indentation commands
            this.CommandBindings.Add(new CommandBinding(EditingCommands.AlignJustify, null, this.BlockTheCommand));
            //  Disable EditingCommands.ToggleSubscript as it is causing issues with custom sup/sub script code
            this.CommandBindings.Add(new CommandBinding(EditingCommands.ToggleSubscript, null, this.BlockTheCommand));
            // The blocked commands have no Executed handler; BlockTheCommand reports them as not
            // executable, so this box never runs them.
            this.CommandBindings.Add(new CommandBinding(EditingCommands.ToggleSuperscript, null, this.BlockTheCommand));
            this.CommandBindings.Add(new CommandBinding(EditingCommands.IncreaseFontSize, null, this.BlockTheCommand));
            this.CommandBindings.Add(new CommandBinding(EditingCommands.DecreaseFontSize, null, this.BlockTheCommand));
            this.CommandBindings.Add(new CommandBinding(EditingCommands.IncreaseIndentation, null, this.BlockTheCommand));
            this.CommandBindings.Add(new CommandBinding(EditingCommands.DecreaseIndentation, null, this.BlockTheCommand));
            this.CommandBindings.Add(new CommandBinding(EditingCommands.ToggleNumbering, null, this.BlockTheCommand));
            this.CommandBindings.Add(new CommandBinding(EditingCommands.ToggleBullets, null, this.BlockTheCommand));
            this.CommandBindings.Add(new CommandBinding(EditingCommands.EnterLineBreak, null, this.BlockTheCommand));

            // CTRL + Y, CTRL + Z are handled by us in KeyOperationsController.
            this.CommandBindings.Add(new CommandBinding(ApplicationCommands.Undo, null, this.BlockTheCommand));
            this.CommandBindings.Add(new CommandBinding(ApplicationCommands.Redo, null, this.BlockTheCommand));
            #endregion

            ((this.EditorSurface as EditorSurface) as EditorSurface).ZoomFactorChanged += RichTextEditBox_ZoomFactorChanged;
            
            // A size change while the box has keyboard focus reapplies the zoom correction to the
            // caret.
            this.SizeChanged += new SizeChangedEventHandler(RichTextEditBox_LayoutUpdated);
            // Every paste goes through OnPaste, which can cancel it and sets flags for the
            // following OnTextChanged.
            pastingHandler = (o, e) => OnPaste(e);
            DataObject.AddPastingHandler(this, pastingHandler);
            RotateRenderTransform = new RotateTransform();
            TranslateRenderTransform = new TranslateTransform();
            // The group applies translate, then rotate, then shift. SetControlSize changes the
            // translate Y for vertical alignment, and CalculateTextBounds uses only the rotation.
            TransformGroup transformGroup = new TransformGroup();
            transformGroup.Children.Add(TranslateRenderTransform);
            transformGroup.Children.Add(RotateRenderTransform);
            transformGroup.Children.Add(shiftTransform);
            this.RenderTransform = transformGroup;

            FocusVisualStyle = null;
            isTextPasted = false;
            this.Loaded += OnLoaded;
            this.Unloaded += RichTextEditBox_Unloaded;

            // With this default, edits that push text off the label are accepted. A caller must
            // set it to false to get rollback.
            IsTextAllowedOffLabel = true;
        }

        #region Paste Operations (Strips text's variable formatting before pasting)
        /// <summary>
        /// Handles rich text or plain text on the clipboard the same way: it reads the plain-text
        /// form and loads it into the selection as DataFormats.Text, so all formatting is dropped.
        /// Other clipboard types do nothing.
        /// </summary>
        public void PasteTextWithoutFormatting()
        {
            // Copy type we had on clipboard
            var type = ClipboardHelper.GetClipboardContentType();

            // Only using text and rich text
            if ((type & ClipboardTypes.RichText) == ClipboardTypes.RichText ||
                (type & ClipboardTypes.Text) == ClipboardTypes.Text)
            {
                // Retrieve our clipboard as plain text and push it into a memorystream
                var text = ClipboardHelper.GetDataFromClipboard(ClipboardTypes.Text).ToString();
                // The text is encoded with Encoding.Default before loading, so the stream and the
                // Text format decoder use the same system code page.
                MemoryStream m = new MemoryStream(Encoding.Default.GetBytes(text));

                // Load and convert our text
                Selection.Load(m, DataFormats.Text);

                // Set caret position to end of selected text
                Selection.Select(Selection.End, Selection.End);
            }
        }
        #endregion
        /// <summary>
        /// For centre or bottom alignment, returns the shape's stored height in dots when that is
        /// taller than the measured text. Otherwise it returns Height plus the _paddingTop that
        /// SetControlSize took off. Top alignment, or a missing shape or renderer, returns Height
        /// unchanged.
        /// </summary>
        public double GetControlActualHeight()
        {
            RichTextEntity entity = RichTextShape?.UdfRichText;
            if (entity != null)
            {
                // Only these two alignments have a _paddingTop that may need adding back.
                if (entity.VerticalTextAlignment == VerticalAlignment.Center || entity.VerticalTextAlignment == VerticalAlignment.Bottom)
                {
                    if (RendererFactory.GetRenderer(entity.TypeId) is ITextRenderer renderer)
                    {
                        System.Windows.Size textSize = renderer.Measure(entity, Document);
                        if (entity.Height.InchesToDots() > textSize.Height)
                        {
                            return entity.Height.InchesToDots();
                        }
                            
                        else
                        {
                            return Height + _paddingTop;
                        }
                    }
                }
            }

            return Height;
        }

        /// <summary>
        /// Adds "n. " to each non-empty paragraph, counting only non-empty ones. For "A", "", "B"
        /// the result is "1. A", "", "2. B". A paragraph that already starts with the expected
        /// prefix is left as it is but still advances the count, so running this twice does not
        /// number twice.
        /// </summary>
        public void EnumerateParagraphsOfText()
        {
            TextRange text = new TextRange(Document.ContentStart, Document.ContentEnd);
            int i = 1;
            for (int x = 0; x < Document.Blocks.OfType<Paragraph>().Count(); x++)
            {
                Block paragraph = Document.Blocks.ElementAt(x);
                TextRange paraText = new TextRange(paragraph.ContentStart, paragraph.ContentEnd);
                if (paraText.Text != string.Empty && !paraText.Text.StartsWith(((i).ToString()) + ". "))
                {
                    paraText.Text = i.ToString() + ". " + paraText.Text;
                    i++;
                }
                else if (paraText.Text != string.Empty)
                    i++;
            }
        }

        /// <summary>
        /// Removes the "n. " prefix when it matches the running count of non-empty paragraphs. The
        /// prefix is the digits plus two characters, so "10. X" loses four characters. A paragraph
        /// whose number does not match keeps its text but still advances the count.
        /// </summary>
        public void RemoveEnumerationOfParagraphsOfText()
        {
            TextRange text = new TextRange(Document.ContentStart, Document.ContentEnd);
            int i = 1;
            for (int x = 0; x < Document.Blocks.OfType<Paragraph>().Count(); x++)
            {
                Block paragraph = Document.Blocks.ElementAt(x);
                TextRange paraText = new TextRange(paragraph.ContentStart, paragraph.ContentEnd);
                if (paraText.Text != string.Empty)
                { 
                    if (paraText.Text.StartsWith((i.ToString()) + ". "))
                    {
                        paraText.Text = paraText.Text.Remove(0, i.ToString().Length + 2);
                    }
                    i++;
                }
            }
        }

        /// <summary>
        /// Turns a point in control coordinates into a caret position in two passes. First it picks
        /// a paragraph by vertical midlines, then a character by horizontal midlines, using widths
        /// scaled by the expand percentage.
        /// </summary>
        public void UpdateCaretPosition(Point point)
        {
            TextPointer textPointer = Document.ContentStart;
            double lineTop = this.Padding.Top;
            Paragraph lineParagraph = null;

            // find the last paragraph the mouse was in
            foreach (Paragraph paragraph in Document.Blocks.OfType<Paragraph>())
            {
                Paragraph lastPara = Document.Blocks.OfType<Paragraph>().Last();
                lineParagraph = paragraph;
                // Each paragraph is measured alone with MeasureParagraph. A point below every
                // paragraph's midline leaves the last paragraph selected.
                Size paraSize = MeasureParagraph(paragraph);
                double halfParaHeight = paraSize.Height / 2;

                // compare to middle of paragraph in case people are only resizing the mouse
                // a little to indicate they want past the end of the paragraph
                if (point.Y <= lineTop + halfParaHeight)
                    break;

                // The running top starts at Padding.Top and grows by each paragraph's full height.
                lineTop += paraSize.Height;
            }

            // parse through each character in that last paragraph to find where we were last
            if (lineParagraph != null)
            {
                textPointer = lineParagraph.ContentStart;
                double lineLeft = 0;

                // Each key is the pointer just after a character, with that character's unscaled
                // width as the value.
                Dictionary<TextPointer, double> textPointerToWidth = this.GetCharacterWidthsForText(lineParagraph);
                double expand = this.RichTextShape.UdfRichText.ExpandCondensePercentage / 100.0;

                // compare to middle of character in case people are only resizing the mouse
                // a little to indicate they want past the end of the paragraph
                foreach (KeyValuePair<TextPointer, double> pair in textPointerToWidth)
                {
                    // For example, with two characters 10 wide at 100% and X = 12: 12 is past the
                    // first midline at 5, so the caret moves after the first character and
                    // lineLeft becomes 10. 12 is not past the second midline at 15, so the loop
                    // stops with the caret after the first character.
                    double characterWidth = pair.Value * expand;
                    double halfCharWidth = characterWidth / 2;

                    // stop when we are past the mouse's x position
                    if (point.X <= lineLeft + halfCharWidth)
                        break;

                    textPointer = pair.Key;
                    lineLeft += characterWidth;
                }
            }

            // Until the loop advances, the caret stays at the start of the chosen paragraph, or at
            // document start if there are no paragraphs.
            CaretPosition = textPointer;
            // Cleared so that the next size change while focused reapplies the zoom scale to the
            // caret.
            _zoomUpdatesAreAppliedToCursor = false;
        }

        /// <summary>
        /// Measures the document with the shape's renderer and places it at LeftOffset and
        /// TopOffset. It then takes the bounding box under the rotation transform only and moves it
        /// by the control's Canvas position. A NaN Canvas coordinate counts as 0.
        /// </summary>
        public Rect CalculateTextBounds(RichTextDocument document, bool clearWidthIfEmpty)
        {
            System.Windows.Size size = (RendererFactory.GetRenderer(RichTextShape.UdfRichText.TypeId) as ITextRenderer).Measure(RichTextShape.UdfRichText, document);
            if (clearWidthIfEmpty && document.IsEmpty)
            {
                size.Width = 0;
            }

            var offset = new Point(LeftOffset, TopOffset);
            var offsetBounds = RotateRenderTransform.TransformBounds(new Rect(offset, size));

            var left = Canvas.GetLeft(this);
            var top = Canvas.GetTop(this);

            // Canvas.GetLeft and GetTop return NaN when no position was set, which would otherwise
            // make the whole rectangle NaN.
            offsetBounds.X += double.IsNaN(left) ? 0 : left;
            offsetBounds.Y += double.IsNaN(top) ? 0 : top;
            return offsetBounds;
        }

        // Save a reference to if backspace or delete key was pressed. This is going to be used
        // on the OnPreviewKeyUp event because at this point, text length will not have prior
        // values because it wasn't updated yet, therefore, we can detect special behaviours
        // on text manipulation in here.
        public void HandlePreviewKeyDown(KeyEventArgs e)
        {
            this.OnPreviewKeyDown(e);
        }

        #region OnPreviewKeyDown
        /// <summary>
        /// Order matters here. The flags are recorded first, then the lost-focus handler runs, then
        /// the parent container may handle the key. Template navigation runs only while the event
        /// is still unhandled, and only when the box is not in line mode and edits a template field
        /// outside template editing.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);

            if (e.Key == Key.Delete)
            {
                deleteKeyWasPressed = true;
            }

            // Return shares the backspace flag, so OnTextChanged's vertical-input and font-size
            // handling also runs after a paragraph break.
            if (e.Key == Key.Back || e.Key == Key.Return)
            {
                backspaceKeyWasPressed = true;
            }

            // Lose focus when return key is pressed, so that parent knows about user done editing.
            if (e.Key == Key.Return || e.Key == Key.Tab || e.Key == Key.Up || e.Key == Key.Down)
            {
                // Calls the LostFocus override directly with a synthesised event. Keyboard focus
                // does not actually move, but handlers watching LostFocus learn that editing is
                // done.
                this.OnLostFocus(new RoutedEventArgs(LostFocusEvent, this));
            }

            IShapeContainer container = RichTextShape?.ParentGroup;
            // Backspace reaches the container only when the entity's text is empty; see
            // CanLetContainerHandleKeyPress.
            if (container != null && CanLetContainerHandleKeyPress(e))
            {
                container.HandleKeyPress(e);
            }

            if (!e.Handled)
            {
                if (RichTextShape != null && !EditorSurface.IsLineMode)
                {
                    if (!EditorSurface.IsEditingTemplate && RichTextShape.UdfRichText.IsTemplate)
                    {
                        if (e.Key == Key.Return)
                        {
                            // Return in the last paragraph leaves the field for the element below.
                            // In any other paragraph it is turned into a Down key, so Enter moves
                            // between existing template lines and never adds one.
                            if (CaretPosition.Paragraph == Document.Blocks.LastOrDefault())
                            {
                                this.EditorSurface.MoveToElementBelow();
                            }
                            else
                            {
                                var keyEvent = Key.Down;
                                var currentFocus = Keyboard.FocusedElement;
                                // Raises PreviewKeyDown and then, if unhandled, KeyDown on the
                                // focused element. This mirrors the tunnel-then-bubble pair a real
                                // Down key would produce.
                                var keyDownEvent = new KeyEventArgs(Keyboard.PrimaryDevice, PresentationSource.FromVisual(currentFocus as Visual), 0, keyEvent) { RoutedEvent = Keyboard.PreviewKeyDownEvent };
                                currentFocus.RaiseEvent(keyDownEvent);
                                if (!keyDownEvent.Handled)
                                {
                                    keyDownEvent.RoutedEvent = Keyboard.KeyDownEvent;
                                    currentFocus.RaiseEvent(keyDownEvent);
                                }
                            }

                            e.Handled = true;
                        }

                        // Arrow keys at the document's outer edges move focus to the neighbouring
                        // element on the editor surface instead of moving the caret.
                        if (e.Key == Key.Down && CaretPosition.Paragraph == Document.Blocks.LastOrDefault())
                        {
                            this.EditorSurface.MoveToElementBelow();
                            e.Handled = true;
                        }

                        if (e.Key == Key.Right && CaretPosition.Paragraph == Document.Blocks.LastOrDefault() && IsCaretAtEndOfText)
                        {
                            this.EditorSurface.MoveToElementAtRight();
                            e.Handled = true;
                        }

                        if (e.Key == Key.Up && CaretPosition.Paragraph == Document.Blocks.FirstOrDefault())
                        {
                            this.EditorSurface.MoveToElementAbove();
                            e.Handled = true;
                        }

                        if (e.Key == Key.Left && CaretPosition.Paragraph == Document.Blocks.FirstOrDefault() && IsCaretAtBeginningOfText)
                        {
                            this.EditorSurface.MoveToElementAtLeft();
                            e.Handled = true;
                        }
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Returning null turns off layout clipping, so the translated and rotated text and the
        /// border drawn in OnRender stay visible outside the layout slot.
        /// </summary>
        protected override Geometry GetLayoutClip(Size layoutSlotSize)
        {
            base.GetLayoutClip(layoutSlotSize);
            return null;
        }

        #region OnTextChanged
        /// <summary>
        /// Runs the whole edit pipeline after each change. In order: change and suppression checks,
        /// baseline check, template paragraph restore, paste cleanup, the rollback decision,
        /// line-mode commit, auto-fit, resize, and the backspace font-size repair. Several steps
        /// edit the document inside DeclareChangeBlock so the edits are grouped.
        /// </summary>
        protected override void OnTextChanged(System.Windows.Controls.TextChangedEventArgs e)
        {
            // Returns early when a fresh save compares equal to the snapshot kept from the last
            // pass. Re-entrant changes that leave the content the same then do no work.
            if (SavedRichTextDocument == Document.Save())
            {
                return;
            }

            var zoneContainer = RichTextShape?.LabelEntity?.Parent as ZoneContainerEntity;
            // The surface's suppression flag is honoured only outside a wiremarked zone container.
            // Text in such a container is always processed.
            if (zoneContainer == null || !zoneContainer.IsWiremarked)
            {
                if (EditorSurface.SelectionProperties.SuppressOnTextChanged)
                {
                    return;
                }
            }

            base.OnTextChanged(e);

            if (RichTextShape == null)
            {
                return;
            }

            // When CheckBaseline returns true it has already corrected the live document, and the
            // rest of this pass is skipped.
            if (CheckBaseline())
            {
                return;
            }

            // Keeps page padding in step with the italic-caret setting. The right padding is set
            // to the same value, and top and bottom to 0.
            if (Document.PagePadding.Left != DocumentPagePaddingWidth)
            {
                Document.PagePadding = new Thickness(DocumentPagePaddingWidth, 0, DocumentPagePaddingWidth, 0);
            }

            #region nested flowdocument disallow
            // For a template field edited outside template editing, pasted text is split into one
            // character per paragraph when vertical input is on. Otherwise paragraphs missing
            // against the template value are rebuilt from it, so the user cannot delete template
            // lines.
            if (!EditorSurface.IsEditingTemplate && RichTextShape.UdfRichText.IsTemplate)
            {
                if (RichTextShape.UdfRichText.IsVerticalInputEnabled && isTextPasted)
                {
                    VerticalizePastedText();
                }
                
                if (!RichTextShape.UdfRichText.IsVerticalInputEnabled)
                {
                    while (Document.Blocks.Count < RichTextShape.UdfRichText.Value.Paragraphs.Count)
                    {
                        Paragraph para = new Paragraph();
                        RichTextShape.Value.Paragraphs[Document.Blocks.Count].CopyTo(para);
                        Document.Blocks.Add(para);
                    }
                }
            }
            #endregion

            #region Measure EditBox
            // Runs once after a paste. Trailing empty paragraphs are removed only when the caret
            // is at the end of the text, and at least one block always remains.
            if (DoEmptyLineCleanup)
            {
                DoEmptyLineCleanup = false;
                if (IsCaretAtEndOfText)
                {
                    using (DeclareChangeBlock())
                    {
                        bool done = false;
                        while (!done && Document.Blocks.Count > 1)
                        {
                            done = true;
                            var para = Document.Blocks.LastBlock as Paragraph;
                            if (para != null && string.IsNullOrEmpty(new TextRange(para.ContentStart, para.ContentEnd).Text))
                            {
                                Document.Blocks.Remove(para);
                                done = false;
                            }
                        }
                    }
                }

                // Line mode allows a single paragraph. The pasted text is collapsed and the
                // selection is moved by the change in document length. For example, an end offset
                // of 20 becoming 16 moves a selection at 18 to 14.
                if (EditorSurface.IsLineMode && Document.Blocks.Count > 1)
                {
                    int currentSelectionStart = Document.ContentStart.GetOffsetToPosition(Selection.Start);
                    int currentSelectionEnd = Document.ContentStart.GetOffsetToPosition(Selection.End);
                    int currentDocumentEnd = Document.ContentStart.GetOffsetToPosition(Document.ContentEnd);
                    RichTextDocument temp = Document.Save();
                    temp.CollapseDownToOneParagraph();
                    FlowDocument flowDocument = temp.ToFlowDocument();
                    using (DeclareChangeBlock())
                    {
                        // Each Add moves the first block out of flowDocument and into this
                        // document, which is what ends the loop. The same rebuild is used after
                        // RTF pastes and in UndoLastKey.
                        temp.CopyTo(Document);
                        Document.Blocks.Clear();
                        while (flowDocument.Blocks.Count > 0)
                        {
                            Document.Blocks.Add(flowDocument.Blocks.FirstBlock);
                        }
                    }
                    int newDocumendEnd = Document.ContentStart.GetOffsetToPosition(Document.ContentEnd);
                    currentSelectionStart += newDocumendEnd - currentDocumentEnd;
                    currentSelectionEnd += newDocumendEnd - currentDocumentEnd;
                    var newSelectionStart = Document.ContentStart.GetPositionAtOffset(currentSelectionStart, LogicalDirection.Forward);
                    var newSelectionEnd = Document.ContentStart.GetPositionAtOffset(currentSelectionEnd, LogicalDirection.Forward);
                    if (newSelectionStart != null && newSelectionEnd != null)
                    {
                        Selection.Select(newSelectionStart, newSelectionEnd);
                    }
                }
            }

            // After an RTF paste, tables become plain text and line spacing is rounded. The
            // document is then rebuilt, and the old selection is found again by character count
            // rather than by symbol offset.
            if (UserPastedRtfText)
            {
                UserPastedRtfText = false;
                // The selection is recorded as counts of visible characters, because rebuilding
                // changes the element structure and so the symbol offsets.
                int currentSelectionStart = new TextRange(Document.ContentStart, Selection.Start).Text.Length;
                int currentSelectionLenght = Selection.Text.Length;

                // Tables are converted before saving, so the rebuilt document holds only paragraph
                // content.
                int tableCount = Document.Blocks.Where(x => x is Table).Count();
                if (tableCount > 0)
                {
                    Document.ConvertTableToText();
                }

                RichTextDocument temp = Document.Save();
                NormalizeLinSpacingValues(temp);
                FlowDocument flowDocument = temp.ToFlowDocument();
                using (DeclareChangeBlock())
                {
                    temp.CopyTo(Document);
                    Document.Blocks.Clear();
                    while (flowDocument.Blocks.Count > 0)
                    {
                        Document.Blocks.Add(flowDocument.Blocks.FirstBlock);
                    }

                    // We need to redo the selection stuff with Runs in mind,
                    // otherwise we get this nasty user experience after pasting
                    TextPointer selectionStart = null;
                    TextPointer selectionEnd = null;
                    int currentTextSize = 0;
                    int step = 0;

                    // Steps one symbol at a time until the text before the pointer reaches the
                    // recorded start length. Element tags take offsets without adding text, so the
                    // pointer can land past several tags.
                    selectionStart = Document.ContentStart.GetPositionAtOffset(step);
                    while (currentTextSize < currentSelectionStart && selectionStart != null)
                    {
                        step += 1;
                        selectionStart = Document.ContentStart.GetPositionAtOffset(step);
                        if (selectionStart != null)
                        {
                            currentTextSize = new TextRange(Document.ContentStart, selectionStart).Text.Length;
                        }
                    }

                    if (selectionStart != null)
                    {
                        currentTextSize = 0;
                        step = 0;

                        // Same search for the end, counting characters from the new start until
                        // the recorded selection length is covered.
                        selectionEnd = selectionStart.GetPositionAtOffset(step);
                        while (currentTextSize < currentSelectionLenght && selectionEnd != null && selectionStart != null)
                        {
                            step += 1;
                            selectionEnd = selectionStart.GetPositionAtOffset(step);
                            if (selectionEnd != null)
                            {
                                currentTextSize = new TextRange(selectionStart, selectionEnd).Text.Length;
                            }
                        }
                    }

                    if (selectionStart != null && selectionEnd != null)
                    {
                        Selection.Select(selectionStart, selectionEnd);
                    }
                }

                // A stacked text parent is redrawn so its other lines follow the rebuilt content.
                IStackedTextShape stackedTextShape = RichTextShape.ParentGroup as IStackedTextShape;
                if (stackedTextShape != null)
                {
                    stackedTextShape.Draw();
                }
            }
            #endregion

            // The snapshot is refreshed before any rollback, so the early-exit check at the top of
            // this method compares against the post-paste content.
            RichTextDocument currentTextValue = Document.Save();
            SavedRichTextDocument = currentTextValue;
            if (isTextPasted)
            {
                VerticalizePastedText();
            }
            // For vertical templates, the off-label check below measures a version with characters
            // stacked vertically, not the raw document.
            if (this.RichTextShape.UdfRichText.IsVerticalInputEnabled && RichTextShape.UdfRichText.IsTemplate)
            {
                currentTextValue = TextManipulationUtilities.VerticalizeText(currentTextValue);
            }

            var selectionProperties = EditorSurface.SelectionProperties.RichTextProperties;
            // True when the pending selection properties switch vertical input off while the
            // original value had it on. That transition never triggers a rollback.
            bool isVerticalInputEnabledChangedTo = 
                selectionProperties.IsVerticalInputEnabled.HasValue &&
                selectionProperties.IsVerticalInputEnabled.Value == false &&
                selectionProperties.Original.IsVerticalInputEnabled.HasValue &&
                selectionProperties.Original.IsVerticalInputEnabled.Value;
            
            
            // true when we allow it to populate the outside region of shape(in zoomed area)
            bool undoing = IsTextOffTheLabel(currentTextValue, true, out Rect textBounds) && !skipUndo;
            // A rollback needs the text to have grown off the label and skipUndo to be false. The
            // two overrides that follow can still cancel it.
            undoing = isVerticalInputEnabledChangedTo ? false : undoing;
            
            if (this.IsTextAllowedOffLabel)
            {
                undoing = false;
            }
            // skipUndo affects only a single pass.
            skipUndo = false;
            int? caretPositionIndex = null;
            if (this.RichTextShape.UdfRichText.IsVerticalInputEnabled)
            {
                // In vertical input, a Delete or Backspace that leaves neighbouring characters on
                // the same line is rejected. The caret then goes to the start of the next line for
                // Delete, or to the current line start plus half a paragraph break for Backspace.
                if (deleteKeyWasPressed || backspaceKeyWasPressed)
                {
                    if (!TextManipulationUtilities.AreAdjacentCharactersSeparatedByNewLine(this.Document, this.CaretPosition))
                    {
                        undoing = true;
                        caretPositionIndex = deleteKeyWasPressed ? 
                            this.CaretPosition.DocumentStart.GetOffsetToPosition(CaretPosition.GetLineStartPosition(1) ?? CaretPosition.DocumentEnd) :
                            backspaceKeyWasPressed ? this.CaretPosition.DocumentStart.GetOffsetToPosition(CaretPosition.GetLineStartPosition(0)) + ParagraphBreakLength / 2 : caretPositionIndex;
                    }
                    // Only the delete flag is cleared here. The backspace flag stays set for the
                    // font-size repair at the end of this method.
                    deleteKeyWasPressed = false;
                }
            }
            // The rollback restores LastValidText and the saved selection, then moves the caret to
            // the offset computed above if there is one.
            if (undoing)
            {
                using (DeclareChangeBlock())
                {
                    this.UndoLastKey();
                    if (caretPositionIndex.HasValue)
                    {
                        this.CaretPosition = this.CaretPosition.DocumentStart.GetPositionAtOffset(caretPositionIndex.Value, LogicalDirection.Forward);
                    }
                }
            }

            using (DeclareChangeBlock())
            {
                // If we are in line mode, then we need to copy the changes to other richtext boxes:
                if (e.Changes.Count > 0)
                {
                    // When CommitChangeForLineMode reports a change in line count, the base
                    // handler runs a second time so listeners see the reshaped content.
                    if (this.CommitChangeForLineMode())
                    {
                        base.OnTextChanged(e);
                    }
                }
            }

            // Wrapped auto-fit text is refitted only when the content differs from the last
            // accepted version and the change list is not empty.
            if (RichTextShape.IsWrapText && RichTextShape.AutoFit && !EditorSurface.IsLineMode && LastValidText != Document.Save())
            {
                using (DeclareChangeBlock())
                {
                    if (e.Changes.Count > 0)
                    {
                        AutoSizeWrapTextToContainer();
                    }
                }
            }

            using (DeclareChangeBlock())
            {
                if (RichTextShape == null)
                {
                    return;
                }

                if (RichTextShape.UdfRichText.IsVerticalInputEnabled)
                {
                    if (e.Changes.Any(c => c.AddedLength > 0))
                    {
                        var updatedRichTextDocument = Document.Save();
                        // A single paragraph after insertion sets skipUndo, so the next pass does
                        // not roll back the edit.
                        skipUndo = updatedRichTextDocument.Paragraphs.Count == 1;
                        // Splits the caret's paragraph, or the first block when the caret has
                        // none, into one paragraph per character.
                        VerticalizeElement(CaretPosition.Paragraph ?? Document.Blocks.First() as Paragraph);
                    }
                }
                // May roll back the edit itself. Its result replaces the earlier rollback decision
                // when choosing whether to advance LastValidText.
                AutoFitNoWrapValidation(out undoing, textBounds);
            }

            // Only an accepted edit becomes the new rollback baseline.
            if (!undoing)
            {
                LastValidText = Document.Save();
            }

            SetControlSize();

            if (backspaceKeyWasPressed)
            {
                // We need to fix the issue when removing the first letter and it's fontsize change
                backspaceKeyWasPressed = false;
                // Re-applies the font size of the next character across the caret position, so
                // deleting the first letter does not change the size of the text that follows. The
                // selection is collapsed back to the caret afterwards.
                TextPointer caretInsertionPosition = CaretPosition.GetNextInsertionPosition(LogicalDirection.Forward) ?? CaretPosition;

                if (caretInsertionPosition != null)
                {
                    object oldFontSize = new TextRange(caretInsertionPosition, caretInsertionPosition).GetPropertyValue(TextElement.FontSizeProperty);
                    Selection.Select(caretInsertionPosition, CaretPosition);
                    Selection.ApplyPropertyValue(Control.FontSizeProperty, oldFontSize);
                    Selection.Select(CaretPosition, CaretPosition);
                }
            }

            // Queued at Loaded priority so the adorner redraws after layout has taken the new size
            // into account.
            this.Dispatcher.BeginInvoke(new Action(this.textAdorner.InvalidateVisual), DispatcherPriority.Loaded);
        }
        #endregion
        /// <summary>
        /// Lets the parent container handle every key except Backspace, which reaches the container
        /// only when the entity's stored text is empty.
        /// </summary>
        private bool CanLetContainerHandleKeyPress(KeyEventArgs e)
        {
            return e.Key != Key.Back || (RichTextShape.LabelEntity as RichTextEntity).Value.Text == string.Empty;
        }

        #region Baseline
        /// <summary>
        /// First runs TextBaselineTools.CheckBaseline on a copy of the document. If that returns
        /// false, this returns false and OnTextChanged continues. Otherwise, when the corrected
        /// copy would not push text off the label, the same check runs on the live document and
        /// this returns true. When it would, the live document is left as is and this returns
        /// false.
        /// </summary>
        private bool CheckBaseline()
        {
            using (DeclareChangeBlock())
            {
                FlowDocument currentColor = Document.Save().ToFlowDocument();
                if (!TextBaselineTools.CheckBaseline(currentColor))
                {
                    return false;
                }

                RichTextDocument textDocument = currentColor.Save();
                bool result = IsTextOffTheLabel(textDocument, true, out Rect _) && !skipUndo;
                if (!result)
                {
                    TextBaselineTools.CheckBaseline(Document);
                }

                return !result;
            }
        }
        #endregion

        /// <summary>
        /// Breaks the paragraph after every non-empty run except the last, working backwards from
        /// the end. It then splits each inline into one paragraph per character.
        /// </summary>
        private static void VerticalizeElement(Paragraph paragraph)
        {
            var inlines = paragraph.Inlines.ToArray();
            // Reverse().Skip(1) drops the last non-empty run in document order, so no break is
            // added after the final run.
            var nonEmptyInlines = inlines.OfType<Run>().Where(x => !string.IsNullOrEmpty(x.Text)).Reverse().Skip(1);
            foreach (var inline in nonEmptyInlines)
            {
                inline.ElementEnd.InsertParagraphBreak();
            }

            foreach (var inline in inlines)
            {
                VerticalizeElement(inline);
            }
        }

        /// <summary>
        /// Finds the first and last insertion positions inside the element and does nothing when
        /// they do not span any content.
        /// </summary>
        private static void VerticalizeElement(TextElement text)
        {
            TextPointer startPoint = text.ElementStart.GetNextInsertionPosition(LogicalDirection.Forward), end = text.ElementEnd.GetNextInsertionPosition(LogicalDirection.Backward);
            if (startPoint.GetOffsetToPosition(end) <= 0)
            {
                return;
            }

            // Walks backwards from the position before the last character, inserting a paragraph
            // break at each insertion position until it reaches the first character. Working
            // backwards keeps the start pointer valid.
            end = end.GetNextInsertionPosition(LogicalDirection.Backward);
            while (startPoint.GetOffsetToPosition(end) > 0)
            {
                end.InsertParagraphBreak();
                end = end.GetNextInsertionPosition(LogicalDirection.Backward);
            }
        }

        /// <summary>
        /// This method add newLines between adiacent characters as defined by TextManipulationUtilities.AreAdjacentCharactersSeparatedByNewLine method.
        /// if caretPosition is inside a run, we need to change paragraph of the run becasuse 
        /// rich text can not create new paragraph inside a run.
        /// </summary>
        private void VerticalizePastedText()
        {
            // Scans insertion positions from the document start up to the caret. It records the
            // symbol offset of each position whose neighbouring characters are not separated by a
            // newline. The scan also stops when there is no next position.
            TextPointer startCharacterPosition = this.CaretPosition.DocumentStart;
            var listOfPointerToBreak = new List<int>();
            while (startCharacterPosition.CompareTo(CaretPosition) <= 0)
            {
                if (!TextManipulationUtilities.AreAdjacentCharactersSeparatedByNewLine(Document, startCharacterPosition))
                {
                    listOfPointerToBreak.Add(this.CaretPosition.DocumentStart.GetOffsetToPosition(startCharacterPosition));
                }

                startCharacterPosition = startCharacterPosition.GetNextInsertionPosition(LogicalDirection.Forward);
                if (startCharacterPosition is null)
                {
                    break;
                }
            }

            isTextPasted = false;
            if (listOfPointerToBreak.Any())
            {
                using (DeclareChangeBlock())
                {
                    for (int i = 0; i < listOfPointerToBreak.Count; i++)
                    {
                        // Each earlier break shifts later offsets by ParagraphBreakLength. For
                        // example, recorded offsets 3 and 5 get breaks at 3 and at 5 + 4 = 9.
                        int valueToCorrect = listOfPointerToBreak[i] + ParagraphBreakLength * i;
                        var nextPointer = this.CaretPosition.DocumentStart.GetPositionAtOffset(valueToCorrect);
                        if (nextPointer != null)
                        {
                            nextPointer.InsertParagraphBreak();
                        }
                    }

                    // For templates, extra trailing blocks are removed until the block count
                    // matches the template's paragraph count, with or without new breaks.
                    if (RichTextShape.UdfRichText.IsTemplate)
                    {
                        while (this.Document.Blocks.Count > RichTextShape.UdfRichText.Value.Paragraphs.Count)
                        {
                            this.Document.Blocks.Remove(this.Document.Blocks.LastOrDefault());
                        }
                    }
                }
            }
            else if (RichTextShape.UdfRichText.IsTemplate)
            {
                using (DeclareChangeBlock())
                {
                    while (this.Document.Blocks.Count > RichTextShape.UdfRichText.Value.Paragraphs.Count)
                    {
                        this.Document.Blocks.Remove(this.Document.Blocks.LastOrDefault());
                    }
                }
            }
            isTextPasted = false;
        }

        /// <summary>
        /// Reports whether an edit pushed the text off the label. It is true only when the text is
        /// out of bounds and also grew in width or height compared with LastValidText, so edits
        /// that shrink the text are never rejected. With considerAutoFit, auto-fit shapes are never
        /// reported as off the label.
        /// </summary>
        private bool IsTextOffTheLabel(RichTextDocument document, bool considerAutoFit, out Rect textBounds)
        {
            IStackedTextShape stackedTextShape = RichTextShape.ParentGroup as IStackedTextShape;

            IRenderer renderer = RendererFactory.GetRenderer(RichTextShape.UdfRichText.TypeId);
            System.Windows.Size before = renderer.Measure(RichTextShape.UdfRichText, this.LastValidText);
            System.Windows.Size after = renderer.Measure(RichTextShape.UdfRichText, document);
            textBounds = CalculateTextBounds(document, true);
            // A stacked shape that can lengthen its repeat area to fit the new size does so. The
            // label surface is redrawn, and the text counts as fitting.
            if (stackedTextShape != null && EditorSurface.CanAutoUpdateRepeatLength() && stackedTextShape.SizeLengthToFitTextShape(RichTextShape, after))
            {
                EditorSurface.GetLabelSurfaceFromLabelNumber(RichTextShape.OwnerLabelNumber).InvalidateVisual();
                return false;
            }

            bool textWithinBounds = true;
            // Bounds are checked only when the parent label constrains objects and the bounds are
            // valid. Otherwise the text counts as within bounds.
            if (!textBounds.IsNaN() && ParentLabel.ConstrainObjectsOnLabel)
            {
                textWithinBounds = RichTextShape.IsTextInsideContainer(textBounds);
            }

            // For example, text measuring 100x20 both before and after is not reported even when
            // outside the container, because it did not grow.
            return (considerAutoFit ? !textWithinBounds && !RichTextShape.AutoFit : !textWithinBounds) && (after.Width > before.Width || after.Height > before.Height);
        }
        /// <summary>
        /// Tests whether one more line would fit by adding a paragraph break to a copy of the
        /// document. It runs the off-label test with auto-fit ignored and does not touch the live
        /// document.
        /// </summary>
        private bool IsNextCharOffTheLabel(RichTextDocument document, out Rect textBounds)
        {
            var flowDocument = document.ToFlowDocument();
            flowDocument.ContentEnd.InsertParagraphBreak();

            RichTextDocument background = flowDocument.Save();
            return this.IsTextOffTheLabel(background, false, out textBounds);
        }

        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new RichTextEditBoxAutomationPeer(this);
        }

        #region AutoFit
        /// <summary>
        /// Applies only to auto-fit, non-wrapping shapes whose content changed. It runs auto-fit
        /// and then decides whether the edit must be rolled back, reporting that through doUndo.
        /// </summary>
        private void AutoFitNoWrapValidation(out bool doUndo, Rect textBounds)
        {
            doUndo = false;
            if (!RichTextShape.AutoFit || RichTextShape.IsWrapText || LastValidText == Document.Save())
            {
                return;
            }
            using (DeclareChangeBlock())
            {
                IStackedTextShape stackedTextShape;
                // Any failure during auto-fit is logged, and the edit is rolled back instead of
                // being allowed to propagate.
                try
                {
                    AutoFitTextToContainer();
                }
                catch (Exception ex)
                {
                    PrintEngine.Logging.ProxyLogger.Instance.Error(ex);
                    doUndo = true;
                    UndoLastKey();
                    return;
                }
                // The bounds passed in were computed before auto-fit ran. The edit is rolled back
                // only when they lie outside the container, the selection font size is already 1
                // or less, and the text grew compared with LastValidText.
                if (!RichTextShape.IsTextInsideContainer(textBounds) && LastValidText != null)
                {
                    if ((((this.Parent as Label).EditorSurfaceProperties.SelectionProperties.FontProperties.FontSize <= 1)))
                    {
                        IRenderer renderer = RendererFactory.GetRenderer(RichTextShape.UdfRichText.TypeId);
                        System.Windows.Size before = renderer.Measure(RichTextShape.UdfRichText, LastValidText);
                        System.Windows.Size after = renderer.Measure(RichTextShape.UdfRichText, Document);
                        if (after.Width > before.Width || after.Height > before.Height)
                        {
                            doUndo = true;
                            UndoLastKey();
                            return;
                        }
                    }
                }
                // In wiremark mode, wiremarking is stopped and started again so it takes in the
                // refitted text.
                stackedTextShape = RichTextShape.ParentGroup as IStackedTextShape;
                if (stackedTextShape != null && stackedTextShape.IsWiremarkMode)
                {
                    stackedTextShape.GetZoneContainer().StopWireMark(false);
                    stackedTextShape.GetZoneContainer().StartWireMark();
                }
            }
        }
        #endregion

        #region OnSelectionChanged
        /// <summary>
        /// Saves the selection as offsets for later restoring. It keeps the caret off the final
        /// newline and out of zero-width placeholder runs, and tidies placeholders once the caret
        /// leaves them.
        /// </summary>
        protected override void OnSelectionChanged(RoutedEventArgs e)
        {
            // Skips the event when there is no selection object.
            if (Selection == null)
                return;

            base.OnSelectionChanged(e);

            // Text lengths up to each end are turned into offsets with GetCharacterOffsetAtLength,
            // the form RestoreSelection reads back with GetPointerAtCharacterOffset.
            string textSoFar = new TextRange(Document.ContentStart, Selection.Start).Text;
            LastValidSelectionStart = Document.GetCharacterOffsetAtLength(textSoFar.Length);
            string textTilSelectionEnd = new TextRange(Document.ContentStart, Selection.End).Text;
            LastValidSelectionEnd = Document.GetCharacterOffsetAtLength(textTilSelectionEnd.Length);

            // push the cursor in front of the newline - so any changes won't apply to the newline.
            Paragraph paragraph = Document.Blocks.LastBlock as Paragraph;
            if (paragraph != null)
            {
                Inline lastInline = paragraph.Inlines.LastInline;
                // A collapsed caret whose remaining text is only the final newline is moved to the
                // end of the last inline, unless it is already there or that inline is a baseline
                // run. Formatting changes then apply to that inline, not to the newline.
                if (Selection.IsEmpty &&
                   (new TextRange(Selection.End, Document.ContentEnd).Text == Environment.NewLine) &&
                   Selection.End.Parent != lastInline &&
                   lastInline != null && 
                   !TextBaselineTools.GetIsBaselineRun(lastInline))
                {
                    Selection.Select(lastInline.ContentEnd, lastInline.ContentEnd);
                }
            }

            if (this.Selection.IsEmpty)
            {

                TextPointer textPointer = this.Selection.End.GetNextInsertionPosition(LogicalDirection.Forward);
                if (textPointer is not null)
                {
                    Run nextRun = textPointer.Parent as Run;
                    if (nextRun is not null)
                    {
                        // When the next insertion position is inside a subscript/superscript
                        // placeholder run other than the current one, the caret moves into it. The
                        // early return skips the clean-up steps and leaves TextSelectionItem
                        // unchanged.
                        if (FontProperties.GetDummyRunForSupcriptSuperscript(nextRun) && nextRun != Selection.Start.Parent)
                        {
                            var newCaretPosition = nextRun.ElementStart.GetInsertionPosition(LogicalDirection.Forward);
                            this.CaretPosition = newCaretPosition;
                            return;
                        }
                    }
                }
            }

            Run run = Selection.Start.Parent as Run;

            if (run != null)
            {
                // Zero-width spaces are removed from the document only when the caret is in an
                // ordinary run.
                if (!FontProperties.GetDummyRunForSupcriptSuperscript(run))
                {
                    using (DeclareChangeBlock())
                    {
                        Document.RemoveZeroWidthSpace();
                    }
                }
                else if (!String.IsNullOrEmpty(run.Text) && run.Text != RichTextRun.ZeroWidthSpace)
                {
                    // A placeholder run that now holds real text stops being a placeholder, so it
                    // will not be cleared later.
                    FontProperties.SetDummyRunForSupcriptSuperscript(run, false);
                }
            }

            // TextSelectionItem exposes this same selection to callers.
            _textSelection = Selection;
        }
        #endregion

        #region MouseEnter
        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);

            // Save the tool in use because entering a shape being edited doesn't make much sense.
            ToolToRestoreOnMouseLeave = Label.CurrentTool;
            // While the mouse is over the box, the label's current tool is the text-edit tool.
            // OnMouseLeave restores the previous tool.
            Label.CurrentTool = ToolFactory.GetTool(TextEditTool.ToolGuid);
        }
        #endregion

        #region MouseLeave
        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            // When no tool was saved, the pointer tool becomes the current tool.
            if (ToolToRestoreOnMouseLeave != null)
            {
                Label.CurrentTool = ToolToRestoreOnMouseLeave;
                ToolToRestoreOnMouseLeave = null;
            }
            else
            {
                Label.CurrentTool = ToolFactory.GetTool(PointerTool.ToolGuid);
            }
        }
        #endregion


        /// <summary>
        /// Restores LastValidText only when it exists and differs from the current content. The
        /// document properties are copied, the blocks rebuilt, and the selection saved at the last
        /// selection change reapplied.
        /// </summary>
        protected void UndoLastKey()
        {
            if (LastValidText != null && LastValidText != this.Document.Save())
            {
                var flowDocument = LastValidText.ToFlowDocument();
                LastValidText.CopyTo(Document);
                Document.Blocks.Clear();
                while (flowDocument.Blocks.Count > 0)
                {
                    Document.Blocks.Add(flowDocument.Blocks.FirstBlock);
                }

                RestoreSelection();
            }
        }

        /// <summary>
        /// The offsets come from OnSelectionChanged, or are 0 right after the shape changes. If
        /// either offset has no matching pointer, the selection is left unchanged.
        /// </summary>
        public void RestoreSelection()
        {
            TextPointer selectionStart = Document.GetPointerAtCharacterOffset(LastValidSelectionStart);
            TextPointer selectionEnd = Document.GetPointerAtCharacterOffset(LastValidSelectionEnd);
            if (selectionStart != null && selectionEnd != null)
            {
                Selection.Select(selectionStart, selectionEnd);
            }
        }

        #region AutoSizing

        /// <summary>
        /// Fits the font to the shape's stored width and height. Inches are converted to
        /// device-independent units at 96 per inch, so a 2 x 1 shape becomes 192 x 96.
        /// </summary>
        protected void AutoSizeWrapTextToContainer()
        {
            if (RendererFactory.GetRenderer(RichTextShape.UdfRichText.TypeId) is ITextRenderer textRenderer)
            {
                System.Windows.Size currentSize = new System.Windows.Size(RichTextShape.UdfRichText.Width * 96, RichTextShape.UdfRichText.Height * 96);
                textRenderer.AutoFitTextToBounds(RichTextShape.UdfRichText, Document, currentSize);
            }
        }

        /// <summary>
        /// Should only be called during the Text Changed event, or the Paste RTF event.
        /// Ensures the text fits in the container by altering the text font size and
        /// the container size.
        /// 
        /// Text changed seems to be the only way we can get this method to fire for
        /// every keypress.
        /// </summary>
        protected void AutoFitTextToContainer()
        {
            // Non-auto-fit shapes are left as they are.
            if (!RichTextShape.AutoFit)
            {
                return;
            }
            RichTextDocument value = Document.Save();
            Rect textBounds = CalculateTextBounds(value, true);
            bool valueIsTextInsideContainer = RichTextShape.IsTextInsideContainer(textBounds);

            // In line mode the text must also fit the zone. The height needed is the stack's
            // maximum, minus this line's template text height, plus the new text's size along the
            // stack axis.
            if (EditorSurface.IsLineMode)
            {
                StackedTextShape stackedTextShape = RichTextShape.ParentGroup as StackedTextShape;
                Size measureTemplateText = RendererFactory
                    .GetRenderer(this.RichTextShape.UdfRichText.TypeId)
                    .Measure(this.RichTextShape.UdfRichText, this.RichTextShape.UdfRichText.Value);

                // For example, at rotation 0 with a maximum of 300, a template line of 50 and new
                // text 80 high, the request is 330. A zone 320 high is then too small.
                double requestedHeight = (stackedTextShape.GetMaxHeightNeeded() - measureTemplateText.Height) +
                    ((stackedTextShape.Rotation % 180) == 0 ? textBounds.Height : textBounds.Width);
                bool parentZoneIsTooSmall = (stackedTextShape.Rotation % 180 == 0 ?
                    stackedTextShape.ParentZone.BoundsRect.Height :
                    stackedTextShape.ParentZone.BoundsRect.Width)
                    < requestedHeight;

                if (parentZoneIsTooSmall)
                {
                    valueIsTextInsideContainer = false;
                }
            }

            // Gives the space the text may grow into; see CalculateNewSize.
            Size newSize = CalculateNewSize(textBounds);
            ITextRenderer textRenderer = RendererFactory.GetRenderer(RichTextShape.UdfRichText.TypeId) as ITextRenderer;
            // A numeric value in the document's Tag is read as drawable height, and a missing Tag
            // counts as 0.
            double drawableHeight = Document.Tag != null ? (double)Document.Tag : 0;
            if (textRenderer != null)
            {
                // Because && binds tighter than ||, the text is refitted when it is outside the
                // container with a valid width, or whenever the drawable height is negative.
                if (!valueIsTextInsideContainer && !double.IsNaN(newSize.Width) || drawableHeight < 0)
                {
                    AutoFitTextToSize(newSize, textRenderer);
                }
            }
        }
        #endregion

        /// <summary>
        /// returns a dictionary of character widths / word wrap
        /// </summary>
        protected Dictionary<TextPointer, double> GetCharacterWidthsForText(Paragraph paragraph)
        {
            // Keys are the pointers just after each character of each inline. Values are that
            // character's width measured alone with the inline's typeface and size, so kerning
            // between characters is not included.
            var characterSizeMap = new Dictionary<TextPointer, double>();
            foreach (Inline inline in paragraph.Inlines)
            {
                var textRange = new TextRange(inline.ContentStart, inline.ContentEnd);
                for (int i = 0; i < textRange.Text.Length; i++)
                {
                    var characterText = new FormattedText(textRange.Text[i].ToString(), CultureInfo.CurrentCulture, this.FlowDirection,
                        new Typeface(inline.FontFamily, inline.FontStyle, inline.FontWeight, inline.FontStretch), inline.FontSize, Brushes.Black);
                    // An offset of i + 1 from the inline's content start is the position just
                    // after character i, because each character in a run takes one symbol.
                    TextPointer start = textRange.Start.GetPositionAtOffset(i + 1);
                    characterSizeMap.Add(start, characterText.WidthIncludingTrailingWhitespace);
                }
            }

            return characterSizeMap;
        }

        /// <summary>
        /// Builds a one-paragraph document with the paragraph's properties and, when the first
        /// inline is a Run, only that run. The height therefore reflects the first run's
        /// formatting.
        /// </summary>
        protected Size MeasureParagraph(Paragraph paragraph)
        {
            var tempPara = new RichTextParagraph();
            tempPara.CopyFrom(paragraph);

            if (paragraph.Inlines.FirstInline != null)
            {
                Run run = paragraph.Inlines.FirstInline as Run;
                if (run != null)
                {
                    var tempRun = new RichTextRun();
                    tempRun.CopyFrom(run);
                    tempPara.Runs.Add(tempRun);
                }
            }

            var tempDoc = new RichTextDocument();
            tempDoc.Paragraphs.Add(tempPara);

            var renderer = RendererFactory.GetRenderer(RichTextShape.UdfRichText.TypeId) as ITextRenderer;
            return renderer.Measure(RichTextShape.UdfRichText, tempDoc);
        }

        /// <summary>
        /// Sizes the control and its FlowDocument page from the rendered text size. It sets the
        /// vertical translate used for centre or bottom alignment, and picks the border brush
        /// depending on whether the text fits the label and zone.
        /// </summary>
        public void SetControlSize()
        {
            if (RichTextShape == null)
            {
                return;
            }

            // Widths here are divided by this factor and LeftOffset multiplies by it, so the
            // control width is given before expand or condense is applied.
            double expand = this.RichTextShape.UdfRichText.ExpandCondensePercentage / 100.0;

            var textIsWrapping = this.RichTextShape.UdfRichText.IsWrapText;
            // In line mode the text is measured without wrapping. The entity's wrap flag is
            // restored right after measuring.
            if (this.EditorSurface.IsLineMode)
            {
                this.RichTextShape.UdfRichText.IsWrapText = false;
            }

            var renderer = RendererFactory.GetRenderer(RichTextShape.UdfRichText.TypeId) as ITextRenderer;
            var textSize = renderer.Measure(RichTextShape.UdfRichText, Document);
            this.RichTextShape.UdfRichText.IsWrapText = textIsWrapping;

            var entity = RichTextShape.UdfRichText;
            // For templates that trim vertical margins, whitespace is worked out from a clone
            // holding the current document, so the stored entity is not changed.
            if (RichTextShape.UdfRichText.IsTemplate && RichTextShape.UdfRichText.TrimVerticalMargins)
            {
                var fake = RichTextShape.UdfRichText.Clone() as PrintEngine.UDF.RichTextEntity;
                fake.Value = this.Document.Save();
                entity = fake;
            }
            Thickness whiteSpace = renderer.CalculateWhitespace(entity, false);

            // A positive height adjustment is converted from points to dots and added to the
            // measured height.
            if (RichTextShape.UdfRichText.HeightAdjustment > 0)
            {
                textSize.Height += RichTextShape.UdfRichText.HeightAdjustment.PointsToDots();
            }

            #region If Document is empty - don't include the extra width it takes up.
            // An empty document still measures a little width. Up to 10 units of it are dropped.
            if (Document.IsEmpty() && textSize.Width <= 10)
            {
                textSize.Width = 0;
            }
            #endregion

            double vertPadding = this.Padding.Left + this.Padding.Right;
            double vertBorderSpace = this.BorderThickness.Left + this.BorderThickness.Right;
            double vertDocPadding = this.Document.PagePadding.Left + this.Document.PagePadding.Right;
            double horizPadding = this.Padding.Top + this.Padding.Bottom;
            double horizBorderSpace = this.BorderThickness.Top + this.BorderThickness.Bottom;
            double horizDocPadding = this.Document.PagePadding.Top + this.Document.PagePadding.Bottom;
            double newTop = 0;
            #region if fixed size/ wrap text

            // Fixed-size and wrapping text takes its width from the shape's bounds. Fixed size
            // first removes the renderer's whitespace from those bounds.
            if (RichTextShape.UdfRichText.IsFixedSize || RichTextShape.UdfRichText.IsWrapText)
            {
                Rect bounds = RichTextShape.BoundsInDots;
                if (RichTextShape.UdfRichText.IsFixedSize)
                {
                    bounds.Height -= whiteSpace.Top + whiteSpace.Bottom;
                    bounds.Width -= whiteSpace.Left + whiteSpace.Right;
                }
                double normal = bounds.Width / expand;
                Width = normal + vertPadding + vertBorderSpace + vertDocPadding;

                _paddingTop = 0;

                // The control is at least as tall as the shape's stored height, in dots.
                if (RichTextShape.UdfRichText.Height.InchesToDots() > textSize.Height)
                {
                    Height = RichTextShape.UdfRichText.Height.InchesToDots();
                }
                else
                {
                    Height = textSize.Height;
                }
                double computedWidth = textSize.Width / expand;
                double computedHeight = textSize.Height;
                // With any paragraph not left-aligned, the page takes the full available width so
                // alignment has room. Otherwise the page follows the text width.
                bool differentAlignment = RichTextShape.RichTextEditBox.Document.Blocks.Where(x =>
                {
                    return x.TextAlignment != TextAlignment.Left;
                }).FirstOrDefault() != null;
                if (differentAlignment)
                {
                    computedWidth = normal;
                }
                // An empty single line still gets a page width of 10.
                if (computedWidth == 0) //if single line empty.
                {
                    computedWidth += 10;
                }
                computedWidth += vertPadding + vertBorderSpace + vertDocPadding;
                computedHeight += horizPadding + horizBorderSpace + horizDocPadding;

                Document.PageWidth = computedWidth + 0.009; //fix for extra new line at the end;
                Document.PageHeight = computedHeight;

                // Vertical input always pins the text to the top, whatever the vertical alignment.
                if (RichTextShape.UdfRichText.VerticalTextAlignment == VerticalAlignment.Top || RichTextShape.UdfRichText.IsVerticalInputEnabled)
                {
                    newTop = 0;
                }
                else if (RichTextShape.UdfRichText.VerticalTextAlignment == VerticalAlignment.Center)
                {
                    // For example, Height 100 with text 40 high gives newTop 30, and the control
                    // shrinks to 70. Bottom alignment instead gives newTop 60 and a height of 40.
                    // The translate transform below moves the control down by newTop.
                    newTop = (Height - textSize.Height) / 2d;
                    _paddingTop = newTop;
                    Height -= _paddingTop;
                }
                else if (RichTextShape.UdfRichText.VerticalTextAlignment == VerticalAlignment.Bottom)
                {
                    newTop = Height - textSize.Height;
                    _paddingTop = newTop;
                    Height -= _paddingTop;
                }
            }
            #endregion
            #region Not fixed size and no text wrap.
            else
            {
                // Auto-sized text sets the control to the text size plus padding, border and page
                // padding, with a minimum text width of 10.
                double newWidth = textSize.Width / expand;
                double newHeight = textSize.Height;
                if (newWidth == 0) //if empty.
                {
                    newWidth += 10;
                }
                bool isEmptyOneLine = newHeight == 0;
                newWidth += vertPadding + vertBorderSpace + vertDocPadding;
                newHeight += horizPadding + horizBorderSpace + horizDocPadding;
                this.Width = newWidth;
                // A measured height of 0 sets Height to NaN, so the control sizes itself to the
                // content.
                this.Height = isEmptyOneLine ? double.NaN : newHeight;
                Document.PageWidth = newWidth + 0.009; //fix for extra new line at the end;
                Document.PageHeight = newHeight;
            }
            #endregion
            #region invalidate vertical transform
            // The translate Y is written, and the control redrawn, only when it actually changes.
            if (!TranslateRenderTransform.Y.IsEqualTo(newTop))
            {
                TranslateRenderTransform.Y = newTop;
                this.InvalidateVisual();
            }
            #endregion

            // Builds the text box including renderer whitespace, passes it through the whole
            // render transform group and moves it by the Canvas position. The label must contain
            // the result for the no-error border colour.
            Point topLeftOfTextBoundingBox = new Point(LeftOffset, TopOffset);
            topLeftOfTextBoundingBox.X -= whiteSpace.Left;
            topLeftOfTextBoundingBox.Y -= whiteSpace.Top;
            Size textBoundingSize = new Size();
            textBoundingSize.Width = textSize.Width + whiteSpace.Left + whiteSpace.Right;
            textBoundingSize.Height = textSize.Height + whiteSpace.Top + whiteSpace.Bottom;
            Rect offsetBounds = this.RenderTransform.TransformBounds(new Rect(topLeftOfTextBoundingBox, textBoundingSize));

            offsetBounds.X += Canvas.GetLeft(this);
            offsetBounds.Y += Canvas.GetTop(this);

            bool textDoesFitWithinLabel = ParentLabel.ZoneContains(offsetBounds);
            // Also needs the inner width to hold the unscaled text width within a small tolerance.
            bool widthDoesFitWithinZone = BiggerOrEqual(this.Width - (vertPadding + vertBorderSpace + vertDocPadding), textSize.Width / expand);
            this.BorderBrush = textDoesFitWithinLabel && widthDoesFitWithinZone ? this.BorderColorNoError : this.BorderColorError; // Needs to do both because with vertical text, the control is smaller, but the tesx bounds should be the same for the Shape and RTB
        }

        /// <summary>
        /// Treats left as at least right unless it falls short by 0.0001 or more. For example,
        /// 9.99995 against 10 counts as bigger-or-equal.
        /// </summary>
        private static bool BiggerOrEqual(double left, double right)
        {
            double delta = left - right;
            if (delta < 0 && Math.Abs(delta) >= 0.0001)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Any change to padding, border thickness, Canvas position or render transform resizes the
        /// control. A padding change also has the shape reposition the box.
        /// </summary>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            if (e.Property == PaddingProperty)
            {
                this.SetControlSize();
                if (this.RichTextShape != null)
                {
                    this.RichTextShape.InvalidateRichTextEditBoxPosition();
                }
            }
            else if (e.Property == BorderThicknessProperty)
            {
                this.SetControlSize();
            }
            else if (e.Property == Canvas.LeftProperty)
            {
                this.SetControlSize();
            }
            else if (e.Property == Canvas.TopProperty)
            {
                this.SetControlSize();
            }
            else if (e.Property == UIElement.RenderTransformProperty)
            {
                this.SetControlSize();
            }
            else if (e.Property == System.Windows.Input.FocusManager.FocusedElementProperty)
            {
                // Naming a focused element on this box is allowed only when the box is a focus
                // scope.
                if (e.NewValue != null && !System.Windows.Input.FocusManager.GetIsFocusScope(this))
                {
                    throw new InvalidOperationException("Setting the focused element is only valid on a focus scope.");
                }
            }
            else if (e.Property == Control.BorderBrushProperty)
            {
                // The border is drawn in OnRender, so a new brush needs a redraw.
                this.InvalidateVisual();
            }
        }

        /// <summary>
        /// Shared CanExecute handler for every blocked command. It reports CanExecute as false and
        /// marks the query handled, with routing allowed to continue.
        /// </summary>
        private void BlockTheCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = false;
            e.ContinueRouting = true;
            e.Handled = true;
        }

        /// <summary>
        /// Runs only in line mode with a stacked text parent. It writes the edited text back to the
        /// entity, re-arranges the zone's lines, and keeps the shapes in step with the zone's
        /// entities. It returns whether the fixed line count produced changes.
        /// </summary>
        private bool CommitChangeForLineMode()
        {
            bool didLineCountChange = false;
            if (!this.EditorSurface.IsLineMode)
            {
                return didLineCountChange;
            }

            StackedTextShape stackedTextShape = RichTextShape.ParentGroup as StackedTextShape;
            if (stackedTextShape == null)
            {
                return didLineCountChange;
            }

            // The entity's stored value is replaced first, so arranging and line-count enforcement
            // see the edit.
            RichTextShape.UdfRichText.Value = Document.Save();
            RichTextShape.OnLabelEntityPropertyChanged();
            ZoneContainerEntity zoneContainer = stackedTextShape.LabelEntity as ZoneContainerEntity;
            if (zoneContainer != null)
            {
                zoneContainer.ArrangeTextItems();// Since when editing text in LineMode setting the Draw only once, in RichTextEditBox.OnTextChanged using UpdateMode.Final to update.

                // The fixed line count is enforced only for non-empty text in a zone that is not
                // wiremarked.
                if (this.RichTextShape.UdfRichText.Value.Text != string.Empty && !zoneContainer.IsWiremarked)
                {
                    didLineCountChange = zoneContainer.EnforceFixedLineCount(zoneContainer.FixedLineCount, true).Count > 0; // We don't want to suppress redrawing in case zone orientation is changing such in wiremark                 
                }
                if (didLineCountChange)
                {
                    zoneContainer.ArrangeTextItems();
                    //in case of remove zone we don't want to add textshape.
                    if (zoneContainer.LabelEntities.Count > stackedTextShape.Shapes.Count)
                    {
                        // Entities without a matching shape, compared by reference, get a new
                        // shape. A ShapeCreated event is raised for each.
                        foreach (var entity in zoneContainer.LabelEntities.Where(e => !stackedTextShape.Shapes.Any(s => ReferenceEquals(s.LabelEntity, e))).ToList())
                        {
                            // Need a throwaway because LineExpressionEditBox doesn't have the concept of looping through all the shapes changing text, while the stackedText still has the shape and needs to Draw():
                            RichTextShape ts = stackedTextShape.AddShapeToStackedText(entity);
                            this.RaiseEvent(new ShapeCreatedEventArgs(Label.ShapeCreatedEvent, ts));
                        }
                    }

                    //remove extra textShape(in case of zone shrink)
                    else if (stackedTextShape.Shapes.Count > zoneContainer.LabelEntities.Count)
                    {
                        // Shapes whose entity no longer belongs to the zone are removed.
                        foreach (RichTextShape rts in stackedTextShape.Shapes.OfType<RichTextShape>().Where(s => !zoneContainer.LabelEntities.Contains(s.LabelEntity)).ToList())
                        {
                            stackedTextShape.RemoveShape(rts);
                        }
                    }
                    // Wiremarking is restarted so it covers the changed set of lines.
                    if (zoneContainer.IsWiremarked)
                    {
                        zoneContainer.StopWireMark(false);
                        zoneContainer.StartWireMark();
                    }
                }
                // Recalculate the font size for richTextShapes if AutoFit property is set.
                if (this.RichTextShape.AutoFit)
                {
                    // Auto-fit runs with wrapping off. Wrapping is then set to true, whatever it
                    // was before.
                    this.RichTextShape.UdfRichText.IsWrapText = false;
                    AutoSizeWrapTextToContainer();
                    this.RichTextShape.UdfRichText.IsWrapText = true;
                }

                this.RichTextShape.Draw(); // adds other elements (like Graphics) to the entity
            }
            return didLineCountChange;
        }

        #region RichTextEditBoxScroll
        /// <summary>
        /// Applies the template when no visual children exist yet, so the ScrollViewer can be
        /// found. That viewer is expected as the first child of the first child.
        /// </summary>
        private void OnLoaded(object o, RoutedEventArgs e)
        {
            if (VisualChildrenCount == 0)
            {
                // force the template to be applied so that the ScrollViewer exists
                this.ApplyTemplate();
            }
            if (VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(this, 0), 0) is ScrollViewer scroller)
            {
                scroller.ScrollChanged += new ScrollChangedEventHandler(ScrollViewer_ScrollChanged);
            }
        }

        /// <summary>
        /// Any scroll is reset to 0, so the text stays lined up with the shape drawn on the label.
        /// </summary>
        private void ScrollViewer_ScrollChanged(object scroller, ScrollChangedEventArgs eScroller)
        {
            if (eScroller.HorizontalOffset > 0)
            {
                this.ScrollToHorizontalOffset(0);
            }
            if (eScroller.VerticalOffset > 0)
            {
                this.ScrollToVerticalOffset(0);
            }
        }

        /// <summary>
        /// Removing a freshly created delegate works because delegates with the same target and
        /// method compare equal.
        /// </summary>
        private void RichTextEditBox_Unloaded(object sender, RoutedEventArgs e)
        {
            if (VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(this, 0), 0) is ScrollViewer scroller)
            {
                scroller.ScrollChanged -= new ScrollChangedEventHandler(ScrollViewer_ScrollChanged);
            }
        }
        #endregion
        /// <summary>
        /// In line mode it cancels pastes that are empty, or that still span several lines after
        /// trailing newlines are trimmed. Any paste with no string data is cancelled. A paste that
        /// goes ahead records whether it is RTF and flags the work OnTextChanged must do next.
        /// </summary>
        private void OnPaste(DataObjectPastingEventArgs e)
        {
            if (EditorSurface.IsLineMode)
            {
                string clipBoardText = e.DataObject.GetData(typeof(string)) as string;
                if (string.IsNullOrEmpty(clipBoardText))
                {
                    e.CancelCommand();
                }

                // TrimEnd removes any trailing CR and LF characters. So "abc" followed by a
                // newline passes, while "a", a newline, "b" is cancelled.
                if (!e.CommandCancelled && clipBoardText.Contains(Environment.NewLine))
                {
                    clipBoardText = clipBoardText.TrimEnd(Environment.NewLine.ToCharArray());
                    if (clipBoardText.Contains(Environment.NewLine))
                    {
                        e.CancelCommand();
                    }
                }
            }

            if (!e.CommandCancelled && string.IsNullOrEmpty(e.DataObject.GetData(typeof(string)) as string))
            {
                e.CancelCommand();
            }

            if (!e.CommandCancelled)
            {
                // If checking for RTF throws a security exception, the paste is treated as RTF.
                try
                {
                    UserPastedRtfText = e.DataObject.GetDataPresent(DataFormats.Rtf);
                }
                catch (SecurityException ex)
                {
                    // Since the DataObject can throw a security error, we have to check if rtp exists
                    // first. Unfortunately there is no other method to differentiate between a null rtb clipboard
                    // and a full rtb clipboard.
                    PrintEngine.Logging.ProxyLogger.Instance.Error(ex);
                    UserPastedRtfText = true;
                }

                //we need to force this text be a template property text if we need to auto fit.
                if (UserPastedRtfText && RichTextShape.AutoFit)
                {
                    // For auto-fit shapes the clipboard is replaced with the plain-text form of
                    // the pasted data, or an empty string.
                    Clipboard.SetText(e.DataObject.GetData(typeof(string)) as string ?? string.Empty);
                }

                DoEmptyLineCleanup = true;
            }

            if (!e.CommandCancelled)
            {
                // OnTextChanged and VerticalizePastedText use isTextPasted to split the pasted
                // characters into vertical lines.
                if (RichTextShape.UdfRichText.IsVerticalInputEnabled)
                {
                    isTextPasted = true;
                }
            }
        }

        /// <summary>
        /// Places the box above its shape: at the maximum Z-index inside a group, otherwise at the
        /// shape's own Z-index. It resets the rollback baseline to a clone of the new shape's value
        /// and the saved selection to 0. A null shape clears LastValidText.
        /// </summary>
        private static void OnRichTextShapeChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            RichTextEditBox ed = (RichTextEditBox)sender;
            RichTextShape vs = e.NewValue as RichTextShape;
            if (vs != null)
            {
                if (vs.ParentGroup != null)
                {
                    // Force to MaxValue so that we are always on top of child shape
                    Canvas.SetZIndex(ed, Int32.MaxValue);
                }
                else
                {
                    // Ensure that we are always @ top of our associated child shape
                    Canvas.SetZIndex(ed, Canvas.GetZIndex(vs));
                }
            }

            ed.LastValidText = vs != null ? vs.Value.Clone() : null;
            ed.LastValidSelectionEnd = 0;
            ed.LastValidSelectionStart = 0;
        }

        /// <summary>
        /// Works out the room auto-fit may use. Fixed-size shapes use their stored size, line mode
        /// uses the zone's space along the stack, and anything else uses the distance from the text
        /// to the far edges of the first zone it overlaps. Negative results become 0.
        /// </summary>
        private System.Windows.Size CalculateNewSize(Rect textBounds)
        {
            StackedTextShape parent = null;
            bool isLineMode = this.EditorSurface.IsLineMode;
            double width = 0;
            double height = 0;
            if (isLineMode)
            {
                parent = RichTextShape.ParentGroup as StackedTextShape;
            }
            // Fixed size uses the renderer's bounds for trimmed-margin templates, and the shape's
            // width and height in dots otherwise.
            if (RichTextShape.UdfRichText.IsFixedSize)
            {
                RichTextEntity entity = RichTextShape.UdfRichText;
                if (entity.IsTemplate && entity.TrimVerticalMargins )
                {
                    Rect textSize = (RendererFactory.GetRenderer(entity.TypeId) as ITextRenderer).CalculateBounds(entity);
                    width = textSize.Width;
                    height = textSize.Height;
                }
                else if (RichTextShape.ParentGroup != null)
                {
                    (RendererFactory.GetRenderer(RichTextShape.UdfRichText.TypeId) as ITextRenderer).MeasureWithMargins(RichTextShape.UdfRichText, RichTextShape.UdfRichText.TrimVerticalMargins && RichTextShape.UdfRichText.IsTemplate);
                    height = RichTextShape.UdfRichText.Height.InchesToDots();
                    width = RichTextShape.UdfRichText.Width.InchesToDots();
                }
                else
                {
                    width = RichTextShape.UdfRichText.Width.InchesToDots();
                    height = RichTextShape.UdfRichText.Height.InchesToDots();
                }
            }
            else
            {
                IRenderer renderer = RendererFactory.GetRenderer(RichTextShape.UdfRichText.TypeId);
                if (isLineMode)
                {
                    // For example, at rotation 0 in a zone 400 wide and 300 high, with a stack
                    // needing 250 and this text 40 high, the result is width 400 and height 40 +
                    // (300 − 250) = 90.
                    width = parent.Rotation % 180 == 0 ? parent.ParentZone.BoundsRect.Width : parent.ParentZone.BoundsRect.Height;
                    double maxHeight = parent.Rotation % 180 == 90 ? parent.ParentZone.BoundsRect.Width : parent.ParentZone.BoundsRect.Height;
                    Size textSize = renderer.Measure(RichTextShape.UdfRichText, RichTextShape.UdfRichText.Value);

                    double diff = maxHeight - parent.GetMaxHeightNeeded();
                    height = textSize.Height + diff;
                }
                else
                {
                    // Auto-fit zone bounds are needed here. The first zone whose bounds intersect
                    // the text is used.
                    var realSize = renderer.CalculateBounds(RichTextShape.UdfRichText, true);
                    ZoneItem zone = ParentLabel.Zones.Where(z => z.BoundsRect.IntersectsWith(realSize)).FirstOrDefault();
                    var zoneRect = new Rect(zone.BoundsRect.Left, zone.BoundsRect.Top, zone.Width, zone.Height);
                    double maxWidth = zoneRect.Width + zoneRect.Left;
                    double maxHeight = zoneRect.Height + zoneRect.Top;
                    // The rotation quarter decides which zone edges limit width and height. For
                    // example, at 0 degrees in a zone starting at 0 and 400 wide, text at left 50
                    // may grow to width 350.
                    double r = RichTextShape.Rotation % 360;
                    //right edge
                    if (r >= 45 && r <= 135)
                    {
                        height = realSize.Right - zoneRect.Left;
                        width = maxHeight - realSize.Top;
                    }

                    //bottom edge
                    else if (r > 135 && r <= 225)
                    {
                        width = realSize.Right - zoneRect.Left;
                        height = realSize.Bottom - zoneRect.Top;
                    }
                    //left edge
                    else if (r > 225 && r <= 315)
                    {
                        height = maxWidth - realSize.Left;
                        width = realSize.Bottom - zoneRect.Top;
                    }
                    else
                    {
                        width = maxWidth - realSize.Left;
                        height = maxHeight - realSize.Top;
                    }
                }
            }

            // Negative room from text already past an edge is reported as 0.
            return new System.Windows.Size(width > 0 ? width : 0, height > 0 ? height : 0);
        }

        /// <summary>
        /// After fitting, pending formatting on a collapsed selection is cleared. In line mode the
        /// shape is redrawn so the stack shows the new size.
        /// </summary>
        private void AutoFitTextToSize(System.Windows.Size newSize, ITextRenderer textRenderer)
        {
            textRenderer.AutoFitTextToBounds(RichTextShape.UdfRichText, Document, newSize);

            if (Selection.Text.Length == 0)
            {
                Selection.ClearAllProperties();
            }

            if (this.EditorSurface.IsLineMode)
            {
                RichTextShape.Draw();
            }
        }

        /// <summary>
        /// Lets other code redraw the adorner without reaching the private field.
        /// </summary>
        internal void InvalidateAdorner()
        {
            textAdorner.InvalidateVisual();
        }

        /// <summary>
        /// Draws its own border rectangle only when the control's BorderThickness is 0. The
        /// rectangle uses the border brush, BlueBorderThickness and an optional dash pattern, and
        /// the adorner redraws after every render.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            double newTop = 0;
            if (this.BorderThickness.Left == 0)
            {
                var offsetBounds = new Rect(new Point(0, 0), this.RenderSize);
                // The inverse translate moves the rectangle back up by the alignment offset, so
                // the border stays at the shape's position while the text is shifted down.
                offsetBounds = this.TranslateRenderTransform.Inverse.TransformBounds(offsetBounds);

                // Centre alignment extends the rectangle by Height minus the text height. Bottom
                // alignment extends it by the translate amount taken from the inverted bounds. Top
                // alignment adds nothing.
                if (this.RichTextShape.UdfRichText.VerticalTextAlignment == VerticalAlignment.Center)
                {
                    Size textSize = (RendererFactory.GetRenderer(RichTextShape.UdfRichText.TypeId) as ITextRenderer).Measure(RichTextShape.UdfRichText, Document);
                    newTop = Height - textSize.Height;
                }
                else if (this.RichTextShape.UdfRichText.VerticalTextAlignment == VerticalAlignment.Bottom)
                {
                    Size textSize = (RendererFactory.GetRenderer(RichTextShape.UdfRichText.TypeId) as ITextRenderer).Measure(RichTextShape.UdfRichText, Document);
                    newTop = -offsetBounds.Top;
                }

                double width = Width >= 0 ? Width : 0;
                // Height grows by twice the border width plus the alignment extension, and is
                // clamped at 0.
                double height = Height + 2 * BlueBorderThickness + newTop >= 0 ? Height + 2 * BlueBorderThickness + newTop : 0;
                Size newSize = new Size(width, height);
                var realOffset = new Rect(new Point(offsetBounds.Left, offsetBounds.Top - BlueBorderThickness), newSize);
                // The background is set from the entity's back colour on every render.
                this.Background = new SolidColorBrush(this.RichTextShape.LabelEntity.BackColor);
                Pen pen = new Pen(this.BorderBrush, BlueBorderThickness);

                if (PenBorderDashStyle != null && PenBorderDashStyle.Count() > 0)
                {
                    pen.DashStyle = new DashStyle(PenBorderDashStyle, 0);
                }

                drawingContext.DrawRectangle(this.Background, pen, realOffset);
            }

            base.OnRender(drawingContext);

            textAdorner.InvalidateVisual();
            return;
        }

        #region RichText Formatting
        /// <summary>
        /// Normalizes line spacing values:
        /// 
        /// "The numeric values should be sent to the printer as fractional points.  
        /// .0=0, .25 is rouded down to .0, .35 is rounded up to .5, .5 = .5, 
        /// .75 is rounded down to .5, .8 is rounded up to 1.0, etc. 
        /// (fractions between .25 and .75 go to .5 and greater than .76 go to the next whole number."
        /// </summary>
        private static void NormalizeLinSpacingValues(RichTextDocument richTextDoc)
        {
            // Rounds each paragraph's line spacing to the nearest half point. For example, 17 px
            // is 12.75 pt and becomes 13 pt, about 17.33 px. 15 px is 11.25 pt, exactly .25 over,
            // and becomes 11 pt, about 14.67 px.
            foreach (RichTextParagraph para in richTextDoc.Paragraphs)
            {
                // get the value into points
                double lineSpacingInPoints = para.LineSpacing / 96 * 72;
                // process it.
                double floor = Math.Floor(lineSpacingInPoints);
                // The fractional part decides: .25 or less rounds down, below .75 rounds to .5,
                // and .75 or more rounds up.
                double difference = lineSpacingInPoints - floor;
                if (difference <= .25)
                {                    
                    lineSpacingInPoints = floor;
                }
                else if (difference < .75)
                {
                    lineSpacingInPoints = floor + .5;
                }
                else
                {
                    lineSpacingInPoints = floor + 1; 
                }
                // return the value to pixels
                para.LineSpacing = lineSpacingInPoints / 72 * 96;
            }
        }
        #endregion
        #region ProperitesMaintenance
        #region OnSelectionPropertiesChanged
        /// <summary>
        /// Sets textbox's Foreground to SelectionPropertise 's ForeColor
        /// </summary>
        public void OnSelectionPropertiesChanged(object sender, AppChangedPropertiesEventArgs e)
        {
            // The foreground is replaced only when it is not a SolidColorBrush or its colour
            // differs from the entity's fore colour, so unchanged colours cause no property
            // change.
            if (RichTextShape != null)
            {
                bool isDirty = true;
                SolidColorBrush fore = this.Foreground as SolidColorBrush;
                if (fore != null)
                {
                    isDirty = fore.Color != RichTextShape.UdfRichText.ForeColor;
                }
                if (isDirty)
                {
                    this.Foreground = new SolidColorBrush(RichTextShape.UdfRichText.ForeColor);
                }
            }
        }

        #endregion
        #endregion
        #region Zoom event handlers for rich edt text boxes
        
        /// <summary>
        /// True once the caret has been scaled for the current zoom. A zoom change or
        /// UpdateCaretPosition clears it.
        /// </summary>
        private bool _zoomUpdatesAreAppliedToCursor = false;

        /// <summary>
        /// Attached to SizeChanged, not to LayoutUpdated. The caret correction is applied only
        /// while the box has keyboard focus.
        /// </summary>
        private void RichTextEditBox_LayoutUpdated(object sender, EventArgs e)
        {
            if (this.IsKeyboardFocused)
            {
                ApplyZoomFactorToRichTextBoxCusor();
            }
        }

        /// <summary>
        /// Reaches the selection's non-public caret element through reflection and scales it
        /// horizontally by the inverse of the zoom, so its width stays constant on screen. For
        /// example, zoom 200 gives a ScaleX of 0.5. It returns early when there is no caret element
        /// yet.
        /// </summary>
        private void ApplyZoomFactorToRichTextBoxCusor()
        {
            if (_zoomUpdatesAreAppliedToCursor)
            {
                return;
            }

            double zoomFactor = (double)EditorSurface.ZoomFactor / 100;
            ScaleTransform scaleTransform = new ScaleTransform(zoomFactor, zoomFactor);
            // This reflection depends on non-public members of WPF's TextSelection and its caret
            // element.
            PropertyInfo propertyInfo = Selection.GetType().GetProperty("CaretElement",
                BindingFlags.Instance | BindingFlags.NonPublic);

            object caretElement = propertyInfo.GetValue(Selection, null);

            if (caretElement == null)
            {
                return;
            }

            var fieldInfo = caretElement.GetType().GetField("_caretElement", BindingFlags.Instance | BindingFlags.NonPublic);

            UIElement renderedCaret = fieldInfo.GetValue(caretElement) as UIElement;

            if (renderedCaret == null)
            {
                return;
            }

            ScaleTransform newTransform = new ScaleTransform(1 / scaleTransform.ScaleX, 1);
            renderedCaret.RenderTransform = newTransform;
            // Set so repeated size changes do not reapply the transform until the zoom changes.
            _zoomUpdatesAreAppliedToCursor = true;
        }

        private void RichTextEditBox_ZoomFactorChanged(object sender, EditorPropertyChangedEventArgs e)
        {
            // Values are compared as integers, so a zoom change of less than 1 does not reset the
            // caret transform.
            if ((int)e.NewValue != (int)e.OldValue)
            {
                _zoomUpdatesAreAppliedToCursor = false;
            }
        }

        #endregion

        /// <summary>
        /// Removes the handlers the constructor attached: paste handling by its saved delegate, and
        /// the size and zoom handlers by equivalent delegates. It also clears the command bindings,
        /// so the blocked commands are no longer disabled.
        /// </summary>
        public void Dispose()
        {
            this.Loaded -= OnLoaded;
            this.Unloaded -= RichTextEditBox_Unloaded;
            DataObject.RemovePastingHandler(this, pastingHandler);
            this.SizeChanged -= new SizeChangedEventHandler(RichTextEditBox_LayoutUpdated);
            ((this.EditorSurface as EditorSurface) as EditorSurface).ZoomFactorChanged -= RichTextEditBox_ZoomFactorChanged;
            this.CommandBindings.Clear();
        }
    }
}
