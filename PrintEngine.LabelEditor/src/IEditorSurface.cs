using PrintEngine.LabelEditor.CommandHistory;
using PrintEngine.LabelProperties;
using PrintEngine.LabelPartsDB;
using PrintEngine.UDF;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;   // For the Visual Class

namespace PrintEngine.LabelEditor
{
    /// <summary>
    /// Contract between tools, shapes and the editor surface that hosts every label surface.
    /// </summary>
    public interface IEditorSurface
    {
        /// <summary>
        /// Gets the active region.
        /// </summary>
        /// <value>The active region.</value>
        Region ActiveRegion { get; set; }

        /// <summary>
        /// Gets the regions.
        /// </summary>
        /// <value>The regions.</value>
        IEnumerable<Region> Regions { get; }

        /// <summary>
        ///   Get/Set whether we are in Line Mode
        /// </summary>
        bool IsLineMode { get; set; }

        /// <summary>
        ///   True if the text should be auto-resized to fit the RTF when it is resized.
        /// </summary>
        bool AutofitOnResizeRichText { get; set; }

        /// <summary>
        /// Gets the default properties that will be applied to new objects added.
        /// </summary>
        /// <value>The default properties.</value>
        DefaultProperties DefaultProperties { get; }

        /// <summary>
        /// Gets the selection properties that are applied to shapes as they are selected.
        /// </summary>
        /// <value>The selection properties.</value>
        SelectionProperties SelectionProperties { get; }

        /// <summary>
        ///   Current ZoomFactor as a percentage.  (EG: For 200%, we return 200.)
        /// </summary>
        int ZoomFactor { get; }

        /// <summary>
        ///    True if the template is being edited; Returns false for a logo label.
        /// </summary>
        bool IsEditingTemplate { get; }

        /// <summary>
        ///   The total number of printable labels to use when calling EditorSurface.ExtractIntoUdf.
        /// </summary>
        int TotalNumberOfPrintableLabels { get; set; }

        /// <summary>
        ///   Gets all selected LabelSurface objects.  (Non printable labels excluded.)
        /// </summary>
        IEnumerable<LabelSurface> SelectedLabelSurfaces { get; }

        /// <summary>
        /// Gets the selected label surface numbers.
        /// </summary>
        /// <value>The selected label surface numbers.</value>
        ObservableCollection<int> SelectedLabelSurfaceNumbers { get; }

        /// <summary>
        ///   Scroll ViewPort's VerticalOffset property
        /// </summary>
        /// 
        double VerticalOffset { get; }

        /// <summary>
        ///   Scroll ViewPort's HorizontalOffset property
        /// </summary>
        double HorizontalOffset { get; }

        /// <summary>
        ///   Gets/Sets the current Mouse cursor
        /// </summary>
        Cursor Cursor { get; set; }

        /// <summary>
        /// The Canvas's Children.
        /// </summary>
        UIElementCollection Children { get; }

        /// <summary>
        /// Gets the RichTextEditBox for editing RichTextShapes.
        /// </summary>
        RichTextEditBox RichTextEditBox { get; }

        /// <summary>
        /// Gets or sets the selection changed controller.
        /// </summary>
        /// <value>The current selection changed controller.</value>
        SelectionChangedController SelectionChangedController { get; set; }

        /// <summary>
        /// Gets a value indicating whether the application has a custom paste.
        /// </summary>
        /// <value>
        ///   <c>true</c> if the application has a custom paste; otherwise, <c>false</c>.
        /// </value>
        bool AppHasCustomPaste { get; }

        ///<summary>
        ///Gets or sets whether quick open is enabled for Template Textboxes.
        ///</summary>
        ///<value><c>true</c> if quick open is enabled, otherwise, <c>false</c>.</value>
        bool DoQuickOpenTemplateTextBoxes { get; set;}

        /// <summary>
        /// Gets the rotation of the label view.
        /// </summary>
        double LabelViewRotation { get; }

