namespace TORVOVO.Common.Components
{
    using PrintEngine.LabelPartsDB;
    using PrintEngine.PrinterServices;

    using System.ComponentModel;
    using System.Windows;

    /// <summary>
    /// Interaction logic for SupplyMismatchWarningControl.xaml
    /// </summary>
    public partial class SupplyMismatchWarningControl : INotifyPropertyChanged
    {
        #region property registration
        /// <summary>
        /// Invalid Part Installed Property
        /// </summary>
        public static readonly DependencyProperty InvalidPartInstalledProperty = DependencyProperty.Register("InvalidPartInstalled", typeof(bool), typeof(SupplyMismatchWarningControl), new PropertyMetadata(false, OnErrorPropertyChanged));

        /// <summary>
        /// Invalid Ribbon Installed Property
        /// </summary>
        public static readonly DependencyProperty InvalidRibbonInstalledProperty = DependencyProperty.Register("InvalidRibbonInstalled", typeof(bool), typeof(SupplyMismatchWarningControl), new PropertyMetadata(false, OnErrorPropertyChanged));

        /// <summary>
        /// Ribbon Panel Error Property
        /// </summary>
        public static readonly DependencyProperty RibbonPanelErrorProperty = DependencyProperty.Register("RibbonPanelError", typeof(bool), typeof(SupplyMismatchWarningControl), new PropertyMetadata(false, OnErrorPropertyChanged));

        /// <summary>
        /// Cut Error Property
        /// </summary>
        public static readonly DependencyProperty CutErrorProperty = DependencyProperty.Register("CutError", typeof(bool), typeof(SupplyMismatchWarningControl), new PropertyMetadata(false, OnErrorPropertyChanged));

        /// <summary>
        /// Flash manual part Installed Property
        /// </summary>
        public static readonly DependencyProperty FlashManualPartInstalledProperty = DependencyProperty.Register("FlashManualPartInstalled", typeof(bool), typeof(SupplyMismatchWarningControl), new PropertyMetadata(false, OnErrorPropertyChanged));

        /// <summary>
        /// Printer not available property
        /// </summary>
        public static readonly DependencyProperty PrinterNotAvailableProperty = DependencyProperty.Register("PrinterNotAvailable", typeof(bool), typeof(SupplyMismatchWarningControl), new PropertyMetadata(false, OnErrorPropertyChanged));

        /// <summary>
        /// Installed part property
        /// </summary>
        public static readonly DependencyProperty InstalledPartProperty = DependencyProperty.Register("InstalledPart", typeof(LabelPartInfo), typeof(SupplyMismatchWarningControl), new PropertyMetadata(new LabelPartInfo(), OnErrorPropertyChanged));

        /// <summary>
        /// Installed ribbon property
        /// </summary>
        public static readonly DependencyProperty InstalledRibbonProperty = DependencyProperty.Register("InstalledRibbon", typeof(RibbonInfo), typeof(SupplyMismatchWarningControl), new PropertyMetadata(null, OnErrorPropertyChanged));

        /// <summary>
        /// Installed label tape color localized name property
        /// </summary>
        public static readonly DependencyProperty InstalledLabelPartTapeColorLocalizedNameProperty = DependencyProperty.Register("InstalledLabelPartTapeColorLocalizedName", typeof(string), typeof(SupplyMismatchWarningControl), new PropertyMetadata(string.Empty, OnErrorPropertyChanged));

        /// <summary>
        /// Installed tape color
        /// </summary>
        public static readonly DependencyProperty InstalledPartTapeColorProperty = DependencyProperty.Register("InstalledPartTapeColor", typeof(TapeColor), typeof(SupplyMismatchWarningControl), new PropertyMetadata(new TapeColor(), OnErrorPropertyChanged));

        /// <summary>
        /// BiDi puts visibility on or off
        /// </summary>
        public static readonly DependencyProperty BiDiPartInfoVisibilityProperty = DependencyProperty.Register("BiDiPartInfoVisibility", typeof(IBidirectionalInformation), typeof(SupplyMismatchWarningControl), new PropertyMetadata(null, OnErrorPropertyChanged));

