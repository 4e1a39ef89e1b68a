namespace TORVOVO.Common.Components
{
    using PrintEngine.BuildUDF;
    using PrintEngine.Common.Framework.Extensions;
    using PrintEngine.LabelEditor;
    using PrintEngine.LabelShapePropertiesControl;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using PrintEngine.UDF;

    /// <summary>
    /// The InstructionsAdornerControl controls the display and
    /// hiding of data element location placeholders.
    /// </summary>
    public partial class InstructionsAdornerControl : UserControl, IDisposable, INotifyPropertyChanged
    {
        /// <summary>
        /// The instructions text property
        /// </summary>
        private string _instructionsText;

        /// <summary>
        /// The editor surface property
        /// </summary>
        public static readonly DependencyProperty EditorSurfaceProperty =
            ShapePropertiesControlBase.EditorSurfaceProperty.AddOwner(typeof(InstructionsAdornerControl));

        /// <summary>
        /// List of Available Data Bound Object Editors
        /// </summary>
        public static readonly DependencyProperty AvailableDataBoundObjectEditorsListProperty =
             DependencyProperty.Register(
                 "AvailableDataBoundObjectEditorsList",
                 typeof(List<string>),
                 typeof(InstructionsAdornerControl));

        /// <summary>
        /// The shape property
        /// </summary>
        public static readonly DependencyProperty ShapeProperty =
            DependencyProperty.RegisterAttached(
                "Shape",
                typeof(ShapeBase),
                typeof(InstructionsAdornerControl),
                new FrameworkPropertyMetadata { Inherits = true });

        /// <summary>
        /// Initializes static members of the <see cref="InstructionsAdornerControl" /> class.
        /// </summary>
        static InstructionsAdornerControl()
        {
            // Register for metadata overrides.
            EditorSurfaceProperty.OverrideMetadata(
                typeof(InstructionsAdornerControl),
                new FrameworkPropertyMetadata(OnEditorControlChanged));
        }

        /// <summary>
        /// Gets or sets the instructions text.
        /// </summary>
        /// <value>The instructions text.</value>
        public string InstructionsText
        {
            get
            {
                return this._instructionsText;
            }
            
            set
            {
                // An unchanged value raises no PropertyChanged.
                if (this._instructionsText == value)
                {
                    return;
                }

                this._instructionsText = value;
                this.NotifyPropertyChanged("InstructionsText");
            }
        }
        
        /// <summary>
        /// Gets or sets the editor surface.
        /// </summary>
        /// <value>The editor surface.</value>
        public EditorSurface EditorSurface
        {
            get
            {
                return (EditorSurface)this.GetValue(EditorSurfaceProperty);
            }

            set
            {
                this.SetValue(EditorSurfaceProperty, value);
            }
        }

        /// <summary>
        /// Gets the available data bound object editors list.
        /// </summary>
        public List<string> AvailableDataBoundObjectEditorsList
        {
            get
            {
                return (List<string>)this.GetValue(AvailableDataBoundObjectEditorsListProperty);
            }

            set
            {
                this.SetValue(AvailableDataBoundObjectEditorsListProperty, value);
            }
        }
        
        /// <summary>
        /// Gets or sets the shape.
        /// </summary>
        /// <value>The shape.</value>
        public ShapeBase Shape
        {
            get
            {
                return (ShapeBase)this.GetValue(ShapeProperty);
            }

            set
            {
                this.SetValue(ShapeProperty, value);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InstructionsAdornerControl" /> class.
        /// </summary>
        public InstructionsAdornerControl()
        {
            this.InitializeComponent();
            // Setting DataContext to this lets the XAML binding to InstructionsText resolve. It
            // also means bindings on this control's properties resolve against the control itself,
            // not an inherited context.
            this.DataContext = this;
        }

        /// <summary>
        /// Handles the EditorControlChanged event.
        /// </summary>
        private static void OnEditorControlChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue != null && e.OldValue is EditorSurface)
            {
                InstructionsAdornerControl oldDialog = (InstructionsAdornerControl)d;
                ((EditorSurface)e.OldValue).ZoomFactorChanged -= oldDialog.EditorSurface_ZoomFactorChanged;
            }

            if (e.NewValue != null && e.NewValue is EditorSurface)
            {
                InstructionsAdornerControl newDialog = (InstructionsAdornerControl)d;
                newDialog.EditorSurface.ZoomFactorChanged += newDialog.EditorSurface_ZoomFactorChanged;
            }

            if (d == null)
            {
                return;
            }

            InstructionsAdornerControl adornerControl = (InstructionsAdornerControl)d;
            if (adornerControl.EditorSurface == null)
            {
                return;
            }

            // A null surface leaves the text and width as they were.
            adornerControl.SetUIValues();
        }

        /// <summary>
        /// Editors the surface zoom factor changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">
        /// The <see cref="EditorPropertyChangedEventArgs"/> instance containing the event data.
        /// </param>
        private void EditorSurface_ZoomFactorChanged(object sender, EditorPropertyChangedEventArgs e)
        {
            // These values are unboxed as int, so they must be boxed Int32. Any other boxed type
            // throws InvalidCastException.
            if ((int)e.NewValue != (int)e.OldValue)
            {
                this.SetUIValues();
            }
        }

        /// <summary>
        /// Sets the UI values.
        /// </summary>
        private void SetUIValues()
        {
            IEnumerable<EntityBase> selectedEntities = this.EditorSurface.SelectionProperties.GetAllSelectedEntities();
            EntityBase entity = selectedEntities.FirstOrDefault();

            // Only a single selected placeholder or pick-list entity updates the prompt. For any
            // other selection, the previous text and width remain.
            if (selectedEntities.Count() == 1
                && entity != null
                && entity is EntityWithDynamicProperties
                && ((EntityWithDynamicProperties)entity).IsPlaceholderOrHasPickList())
            {
                this.InstructionsText = TemplateObjectHelper.GetTemplatePrompt((EntityWithDynamicProperties)entity);

                // ZoomFactor is a percentage: 150 gives a scale of 1.5.
                double scaleFactor = this.EditorSurface.ZoomFactor / 100d;

                // For example, an entity 400 dots wide at zoom 50 gives 200.
                double maxWidth = entity.Width.InchesToDots() * scaleFactor;

                // Minimum length
                if (maxWidth < 10)
                {
                    // This floor keeps very narrow or zero-width entities from collapsing the
                    // prompt to nothing.
                    maxWidth = 10;
                }

                this.DataObject.MaxWidth = maxWidth;
            }
        }

        /// <summary>
        /// Dispose resources
        /// </summary>
        public void Dispose()
        {
            // Disposing only unsubscribes from the zoom event; the control stays usable.
            if (this.EditorSurface != null)
            {
                this.EditorSurface.ZoomFactorChanged -= this.EditorSurface_ZoomFactorChanged;
            }
        }

        /// <summary>
        /// The property changed event
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Notifies the property changed.
        /// </summary>
        /// <param name="propName">Name of the prop.</param>
        private void NotifyPropertyChanged(string propName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
    }
}