        /// <summary>
        /// Gets the current PartInfo.
        /// CurrentPartInfo is the part information for the
        /// current number of LabelSurfaces.
        /// </summary>
        LabelPartInfo PartInfo { get; }

        /// <summary>
        ///  Set this to true.  and then the app will handle moving non-template
        ///  objects after StopSelection or not-moving them after StopSelection.  (If true)
        ///  If set to false the non-template objects will be moved to the location
        ///  of the current template after StopSelection.
        /// </summary>
        bool CanChangeNonTemplateItems { get; set; }

        /// <summary>
        ///   This object is responsible for maintaining the collection of selected shapes.
        /// </summary>
        SelectionManager SelectionManager { get; }

        /// <summary>
        ///   This object is responsible for keeping track of changes and broadcasting
        ///   the appropriate events.
        /// </summary>
        RecordLinkedEntityChanges LinkedEntityChangeRecorder { get; }

		/// <summary>
		///   Value that specifies whether Label can be auto sized.
		/// </summary>
		bool AllowAutoSizeLabels { get; set; }

        /// <summary>
        /// Unit used by the rulers, inch or millimetre.
        /// </summary>
        RulerUnit UnitOfMeasure { get; set; }

        /// <summary>
        /// Turns the grid on and off.
        /// </summary>
        bool ShowGrid { get; set; }

        /// <summary>
        /// The internal number of pixels to treat as the snap grid.  For example:  If set to 1,
        /// then objects will snap to a 1 pixel internal grid.  If you want to enlarge the grid
        /// just increase the value of this property.
        /// </summary>
        double SnapSpacing { get; set; }

        /// <summary>
        ///   Gets or sets whether or not to snap to the grid.
        /// </summary>
        bool SnapToGrid { get; set; }

        /// <summary>
        ///   Gets or sets whether or not to snap to the other object edges.
        /// </summary>
        bool SnapToObjects { get; set; }

        /// <summary> Minimum value of label length in inches. </summary>
        double MinLabelLength { get; set; }

        /// <summary> Maximum value of label length in inches. </summary>
        double MaxLabelLength { get; set; }

        /// <summary>
        ///   Value that specifies whether Label can be resized on AutoSize.
        /// </summary>
        bool AllowResizeLabelOnAutoSize { get; set; }

        /// <summary>
        ///   Set this to true to change size of single label. Set to false to change the size
        ///   of the unique value for all the other labels.
        /// </summary>
        bool ChangeSingleLabelSize { get; set; }

        /// <summary>
        /// Gets or sets the AutoSizeLabel.
        /// </summary>
        bool AutoSizeLabel { get; set; }

        /// <summary>
        /// Turns on and off print gutters.
        /// </summary>
        bool ShowUnprintableMargins { get; set; }

        /// <summary>
        ///   Gets the viewport width.
        /// </summary>
        double ViewportWidth { get; }

        /// <summary>
        ///   Gets the viewport height.
        /// </summary>
        double ViewportHeight { get; }

        /// <summary>
        /// Used for Shrink Wrap technique.
        /// </summary>
        bool IsDuplicateEnds { get; set; }

        /// <summary>
        /// Used for Shrink Wrap technique.
        /// </summary>
        bool IsRotateEnds { get; set; }

        /// <summary>
        /// Get previous label surface
        /// </summary>
        /// <param name="current"> Current label surface </param>
        /// <returns> Previous label surface or null </returns>
        LabelSurface GetPreviousLabelSurface(LabelSurface current);

        /// <summary>
        /// Get next label surface
        /// </summary>
        /// <param name="current"> Current label surface </param>
        /// <returns> Next label surface or null </returns>
        LabelSurface GetNextLabelSurface(LabelSurface current);

        /// <summary>
        ///   Scrolls the visual into view if it is in a scrolling region.
        /// </summary>
        /// <param name="visual">The visual.</param>
        Rect MakeVisible(Visual visual, Rect rectangle);

