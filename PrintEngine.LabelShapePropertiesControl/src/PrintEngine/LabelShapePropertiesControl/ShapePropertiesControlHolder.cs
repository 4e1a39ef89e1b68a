/*
 * Base for objects that keep a shape's properties control placed and scaled next to the shape on
 * the editor surface. The constructor resolves the shape, using its parent group when it is
 * grouped, finds the enclosing EditorSurface, and subscribes to the surface zoom, the control's
 * size and the shape entity's property changes. These events lead into RearrangeControls, which
 * can apply the zoom through SetZoom and then calls the floating or the static placement that
 * derived classes implement. Dispose removes the same handlers.
 */
namespace PrintEngine.LabelShapePropertiesControl
{
    using System;
    using System.ComponentModel;
    using System.Windows;
    using PrintEngine.LabelProperties.Primitives;
    using PrintEngine.LabelEditor;
    using System.Windows.Media;

    public abstract class ShapePropertiesControlHolder : IDisposable
    {
        private bool _isVisible;
        private EditorSurface _editorSurface;
        private DependencyPropertyDescriptor _zoomFactorDescriptor;
        /// <summary>
        /// Both placement points start as TopRight. Setting ShapePlacementPoint does not rearrange
        /// anything by itself, so a call to RearrangeControls must follow.
        /// </summary>
        private PlacementPoint _shapePlacementPoint = PlacementPoint.TopRight;
        private PlacementPoint _contextControlPlacementPoint = PlacementPoint.TopRight;

        protected abstract void SetZoom(double zoomFactor);
        protected abstract void SetLocation(double x, double y);
        protected abstract void SetFloatingLocation();
        protected abstract void SetStaticLocation();

        protected int SurfaceZoomFactor => _editorSurface.ZoomFactor;

        protected EditorSurface EditorSurface => _editorSurface;

        public Label Label { get; private set; }

        public ShapeBase Shape { get; private set; }

        public FrameworkElement ShapePropertiesControl { get; private set; }

        /// <summary>
        /// The setter notifies the derived class on every assignment, even when the value has not
        /// changed.
        /// </summary>
        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                _isVisible = value;
                OnVisibilityChanged();
            }
        }

        public PlacementPoint ShapePlacementPoint
        {
            get => _shapePlacementPoint;
            set => _shapePlacementPoint = value;
        }

        public PlacementPoint ContextControlPlacementPoint
        {
            get => _contextControlPlacementPoint;
            set
            {
                _contextControlPlacementPoint = value;
                OnContextControlPlacementPointChanged();
            }
        }

        protected ShapePropertiesControlHolder(Label label, ShapeBase shape, FrameworkElement control)
        {
            if (label == null)
            {
                throw new ArgumentNullException(nameof(label));
            }

            if (shape == null)
            {
                throw new ArgumentNullException(nameof(shape));
            }

            if (control == null)
            {
                throw new ArgumentNullException(nameof(control));
            }

            Label = label;
            if (shape.ParentGroup != null)
            {
                // A grouped shape is replaced by its group, so the control tracks the whole group.
                // The cast throws InvalidCastException when the group is not a ShapeBase.
                Shape = (ShapeBase)shape.ParentGroup;
            }
            else
            {
                Shape = shape;
            }

            ShapePropertiesControl = control;

            // Initialize runs inside the base constructor, before any derived constructor body, so
            // derived fields are not yet set when the subscriptions are made.
            Initialize();
        }

        private void Initialize()
        {
            Shape.LabelEntity.PropertyChanged += OnShapePropertyChanged;
            _editorSurface = FindEditorSurface(Label);
            if (_editorSurface == null)
            {
                // Reached when the label has no EditorSurface ancestor in the visual tree, so the
                // label must already be attached to a surface before a holder is built.
                throw new Exception("Could not find instance of EditorSurface in visual tree");
            }

            // Zoom is a dependency property, so it is observed through a descriptor.
            // AddValueChanged keeps the holder reachable from the surface until RemoveValueChanged
            // runs in Dispose.
            _zoomFactorDescriptor = DependencyPropertyDescriptor.FromProperty(EditorSurface.ZoomFactorProperty, typeof(EditorSurface));
            _zoomFactorDescriptor.AddValueChanged(_editorSurface, OnSurfaceZoomFactorPropertyChanged);

            ShapePropertiesControl.SizeChanged += OnShapePropertiesControlSizeChanged;
        }

        private void OnShapePropertiesControlSizeChanged(object sender, SizeChangedEventArgs sizeChangedEventArgs)
        {
            // A size change of the control re-places it without touching the scale.
            RearrangeControls(false);
        }

        protected virtual void OnShapePropertyChanged(object sender, PropertyChangedEventArgs e)
        {}
        
        private void OnSurfaceZoomFactorPropertyChanged(object sender, EventArgs args)
        {
            OnSurfaceZoomFactorChanged();
        }

        protected virtual void OnShapePositionChanged()
        {
            RearrangeControls(false);
        }

        protected virtual void OnShapeSizeChanged()
        {
            RearrangeControls(false);
        }

        protected virtual void OnSurfaceZoomFactorChanged()
        {
            RearrangeControls();
        }

        protected virtual void OnContextControlPlacementPointChanged()
        {}

        protected virtual void OnVisibilityChanged()
        { }
        
        public virtual void RearrangeControls(bool updateZoom = true)
        {
            if (updateZoom)
            {
                // Turns the surface percentage into the inverse scale: 200 gives 0.5 and 50 gives
                // 2. A zoom of 0 gives a scale of 0 instead of dividing by zero.
                double zoomFactor = SurfaceZoomFactor == 0 ? 0 : 100.0 / SurfaceZoomFactor;

                SetZoom(zoomFactor);
            }

            // Floating placement depends on the free space in the viewport; any other placement
            // point uses a fixed corner.
            if (ShapePlacementPoint == PlacementPoint.Floating)
            {
                SetFloatingLocation();
            }
            else
            {
                SetStaticLocation();
            }
        }

        /// <summary>
        /// The shape's bounds on the label, turned by its rotation, in dots.
        /// </summary>
        protected Rect CalcRotatedBoundsInDots()
        {
            return Shape.RotatedBoundsInDots;
        }

        private static EditorSurface FindEditorSurface(UIElement element)
        {
            DependencyObject parent = element;

            // Starts with the element itself and walks up the visual parents. It returns null when
            // the root is reached without finding an EditorSurface.
            while (parent != null && !(parent is EditorSurface))
            {
                parent = VisualTreeHelper.GetParent(parent);
            }
            return parent as EditorSurface;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // A false argument returns at once; every cleanup step below touches managed objects
            // only.
            if (!disposing)
            {
                return;
            }
  
            // Each unsubscription is guarded, so this also works after a constructor that threw
            // partway through.
            if (Shape != null && Shape.LabelEntity != null)
            {
                Shape.LabelEntity.PropertyChanged -= OnShapePropertyChanged;
            }

            if (ShapePropertiesControl != null)
            {
                ShapePropertiesControl.SizeChanged -= OnShapePropertiesControlSizeChanged;
            }

            if (_editorSurface != null && _zoomFactorDescriptor != null)
            {
                _zoomFactorDescriptor.RemoveValueChanged(_editorSurface, OnSurfaceZoomFactorPropertyChanged);
            }
        }
    }
}
