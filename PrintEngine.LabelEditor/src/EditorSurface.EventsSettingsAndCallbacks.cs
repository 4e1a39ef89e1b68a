using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using PrintEngine.LabelEditor.CommandHistory;
using PrintEngine.LabelEditor.Event_Args;
using PrintEngine.LabelProperties;
using PrintEngine.UDF;

namespace PrintEngine.LabelEditor
{
    /// <summary>
    /// The members of the editor surface that its other partial files use and none of them
    /// declares: the collaborators created in the constructor, the display grid, the events the
    /// host listens to and the dependency property callbacks registered in the static constructor.
    /// </summary>
    public partial class EditorSurface : VirtualizingPanel, IScrollInfo, INotifyPropertyChanged, IEditorSurface, IDisposable
    {
        private bool m_showUnprintableMargins;
        private int m_displayColumnCount = 1;
        private int m_displayRowCount = 1;

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Raised after the zoom factor changed (old and new value in percent).</summary>
        public event EventHandler<EditorPropertyChangedEventArgs> ZoomFactorChanged;

        /// <summary>Asks the host whether linked objects may be split before they are changed.</summary>
        public event EventHandler<AskAppSplitLinkedObjectArgs> OnSplitLinkedObjects;

        /// <summary>Lets the host paste linked objects itself; it returns true when it did.</summary>
        public event PasteLinkedObjectsHandler PasteLinkedObjects;

        public event EventHandler PreviewShapeCreated;

        public event EventHandler LabelsUpdatedToUdf;

        public event EventHandler<LabelDeletedEventArgs> LabelDeleted;

        public event EventHandler<ObjectChangedEventArgs> FrameEntityColorChanged;

        public event EventHandler<AskAppIfSingleClickSelectOrOpenObjectEventArgs> AskAppIfSingleClickSelectOrOpenObject;

        public event EventHandler<VisibleLabelSurfacesChangedEventArgs> OnVisibleLabelSurfacesChanged;

        public event EventHandler<EditorSurfaceItemsChangedEventArgs> OnChildCollectionChanged;

        /// <summary>Raised when the undo history changed.</summary>
        public event EventHandler<HistoryChangeArgs> OnChanged;

        #endregion

        #region Collaborators

        public RichTextEditBox RichTextEditBox { get; private set; }

        public SelectionProperties SelectionProperties { get; private set; }

        public SelectionManager SelectionManager { get; private set; }

        public RecordLinkedEntityChanges LinkedEntityChangeRecorder { get; private set; }

        /// <summary>Label-wide properties (part, colour type) shared with the selection properties.</summary>
        public LabelPropertiesClass LabelProperties { get; private set; }

        /// <summary>The style given to every label (null: the theme's).</summary>
        public Style MasterLabelStyle { get; set; }

        /// <summary>The style given to every label surface (null: the theme's).</summary>
        public Style MasterLabelSurfaceStyle { get; set; }

        #endregion

        #region Settings

        public bool ShowExtraBlankRow
        {
            get { return (bool)GetValue(ShowExtraBlankRowProperty); }
            set { SetValue(ShowExtraBlankRowProperty, value); }
        }

        public bool ShowUnprintableMargins
        {
            get { return m_showUnprintableMargins; }
            set
            {
                if (m_showUnprintableMargins == value)
                {
                    return;
                }

                m_showUnprintableMargins = value;
                InvalidateVisual();
                NotifyPropertyChanged("ShowUnprintableMargins");
            }
        }

        /// <summary>Objects that are not part of the template may be changed (off while only the template's fields are edited).</summary>
        public bool CanChangeNonTemplateItems { get; set; } = true;

        /// <summary>Moving to a template text box opens it for typing at once.</summary>
        public bool DoQuickOpenTemplateTextBoxes { get; set; }

        public bool CanUnlinkDataBoundObjectsOnDoubleClick { get; set; }

        /// <summary>Enter on the last line of stacked text adds a line instead of moving on.</summary>
        public bool AllowEnterToAddLine { get; set; }

        /// <summary>Whether the default font size is checked against the new part when the part changes.</summary>
        public bool CheckDefaultFontSizeFitsWhenPartChanges { get; set; } = true;

        /// <summary>Copies are set for a whole display row rather than per label.</summary>
        public bool UseRowCopies
        {
            get { return m_UseRowCopies; }
            set
            {
                m_UseRowCopies = value;
                foreach (var labelSurface in InternalChildren.OfType<LabelSurface>())
                {
                    labelSurface.UseRowCopies = value;
                }
            }
        }

        public int MaximumSupportedLabels
        {
            get { return _maximumSupportedLabels; }
            set { _maximumSupportedLabels = value; }
        }