        /// <summary>
        /// Identifies the <see cref="InvalidMedia"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty InvalidMediaProperty = DependencyProperty.Register("InvalidMedia", typeof(bool), typeof(SupplyMismatchWarningControl), new PropertyMetadata(false, OnErrorPropertyChanged));

        /// <summary>
        /// Identifies the <see cref="MediaInstalled"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty MediaInstalledProperty = DependencyProperty.Register("MediaInstalled", typeof(bool), typeof(SupplyMismatchWarningControl), new PropertyMetadata(false, OnErrorPropertyChanged));

        /// <summary>
        /// Identifies the <see cref="RibbonInstalled"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty RibbonInstalledProperty = DependencyProperty.Register("RibbonInstalled", typeof(bool), typeof(SupplyMismatchWarningControl), new PropertyMetadata(false, OnErrorPropertyChanged));

        /// <summary>
        /// Identifies the <see cref="OutOfMedia"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty OutOfMediaProperty = DependencyProperty.Register("OutOfMedia", typeof(bool), typeof(SupplyMismatchWarningControl), new PropertyMetadata(false, OnErrorPropertyChanged));

        /// <summary>
        /// Identifies the <see cref="OutOfRibbon"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty OutOfRibbonProperty = DependencyProperty.Register("OutOfRibbon", typeof(bool), typeof(SupplyMismatchWarningControl), new PropertyMetadata(false, OnErrorPropertyChanged));

        /// <summary>
        /// Identifies the <see cref="PrinterSupportsRibbons"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty PrinterSupportsRibbonsProperty = DependencyProperty.Register("PrinterSupportsRibbons", typeof(bool), typeof(SupplyMismatchWarningControl), new PropertyMetadata(true, OnErrorPropertyChanged));
        #endregion

        /// <summary>
        /// Handles property changed events for publishing errors
        /// </summary>
        private static void OnErrorPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // Every dependency property of this control registers this callback. Any change
            // therefore republishes PrinterReturnedErrors, including changes made by bindings that
            // never pass through the CLR setters, and changes to properties outside that formula
            // such as InstalledPart or InstalledRibbon.
            if (sender is SupplyMismatchWarningControl ctrl)
            {
                ctrl.NotifyPropertyChanged(nameof(PrinterReturnedErrors));
            }
        }

        #region public properties
        /// <summary>
        /// Gets or sets the tape color of the installed part
        /// </summary>
        public PrintEngine.LabelPartsDB.TapeColor InstalledPartTapeColor
        {
            get => (TapeColor)this.GetValue(InstalledPartTapeColorProperty);

            set
            {
                this.SetValue(InstalledPartTapeColorProperty, value);
                // SetValue already fires the shared callback when the value changes. This extra
                // notification runs only for direct CLR sets, and it fires even when the value is
                // unchanged.
                this.NotifyPropertyChanged(nameof(InstalledPartTapeColor));
            }
        }

        /// <summary>
        /// Gets or sets a value for Localized Name of installed label part tape color
        /// </summary>
        public string InstalledLabelPartTapeColorLocalizedName
        {
            get => (string)this.GetValue(InstalledLabelPartTapeColorLocalizedNameProperty);

            set
            {
                this.SetValue(InstalledLabelPartTapeColorLocalizedNameProperty, value);
                this.NotifyPropertyChanged(nameof(InstalledLabelPartTapeColorLocalizedName));
            }
        }

        /// <summary>
        /// Gets or sets the installed ribbon
        /// </summary>
        public RibbonInfo InstalledRibbon
        {
            get => (RibbonInfo)this.GetValue(InstalledRibbonProperty);

            set
            {
                this.SetValue(InstalledRibbonProperty, value);
                this.NotifyPropertyChanged(nameof(InstalledRibbon));
            }
        }

