/*
 * Implements IEditorSurface as the read-only context that PreviewSurface passes to every Label it
 * builds. Four members hold state: ActiveRegion, TotalNumberOfPrintableLabels, PartInfo and
 * ChangeSingleLabelSize, all written by PreviewSurface.DisplayDesign. Regions wraps ActiveRegion
 * in a one-item list. Editing features answer with fixed off or zero values: no grid, snapping,
 * selection, line mode, scroll offsets or viewport. Many editing, selection and undo members throw
 * NotImplementedException when called, so label code using this context must keep to reading.
 */
using PrintEngine.LabelEditor.CommandHistory;
using PrintEngine.LabelProperties;
using System;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Media;
using PrintEngine.LabelEditor;
using Microsoft.Win32;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Windows.Input;
using System.ComponentModel;
using PrintEngine.LabelPartsDB;
using PrintEngine.LabelProperties.ObjectProperties.MirrorAndWrap;
using PrintEngine.UDF;
using PrintEngine.LabelEditor.ObjectProperties;

namespace LabelPreview
{
    /// <summary>
    /// A single instance is shared by all labels of one PreviewSurface and is refilled on each
    /// DisplayDesign call.
    /// </summary>
    public class PreviewSurfaceProperties : IEditorSurface
    {

        /// <summary>
        /// Set by DisplayDesign to the design's first region; Regions returns it, and it is null
        /// until DisplayDesign runs.
        /// </summary>
        public Region ActiveRegion { get; set; }

        /// <summary>
        /// Always false; the setter discards the value.
        /// </summary>
        public bool IsLineMode
        {
            get
            {
                return false;
            }
            set { }
        }

        /// <summary>
        /// Always true; the setter discards the value.
        /// </summary>
        public bool AutofitOnResizeRichText
        {
            get
            {
               return true;
            }
            set {  }
        }

        /// <summary>
        /// Returns null, so code reading default properties through this context must handle null.
        /// </summary>
        public DefaultProperties DefaultProperties
        {
            get { return null; }
        }

        /// <summary>
        /// Returns null, matching a surface where nothing can be selected.
        /// </summary>
        public SelectionProperties SelectionProperties
        {
            get
            {
               return null;
            }
        }

        /// <summary>
        /// The three handle colors are fixed at green and cannot be set.
        /// </summary>
        public Color SelectionHandleFirstObjectColor
        {
            get { return Colors.Green; }
        }

        public Color SelectionHandleColor
        {
            get { return Colors.Green; }
        }

        public System.Windows.Media.Color HandleColor
        {
            get { return Colors.Green; }
        }

        /// <summary>
        /// The only handle color that differs from green.
        /// </summary>
        public System.Windows.Media.Color SecondaryHandleColor
        {
            get { return System.Windows.Media.Colors.DodgerBlue; }
        }

       
        /// <summary>
        /// Fixed at 1 and independent of PreviewSurface.ZoomFactor, which scales the labels through
        /// the surface's LayoutTransform instead.
        /// </summary>
        public int ZoomFactor
        {
            get
            {
               return 1;
            }
        }

        /// <summary>
        /// Always false; assignments are ignored.
        /// </summary>
        public bool ShowLabelNumber
        {
            get
            {
                return false;
            }
            set
            {
               
            }
        }

        /// <summary>
        /// Always false.
        /// </summary>
        public bool IsEditingTemplate
        {
            get {
                return false;
            }
        }

        /// <summary>
        /// Filled by DisplayDesign from GetPrintableLabelQty on the active region. It fixes how
        /// many labels are built and the highest page number GoToPage accepts.
        /// </summary>
        public int TotalNumberOfPrintableLabels
        {
            get;
            set;
        }

