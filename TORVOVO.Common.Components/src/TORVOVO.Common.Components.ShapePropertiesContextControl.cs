namespace TORVOVO.Common.Components
{
    using PrintEngine.LabelEditor;
    using PrintEngine.LabelShapePropertiesControl;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Automation.Peers;
    using System.Windows.Controls;

    using System;

    /// <summary>
    /// Interaction logic for ShapePropertiesContextControl.xaml
    /// </summary>
    public partial class ShapePropertiesContextControl : ShapePropertiesControlBase
    {
        /// <summary>
        /// ShapePropertiesEditorProperty
        /// </summary>
        public static readonly DependencyProperty ShapePropertiesEditorProperty =
            DependencyProperty.Register(
                "ShapePropertiesEditor",
                typeof(UserControl),
                typeof(ShapePropertiesContextControl));

        /// <summary>
        /// List of Available Data Bound Object Editors
        /// </summary>
        public static readonly DependencyProperty AvailableDataBoundObjectEditorsListProperty =
             DependencyProperty.Register(
                 "AvailableDataBoundObjectEditorsList",
                 typeof(List<string>),
                 typeof(ShapePropertiesContextControl));

        /// <summary>
        /// Flag to indicate if is allowed to edit the Vertical Alignment
        /// </summary>
        public static readonly DependencyProperty AllowVerticalAlignmentEditingProperty =
            DependencyProperty.Register(
                "AllowVerticalAlignmentEditing",
                typeof(bool),
                typeof(ShapePropertiesContextControl),
                new PropertyMetadata(false));

        /// <summary>
        /// IsUsingATemplateProperty
        /// </summary>
        public static readonly DependencyProperty IsUsingATemplatePropertyProperties =
            DependencyProperty.Register(
                "IsUsingATemplateProperty",
                typeof(Visibility),
                typeof(ShapePropertiesContextControl),
                new PropertyMetadata(Visibility.Collapsed));

        /// <summary>
        /// IconSectionVisibilityProperty
        /// </summary>
        public static readonly DependencyProperty IconSectionVisibilityProperty =
            DependencyProperty.Register(
                "IconSectionVisibility",
                typeof(Visibility),
                typeof(ShapePropertiesContextControl),
                new PropertyMetadata(Visibility.Visible));

        /// <summary>
        /// Gets or sets the shape properties editor.
        /// </summary>
        /// <value>
        /// The shape properties editor.
        /// </value>
        public UserControl ShapePropertiesEditor
        {
            get { return (UserControl)this.GetValue(ShapePropertiesEditorProperty); }
            set { this.SetValue(ShapePropertiesEditorProperty, value); }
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
        /// Gets or sets a value indicating whether [allow vertical alignment editing].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [allow vertical alignment editing]; otherwise, <c>false</c>.
        /// </value>
        public bool AllowVerticalAlignmentEditing
        {
            get
            {
                return (bool)this.GetValue(AllowVerticalAlignmentEditingProperty);
            }

            set
            {
                this.SetValue(AllowVerticalAlignmentEditingProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the visibility of the icon section.
        /// </summary>
        public Visibility IconSectionVisibility
        {
            get
            {
                return (Visibility)this.GetValue(IconSectionVisibilityProperty);
            }

            set
            {
                this.SetValue(IconSectionVisibilityProperty, value);
            }
        }

        /// <summary>
        /// Is template property
        /// </summary>
        public Visibility IsUsingATemplateProperty
        {
            get
            {
                // The field name differs from the registered name "IsUsingATemplateProperty".
                // Bindings use the registered name, which matches this property.
                return (Visibility)this.GetValue(IsUsingATemplatePropertyProperties);
            }

            set
            {
                this.SetValue(IsUsingATemplatePropertyProperties, value);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ShapePropertiesContextControl"/> class.
        /// </summary>
        public ShapePropertiesContextControl()
        {
            this.InitializeComponent();
            // The XAML binds through ElementName=Root. Setting DataContext to this also makes
            // outside bindings on this control resolve against itself.
            this.DataContext = this;
        }

        /// <summary>Create an automation peer for this UserControl.
        ///     Automation Peer is needed for UI Testing/Automation</summary>
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            // The custom peer exposes the hosted editor as a child, so UI automation can reach the
            // editor's own elements.
            return new ShapePropertiesContextControlAutomationPeer(this);
        }

        /// <summary>
        /// Releases resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Only an editor that implements IDisposable is disposed and cleared. Any other editor
            // stays assigned to the presenter.
            var dispFoo = this.ShapePropertiesEditor as IDisposable;
            if (dispFoo != null)
            {
                dispFoo.Dispose();
                // Clearing the property also removes the disposed editor from the
                // ContentPresenter.
                this.ShapePropertiesEditor = null;
            }

            // This runs whether or not disposing is true. The base sees the editor already cleared
            // when it was disposable.
            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// Automation peer for the ShapePropertiesContextControl
    /// </summary>
    internal class ShapePropertiesContextControlAutomationPeer : FrameworkElementAutomationPeer
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ShapePropertiesContextControlAutomationPeer"/> class.
        /// </summary>
        public ShapePropertiesContextControlAutomationPeer(ShapePropertiesContextControl owner)
            : base(owner)
        {
        }

        /// <summary>Gets the name of the class.</summary>
        protected override string GetClassNameCore()
        {
            // This reports the runtime type name, so subclasses appear under their own names.
            return this.Owner.GetType().Name;
        }

        /// <summary>Gets the children.</summary>
        /// <returns>the list of child peers</returns>
        protected override List<AutomationPeer> GetChildrenCore()
        {
            // The base may return null, so an empty list is used in that case.
            List<AutomationPeer> childrenCore =
                base.GetChildrenCore() ?? new List<AutomationPeer>();

            ShapePropertiesContextControl propContextControl =
                (ShapePropertiesContextControl)this.Owner;

            if (propContextControl.ShapePropertiesEditor != null)
            {
                // If the editor creates no peer of its own, a generic UserControl peer stands in
                // so it still appears in the tree.
                AutomationPeer propertiesEditorPeer = UIElementAutomationPeer
                    .CreatePeerForElement(propContextControl.ShapePropertiesEditor)
                    ?? new UserControlAutomationPeer(propContextControl.ShapePropertiesEditor);

                childrenCore.Add(propertiesEditorPeer);
            }

            return childrenCore;
        }
    }
}
