/*
 * Exposes a LabelSurface to UI Automation as a pane named by its number plus one. Its Value is the
 * label copy count and can be written. Selection is delegated to the EditorSurface found above it
 * in the visual tree. Its children are the visible RFID watermark elements, in a fixed order
 * (image, border, text block), followed by one peer per label. The editor surface is looked up on
 * each access, so the selection calls need the surface to sit inside an EditorSurface.
 */
namespace LabelMark.Common.Controls
{
    using PrintEngine.LabelEditor;
    using PrintEngine.UI.Common.Utils;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Automation.Peers;
    using System.Windows.Automation.Provider;

    public class LabelSurfaceAutomationPeer : FrameworkElementAutomationPeer, IValueProvider, ISelectionItemProvider
    {
        private EditorSurface ParentEditorSurface
        {
            get { return VisualUtils.FindAncestor(LabelSurface, typeof(EditorSurface)) as EditorSurface; }
        }

        private LabelSurface LabelSurface
        {
            get { return (LabelSurface)Owner; }
        }

        public LabelSurfaceAutomationPeer(PrintEngine.LabelEditor.LabelSurface owner)
            : base(owner)
        {
        }
        public override object GetPattern(PatternInterface patternInterface)
        {
            // The Value pattern carries the copy count and SelectionItem drives surface selection;
            // other patterns go to the base class.
            if (patternInterface == PatternInterface.Value || patternInterface == PatternInterface.SelectionItem)
            {
                return this;
            }

            return base.GetPattern(patternInterface);
        }

        protected override string GetNameCore()
        {
            // Use 1-based numbering to be consistent with the "Number" property
            return (this.LabelSurface.LabelSurfaceNumber + 1).ToString();
        }

        protected override string GetClassNameCore()
        {
            return this.LabelSurface.GetType().Name;
        }

        protected override AutomationControlType GetAutomationControlTypeCore()
        {
            return AutomationControlType.Pane;
        }

        protected override string GetLocalizedControlTypeCore()
        {
            return @"label surface";
        }

        protected override bool IsControlElementCore()
        {
            return true;
        }

        protected override bool IsContentElementCore()
        {
            return true;
        }

        protected override List<AutomationPeer> GetChildrenCore()
        {
            List<AutomationPeer> children = new List<AutomationPeer>();

            // Only watermark elements that are currently visible are listed, so the child count
            // changes with their visibility.
            AddPeerIfVisible(LabelSurface.RfidWatermarkImage, children);
            AddPeerIfVisible(LabelSurface.RfidTextWatermarkBorder, children);
            AddPeerIfVisible(LabelSurface.RfidTextWatermarkTextBlock, children);

            foreach (PrintEngine.LabelEditor.Label label in LabelSurface.Labels)
            {
                // Peers for labels are created on demand; labels without a peer are left out.
                AutomationPeer child = UIElementAutomationPeer.CreatePeerForElement(label);

                if (child != null)
                {
                    children.Add(child);
                }
            }

            return children;
        }

        private static void AddPeerIfVisible(UIElement element, ICollection<AutomationPeer> children)
        {
            if (element == null || !element.IsVisible)
            {
                return;
            }

            // An existing peer is reused; a new one is created only when none exists yet.
            AutomationPeer peer = UIElementAutomationPeer.FromElement(element) ??
                                  UIElementAutomationPeer.CreatePeerForElement(element);

            if (peer != null)
            {
                children.Add(peer);
            }
        }

                #region IValueProvider Members

        public bool IsReadOnly
        {
            get { return false; }
        }

        public string Value
        {
            // Reading the value formats the current copy count, for example "3".
            get { return LabelSurface.GetLabelCopies().ToString(); }
        }

        public void SetValue(string value)
        {
            int labelCopies;

            // Text that is not an integer is ignored; an integer is passed on without any range
            // check here, so "0" or "-1" reach SetLabelCopies as they are.
            if (int.TryParse(value, out labelCopies))
            {
                LabelSurface.SetLabelCopies(labelCopies);
            }
        }

        #endregion

        #region ISelectionItemProvider Members

        public void AddToSelection()
        {
            // Adds this surface while keeping other selected surfaces, unlike Select.
            ParentEditorSurface.SelectLabelSurface(LabelSurface);
        }

        public bool IsSelected
        {
            get { return LabelSurface.IsSelected; }
        }

        public void RemoveFromSelection()
        {
            ParentEditorSurface.DeselectLabelSurface(LabelSurface);
        }

        public void Select()
        {
            // Select first clears every selected surface and only then selects this one.
            ParentEditorSurface.DeselectAllLabelSurfaces();
            ParentEditorSurface.SelectLabelSurface(LabelSurface, true);
        }

        public IRawElementProviderSimple SelectionContainer
        {
            get
            {
                // Without editor surface properties, the surface is treated as not yet placed in
                // an editor, and no container is reported.
                if (LabelSurface.EditorSurfaceProperties == null)
                {
                    return null;
                }

                return ProviderFromPeer(UIElementAutomationPeer.FromElement(ParentEditorSurface));
            }
        }

        #endregion
    }
}
