/*
 * Shows property controls next to the single selected shape on a label editor surface and keeps
 * them placed as the shape or the view changes. The constructor subscribes to selection,
 * deselection, move and editing events on the surface, and each selection path ends in
 * OnShapeSelected(ShapeBase). That method tears down any previous controls, asks a positional
 * factory for a top-left and a bottom-left control, and wraps each in an adorner holder. Move,
 * rotation, position and scroll events then hide, show or rearrange the holders, while deselection
 * or Dispose releases them. The top control's minimized state carries over between selections.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using PrintEngine.LabelEditor;
using PrintEngine.LabelProperties;
using Label = PrintEngine.LabelEditor.Label;

// ReSharper disable CheckNamespace
namespace PrintEngine.LabelShapePropertiesControl
// ReSharper restore CheckNamespace
{
    public class ShapePropertiesController : IDisposable
    {
        private bool _disposed;
        /// <summary>
        /// Adorner holders for the top and bottom controls; each is null whenever its matching
        /// control is not shown.
        /// </summary>
        private ShapePropertiesControlHolder _holderTop;
        private ShapePropertiesControlHolder _holderBottom;
        /// <summary>
        /// The shape whose properties are shown; null when nothing is shown, and the handlers use
        /// it as that test.
        /// </summary>
        private ShapeBase _controlledShape;
        private ShapePropertiesControlBase _controlledShapePropertiesUITop;
        private ShapePropertiesControlBase _controlledShapePropertiesUIBottom;
        /// <summary>
        /// The last minimized state reported by the top control, applied to the controls built for
        /// the next selection.
        /// </summary>
        private bool _isMinimized;

        /// <summary>
        /// Collects labels from every label surface and picks the one that holds the controlled
        /// shape directly or through its parent group; SingleOrDefault throws if more than one
        /// label matches. With no match it falls back to the first label, so it is null only when
        /// the surface has no labels. It needs _controlledShape to be set.
        /// </summary>
        protected Label SelectedLabel
        {
            get
            {
                var labelsInSurface = ControlledEditorSurface.GetLabelSurfaces().SelectMany(x => x.Labels).ToList();
                var selectedLabel = labelsInSurface.SingleOrDefault(x => x.GetShapes().Contains(_controlledShape) || (_controlledShape.ParentGroup!=null && x.GetShapes().Contains(_controlledShape.ParentGroup)));
                if (selectedLabel == null)
                {
                    selectedLabel = labelsInSurface.FirstOrDefault();
                }
                return selectedLabel;
            }
        }
        private EditorSurface ControlledEditorSurface 
        { 
            get;
            set;
        }

        private IShapePropertiesControlFactory ShapePropertiesControlFactory
        {
            get;
            set;
        }

        public ShapePropertiesController(EditorSurface controlledEditorSurface,
            IShapePropertiesControlFactory shapePropertiesControlFactory)
        {
            // Both arguments are required; a null one raises ArgumentException naming the
            // parameter.
            if (controlledEditorSurface == null)
            {
                throw new ArgumentException(@"controlledEditorSurface");
            }
            if (shapePropertiesControlFactory == null)
            {
                throw new ArgumentException(@"shapePropertiesControlFactory");
            }

            this.ControlledEditorSurface = controlledEditorSurface;
            ShapePropertiesControlFactory = shapePropertiesControlFactory;

            // The handlers are added without handledEventsToo, so routed events already marked
            // handled do not reach them. Deselection and removal from a label share one handler,
            // and so do rich text editing and barcode data prompts.
            this.ControlledEditorSurface.AddHandler(Label.ShapeSelectedEvent, new RoutedEventHandler(OnShapeSelected));
            this.ControlledEditorSurface.AddHandler(Label.ShapeDeselectedEvent, new RoutedEventHandler(OnShapeDeselected));
            this.ControlledEditorSurface.AddHandler(ShapeBase.MovingStartedEvent, new RoutedEventHandler(OnShapeMovingStarted));
            this.ControlledEditorSurface.AddHandler(ShapeBase.MovingFinishedEvent, new RoutedEventHandler(OnShapeMovingFinished));
            this.ControlledEditorSurface.AddHandler(RichTextShape.EditingOpenedEvent, new RoutedEventHandler(OnEditingOpened));
            this.ControlledEditorSurface.AddHandler(BarcodeShape.PromptForBarcodeDataEvent, new RoutedEventHandler(OnEditingOpened));
            this.ControlledEditorSurface.AddHandler(Label.ShapeRemovingFromLabelEvent, new RoutedEventHandler(OnShapeDeselected));
            // Selection changes made through the selection properties object arrive here instead
            // of as routed events.
            this.ControlledEditorSurface.SelectionProperties.SelectionChangedPropertiesEvent += OnSelectionChanged;
        }

        /// <summary>
        /// Keeps both holders aligned with the shape after the view scrolls. It is subscribed in
        /// OnShapeSelected and removed in OnShapeDeselected, and it does nothing when no holder
        /// exists.
        /// </summary>
        private void OnEditorSurfaceScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (_holderTop != null)
            {
                _holderTop.RearrangeControls(true);
            }
            if(_holderBottom != null)
            {
                _holderBottom.RearrangeControls(true);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            // The _disposed guard makes a second call do nothing. Holders are disposed before the
            // controls they wrap.
            if (_disposed)
                return;

            if (_holderTop != null)
            {
                _holderTop.Dispose();
                _holderTop = null;
            }
            if (_holderBottom != null)
            {
                _holderBottom.Dispose();
                _holderBottom = null;
            }
            if (_controlledShapePropertiesUITop != null)
            {
                _controlledShapePropertiesUITop.Dispose();
                _controlledShapePropertiesUITop = null;
            }
            if( _controlledShapePropertiesUIBottom != null )
            {
                _controlledShapePropertiesUIBottom.Dispose();
                _controlledShapePropertiesUIBottom = null;
            }

            // Removal works with fresh delegate instances because delegates compare equal by
            // target and method.
            this.ControlledEditorSurface.RemoveHandler(Label.ShapeSelectedEvent, new RoutedEventHandler(OnShapeSelected));
            this.ControlledEditorSurface.RemoveHandler(Label.ShapeDeselectedEvent, new RoutedEventHandler(OnShapeDeselected));
            this.ControlledEditorSurface.RemoveHandler(Label.ShapeRemovingFromLabelEvent, new RoutedEventHandler(OnShapeDeselected));
            this.ControlledEditorSurface.RemoveHandler(ShapeBase.MovingStartedEvent, new RoutedEventHandler(OnShapeMovingStarted));
            this.ControlledEditorSurface.RemoveHandler(ShapeBase.MovingFinishedEvent, new RoutedEventHandler(OnShapeMovingFinished));
            this.ControlledEditorSurface.RemoveHandler(RichTextShape.EditingOpenedEvent, new RoutedEventHandler(OnEditingOpened));
            this.ControlledEditorSurface.RemoveHandler(BarcodeShape.PromptForBarcodeDataEvent, new RoutedEventHandler(OnEditingOpened));   
            this.ControlledEditorSurface.SelectionProperties.SelectionChangedPropertiesEvent -= OnSelectionChanged;         
            _disposed = true;
        }
        
        private void OnEditingOpened(object sender, RoutedEventArgs e)
        {
            // Unlike the routed selection handler, this rebuilds the controls even when the source
            // is already the controlled shape. OriginalSource must be a ShapeBase, or the cast
            // throws.
            OnShapeSelected((ShapeBase)e.OriginalSource);
        }

        private void OnShapeSelected(object sender, RoutedEventArgs e)
        {
            // Skips reselection of the shape already shown, so its controls are not torn down and
            // rebuilt.
            if (_controlledShape != e.OriginalSource)
            {
                OnShapeSelected((ShapeBase)e.OriginalSource);
            }
        }

        /// <summary>
        /// Handles selection made at the entity level. More than one entity clears the controls,
        /// zero entities are left to the deselect handlers, and exactly one entity is inspected
        /// below.
        /// </summary>
        private void OnSelectionChanged(object sender, SelectionChangedPropertiesEventArgs e)
        {
            //Doesn't work with multiple selection
            if(e.SelectedEntities.Count > 1)
            {
                if(_controlledShape != null)
                {
                    RemoveControlledShapePropertiesUI();
                }
                return;
            }
            
            //if deselect happened, don't handle here
            if(e.SelectedEntities.Count == 0)
            {
                return;
            }

            //universal selection opened content editor
            foreach (var entityId in e.SelectedEntities.Keys)
            {
                // Count is exactly 1 here, so the loop body runs once and every path in it
                // returns.
                var entity = e.SelectedEntities[entityId].Entity;
                var shapes = ControlledEditorSurface.GetShapesForEntity(entity).ToList();
                // StackedTextShape entries are dropped before counting, so they never count as
                // selected and never get controls from this path.
                shapes.RemoveAll(x => x is StackedTextShape);
                
                //more than one shape selected in this entity
                if (shapes.Count(x => x.IsSelected) > 1)
                {
                    // Called even when nothing is shown; RemoveControlledShapePropertiesUI checks
                    // each field for null.
                    RemoveControlledShapePropertiesUI();
                    return;
                }
                
                //if there are more selected, we don't want to change what is visualized
                if (!shapes.Any() || _controlledShape == shapes.FirstOrDefault(x => x.IsSelected))
                {
                    return;
                }
                //this is hack for easily promoting textshapes in recalculated shape lists
                //we probably shouldn't use it but this works ok.
                var newShape = shapes.FirstOrDefault(x => x.IsSelected);
                // Reached with null when no shape in the entity is selected but another shape is
                // still controlled; its controls are then left in place.
                if (newShape == null)
                {
                    return;
                }
                OnShapeSelected((ShapeBase)newShape);
                return;
            }
        }

        /// <summary>
        /// This is the central rebuild path. Previous controls are always removed first, and
        /// nothing new is shown while the surface reports more than one selected shape.
        /// </summary>
        private void OnShapeSelected(ShapeBase controlledShape)
        {
            if (_controlledShape != null)
            {
                RemoveControlledShapePropertiesUI();
            }
            if (this.ControlledEditorSurface.GetSelectedShapes().Count > 1)
            {
                return;
            }

            _controlledShape = controlledShape;

            // Only a positional factory produces controls here. A factory that implements just
            // IShapePropertiesControlFactory leaves both fields null, so no controls are shown.
            if (ShapePropertiesControlFactory is IPositionalShapePropertiesControlFactory) 
            {
                _controlledShapePropertiesUITop = ((IPositionalShapePropertiesControlFactory)ShapePropertiesControlFactory).GetShapePropertiesControlForPlacementLocation(_controlledShape, PlacementPoint.TopLeft);
                _controlledShapePropertiesUIBottom = ((IPositionalShapePropertiesControlFactory)ShapePropertiesControlFactory).GetShapePropertiesControlForPlacementLocation(_controlledShape, PlacementPoint.BottomLeft);
            }

            // Either control may be null on its own; the selection is dropped only when both are
            // null.
            if (_controlledShapePropertiesUITop == null && _controlledShapePropertiesUIBottom == null)
            {
                _controlledShape = null;
                return;
            }

            // Removing the handler before adding it keeps a single subscription if this entity was
            // already hooked.
            _controlledShape.LabelEntity.PropertyChanged -= OnLabelEntityPropertyChanged;
            _controlledShape.LabelEntity.PropertyChanged += OnLabelEntityPropertyChanged;

            if(_controlledShapePropertiesUITop != null)
            {
                _controlledShapePropertiesUITop.EditorSurface = this.ControlledEditorSurface;
                _controlledShapePropertiesUITop.Shape = _controlledShape;

                // The remembered minimized state applies only under the pointer or select tool;
                // with any other tool the control keeps the value the factory gave it.
                var isBasicTool = Label.CurrentTool is PointerTool ||
                                    Label.CurrentTool is SelectTool;
                if(_isMinimized && isBasicTool)
                { 
                    _controlledShapePropertiesUITop.IsMinimized = true;
                }
                // Only the top control reports minimize changes, so _isMinimized follows the top
                // control alone.
                _controlledShapePropertiesUITop.IsMinimizedChanged += OnShapePropertiesControlIsMinimizedChanged;

                //Need to check if the top level label containing this shape has a rotation transform, and apply an inverse transform to our user control
                //to correct it, because it doesn't work with DesignerSpaceUserControl

                var rotation = AssignTransformToControlFromLabel(_controlledShapePropertiesUITop);
                // The holder receives the label's own rotation angle, while the control has
                // already been given the inverse rotation.
                _holderTop = new ShapePropertiesControlAdornerHolder(SelectedLabel, _controlledShape, _controlledShapePropertiesUITop, rotation)
                    {
                        IsVisible = true,
                        ContextControlPlacementPoint = PlacementPoint.TopLeft,
                        ShapePlacementPoint = PlacementPoint.TopLeft
                    };
                _holderTop.RearrangeControls(true);

                // Unsubscribing and then subscribing attaches the scroll handler once, even when
                // both the top and bottom blocks run.
                if(this.ControlledEditorSurface.ScrollOwner != null)
                {
                    this.ControlledEditorSurface.ScrollOwner.ScrollChanged -= OnEditorSurfaceScrollChanged;
                    this.ControlledEditorSurface.ScrollOwner.ScrollChanged += OnEditorSurfaceScrollChanged;
                }
            }

            if(_controlledShapePropertiesUIBottom != null)
            {
                _controlledShapePropertiesUIBottom.EditorSurface = this.ControlledEditorSurface;
                _controlledShapePropertiesUIBottom.Shape = _controlledShape;

                var isBasicTool = Label.CurrentTool is PointerTool ||
                                    Label.CurrentTool is SelectTool;
                if(_isMinimized && isBasicTool)
                {
                    _controlledShapePropertiesUIBottom.IsMinimized = true;
                }

                //Need to check if the top level label containing this shape has a rotation transform, and apply an inverse transform to our user control
                //to correct it, because it doesn't work with DesignerSpaceUserControl
                var rotation = AssignTransformToControlFromLabel(_controlledShapePropertiesUIBottom);
                _holderBottom = new ShapePropertiesControlAdornerHolder(SelectedLabel, _controlledShape, _controlledShapePropertiesUIBottom, rotation)
                    {
                        IsVisible = true,
                        ContextControlPlacementPoint = PlacementPoint.BottomLeft,
                        ShapePlacementPoint = PlacementPoint.BottomLeft
                    };
                _holderBottom.RearrangeControls(true);

                if (this.ControlledEditorSurface.ScrollOwner != null)
                {
                    this.ControlledEditorSurface.ScrollOwner.ScrollChanged -= OnEditorSurfaceScrollChanged;
                    this.ControlledEditorSurface.ScrollOwner.ScrollChanged += OnEditorSurfaceScrollChanged;
                }
            }
        }

        void OnShapePropertiesControlIsMinimizedChanged(object sender, EventArgs e)
        {
            // Reads only the top control, since the bottom control's event is never subscribed.
            _isMinimized = _controlledShapePropertiesUITop.IsMinimized;
        }

        private void OnLabelEntityPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Ignored when no top holder exists, even if a bottom holder is shown.
            if (_holderTop == null)
            {
                return;
            }

            // A rotation change always rearranges. A position change rearranges only while the top
            // holder is visible, so changes during a move are skipped until MovingFinished
            // rearranges the holders.
            if (e.PropertyName == "Rotation")
            {
                RearrangeAdorners();
                return;
            }

            if (e.PropertyName == "Position" && _holderTop.IsVisible)
            {
                RearrangeAdorners();
            }
        }

        private void OnShapeMovingStarted(object sender, RoutedEventArgs e)
        {
            if (_controlledShape == null)
                return;

            // Holders stay hidden for the whole move and are rearranged once it finishes.
            SetAdornersVisibility(false);
        }

        private void OnShapeMovingFinished(object sender, RoutedEventArgs e)
        {
            if (_controlledShape == null)
                return;

            SetAdornersVisibility(true);
            RearrangeAdorners();
        }

        /// <summary>
        /// Reads the first RotateTransform in the label's LayoutTransform group and gives the
        /// control the inverse rotation, then returns the label's angle. For an angle of 90 the
        /// control gets (360 - 90) % 360 = 270 and the method returns 90. For 0 or 360 the result
        /// is 0, so no transform is set. A LayoutTransform that is not a TransformGroup yields 0
        /// and leaves the control untouched.
        /// </summary>
        private double AssignTransformToControlFromLabel(ShapePropertiesControlBase shapePropertiesControlBase)
        {
            if (shapePropertiesControlBase == null)
            {
                throw new ArgumentNullException(@"shapePropertiesControlBase");
            }

            double returnTransformAngle = 0;
            var transformGroup = SelectedLabel.LayoutTransform as TransformGroup;
            if (transformGroup != null)
            {
                var rotationTransform = transformGroup.Children.OfType<RotateTransform>().FirstOrDefault();
                if (rotationTransform != null)
                {
                    // For an angle of 450 this gives -90, because % keeps the sign of the left
                    // operand, and that still cancels the label's rotation. For -90 it gives 450 %
                    // 360 = 90.
                    var rotationAngle = (360.0 - rotationTransform.Angle) % 360;
                    if( rotationAngle != 0 )
                    {
                        shapePropertiesControlBase.RenderTransform = new RotateTransform(rotationAngle);
                    }
                    returnTransformAngle = rotationTransform.Angle;
                }
            }
            return returnTransformAngle;
        }

        private void SetAdornersVisibility(bool isVisible)
        {
            // Either holder may be null on its own, so each one is checked.
            if (_holderTop != null)
            {
                _holderTop.IsVisible = isVisible;
            }
            if (_holderBottom != null)
            {
                _holderBottom.IsVisible = isVisible;
            }
        }

        private void RearrangeAdorners()
        {
            if (_holderTop != null)
            {
                _holderTop.RearrangeControls(true);
            }
            if (_holderBottom != null)
            {
                _holderBottom.RearrangeControls(true);
            }
        }

        private void OnShapeDeselected(object sender, RoutedEventArgs e)
        {
            // The scroll handler is detached even when nothing is controlled, before the early
            // return.
            if (this.ControlledEditorSurface.ScrollOwner != null)
            {
                this.ControlledEditorSurface.ScrollOwner.ScrollChanged -= OnEditorSurfaceScrollChanged;
            }
            if (_controlledShape == null)
                return;
            RemoveControlledShapePropertiesUI();
        }

        private void RemoveControlledShapePropertiesUI()
        {
            // Holders are disposed before their controls. Minimize handlers are detached before
            // each control is disposed, so a disposed control no longer updates _isMinimized.
            if (_holderTop != null)
            {
                _holderTop.Dispose();
                _holderTop = null;
            }

            if (_holderBottom != null)
            {
                _holderBottom.Dispose();
                _holderBottom = null;
            }

            if (_controlledShapePropertiesUITop != null)
            {
                _controlledShapePropertiesUITop.IsMinimizedChanged -= OnShapePropertiesControlIsMinimizedChanged;
                _controlledShapePropertiesUITop.Dispose();
                _controlledShapePropertiesUITop = null;
            }

            if (_controlledShapePropertiesUIBottom != null)
            {
                _controlledShapePropertiesUIBottom.IsMinimizedChanged -= OnShapePropertiesControlIsMinimizedChanged;
                _controlledShapePropertiesUIBottom.Dispose();
                _controlledShapePropertiesUIBottom = null;
            }
            // Must run before _controlledShape is cleared, because the entity is reached through
            // it; clearing the field last marks that nothing is shown.
            if (_controlledShape != null && _controlledShape.LabelEntity != null)
            {
                _controlledShape.LabelEntity.PropertyChanged -= OnLabelEntityPropertyChanged;
            }
            _controlledShape = null;
        }
    }
}