        /// <summary>
        /// True exactly when RibbonName returns non-null. A null ribbon, or one whose Name and
        /// YNumber are both null or empty, gives false.
        /// </summary>
        public bool IsRibbonNameAvailable
        {
            get
            {
                if (!string.IsNullOrEmpty(this.InstalledRibbon?.Name))
                {
                    return true;
                }

                if (!string.IsNullOrEmpty(this.InstalledRibbon?.YNumber))
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Name wins over YNumber, and empty strings count as absent. For example, an empty Name
        /// with YNumber set returns the YNumber. Returns null when the ribbon is null or both
        /// values are empty.
        /// </summary>
        public string RibbonName
        {
            get
            {
                if (!string.IsNullOrEmpty(this.InstalledRibbon?.Name))
                {
                    return this.InstalledRibbon.Name;
                }

                if (!string.IsNullOrEmpty(this.InstalledRibbon?.YNumber))
                {
                    return this.InstalledRibbon.YNumber;
                }

                return null;
            }
        }

        /// <summary>
        /// Gets or sets the installed label part
        /// </summary>
        public LabelPartInfo InstalledPart
        {
            // Unless set, this returns the metadata default. That is one LabelPartInfo created at
            // registration and shared by every instance of this control, so the default is not
            // null.
            get => (LabelPartInfo)this.GetValue(InstalledPartProperty);

            set
            {
                this.SetValue(InstalledPartProperty, value);
                this.NotifyPropertyChanged(nameof(InstalledPart));
                // IsValidInstalledPart derives from InstalledPart, so it is announced here.
                // PrinterReturnedErrors is also raised by the shared callback when the value
                // changes.
                this.NotifyPropertyChanged(nameof(IsValidInstalledPart));
                this.NotifyPropertyChanged(nameof(PrinterReturnedErrors));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the printer is not available
        /// </summary>
        public bool PrinterNotAvailable
        {
            get => (bool)GetValue(PrinterNotAvailableProperty);

            set
            {
                this.SetValue(PrinterNotAvailableProperty, value);
                this.NotifyPropertyChanged(nameof(PrinterNotAvailable));
                this.NotifyPropertyChanged("InstalledLabelPartMismatch");
            }
        }

        /// <summary>
        /// Gets a value indicating whether this control's printer supports bidirectional communication
        /// </summary>
        public bool SupportsBiDi => this.BiDiPartInfoVisibility != null;

        /// <summary>
        /// Gets or sets a value indicating whether the printer returned a cut error.
        /// </summary>
        public bool CutError
        {
            get => (bool)this.GetValue(CutErrorProperty);

            // No PropertyChanged is raised for CutError itself. Bindings on a dependency property
            // observe it through the property system, and the shared callback announces
            // PrinterReturnedErrors. The plain setters below work the same way.
            set => this.SetValue(CutErrorProperty, value);
        }

        /// <summary>
        /// Gets or sets a value indicating whether a flash manual part is installed.
        /// </summary>
        public bool FlashManualPartInstalled
        {
            get => (bool)this.GetValue(FlashManualPartInstalledProperty);

            set
            {
                this.SetValue(FlashManualPartInstalledProperty, value);
                this.NotifyPropertyChanged(nameof(FlashManualPartInstalled));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether an invalid part was installed
        /// </summary>
        public bool InvalidPartInstalled
        {
            get => (bool)this.GetValue(InvalidPartInstalledProperty);

            set => this.SetValue(InvalidPartInstalledProperty, value);
        }

        /// <summary>
        /// Gets or sets a value indicating whether an invalid ribbon was installed
        /// </summary>
        public bool InvalidRibbonInstalled
        {
            get => (bool)this.GetValue(InvalidRibbonInstalledProperty);

            set => this.SetValue(InvalidRibbonInstalledProperty, value);
        }

        /// <summary>
        /// Gets or sets value indicating whether a Ribbon Panel Error has been signaled
        /// </summary>
        public bool RibbonPanelError
        {
            get => (bool)GetValue(RibbonPanelErrorProperty);

            set => SetValue(RibbonPanelErrorProperty, value);
        }

        /// <summary>
        /// Gets or sets a value indicating that the printer reports invalid media in the media door
        /// </summary>
        public bool InvalidMedia
        {
            get => (bool)this.GetValue(InvalidMediaProperty);

            set => this.SetValue(InvalidMediaProperty, value);
        }

        /// <summary>
        /// Gets or sets a value indicating that the printer reports that media is installed in the media door
        /// </summary>
        public bool MediaInstalled
        {
            get => (bool)this.GetValue(MediaInstalledProperty);

            set => this.SetValue(MediaInstalledProperty, value);
        }

        /// <summary>
        /// Gets or sets a value indicating whether the printer reports that ribbon is installed in the ribbon door
        /// </summary>
        public bool RibbonInstalled
        {
            get => (bool)this.GetValue(RibbonInstalledProperty);

            set => this.SetValue(RibbonInstalledProperty, value);
        }

        /// <summary>
        /// Gets or sets a value indicating whether the printer reports that the media supply is empty.
        /// </summary>
        public bool OutOfMedia
        {
            get => (bool)this.GetValue(OutOfMediaProperty);

            set => this.SetValue(OutOfMediaProperty, value);
        }

        /// <summary>
        /// Gets or sets a value indicating whether the printer reports that the ribbon supply is empty.
        /// </summary>
        public bool OutOfRibbon
        {
            get => (bool)this.GetValue(OutOfRibbonProperty);

            set => this.SetValue(OutOfRibbonProperty, value);
        }

        /// <summary>
        /// Gets or sets a value indicating wether the printer supports ribbons.
        /// </summary>
        public bool PrinterSupportsRibbons
        {
            get => (bool)this.GetValue(PrinterSupportsRibbonsProperty);

            set => this.SetValue(PrinterSupportsRibbonsProperty, value);
        }

        /// <summary>
        /// Gets or sets the component that manages visibility of this control
        /// </summary>
        public IBidirectionalInformation BiDiPartInfoVisibility
        {
            // SetValue rejects values not assignable to the registered interface type, so this is
            // the interface or null. Null makes SupportsBiDi false.
            get => this.GetValue(BiDiPartInfoVisibilityProperty) as IBidirectionalInformation;

            set => this.SetValue(BiDiPartInfoVisibilityProperty, value);
        }

        /// <summary>
        /// Gets a value indicating if this class should publish an error condition
        /// </summary>
        public bool PrinterReturnedErrors
        {
            // Mixes error flags that count when true with presence flags that count when false.
            // With every default left in place (MediaInstalled and RibbonInstalled false, no BiDi
            // component), this returns true. A control is therefore in error until the printer
            // state is supplied.
            get => this.InvalidPartInstalled
                || this.InvalidRibbonInstalled
                || this.CutError
                || this.FlashManualPartInstalled
                || this.SupportsBiDi == false
                || this.PrinterNotAvailable
                || this.InvalidMedia
                || this.MediaInstalled == false
                || (this.PrinterSupportsRibbons && this.RibbonInstalled == false)
                || this.OutOfMedia
                || this.OutOfRibbon
                || this.RibbonPanelError;
        }

        /// <summary>
        /// Gets a value indicating whether the installed part is valid
        /// </summary>
        public bool IsValidInstalledPart => this.InstalledPart != null && !this.FlashManualPartInstalled;
        #endregion

        public SupplyMismatchWarningControl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Raised alongside the dependency properties so that computed CLR-only properties, such as
        /// PrinterReturnedErrors and IsValidInstalledPart, can be observed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Notifies listeners of a property going through change
        /// </summary>
        /// <param name="propName">The name of the property that is going through change</param>
        private void NotifyPropertyChanged(string propName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }

            // Every notification also requests a re-render of this control, with or without
            // subscribers.
            this.InvalidateVisual();
        }

        private void RefreshInstalledPartButton_Click(object sender, RoutedEventArgs e)
        {
            // Raised from this control with LabelPartControl's routed event identity, so handlers
            // for that event on elements along the route can refresh the installed part. How it
            // travels depends on how that event was registered.
            var routedEventArgs = new RoutedEventArgs(LabelPartControl.RefreshInstalledPartEvent);

            this.RaiseEvent(routedEventArgs);
        }
    }
}
