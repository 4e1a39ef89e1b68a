using System.Windows.Automation.Peers;


namespace TORVOVO.Common.Components
{
    public class PresetValuesDoubleUpDownAutomationPeer : FrameworkElementAutomationPeer
    {
        private PresetValuesDoubleUpDown Control
        {
            get { return (PresetValuesDoubleUpDown)Owner; }
        }

        public PresetValuesDoubleUpDownAutomationPeer(PresetValuesDoubleUpDown owner) : base(owner)
        {
        }

        /// <summary>
        /// Reports the accessible name or label set on the control, or the type name when none is
        /// set.
        /// </summary>
        protected override string GetNameCore()
        {
            string name = base.GetNameCore();
            return string.IsNullOrEmpty(name) ? Control.GetType().Name : name;
        }
    }
}