        /// <summary>
        /// Updates all the related shapes based on the current entity changes.
        /// </summary>
        /// <param name="currentShape">Current shape linked entity that has changed.</param>
        void UpdateAllRelatedShapes(IShape currentShape);

        /// <summary>
        /// Updates all the databound entities based on the current shape.
        /// </summary>
        /// <param name="currentShape">Current shape linked entity that has changed.</param>
        /// <param name="previousPosition">previous position in inches.</param>
        void UpdateAllDatboundEntitiesFromShape(IShape currentShape, Point? previousPosition = null);

        /// <summary>
        /// Updates the mirror linked entities from the shape.
        /// </summary>
        /// <param name="currentShape">The current shape.</param>
        void UpdateAllMirrorLinkedEntitiesFromShape(IShape currentShape);

        /// <summary>
        ///   Closes all the open shapes in the label.
        /// </summary>
        void CloseOpenShapes();

        /// <summary>
        ///   Deselects all the shapes in the label.
        /// </summary>
        void DeselectAllShapes();

        /// <summary>
        ///   Isolate / Select the specific LabelSurface.  (If it is printable.)
        /// </summary>
        /// <param name="labelNumber"></param>
        void SelectLabelSurface(int labelNumber);

        /// <summary>
        /// Isolate / Deselect the specific LabelSurface.
        /// </summary>
        /// <param name="labelNumber"></param>
        void DeselectLabelSurface(int labelNumber);

        /// <summary>
        /// Unisolate / Deselect all the LabelSurfaces
        /// </summary>
        void DeselectAllLabelSurfaces();

        /// <summary>
        ///   Walk through all current LabelSurfaces, and assign the appropriate
        ///   Visual, Template, or Blank for the Print Visual.
        /// </summary>
        void SetAllPrintableVisuals();

        /// <summary>
        ///   Adds or removes labels as necessary to mirror the labels in the UDF.
        /// </summary>
        /// <returns>The number of labels added or removed.  Negative if removed.</returns>
        int AddLabelsToMatchUdf();

        /// <summary>
        /// Update all the LabelSurfaces from the UDF.  This causes all Blank Items to be rebuilt, and
        /// causes the Item in the UDF to be put on top (if there is one).
        /// </summary>
        void UpdateLabelsToUdf();

        /// <summary>
        ///   Update all the LabelSurfaces from the UDF between the starting and ending label numbers.
        /// </summary>
        /// <param name="startLabel"> Starting label number. </param>
        /// <param name="endLabel"> Ending label number. </param>
        void UpdateLabelsToUdf(int startLabel, int endLabel);

        /// <summary>
        ///   Realize and layout a particular LabelSurface by index to LabelSurface.
        /// </summary>
        /// <param name="labelIndex">Index of the label to make visible.</param>
        /// <returns> The newly added LabelSurface. </returns>
        LabelSurface RealizeAndLayoutLabelSurface(int labelIndex);

        /// <summary>
        /// Adds the specified history item and undo it.
        /// </summary>
        void PushUndoItem(IHistoryItem historyItem);

        /// <summary>
        /// Notifies all the shapes of the current property change based on the specified labelEntities.
        /// </summary>
        /// <param name="labelEntities">List of label entities currently selected.</param>
        void NotifyShapesOfPropertyChange(IEnumerable<EntityBase> labelEntities);

        /// <summary>
        /// Gets the label surface by the label number.
        /// </summary>
        /// <param name="labelNumber">The label number.</param>
        /// <returns>Returns the label surface.</returns>
        LabelSurface GetLabelSurfaceFromLabelNumber(int labelNumber);

        /// <summary>
        /// Gets all the shapes for the specified entity.
        /// </summary>
        /// <param name="labelEntity">Label Entity to search for.</param>
        /// <returns>Collection of entities</returns>
        IEnumerable<IShape> GetShapesForEntity(EntityBase labelEntity);

