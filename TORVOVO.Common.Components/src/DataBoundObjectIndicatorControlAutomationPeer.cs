/*
 * Gives UI Automation a view of the indicator control: its class name is the owner's runtime type
 * name, and its ExtensionActionButton is added to the automation children.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;


namespace TORVOVO.Common.Components
{
    class DataBoundObjectIndicatorControlAutomationPeer : FrameworkElementAutomationPeer
    {
        public DataBoundObjectIndicatorControlAutomationPeer(DataBoundObjectIndicatorControl owner)
            : base(owner)
        { }

        protected override string GetClassNameCore()
        {
            return Owner.GetType().Name;
        }

        protected override List<AutomationPeer> GetChildrenCore()
        {
            // Falls back to an empty list when the base returns null, so the button can still be
            // reported.
            var question = base.GetChildrenCore() ?? new List<AutomationPeer>();
            if (((DataBoundObjectIndicatorControl) Owner).ExtensionActionButton != null)
            {
                // Uses the button's existing or newly created peer, and builds a
                // ButtonAutomationPeer directly if none is returned.
                AutomationPeer peer = UIElementAutomationPeer.CreatePeerForElement(((DataBoundObjectIndicatorControl)Owner).ExtensionActionButton) ?? new ButtonAutomationPeer(((DataBoundObjectIndicatorControl)Owner).ExtensionActionButton);
                question.Add(peer);
            }
            return question;
        }
    }
}
