/*
 * Adds two things to a plain ItemsControl: public access to the panel that hosts its generated
 * items, and a custom automation peer for UI Automation clients.
 */
using System;
using System.Reflection;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using TORVOVO.Common.Components.Controls.GraphicDialog.AutomationPeers;

namespace TORVOVO.Common.Components.Controls.GraphicDialog
{
    public class CustomItemsControl : ItemsControl
    {
        public new Panel ItemsHost
        {
            get
            {
                Type t = typeof(MultiSelector);
                BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.GetProperty;
                // Each read looks up the non-public ItemsHost member by name through the
                // MultiSelector type, invokes it on this control and casts the result to Panel.
                return (Panel)t.InvokeMember("ItemsHost", flags, null, this, null);
            }
        }

        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new CustomItemsControlAutomationPeer(this);
        }
    }
}
