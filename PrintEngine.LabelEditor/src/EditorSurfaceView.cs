/*
 * Hosts the label editor surface as a content control, sends preview mouse input to the shared
 * current tool, and forwards every scroll request to the inner editor surface. The inner surface
 * is found lazily, by name, inside the ItemsPresenter template, and then cached. Mouse-down stores
 * the label and label surface under the pointer in shared fields. Mouse-up compares the release
 * point with those fields to choose label-surface selection by Shift (range), Ctrl (toggle) or a
 * plain click (only this surface). Static hit-test helpers use filters to find the topmost visible
 * shape, handle, label or label surface at a point.
 */
using PrintEngine.Logging;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using PrintEngine.UI.Common.Utils;
using PrintEngine.UDF;
using System.Windows.Automation.Peers;

namespace PrintEngine.LabelEditor
{
    public class EditorSurfaceView : ContentControl, IScrollInfo
    {
        private EditorSurface m_editorSurface;
        /// <summary>
        /// Label under the pointer at the last single-click press, or null when the press was off
        /// every label; the mouse-up handlers compare the release point against it.
        /// </summary>
        internal Label m_mouseDownLabel;
        /// <summary>
        /// Label surface under the pointer at the last single-click press; it still identifies the
        /// press when no label was hit, such as on an empty surface.
        /// </summary>
        internal LabelSurface m_mouseDownLabelSurface;
        /// <summary>
        /// Surface recorded by the last same-place left-button release; it is the anchor for the
        /// next Shift-click range and can be null.
        /// </summary>
        internal LabelSurface m_LastSelectedSurface;

        public EditorSurface EditorSurface
        {
            get
            {
                // Content must be an ItemsPresenter. Applying its template first makes the element
                // named Editor exist before the visual tree is searched. If the search finds
                // nothing, null is returned and the lookup runs again on the next access.
                if (m_editorSurface == null)
                {
                    ((ItemsPresenter)Content).ApplyTemplate();
                    m_editorSurface = VisualHelper.FindVisualElement((ItemsPresenter)Content, "Editor") as EditorSurface;
                }
                return m_editorSurface;
            }
        }

        /// <summary>
        /// Static and shared by every view: while true, left-button presses are ignored here and
        /// HitTestForShapeOrHandle returns null.
        /// </summary>
        public static bool DisableShapeAndHandleHitTesting { get; set; }
        /// <summary>
        /// Reset to false in the finally of every left-button release, so a value set by the host
        /// covers only the next release.
        /// </summary>
        public static bool ShowingWindowsFileSelectionDialog { get; set; }//Use this property to determine if a Windows file selection dialog is being shown by the host app.

