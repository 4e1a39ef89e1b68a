using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace TORVOVO.Core.Layouts
{
    /// <summary>
    /// Holds the translation models of all layouts. Layout IDs are unique within the list, and the
    /// last one loaded wins.
    /// </summary>
    public class TranslationsLibrary
    {
        public const string LAYOUTTRANSLATIONS = "LayoutTranslations";

        public bool IsExpired { get; private set; }

        public List<LayoutTranslationsModel> AllTranslations { get; set; }

        public TranslationsLibrary()
        {
            AllTranslations = new List<LayoutTranslationsModel>();
        }

        public void LoadLibrary( string filePath )
        {
            // When the file is missing, the current data is kept instead of being cleared.
            if ( !File.Exists( filePath ) ) return;

            var wholeDoc = XDocument.Load( filePath );
            ClearData();
            ParseXmlDoc( wholeDoc );
        }

        /// <summary>
        /// Marks the library expired and drops its data. The flag is never reset in this class.
        /// </summary>
        public void Expire()
        {
            IsExpired = true;
            ClearData();
        }

        /// <summary>
        /// Merges data from the supplied Stream into the existing TranslationsLibrary items in Memory
        /// </summary>
        /// <param name="stream">InMemory resource or a Stream into the Global TranslationsLibary.xml file</param>
        public void MergeInto( Stream stream )
        {
            // Unlike LoadLibrary, this keeps existing models. Incoming models replace any with the
            // same LayoutId.
            var wholeDoc = XDocument.Load( stream );
            ParseXmlDoc( wholeDoc );
        }

        private void ClearData()
        {
            AllTranslations = new List<LayoutTranslationsModel>();
        }

        private void ParseXmlDoc( XDocument xmlDoc )
        {
            if ( !ValidateLibraryContents( xmlDoc ) ) return;

            var theseTranslations = xmlDoc.Element( LAYOUTTRANSLATIONS ).Elements( LayoutTranslationsModel.TRANSLATIONS );
            foreach ( var trans in theseTranslations )
            {
                try
                {
                    // ParseFromXml's return value is ignored. A model whose LayoutId fails to
                    // parse keeps Guid.Empty and is still added, replacing any earlier Guid.Empty
                    // entry.
                    var model = new LayoutTranslationsModel( Guid.Empty );
                    model.ParseFromXml( trans );

                    // the LayoutId belonging to each LayoutTranslationsModel will be unique, so we use that to control our Linq statements later
                    AllTranslations.RemoveAll( t => t.LayoutId == model.LayoutId );
                    AllTranslations.Add( model );
                }
                catch
                {
                    continue;
                }
            }
        }

        // full file path, so the caller can determine whether this hits Local or Shared AppData
        // this one creates an XML Document from the AllTranslations collection, and saves that file to disk
        public void SaveToDisk( string filePath )
        {
            if ( string.IsNullOrEmpty( filePath ) ) throw new ArgumentNullException( "filePath" );

            var dataToSave = new XDocument();
            dataToSave.Declaration = new XDeclaration( "1.0", "UTF-8", null );

            var rootElement = new XElement( LAYOUTTRANSLATIONS );
            foreach ( var model in AllTranslations )
            {
                var translationsXml = model.ConvertToXml();
                rootElement.Add( translationsXml );
            }
            dataToSave.Add( rootElement );

            try
            {
                dataToSave.Save( filePath );
            }
            catch
            {
                throw;
            }
        }

        private bool ValidateLibraryContents( XDocument xmlDoc )
        {
            var rootEl = xmlDoc.Element( LAYOUTTRANSLATIONS );
            if ( rootEl == null ) return false;

            var translationsEl = rootEl.Elements( LayoutTranslationsModel.TRANSLATIONS );
            // Elements() never returns null, so only a missing root fails validation.
            if ( translationsEl == null ) return false;

            return true;        // even if it is empty, it is valid
        }
    }
}
