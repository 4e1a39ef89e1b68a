using System.Collections.Generic;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using TORVOVO.Presentation;

namespace TORVOVO.Common.Components
{
    /// <summary>
    ///     Allows the screenreader to recognize the select printer control and list box items as child elements.
    ///     Also enables the screenreader to invoke selection of the list items.
    /// </summary>
    public class SelectPrinterControlAutomationPeer : UIElementAutomationPeer, IItemContainerProvider
    {
        /// <summary>
        ///     Creates an AutomationPeer for the SelectPrinterControl.
        /// </summary>
        /// <param name="printerControl">The object to create an AutomationPeer for.</param>
        public SelectPrinterControlAutomationPeer(SelectPrinterControl printerControl) : base(printerControl)
        {
        }

        /// <summary>
        ///     Gets the child elements of the SelectPrinterControl for the screenreader.
        /// </summary>
        /// <returns>A list of the child elements of the select printer control.</returns>
        protected override List<AutomationPeer> GetChildrenCore()
        {
            // Owner is the SelectPrinterControl passed to the constructor; GetChildPeers copes
            // with a null control.
            var control = Owner as SelectPrinterControl;

            //base.GetChildrenCore can return null
            //http://referencesource.microsoft.com/#WindowsBase/Base/System/Windows/Automation/Peers/PeersManager.cs,43a15c69ff107540
            var allChildren = base.GetChildrenCore();
            var childPeers = allChildren;
            // When the base returns null, it is passed on as is and the list item peers are not
            // added.
            if (childPeers == null)
            {
                return allChildren;
            }

            // Item peers are added after the visual children, one for each list box item in order.
            childPeers.AddRange(GetChildPeers(control));

            return allChildren;
        }

        private List<AutomationPeer> GetChildPeers(SelectPrinterControl printerControl)
        {
            var peerList = new List<AutomationPeer>();
            if (printerControl != null && printerControl.ItemsListBox != null)
            {
                for (var i = 0; i < printerControl.ItemsListBox.Items.Count; i++)
                {
                    peerList.Add(new SelectPrinterItemAutomationPeer(printerControl,
                        printerControl.ItemsListBox.Items[i]as PrinterComboBoxModel));
                }
            }

            return peerList;
        }

        protected override string GetClassNameCore()
        {
            return "SelectPrinterControl";
        }

        protected override string GetNameCore()
        {
            return "SelectPrinterControl";
        }

        /// <summary>
        ///     Allows the screenreader to invoke selection of list items, otherwise all items after the first are disabled.
        /// </summary>
        /// <param name="patternInterface">The action to perform.</param>
        /// <returns>The provider for the action.</returns>
        public override object GetPattern(PatternInterface patternInterface)
        {
            // Returning this claims ItemContainer support, which this class provides through
            // IItemContainerProvider.
            if (patternInterface == PatternInterface.ItemContainer)
            {
                return this;
            }

            return base.GetPattern(patternInterface);
        }

        public IRawElementProviderSimple FindItemByProperty(IRawElementProviderSimple startAfter, int propertyId, object value)
        {
            if (propertyId != 0 && propertyId != AutomationElementIdentifiers.NameProperty.Id)
            {
                throw new System.ArgumentException("propertyId");
            }

            var children = GetChildren();
            if (children == null)
            {
                return null;
            }

            var startPeer = startAfter != null ? PeerFromProvider(startAfter) : null;
            var found = startPeer == null;
            foreach (var peer in children)
            {
                if (!found)
                {
                    found = peer == startPeer;
                    continue;
                }

                if (propertyId == 0 || Equals(peer.GetName(), value))
                {
                    return ProviderFromPeer(peer);
                }
            }

            return null;
        }

        /// <summary>
        /// An item peer is built on the whole control rather than on its list item, so selection
        /// and invoke act through the owner's list box.
        /// </summary>
        private class SelectPrinterItemAutomationPeer : UIElementAutomationPeer, ISelectionItemProvider, IInvokeProvider
        {
            /// <summary>
            ///     An item in the select printer combo box.
            /// </summary>
            private PrinterComboBoxModel _printerItem;

            /// <summary>
            ///     Constructor for the printer item.
            /// </summary>
            /// <param name="element">Element is SelectPrinterControl here.</param>
            /// <param name="printerItem">The printer item info.</param>
            public SelectPrinterItemAutomationPeer(UIElement element, PrinterComboBoxModel printerItem) : base(element)
            {
                _printerItem = printerItem;
            }

            public override object GetPattern(PatternInterface patternInterface)
            {
                if (patternInterface == PatternInterface.SelectionItem || patternInterface == PatternInterface.Invoke)
                {
                    return this;
                }

                return base.GetPattern(patternInterface);
            }

            #region Base methods

            protected override string GetClassNameCore()
            {
                return "ListBoxItem";
            }

            protected override string GetNameCore()
            {
                // Screen readers announce the printer's friendly name as the name of the item.
                return _printerItem.PrinterFriendlyName;
            }

            #endregion Base methods

            #region ISelectionItem methods

            public bool IsSelected
            {
                get
                {
                    var control = Owner as SelectPrinterControl;
                    // Compares by reference, so an equal but different model instance does not
                    // count as selected.
                    return control != null && control.ItemsListBox != null && control.ItemsListBox.SelectedItem == _printerItem;
                }
            }

            public IRawElementProviderSimple SelectionContainer
            {
                // The container reported to screen readers is the peer of the owning control.
                get { return ProviderFromPeer(UIElementAutomationPeer.FromElement(Owner)); }
            }

            public void AddToSelection()
            {
                var control = Owner as SelectPrinterControl;
                control.ItemsListBox.SelectedItem = _printerItem;
            }

            public void RemoveFromSelection()
            {
                var control = Owner as SelectPrinterControl;
                // Removing from the selection clears the whole selection, because the list holds a
                // single item.
                control.ItemsListBox.SelectedItem = null;
            }

            public void Select()
            {
                var control = Owner as SelectPrinterControl;
                control.ItemsListBox.SelectedItem = _printerItem;
            }

            #endregion ISelectionItem methods

            #region IInvoke methods

            public void Invoke()
            {
                var control = Owner as SelectPrinterControl;
                // Applies the list selection and then closes the popup; it acts on whatever is
                // selected, so Select should come first.
                control.SetSelectedPrinterFromList();
                control.ClosePopup();
            }

            #endregion IInvoke methods
        }
    }
}
