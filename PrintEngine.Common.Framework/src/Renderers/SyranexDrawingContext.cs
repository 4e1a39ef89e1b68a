using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Media.Effects;

namespace PrintEngine.Common.Framework.Renderers
{
    /// <summary>
    /// Abstraction of a DrawingContext
    /// </summary>
    public class SyranexDrawingContext : IDisposable
    {
        /// <summary>
        /// YES makes Dispose close the wrapped WPF context; NO leaves closing to its owner.
        /// </summary>
        public enum AutoClose
        {
            YES = 1,
            NO = 2,

            // Other names the callers use. Disposing closes the WPF context (e.g. one from
            // DrawingVisual.RenderOpen):
            Yes = YES,
            True = YES,
            RenderOpen = YES,
            ClosesVisual = YES,
            AutoDispose = YES,
            Both = YES,
            // The context stays open (a context WPF hands to OnRender, or one the caller closes):
            PassThrough = NO,
            ClosedManually = NO
        }

        public enum MonochromizeMode
        {
            NONE = 1,
            ENHANCED_MONOCHROMIZED_PRINTING = 2,
            WINDOWS_DRIVER_MONOCHROMIZED_PRINTING = 3,
            WINDOWS_DRIVER_LEGACY_PRINTING = 4,
            /// <summary>Named by the barcode shape preview; not one of the printing modes.</summary>
            Region = 5,

            // Other names the callers use. Colours are kept as they are:
            None = NONE,
            Default = NONE,
            DefaultValue = NONE,
            IgnoreTransparency = NONE,
            // Drawing is turned to black and white:
            ToMono = ENHANCED_MONOCHROMIZED_PRINTING,
            Monochromize = ENHANCED_MONOCHROMIZED_PRINTING,
            ForceBlackAndWhite = ENHANCED_MONOCHROMIZED_PRINTING,
            MonochromePreview = ENHANCED_MONOCHROMIZED_PRINTING,
            Enabled = ENHANCED_MONOCHROMIZED_PRINTING,
            True = ENHANCED_MONOCHROMIZED_PRINTING
        }


        /// <summary>
        /// Transforms in System.Drawing are cumulative. 
        /// In WPF, you have to query DrawingContext for the 
        /// transform if it's a helper that does it for you,
        /// such as RenderText, or you have to explicitly include 
        /// it in the DrawingContext call explicitly
        /// </summary>
        private Stack<SyranexDrawingContextOperation> _syranexDrawingContextOperations = new Stack<SyranexDrawingContextOperation>();
        private AutoClose _autoClose;

        private bool _alwaysTrackDrawingOperations;
        private MonochromizeMode _monochromizeMode;
        private DrawingContext _wpfDrawingContext;

        /// <summary>
        /// Wraps a WPF context that its owner closes (e.g. the one handed to OnRender): disposing
        /// the wrapper does not close it.
        /// </summary>
        public static SyranexDrawingContext Create(DrawingContext wpfDrawingContext)
        {
            return Create(wpfDrawingContext, AutoClose.NO);
        }

        /// <summary>
        /// A null WPF context is allowed; draw calls then do nothing. A null
        /// alwaysTrackDrawingOperations is treated as false. softwarePipelineIsBeingUsed tells that
        /// the context draws into a software-rendered bitmap (direct printing's WPF band), not
        /// the Direct2D pipeline.
        /// </summary>
        public static SyranexDrawingContext Create(
                    DrawingContext wpfDrawingContext,
                    AutoClose autoClose,
                    MonochromizeMode monochromizeMode = MonochromizeMode.NONE,
                    double? dpiX = null,
                    double? dpiY = null,
                    bool? alwaysTrackDrawingOperations = false,
                    bool softwarePipelineIsBeingUsed = false)
        {
            return new SyranexDrawingContext(wpfDrawingContext,
                                                      autoClose,
                                                      monochromizeMode,
                                                      dpiX,
                                                      dpiY,
                                                      alwaysTrackDrawingOperations)
            {
                SoftwarePipelineIsBeingUsed = softwarePipelineIsBeingUsed
            };
        }

