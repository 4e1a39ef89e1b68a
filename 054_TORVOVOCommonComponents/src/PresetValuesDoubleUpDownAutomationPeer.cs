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
        /// Every instance reports the same accessible name, the type name, whatever its value or
        /// label.
        /// </summary>
        protected override string GetNameCore()
        {
            return Control.GetType().Name;
        }
    }
}
