/*
 * Backs a toolbar user control that shows installed and proposed extras. When InstalledExtras is
 * set, its coercion callback reshapes the incoming list. It pulls the RFIDEncoder and Sequence
 * entries out into dedicated properties, splitting Sequence into three subtyped models, and gives
 * each remaining entry an icon from EditorsIndicatorsFactory. Three plain flags raise
 * PropertyChanged for bindings, while the other settings are dependency properties.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Link360.ApplicationState.Abstraction;
using TORVOVO.Common.Components.Properties;
using TORVOVO.Core.Constants;
using Link360.Common;

namespace TORVOVO.Common.Components
{
    public partial class ExtrasToolbarControl : UserControl, INotifyPropertyChanged
    {
        private bool _canShowCounterExtension = true;
        private bool _isTemplateShowOnlyCounterExtension;
        private bool _showSequenceAndCounterExtension;
        /// <summary>
        /// The coercion callback runs on every set, so a non-null value is stored as the reshaped
        /// list, not as the collection the caller passed.
        /// </summary>
        public static readonly DependencyProperty InstalledExtrasProperty =
            DependencyProperty.Register("InstalledExtras",
                typeof(IReadOnlyCollection<AppModelExtended>),
                typeof(ExtrasToolbarControl),
                new PropertyMetadata(null, null, OcCoerceValue));

        public static readonly DependencyProperty ShowRFIDEncoderProperty =
            DependencyProperty.Register("ShowRFIDEncoder",
                typeof(bool),
                typeof(ExtrasToolbarControl),
                new PropertyMetadata(false));

        public static readonly DependencyProperty ProposedExtrasProperty =
            DependencyProperty.Register("ProposedExtras",
                typeof(IReadOnlyCollection<AppModelExtended>),
                typeof(ExtrasToolbarControl),
                new PropertyMetadata(null));

        /// <summary>
        /// The default title is read from resources once, when the type registers the property, and
        /// is shared by every instance.
        /// </summary>
        public static readonly DependencyProperty ExtrasTitleProperty =
            DependencyProperty.Register("ExtrasTitle",
                typeof(string),
                typeof(ExtrasToolbarControl),
                new PropertyMetadata(Properties.Resources.ExtrasToolbar_LabelingExtrasSubtitle));

        /// <summary>
        /// This is a static field, so every instance and any XAML that references it share one
        /// command object.
        /// </summary>
        public static RoutedCommand NavigateTo = new RoutedCommand();

        public IReadOnlyCollection<AppModelExtended> InstalledExtras
        {
            get { return (IReadOnlyCollection<AppModelExtended>) GetValue(InstalledExtrasProperty); }
            set { SetValue(InstalledExtrasProperty, value); }
        }

        /// <summary>
        /// Runs during SetValue and changes properties on the control besides returning a value.
        /// The result is a new List built from each item's Clone(), so the removals below do not
        /// touch the caller's collection.
        /// </summary>
        private static object OcCoerceValue(DependencyObject d, object basevalue)
        {
            if (basevalue == null)
            {
                return null;
            }

            var extras = d as ExtrasToolbarControl;
            if (extras == null)
            {
                return null;
            }

            var list =
                (basevalue as IReadOnlyCollection<AppModelExtended>).Select(x => (AppModelExtended) x.Clone()).ToList();

            // Only the first entry with this id is taken out; a duplicate would stay in the list.
            // If none is present, RFIDEncoderAppModel keeps its previous value, which starts as
            // the default model declared below.
            var rfidEncoder = list.FirstOrDefault(e => e.Id == "RFIDEncoder");
            if (rfidEncoder != null)
            {
                extras.RFIDEncoderAppModel = rfidEncoder;
                list.Remove(rfidEncoder);
            }

            // When no Sequence entry arrives, the three Sequence-derived properties keep their
            // previous values, which start as null.
            var sequence = list.FirstOrDefault(e => e.Id == "Sequence");
            if (sequence != null)
            {
                extras.SequenceAppModel = sequence;

                //Если мы работаем с новой версией Sequence, то она заменяет Counter и Scheme
                extras.CountersAppModel = (AppModelExtended) sequence.Clone();
                // Separate clones let each model carry its own Subtype. Assigning one object to
                // all three would leave every one with Scheme, the last value set.
                extras.SchemeAppModel = (AppModelExtended) sequence.Clone();

                extras.SequenceAppModel.Subtype = AppSubTypeConstants.Sequence;
                extras.CountersAppModel.Subtype = AppSubTypeConstants.Counter;
                extras.SchemeAppModel.Subtype = AppSubTypeConstants.Scheme;

                list.Remove(sequence);
            }

            // Icons are built from the id alone, with no subtype or scheme. Ids unknown to
            // EditorsIndicatorsFactory get the host's registered icon, or null.
            list.ForEach(x => { x.Icon = EditorsIndicatorsFactory.CreateIconForEditorId(x.Id); });

            return list;
        }

        /// <summary>
        /// Defaults to true. Like the two flags below, it raises PropertyChanged only when the
        /// value actually changes.
        /// </summary>
        public bool CanShowCounterExtension
        {
            get { return _canShowCounterExtension; }
            set
            {
                if (_canShowCounterExtension == value)
                {
                    return;
                }

                _canShowCounterExtension = value;
                NotifyPropertyChanged("CanShowCounterExtension");
            }
        }

        public bool ShowRFIDEncoder
        {
            get { return (bool) GetValue(ShowRFIDEncoderProperty); }
            set { SetValue(ShowRFIDEncoderProperty, value); }
        }

        /// <summary>
        /// Used until an RFIDEncoder entry arrives in InstalledExtras. This property and the three
        /// Sequence models below are plain properties that raise no change notification when
        /// OcCoerceValue replaces them.
        /// </summary>
        public AppModelExtended RFIDEncoderAppModel { get; set; } = new AppModelExtended
        {
            Id = "RFIDEncoder",
            Name = Properties.Resources.RFID_Encoder
        };

        public bool IsTemplateShowOnlyCounterExtension
        {
            get { return _isTemplateShowOnlyCounterExtension; }
            set
            {
                if (_isTemplateShowOnlyCounterExtension == value)
                {
                    return;
                }

                _isTemplateShowOnlyCounterExtension = value;
                NotifyPropertyChanged("IsTemplateShowOnlyCounterExtension");
            }
        }

        public bool ShowSequenceAndCounterExtension
        {
            get { return _showSequenceAndCounterExtension; }
            set
            {
                if (_showSequenceAndCounterExtension == value)
                {
                    return;
                }

                _showSequenceAndCounterExtension = value;
                NotifyPropertyChanged("ShowSequenceAndCounterExtension");
            }
        }

        public AppModelExtended SequenceAppModel { get; set; }
        public AppModelExtended CountersAppModel { get; set; }
        public AppModelExtended SchemeAppModel { get; set; }

        public IReadOnlyCollection<AppModelExtended> ProposedExtras
        {
            get { return (IReadOnlyCollection<AppModelExtended>) GetValue(ProposedExtrasProperty); }
            set { SetValue(ProposedExtrasProperty, value); }
        }

        public string ExtrasTitle
        {
            get { return (string) GetValue(ExtrasTitleProperty); }
            set { SetValue(ExtrasTitleProperty, value); }
        }

        public ExtrasToolbarControl()
        {
            InitializeComponent();
        }

        private void SequenceMode_Click(object sender, RoutedEventArgs e)
        {
            // Any click routed to this handler closes the popup.
            SequenceMenuPopUp.IsOpen = false;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string propName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propName));
            }
        }
    }
}