        /// <summary>True when the context draws into a software-rendered bitmap.</summary>
        public bool SoftwarePipelineIsBeingUsed { get; private set; }

        protected SyranexDrawingContext(
                    DrawingContext wpfDrawingContext,
                    AutoClose autoClose,
                    MonochromizeMode monochromizeMode,
                    double? dpiX,
                    double? dpiY,
                    bool? alwaysTrackDrawingOperations)
        {
            _autoClose = autoClose;
            _monochromizeMode = monochromizeMode;
            _wpfDrawingContext = wpfDrawingContext;
            _alwaysTrackDrawingOperations = (alwaysTrackDrawingOperations.HasValue) ? alwaysTrackDrawingOperations.Value : false;
            DpiX = dpiX;
            DpiY = dpiY;
        }

        public virtual void PushTransform(Transform transform)
        {
            _wpfDrawingContext?.PushTransform(transform);
            // The WPF push always happens, but it is recorded only when tracking is on. Pop uses
            // the same condition, so the two stacks stay balanced.
            if (IsEnhancedMonochromePrintingModeEnabled || _alwaysTrackDrawingOperations)
            {
                PushTransformInternal(transform);
            }
        }

        /// <summary>
        /// Records the transform without pushing it to the WPF context, for callers that already
        /// pushed it themselves.
        /// </summary>
        public void PushTransformInternal(Transform transform)
        {
            _syranexDrawingContextOperations.Push(new SyranexDrawingContextTransformOperation(transform, CurrentStackTrace));
        }

        public void PushOpacity(double opacity)
        {
            _wpfDrawingContext?.PushOpacity(opacity);
            if (IsEnhancedMonochromePrintingModeEnabled || _alwaysTrackDrawingOperations)
            {
                _syranexDrawingContextOperations.Push(new SyranexDrawingContextOpacityOperation(opacity, CurrentStackTrace));
            }
        }

        public virtual void PushClip(Geometry clipGeometry)
        {
            _wpfDrawingContext?.PushClip(clipGeometry);
            if (IsEnhancedMonochromePrintingModeEnabled || _alwaysTrackDrawingOperations)
            {
                _syranexDrawingContextOperations.Push(new SyranexDrawingContextClipOperation(clipGeometry, CurrentStackTrace));
            }
        }

        /// <summary>
        /// Records the clip only; the WPF context is left untouched.
        /// </summary>
        protected void PushClipInternal(Geometry clipGeometry)
        {
            _syranexDrawingContextOperations.Push(new SyranexDrawingContextClipOperation(clipGeometry, CurrentStackTrace));
        }

        public virtual void DrawRectangle(Brush brush, Pen pen, Rect rectangle)
        {
            _wpfDrawingContext?.DrawRectangle(brush, pen, rectangle);
        }

        public virtual void DrawRoundedRectangle(Brush brush, Pen pen, Rect rectangle, double radiusX, double radiusY)
        {
            _wpfDrawingContext?.DrawRoundedRectangle(brush, pen, rectangle, radiusX, radiusY);
        }

        public virtual void DrawImage(ImageSource imageSource, Rect rectangle)
        {
            _wpfDrawingContext?.DrawImage(imageSource, rectangle);
        }

        public virtual void DrawLine(Pen pen, Point point0, Point point1)
        {
            _wpfDrawingContext?.DrawLine(pen, point0, point1);
        }

        public virtual void DrawDrawing(Drawing drawing)
        {
            _wpfDrawingContext?.DrawDrawing(drawing);
        }

        public virtual void DrawText(FormattedText formattedText, Point point0)
        {
            _wpfDrawingContext?.DrawText(formattedText, point0);
        }

        public virtual void DrawEllipse(Brush brush, Pen pen, Point center, double radiusX, double radiusY)
        {
            _wpfDrawingContext?.DrawEllipse(brush, pen, center, radiusX, radiusY);
        }

