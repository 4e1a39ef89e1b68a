/*
 * Exposes a RichTextEditBox to UI Automation, using its plain text as the name and lending its
 * flow document's Text pattern as its own.
 */
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using PrintEngine.LabelEditor;

namespace PrintEngine.LabelEditor
{
    public class RichTextEditBoxAutomationPeer : RichTextBoxAutomationPeer
    {
        private RichTextEditBox RichTextEditBox
        {
            get { return (RichTextEditBox)Owner; }
        }

        public RichTextEditBoxAutomationPeer(RichTextEditBox owner)
            : base(owner)
        {
        }

        protected override string GetNameCore()
        {
            if (RichTextEditBox == null)
            {
                return string.Empty;
            }

            // A null PlainText becomes the empty string, so the automation name is never null.
            return RichTextEditBox.PlainText ?? string.Empty;
        }

        public override object GetPattern(PatternInterface patternInterface)
        {
            if (patternInterface == PatternInterface.Text)
            {
                if (RichTextEditBox.Document != null)
                {
                    AutomationPeer flowDocAutomationPeer = ContentElementAutomationPeer.CreatePeerForElement(RichTextEditBox.Document);
                    if (flowDocAutomationPeer == null)
                    {
                        // If no peer can be created for the document, no Text pattern is reported,
                        // and the base class is not consulted.
                        return null;
                    }
                    // Text events raised through the document's peer then appear to come from the
                    // edit box.
                    flowDocAutomationPeer.EventsSource = this;

                    return flowDocAutomationPeer.GetPattern(PatternInterface.Text);
                }
            }

            return base.GetPattern(patternInterface);
        }   // GetPattern
    }
}
