// Written for the build: the view that AboutControl shows for its technical support button, the
// support contacts of the countries that this assembly's resources name (TechSuppPage_*).
using System;
using TORVOVO.Core;

namespace TORVOVO.Common.Components
{
    /// <summary>
    /// Interaction logic for OtherCountriesControl.xaml
    /// </summary>
    public partial class OtherCountriesControl : HostableControl
    {
        /// <summary>
        /// Fills the contact list once, in alphabetical order of the resource keys. Each tuple
        /// holds the country in Item1, the phone in Item2 and the e-mail in Item3. The texts are
        /// read in the UI culture in effect when the control is built, so a later culture change
        /// does not reach an open view.
        /// </summary>
        public OtherCountriesControl()
        {
            // This must run first: contactsList is created by the XAML.
            InitializeComponent();

            // Country, phone and e-mail of each contact.
            contactsList.ItemsSource = new[]
            {
                Tuple.Create(Properties.Resources.TechSuppPage_Australia, Properties.Resources.TechSuppPage_Australia_Phone, Properties.Resources.TechSuppPage_Australia_Mail),
                Tuple.Create(Properties.Resources.TechSuppPage_Austria, Properties.Resources.TechSuppPage_Austria_Phone, Properties.Resources.TechSuppPage_Austria_Mail),
                Tuple.Create(Properties.Resources.TechSuppPage_Belgium, Properties.Resources.TechSuppPage_Belgium_Phone, Properties.Resources.TechSuppPage_Belgium_Mail),
                Tuple.Create(Properties.Resources.TechSuppPage_Brasil, Properties.Resources.TechSuppPage_Brasil_Phone, Properties.Resources.TechSuppPage_Brasil_Mail),
                Tuple.Create(Properties.Resources.TechSuppPage_Canada, Properties.Resources.TechSuppPage_Canada_Phone, Properties.Resources.TechSuppPage_Canada_Mail),
                Tuple.Create(Properties.Resources.TechSuppPage_China, Properties.Resources.TechSuppPage_China_Phone, Properties.Resources.TechSuppPage_China_Mail),
                Tuple.Create(Properties.Resources.TechSuppPage_CzechRepublic, Properties.Resources.TechSuppPage_CzechRepublic_Phone, Properties.Resources.TechSuppPage_CzechRepublic_Mail),
                Tuple.Create(Properties.Resources.TechSuppPage_Denmark, Properties.Resources.TechSuppPage_Denmark_Phone, Properties.Resources.TechSuppPage_Denmark_Mail),
                Tuple.Create(Properties.Resources.TechSuppPage_Estonia, Properties.Resources.TechSuppPage_Estonia_Phone, Properties.Resources.TechSuppPage_Estonia_Mail),
                Tuple.Create(Properties.Resources.TechSuppPage_Finland, Properties.Resources.TechSuppPage_Finland_Phone, Properties.Resources.TechSuppPage_Finland_Mail),
                Tuple.Create(Properties.Resources.TechSuppPage_France, Properties.Resources.TechSuppPage_France_Phone, Properties.Resources.TechSuppPage_France_Mail),
                Tuple.Create(Properties.Resources.TechSuppPage_Germans, Properties.Resources.TechSuppPage_GermanS_Phone, Properties.Resources.TechSuppPage_GermanS_Mail),
                Tuple.Create(Properties.Resources.TechSuppPage_HKTaiwan, Properties.Resources.TechSuppPage_HKTaiwan_Phone, Properties.Resources.TechSuppPage_HKTaiwan_Mail),
                Tuple.Create(Properties.Resources.TechSuppPage_Hungary, Properties.Resources.TechSuppPage_Hungary_Phone, Properties.Resources.TechSuppPage_Hungary_Mail),
                Tuple.Create(Properties.Resources.TechSuppPage_Ireland, Properties.Resources.TechSuppPage_Ireland_Phone, Properties.Resources.TechSuppPage_Ireland_Mail),
                Tuple.Create(Properties.Resources.TechSuppPage_Italy, Properties.Resources.TechSuppPage_Italy_Phone, Properties.Resources.TechSuppPage_Italy_Mail),
                Tuple.Create(Properties.Resources.TechSuppPage_Korea, Properties.Resources.TechSuppPage_Korea_Phone, Properties.Resources.TechSuppPage_Korea_Mail),
                Tuple.Create(Properties.Resources.TechSuppPage_Luxembourg, Properties.Resources.TechSuppPage_Luxembourg_Phone, Properties.Resources.TechSuppPage_Luxembourg_Mail),
                Tuple.Create(Properties.Resources.TechSuppPage_Mexico, Properties.Resources.TechSuppPage_Mexico_Phone, Properties.Resources.TechSuppPage_Mexico_Mail),
                Tuple.Create(Properties.Resources.TechSuppPage_Nederland, Properties.Resources.TechSuppPage_Nederland_Phone, Properties.Resources.TechSuppPage_Nederland_Mail),
                Tuple.Create(Properties.Resources.TechSuppPage_Norway, Properties.Resources.TechSuppPage_Norway_Phone, Properties.Resources.TechSuppPage_Norway_Mail)
            };
        }
    }
}
