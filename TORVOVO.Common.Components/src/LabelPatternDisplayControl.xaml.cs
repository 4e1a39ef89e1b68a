/*
 * Exposes the settings of a label print pattern as dependency properties for the XAML view to bind
 * to. These cover whether the label and sequence repeat settings are visible, whether the settings
 * are valid, the repeat counts, sequence placement, label order, and a command with a parameter
 * for changing the pattern. Beyond the typed wrappers around GetValue and SetValue there is no
 * logic.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Link360.ApplicationState.Abstraction;

namespace TORVOVO.Common.Components
{
    /// <summary>
    /// Interaction logic for LabelPatternDisplayControl.xaml
    /// </summary>
    public partial class LabelPatternDisplayControl : UserControl
    {
        /// <summary>
        /// Both visibility flags and AreSettingsValid default to true, so the view shows the repeat
        /// settings and treats them as valid until a binding says otherwise.
        /// </summary>
        public static readonly DependencyProperty IsLabelRepeatSettingVisibleProperty =
            DependencyProperty.Register("IsLabelRepeatSettingVisible", typeof (bool), typeof (LabelPatternDisplayControl), new FrameworkPropertyMetadata(true));

        public static readonly DependencyProperty IsSequenceRepeatSettingVisibleProperty =
            DependencyProperty.Register("IsSequenceRepeatSettingVisible", typeof (bool), typeof (LabelPatternDisplayControl), new FrameworkPropertyMetadata(true));

        public static readonly DependencyProperty AreSettingsValidProperty =
            DependencyProperty.Register("AreSettingsValid", typeof (bool), typeof (LabelPatternDisplayControl), new FrameworkPropertyMetadata(true));

        /// <summary>
        /// No default is given, so the command and its parameter stay null until set, and anything
        /// bound to them has nothing to run.
        /// </summary>
        public static readonly DependencyProperty ChangeLabelPatternCommandProperty =
            DependencyProperty.Register("ChangeLabelPatternCommand", typeof(ICommand), typeof(LabelPatternDisplayControl));

        public static readonly DependencyProperty ChangeLabelPatternCommandParameterProperty =
            DependencyProperty.Register("ChangeLabelPatternCommandParameter", typeof(object), typeof(LabelPatternDisplayControl));

        /// <summary>
        /// Registered without metadata, so both counts start at 0. Any int is accepted, negative
        /// ones included, since no validation callback is given.
        /// </summary>
        public static readonly DependencyProperty LabelRepeatCountProperty =
            DependencyProperty.Register("LabelRepeatCount", typeof (int), typeof (LabelPatternDisplayControl));

        public static readonly DependencyProperty SequenceRepeatCountProperty =
            DependencyProperty.Register("SequenceRepeatCount", typeof (int), typeof (LabelPatternDisplayControl));

        /// <summary>
        /// Without metadata, both enum properties start at the enum value whose number is 0.
        /// </summary>
        public static readonly DependencyProperty SequencePlacementProperty =
            DependencyProperty.Register("SequencePlacement", typeof(SequencePlacementType), typeof(LabelPatternDisplayControl));

        public static readonly DependencyProperty LabelOrderProperty =
            DependencyProperty.Register("LabelOrder", typeof(LabelOrderType), typeof(LabelPatternDisplayControl));

        /// <summary>
        /// WPF bindings and styles call GetValue and SetValue directly and bypass these wrappers.
        /// Logic placed in a setter here would therefore not run on binding updates; such logic
        /// belongs in a property-changed callback in the metadata.
        /// </summary>
        public bool IsLabelRepeatSettingVisible
        {
            get
            {
                return (bool) GetValue(IsLabelRepeatSettingVisibleProperty);
            }
            set
            {
                SetValue(IsLabelRepeatSettingVisibleProperty, value);
            }
        }

        public bool IsSequenceRepeatSettingVisible
        {
            get
            {
                return (bool) GetValue(IsSequenceRepeatSettingVisibleProperty);
            }
            set
            {
                SetValue(IsSequenceRepeatSettingVisibleProperty, value);
            }
        }

        public bool AreSettingsValid
        {
            get
            {
                return (bool)GetValue(AreSettingsValidProperty);
            }
            set
            {
                SetValue(AreSettingsValidProperty, value);
            }
        }
        
        public ICommand ChangeLabelPatternCommand
        {
            get
            {
                return (ICommand)GetValue(ChangeLabelPatternCommandProperty);
            }
            set
            {
                SetValue(ChangeLabelPatternCommandProperty, value);
            }
        }

        public object ChangeLabelPatternCommandParameter
        {
            get { return GetValue(ChangeLabelPatternCommandParameterProperty); }
            set { SetValue(ChangeLabelPatternCommandParameterProperty, value); }
        }

        public int LabelRepeatCount
        {
            get
            {
                return (int) GetValue(LabelRepeatCountProperty);
            }
            set
            {
                SetValue(LabelRepeatCountProperty, value);
            }
        }

        public int SequenceRepeatCount
        {
            get
            {
                return (int) GetValue(SequenceRepeatCountProperty);
            }
            set
            {
                SetValue(SequenceRepeatCountProperty, value);
            }
        }

        public SequencePlacementType SequencePlacement
        {
            get { return (SequencePlacementType)GetValue(SequencePlacementProperty); }
            set { SetValue(SequencePlacementProperty, value); }
        }

        public LabelOrderType LabelOrder
        {
            get { return (LabelOrderType)GetValue(LabelOrderProperty); }
            set { SetValue(LabelOrderProperty, value); }
        }

        public LabelPatternDisplayControl()
        {
            InitializeComponent();
        }
    }
}