        public virtual void DrawGeometry(Brush brush, Pen pen, Geometry geometry)
        {
            _wpfDrawingContext?.DrawGeometry(brush, pen, geometry);
        }

        /// <summary>
        /// Pops both stacks under the same condition as the pushes. An unbalanced Pop throws
        /// InvalidOperationException from the stack.
        /// </summary>
        public virtual void Pop()
        {
            _wpfDrawingContext?.Pop();
            if (IsEnhancedMonochromePrintingModeEnabled || _alwaysTrackDrawingOperations)
            {
                PopInternal();
            }
        }

        /// <summary>
        /// Throws InvalidOperationException when nothing is tracked.
        /// </summary>
        protected SyranexDrawingContextOperation PopInternal()
        {
            return _syranexDrawingContextOperations.Pop();
        }

        public virtual bool IsDirect2dBeingUsed
        {
            get { return false; }
        }

        /// <summary>
        /// Gets the current coordinate system for the drawing context. You can use this 
        /// when you implement your own RenderText object and you need access to the current
        /// transform
        /// </summary>
        public Transform GetTransform()
        {
            // Without tracking no pushes are recorded, so identity is returned whatever was
            // pushed.
            if (IsEnhancedMonochromePrintingModeEnabled || _alwaysTrackDrawingOperations)
            {
                return GetTransformInternal();
            }
            else
            {
                return Transform.Identity;
            }
        }

        /// <summary>
        /// Stack.ToArray yields the newest push first, so the group applies the innermost transform
        /// first. For example, Scale(2) pushed and then Translate(10,0) maps x=1 to (1+10)*2 = 22.
        /// Clip and opacity entries add identity children.
        /// </summary>
        protected Transform GetTransformInternal()
        {
            SyranexDrawingContextOperation[] operations = _syranexDrawingContextOperations.ToArray();
            if (operations.Length < 1)
            {
                return Transform.Identity;
            }

            var transformGroup = new TransformGroup();

            foreach (SyranexDrawingContextOperation o in operations)
            {
                transformGroup.Children.Add(o.GetTransform());
            }

            return transformGroup;
        }

        protected virtual void OnDispose()
        {
        }

        public void Dispose()
        {
            // OnDispose runs even if closing the WPF context throws. The context is nulled so
            // later draw calls do nothing.
            try
            {
                if (_autoClose == AutoClose.YES)
                {
                    _wpfDrawingContext?.Close();
                }

                _syranexDrawingContextOperations.Clear();
                _wpfDrawingContext = null;
            }
            finally
            {
                OnDispose();
            }
        }

        public DrawingContext WpfDrawingContext
        {
            get { return _wpfDrawingContext; }
        }

        public double? DpiX
        {
            get;
        }

        public double? DpiY
        {
            get;
        }

        public bool IsEnhancedMonochromePrintingModeEnabled
        {
            get { return _monochromizeMode == MonochromizeMode.ENHANCED_MONOCHROMIZED_PRINTING; }
        }

        public bool IsWindowsDriverMonochromizedPrinting
        {
            get { return _monochromizeMode == MonochromizeMode.WINDOWS_DRIVER_MONOCHROMIZED_PRINTING; }
        }

        public bool IsWindowsDriverLegacyPrinting
        {
            get { return _monochromizeMode == MonochromizeMode.WINDOWS_DRIVER_LEGACY_PRINTING; }
        }

        /// <summary>
        /// Disposing re-pushes every tracked operation onto the WPF context, undoing the pops made
        /// by CreateTransformFreeScope.
        /// </summary>
        public class TransformFreeScope : IDisposable
        {
            private SyranexDrawingContext _syranexDrawingContext;

            public static TransformFreeScope Create(SyranexDrawingContext syranexDrawingContext)
            {
                return new TransformFreeScope(syranexDrawingContext);
            }

            // constructors can be private
            private TransformFreeScope(SyranexDrawingContext syranexDrawingContext)
            {
                _syranexDrawingContext = syranexDrawingContext;
            }

