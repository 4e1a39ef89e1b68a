#region Using Directives

using TORVOVO.Common.Components.Behaviors;
using TORVOVO.Common.Components.DateTimePicker;
using TORVOVO.Presentation;
using PrintEngine.LabelPartsDB;
using PrintEngine.LabelProperties;
using Xceed.Wpf.Toolkit;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Forms.VisualStyles;

#endregion Using Directives

namespace TORVOVO.Common.Components.MeasureUnitsDependentControls
{
    /// <summary>
    /// Reports the accessible name or label set on the control, else the owner's runtime type name,
    /// so the name stays fixed whatever the control shows. A subclass reports its own name.
    /// </summary>
    public class DoubleUpDownAutomationPeer : FrameworkElementAutomationPeer
    {
        private UnitsDependentDoubleUpDown Control => (UnitsDependentDoubleUpDown)Owner;

        /// <summary>
        /// Construct a DoubleUpDownAutomationPeer to be used by the UnitsDependentDoubleUpDown.
        /// </summary>
        public DoubleUpDownAutomationPeer(UnitsDependentDoubleUpDown owner)
            : base(owner)
        { }

        protected override string GetNameCore()
        {
            string name = base.GetNameCore();
            return string.IsNullOrEmpty(name) ? Control.GetType().Name : name;
        }
    }

    /// <summary>
    /// Same naming rule for the decimal control.
    /// </summary>
    public class DecimalUpDownAutomationPeer : FrameworkElementAutomationPeer
    {
        private UnitsDependentDecimalUpDown Control => (UnitsDependentDecimalUpDown)Owner;

        /// <summary>
        /// Construct a DecimalUpDownAutomationPeer to be used by the UnitsDependentDecimalUpDown.
        /// </summary>
        public DecimalUpDownAutomationPeer(UnitsDependentDecimalUpDown owner)
            : base(owner)
        { }

        protected override string GetNameCore()
        {
            string name = base.GetNameCore();
            return string.IsNullOrEmpty(name) ? Control.GetType().Name : name;
        }
    }
}