        #region Construction and Initialization
        /// <summary>
        /// Registers the default style key so the theme style for this type applies. It also makes
        /// this element's arrow cursor override the cursors of its children unless changed.
        /// </summary>
        static EditorSurfaceView()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(EditorSurfaceView), new FrameworkPropertyMetadata(typeof(EditorSurfaceView)));
            FrameworkElement.ForceCursorProperty.OverrideMetadata(typeof(EditorSurfaceView), new FrameworkPropertyMetadata(true));
            FrameworkElement.CursorProperty.OverrideMetadata(typeof(EditorSurfaceView), new FrameworkPropertyMetadata(Cursors.Arrow));
        }

        public EditorSurfaceView()
        {
        }
        #endregion

        /// <summary>
        /// An id unknown to the factory leaves the current tool unchanged. Otherwise this view
        /// becomes the shared current view and the tool becomes the shared current tool for all
        /// labels, in that order.
        /// </summary>
        public void SelectTool(Guid toolTypeId)
        {
            ITool tool = ToolFactory.GetTool(toolTypeId);
            if (tool == null)
            {
                return;
            }

            ToolBase.CurrentEditorSurfaceView = this;
            Label.CurrentTool = tool;
        }

        public void ResetTool()
        {
            // Returns to the pointer tool; nothing changes if the factory has no tool for that id.
            this.SelectTool(PointerTool.ToolGuid);
        }

        #region Mouse Handling
        protected override void OnPreviewMouseRightButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseRightButtonDown(e);

            // If the left button is still held, a constructed left-button release is handed
            // straight to the handler first, so the left-button operation ends before the right
            // press starts another. The constructed event has timestamp 0 and is not raised
            // through routing.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                OnPreviewMouseLeftButtonUp(new MouseButtonEventArgs(Mouse.PrimaryDevice, 0, MouseButton.Left));
            }

            // A single-click should start a shape draw operation if the current tool is a drawing tool.
            if (e.ClickCount == 1)
            {
                // Only single clicks are recorded; a press off every label sets m_mouseDownLabel
                // to null, and the tool never sees that press.
                m_mouseDownLabel = this.EditorSurface.GetLabelAtPoint(e);
                m_mouseDownLabelSurface = this.EditorSurface.GetLabelSurfaceAtPoint(e);

                if (m_mouseDownLabel != null)
                {
                    if (!this.IsMouseCaptured)
                    {
                        // SubTree capture keeps sending mouse events to this view's descendants
                        // while the button is down.
                        Mouse.Capture(this, CaptureMode.SubTree); // Canvas and Panel would not support this.
                    }

                    if (Label.CurrentTool.IsDrawTool())
                    {
                        // Raised before a drawing tool receives the press that begins the shape.
                        this.EditorSurface.RaisePreviewShapeCreatedEvent();
                    }

                    Label.CurrentTool.OnMouseDown(e);
                }
            }
        }

        protected override void OnPreviewMouseRightButtonUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseRightButtonUp(e);

            // A right press that missed every label was never given to the tool, so its release is
            // not given to it either.
            if (m_mouseDownLabel == null)
            {
                return;
            }

            // Pass the event to the current tool.
            Label.CurrentTool.OnMouseUp(e);

            if (this.IsMouseCaptured)
            {
                Mouse.Capture(null);
            }

            // After the tool's release and the end of capture, any unselected label surface that
            // still has selected shapes on one of its labels is selected again.
            foreach (var child in this.EditorSurface.Children.OfType<LabelSurface>())
            {
                if (!child.IsSelected)
                {
                    foreach (var label in child.Labels)
                    {
                        if (label.SelectionGroup.Shapes.Count != 0)
                        {
                            this.EditorSurface.SelectLabelSurface(child);
                        }
                    }
                }
            }
        }

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);

            // While hit testing is disabled, base handling still runs but the editor ignores the
            // press completely.
            if (DisableShapeAndHandleHitTesting)
            {
                return;
            }

            // A held right button is ended first with a constructed right-button release, in the
            // same way the right-button handler ends a left-button operation.
            if (e.RightButton == MouseButtonState.Pressed)
            {
                OnPreviewMouseRightButtonUp(new MouseButtonEventArgs(Mouse.PrimaryDevice, 0, MouseButton.Right));
            }

            // A single-click should start a shape draw operation if the current tool is a drawing tool.
            if (e.ClickCount == 1)
            {
                m_mouseDownLabel = this.EditorSurface.GetLabelAtPoint(e);
                m_mouseDownLabelSurface = this.EditorSurface.GetLabelSurfaceAtPoint(e);

                // see if the click was on a label within the label surface, and mark which label that was
                if (m_mouseDownLabel == null)
                {
                    IShape shape = e.OriginalSource as IShape;
                    if (shape != null)
                    {
                        // When no label was hit directly but the press came from a shape tied to a
                        // label entity, the current label is chosen by the shape's owner label
                        // number and the position of the entity's region in the design's region
                        // list.
                        if (shape.LabelEntity != null)
                        {
                            int regionNumber = this.EditorSurface.LabelDesign.Regions.IndexOf(shape.LabelEntity.ParentRegion);
                            ToolBase.CurrentLabel = this.EditorSurface.GetLabel(shape.OwnerLabelNumber, regionNumber);
                        }
                    }
                }
                // end mark label


                var visual = e.OriginalSource as Visual;
                // Starting with .NET 4.5, a mouse capture on the parent Visual causes the mouse events to be sent to the 
                //  Visual, that has the mouse capture. It no longer responds to any events from the child Visuals, even if mouse is over them.
                // This causes problems with ComboBox drop down buttons
                // Fix - if any Visual under the cursor is of type ComboBoxItem(Button is a child of ComboBoxItem), don't 
                // start the mouse capture - this will help the ComboBox drop downs to respond properly.
                if (!this.IsMouseCaptured && visual != null && VisualUtils.FindAncestor(visual, typeof(ComboBoxItem)) == null)
                {
                    Mouse.Capture(this, CaptureMode.SubTree); // Canvas and Panel would not support this.
                }

                // The order matters: capture, then the shape-creation preview, then clearing other
                // surface selections, then the tool's press.
                if (Label.CurrentTool.IsDrawTool())
                {
                    this.EditorSurface.RaisePreviewShapeCreatedEvent();
                }

                // Runs with the same event that just set both stored fields, so its same-place
                // test always passes here; the tool then sees the press after the selection is
                // adjusted.
                this.DeselectEmptyLabels(e);
                Label.CurrentTool.OnMouseDown(e);
            }
            // A double-click should start text editing if the selected shape is a text shape.
            else if(e.ClickCount == 2)
            {
                Label.CurrentTool.OnMouseDoubleClick(e);
            }
        }

        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            base.OnPreviewMouseMove(e);

            // Every move makes this view the shared current view, so tools act on whichever view
            // the pointer last moved over.
            ToolBase.CurrentEditorSurfaceView = this;
            // Change the CurrentLabel if it is not within the label region
            Label labelHit = this.EditorSurface.GetLabelAtPoint(e);
            // The current label follows the pointer only onto a label and only when the tool
            // allows it; moving over empty space keeps the previous label current.
            if ((labelHit != null) && (ToolBase.CurrentLabel != labelHit) && Label.CurrentTool.AllowCurrentLabelToChange)
            {
                ToolBase.CurrentLabel = labelHit;  // change current label
            }

            // Moves reach the tool only after some label has become current.
            if (ToolBase.CurrentLabel != null)
            {
                Label.CurrentTool.OnMouseMove(e);
            }
        }

        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            try
            {
                base.OnPreviewMouseLeftButtonUp(e);

                // Whether capture was held is saved before it is released, because the dialog
                // check below needs the state from before the release.
                bool mouseCaptured = this.IsMouseCaptured;
                if (IsMouseCaptured)
                {
                    ReleaseMouseCapture();
                }

                // Unboxed directly, so the label-style value must be a bool.
                bool myHadEffectOnConstraints = (bool)this.EditorSurface.GetValueInLabelStyle(Label.ConstrainObjectsOnLabelProperty);

                // If the mouse button was not pressed down on a label, then the global handler will take care of cleaning things up.
                if ((m_mouseDownLabel == null && m_mouseDownLabelSurface == null) && myHadEffectOnConstraints || (ShowingWindowsFileSelectionDialog && !mouseCaptured))
                {
                    return;
                }

                // Surface selection is decided before the tool handles the release.
                if (e.ClickCount == 1)
                {
                    HandleMouseUpLabelSelection(e);
                }

                Label.CurrentTool.OnMouseUp(e);
                if (this.IsMouseCaptured)
                {
                    Mouse.Capture(null);
                }
                // Selection-changed notifications are held back while the surfaces are reselected
                // in this loop.
                using (this.EditorSurface.SelectionChangedController.SuppressSelectionChanged())
                {
                    // This is a fix for a label surface being deselected
                    //ToolBase:OnMouseUp() was calling label.DeselectLabel() that has code somewhere to set LabelSurface.IsSelected = false
                    //This was causing the issue in second scenario - Keep Ctrl key pressed and then press Alt, this causes the last label surface to be unselected inspite of having several shapes off the label
                    foreach (var child in this.EditorSurface.Children.OfType<LabelSurface>())
                    {
                        if (!child.IsSelected)
                        {
                            foreach (var label in child.Labels)
                            {
                                if (label.SelectionGroup.Shapes.Count != 0)
                                {
                                    this.EditorSurface.SelectLabelSurface(child);
                                }
                            }
                        }
                    }
                }
            }
            finally
            {
                // Always clear after the mouse event, since by MouseUp, we are done showing the dialog.
                ShowingWindowsFileSelectionDialog = false;
            }
        }

        /// <summary>
        /// This code was in ToolBase.OnMouseUp()
        /// Moving it here so that it get called during normal event flow.  IF ToolBase.OnMouseUp() gets called (which
        /// in some cases can mess with the flow of the mouse up logic for shapes).
        /// </summary>
        /// <param name="e"></param>
        private void HandleMouseUpLabelSelection(MouseButtonEventArgs e)
        {
            // The release counts as the same place as the press when it is over the same non-null
            // label, or over the same surface. Two null surfaces also match; the surface block is
            // then skipped and the Shift anchor becomes null.
            LabelSurface labelSurface = this.EditorSurface.GetLabelSurfaceAtPoint(e);

            Label label = this.EditorSurface.GetLabelAtPoint(e);
            if (m_mouseDownLabel != null && m_mouseDownLabel == label ||
                labelSurface == m_mouseDownLabelSurface)
            {
                if (label != null)
                {
                    // Clicking a label makes that label's region the active one.
                    this.EditorSurface.ActiveRegion = label.Region;
                }

                LabelSurface surface = this.EditorSurface.GetLabelSurfaceAtPoint(e);
                if (surface != null)
                {
                    // Shift, Ctrl and plain-click surface selection apply only to the Multiple and
                    // SingleRow views.
                    if (this.EditorSurface.ViewType == EditorSurfaceViewType.Multiple ||
                        this.EditorSurface.ViewType == EditorSurfaceViewType.SingleRow)
                    {
                        int startLabelIndex;
                        int endLabelIndex;
                        // Shift selects the whole numbered range between the anchor and this
                        // surface, in either direction; for example, anchor 5 and a click on
                        // surface 2 give SelectLabelRange(2, 5). With no anchor, only this surface
                        // is selected, as a range of one.
                        if (ToolBase.IsShiftButtonPressed)
                        {
                            if (m_LastSelectedSurface != null)
                            {
                                if (surface.LabelSurfaceNumber < m_LastSelectedSurface.LabelSurfaceNumber)
                                {
                                    startLabelIndex = surface.LabelSurfaceNumber;
                                    endLabelIndex = m_LastSelectedSurface.LabelSurfaceNumber;
                                }
                                else
                                {
                                    endLabelIndex = surface.LabelSurfaceNumber;
                                    startLabelIndex = m_LastSelectedSurface.LabelSurfaceNumber;
                                }
                            }
                            else
                            {
                                startLabelIndex = endLabelIndex = surface.LabelSurfaceNumber;
                            }

                            this.EditorSurface.SelectLabelRange(startLabelIndex, endLabelIndex);
                        }
                        else if (ToolBase.IsControlButtonPressed)
                        {
                            // Ctrl toggles this surface. A selected surface is deselected only
                            // when the editor surface agrees for this event; an unselected one is
                            // added to the selection.
                            using (this.EditorSurface.SelectionChangedController.SuppressSelectionChanged())
                            {
                                if (surface.IsSelected)
                                {
                                    if (EditorSurface.ShouldDeselectLabel(e))
                                    {
                                        this.EditorSurface.DeselectLabelSurface(surface);
                                    }

                                }
                                else
                                {
                                    this.EditorSurface.SelectLabelSurface(surface);
                                }
                            }
                        }
                        else
                        {
                            // Plain click: every other selected surface number is collected first,
                            // because the selection set cannot be changed while it is being
                            // enumerated.
                            bool selectedSurfaceIsSelected = false;
                            ICollection<int> labelSurfacesToDeselect = new List<int>();
                            //Deselections accumulate in labelSurfacesToDeselect completely before processing because we can't iterate over EditorSurface.SelectedLabelSurfaceNumbers and 
                            //change at the same time.
                            foreach (int labelIndex in this.EditorSurface.SelectedLabelSurfaceNumbers)
                            {
                                if (labelIndex != surface.LabelSurfaceNumber)
                                {
                                    labelSurfacesToDeselect.Add(labelIndex);
                                }
                                else
                                {
                                    selectedSurfaceIsSelected = true;
                                }
                            }
                            using (this.EditorSurface.SelectionChangedController.SuppressSelectionChanged())
                            {
                                //We can't have the CollectionChanged event running when we're iterating through this collection to deselect items, so we process deselections.  
                                foreach (int labelIndex in labelSurfacesToDeselect)
                                {
                                    // When no surface object exists for a number, its entities are
                                    // deselected region by region through the selection manager;
                                    // the number is removed from the set in both cases.
                                    LabelSurface surf = this.EditorSurface.GetLabelSurfaceFromLabelNumberInternal(labelIndex);
                                    if (surf != null)
                                    {
                                        surf.DeselectLabelSurface();
                                    }
                                    else
                                    {
                                        foreach (Region region in EditorSurface.Regions)
                                        {
                                            EditorSurface.SelectionManager.DeselectAllEntitiesOnLabel(labelIndex, region);
                                        }
                                    }
                                    this.EditorSurface.SelectedLabelSurfaceNumbers.Remove(labelIndex);
                                }

                                // If this surface was not selected yet it is selected now. If it
                                // was, the other labels on it lose their selection so only the
                                // clicked label stays selected.
                                if (!selectedSurfaceIsSelected)
                                {
                                    this.EditorSurface.SelectLabelSurface(surface);
                                }
                                else
                                {
                                    if (label != null)
                                    {
                                        // Deselect other label in this label surface.
                                        foreach (var otherLabel in surface.Labels)
                                        {
                                            if (otherLabel != label)
                                            {
                                                otherLabel.DeselectLabel();
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else if (this.EditorSurface.ViewType == EditorSurfaceViewType.Single &&
                              label == null && (bool)this.EditorSurface.GetValueInLabelStyle(Label.ConstrainObjectsOnLabelProperty))
                    {
                        // Deselect each label that has no children.
                        foreach (var otherLabel in surface.Labels)
                        {
                            if (this.EditorSurface.SelectionManager.GetSelectionCountOnLabel(otherLabel.LabelNumber, otherLabel.Region) == 0)
                            {
                                otherLabel.DeselectLabel();
                            }
                        }
                    }
                }

                // The anchor is updated even in the Single view or when the surface is null.
                m_LastSelectedSurface = surface;
            }
            else if (!ToolBase.IsControlButtonPressed &&
                        m_mouseDownLabelSurface != null)
            {
                // Mouse up location is different than mouse down location.
                // When ctrl Key is pressed we have to carry over the following behavior from the
                // toolbase.DeselectOtherLabelsOthrLabelsInLabelSurface
                int labelIndex = m_mouseDownLabel != null ? m_mouseDownLabel.LabelNumber : m_mouseDownLabelSurface.LabelSurfaceNumber;

                // Example: selected {1, 3} and a press on label 3 deselect 1 and select nothing
                // new; selected {1} and a press on 3 deselect 1 and then select 3.
                int[] labelsToLeaveSelected = { labelIndex };
                // ToArray computes both differences before the loops below change
                // SelectedLabelSurfaceNumbers; the lazy Except result would otherwise be read
                // while the set changes.
                int[] labelsToDeselect = this.EditorSurface.SelectedLabelSurfaceNumbers.Except(labelsToLeaveSelected).ToArray();
                int[] labelsToReSelect = labelsToLeaveSelected.Except(this.EditorSurface.SelectedLabelSurfaceNumbers).ToArray();  //The current selection is only a subset of labelsToLeaveSelected

                using (this.EditorSurface.SelectionChangedController.SuppressSelectionChanged())
                {
                    foreach (int labelIndexToDeselect in labelsToDeselect)
                    {
                        LabelSurface surf = this.EditorSurface.GetLabelSurfaceFromLabelNumberInternal(labelIndexToDeselect);
                        if (surf != null)
                        {
                            surf.DeselectLabelSurface();
                        }
                        else
                        {
                            foreach (Region region in EditorSurface.Regions)
                            {
                                EditorSurface.SelectionManager.DeselectAllEntitiesOnLabel(labelIndexToDeselect, region);
                            }
                        }
                        this.EditorSurface.SelectedLabelSurfaceNumbers.Remove(labelIndexToDeselect);
                    }
                    foreach (int labelIndexToSelect in labelsToReSelect)
                    {
                        LabelSurface surf = this.EditorSurface.GetLabelSurfaceFromLabelNumberInternal(labelIndexToSelect);
                        if (surf != null)
                        {
                            surf.SelectLabelSurface();
                        }
                        // The number is recorded as selected even when no surface object exists
                        // for it.
                        this.EditorSurface.SelectedLabelSurfaceNumbers.Add(labelIndexToSelect);
                    }
                }
            }
        }

        /// <summary>
        /// This code was written to fix: selection is not behaving as expected when we hold ctrl the key and click a label surface with no shapes on it.
        /// 
        /// This method handles the case when there is no object(label or shape) on a label surface to select and deselect. In this case the we need to deselect
        /// the label surface but as the empty label surface don't have any objects we cannot get a corresponding label on mouse down and mouse up. We have added code 
        /// to get label surface using the point(mouse down point and mouse up point) and deselect label surface in cases where the selction has to be changed.
        /// </summary>
        /// <param name="e"></param>
        private void DeselectEmptyLabels(MouseButtonEventArgs e)
        {
            // Performs the plain-click steps of HandleMouseUpLabelSelection at press time, with no
            // Shift anchor update and no Single-view branch; other view types leave the selection
            // unchanged.
            LabelSurface labelSurface = this.EditorSurface.GetLabelSurfaceAtPoint(e);

            Label label = this.EditorSurface.GetLabelAtPoint(e);
            if (m_mouseDownLabel != null && m_mouseDownLabel == label ||
                labelSurface == m_mouseDownLabelSurface)
            {
                if (label != null)
                {
                    this.EditorSurface.ActiveRegion = label.Region;
                }

                LabelSurface surface = this.EditorSurface.GetLabelSurfaceAtPoint(e);
                if (surface != null)
                {
                    if (this.EditorSurface.ViewType == EditorSurfaceViewType.Multiple ||
                        this.EditorSurface.ViewType == EditorSurfaceViewType.SingleRow)
                    {
                        // Only a press with neither Ctrl nor Shift clears other surfaces here;
                        // modified presses leave the selection for the release to decide.
                        if (!ToolBase.IsControlButtonPressed && !ToolBase.IsShiftButtonPressed)
                        {
                            var selectedSurfaceIsSelected = false;
                            ICollection<int> labelSurfacesToDeselect = new List<int>();
                            //Deselections accumulate in labelSurfacesToDeselect completely before processing because we can't iterate over EditorSurface.SelectedLabelSurfaceNumbers and 
                            //change at the same time.
                            foreach (int labelIndex in this.EditorSurface.SelectedLabelSurfaceNumbers)
                            {
                                if (labelIndex != surface.LabelSurfaceNumber)
                                {
                                    labelSurfacesToDeselect.Add(labelIndex);
                                }
                                else
                                {
                                    selectedSurfaceIsSelected = true;
                                }
                            }
                            using (this.EditorSurface.SelectionChangedController.SuppressSelectionChanged())
                            {
                                //We can't have the CollectionChanged event running when we're iterating through this collection to deselect items, so we process deselections.  
                                foreach (int labelIndex in labelSurfacesToDeselect)
                                {
                                    LabelSurface surf = this.EditorSurface.GetLabelSurfaceFromLabelNumberInternal(labelIndex);
                                    if (surf != null)
                                    {
                                        surf.DeselectLabelSurface();
                                    }
                                    else
                                    {
                                        foreach (Region region in EditorSurface.Regions)
                                        {
                                            EditorSurface.SelectionManager.DeselectAllEntitiesOnLabel(labelIndex, region);
                                        }
                                    }
                                    this.EditorSurface.SelectedLabelSurfaceNumbers.Remove(labelIndex);
                                }

                                if (!selectedSurfaceIsSelected)
                                {
                                    this.EditorSurface.SelectLabelSurface(surface);
                                }
                                else
                                {
                                    if (label != null)
                                    {
                                        // Deselect other label in this label surface.
                                        foreach (var otherLabel in surface.Labels)
                                        {
                                            if (otherLabel != label)
                                            {
                                                otherLabel.DeselectLabel();
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        protected override void OnLostMouseCapture(MouseEventArgs e)
        {
            base.OnLostMouseCapture(e);

            //Causes a NullRef during unload with VBDTMLBL.UDF menus. Fix added inside.
            try
            {
                // If capture is lost while the tool still records a pressed button, a constructed
                // left-button release lets the tool end its operation.
                if (Label.CurrentTool.GotMouseDown)
                {
                    Label.CurrentTool.OnMouseUp(new MouseButtonEventArgs(Mouse.PrimaryDevice, 0, MouseButton.Left));
                }
            }
            catch (NullReferenceException ex)
            {
                // Only null references are logged at debug level and swallowed; any other
                // exception propagates.
                ProxyLogger.Instance.Debug(ex);
            }
        }
        #endregion

        #region IScrollInfo implementation
        /// <summary>
        /// Each IScrollInfo member forwards to the inner editor surface, so a ScrollViewer hosting
        /// this view scrolls that surface. Every member needs EditorSurface to have been found in
        /// the template.
        /// </summary>
        public bool CanHorizontallyScroll
        {
            get { return this.EditorSurface.CanHorizontallyScroll; }
            set { this.EditorSurface.CanHorizontallyScroll = value; }
        }
        public bool CanVerticallyScroll
        {
            get { return this.EditorSurface.CanVerticallyScroll; }
            set { this.EditorSurface.CanVerticallyScroll = value; }
        }

        public double ExtentHeight
        {
            get { return this.EditorSurface.ExtentHeight; }
        }
        public double ExtentWidth
        {
            get { return this.EditorSurface.ExtentWidth; }
        }

        public double HorizontalOffset
        {
            get { return this.EditorSurface.HorizontalOffset; }
        }
        /// <summary>
        /// The owner is stored on the inner surface, not on this view.
        /// </summary>
        public ScrollViewer ScrollOwner
        {
            get { return this.EditorSurface.ScrollOwner; }
            set { this.EditorSurface.ScrollOwner = value; }
        }
        public double VerticalOffset
        {
            get { return this.EditorSurface.VerticalOffset; }
        }

        public double ViewportHeight
        {
            get { return this.EditorSurface.ViewportHeight; }
        }
        public double ViewportWidth
        {
            get { return this.EditorSurface.ViewportWidth; }
        }

        public void LineDown()
        {
            this.EditorSurface.LineDown();
        }
        public void LineLeft()
        {
            this.EditorSurface.LineLeft();
        }
        public void LineRight()
        {
            this.EditorSurface.LineRight();
        }
        public void LineUp()
        {
            this.EditorSurface.LineUp();
        }

        public Rect MakeVisible(Visual visual, Rect rectangle)
        {
            // Returns whichever rectangle the inner surface computes for the visual.
            return this.EditorSurface.MakeVisible(visual, rectangle);
        }

        public void MouseWheelDown()
        {
            this.EditorSurface.MouseWheelDown();
        }
        public void MouseWheelLeft()
        {
            this.EditorSurface.MouseWheelLeft();
        }
        public void MouseWheelRight()
        {
            this.EditorSurface.MouseWheelRight();
        }
        public void MouseWheelUp()
        {
            this.EditorSurface.MouseWheelUp();
        }

        public void PageDown()
        {
            this.EditorSurface.PageDown();
        }
        public void PageLeft()
        {
            this.EditorSurface.PageLeft();
        }
        public void PageRight()
        {
            this.EditorSurface.PageRight();
        }
        public void PageUp()
        {
            this.EditorSurface.PageUp();
        }

        public void SetHorizontalOffset(double offset)
        {
            this.EditorSurface.SetHorizontalOffset(offset);
        }
        public void SetVerticalOffset(double offset)
        {
            this.EditorSurface.SetVerticalOffset(offset);
        }
        #endregion

        #region Helper methods
        /// <summary>
        /// Returns the topmost visible, hit-testable shape or handle at a point given in
        /// visualToHit's coordinates, or null. A shape decides for itself through HitTestInShape,
        /// using the point translated into its own coordinates; a miss continues to elements
        /// underneath. A handle is accepted immediately.
        /// </summary>
        public static UIElement HitTestForShapeOrHandle(UIElement visualToHit, Point hitPoint)
        {
            if (DisableShapeAndHandleHitTesting)
            {
                return null;
            }

            UIElement retVal = null;

            VisualTreeHelper.HitTest(visualToHit,
                                        FilterVisibleShapeOrHandle,
                                        (result) =>
                                        {
                                            ShapeBase shape = result.VisualHit as ShapeBase;
                                            HandleBase handle = result.VisualHit as HandleBase;
                                            if (shape != null)
                                            {
                                                Point lp = visualToHit.TranslatePoint(hitPoint, shape);
                                                retVal = shape.HitTestInShape(lp) as UIElement;
                                            }
                                            else if (handle != null)
                                            {
                                                retVal = handle;
                                            }

                                            // WPF reports hits from front to back, so stopping at
                                            // the first accepted hit returns the topmost one.
                                            return retVal != null ? HitTestResultBehavior.Stop : HitTestResultBehavior.Continue;
                                        },
                                        new PointHitTestParameters(hitPoint));
            return retVal;
        }

        //Find the label that is under the mouse when the drag operation started
        public static Label HitTestLabel(UIElement reference, Point hitPoint)
        {
            // Filled with the first Label reported under the point; it stays null when the point
            // is over no visible, hit-testable label.
            Label label = null;

            VisualTreeHelper.HitTest(reference,
                                        FilterVisibleLabel,
                                        (result) =>
                                        {
                                            label = result.VisualHit as Label;

                                            return label != null ? HitTestResultBehavior.Stop : HitTestResultBehavior.Continue;
                                        },
                                        new PointHitTestParameters(hitPoint));
            return label;
        }

        //Find the label surface that is under the mouse when the drag operation started
        public static LabelSurface HitTestLabelSurface(UIElement reference, Point hitPoint)
        {
            // Same as HitTestLabel, but it looks for LabelSurface elements.
            LabelSurface label = null;

            VisualTreeHelper.HitTest(reference,
                                        FilterVisibleLabelSurface,
                                        (result) =>
                                        {
                                            label = result.VisualHit as LabelSurface;

                                            return label != null ? HitTestResultBehavior.Stop : HitTestResultBehavior.Continue;
                                        },
                                        new PointHitTestParameters(hitPoint));
            return label;
        }

        private static HitTestFilterBehavior FilterVisibleShapeOrHandle(DependencyObject potentialHitTestTarget)
        {
            // Hidden, collapsed or non-hit-testable elements are skipped along with their
            // children. Visuals that are not UIElements skip these visibility checks.
            HitTestFilterBehavior retVal = HitTestFilterBehavior.Continue;

            UIElement e = potentialHitTestTarget as UIElement;
            if (e != null)
            {
                if (e.Visibility != Visibility.Visible)
                {
                    retVal = HitTestFilterBehavior.ContinueSkipSelfAndChildren;
                }
                if (!e.IsHitTestVisible)
                {
                    retVal = HitTestFilterBehavior.ContinueSkipSelfAndChildren;
                }
            }

            // Other elements that are neither shape nor handle are skipped themselves, but their
            // children are still tested, so shapes nested inside containers are found.
            if (retVal == HitTestFilterBehavior.Continue)
            {
                IShape shape = potentialHitTestTarget as IShape;
                HandleBase handle = potentialHitTestTarget as HandleBase;
                if (shape == null && handle == null)
                {
                    retVal = HitTestFilterBehavior.ContinueSkipSelf;
                }
            }
            return retVal;
        }

        private static HitTestFilterBehavior FilterVisibleLabel(DependencyObject potentialHitTestTarget)
        {
            UIElement e = potentialHitTestTarget as UIElement;
            HitTestFilterBehavior retVal = HitTestFilterBehavior.Continue;

            if (e != null)
            {
                if (e.Visibility != Visibility.Visible)
                {
                    retVal = HitTestFilterBehavior.ContinueSkipSelfAndChildren;
                }
                if (!e.IsHitTestVisible)
                {
                    retVal = HitTestFilterBehavior.ContinueSkipSelfAndChildren;
                }
            }

            // Non-label elements are skipped themselves while their children are still tested, so
            // labels nested inside containers are found.
            if (retVal == HitTestFilterBehavior.Continue)
            {
                Label label = potentialHitTestTarget as Label;
                if (label == null)
                {
                    retVal = HitTestFilterBehavior.ContinueSkipSelf;
                }
            }
            return retVal;
        }

        //Copy and past of FilterVisibleLabel with the LabelSurface
        private static HitTestFilterBehavior FilterVisibleLabelSurface(DependencyObject potentialHitTestTarget)
        {
            UIElement e = potentialHitTestTarget as UIElement;
            HitTestFilterBehavior retVal = HitTestFilterBehavior.Continue;

            if (e != null)
            {
                if (e.Visibility != Visibility.Visible)
                {
                    retVal = HitTestFilterBehavior.ContinueSkipSelfAndChildren;
                }
                if (!e.IsHitTestVisible)
                {
                    retVal = HitTestFilterBehavior.ContinueSkipSelfAndChildren;
                }
            }

            // Non-surface elements are skipped themselves while their children are still tested.
            if (retVal == HitTestFilterBehavior.Continue)
            {
                LabelSurface label = potentialHitTestTarget as LabelSurface;
                if (label == null)
                {
                    retVal = HitTestFilterBehavior.ContinueSkipSelf;
                }
            }
            return retVal;
        }



        #endregion
    }
}
