namespace TORVOVO.Common.Components.Controls
{
    using System.Windows.Automation.Peers;
    using PrintEngine.UI.Common.Utils;

    /// <summary>
    /// HelpDropDown automation peer.
    /// </summary>
    public class ParentAppHelpDropDownAutomationPeer : UIElementAutomationPeer
    {
        /// <summary>
        /// Gets the control.
        /// </summary>
        /// <value>The control.</value>
        private ParentAppHelpDropDownControl Control
        {
            // Throws InvalidCastException if the owner is any other control type.
            get { return (ParentAppHelpDropDownControl)this.Owner; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ParentAppHelpDropDownAutomationPeer"/> class.
        /// </summary>
        /// <param name="owner">Owner.</param>
        public ParentAppHelpDropDownAutomationPeer(System.Windows.FrameworkElement owner)
            : base(owner)
        {
        }

        /// <summary>
        /// Gets the class name core.
        /// </summary>
        /// <returns>The class name core.</returns>
        protected override string GetClassNameCore()
        {
            return this.Owner.GetType().Name;
        }

        /// <summary>
        /// Gets the children core.
        /// </summary>
        /// <returns>The children core.</returns>
        protected override System.Collections.Generic.List<AutomationPeer> GetChildrenCore()
        {
            var peerChildren = base.GetChildrenCore();

            // The list lives in the popup, so base.GetChildrenCore does not reach it; it is added
            // here so UI automation can see the help entries.
            var listAvailableHelpFiles = VisualUtils.FindChildByName<System.Windows.Controls.ListView>(this.Control, "listAvailableHelpFiles");

            peerChildren.Add(new ListViewAutomationPeer(listAvailableHelpFiles));

            return peerChildren;
        }
    }
}