        /// <summary>How many labels are printed (the last printable label number + 1).</summary>
        public int TotalNumberOfPrintableLabels
        {
            get { return m_printableLabelQty; }
            set { m_printableLabelQty = value; }
        }

        /// <summary>True while the host application runs a template (fields filled in on fixed labels).</summary>
        public bool IsRunningTemplate
        {
            get { return Label.IsRunningTemplateConsumingApplication; }
        }

        /// <summary>
        /// True while a template runs whose template objects hold more than preprinted images and
        /// line art (text or barcodes the user fills in).
        /// </summary>
        public bool IsRunningTemplateWithMoreThanPreprintedGraphicsAndFrames
        {
            get
            {
                return IsRunningTemplate &&
                       Regions.SelectMany(r => r.LabelContents)
                              .SelectMany(c => c.LabelEntities)
                              .Any(e => e.IsTemplate && !(e is ImageEntity) && !(e is PolyPolyLineEntity));
            }
        }

        /// <summary>True when a label, shown or not, has changes that are not saved.</summary>
        public bool IsDirty
        {
            get
            {
                return m_offscreenLabelsDirty ||
                       InternalChildren.OfType<LabelSurface>().SelectMany(s => s.Labels).Any(l => l.DirtyBit);
            }
        }

        #endregion

        #region Display grid

        /// <summary>Labels shown side by side in one row of the multiple view.</summary>
        public int DisplayColumnCount
        {
            get { return m_displayColumnCount; }
            set
            {
                int count = Math.Max(1, value);
                if (count == m_displayColumnCount)
                {
                    return;
                }

                m_displayColumnCount = count;
                InvalidateMeasure();
                NotifyPropertyChanged("DisplayColumnCount");
            }
        }

        /// <summary>Rows of labels shown in the multiple view.</summary>
        public int DisplayRowCount
        {
            get { return m_displayRowCount; }
            set
            {
                if (value == m_displayRowCount)
                {
                    return;
                }

                m_displayRowCount = value;
                InvalidateMeasure();
                NotifyPropertyChanged("DisplayRowCount");
            }
        }

        public int LabelsPerRow
        {
            get { return DisplayColumnCount; }
        }

        /// <summary>The rows needed to show the most labels the surface supports.</summary>
        public int MaxNumberOfRows
        {
            get { return (int)Math.Ceiling((double)MaximumSupportedLabels / LabelsPerRow); }
        }

        /// <summary>
        /// The label number the single view shows: the first selected label surface, else the
        /// first label (as SingleView.GetVisibleChildren does).
        /// </summary>
        public int? SingleViewVisibleLabelNumber
        {
            get
            {
                if (SelectedLabelSurfaceNumbers == null || SelectedLabelSurfaceNumbers.Count == 0)
                {
                    return 0;
                }

                return SelectedLabelSurfaceNumbers[0];
            }
        }

        #endregion

        #region Overloads the other partial files call

        public void UpdateLabelsToUdf(int labelNumber)
        {
            UpdateLabelsToUdf(labelNumber, labelNumber);
        }

        /// <summary>Drops the realized label surfaces that are no longer on screen.</summary>
        private void CleanUpItems()
        {
            CleanUpItems(CalculateChildrenVisibleOnScreen());
        }

        #endregion

        #region Saving the history and default properties (the host keeps them per open label)

        public CompositeUndoHistory GetUndoHistory()
        {
            return UndoHistory;
        }

        public List<byte[]> SerializeUndoHistory()
        {
            // One entry per history item, oldest first, so that pushing them back restores the same stack.
            return UndoHistory.UndoStack.Reverse().Select(item => SerializeForHost(item)).ToList();
        }

        public List<byte[]> SerializeRedoHistory()
        {
            return UndoHistory.RedoStack.Reverse().Select(item => SerializeForHost(item)).ToList();
        }

        public void DeserializeUndoHistory(List<byte[]> data)
        {
            if (data != null)
            {
                UndoHistory.PushUndoStackItems(data.Select(DeserializeForHost).OfType<IHistoryItem>().ToArray());
            }
        }

        public void DeserializeRedoHistory(List<byte[]> data)
        {
            if (data != null)
            {
                UndoHistory.PushRedoStackItems(data.Select(DeserializeForHost).OfType<IHistoryItem>().ToArray());
            }
        }

        public byte[] SerializeDefaultProperties()
        {
            return SerializeForHost(DefaultProperties);
        }

        public void DeserializeDefaultProperties(byte[] data)
        {
            var defaultProperties = DeserializeForHost(data) as DefaultProperties;
            if (defaultProperties != null)
            {
                DefaultProperties = defaultProperties;
            }
        }

