/*
 * Lets the user drag a field chiclet and drop it onto another chiclet, which inserts or moves it
 * before the chiclet it lands on. A left-button press records where the drag began. Mouse moves
 * start a drag once the pointer has gone past the system drag distance. During the drag, the two
 * cursors built here drive the feedback cursor, and they are disposed when the drag ends.
 * Drag-over and drop work on the target's view model, and finished drags clear every workspace
 * item's CanAppend flag.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TORVOVO.Common.Helpers;

namespace TORVOVO.Common.Components.Controls.ChicletsControls
{
    /// <summary>
    /// Interaction logic for CombineFieldObjectControl.xaml
    /// </summary>
    public partial class CombineFieldObjectControl
    {
        #region Fields

        /// <summary>
        /// Press position relative to the root element, captured on left-button down and compared
        /// with later moves in IsDraggingFrom.
        /// </summary>
        private Point _dragStartPoint;

        /// <summary>
        /// Built just before DoDragDrop and reset to null afterwards, so outside a drag started
        /// here both cursor fields are null.
        /// </summary>
        private Cursor _dropAllowedCursor;

        private Cursor _dropNotAllowedCursor;

        #endregion

        public CombineFieldObjectControl()
        {
            this.InitializeComponent();
        }

        public CombineFieldObjectViewModel ViewModel
        {
            get
            {
                // Null when the DataContext is not a chiclet view model, and the mouse-move and
                // drop handlers return early in that case.
                return this.DataContext as CombineFieldObjectViewModel;
            }
        }

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);
            this._dragStartPoint = e.GetPosition(null);
        }

        protected override void OnDragOver(DragEventArgs e)
        {
            base.OnDragOver(e);
            this.CheckDraggingElement(e.Data, true);
        }

        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            base.OnPreviewMouseMove(e);
            if (this.ViewModel == null)
            {
                return;
            }

            // IsDragging keeps a second drag from starting while this one is in progress.
            if (e.LeftButton == MouseButtonState.Pressed && this.ViewModel.CanDrag && !this.ViewModel.IsDragging && this.IsDraggingFrom(e.GetPosition(null)))
            {
                this._dropAllowedCursor = this.CreateCursor();
                this._dropNotAllowedCursor = this.CreateCursor();

                this.ViewModel.IsDragging = true;

                DataObject data = new DataObject(typeof(CombineFieldObjectViewModel), this.ViewModel);

                // DoDragDrop blocks until the user drops or cancels, so the cleanup below runs
                // only after the drag is over.
                DragDrop.DoDragDrop(this, data, DragDropEffects.Move);

                this.ViewModel.IsDragging = false;

                if (this._dropAllowedCursor != null)
                {
                    this._dropAllowedCursor.Dispose();
                }

                if (this._dropNotAllowedCursor != null)
                {
                    this._dropNotAllowedCursor.Dispose();
                }

                // With the fields null, OnGiveFeedback goes back to the default cursors.
                this._dropAllowedCursor = null;
                this._dropNotAllowedCursor = null;

                // Set cancating state as false for all items after drop operation is finished
                this.ViewModel.Editor.WorkspaceObjects.Items.Where(item => item.CanAppend).ToList().ForEach(item => item.CanAppend = false);

                e.Handled = true;
            }
        }

        protected override void OnGiveFeedback(GiveFeedbackEventArgs e)
        {
            base.OnGiveFeedback(e);

            // These Cursor instances (_dropAllowedCursor and _dropNotAllowedCursor) are valid regardless this is drag-drop operation or not.
            // Everyway we should avoid it's premature disposing to prevent access violation
            if (this._dropAllowedCursor != null && this._dropNotAllowedCursor != null)
            {
                // A Move effect shows the drop-allowed cursor, and any other effect, such as None
                // over a target that refuses the drop, shows the other one.
                Cursor cursor = e.Effects == DragDropEffects.Move ? this._dropAllowedCursor : this._dropNotAllowedCursor;
                e.UseDefaultCursors = false;
                Mouse.SetCursor(cursor);
            }
            else
            {
                e.UseDefaultCursors = true;
            }

            e.Handled = true;
        }

        protected override void OnDrop(DragEventArgs e)
        {
            base.OnDrop(e);
            // Drops that carry no chiclet view model are ignored, so other drag payloads have no
            // effect here.
            if (!e.Data.GetDataPresent(typeof(CombineFieldObjectViewModel)))
            {
                return;
            }

            if (!(e.Data.GetData(typeof(CombineFieldObjectViewModel)) is CombineFieldObjectViewModel dragObject))
            {
                return;
            }

            if (this.ViewModel == null)
            {
                return;
            }

            // insert object that is not yet in the workspace
            if (!this.ViewModel.Editor.WorkspaceObjects.Contains(dragObject))
            {
                dragObject.InsertBefore(this.ViewModel);
            }

            // move object
            else
            {
                dragObject.MoveBefore(this.ViewModel);
            }

            // Clears the hover state on the drop target now that the drop has been handled.
            this.ViewModel.IsDraggingOver = false;
            e.Handled = true;
        }

        /// <summary>
        /// Does nothing unless the data is a chiclet view model. For targets that allow drops, it
        /// sets the hover flag and passes only this view model to UnDragElements.
        /// </summary>
        public void CheckDraggingElement(IDataObject dragAction, bool isDraggingOver)
        {
            if (!(dragAction.GetData(typeof(CombineFieldObjectViewModel)) is CombineFieldObjectViewModel))
            {
                return;
            }

            // update appendable fields, do not move elements if user is dragging append field out of the view
            if (this.ViewModel.IsAllowingDrop)
            {
                this.ViewModel.IsDraggingOver = isDraggingOver;
                this.ViewModel.Editor.WorkspaceObjects.UnDragElements(new[] { this.ViewModel });
            }
        }
        
        private Boolean IsDraggingFrom(Point position)
        {
            // If the horizontal threshold is 4, a press at (10,10) followed by a move to (15,10)
            // gives a distance of 5, which is over 4, so a drag begins.
            return Math.Abs(position.X - this._dragStartPoint.X) > SystemParameters.MinimumHorizontalDragDistance || Math.Abs(position.Y - this._dragStartPoint.Y) > SystemParameters.MinimumVerticalDragDistance;
        }

        private Cursor CreateCursor()
        {
            return CursorHelper.CreateCursor(this, DragDropEffects.Move);
        }

        protected override System.Windows.Automation.Peers.AutomationPeer OnCreateAutomationPeer()
        {
            // Gives UI automation a custom peer for this control.
            return new CombinedFieldsObjectControlAutomationPeer(this);
        }
    }
}
