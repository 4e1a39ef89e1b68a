/*
 * Keeps the translation data for one layout: how many language groups the label has, which culture
 * each group starts in, which group each named entity belongs to, and each entity's text per
 * culture. CreateTranslatableNamedEntityList collects the translatable entities of a Design and
 * renames those with blank or clashing names, and InitializeCollectionsFromEntities seeds the
 * three dictionaries from such entities. The public mutators keep group numbers and starting
 * languages in step. ConvertToXml and ParseFromXml write and read the same shape, using the
 * element and attribute names held in the constants. All state lives in dictionaries exposed as
 * properties, which callers can also edit directly.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;

using PrintEngine.UDF;

namespace TORVOVO.Core.Layouts
{
    public class LayoutTranslationsModel
    {
        /// <summary>
        /// This culture's name is the starting language given to every new group, both in the
        /// constructor and in ChangeLanguageQuantity.
        /// </summary>
        private readonly CultureInfo _usEnglishCulture = CultureInfo.GetCultureInfo("en-US");

        // default name formats
        private const string TEXTARTPREFIX = "TEXT ART {0}";
        /// <summary>
        /// Each format is filled with a counter from 1 upward, and the first result not already
        /// among the existing names becomes the entity's new name, as in TEXT 1 or TEXT 2.
        /// </summary>
        private const string TEXTONARCPREFIX = "TEXT ON ARC {0}";
        private const string TEXTPREFIX = "TEXT {0}";

        // entities
        public const string TRANSLATIONS = "Translations";
        /// <summary>
        /// These names are shared by ConvertToXml and ParseFromXml; renaming one changes the stored
        /// format, and files written with the old name would no longer be read.
        /// </summary>
        public const string LOCALIZATIONS = "Localizations";
        public const string TRANSLATABLEOBJECTS = "TranslatableObjects";
        public const string TRANSLATABLEOBJECT = "TranslatableObject";
        public const string LOCALIZATION = "Localization";
        public const string LANGUAGE = "Language";
        public const string OBJECTNAME = "ObjectName";
        internal const string STARTINGLANGUAGES = "StartingLanguages";
        internal const string OBJECTLANGUAGES = "ObjectLanguages";
        internal const string STARTINGLANGUAGE = "StartingLanguage";
        internal const string GROUPNUMBER = "GroupNumber";
        internal const string OBJECTLANGUAGE = "ObjectLanguage";

        public Guid LayoutId { get; set; }
        /// <summary>
        /// Maps an entity name to its language group. AssignEntityToGroup keeps the number within
        /// 1..NumberOfLanguagesOnLabel, while ParseFromXml stores whatever the file holds.
        /// </summary>
        public Dictionary<string, int> TranslatableEntityLanguageGroups { get; }

        /// <summary>
        /// Starts at 1. ChangeLanguageQuantity limits it to 0 through 5, while ParseFromXml sets it
        /// from the file without a range check.
        /// </summary>
        public int NumberOfLanguagesOnLabel { get; private set; }
        /// <summary>
        /// Maps a group number to a culture name. ChangeLanguageQuantity keeps its keys equal to
        /// 1..NumberOfLanguagesOnLabel, provided they were equal before the call.
        /// </summary>
        public Dictionary<int, string> GroupNumberStartingLanguages { get; }

        /// <summary>
        /// Maps an entity name to an inner dictionary from culture name to that entity's text in
        /// that culture.
        /// </summary>
        public Dictionary<string, Dictionary<string, string>> TranslatableEntityEntries { get; }

        public LayoutTranslationsModel( Guid sourceLayoutId )
        {
            // A new model has one language group, starting in en-US, and no entities.
            NumberOfLanguagesOnLabel = 1;
            LayoutId = sourceLayoutId;
            TranslatableEntityLanguageGroups = new Dictionary<string, int>();
            GroupNumberStartingLanguages = new Dictionary<int, string>();
            GroupNumberStartingLanguages.Add( 1, _usEnglishCulture.Name );
            TranslatableEntityEntries = new Dictionary<string, Dictionary<string, string>>();
        }

        /// <summary>
        /// This method will generate the collections used to store Entity names and the associated language groups
        /// as well as initialize the Entity names with a value by creating a Dictionary with en-US as the Key and
        /// the value of the corresponding TranslatableEntity (TextEntity, etc) name or value. This helps in terms of
        /// not having to prompt the user with legacy labels.
        /// </summary>
        /// <param name="entities"> List of entities in the main layout</param>
        public void InitializeCollectionsFromEntities( IEnumerable<EntityBase> entities )
        {
            // maxLanguagesOccupied only grows, so ChangeLanguageQuantity is called only when an
            // entity needs a higher group than any seen so far, and it never lowers the count.
            var maxLanguagesOccupied = NumberOfLanguagesOnLabel;
            // A name such as "L3-Price" selects group 3; a name without an L1- to L5- prefix goes
            // to group 1.
            var groupPrefixRegEx = new Regex( "^L[1-5]-" );

            foreach ( var entity in entities )
            {
                // Any exception for one entity is swallowed by the empty catch below, and that
                // entity is skipped while the loop continues. Examples are a null name reaching
                // ContainsKey, or Add meeting a name that is already present only in
                // TranslatableEntityEntries.
                try
                {
                    var entityName = entity.Name;
                    // An entity whose name is already in both dictionaries keeps its stored group
                    // and values, so a repeated name later in the list is skipped.
                    if ( TranslatableEntityEntries.ContainsKey( entityName ) && TranslatableEntityLanguageGroups.ContainsKey( entityName ) ) continue;

                    var groupNumber = 1;
                    if ( groupPrefixRegEx.IsMatch( entityName ) )
                    {
                        // The regex guarantees entityName[1] is a digit from 1 to 5, so the range
                        // check passes for every matched name.
                        var actualNumber = (int) char.GetNumericValue( entityName[ 1 ] );
                        if ( actualNumber > 0 && actualNumber <= 5 ) groupNumber = actualNumber;
                    }

                    // The quantity must be raised first because AssignEntityToGroup rejects a
                    // group above NumberOfLanguagesOnLabel. Example: with one language and the
                    // name "L3-Title", groups 2 and 3 are added with en-US, and then the entity is
                    // assigned to group 3.
                    if ( groupNumber > maxLanguagesOccupied )
                    {
                        maxLanguagesOccupied = groupNumber;

                        // changing language quantity this way maintains consistency with
                        // entity language membership
                        ChangeLanguageQuantity( maxLanguagesOccupied );
                    }

                    AssignEntityToGroup( entityName, groupNumber );

                    // The initial text is stored under the group's current starting language, so
                    // if group 2 has been changed to fr-FR, an entity in group 2 gets its text
                    // under fr-FR.
                    var languageID = GroupNumberStartingLanguages[ groupNumber ];
                    var localizations = new Dictionary<string, string> { { languageID, GetValueForTranslatableEntity( entity ) } };
                    TranslatableEntityEntries.Add( entityName, localizations );
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Moves an entity's text from the old group's starting language to the new group's,
        /// overwriting any text already under the new language. It returns false only for a blank
        /// name or an unknown entity. If either group has no starting language, nothing changes and
        /// true is still returned. The group assignment itself is left to AssignEntityToGroup.
        /// </summary>
        public bool SyncEntityLanguagesWithGroupNumber( string entityName, int oldGroupNumber, int newGroupNumber )
        {
            if ( string.IsNullOrWhiteSpace( entityName ) ) return false;     // dictionaries can contain null keys, this is not desired
            if ( !TranslatableEntityEntries.ContainsKey( entityName ) ) return false;

            var oldLanguageID = string.Empty;
            var newLanguageID = string.Empty;
            // Example: with group 1 = en-US and group 2 = de-DE, entries {en-US: "Price"} moved
            // from 1 to 2 become {de-DE: "Price"}. If both groups use the same culture, the value
            // is removed and re-added, so nothing changes.
            if ( GroupNumberStartingLanguages.TryGetValue( oldGroupNumber, out oldLanguageID ) && GroupNumberStartingLanguages.TryGetValue( newGroupNumber, out newLanguageID ) )
            {
                // remove old entity value and add a new one for the new culture ID
                var existingDictionary = TranslatableEntityEntries[ entityName ];
                var actualValue = string.Empty;
                // When no value exists under the old language, nothing is moved.
                if ( existingDictionary.TryGetValue( oldLanguageID, out actualValue ) ) existingDictionary.Remove( oldLanguageID );
                else return true;
                if ( !existingDictionary.ContainsKey( newLanguageID ) ) existingDictionary.Add( newLanguageID, actualValue );
                else existingDictionary[ newLanguageID ] = actualValue;
            }

            return true;
        }

        /// <summary>
        /// Sets or replaces the entity's group. Blank names and groups outside
        /// 1..NumberOfLanguagesOnLabel are refused with false, so callers must raise the language
        /// quantity before assigning a higher group. No localized text is moved here.
        /// </summary>
        public bool AssignEntityToGroup( string entityName, int groupNumber )
        {
            if ( groupNumber < 1 || groupNumber > NumberOfLanguagesOnLabel ) return false;
            if ( string.IsNullOrWhiteSpace( entityName ) ) return false;

            if ( TranslatableEntityLanguageGroups.ContainsKey( entityName ) )
            {
                // if they were previously assigned to one group, we will break that and reassign
                TranslatableEntityLanguageGroups[ entityName ] = groupNumber;
            }
            else
            {
                TranslatableEntityLanguageGroups.Add( entityName, groupNumber );
            }

            return true;
        }

        public bool ChangeLanguageQuantity( int newValue )
        {
            // Accepts 0 through 5. Growing gives en-US only to groups that have no starting
            // language yet. Shrinking from 3 to 1 removes groups 3 and then 2. Entities assigned
            // to removed groups keep their group numbers and texts.
            if ( newValue < 0 || newValue > 5 ) { return false; }

            if ( newValue > NumberOfLanguagesOnLabel )
            {
                // we are adding to the number of languages, so we need to populate the language dictionaries as needed
                for ( var i = NumberOfLanguagesOnLabel + 1; i <= newValue; i++ )
                {
                    // A group that already has a starting language keeps it.
                    if ( !GroupNumberStartingLanguages.ContainsKey( i ) ) GroupNumberStartingLanguages.Add( i, _usEnglishCulture.Name );
                }
            }
            else if ( newValue < NumberOfLanguagesOnLabel )
            {
                // we are removing languages, because we don't allow gaps in between group numbers, need to start from
                // the highest localization group number and work our way down to the parameter value
                for ( var i = NumberOfLanguagesOnLabel; i > newValue; i-- )
                {
                    GroupNumberStartingLanguages.Remove( i );
                }
            } // else the quantity is the same no need to do anything

            NumberOfLanguagesOnLabel = newValue;
            return true;
        }

        public IEnumerable<string> GetEntityNamesBelongingToGroup( int groupNumber )
        {
            // Out-of-range groups give an empty list. Otherwise the result is a deferred query
            // over the live dictionary: it reflects later changes, and changing the dictionary
            // while the result is being enumerated throws.
            if ( groupNumber < 0 || groupNumber > NumberOfLanguagesOnLabel ) return new List<string>();        // return an empty collection

            return TranslatableEntityLanguageGroups
                .Where( e => e.Value == groupNumber )
                .Select( i => i.Key );
        }

        /// <summary>
        /// Returns a dictionary of name:localizedValue pairs for each language in the model
        /// </summary>
        /// <param name="entityName"></param>
        /// <returns></returns>
        public Dictionary<string, string> GetValuesForEntity( string entityName )
        {
            // Returns the stored inner dictionary itself rather than a copy, so edits to it change
            // the model. Unknown names give null, and a null name makes ContainsKey throw.
            if ( TranslatableEntityEntries.ContainsKey( entityName ) ) { return TranslatableEntityEntries[ entityName ]; }

            return null;
        }

        public bool SetEntityValueForLanguage( string entityName, string localizedValue, string languageID )
        {
            // Adds or overwrites the text for any culture, even one that is no group's starting
            // language. It returns false only when the entity is not in TranslatableEntityEntries.
            if ( !TranslatableEntityEntries.ContainsKey( entityName ) ) return false;

            var localizations = TranslatableEntityEntries[ entityName ];
            if ( localizations.ContainsKey( languageID ) ) { localizations[ languageID ] = localizedValue; }
            else { localizations.Add( languageID, localizedValue ); }

            return true;
        }

        public int GetGroupNumberForEntity( string entityName )
        {
            var groupNumber = 1;
            // TryGetValue sets groupNumber to 0 when the name is not found, so an unassigned name
            // returns 0.
            TranslatableEntityLanguageGroups.TryGetValue( entityName, out groupNumber );
            return groupNumber;
        }

        // this method returns a newly instantiated list of the Entities that produce a name in the final layout
        // This includes the top level layout entities (text, barcode, poly poly line, font change, sfpr, sfmdr, etc), their attributes (such as human readable text), and nested labels in overlapping cases
        public IEnumerable<EntityBase> CreateTranslatableNamedEntityList( Design design, out bool hasRenamedEntities )
        {
            // Only label number 0 of each region is read. Group entities are flattened first. Text
            // entities that are not data bound and are not a barcode's human-readable text are
            // collected, followed by text-on-arc and text-art polylines. Entities with missing or
            // clashing names are renamed in place, and hasRenamedEntities reports that.
            hasRenamedEntities = false;
            var retVal = new List<EntityBase>();
            if ( design == null ) return retVal;

            foreach ( var region in design.Regions )
            {
                var baseLabel = region.LabelContents.FirstOrDefault( lc => lc.LabelNumber == 0 );
                if ( baseLabel == null ) continue;

                // nameList is a deferred query over this list, so each Contains check made during
                // renaming also sees names assigned just before it.
                var entities = DegroupEntities( baseLabel.LabelEntities.GetNonContainerEntities() );
                var nameList = entities.Select( e => e.Name ).Distinct();
                var richTextEntities = entities.OfType<RichTextEntity>().Where( e => e.IsDataBound == false ).ToList();

                // since we cannot ensure that name and value value are derivable from EntityBase (consider MirrorEntity),
                // we will create custom handling for each entity type seen below
                var barcodes = entities.OfType<BarcodeEntity>().ToList();
                if ( barcodes.Any() )
                {
                    // we have to bypass barcodes' attached Human Readable entities because they do not have an opportunity
                    // to have a unique name and a value Dictionary
                    var hrTextEntityIds = barcodes.SelectMany( b => b.HumanReadableEntities );
                    // The exclusion compares each barcode's HumanReadableEntities against the rich
                    // text entity's ID.
                    richTextEntities = richTextEntities.Where( e => !hrTextEntityIds.Contains( e.ID ) ).ToList();
                }

                // we need to give a name to any rich text entities with duplicate names
                if ( richTextEntities.Count() != richTextEntities.Select( e => e.Name ).Distinct().Count() || richTextEntities.Any( e => string.IsNullOrWhiteSpace( e.Name ) ) )
                {
                    // The |= keeps the flag true once any region has renamed something.
                    hasRenamedEntities |= SetNamesForRichTextEntities( richTextEntities, nameList );
                    nameList = entities.Select( e => e.Name ).Distinct();
                }

                retVal.AddRange( richTextEntities );

                var curvedEntities = entities.OfType<PolyPolyLineEntity>();
                // Among polylines, only text-on-arc and text-art shapes are returned; other
                // PolyPolyLineEntity shapes are left out.
                var textArtOrCurvedTexts = curvedEntities.Where( e => IsTextOnArc( e ) || IsTextArt( e ) ).ToList();
                if ( textArtOrCurvedTexts.Any() )
                {
                    // Only blank polyline names are replaced; duplicate names among polylines are
                    // kept.
                    hasRenamedEntities |= SetNamesForPolyPolyLineEntities( textArtOrCurvedTexts, nameList );
                    retVal.AddRange( textArtOrCurvedTexts );
                }
            }

            return retVal;
        }

        public XElement ConvertToXml()
        {
            // Writes a Translations element with LayoutId and NumberOfLanguagesOnLabel attributes
            // and three lists. StartingLanguage carries GroupNumber and Language, ObjectLanguage
            // carries ObjectName and GroupNumber, and each TranslatableObject holds Localization
            // elements with Language and Value. Elements follow each dictionary's enumeration
            // order.
            var root = new XElement( TRANSLATIONS );
            root.Add( new XAttribute( "LayoutId", LayoutId ) );
            root.Add( new XAttribute( "NumberOfLanguagesOnLabel", NumberOfLanguagesOnLabel.ToString() ) );

            // node for starting languages
            var startingLanguagesElement = new XElement( STARTINGLANGUAGES );
            foreach ( var entry in GroupNumberStartingLanguages )
            {
                var localEl = new XElement( STARTINGLANGUAGE );
                localEl.Add( new XAttribute( GROUPNUMBER, entry.Key ) );
                localEl.Add( new XAttribute( LANGUAGE, entry.Value ) );
                startingLanguagesElement.Add( localEl );
            }
            root.Add( startingLanguagesElement );

            // node for object languages
            var objectLanguagesElement = new XElement( OBJECTLANGUAGES );
            foreach ( var entry in TranslatableEntityLanguageGroups )
            {
                var localEl = new XElement( OBJECTLANGUAGE );
                localEl.Add( new XAttribute( OBJECTNAME, entry.Key ) );
                localEl.Add( new XAttribute( GROUPNUMBER, entry.Value ) );
                objectLanguagesElement.Add( localEl );
            }
            root.Add( objectLanguagesElement );

            // node for translatable objects
            var entries = new XElement( TRANSLATABLEOBJECTS );
            foreach ( var entry in TranslatableEntityEntries )
            {
                var transEl = new XElement( TRANSLATABLEOBJECT );
                transEl.Add( new XAttribute( OBJECTNAME, entry.Key ) );
                var localizationsEl = new XElement( LOCALIZATIONS );
                foreach ( var localization in entry.Value )
                {
                    var locEl = new XElement( LOCALIZATION );
                    locEl.Add( new XAttribute( LANGUAGE, localization.Key ) );
                    locEl.Add( new XAttribute( "Value", localization.Value ) );
                    localizationsEl.Add( locEl );
                }
                transEl.Add( localizationsEl );
                entries.Add( transEl );
            }
            root.Add( entries );

            return root;
        }

        public bool ParseFromXml( XElement translationsElement )
        {
            // Replaces the model's contents with those of a Translations element shaped as
            // ConvertToXml writes it. A null element or an unparsable LayoutId returns false and
            // changes nothing. Every attribute read, each Localizations element and the three list
            // elements must be present, or the call throws, possibly after the dictionaries were
            // cleared.
            if ( translationsElement == null ) return false;

            var layoutId = Guid.Empty;
            // Guid.TryParse accepts the text Guid.ToString produces, so a LayoutId written by
            // ConvertToXml reads back.
            if ( Guid.TryParse( translationsElement.Attribute( "LayoutId" ).Value, out layoutId ) )
            {
                LayoutId = layoutId;
            }
            else
            {
                return false;
            }

            // NumberOfLanguagesOnLabel property
            NumberOfLanguagesOnLabel = int.Parse( translationsElement.Attribute( "NumberOfLanguagesOnLabel" ).Value );

            // populate starting languages
            var startingLanguagesElements = translationsElement.Element( STARTINGLANGUAGES )?.Elements( STARTINGLANGUAGE );

            // Without this clearing, the constructor's group 1 = en-US would stay and, because the
            // first key wins below, would hide the file's language for group 1.
            GroupNumberStartingLanguages.Clear();
            TranslatableEntityLanguageGroups.Clear();
            TranslatableEntityEntries.Clear();
            foreach ( var sle in startingLanguagesElements )
            {
                var groupNumber = int.Parse( sle.Attribute( GROUPNUMBER ).Value );
                var languageId = sle.Attribute( LANGUAGE ).Value;

                // When a key repeats, the first element wins and later ones are ignored; the
                // object and localization loops below follow the same rule.
                if ( !GroupNumberStartingLanguages.ContainsKey( groupNumber ) )
                {
                    GroupNumberStartingLanguages.Add( groupNumber, languageId );
                }
            }

            // populate the language group of each object
            var objectLanguagesElements = translationsElement.Element( OBJECTLANGUAGES )?.Elements( OBJECTLANGUAGE );

            foreach ( var ole in objectLanguagesElements )
            {
                var objectName = ole.Attribute( OBJECTNAME ).Value;
                var groupNumber = int.Parse( ole.Attribute( GROUPNUMBER ).Value );

                if ( !TranslatableEntityLanguageGroups.ContainsKey( objectName ) )
                {
                    TranslatableEntityLanguageGroups.Add( objectName, groupNumber );
                }
            }

            var translatableObjectElements = translationsElement.Element( TRANSLATABLEOBJECTS )?.Elements( TRANSLATABLEOBJECT );

            foreach ( var toe in translatableObjectElements )
            {
                var objectName = toe.Attribute( OBJECTNAME ).Value;
                var package = new Dictionary<string, string>();

                // An empty Localizations element yields an entity with no texts.
                var localeElements = toe.Element( LOCALIZATIONS ).Elements( LOCALIZATION );
                foreach ( var lEl in localeElements )
                {
                    var culture = lEl.Attribute( LANGUAGE ).Value;
                    var value = lEl.Attribute( "Value" ).Value;
                    if ( !package.ContainsKey( culture ) )
                    {
                        package.Add( culture, value );
                    }
                }

                if ( !TranslatableEntityEntries.ContainsKey( objectName ) ) TranslatableEntityEntries.Add( objectName, package );
            }

            return true;
        }

        #region private methods

        /// <summary>
        /// Renames each entity whose name is blank, or shared with another entity in the list when
        /// case is ignored, using the first free TEXT n. The duplicate count is taken again for
        /// each entity, so renaming one of a pair leaves the other unique. Example: names "Title",
        /// "title" and "": the first becomes TEXT 1, the second is then unique and stays, and the
        /// blank one becomes TEXT 2, provided existingNames is the deferred query
        /// CreateTranslatableNamedEntityList passes.
        /// </summary>
        private bool SetNamesForRichTextEntities( IEnumerable<RichTextEntity> entities, IEnumerable<string> existingNames )
        {
            if ( entities == null || entities.Count() == 0 ) return false;

            var curMaxTextEntity = 1;
            var edited = false;
            foreach ( var entity in entities )
            {
                var isUnique = entities.Count( e => string.Equals( e.Name, entity.Name, StringComparison.InvariantCultureIgnoreCase ) ) == 1
                               && !string.IsNullOrWhiteSpace( entity.Name );

                if ( isUnique ) continue;

                var newName = string.Empty;
                while ( !isUnique )
                {
                    newName = string.Format( TEXTPREFIX, curMaxTextEntity );
                    // curMaxTextEntity is never reset, so later entities continue from the last
                    // number tried.
                    if ( existingNames.Contains( newName ) ) curMaxTextEntity++;
                    else isUnique = true;
                }

                entity.Name = newName;
                edited = true;
            }

            return edited;
        }

        private bool SetNamesForPolyPolyLineEntities( IEnumerable<EntityBase> entities, IEnumerable<string> existingNames )
        {
            // Names only blank-named shapes, counting TEXT ART n and TEXT ON ARC n separately,
            // each from 1 and skipping names found in existingNames. A blank entity that is
            // neither shape keeps its blank name. Returns true if any name was set.
            if ( entities == null || entities.Count() == 0 ) return false;

            var curMaxTextOnCurveEntity = 1;
            var curMaxTextArtEntity = 1;
            var edited = false;
            foreach ( var entity in entities )
            {
                if ( !string.IsNullOrWhiteSpace( entity.Name ) ) continue;

                if ( IsTextArt( entity ) )
                {
                    var isUnique = false;
                    var newName = string.Empty;
                    while ( !isUnique )
                    {
                        newName = string.Format( TEXTARTPREFIX, curMaxTextArtEntity );
                        if ( existingNames.Contains( newName ) ) curMaxTextArtEntity++;
                        else isUnique = true;
                    }
                    entity.Name = newName;
                    edited = true;
                }
                else if ( IsTextOnArc( entity ) )
                {
                    var isUnique = false;
                    var newName = string.Empty;
                    while ( !isUnique )
                    {
                        newName = string.Format( TEXTONARCPREFIX, curMaxTextOnCurveEntity );
                        if ( existingNames.Contains( newName ) ) curMaxTextOnCurveEntity++;
                        else isUnique = true;
                    }
                    entity.Name = newName;
                    edited = true;
                }
            }

            return edited;
        }

        private bool IsTextArt( EntityBase entity )
        {
            // Compares the entity's shape type ID with a fixed GUID text, ignoring case; a null
            // entity gives false.
            return entity?.ShapeTypeId.ToString().Equals( "B12C7FD5-363B-4FFB-88FC-DA3EBA36F919", StringComparison.InvariantCultureIgnoreCase ) ?? false;
        }

        private bool IsTextOnArc( EntityBase entity )
        {
            // Upper-casing the ID before an ordinal comparison also makes this match regardless of
            // case; a null entity gives false.
            return entity?.ShapeTypeId.ToString().ToUpper().Equals( "220D10C6-7113-4949-AE8E-EEB6ABA03A37" ) ?? false;
        }

        private string GetValueForTranslatableEntity( EntityBase entity )
        {
            // Rich text entities yield their Value.Text, and text-on-arc or text-art polylines
            // yield the string property under their text key. Anything else, including a polyline
            // without that key, yields an empty string.
            var richTextEntity = entity as RichTextEntity;
            if ( richTextEntity != null )   // RichTextEntity
            {
                return richTextEntity.Value.Text;
            }

            if ( IsTextOnArc( entity ) )
            {
                var polyPolyLine = entity as PolyPolyLineEntity;
                if ( polyPolyLine != null && polyPolyLine.ContainsStringPropertyKey( "TextOnCurveTextKey" ) ) { return polyPolyLine.GetStringProperty( "TextOnCurveTextKey" ); }
            }
            else if ( IsTextArt( entity ) )         // Textart
            {
                var polyPolyLine = entity as PolyPolyLineEntity;
                if ( polyPolyLine != null && polyPolyLine.ContainsStringPropertyKey( "TextArtTextKey" ) ) { return polyPolyLine.GetStringProperty( "TextArtTextKey" ); }
            }
            return string.Empty;
        }

        // strips out any GroupEntities included in the entities colleciton
        private IEnumerable<EntityBase> DegroupEntities( IEnumerable<EntityBase> entities )
        {
            // The recursion flattens nested groups depth first and keeps the order of entities
            // within each group; the group entities themselves are not returned.
            var retVal = new List<EntityBase>();
            foreach ( var entity in entities )
            {
                var groupEntity = entity as GroupEntity;
                if ( groupEntity != null ) { retVal.AddRange( DegroupEntities( groupEntity.EntityList ) ); }
                else { retVal.Add( entity ); }
            }

            return retVal;
        }
        #endregion
    }
}
