// Written for the build: UI-automation peer of SpinControl (created in SpinControl.OnCreateAutomationPeer,
// which imports LabelMark.Common.Controls for it). Exposes the spin value as a Value pattern.
using System;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using PrintEngine.UI.Common.ExtendedControls;

namespace LabelMark.Common.Controls
{
    public class SpinControlAutomationPeer : FrameworkElementAutomationPeer, IValueProvider
    {
        public SpinControlAutomationPeer(SpinControl owner)
            : base(owner)
        {
        }

        private SpinControl SpinControl
        {
            get { return (SpinControl)Owner; }
        }

        public override object GetPattern(PatternInterface patternInterface)
        {
            if (patternInterface == PatternInterface.Value)
                return this;
            return base.GetPattern(patternInterface);
        }

        protected override AutomationControlType GetAutomationControlTypeCore()
        {
            return AutomationControlType.Spinner;
        }

        protected override string GetClassNameCore()
        {
            return "SpinControl";
        }

        public bool IsReadOnly
        {
            get { return !SpinControl.IsEnabled; }
        }

        public string Value
        {
            get { return Convert.ToString(SpinControl.Value); }
        }

        public void SetValue(string value)
        {
            if (IsReadOnly)
                throw new ElementNotEnabledException();
            SpinControl.Value = string.IsNullOrEmpty(value) ? (int?)null : int.Parse(value);
        }

        public void RaiseValuePropertyChangedEvent(string oldValue, string newValue)
        {
            RaisePropertyChangedEvent(ValuePatternIdentifiers.ValueProperty, oldValue, newValue);
        }
    }
}