        public System.Collections.ObjectModel.ObservableCollection<LabelSurface> SelectedLabelSurfaces
        {
            get { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Both scroll offsets are 0, because the preview does not scroll.
        /// </summary>
        public double VerticalOffset
        {
            get { return 0; }
        }

        public double HorizontalOffset
        {
            get { return 0; }
        }

        /// <summary>
        /// Always the arrow cursor; assignments are ignored.
        /// </summary>
        public System.Windows.Input.Cursor Cursor
        {
            get
            {
                return System.Windows.Input.Cursors.Arrow;
            }
            set{}
        }


        /// <summary>
        /// The labels live in PreviewSurface.Children, not here; reading this member throws
        /// NotImplementedException.
        /// </summary>
        public System.Windows.Controls.UIElementCollection Children
        {
            get
            {
                throw new NotImplementedException();
            }
        }

        public RichTextEditBox RichTextEditBox
        {
            get
            {
                throw new NotImplementedException();
            }
        }

       

        /// <summary>
        /// Selection rectangle and selection-changed events are both off, and their setters discard
        /// values.
        /// </summary>
        public bool ShowSelectionRectangle { get { return false; } set { } }

        public bool AllowRaiseSelectionChangedEvent { get { return false;  } set { } }

        public bool AppHasCustomPaste { get { return false;  } }
        
        

        /// <summary>
        /// The label view is never rotated.
        /// </summary>
        public double LabelViewRotation { get { return 0; } }

        public void SetDefaultDPI(int horizontalDpi, int verticalDpi)
        {
            throw new NotImplementedException();
        }

        public LabelSurface GetPreviousLabelSurface(LabelSurface current)
        {
            throw new NotImplementedException();
        }

        public LabelSurface  GetNextLabelSurface(LabelSurface current)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Returns the rectangle unchanged and scrolls nothing.
        /// </summary>
        public Rect MakeVisible(System.Windows.Media.Visual visual, Rect rectangle)
        {
            return rectangle;
        }

        public void UpdateAllRelatedShapes(PrintEngine.LabelEditor.IShape currentShape)
        {
            throw new NotImplementedException();
        }

        public void CloseOpenShapes()
        {
            throw new NotImplementedException();
        }

        public void DeselectAllShapes()
        {
            throw new NotImplementedException();
        }

        public void SelectLabelSurface(int labelNumber)
        {
            throw new NotImplementedException();
        }

        public void DeselectLabelSurface(int labelNumber)
        {
            throw new NotImplementedException();
        }

        public void SetAllPrintableVisuals()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Adds no labels and reports 0 added.
        /// </summary>
        public int AddLabelsToMatchUdf()
        {
            return 0;
        }

        public void UpdateLabelsToUdf()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Returns null for every index.
        /// </summary>
        public LabelSurface RealizeAndLayoutLabelSurface(int labelIndex)
        {
            return null;
        }

        public void PushUndoItem(IHistoryItem historyItem)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// [DefaultValue] only informs designers and serializers; it does not assign the property,
        /// so until set, the property holds default(Color).
        /// </summary>
        [DefaultValue(typeof(Color), "DarkGray")]
        public Color LabelUnprintableColor { get; set; }

        /// <summary>
        /// Same as LabelUnprintableColor: the attribute records White for tooling but does not set
        /// it.
        /// </summary>
        [DefaultValue(typeof(Color), "White")]
        public Color LabelPrintableColor { get; set; }

        /// <summary>
        /// Plain stored flags with no side effects in this class.
        /// </summary>
        public bool IsAllowedEditLabelFile { get; set; }

        public bool DoQuickOpenTemplateTextBoxes { get; set; }

        public void NotifyShapesOfPropertyChange(IEnumerable<PrintEngine.UDF.EntityBase> labelEntities)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Set by DisplayDesign to the part info passed with the design; the attribute does not
        /// initialize it.
        /// </summary>
        [DefaultValue(null)]
        public LabelPartInfo PartInfo { get; set; }

        public LabelSurface GetLabelSurfaceFromLabelNumber(int labelNumber)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Does nothing, as no copies are edited in the preview.
        /// </summary>
        public void StopEditingLabelCopies()
        {
            
        }

        public void MoveToElementAtLeft()
        {
            throw new NotImplementedException();
        }

        public void SetRendererDpi(int renderHDpi, int renderVDpi, bool useRenderDpi)
        {
            throw new NotImplementedException();
        }

        public bool IsLabelVisible(int labelNumber)
        {
            throw new NotImplementedException();
        }

        public IDisposable DeclareChangeBlock()
        {
            throw new NotImplementedException();
        }

        public void MoveToElementAtRight()
        {
            throw new NotImplementedException();
        }

        public void MoveToElementBelow()
        {
            throw new NotImplementedException();
        }

        public void MoveToElementAbove()
        {
            throw new NotImplementedException();
        }

        public void DeselectAllLabelSurfaces()
        {
            throw new NotImplementedException();
        }

        public bool CanChangeNonTemplateItems
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        public SelectionChangedController SelectionChangedController
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        public void SetDirtyBit()
        {
            throw new NotImplementedException();
        }

        public void RaiseAskAppIfSingleClickSelectOrOpenObjectEventArgs(AskAppIfSingleClickSelectOrOpenObjectEventArgs args)
        {
            throw new NotImplementedException();
        }

        System.Collections.Generic.IEnumerable<LabelSurface> IEditorSurface.SelectedLabelSurfaces
        {
            get { throw new NotImplementedException(); }
        }

        public SelectionManager SelectionManager
        {
            get { throw new NotImplementedException(); }
        }

        public RecordLinkedEntityChanges LinkedEntityChangeRecorder
        {
            get { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Plain stored flag with no side effects in this class.
        /// </summary>
        public bool UpdateAllDataBoundObjectsByDefault { get; set; }

        public bool AllowAutoSizeLabels
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Set by DisplayDesign to true when any region of the design has ChangeSingleLabel, even
        /// though only the first region is previewed.
        /// </summary>
        public bool ChangeSingleLabelSize { get; set; }

        public RulerUnit UnitOfMeasure
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// From here on, several settings can be read but not written: each getter returns false or
        /// 0, and each setter throws NotImplementedException.
        /// </summary>
        public bool ShowGrid
        {
            get
            {
                return false;
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        public double SnapSpacing
        {
            get
            {
                return 0;
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        public bool SnapToGrid
        {
            get
            {
                return false;
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        public bool SnapToObjects
        {
            get
            {
                return false;
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        public double MaxLabelLength
        {
            get
            {
                return 0;
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        public double MinLabelLength
        {
            get
            {
                return 0;
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        public bool ShowUnprintableMargins
        {
            get
            {
                return false;
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Virtual, so a derived class can give a different answer.
        /// </summary>
        public virtual bool AllowResizeLabelOnAutoSize
        {
            get
            {
                return false;
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        public bool AutoSizeLabel
        {
            get
            {
                return false;
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        public bool IsDuplicateEnds
        {
            get
            {
                return false ;
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        public bool IsRotateEnds
        {
            get
            {
                return false;
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        public void RealizeAndLayoutDuplicateOrRotateEnds()
        {
            throw new NotImplementedException();
        }

        public void UpdateAllDatboundEntitiesFromShape(PrintEngine.LabelEditor.IShape currentShape, Point? previousPosition = null)
        {
            throw new NotImplementedException();
        }

        public void UpdateAllCopyObjectsFromShape(PrintEngine.LabelEditor.IShape currentShape, Point? previousPosition = null)
        {
            throw new NotImplementedException();
        }

        public void UpdateAllMirrorLinkedEntitiesFromShape(PrintEngine.LabelEditor.IShape currentShape)
        {
            throw new NotImplementedException();
        }

        public void UpdateLabelsToUdf(int startLabel, int endLabel)
        {
            throw new NotImplementedException();
        }

        public IEnumerable<PrintEngine.LabelEditor.IShape> GetShapesForEntity(PrintEngine.UDF.EntityBase labelEntity)
        {
            throw new NotImplementedException();
        }

        public IEnumerable<PrintEngine.LabelEditor.IStackedTextShape> GetShapesForStackedTextEntity(PrintEngine.UDF.EntityBase labelEntity)
        {
            throw new NotImplementedException();
        }

        public bool CanAutoUpdateRepeatLength()
        {
            throw new NotImplementedException();
        }

        public bool CanAutoChangePartWidth()
        {
            throw new NotImplementedException();
        }

        public bool CanAutoChangePartHeight()
        {
            throw new NotImplementedException();
        }

        public ObservableCollection<int> SelectedLabelSurfaceNumbers
        {
            get
            {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Builds a new one-item list on each read; the list holds null if ActiveRegion has not
        /// been set yet.
        /// </summary>
        public IEnumerable<Region> Regions
        {
            get
            {
                return new List<Region> { ActiveRegion };
            }
        }

        /// <summary>
        /// Viewport width and height are both 0.
        /// </summary>
        public double ViewportWidth { get { return 0;  } }

        public double ViewportHeight { get { return 0; } }
    }
}