            public void Dispose()
            {
                // restore all of the SyranexDrawingContextOperations
                _syranexDrawingContext.RestoreSyranexDrawingContextOperations();
            }
        }

        /// <summary>
        /// This function must be called when the Syranex Drawing Context has been created based off a natural resolution drawing context. 
        /// 
        /// Traditional scaling can be used for the new Syranex Object, ie. PushTransform(wpfTransorm), but after this
        /// call the old transforms that were set up before will be lost.
        /// </summary>
        public TransformFreeScope CreateTransformFreeScope()
        {
            // Pops the WPF context once per tracked operation, so drawing inside the scope starts
            // from the untransformed state. This needs tracking enabled and a non-null WPF
            // context. The tracked stack itself is kept for the restore.
            for (int count = _syranexDrawingContextOperations.Count, index = 0; index < count; index++)
            {
                _wpfDrawingContext.Pop();
            }

            return TransformFreeScope.Create(this);
        }

        /// <summary>
        /// Restores the instance's saved operations
        /// </summary>
        protected void RestoreSyranexDrawingContextOperations()
        {
            // ToArray returns newest first; reversing re-pushes oldest first, matching the
            // original nesting order.
            SyranexDrawingContextOperation[] operations = _syranexDrawingContextOperations.ToArray();
            // these operations are in a stack, so we have to reverse them
            Array.Reverse(operations);

            foreach (SyranexDrawingContextOperation o in operations)
            {
                // Uses the current WPF context, so restoring after Dispose throws
                // NullReferenceException.
                o.Restore(WpfDrawingContext);
            }
        }

        /// <summary>
        /// A parent class for operations to track
        /// </summary>
        protected abstract class SyranexDrawingContextOperation
        {
            private StackTrace _stackTrace;

            public SyranexDrawingContextOperation(StackTrace stackTrace)
            {
                _stackTrace = stackTrace;
            }

            /// <summary>
            /// Gets the transform of the operation
            /// </summary>
            public abstract Transform GetTransform();

            /// <summary>
            /// Restores the DC to the previous state
            /// </summary>
            public abstract void Restore(DrawingContext drawingContext);
        }

        protected class SyranexDrawingContextClipOperation : SyranexDrawingContextOperation
        {
            private Geometry _clipRegion;

            public SyranexDrawingContextClipOperation(Geometry clipRegion, StackTrace stackTrace)
                : base(stackTrace)
            {
                _clipRegion = clipRegion;
            }

            /// <summary>
            /// Clips and opacity do not change coordinates, so they contribute identity to
            /// GetTransform.
            /// </summary>
            public override Transform GetTransform()
            {
                return Transform.Identity;
            }

            public override void Restore(DrawingContext drawingContext)
            {
                drawingContext.PushClip(_clipRegion);
            }
        }

        protected class SyranexDrawingContextTransformOperation : SyranexDrawingContextOperation
        {
            private Transform _transform;

            public SyranexDrawingContextTransformOperation(Transform transform, StackTrace stackTrace)
                : base(stackTrace)
            {
                _transform = transform;
            }

            public override Transform GetTransform()
            {
                return _transform;
            }

            public override void Restore(DrawingContext drawingContext)
            {
                drawingContext.PushTransform(_transform);
            }
        }

        protected class SyranexDrawingContextOpacityOperation : SyranexDrawingContextOperation
        {
            private double _opacity;

            public SyranexDrawingContextOpacityOperation(double opacity, StackTrace stackTrace)
                : base(stackTrace)
            {
                _opacity = opacity;
            }

            public override Transform GetTransform()
            {
                return Transform.Identity;
            }

            public override void Restore(DrawingContext drawingContext)
            {
                drawingContext.PushOpacity(_opacity);
            }
        }

        /// <summary>
        /// Always null; operations carry no stack trace.
        /// </summary>
        private StackTrace CurrentStackTrace => null;

    }
}