        /// <summary>
        /// Gets all the text shapes within a stacked text shape. This will ignore the wiremark lines.
        /// </summary>
        /// <param name="labelEntity">Label entity to search for.</param>
        /// <returns>Returns list of text shapes.</returns>
        IEnumerable<IStackedTextShape> GetShapesForStackedTextEntity(EntityBase labelEntity);

        /// <summary>
        /// If a shape is selected and a RTF box is open for editing, focus the RTF box
        /// on the neighboring box to the left.  (Find the item that is closest to a row, and more toward the left.)
        ///
        /// If we are already at the left, position the carret at the end of the last elemet.
        ///
        /// If no element is selected, do nothing.
        /// </summary>
        void MoveToElementAtLeft();

        /// <summary>
        ///   Focus the RTF box on the neighboring text object to the right.  (Find the item that is closest to a row, and more toward the right.)
        ///
        ///  If we are already at the right, position the carret at the beginning of the first element.
        ///
        /// Basically, tab to the next element to the right.  This is for tabbing through the label contents, and
        /// quickly making modifications.
        ///
        /// If no element is selected, do nothing.
        /// </summary>
        void MoveToElementAtRight();

        /// <summary>
        /// Focus the RTF box on the neighboring text object on a lower row. (Find the item that is closest to a column, and
        /// that is on a lower line.)
        ///
        ///  If we are already at at the lowest row, open the first element for editing.
        /// </summary>
        void MoveToElementBelow();

        /// <summary>
        /// Focus the RTF box on the neighboring text object on a higher row. (Find the item that is closest to a column, and
        /// that is on a higher line.)
        ///
        ///  If we are already at at the higest row, open the bottom most element for editing.
        /// </summary>
        void MoveToElementAbove();

        /// <summary>
        ///   Is the label visible in the current viewport.
        /// </summary>
        bool IsLabelVisible(int labelNumber);

        /// <summary>
        ///   Tens on the blocking of selection changes and associated actions and
        ///   returns an object which when disposed allows selection changes again.
        /// </summary>
        /// <returns>IDisposable word to return the app to a non-blocking state.</returns>
        IDisposable DeclareChangeBlock ();

        /// <summary>
        /// This allows us to cleanly stop editing the LabelCopies control so that the UI will be
        /// disabled.  This allows us to capture any outstanding undo commands before calling
        /// DeclareBlockChange().
        /// </summary>
        void StopEditingLabelCopies();

        /// <summary>
        /// Sets the dirty bit.
        /// </summary>
        void SetDirtyBit();

        /// <summary>
        ///   If the user has clicked to set the IsSelected state on an entity,
        ///   and that entity has canned CanOpenForEditing set, this event is raised
        ///   to determine if the nave should clear existing selections.  Turned on
        ///   by the preferences dialog.
        /// </summary>
        /// <param name="args"></param>
        void RaiseAskAppIfSingleClickSelectOrOpenObjectEventArgs(AskAppIfSingleClickSelectOrOpenObjectEventArgs args);

        /// <summary>
        ///   Single entity selected: The repeat length of the single part changed.  Can the
        ///   user auto update the SizeOverride for all the parts in the design?
        /// </summary>
        /// <returns>Whether the application layer wants auto-update the SizeOverride for the Design.</returns>
        bool CanAutoUpdateRepeatLength();

        /// <summary>
        ///   Single entity selected: The repeat length of the single part changed.  Can the
        ///   user auto update the SizeOverride for all the parts in the design?
        /// </summary>
        /// <returns>Whether the application layer wants auto-update the SizeOverride for the Design.</returns>
        bool CanAutoChangePartWidth();
        /// <summary>
        ///   Single entity selected: The repeat length of the single part changed.  Can the
        ///   user auto update the SizeOverride for all the parts in the design?
        /// </summary>
        /// <returns>Whether the application layer wants auto-update the SizeOverride for the Design.</returns>
        bool CanAutoChangePartHeight();
    }
}
