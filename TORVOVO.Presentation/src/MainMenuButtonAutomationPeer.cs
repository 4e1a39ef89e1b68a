/*
 * Exposes a MenuControl to UI Automation with one invokable child per menu button. GetChildrenCore
 * takes the base children and appends six peers for the New, Open, Save, Save As, Print and
 * Options buttons, each tied to the menu's matching click handler. Invoking such a peer through
 * automation calls that handler directly instead of clicking the button.
 */
namespace TORVOVO.Presentation
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Automation.Peers;
    using System.Windows.Automation.Provider;

    public class MainMenuButtonAutomationPeer : UIElementAutomationPeer
    {
        public MainMenuButtonAutomationPeer(UIElement element)
        : base(element)
        {
        }

        /// <summary>
        /// AutomationPeer for buttons that invoke a menu click action.
        /// </summary>
        private class SelectPrinterItemAutomationPeer : UIElementAutomationPeer, IInvokeProvider
        {
            #region Private Fields
            /// <summary>
            /// The menu click handler that Invoke runs; when it is null, Invoke does nothing.
            /// </summary>
            private Action<object, RoutedEventArgs> _callFunc;
            #endregion Private Fields

            public SelectPrinterItemAutomationPeer(UIElement element, Action<object, RoutedEventArgs> callFunc)
            : base(element)
            {
                _callFunc = callFunc;
            }

            #region UIElementAutomationPeer Overrides
            /// <summary>
            /// Returning this for Invoke is what lets automation clients call Invoke on the item;
            /// other patterns fall back to the base peer.
            /// </summary>
            public override object GetPattern(PatternInterface patternInterface)
            {
                if (patternInterface == PatternInterface.Invoke)
                {
                    return this;
                }

                return base.GetPattern(patternInterface);
            }

            protected override string GetClassNameCore()
            {
                return "MainMenuButton";
            }
            #endregion UIElementAutomationPeer Overrides

            #region IInvokeProvider Members
            public void Invoke()
            {
                // The handler receives null for both sender and event args, so it must not rely on
                // them.
                _callFunc?.Invoke(null, null);
            }
            #endregion IInvokeProvider Members
        }

        #region UIElementAutomationPeer Overrides
        protected override List<AutomationPeer> GetChildrenCore()
        {
            var menuButton = Owner as MenuControl;
            // Owners other than MenuControl get the default children with no extra items.
            if (menuButton == null)
            {
                return base.GetChildrenCore();
            }

            // The base may return null, so a fresh list is created to hold the six items; new
            // peers are built on every call.
            var children = base.GetChildrenCore();
            if (children == null)
            {
                children = new List<AutomationPeer>();
            }

            children.Add(new SelectPrinterItemAutomationPeer(
                menuButton.NewButton, menuButton.OnNewClick));
            children.Add(new SelectPrinterItemAutomationPeer(
                menuButton.OpenButton, menuButton.OnOpenClick));
            children.Add(new SelectPrinterItemAutomationPeer(
                menuButton.SaveButton, menuButton.OnSaveClick));
            children.Add(new SelectPrinterItemAutomationPeer(
                menuButton.SaveAsButton, menuButton.OnSaveAsClick));
            children.Add(new SelectPrinterItemAutomationPeer(
                menuButton.PrintButton, menuButton.OnPrintClick));
            children.Add(new SelectPrinterItemAutomationPeer(
                menuButton.OptionsButton, menuButton.OnOptionsClick));

            return children;
        }
        #endregion UIElementAutomationPeer Overrides
    }
}
