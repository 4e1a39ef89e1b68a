using System.Collections.Generic;
using System.Windows;
using System.Windows.Automation.Peers;
using TORVOVO.Presentation;

namespace TORVOVO.Common.Components
{
    /// <summary>
    /// Provides automation for the ShapePropertiesControlDataBoundUI control.
    /// </summary>
    internal class ShapePropertiesControlDataBoundUIAutomationPeer : FrameworkElementAutomationPeer
    {
        /// <summary>
        /// Initializes a new instance of the ShapePropertiesControlDataBoundUIAutomationPeer class.
        /// </summary>
        /// <param name="owner">The ShapePropertiesControlDataBoundUI for which to get automation support.</param>
        public ShapePropertiesControlDataBoundUIAutomationPeer(FrameworkElement owner)
            : base(owner)
        {
        }

        /// <summary>
        /// Gets the class name of the owner control.
        /// </summary>
        protected override string GetClassNameCore()
        {
            // Uses the runtime type, so a subclass reports its own name.
            return this.Owner.GetType().Name;
        }

        protected override List<AutomationPeer> GetChildrenCore()
        {
            // The base may return null, so an empty list stands in to allow the Add below.
            var items = base.GetChildrenCore() ?? new List<AutomationPeer>();
            var child = ((ShapePropertiesControlDataBoundUI) this.Owner).GetChild<DataBoundObjectIndicatorControl>();
            if (child != null)
            {
                // CreatePeerForElement returns null when the element supplies no peer of its own.
                // A generic UserControl peer is used then, which requires the child to be a
                // UserControl.
                var peer = UIElementAutomationPeer.CreatePeerForElement(child) ??
                           new UserControlAutomationPeer(child);
                // Appended after the children the base peer found.
                items.Add(peer);
            }

            return items;
        }
    }
}
