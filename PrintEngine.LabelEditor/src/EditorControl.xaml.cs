/*
 * Hosts a label editing surface inside an items control whose style and items panel are built in
 * code, and connects horizontal and vertical rulers to that surface. Both constructors build the
 * template first and then call CompleteCreatingEditorControl, which subscribes to routed scroll,
 * track-line and autosize events and to the surface's zoom event, adds undo and redo key gestures,
 * and applies ruler visibility. The EditorSurface property finds the surface in the visual tree on
 * first use and caches it, and nearly every other member goes through it. A group of test-support
 * methods selects labels and shapes and reads back text, screen rectangles, counts and reflected
 * property values, replacing line breaks with a marker. Dispose removes the subscriptions and
 * gestures and disposes the surface and both rulers.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Input;
using PrintEngine.BarcodeLibrary;
using PrintEngine.BarcodeLibrary.Renderer;
using PrintEngine.Logging;
using PrintEngine.UDF;
using PrintEngine.UI.Common;
using Visibility = System.Windows.Visibility;
using Geometry = System.Windows.Media.Geometry;

namespace PrintEngine.LabelEditor
{
    public partial class EditorControl : UserControl, IDisposable
    {
        /// <summary>
        /// IsZoomingEnabled
        /// </summary>
        public static readonly DependencyProperty IsZoomingEnabledProperty = DependencyProperty.Register("IsZoomingEnabled", typeof(bool), typeof(EditorControl), new PropertyMetadata(true));

        /// <summary>
        /// IsZoomingEnabled
        /// </summary>
        public bool IsZoomingEnabled
        {
            get
            {
                return (bool)GetValue(IsZoomingEnabledProperty);
            }
            set
            {
                SetValue(IsZoomingEnabledProperty, value);
            }
        }

        /// <summary>
        /// IsRulerVisible
        /// </summary>
        public static readonly DependencyProperty IsRulerVisibleProperty = DependencyProperty.Register("IsRulerVisible", typeof(bool), typeof(EditorControl), new PropertyMetadata(false, OnIsRulerVisibleChanged));

        /// <summary>
        /// IsRulerVisible
        /// </summary>
        public bool IsRulerVisible
        {
            get
            {
                return (bool)GetValue(IsRulerVisibleProperty);
            }
            set
            {
                SetValue(IsRulerVisibleProperty, value);
            }
        }

        /// <summary>
        /// Public delegate field, called from the routed OnUpdateShapeChanged handler after both
        /// rulers have been told a shape changed; it receives that event's sender and arguments
        /// unchanged.
        /// </summary>
        public Action<object, RoutedEventArgs> OnShapeUpdate;

        /// <summary>
        /// Cache for the surface found in the visual tree; it stays null until EditorSurface is
        /// first read.
        /// </summary>
        private EditorSurface m_editorSurface;

        /// <summary>
        /// Gets the editorSurface.
        /// </summary>
        /// <value>The editorSurface.</value>
        public EditorSurface EditorSurface
        {
            get
            {
                if (m_editorSurface == null)
                {
                    // The surface is created by the items panel template. GetEditorSurface applies
                    // the templates on its way down the visual tree (ItemsControl, ScrollViewer,
                    // EditorSurfaceView, ItemsPresenter); EditorSurfaceView's theme template
                    // (Themes/Generic.xaml) presents its Content, the ItemsPresenter, so the surface
                    // is found before the first layout pass. The result is cached.
                    this.m_editorSurface = GetEditorSurface(this.EditorSurfaceItemsControl);
                    // Rulers follow the view type: a single view turns them on. Setting the
                    // property runs OnIsRulerVisibleChanged, which reads EditorSurface again; the
                    // field is already assigned by then, so the tree is not searched a second
                    // time.
                    IsRulerVisible = (this.m_editorSurface.ViewType == EditorSurfaceViewType.Single);
                }

                return this.m_editorSurface;
            }
        }

        private EditorSurfaceView m_editorSurfaceView;

        /// <summary>
        /// Gets the editor surface view.
        /// </summary>
        /// <value>
        /// The editorsurfaceview.
        /// </value>
        public EditorSurfaceView EditorSurfaceView
        {
            get
            {
                // Resolved lazily and cached. The name "viewer" matches the one SetEditorSurface
                // gives to the EditorSurfaceView factory, so the lookup depends on that template
                // being set.
                if (this.m_editorSurfaceView == null)
                {
                    if (this.Template == null)
                    {
                        // Applies the control template when none is set yet, so the named element
                        // can exist in the tree before the search.
                        this.ApplyTemplate();
                    }

                    this.m_editorSurfaceView = VisualHelper.FindVisualElement(this, "viewer") as EditorSurfaceView;
                }

                return this.m_editorSurfaceView;
            }
        }

        /// <summary>
        /// The UDF editor configuraiton xml file
        /// </summary>
        public static string EditorConfigurationFilePath
        {
            // Static, so the path is shared by every EditorControl; reads and writes go straight
            // to ConfigUtility.EditorConfigPath.
            get
            {
                return PrintEngine.UDF.ConfigUtility.EditorConfigPath;
            }

            set
            {
                PrintEngine.UDF.ConfigUtility.EditorConfigPath = value;
            }
        }

        /// <summary>
        /// Read-only accessors that expose the inner items control and the two rulers to outside
        /// callers.
        /// </summary>
        public ItemsControl EditorSurfaceControl => EditorSurfaceItemsControl;
        
        public HorizontalRuler HorizontalRulerControl => HRuler;

        public VerticalRuler VerticalRulerControl => VRuler;
        #region SQATesters part
        /// <summary>
        /// This variable needed for SQATesters
        /// </summary>
        private const string SQATestersConstNewLine = "_NL_";

        /// <summary>
        /// 
        /// This method only return first selected label from EditorControl object
        /// </summary>
        /// <returns></returns>
        public int SQATestersMethodGetSelectedLabel()
        {
            // Returns -1 when there is no selection list, the list is empty or there is no active
            // region; otherwise the first selected label surface number, even when several are
            // selected.
            if (EditorSurface.SelectedLabelSurfaceNumbers == null)
            {
                return -1;
            }

            if (EditorSurface.SelectedLabelSurfaceNumbers.Count == 0)
            {
                return -1;
            }

            if (this.EditorSurface.ActiveRegion == null)
            {
                return -1;
            }

            return EditorSurface.SelectedLabelSurfaceNumbers[0];
        }

        /// <summary>
        ///  The property which stands for finding what what the user writes in "find box"
        /// </summary>
        /// <returns></returns>
        public string SQATestersMethodGetCurrentlyFoundedString()
        {
            if (this.EditorSurface.SelectedLabelSurfaceNumbers == null)
            {
                // Each early exit also resets stringTag to empty, so a stale value cannot be
                // returned later. The stored tag is returned only when exactly one label surface
                // is selected and exactly one shape on it is selected.
                return (EditorSurface.stringTag = "");
            }

            if (this.EditorSurface.SelectedLabelSurfaceNumbers.Count > 1 || EditorSurface.SelectedLabelSurfaceNumbers.Count == 0)
            {
                return (EditorSurface.stringTag = "");
            }

            // Counts the selected shapes on the single selected label; zero or more than one ends
            // in an empty result.
            if (this.EditorSurface.GetSelectedShapesOnLabelNumber(EditorSurface.SelectedLabelSurfaceNumbers[0]).Count > 1 || this.EditorSurface.GetSelectedShapesOnLabelNumber(EditorSurface.SelectedLabelSurfaceNumbers[0]).Count == 0)
            {
                return (EditorSurface.stringTag = "");
            }

            return EditorSurface.stringTag;
        }
        /// <summary>
        /// This method needed for SQATesters
        /// Selected label(which is show in designer) by his number field in list
        /// </summary>
        /// <param name="index"></param>
        public void SQATestersMethodSelectLabel(int index)
        {
            // Clears shape selection and label surface selection before selecting the surface at
            // index, so afterwards only that surface is selected.
            EditorSurface.DeselectAllShapes();
            EditorSurface.DeselectAllLabelSurfaces();
            EditorSurface.SelectLabelSurface(index);
        }
        /// <summary>
        /// This is simple test(or example) for verifying passed EditorControl 
        /// </summary>
        /// <param name="ec"> Valid editor control</param>
        public void SQATestersMethodVerifyEditorControlCanBePassedIn(EditorControl ec)
        {
            // Selects the label surface at index 0 on the passed control, not on this one.
            ec.SQATestersMethodSelectLabel(0);
        }

        #region BackQwerty string 
        /// <summary>
        /// Selects the entities at positions 0 through 4 of the selected label; the range method
        /// clamps these bounds to what exists.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            SQATestersMethodSelectRangeOfShapes(0, 4);
        }

        #endregion

        /// <summary>
        /// We can put range of shapes just with one line of code
        /// (this methot is based on one with one item)
        /// </summary>
        /// <param name="first">First item in range</param>
        /// <param name="last">Last item in range</param>
        public void SQATestersMethodSelectRangeOfShapes(int first, int last)
        {
            // Leaves the selection unchanged when no label surface is selected, when there is no
            // active region, or when the label has no content or no entities.
            if (EditorSurface.SelectedLabelSurfaceNumbers == null)
            {
                return;
            }

            if (EditorSurface.SelectedLabelSurfaceNumbers.Count == 0)
            {
                return;
            }

            if (this.EditorSurface.ActiveRegion == null)
            {
                return;
            }

            // Negative bounds become 0, last is capped at the final entity index, and first is
            // lowered to last when it is larger. Example with 3 entities: (-2, 10) becomes (0, 2),
            // and (5, 1) becomes (1, 1).
            if (first < 0)
            {
                first = 0;
            }

            if (last < 0)
            {
                last = 0;
            }

            LabelContent label = this.EditorSurface.ActiveRegion.LabelContents.Find(EditorSurface.SelectedLabelSurfaceNumbers[0]);
            if (label == null)
            {
                return;
            }

            if (label.LabelEntities.Count == 0)
            {
                return;
            }

            if (last >= label.LabelEntities.Count)
            {
                last = label.LabelEntities.Count - 1;
            }

            if (first > last)
            {
                first = last;
            }

            // The surface number and the surface itself are read before the deselection calls that
            // follow, because those calls change the selection they come from.
            int labelsurfaceRef = EditorSurface.SelectedLabelSurfaceNumbers[0];
            ILabelSurface labelSLabelSurface = this.EditorSurface.SelectedLabelSurfaces.First();

            EditorSurface.DeselectAllLabelSurfaces();
            EditorSurface.DeselectAllShapes();

            List<IShape> lSelectedShapes = new List<IShape>();

            // After clamping, first is never above last, so the do-while always runs at least
            // once. Entities whose shape GoToShape cannot find are skipped rather than ending the
            // loop.
            do
            {
                IShape selectedShape = EditorSurface.GoToShape(labelsurfaceRef, label.LabelEntities[first].ID);

                if (selectedShape != null)
                {
                    lSelectedShapes.Add(selectedShape);
                }

                first++;
            }
            while (first <= last);

            // Shapes are gathered first and selected afterwards, each through the first Label of
            // the saved surface.
            foreach (IShape shape in lSelectedShapes)
            {
                labelSLabelSurface.Labels[0].SelectTheShapeInternal(shape);
            }
        }

        /// <summary>
        /// The method gets Rect of shape in EditorSurface by his index, for example we ask for third Rect[3] by calling this function for third item in list
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public Rect? SQATestersMethodGetAbsoluteRectOfShapeOnSelectedLabelSurface(int index)
        {
            // Returns null when there is no active region, no selected surface, the index is
            // negative or past the last entity, or the shape cannot be found.
            Rect? result = null;
            if (EditorSurface.ActiveRegion == null || !EditorSurface.SelectedLabelSurfaces.Any())
            {
                return result;
            }

            if (index < 0)
            {
                return result;
            }

            LabelSurface label = this.EditorSurface.SelectedLabelSurfaces.First();

            LabelContent labelContent = this.EditorSurface.ActiveRegion.LabelContents.Find(label.LabelSurfaceNumber);
            if (labelContent == null || index >= labelContent.LabelEntities.Count)
            {
                return result;
            }

            IShape selectedShape = EditorSurface.GoToShape(label.LabelSurfaceNumber, labelContent.LabelEntities[index].ID);
            if (selectedShape == null)
            {
                return result;
            }

            // The top-left corner of the rotated bounds, in dots, is converted to screen
            // coordinates through the Label of the saved surface that belongs to the active
            // region. Enumerable.First throws if no such Label exists.
            Point point = label.Labels.First(l => l.Region == EditorSurface.ActiveRegion).PointToScreen(new Point(selectedShape.RotatedBoundsInDots.X, selectedShape.RotatedBoundsInDots.Y));
            // ZoomFactor is a percentage, so the size is scaled by ZoomFactor / 100. Example:
            // bounds 200 by 80 at zoom 150 give a 300 by 120 rectangle.
            Size size = new Size((selectedShape.RotatedBoundsInDots.Width * EditorSurface.ZoomFactor) / 100, (selectedShape.RotatedBoundsInDots.Height * EditorSurface.ZoomFactor) / 100);
            return new Rect(point, size);
        }

        /// <summary>
        /// This method only return first selected shape number from EditorControl object
        /// </summary>
        /// <returns>The Selected Shape property(strings) like texts</returns>
        public string SQATestersMethodGetSelectedShapeTotalValue()
        {
            // Reads the first selected shape on the first selected label surface. Rich text
            // returns its text with line breaks replaced by the marker, a barcode returns its
            // human-readable text, and anything else returns an empty string.
            if (EditorSurface.SelectedLabelSurfaceNumbers == null)
            {
                return string.Empty;
            }

            if (EditorSurface.SelectedLabelSurfaceNumbers.Count == 0)
            {
                return string.Empty;
            }

            if (this.EditorSurface.GetSelectedShapesOnLabelNumber(EditorSurface.SelectedLabelSurfaceNumbers[0]).Count == 0)
            {
                return string.Empty;
            }

            IShape shape = this.EditorSurface.GetSelectedShapesOnLabelNumber(EditorSurface.SelectedLabelSurfaceNumbers[0])[0];
            if (shape.LabelEntity == null)
            {
                return string.Empty;
            }

            RichTextEntity entity = shape.LabelEntity as RichTextEntity;
            if (entity != null)
            {
                return entity.Value.Text.Replace(Environment.NewLine, SQATestersConstNewLine);
            }

            BarcodeEntity barcode = shape.LabelEntity as BarcodeEntity;
            if (barcode != null)
            {
                // Barcodes return the text as GetBarcodeVisibleText builds it from the mask and
                // encoded data, not the raw Value.
                return GetBarcodeVisibleText(barcode);
            }

            return string.Empty;
        }

        /// <summary>
        /// This method return total number of shapes(RichText and Barcode) on the label which is visble on the screen
        /// </summary>
        /// <returns></returns>
        public int SQATestersMethodShapesOnLabelCount()
        {
            // Counts only rich text and barcode entities on the first selected label surface,
            // summed over every region that has content for that surface number. First throws if
            // no surface is selected.
            int retVal = 0;

            LabelSurface labelSLabelSurface = this.EditorSurface.SelectedLabelSurfaces.First();

            int maxLabelQty = 0;
            foreach (Region region in this.EditorSurface.Regions)
            {
                maxLabelQty = maxLabelQty > region.LabelContents.GetLabelQty() ? maxLabelQty : region.LabelContents.GetLabelQty();
            }

            foreach (Region region in this.EditorSurface.Regions)
            {
                LabelContent label = region.LabelContents.Find(labelSLabelSurface.LabelSurfaceNumber);
                if (label != null)
                {
                    foreach (EntityBase entity in label.LabelEntities)
                    {
                        if (entity is RichTextEntity)
                        {
                            retVal++;
                            continue;
                        }

                        if (entity is BarcodeEntity)
                        {
                            retVal++;
                        }
                    }
                }
            }

            return retVal;
        }
        /// <summary>
        /// The method useed by SQATesters for collecting Shapes number from the primary data service
        /// </summary>
        /// <returns> Total shapes number in region</returns>
        public int SQATestMethodGetShapesNumber()
        {
            // Counts entities of every kind in every label content of every region, regardless of
            // selection.
            return this.EditorSurface.Regions.SelectMany(lamItem => lamItem.LabelContents).SelectMany(lamItem => lamItem.LabelEntities).Count();
        }

        /// <summary>
        /// The method gets full Rich Text string
        /// </summary>
        /// <returns>Rich Text Value</returns>
        public string SQATestMethodGetSelectedText()
        {
            // Returns the selected text only when the first selected rich text shape is open for
            // editing and its edit box has a non-empty selection; in every other case it returns
            // null.
            RichTextShape shape = EditorSurface.GetSelectedShapes().OfType<RichTextShape>().FirstOrDefault();
            if (shape == null)
            {
                return null;
            }

            if (!shape.IsOpenForEditing)
            {
                return null;
            }

            if (shape.RichTextEditBox.Selection.IsEmpty)
            {
                return null;
            }

            return shape.RichTextEditBox.Selection.Text.Replace(Environment.NewLine, SQATestersConstNewLine);
        }

        /// <summary>
        /// The method gets shape property by provided path
        /// </summary>
        /// <param name="path">for code of Rich Text: VariableString[0].Text.
        /// for properties of Barcode: CheckDigit.CheckDigitPosition </param>
        /// <returns>The property value</returns>
        public string SQATestMethodGetShapeProperty(string path)
        {
            // Walks a dotted property path from the first selected shape's entity by reflection.
            // It returns null when nothing is selected, the path has no segments, a property is
            // missing, or any value along the way is null.
            IShape shape = EditorSurface.GetSelectedShapes().FirstOrDefault();
            if (shape == null)
            {
                return null;
            }

            // RemoveEmptyEntries makes "A..B" behave like "A.B", and a path made only of dots
            // yields no segments.
            string[] pathChain = path.Split(new string[] { "." }, StringSplitOptions.RemoveEmptyEntries);
            if (pathChain.Length == 0)
            {
                return null;
            }
            try
            {
                object container = shape.LabelEntity;
                foreach (string chainItem in pathChain)
                {
                    Type type = container.GetType();

                    // Each segment is a word-character name optionally followed by a bracketed
                    // index, for example "VariableString[0]" gives name "VariableString" and index
                    // "0". A segment that does not match gives an empty name, which finds no
                    // property.
                    System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(@"^(?<name>\w+)(\[(?<index>.+)\])?$");
                    System.Text.RegularExpressions.Match match = regex.Match(chainItem);

                    string propertyName = match.Groups["name"].Value;
                    object index = match.Groups["index"].Success ? match.Groups["index"].Value : null;
                    if (index != null)
                    {
                        // The index is converted by looking at the type of the object that owns
                        // the property: if that type is generic, to its first type argument,
                        // otherwise to Int32.
                        index = type.IsGenericType ? Convert.ChangeType(index, type.GetGenericArguments()[0]) : Convert.ToInt32(index);
                    }

                    System.Reflection.PropertyInfo propertyInfo = type.GetProperty(propertyName);
                    if (propertyInfo == null)
                    {
                        return null;
                    }

                    // A segment with an index reads the property, then the item at that index
                    // through the value's indexer. A null value at any step ends the walk with null.
                    container = propertyInfo.GetValue(container, null);
                    if (index != null && container != null)
                    {
                        // Reads the value's "Item" indexer with the converted index.
                        container = container.GetType().GetProperty("Item").GetValue(container, new object[] { index });
                    }
                    if (container == null)
                    {
                        return null;
                    }
                }

                // Formats the final value with ToString and replaces line breaks with the marker.
                return container.ToString().Replace(Environment.NewLine, SQATestersConstNewLine);
            }
            catch (Exception exc)
            {
                // Failures from conversion, reflection or the indexer are logged at debug level,
                // and the method then returns null.
                ProxyLogger.Instance.Debug(exc);
            }

            return null;
        }

        /// <summary>
        /// This method is needed for SQATesters
        /// This method return any shape we need by index
        /// </summary>
        /// <param name="shapeIndex">Index of the shape</param>
        /// <returns>RichText or Barcode Shape value by his order in UDF file</returns>
        public string SQATestersMethodAccessToShapeContent(int shapeIndex)
        {
            // retVal counts rich text and barcode entities in order across the regions of the
            // first selected surface, and the entity whose position equals shapeIndex is returned.
            // Example: entities [text, line, barcode] give index 0 for the text and index 1 for
            // the barcode, because the line is not counted.
            int retVal = 0;

            LabelSurface labelSLabelSurface = this.EditorSurface.SelectedLabelSurfaces.First();

            int maxLabelQty = 0;
            foreach (Region region in this.EditorSurface.Regions)
            {
                maxLabelQty = maxLabelQty > region.LabelContents.GetLabelQty() ? maxLabelQty : region.LabelContents.GetLabelQty();
            }

            foreach (Region region in this.EditorSurface.Regions)
            {
                LabelContent label = region.LabelContents.Find(labelSLabelSurface.LabelSurfaceNumber);
                if (label != null)
                {
                    foreach (EntityBase entity in label.LabelEntities)
                    {
                        RichTextEntity text = entity as RichTextEntity;
                        if (text != null)
                        {
                            if (retVal == shapeIndex)
                            {
                                retVal++;
                                // Rich text with no text returns an empty string; a barcode
                                // returns its raw Value.
                                if (string.IsNullOrEmpty(text.Value.Text))
                                {
                                    return "";
                                }

                                return text.Value.Text.Replace(Environment.NewLine, SQATestersConstNewLine);
                            }

                            retVal++;
                            continue;
                        }

                        BarcodeEntity barcode = entity as BarcodeEntity;
                        if (barcode != null)
                        {
                            if (retVal == shapeIndex)
                            {
                                retVal++;
                                return barcode.Value;
                            }

                            retVal++;
                        }
                    }
                }
            }

            // An index past the last counted entity returns an empty string.
            return "";
        }
#endregion
        /// <summary>
        /// Placeholder barcodes have an empty Template. A default mask is set on the entity for the
        /// length of the helper call and then cleared again, so the entity keeps its empty template
        /// afterwards.
        /// </summary>
        string GetBarcodeVisibleText(BarcodeEntity barcodeObject)
        {
            BarcodeType barcodeType = barcodeObject.BarcodeType;
            PositionPoint humanReadableLocation = barcodeObject.HumanReadableLocation;
            string data = barcodeObject.Value;
            bool removeTemplate = false;

            // This portion is for the a placeholder barcodes
            // They have empty template, and before rendering the legity of barcode data and template are checked, resulting in exceptions in render manager
            // This workaround seats fine between Editor and existing rendering pipeline
            if (string.IsNullOrEmpty(barcodeObject.Template))
            {
                removeTemplate = true;

                barcodeObject.Template = BarcodeProperties.GetDefaultMask(barcodeType, humanReadableLocation, data);
            }

            string visibleText = GetBarcodeVisibleTextHelper(barcodeObject);
            if (removeTemplate)
            {
                barcodeObject.Template = string.Empty;
            }

            return visibleText;
        }

        /// <summary>
        /// Builds the human-readable barcode text in three steps: it works out a mask, adjusts and
        /// prefixes the data, and encodes it. It then applies a text mask to the encoded readable
        /// text and check digit.
        /// </summary>
        private static string GetBarcodeVisibleTextHelper(BarcodeEntity barcodeObject)
        {
            BarcodeModel barcodeModel = null;

            string mask = barcodeObject.Template;
            CheckDigitAlgorithm checkDigitAlgorithm = barcodeObject.CheckDigitAlgorithm;
            BarcodeType barcodeType = barcodeObject.BarcodeType;

            if (string.IsNullOrEmpty(mask))
            {
                // Falls back to the type's default mask when the template is empty, so AdjustData
                // always receives a mask.
                mask = BarcodeProperties.GetDefaultMask(barcodeObject.BarcodeType, barcodeObject.HumanReadableLocation, barcodeObject.Value);
            }

            // AdjustData takes the check digit algorithm and the mask by ref and may change
            // either; the encoder below uses the adjusted algorithm.
            string data = BarcodeProperties.AdjustData(barcodeObject.BarcodeType, ref checkDigitAlgorithm, barcodeObject.Value, ref mask);
            data = CommonBarcodeRenderer.GetPrefixedBarcodeValueForEncoding(barcodeObject, data);
            try
            {
                // Encoding errors are reported as ArgumentException. The data is named in the log
                // only when it is not blank, and the caller receives "Invalid Barcode" instead of
                // text.
                barcodeModel = BarcodeEncoder.GetEncoder(barcodeObject.BarcodeType).Encode(data, checkDigitAlgorithm);
            }
            catch (ArgumentException argumentException)
            {
                if (!string.IsNullOrWhiteSpace(data))
                {
                    ProxyLogger.Instance.Error(string.Format(CultureInfo.InvariantCulture, "Failed to encode: {0}", data), argumentException);
                }
                else
                {
                    ProxyLogger.Instance.Error(argumentException);
                }

                return "Invalid Barcode";
            }

            // The renderer is built from the entity's own Template, not the local mask. When its
            // mask is empty, a default mask built from the encoded readable text and check digit
            // is used.
            TextRenderer textRenderer = new TextRenderer(barcodeObject.Template, new System.Windows.Media.Typeface("Verdana"), 10, 0, 10);

            if (string.IsNullOrEmpty(textRenderer.TextMask))
            {
                textRenderer.TextMask = Renderers.BarcodeRenderer.CreateDefaultMask(barcodeModel.HumanReadableText, barcodeModel.CheckDigit);
            }

            return textRenderer.MaskText(barcodeModel.HumanReadableText, barcodeModel.CheckDigit);
        }
        
        /// <summary>
        /// Default editor: the items panel creates a plain EditorSurface.
        /// </summary>
        public EditorControl()
        {
            this.InitializeComponent();

            SetEditorSurface(typeof(EditorSurface));
            CompleteCreatingEditorControl();
        }

        /// <summary>
        /// Only the runtime type of the passed surface is used. The template creates a new instance
        /// of that type, and the passed object is not placed in the tree.
        /// </summary>
        public EditorControl(EditorSurface surface)
        {
            this.InitializeComponent();

            SetEditorSurface(surface.GetType());
            CompleteCreatingEditorControl();
        }

        private void CompleteCreatingEditorControl()
        {
            // Handlers added on this control receive routed events that bubble up from anywhere
            // inside it, including the rulers and the surface.
            this.AddHandler(ScrollViewer.ScrollChangedEvent, new ScrollChangedEventHandler(OnScrollChanged));

            this.AddHandler(Label.UpdateRulerObjectTrackLineEvent, new EventHandler<UpdateRulerObjectTrackLineEventArgs>(OnUpdateRulerObjectTrackLine));

            this.AddHandler(LabelSurface.AutosizeLengthChangedEvent, new RoutedEventHandler(OnUpdateShapeChanged));
            // This is the first read of EditorSurface, so SetEditorSurface must already have run
            // or the surface search would find nothing.
            this.EditorSurface.ZoomFactorChanged += this.OnUpdateShapeChanged;
            

            // Ctrl+Z undoes, while Ctrl+Shift+Z and Ctrl+Y redo. Dispose removes these same three
            // gestures.
            EditorCommands.EditorUndo.InputGestures.Add(new KeyGesture(Key.Z, ModifierKeys.Control));
            EditorCommands.EditorRedo.InputGestures.Add(new KeyGesture(Key.Z, ModifierKeys.Shift | ModifierKeys.Control));
            EditorCommands.EditorRedo.InputGestures.Add(new KeyGesture(Key.Y, ModifierKeys.Control));

            // Applies visibility for the current IsRulerVisible, which by now reflects the view
            // type read on first surface access.
            SetRulerVisibility(IsRulerVisible ? Visibility.Visible : Visibility.Collapsed);
        }

        /// <summary>
        /// Only a current tool that implements IInterruptableTool is interrupted; any other tool is
        /// left running.
        /// </summary>
        public void InterruptDrawing()
        {
            if (Label.CurrentTool is IInterruptableTool interruptableTool)
            {
                interruptableTool.Interrupt();
            }
        }

        /// <summary>
        /// Builds the items control style in code. Its template is ScrollViewer → EditorSurfaceView
        /// named "viewer" → ItemsPresenter, and the items panel is an instance of surfaceType named
        /// "Editor", marked as the items host. GetEditorSurface relies on IsItemsHost and the
        /// EditorSurfaceView property relies on the name "viewer".
        /// </summary>
        private void SetEditorSurface(Type surfaceType)
        {
            System.Windows.Controls.ItemsPanelTemplate itemsPanelTemplate = new System.Windows.Controls.ItemsPanelTemplate();

            System.Windows.FrameworkElementFactory editorSurfaceFactory = new FrameworkElementFactory(surfaceType);
            editorSurfaceFactory.SetValue(FrameworkElement.NameProperty, "Editor");
            // NaN width and height leave the surface sized by its content, anchored to the
            // top-left.
            editorSurfaceFactory.SetValue(FrameworkElement.WidthProperty, double.NaN);
            editorSurfaceFactory.SetValue(FrameworkElement.HeightProperty, double.NaN);
            editorSurfaceFactory.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Left);
            editorSurfaceFactory.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Top);            
            editorSurfaceFactory.SetValue(Panel.IsItemsHostProperty, true);

            System.Windows.FrameworkElementFactory scrollViewerFactory = new FrameworkElementFactory(typeof(ScrollViewer));
            scrollViewerFactory.SetValue(FrameworkElement.NameProperty, "scrollViewer");
            // CanContentScroll true allows the panel to take over scrolling if it implements
            // IScrollInfo.
            scrollViewerFactory.SetValue(ScrollViewer.CanContentScrollProperty, true);
            scrollViewerFactory.SetValue(UIElement.FocusableProperty, false);

            System.Windows.FrameworkElementFactory viewerFactory = new FrameworkElementFactory(typeof(EditorSurfaceView));
            viewerFactory.SetValue(FrameworkElement.NameProperty, "viewer");
            viewerFactory.SetValue(FrameworkElement.WidthProperty, double.NaN);
            viewerFactory.SetValue(FrameworkElement.HeightProperty, double.NaN);
            // The viewer never shrinks below 75 by 75.
            viewerFactory.SetValue(FrameworkElement.MinHeightProperty, 75.0);
            viewerFactory.SetValue(FrameworkElement.MinWidthProperty, 75.0);
            viewerFactory.SetValue(UIElement.FocusableProperty, false);
            viewerFactory.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Left);
            viewerFactory.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Top);
            
            FrameworkElementFactory itemsPresenterFactory = new FrameworkElementFactory(typeof(ItemsPresenter));

            System.Windows.Controls.ControlTemplate servicesControlTemplate = new System.Windows.Controls.ControlTemplate();
            viewerFactory.AppendChild(itemsPresenterFactory);
            scrollViewerFactory.AppendChild(viewerFactory);

            servicesControlTemplate.VisualTree = scrollViewerFactory;
            itemsPanelTemplate.VisualTree = editorSurfaceFactory;

            Style servicesListBoxStyle = new Style();
            servicesListBoxStyle.Setters.Add(new Setter(Control.TemplateProperty, servicesControlTemplate));
            // Scroll bars appear only when the content exceeds the viewport.
            servicesListBoxStyle.Setters.Add(new Setter(ScrollViewer.VerticalScrollBarVisibilityProperty, ScrollBarVisibility.Auto));
            servicesListBoxStyle.Setters.Add(new Setter(ScrollViewer.HorizontalScrollBarVisibilityProperty, ScrollBarVisibility.Auto));

            EditorSurfaceItemsControl.Style = servicesListBoxStyle;
            EditorSurfaceItemsControl.ItemsPanel = itemsPanelTemplate;
        }

        /// <summary>
        /// Depth-first search that applies the template at each level before reading its children,
        /// so it works before the first layout pass. The first EditorSurface found that is an items
        /// host is returned, or null if the branch has none.
        /// </summary>
        private EditorSurface GetEditorSurface(DependencyObject itemsControl)
        {
            DependencyObject grid = VisualHelper.FindVisualElement(this.PART_MainGrid, "Editor");
            (itemsControl as FrameworkElement)?.ApplyTemplate();
            for (int i = 0; i < System.Windows.Media.VisualTreeHelper.GetChildrenCount(itemsControl); i++)
            {
                EditorSurface surface = System.Windows.Media.VisualTreeHelper.GetChild(itemsControl, i) as EditorSurface;
                // The first EditorSurface that is an items host wins, searched depth-first.
                if (surface != null && surface.IsItemsHost)
                {
                    return surface;
                }

                surface = this.GetEditorSurface(System.Windows.Media.VisualTreeHelper.GetChild(itemsControl, i));
                if (surface != null)
                {
                    return surface;
                }
            }

            return null;
        }

        /// <summary>
        /// Preview runs before child elements handle the move, so the rulers can track the pointer
        /// over the whole control.
        /// </summary>
        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            base.OnPreviewMouseMove(e);

            this.VRuler.NotifyPreviewMouseMove(e);
            this.HRuler.NotifyPreviewMouseMove(e);
        }

        /// <summary>
        /// ScrollChanged bubbles from every ScrollViewer inside the control. Only the one whose
        /// visual parent is the editor's items control, which is the template root, moves the
        /// rulers.
        /// </summary>
        private void OnScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            ScrollViewer scrollViewer = e.OriginalSource as ScrollViewer;

            if (scrollViewer != null)
            {
                ItemsControl itemsControl = System.Windows.Media.VisualTreeHelper.GetParent(scrollViewer) as ItemsControl;

                if (itemsControl != null && itemsControl == EditorSurfaceItemsControl)
                {
                    this.VRuler.NotifyScrollChanged(e);
                    this.HRuler.NotifyScrollChanged(e);
                }
            }
        }

        private void OnUpdateRulerObjectTrackLine(object sender, UpdateRulerObjectTrackLineEventArgs e)
        {
            this.VRuler.NotifyObjectMove(e);
            this.HRuler.NotifyObjectMove(e);
        }

        /// <summary>
        /// Handles autosize length changes: the rulers redraw, the OnShapeUpdate callback runs if
        /// one is set, and the event is marked handled so it stops bubbling here.
        /// </summary>
        private void OnUpdateShapeChanged(object sender, RoutedEventArgs e)
        {
            this.VRuler.NotifyShapeManipulated();
            this.HRuler.NotifyShapeManipulated();

            if (this.OnShapeUpdate != null)
            {
                this.OnShapeUpdate(sender, e);
            }

            e.Handled = true;
        }

        /// <summary>
        /// Zoom overload: it passes the old and new zoom values, cast to int, so the rulers can
        /// rescale.
        /// </summary>
        private void OnUpdateShapeChanged(object sender, EditorPropertyChangedEventArgs e)
        {
            this.VRuler.ZoomLevelChanged((int)e.OldValue, (int)e.NewValue);
            this.HRuler.ZoomLevelChanged((int)e.OldValue, (int)e.NewValue);
        }

        /// <summary>
        /// The rulers follow the first selected label surface. When the selection becomes empty
        /// they keep the surface they had.
        /// </summary>
        private void OnSelectedLabelSurfacesChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (this.EditorSurface.SelectedLabelSurfaceNumbers.Count > 0)
            {
                LabelSurface label = this.EditorSurface.SelectedLabelSurfaces.First();

                this.VRuler.LabelSurface = label;
                this.HRuler.LabelSurface = label;
            }
        }

        /// <summary>
        /// Showing the rulers subscribes to selection changes and points the rulers at the current
        /// first selected surface; hiding them unsubscribes.
        /// </summary>
        public void SetRulerVisibility(Visibility visibility)
        {
            this.HRuler.Visibility = visibility;
            this.VRuler.Visibility = visibility;

            if (visibility == Visibility.Visible)
            {
                this.EditorSurface.SelectedLabelSurfaceNumbers.CollectionChanged += OnSelectedLabelSurfacesChanged;
                if (this.EditorSurface.SelectedLabelSurfaceNumbers.Count > 0)
                {
                    this.VRuler.LabelSurface = this.EditorSurface.SelectedLabelSurfaces.First();
                    this.HRuler.LabelSurface = this.EditorSurface.SelectedLabelSurfaces.First();
                }
            }
            else
            {
                this.EditorSurface.SelectedLabelSurfaceNumbers.CollectionChanged -= OnSelectedLabelSurfacesChanged;
            }
        }

        /// <summary>
        /// Aligns the ruler origins with where labels start on the ruler's surface: Y for the
        /// vertical ruler, X for the horizontal one. A ruler with no surface is skipped.
        /// </summary>
        public void UpdateRulerPosition()
        {
            if (this.VRuler.LabelSurface != null)
            {
                this.VRuler.rulerDrawing.LabelSurfaceTopOffset = this.VRuler.LabelSurface.GetStartLocationForLabels().Y;
            }

            if (this.HRuler.LabelSurface != null)
            {
                this.HRuler.rulerDrawing.LabelSurfaceLeftOffset = this.HRuler.LabelSurface.GetStartLocationForLabels().X;
            }
        }

        /// <summary>
        /// The unit is stored on the surface first, then both rulers are notified.
        /// </summary>
        public void SetRulerUnitOfMeasure(RulerUnit unit)
        {
            this.EditorSurface.UnitOfMeasure = unit;
            this.VRuler.NotifyUnitChanged(unit);
            this.HRuler.NotifyUnitChanged(unit);
        }

        /// <summary>
        /// Forces both ruler drawings to repaint on the next render pass.
        /// </summary>
        public void ForceRulerRedraw()
        {
            this.VRuler.rulerDrawing.InvalidateVisual();
            this.HRuler.rulerDrawing.InvalidateVisual();
        }

        /// <summary>
        /// Ctrl+wheel zooms in steps of 10, clamped to the surface limits. Example: zoom 95 with
        /// maximum 100 goes to 100, and zoom 15 with minimum 10 goes to 10. Marking the event
        /// handled keeps the wheel from also scrolling.
        /// </summary>
        protected override void OnPreviewMouseWheel(MouseWheelEventArgs e)
        {
            base.OnPreviewMouseWheel(e);

            // When zooming is disabled the wheel event passes through untouched.
            if (!this.IsZoomingEnabled)
            {
                return;
            }

            if (this.EditorSurface != null && ToolBase.IsControlButtonPressed)
            {
                int zoomDelta = 10;

                if (e.Delta > 0)
                {
                    if (this.EditorSurface.ZoomFactor + zoomDelta <= this.EditorSurface.MaximumZoomFactor)
                    {
                        this.EditorSurface.ZoomFactor += zoomDelta;
                    }
                    else
                    {
                        this.EditorSurface.ZoomFactor = this.EditorSurface.MaximumZoomFactor;
                    }
                }
                else
                {
                    if (this.EditorSurface.ZoomFactor - zoomDelta >= this.EditorSurface.MinimumZoomFactor)
                    {
                        this.EditorSurface.ZoomFactor -= zoomDelta;
                    }
                    else
                    {
                        this.EditorSurface.ZoomFactor = this.EditorSurface.MinimumZoomFactor;
                    }
                }

                e.Handled = true;
            }
        }

        /// <summary>
        /// Supplies an EditorControlAutomationPeer for UI automation clients.
        /// </summary>
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new EditorControlAutomationPeer(this);
        }

        /// <summary>
        /// Property-changed callback for IsRulerVisible; it turns the new bool into a Visibility
        /// for SetRulerVisibility.
        /// </summary>
        private static void OnIsRulerVisibleChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            EditorControl control = sender as EditorControl;
            if (control != null)
            {
                control.SetRulerVisibility((bool)args.NewValue ? Visibility.Visible : Visibility.Collapsed);
            }
        }

        #region IDisposable Members

        /// <summary>
        /// The items source is cleared before the surface is disposed, and m_editorSurface is used
        /// directly, so this expects the surface to have been found during construction. After the
        /// rulers are disposed they are set to null.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
            
                this.EditorSurfaceItemsControl.ClearValue(ItemsControl.ItemsSourceProperty);

                this.m_editorSurface.ZoomFactorChanged -= this.OnUpdateShapeChanged;
                this.EditorSurface.SelectedLabelSurfaceNumbers.CollectionChanged -= OnSelectedLabelSurfacesChanged;
                m_editorSurface.Dispose();

                this.RemoveHandler(ScrollViewer.ScrollChangedEvent, new ScrollChangedEventHandler(OnScrollChanged));
                this.RemoveHandler(Label.UpdateRulerObjectTrackLineEvent, new EventHandler<UpdateRulerObjectTrackLineEventArgs>(OnUpdateRulerObjectTrackLine));
                this.RemoveHandler(LabelSurface.AutosizeLengthChangedEvent, new RoutedEventHandler(OnUpdateShapeChanged));

                EditorCommands.EditorUndo.InputGestures.Remove(new KeyGesture(Key.Z, ModifierKeys.Control));
                EditorCommands.EditorRedo.InputGestures.Remove(new KeyGesture(Key.Z, ModifierKeys.Shift | ModifierKeys.Control));
                EditorCommands.EditorRedo.InputGestures.Remove(new KeyGesture(Key.Y, ModifierKeys.Control));

                this.HRuler?.Dispose();
                this.HRuler = null;
                this.VRuler?.Dispose();
                this.VRuler = null;
                this.DataContext = null;
            }
        }

        /// <summary>
        /// Public entry point that runs the full cleanup path by passing true.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
        }

        #endregion
    }
}
