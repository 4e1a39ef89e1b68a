/*
 * Base user control for shape property editors that holds the edited shape, the editor surface and
 * a minimized flag as dependency properties. Shape and EditorSurface are registered as inheriting
 * attached properties, so elements nested inside the control read the same values without their
 * own bindings. Callers set both, toggle IsMinimized and then call RaiseIsMinimizedChanged to
 * notify listeners; Dispose clears the shape.
 */
using System;
using System.Windows;
using System.Windows.Controls;

// ReSharper disable CheckNamespace
namespace PrintEngine.LabelShapePropertiesControl
// ReSharper restore CheckNamespace
{
    public class ShapePropertiesControlBase : UserControl, IDisposable
    {
        /// <summary>
        /// Inherits = true lets the value flow down the element tree, so nested editors see the
        /// shape set on this control.
        /// </summary>
        public static readonly DependencyProperty ShapeProperty = DependencyProperty.RegisterAttached(@"Shape", typeof(LabelEditor.ShapeBase), typeof(ShapePropertiesControlBase), new FrameworkPropertyMetadata{ Inherits = true});
        public static readonly DependencyProperty EditorSurfaceProperty = DependencyProperty.RegisterAttached(@"EditorSurface", typeof(LabelEditor.EditorSurface), typeof(ShapePropertiesControlBase), new FrameworkPropertyMetadata { Inherits = true });
        /// <summary>
        /// A plain dependency property with default false and no change callback, so setting it
        /// does not raise IsMinimizedChanged by itself.
        /// </summary>
        public static readonly DependencyProperty IsMinimizedProperty = DependencyProperty.Register(@"IsMinimized", typeof(bool), typeof(ShapePropertiesControlBase), new PropertyMetadata(false));
        protected bool _disposed;

        public LabelEditor.ShapeBase Shape
        {
            get { return (LabelEditor.ShapeBase)GetValue(ShapeProperty); }
            set { SetValue(ShapeProperty, value); }
        }
        public LabelEditor.EditorSurface EditorSurface
        {
            get { return (LabelEditor.EditorSurface)GetValue(EditorSurfaceProperty); }
            set { SetValue(EditorSurfaceProperty, value); }
        }
        public bool IsMinimized
        {
            get { return (bool)GetValue(IsMinimizedProperty); }
            set { SetValue(IsMinimizedProperty, value); }
        }
        public event EventHandler IsMinimizedChanged;
        /// <summary>
        /// Must be called explicitly after IsMinimized changes; the controller's handler reads
        /// IsMinimized at that moment.
        /// </summary>
        public void RaiseIsMinimizedChanged()
        {
            if(IsMinimizedChanged != null)
            {
                IsMinimizedChanged(this, new EventArgs());
            }
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        protected virtual void Dispose(bool disposing)
        {
            // Clears only the locally set Shape; EditorSurface and IsMinimized keep their values,
            // and a repeated call just clears again.
            _disposed = true;
            ClearValue(ShapeProperty);
        }
        ~ShapePropertiesControlBase()
        {
            // Any exception from Dispose(false) during finalization is swallowed.
            try
            {
                Dispose(false);
            }
            catch { }
        }

    }

    
}
