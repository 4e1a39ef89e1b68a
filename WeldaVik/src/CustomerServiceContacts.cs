/*
 * Builds the fixed list of customer service contacts for a contacts list view model. The
 * constructor fills the inherited ContactItems collection with one ContactItem per country or
 * region. Each item carries a group header, a display name, one or more phone numbers and usually
 * an email. Every text comes from the Resources class, so the list holds no literal contact data
 * and changes only through the resource entries or by editing the Add calls here.
 */
using TORVOVO.Presentation;
using TORVOVO.Shell.Properties;
using System.Collections.ObjectModel;
using System.Collections.Generic;

namespace TORVOVO.Shell
{
    /// <summary>
    /// Declares no members of its own; ContactItems comes from ContactsListViewModelBase, and this
    /// type only supplies its contents, so code working with the base type reads this list through
    /// that property.
    /// </summary>
    public class CustomerServiceContacts : ContactsListViewModelBase
    {
        /// <summary>
        /// Runs all forty Add calls in order, so every new instance holds the same 40 items: 5 in
        /// the Americas group, 26 in the Europe group and 9 in the Asia group. Resource strings are
        /// read once here, and the items keep the texts they got at construction.
        /// </summary>
        public CustomerServiceContacts()
        {
            // Assigns a fresh collection before adding, so the entries never append to a
            // collection set elsewhere. An ObservableCollection raises a change notification for
            // each Add that follows.
            this.ContactItems = new ObservableCollection<ContactItem>();
            // Brazil sets no ContactEmail, unlike every other entry here, so that property keeps
            // whatever default ContactItem gives it, and code reading the email must cope with
            // that default.
            this.ContactItems.Add( new ContactItem() { GroupName = Resources.Licensing_PhonesPage_AmericasHeader, ContactName = Resources.Licensing_PhonesPage_Brazil, ContactNumbers = new List<string> { Resources.Licensing_PhonesPage_BrazilPhone } });
            // Each entry builds its own List<string> for ContactNumbers, so no two items share a
            // numbers list, and editing one item's numbers leaves the others unchanged.
            this.ContactItems.Add( new ContactItem() { GroupName = Resources.Licensing_PhonesPage_AmericasHeader, ContactName = Resources.Licensing_PhonesPage_Canada, ContactNumbers = new List<string> { Resources.Licensing_PhonesPage_CanadaPhone }, ContactEmail = Resources.Licensing_PhonesPage_CanadaEmail } );
            // Latin America is the only entry with two phone numbers, and they keep the order
            // given here.
            this.ContactItems.Add( new ContactItem() { GroupName = Resources.Licensing_PhonesPage_AmericasHeader, ContactName = Resources.Licensing_PhonesPage_LatinAmerica, ContactNumbers = new List<string> { Resources.Licensing_PhonesPage_LatinAmericaPhone1, Resources.Licensing_PhonesPage_LatinAmericaPhone2 }, ContactEmail = Resources.Licensing_PhonesPage_LatinAmericaMexicoEmail } );
            // Mexico reuses the Latin America email resource from the line above, so changing that
            // one resource entry changes both contacts.
            this.ContactItems.Add( new ContactItem() { GroupName = Resources.Licensing_PhonesPage_AmericasHeader, ContactName = Resources.Licensing_PhonesPage_Mexico, ContactNumbers = new List<string> { Resources.Licensing_PhonesPage_MexicoPhone }, ContactEmail = Resources.Licensing_PhonesPage_LatinAmericaMexicoEmail } );
            // Within each group, entries are added in alphabetical order of their resource key
            // names. Because the collection keeps insertion order, a new entry has to go in its
            // sorted place for that order to hold.
            this.ContactItems.Add( new ContactItem() { GroupName = Resources.Licensing_PhonesPage_AmericasHeader, ContactName = Resources.Licensing_PhonesPage_USA, ContactNumbers = new List<string> { Resources.Licensing_PhonesPage_USAPhone }, ContactEmail = Resources.Licensing_PhonesPage_USAEmail } );
            // Group membership is only the GroupName string. The Europe group begins here and runs
            // through the UK entry, with every item repeating the same header resource.
            this.ContactItems.Add( new ContactItem() { GroupName = Resources.Licensing_PhonesPage_EuropeHeader, ContactName = Resources.Licensing_PhonesPage_Austria, ContactNumbers = new List<string> { Resources.Licensing_PhonesPage_AustriaPhone }, ContactEmail = Resources.Licensing_PhonesPage_AustriaEmail } );
            this.ContactItems.Add( new ContactItem() { GroupName = Resources.Licensing_PhonesPage_EuropeHeader, ContactName = Resources.Licensing_PhonesPage_Belgium, ContactNumbers = new List<string> { Resources.Licensing_PhonesPage_BelgiumPhone }, ContactEmail = Resources.Licensing_PhonesPage_BelgiumEmail } );
            this.ContactItems.Add( new ContactItem() { GroupName = Resources.Licensing_PhonesPage_EuropeHeader, ContactName = Resources.Licensing_PhonesPage_CzechRepublic, ContactNumbers = new List<string> { Resources.Licensing_PhonesPage_CzechRepublicPhone }, ContactEmail = Resources.Licensing_PhonesPage_CzechRepublicEmail } );
            this.ContactItems.Add( new ContactItem() { GroupName = Resources.Licensing_PhonesPage_EuropeHeader, ContactName = Resources.Licensing_PhonesPage_Denmark, ContactNumbers = new List<string> { Resources.Licensing_PhonesPage_DenmarkPhone }, ContactEmail = Resources.Licensing_PhonesPage_DenmarkEmail } );
            this.ContactItems.Add( new ContactItem() { GroupName = Resources.Licensing_PhonesPage_EuropeHeader, ContactName = Resources.Licensing_PhonesPage_Estonia, ContactNumbers = new List<string> { Resources.Licensing_PhonesPage_EstoniaPhone }, ContactEmail = Resources.Licensing_PhonesPage_EstoniaEmail } );
            this.ContactItems.Add( new ContactItem() { GroupName = Resources.Licensing_PhonesPage_EuropeHeader, ContactName = Resources.Licensing_PhonesPage_Finland, ContactNumbers = new List<string> { Resources.Licensing_PhonesPage_FinlandPhone }, ContactEmail = Resources.Licensing_PhonesPage_FinlandEmail } );
            this.ContactItems.Add( new ContactItem() { GroupName = Resources.Licensing_PhonesPage_EuropeHeader, ContactName = Resources.Licensing_PhonesPage_France, ContactNumbers = new List<string> { Resources.Licensing_PhonesPage_FrancePhone }, ContactEmail = Resources.Licensing_PhonesPage_FranceEmail } );
            this.ContactItems.Add( new ContactItem() { GroupName = Resources.Licensing_PhonesPage_EuropeHeader, ContactName = Resources.Licensing_PhonesPage_Germany, ContactNumbers = new List<string> { Resources.Licensing_PhonesPage_GermanyPhone }, ContactEmail = Resources.Licensing_PhonesPage_GermanyEmail } );
            // Hungary, Romania and Slovakia all point to the same east-central Europe tech support
            // email resource rather than a per-country one.
            this.ContactItems.Add( new ContactItem() { GroupName = Resources.Licensing_PhonesPage_EuropeHeader, ContactName = Resources.Licensing_PhonesPage_Hungary, ContactNumbers = new List<string> { Resources.Licensing_PhonesPage_HungaryPhone }, ContactEmail = Resources.Licensing_PhonesPage_EastCentralEuropeTechSupportEmail } );
            this.ContactItems.Add( new ContactItem() { GroupName = Resources.Licensing_PhonesPage_EuropeHeader, ContactName = Resources.Licensing_PhonesPage_Ireland, ContactNumbers = new List<string> { Resources.Licensing_PhonesPage_IrelandPhone }, ContactEmail = Resources.Licensing_PhonesPage_IrelandEmail } );
            this.ContactItems.Add( new ContactItem() { GroupName = Resources.Licensing_PhonesPage_EuropeHeader, ContactName = Resources.Licensing_PhonesPage_Italy, ContactNumbers = new List<string> { Resources.Licensing_PhonesPage_ItalyPhone }, ContactEmail = Resources.Licensing_PhonesPage_ItalyEmail } );
            this.ContactItems.Add( new ContactItem() { GroupName = Resources.Licensing_PhonesPage_EuropeHeader, ContactName = Resources.Licensing_PhonesPage_Luxembourg, ContactNumbers = new List<string> { Resources.Licensing_PhonesPage_LuxembourgPhone }, ContactEmail = Resources.Licensing_PhonesPage_LuxembourgEmail } );
            // Middle East sits in the Europe group with its own Middle East Europe email resource,
            // and it falls between Luxembourg and Netherlands by key order.
            this.ContactItems.Add( new ContactItem() { GroupName = Resources.Licensing_PhonesPage_EuropeHeader, ContactName = Resources.Licensing_PhonesPage_MiddleEast, ContactNumbers = new List<string> { Resources.Licensing_PhonesPage_MiddleEastPhone }, ContactEmail = Resources.Licensing_PhonesPage_MiddleEastEuropeEmail } );
            this.ContactItems.Add( new ContactItem() { GroupName = Resources.Licensing_PhonesPage_EuropeHeader, ContactName = Resources.Licensing_PhonesPage_Netherlands, ContactNumbers = new List<string> { Resources.Licensing_PhonesPage_NetherlandsPhone }, ContactEmail = Resources.Licensing_PhonesPage_NetherlandsEmail } );
            this.ContactItems.Add( new ContactItem() { GroupName = Resources.Licensing_PhonesPage_EuropeHeader, ContactName = Resources.Licensing_PhonesPage_Norway, ContactNumbers = new List<string> { Resources.Licensing_PhonesPage_NorwayPhone }, ContactEmail = Resources.Licensing_PhonesPage_NorwayEmail } );
            this.ContactItems.Add( new ContactItem() { GroupName = Resources.Licensing_PhonesPage_EuropeHeader, ContactName = Resources.Licensing_PhonesPage_Poland, ContactNumbers = new List<string> { Resources.Licensing_PhonesPage_PolandPhone }, ContactEmail = Resources.Licensing_PhonesPage_PolandEmail } );
            // Portugal and Spain share one email resource; Spain's entry further down uses the
            // same key.
            this.ContactItems.Add( new ContactItem() { GroupName = Resources.Licensing_PhonesPage_EuropeHeader, ContactName = Resources.Licensing_PhonesPage_Portugal, ContactNumbers = new List<string> { Resources.Licensing_PhonesPage_PortugalPhone }, ContactEmail = Resources.Licensing_PhonesPage_PortugalSpainEmail } );
            this.ContactItems.Add( new ContactItem() { GroupName = Resources.Licensing_PhonesPage_EuropeHeader, ContactName = Resources.Licensing_PhonesPage_Romania, ContactNumbers = new List<string> { Resources.Licensing_PhonesPage_RomaniaPhone }, ContactEmail = Resources.Licensing_PhonesPage_EastCentralEuropeTechSupportEmail } );
            // Russia uses the central Europe email resource, which no other entry here uses.
            this.ContactItems.Add( new ContactItem() { GroupName = Resources.Licensing_PhonesPage_EuropeHeader, ContactName = Resources.Licensing_PhonesPage_Russia, ContactNumbers = new List<string> { Resources.Licensing_PhonesPage_RussiaPhone }, ContactEmail = Resources.Licensing_PhonesPage_CentralEuropeEmail } );
            this.ContactItems.Add( new ContactItem() { GroupName = Resources.Licensing_PhonesPage_EuropeHeader, ContactName = Resources.Licensing_PhonesPage_Slovakia, ContactNumbers = new List<string> { Resources.Licensing_PhonesPage_SlovakiaPhone }, ContactEmail = Resources.Licensing_PhonesPage_EastCentralEuropeTechSupportEmail }); 
            // South Africa is grouped under the Europe header, and it falls between Slovakia and
            // Spain by key order.
            this.ContactItems.Add( new ContactItem() { GroupName = Resources.Licensing_PhonesPage_EuropeHeader, ContactName = Resources.Licensing_PhonesPage_SouthAfrica, ContactNumbers = new List<string> { Resources.Licensing_PhonesPage_SouthAfricaPhone }, ContactEmail = Resources.Licensing_PhonesPage_SouthAfricaEmail } );
            this.ContactItems.Add( new ContactItem() { GroupName = Resources.Licensing_PhonesPage_EuropeHeader, ContactName = Resources.Licensing_PhonesPage_Spain, ContactNumbers = new List<string> { Resources.Licensing_PhonesPage_SpainPhone }, ContactEmail = Resources.Licensing_PhonesPage_PortugalSpainEmail } ); 
            // Most European entries pair a country phone resource with a country email resource of
            // the same name; the shared ones are the exceptions noted on their lines.
            this.ContactItems.Add( new ContactItem() { GroupName = Resources.Licensing_PhonesPage_EuropeHeader, ContactName = Resources.Licensing_PhonesPage_Sweden, ContactNumbers = new List<string> { Resources.Licensing_PhonesPage_SwedenPhone }, ContactEmail = Resources.Licensing_PhonesPage_SwedenEmail } );
            this.ContactItems.Add( new ContactItem() { GroupName = Resources.Licensing_PhonesPage_EuropeHeader, ContactName = Resources.Licensing_PhonesPage_Switzerland, ContactNumbers = new List<string> { Resources.Licensing_PhonesPage_SwitzerlandPhone }, ContactEmail = Resources.Licensing_PhonesPage_SwitzerlandEmail } );
            this.ContactItems.Add( new ContactItem() { GroupName = Resources.Licensing_PhonesPage_EuropeHeader, ContactName = Resources.Licensing_PhonesPage_Turkey, ContactNumbers = new List<string> { Resources.Licensing_PhonesPage_TurkeyPhone }, ContactEmail = Resources.Licensing_PhonesPage_TurkeyEmail } );
            this.ContactItems.Add( new ContactItem() { GroupName = Resources.Licensing_PhonesPage_EuropeHeader, ContactName = Resources.Licensing_PhonesPage_UK, ContactNumbers = new List<string> { Resources.Licensing_PhonesPage_UKPhone }, ContactEmail = Resources.Licensing_PhonesPage_UKEmail } );
            // The Asia group holds the last nine entries, including Australia and New Zealand,
            // again in key-name order.
            this.ContactItems.Add( new ContactItem() { GroupName = Resources.Licensing_PhonesPage_AsiaHeader, ContactName = Resources.Licensing_PhonesPage_Australia, ContactNumbers = new List<string> { Resources.Licensing_PhonesPage_AustraliaPhone }, ContactEmail = Resources.Licensing_PhonesPage_AustraliaEmail } );
            this.ContactItems.Add( new ContactItem() { GroupName = Resources.Licensing_PhonesPage_AsiaHeader, ContactName = Resources.Licensing_PhonesPage_China, ContactNumbers = new List<string> { Resources.Licensing_PhonesPage_ChinaPhone }, ContactEmail = Resources.Licensing_PhonesPage_ChinaEmail } ); 
            // Hong Kong and Taiwan share one email resource, so both show the same address.
            this.ContactItems.Add( new ContactItem() { GroupName = Resources.Licensing_PhonesPage_AsiaHeader, ContactName = Resources.Licensing_PhonesPage_HongKong, ContactNumbers = new List<string> { Resources.Licensing_PhonesPage_HongKongPhone }, ContactEmail = Resources.Licensing_PhonesPage_HongKongTaiwanEmail } );
            this.ContactItems.Add( new ContactItem() { GroupName = Resources.Licensing_PhonesPage_AsiaHeader, ContactName = Resources.Licensing_PhonesPage_Korea, ContactNumbers = new List<string> { Resources.Licensing_PhonesPage_KoreaPhone }, ContactEmail = Resources.Licensing_PhonesPage_KoreaEmail } );
            this.ContactItems.Add( new ContactItem() { GroupName = Resources.Licensing_PhonesPage_AsiaHeader, ContactName = Resources.Licensing_PhonesPage_Malaysia, ContactNumbers = new List<string> { Resources.Licensing_PhonesPage_MalaysiaPhone }, ContactEmail = Resources.Licensing_PhonesPage_MalaysiaEmail } );
            // New Zealand takes the Australia email resource rather than an email key of its own.
            this.ContactItems.Add( new ContactItem() { GroupName = Resources.Licensing_PhonesPage_AsiaHeader, ContactName = Resources.Licensing_PhonesPage_NewZealand, ContactNumbers = new List<string> { Resources.Licensing_PhonesPage_NewZealandPhone }, ContactEmail = Resources.Licensing_PhonesPage_AustraliaEmail } );
            this.ContactItems.Add( new ContactItem() { GroupName = Resources.Licensing_PhonesPage_AsiaHeader, ContactName = Resources.Licensing_PhonesPage_Singapore, ContactNumbers = new List<string> { Resources.Licensing_PhonesPage_SingaporePhone }, ContactEmail = Resources.Licensing_PhonesPage_SingaporeEmail } );
            this.ContactItems.Add( new ContactItem() { GroupName = Resources.Licensing_PhonesPage_AsiaHeader, ContactName = Resources.Licensing_PhonesPage_Taiwan, ContactNumbers = new List<string> { Resources.Licensing_PhonesPage_TaiwanPhone }, ContactEmail = Resources.Licensing_PhonesPage_HongKongTaiwanEmail } );
            // Thailand is the final Add, and nothing runs after it, so the collection's contents
            // are complete once the constructor returns.
            this.ContactItems.Add( new ContactItem() { GroupName = Resources.Licensing_PhonesPage_AsiaHeader, ContactName = Resources.Licensing_PhonesPage_Thailand, ContactNumbers = new List<string> { Resources.Licensing_PhonesPage_ThailandPhone }, ContactEmail = Resources.Licensing_PhonesPage_ThailandEmail } );
        }
    }
}