        /// <summary>
        /// The formatter the history items expect: its context holds this surface and the design,
        /// and the label objects' surrogates (LabelObjectSurrogates) reattach font and rich text
        /// properties to this surface's selection properties.
        /// </summary>
        private BinaryFormatter CreateHostFormatter()
        {
            var context = new StreamingContext(StreamingContextStates.All, new object[] { this, LabelDesign });
            return new BinaryFormatter(LabelObjectSurrogates.CreateSelector(context), context);
        }

        private byte[] SerializeForHost(object graph)
        {
            using (var stream = new MemoryStream())
            {
                CreateHostFormatter().Serialize(stream, graph);
                return stream.ToArray();
            }
        }

        private object DeserializeForHost(byte[] data)
        {
            if (data == null || data.Length == 0)
            {
                return null;
            }

            using (var stream = new MemoryStream(data))
            {
                return CreateHostFormatter().Deserialize(stream);
            }
        }

        #endregion

        #region Styles and transforms

        public object GetValueInLabelStyle(DependencyProperty dependencyProperty)
        {
            return PropertyHelper.GetValueInLabelStyle(this, dependencyProperty);
        }

        /// <summary>The transform that turns each label by the view rotation (0, 90, 180 or 270 degrees).</summary>
        public static Transform GetLabelLayoutTransform(EditorSurface editorSurface, double labelViewRotation)
        {
            if (labelViewRotation == 0)
            {
                return Transform.Identity;
            }

            return new RotateTransform(labelViewRotation);
        }

        #endregion

        #region Dependency property callbacks

        private static void OnZoomFactorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var surface = (EditorSurface)d;
            double scale = (int)e.NewValue / 100.0;
            surface.LayoutTransform = new ScaleTransform(scale, scale);
            surface.UpdateScrollInfo();
            surface.InvalidateMeasure();
            surface.ZoomFactorChanged?.Invoke(surface, new EditorPropertyChangedEventArgs(e));
            surface.NotifyPropertyChanged("ZoomFactor");
        }

        private static void MinimumZoomFactorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var surface = (EditorSurface)d;
            if (surface.ZoomFactor < (int)e.NewValue)
            {
                surface.ZoomFactor = (int)e.NewValue;
            }
        }

        private static void MaximumZoomFactorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var surface = (EditorSurface)d;
            if (surface.ZoomFactor > (int)e.NewValue)
            {
                surface.ZoomFactor = (int)e.NewValue;
            }
        }

        private static void OnViewTypeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var surface = (EditorSurface)d;
            surface.UpdateView((EditorSurfaceViewType)e.NewValue);
            surface.NotifyPropertyChanged("ViewType");
        }

        private static void OnShowLinerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var surface = (EditorSurface)d;
            surface.ResetMeasureEtalon();
            surface.RecreateLabelSurfaces();
        }

        private static void OnLinerColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((EditorSurface)d).InvalidateVisual();
        }

        private static void OnShowGridChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var surface = (EditorSurface)d;
            foreach (var label in surface.InternalChildren.OfType<LabelSurface>().SelectMany(s => s.Labels))
            {
                label.SetGridsVisibility((bool)e.NewValue);
            }

            surface.NotifyPropertyChanged("ShowGrid");
        }

        private static void OnAutoSizeChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var surface = (EditorSurface)d;
            if ((bool)e.NewValue)
            {
                surface.RecalculateAutosizePositions();
            }
            else
            {
                surface.ClearAutosizePositions();
            }

            surface.ResetMeasureEtalon();
            surface.InvalidateMeasure();
        }

        private static bool LabelSurfaceViewTypeValidateCallback(object value)
        {
            return value is LabelSurfaceViewType && Enum.IsDefined(typeof(LabelSurfaceViewType), value);
        }

        private static void OnLabelSurfaceViewTypeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var surface = (EditorSurface)d;
            if (surface.View != null)
            {
                surface.View.UpdateLabelSurfaceViewType((LabelSurfaceViewType)e.NewValue);
            }

            surface.ResetMeasureEtalon();
            surface.InvalidateMeasure();
            surface.NotifyPropertyChanged("LabelSurfaceViewType");
        }

        /// <summary>Keeps the view rotation a quarter turn between 0 and 270 degrees.</summary>
        private static object OnCoerceLabelViewRotation(DependencyObject d, object baseValue)
        {
            double rotation = (double)baseValue % 360;
            if (rotation < 0)
            {
                rotation += 360;
            }

            return Math.Round(rotation / 90) * 90 % 360;
        }

        private static void OnLabelViewRotationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var surface = (EditorSurface)d;
            Transform transform = GetLabelLayoutTransform(surface, (double)e.NewValue);
            foreach (var label in surface.InternalChildren.OfType<LabelSurface>().SelectMany(s => s.Labels))
            {
                label.LayoutTransform = transform;
            }

            surface.ResetMeasureEtalon();
            surface.InvalidateMeasure();
            surface.NotifyPropertyChanged("LabelViewRotation");
        }

        #endregion
    }
}
