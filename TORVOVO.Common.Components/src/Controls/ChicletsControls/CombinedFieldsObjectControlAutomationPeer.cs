/*
 * Automation peer for CombineFieldObjectControl that shows its view model's TextToShow both as a
 * read-only Value pattern and as the element's name, so UI Automation clients read the combined
 * text. The class name it reports is the owner's runtime type name.
 */
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;

namespace TORVOVO.Common.Components.Controls.ChicletsControls
{
    internal class CombinedFieldsObjectControlAutomationPeer : FrameworkElementAutomationPeer, IValueProvider
    {
        /// <summary>
        /// A direct cast, so it throws if the peer was built for any other FrameworkElement.
        /// </summary>
        private CombineFieldObjectControl Control
        {
            get
            {
                return (CombineFieldObjectControl)Owner;
            }
        }

        public override object GetPattern(PatternInterface patternInterface)
        {
            if (patternInterface == PatternInterface.Value)
                return this;

            return base.GetPattern(patternInterface);
        }

        public bool IsReadOnly
        {
            get { return true; }
        }

        public string Value
        {
            get { return Control?.ViewModel?.TextToShow ?? string.Empty; }
        }

        /// <summary>
        /// Always throws, consistent with IsReadOnly returning true.
        /// </summary>
        public void SetValue(string value)
        {
            throw new System.InvalidOperationException();
        }

        protected override string GetClassNameCore()
        {
            return Owner.GetType().Name;
        }

        /// <summary>
        /// Falls back to the base name, for example from AutomationProperties, until a view model
        /// is attached.
        /// </summary>
        protected override string GetNameCore()
        {
            if (Control?.ViewModel != null)
            {
                return Control.ViewModel.TextToShow;
            }
            return base.GetNameCore();
        }

        public CombinedFieldsObjectControlAutomationPeer(System.Windows.FrameworkElement owner) : base(owner)
        {
        }
    }
}
