/*
 * Builds a fixed, grouped list of customer-service contacts by country or region, for a view bound
 * to the inherited ContactItems collection. The constructor does all the work. It replaces
 * ContactItems with a new ObservableCollection, then appends one ContactItem per country or
 * region, each filled from localized string resources. Every value is read from
 * Properties.Resources once, at construction, and stored as a plain string, so an instance keeps
 * the texts of the culture in force when it was created. Entries are added in three runs
 * (Americas, Europe, Asia), and their order in the collection is exactly the order of the Add
 * calls.
 */
using System.Collections.ObjectModel;
using TORVOVO.Presentation;

namespace TORVOVO.Licensing.Presentation
{
    /// <summary>
    /// Declares no members of its own. It only seeds the ContactItems collection exposed by
    /// ContactsListViewModelBase, so any display or selection logic lives in the base type and its
    /// view.
    /// </summary>
    public class CustomerServiceContacts : ContactsListViewModelBase
    {
        /// <summary>
        /// Takes no input, and only the resource culture changes its output. It yields thirty-one
        /// entries: five with the Americas header, seventeen with the Europe header and nine with
        /// the Asia header. To add a country, insert its ContactItem beside the others with the
        /// same GroupName, because nothing here sorts or regroups the items afterwards.
        /// </summary>
        public CustomerServiceContacts()
        {
            // Assigning a fresh collection before any Add drops whatever the base held before, and
            // all Adds below go to this new instance. The first entry, Brazil, sets no
            // ContactEmail, so that property keeps whatever default ContactItem gives it. A view
            // that shows emails must cope with that entry.
            ContactItems = new ObservableCollection<ContactItem>();

            // Latin America and North America
            ContactItems.Add(new ContactItem
            {
                GroupName = Properties.Resources.Licensing_PhonesPage_AmericasHeader,
                ContactName = Properties.Resources.Licensing_PhonesPage_Brazil,
                ContactNumbers = new System.Collections.Generic.List<string> { Properties.Resources.Licensing_PhonesPage_BrazilPhone }
            });

            // Within each group, entries follow alphabetical order of their English resource names
            // (Brazil, Canada, Latin America, Mexico, USA here). The order is fixed in code, so
            // translated names may not appear alphabetical.
            ContactItems.Add(new ContactItem
            {
                GroupName = Properties.Resources.Licensing_PhonesPage_AmericasHeader,
                ContactName = Properties.Resources.Licensing_PhonesPage_Canada,
                ContactNumbers = new System.Collections.Generic.List<string> { Properties.Resources.Licensing_PhonesPage_CanadaPhone },
                ContactEmail = Properties.Resources.Licensing_PhonesPage_CanadaEmail
            });

            // This is the only entry with two phone numbers. ContactNumbers holds
            // LatinAmericaPhone1 and then LatinAmericaPhone2, so anything listing the numbers
            // shows them in that sequence.
            ContactItems.Add(new ContactItem
            {
                GroupName = Properties.Resources.Licensing_PhonesPage_AmericasHeader,
                ContactName = Properties.Resources.Licensing_PhonesPage_LatinAmerica,
                ContactNumbers = new System.Collections.Generic.List<string>
                {
                    Properties.Resources.Licensing_PhonesPage_LatinAmericaPhone1,
                    Properties.Resources.Licensing_PhonesPage_LatinAmericaPhone2
                },
                ContactEmail = Properties.Resources.Licensing_PhonesPage_LatinAmericaMexicoEmail
            });

            // Mexico shares LatinAmericaMexicoEmail with the Latin America entry above, so
            // changing that one resource changes the address shown for both.
            ContactItems.Add(new ContactItem
            {
                GroupName = Properties.Resources.Licensing_PhonesPage_AmericasHeader,
                ContactName = Properties.Resources.Licensing_PhonesPage_Mexico,
                ContactNumbers = new System.Collections.Generic.List<string> { Properties.Resources.Licensing_PhonesPage_MexicoPhone },
                ContactEmail = Properties.Resources.Licensing_PhonesPage_LatinAmericaMexicoEmail
            });

            // This is the last Americas entry. The next Add starts the Europe run, and every
            // Europe entry uses EuropeHeader as its GroupName.
            ContactItems.Add(new ContactItem
            {
                GroupName = Properties.Resources.Licensing_PhonesPage_AmericasHeader,
                ContactName = Properties.Resources.Licensing_PhonesPage_USA,
                ContactNumbers = new System.Collections.Generic.List<string> { Properties.Resources.Licensing_PhonesPage_USAPhone },
                ContactEmail = Properties.Resources.Licensing_PhonesPage_USAEmail
            });

            // Europe

            ContactItems.Add(new ContactItem
            {
                GroupName = Properties.Resources.Licensing_PhonesPage_EuropeHeader,
                ContactName = Properties.Resources.Licensing_PhonesPage_Belgium,
                ContactNumbers = new System.Collections.Generic.List<string> { Properties.Resources.Licensing_PhonesPage_BelgiumPhone },
                ContactEmail = Properties.Resources.Licensing_PhonesPage_BelgiumEmail
            });

            // Each field is a direct resource lookup with no checks, so an empty resource string
            // becomes an empty name, number or email in the list.
            ContactItems.Add(new ContactItem
            {
                GroupName = Properties.Resources.Licensing_PhonesPage_EuropeHeader,
                ContactName = Properties.Resources.Licensing_PhonesPage_Denmark,
                ContactNumbers = new System.Collections.Generic.List<string> { Properties.Resources.Licensing_PhonesPage_DenmarkPhone },
                ContactEmail = Properties.Resources.Licensing_PhonesPage_DenmarkEmail
            });

            // The email comes from the resource key Licensing_PhonesPage_FracneEmail. These keys
            // are members of the generated Resources class, so renaming a key without updating it
            // here fails at compile time.
            ContactItems.Add(new ContactItem
            {
                GroupName = Properties.Resources.Licensing_PhonesPage_EuropeHeader,
                ContactName = Properties.Resources.Licensing_PhonesPage_France,
                ContactNumbers = new System.Collections.Generic.List<string> { Properties.Resources.Licensing_PhonesPage_FrancePhone },
                ContactEmail = Properties.Resources.Licensing_PhonesPage_FracneEmail
            });

            // Every ContactNumbers value is a new List<string> created per entry, so no two
            // entries share a phone list object, even where they share an email.
            ContactItems.Add(new ContactItem
            {
                GroupName = Properties.Resources.Licensing_PhonesPage_EuropeHeader,
                ContactName = Properties.Resources.Licensing_PhonesPage_Germany,
                ContactNumbers = new System.Collections.Generic.List<string> { Properties.Resources.Licensing_PhonesPage_GermanyPhone },
                ContactEmail = Properties.Resources.Licensing_PhonesPage_GermanyEmail
            });

            // Hungary is the first of four entries (Hungary, Romania, Russia, Slovakia) that take
            // CentralEuropeEmail. They show the same address but keep separate phone resources.
            ContactItems.Add(new ContactItem
            {
                GroupName = Properties.Resources.Licensing_PhonesPage_EuropeHeader,
                ContactName = Properties.Resources.Licensing_PhonesPage_Hungary,
                ContactNumbers = new System.Collections.Generic.List<string> { Properties.Resources.Licensing_PhonesPage_HungaryPhone },
                ContactEmail = Properties.Resources.Licensing_PhonesPage_CentralEuropeEmail
            });

            // Italy has its own phone and email resources, as do most countries that are not part
            // of a shared-email pair or set.
            ContactItems.Add(new ContactItem
            {
                GroupName = Properties.Resources.Licensing_PhonesPage_EuropeHeader,
                ContactName = Properties.Resources.Licensing_PhonesPage_Italy,
                ContactNumbers = new System.Collections.Generic.List<string> { Properties.Resources.Licensing_PhonesPage_ItalyPhone },
                ContactEmail = Properties.Resources.Licensing_PhonesPage_ItalyEmail
            });

            // Middle East is listed under Europe only because it is given EuropeHeader. An entry's
            // group depends solely on its GroupName value, not on its resource key names.
            ContactItems.Add(new ContactItem
            {
                GroupName = Properties.Resources.Licensing_PhonesPage_EuropeHeader,
                ContactName = Properties.Resources.Licensing_PhonesPage_MiddleEast,
                ContactNumbers = new System.Collections.Generic.List<string> { Properties.Resources.Licensing_PhonesPage_MiddleEastPhone },
                ContactEmail = Properties.Resources.Licensing_PhonesPage_MiddleEastEuropeEmail
            });

            // Order within Europe is again alphabetical by English name. That is why Middle East
            // falls between Italy and Norway, and South Africa between Slovakia and Spain.
            ContactItems.Add(new ContactItem
            {
                GroupName = Properties.Resources.Licensing_PhonesPage_EuropeHeader,
                ContactName = Properties.Resources.Licensing_PhonesPage_Norway,
                ContactNumbers = new System.Collections.Generic.List<string> { Properties.Resources.Licensing_PhonesPage_NorwayPhone },
                ContactEmail = Properties.Resources.Licensing_PhonesPage_NorwayEmail
            });

            // Portugal uses PortugalSpainEmail, the same resource as the Spain entry further down,
            // so the two always show one address.
            ContactItems.Add(new ContactItem
            {
                GroupName = Properties.Resources.Licensing_PhonesPage_EuropeHeader,
                ContactName = Properties.Resources.Licensing_PhonesPage_Portugal,
                ContactNumbers = new System.Collections.Generic.List<string> { Properties.Resources.Licensing_PhonesPage_PortugalPhone },
                ContactEmail = Properties.Resources.Licensing_PhonesPage_PortugalSpainEmail
            });

            // Romania is the second of the four CentralEuropeEmail entries.
            ContactItems.Add(new ContactItem
            {
                GroupName = Properties.Resources.Licensing_PhonesPage_EuropeHeader,
                ContactName = Properties.Resources.Licensing_PhonesPage_Romania,
                ContactNumbers = new System.Collections.Generic.List<string> { Properties.Resources.Licensing_PhonesPage_RomaniaPhone },
                ContactEmail = Properties.Resources.Licensing_PhonesPage_CentralEuropeEmail
            });

            // Russia is the third CentralEuropeEmail entry. It is placed under EuropeHeader like
            // the rest of this run.
            ContactItems.Add(new ContactItem
            {
                GroupName = Properties.Resources.Licensing_PhonesPage_EuropeHeader,
                ContactName = Properties.Resources.Licensing_PhonesPage_Russia,
                ContactNumbers = new System.Collections.Generic.List<string> { Properties.Resources.Licensing_PhonesPage_RussiaPhone },
                ContactEmail = Properties.Resources.Licensing_PhonesPage_CentralEuropeEmail
            });

            // Slovakia is the fourth and last entry that uses CentralEuropeEmail.
            ContactItems.Add(new ContactItem
            {
                GroupName = Properties.Resources.Licensing_PhonesPage_EuropeHeader,
                ContactName = Properties.Resources.Licensing_PhonesPage_Slovakia,
                ContactNumbers = new System.Collections.Generic.List<string> { Properties.Resources.Licensing_PhonesPage_SlovakiaPhone },
                ContactEmail = Properties.Resources.Licensing_PhonesPage_CentralEuropeEmail
            });

            // South Africa is grouped under EuropeHeader and has its own phone and email
            // resources.
            ContactItems.Add(new ContactItem
            {
                GroupName = Properties.Resources.Licensing_PhonesPage_EuropeHeader,
                ContactName = Properties.Resources.Licensing_PhonesPage_SouthAfrica,
                ContactNumbers = new System.Collections.Generic.List<string> { Properties.Resources.Licensing_PhonesPage_SouthAfricaPhone },
                ContactEmail = Properties.Resources.Licensing_PhonesPage_SouthAfricaEmail
            });

            // Spain is the second user of PortugalSpainEmail and is paired with the Portugal entry
            // above.
            ContactItems.Add(new ContactItem
            {
                GroupName = Properties.Resources.Licensing_PhonesPage_EuropeHeader,
                ContactName = Properties.Resources.Licensing_PhonesPage_Spain,
                ContactNumbers = new System.Collections.Generic.List<string> { Properties.Resources.Licensing_PhonesPage_SpainPhone },
                ContactEmail = Properties.Resources.Licensing_PhonesPage_PortugalSpainEmail
            });

            // Sweden has its own phone and email resources.
            ContactItems.Add(new ContactItem
            {
                GroupName = Properties.Resources.Licensing_PhonesPage_EuropeHeader,
                ContactName = Properties.Resources.Licensing_PhonesPage_Sweden,
                ContactNumbers = new System.Collections.Generic.List<string> { Properties.Resources.Licensing_PhonesPage_SwedenPhone },
                ContactEmail = Properties.Resources.Licensing_PhonesPage_SwedenEmail
            });

            // Turkey is also grouped under EuropeHeader, with its own phone and email resources.
            ContactItems.Add(new ContactItem
            {
                GroupName = Properties.Resources.Licensing_PhonesPage_EuropeHeader,
                ContactName = Properties.Resources.Licensing_PhonesPage_Turkey,
                ContactNumbers = new System.Collections.Generic.List<string> { Properties.Resources.Licensing_PhonesPage_TurkeyPhone },
                ContactEmail = Properties.Resources.Licensing_PhonesPage_TurkeyEmail
            });

            // The UK is the last Europe entry. The next Add starts the Asia run, whose entries all
            // use AsiaHeader.
            ContactItems.Add(new ContactItem
            {
                GroupName = Properties.Resources.Licensing_PhonesPage_EuropeHeader,
                ContactName = Properties.Resources.Licensing_PhonesPage_UK,
                ContactNumbers = new System.Collections.Generic.List<string> { Properties.Resources.Licensing_PhonesPage_UKPhone },
                ContactEmail = Properties.Resources.Licensing_PhonesPage_UKEmail
            });

            // Asia Pasific

            ContactItems.Add(new ContactItem
            {
                GroupName = Properties.Resources.Licensing_PhonesPage_AsiaHeader,
                ContactName = Properties.Resources.Licensing_PhonesPage_Australia,
                ContactNumbers = new System.Collections.Generic.List<string> { Properties.Resources.Licensing_PhonesPage_AustraliaPhone },
                ContactEmail = Properties.Resources.Licensing_PhonesPage_AustraliaEmail
            });

            // China comes after Australia, the first Asia entry. Australia's email resource is
            // reused by New Zealand below.
            ContactItems.Add(new ContactItem
            {
                GroupName = Properties.Resources.Licensing_PhonesPage_AsiaHeader,
                ContactName = Properties.Resources.Licensing_PhonesPage_China,
                ContactNumbers = new System.Collections.Generic.List<string> { Properties.Resources.Licensing_PhonesPage_ChinaPhone },
                ContactEmail = Properties.Resources.Licensing_PhonesPage_ChinaEmail
            });

            // Hong Kong uses HongKongTaiwanEmail, which it shares with the Taiwan entry further
            // down.
            ContactItems.Add(new ContactItem
            {
                GroupName = Properties.Resources.Licensing_PhonesPage_AsiaHeader,
                ContactName = Properties.Resources.Licensing_PhonesPage_HongKong,
                ContactNumbers = new System.Collections.Generic.List<string> { Properties.Resources.Licensing_PhonesPage_HongKongPhone },
                ContactEmail = Properties.Resources.Licensing_PhonesPage_HongKongTaiwanEmail
            });

            // Korea has its own phone and email resources.
            ContactItems.Add(new ContactItem
            {
                GroupName = Properties.Resources.Licensing_PhonesPage_AsiaHeader,
                ContactName = Properties.Resources.Licensing_PhonesPage_Korea,
                ContactNumbers = new System.Collections.Generic.List<string> { Properties.Resources.Licensing_PhonesPage_KoreaPhone },
                ContactEmail = Properties.Resources.Licensing_PhonesPage_KoreaEmail
            });

            // Malaysia has its own phone and email resources.
            ContactItems.Add(new ContactItem
            {
                GroupName = Properties.Resources.Licensing_PhonesPage_AsiaHeader,
                ContactName = Properties.Resources.Licensing_PhonesPage_Malaysia,
                ContactNumbers = new System.Collections.Generic.List<string> { Properties.Resources.Licensing_PhonesPage_MalaysiaPhone },
                ContactEmail = Properties.Resources.Licensing_PhonesPage_MalaysiaEmail
            });

            // New Zealand has its own phone resource but takes AustraliaEmail, so it shows the
            // same address as the Australia entry.
            ContactItems.Add(new ContactItem
            {
                GroupName = Properties.Resources.Licensing_PhonesPage_AsiaHeader,
                ContactName = Properties.Resources.Licensing_PhonesPage_NewZealand,
                ContactNumbers = new System.Collections.Generic.List<string> { Properties.Resources.Licensing_PhonesPage_NewZealandPhone },
                ContactEmail = Properties.Resources.Licensing_PhonesPage_AustraliaEmail
            });

            // Singapore has its own phone and email resources.
            ContactItems.Add(new ContactItem
            {
                GroupName = Properties.Resources.Licensing_PhonesPage_AsiaHeader,
                ContactName = Properties.Resources.Licensing_PhonesPage_Singapore,
                ContactNumbers = new System.Collections.Generic.List<string> { Properties.Resources.Licensing_PhonesPage_SingaporePhone },
                ContactEmail = Properties.Resources.Licensing_PhonesPage_SingaporeEmail
            });

            // Taiwan is the second user of HongKongTaiwanEmail and is paired with Hong Kong above.
            ContactItems.Add(new ContactItem
            {
                GroupName = Properties.Resources.Licensing_PhonesPage_AsiaHeader,
                ContactName = Properties.Resources.Licensing_PhonesPage_Taiwan,
                ContactNumbers = new System.Collections.Generic.List<string> { Properties.Resources.Licensing_PhonesPage_TaiwanPhone },
                ContactEmail = Properties.Resources.Licensing_PhonesPage_HongKongTaiwanEmail
            });

            // Thailand is the final Add, so it is the last item in ContactItems. An Asia entry
            // added after it keeps the alphabetical pattern only if it is inserted at its
            // alphabetical place instead of appended.
            ContactItems.Add(new ContactItem
            {
                GroupName = Properties.Resources.Licensing_PhonesPage_AsiaHeader,
                ContactName = Properties.Resources.Licensing_PhonesPage_Thailand,
                ContactNumbers = new System.Collections.Generic.List<string> { Properties.Resources.Licensing_PhonesPage_ThailandPhone },
                ContactEmail = Properties.Resources.Licensing_PhonesPage_ThailandEmail
            });
        }
    }
}
