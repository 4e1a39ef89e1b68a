/*
 * Code-behind for a WPF about view that exposes lists of applications and extensions for its
 * markup to bind to, and opens terms-and-conditions and tech-support content through the UI
 * service found for this control. The constructors fill the two backing fields and then load the
 * markup; afterwards the public properties replace the collections and raise PropertyChanged, so
 * bindings see the new instances. In both overloads, extensions whose Id is "AdvancedSequence" are
 * left out.
 */
namespace TORVOVO.Common.Components
{
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;

    using TORVOVO.Core;
    using TORVOVO.Core.Application;
    using TORVOVO.Presentation;
    using System.Collections.ObjectModel;
    using System.Collections.Generic;

    /// <summary>
    /// Displays about information.
    /// </summary>
    public partial class AboutControl : INotifyPropertyChanged
    {
        #region Private fields

        /// <summary>
        /// Backing field for AvailableExtensions; null when the constructor got no extensions, and
        /// otherwise a fresh collection built from the filtered input.
        /// </summary>
        private ObservableCollection<AppModelExtended> _availableExtensions;
        /// <summary>
        /// Backing field for AvailableAplications; it stays null if no applications were passed in.
        /// </summary>
        private ObservableCollection<AppModelExtended> _availableAplications;

        #endregion

        /// <summary>
        /// Sets notify property changed event.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #region Control setup and handling

        /// <summary>
        /// Initializes a new instance of the <see cref="AboutControl"/> class.
        /// </summary>
        public AboutControl()
        {
            // Both collections stay null here until something sets the public properties.
            InitializeComponent();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AboutControl"/> class.
        /// </summary>
        /// <param name="availableApplications">The aviailable aplications.</param>
        /// <param name="availableExtensions">The available extensions.</param>
        public AboutControl(
            ObservableCollection<AppModelExtended> availableApplications,
            ObservableCollection<AppModelExtended> availableExtensions)
        {
            // When availableExtensions is null, the field stays null instead of becoming an empty
            // collection.
            if (availableExtensions != null)
            {
                // The result is a new collection, so it does not track later changes to the
                // caller's collection. For example, extensions with Ids "A", "AdvancedSequence"
                // and "B" give a collection holding only "A" and "B".
                this._availableExtensions = new ObservableCollection<AppModelExtended>(availableExtensions?.Where(wre => wre.Id != "AdvancedSequence"));
            }

            // Unlike the extensions, the caller's collection instance is kept as is, so changes
            // the caller makes to it reach this control's bindings.
            this._availableAplications = availableApplications;
            this.InitializeComponent();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AboutControl"/> class.
        /// </summary>
        /// <param name="availableAplications">The available aplications.</param>
        /// <param name="availableExtensions">The available extensions.</param>
        public AboutControl(
            System.Collections.Generic.List<AppModelExtended> availableAplications,
            System.Collections.Generic.List<AppModelExtended> availableExtensions)
        {
            // Both lists are copied into new observable collections, so later changes to the
            // caller's lists are not seen here; a null list leaves its field null.
            if (availableAplications != null)
            {
                this._availableAplications = new ObservableCollection<AppModelExtended>(availableAplications);
            }

            if (availableExtensions != null)
            {
                this._availableExtensions = new ObservableCollection<AppModelExtended>(availableExtensions.Where(wre => wre.Id != "AdvancedSequence"));
            }

            // The fields are written directly rather than through the properties, so no
            // PropertyChanged is raised; they are in place before the markup is loaded.
            InitializeComponent();
        }

        private void TermsAndConditionsClick(object sender, RoutedEventArgs e)
        {
            // The UI service is looked up from this control, so the control must be somewhere the
            // extension can resolve a service from.
            UserInteractionServiceExtension.GetUiService(this).Show(new TermsAndConditionsControl(), Properties.Resources.AboutPage_Terms_Conditions);
        }

        private void OtherContriesClick(object sender, RoutedEventArgs e)
        {
            // Shows the other-countries content under the tech-support title resource.
            UserInteractionServiceExtension.GetUiService(this).Show(new OtherCountriesControl(), Properties.Resources.AboutPage_TechSupport);
        }

        /// <summary>
        /// Does nothing when there are no subscribers; the name passed in must match the property
        /// name exactly, or bindings will not refresh.
        /// </summary>
        private void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Its setter raises PropertyChanged, so a binding switches to a collection set after
        /// construction.
        /// </summary>
        public ObservableCollection<AppModelExtended> AvailableAplications
        {
            get
            {
                return _availableAplications;
            }
            set
            {
                _availableAplications = value;
                RaisePropertyChanged("AvailableAplications");
            }
        }

        /// <summary>
        /// Values set here are stored as given; the "AdvancedSequence" filter is applied only in
        /// the constructors.
        /// </summary>
        public ObservableCollection<AppModelExtended> AvailableExtensions
        {
            get
            {
                return _availableExtensions;
            }
            set
            {
                _availableExtensions = value;
                RaisePropertyChanged("AvailableExtensions");
            }
        }
        #endregion
    }
}
