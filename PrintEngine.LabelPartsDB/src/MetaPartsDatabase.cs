/*
 * Holds the printer-type, label-family, tape-color and ribbon-color collections read from a parts
 * database, and looks up printer types by name or by id. LoadMetaDB has a PartsDatabase read
 * metadata XML from a uri, then wraps it. The wrapper keeps the collection references the database
 * returns rather than copying their items. Both lookups scan PrinterTypes in order and return the
 * first match, or null when none matches.
 */
using System;
using System.Collections.ObjectModel;
using System.Xml.Serialization;
using System.Windows;
using PrintEngine.Common.PartsDb;

namespace PrintEngine.LabelPartsDB
{
    public class MetaPartsDatabase
    {
        public ObservableCollection<TapeColor> TapeColors
        {
            get
            {
                return m_tapeColors;
            }
        }

        public ObservableCollection<RibbonColor> RibbonColors
        {
            get
            {
                return m_ribbonColors;
            }
        }

        public ObservableCollection<PrinterTypeInfo> PrinterTypes
        {
            get
            {
                return m_printerTypes; 
            } 
        } 

        public ObservableCollection<LabelFamilyInfo> Families 
        {
            get 
            { 
                return m_families; 
            } 
        } 

        /// <summary>
        /// These start empty so an instance from the parameterless constructor has non-null, empty
        /// collections; the PartsDatabase constructor replaces all four.
        /// </summary>
        ObservableCollection<PrinterTypeInfo> m_printerTypes = new ObservableCollection<PrinterTypeInfo>();
        ObservableCollection<LabelFamilyInfo> m_families = new ObservableCollection<LabelFamilyInfo>();
        ObservableCollection<TapeColor> m_tapeColors = new ObservableCollection<TapeColor>();
        ObservableCollection<RibbonColor> m_ribbonColors = new ObservableCollection<RibbonColor>();

        public MetaPartsDatabase()
        {        
        }


        /// <summary>
        /// partsDB must not be null, since its properties are read with no check.
        /// </summary>
        public MetaPartsDatabase(PartsDatabase partsDB)
        {
            m_printerTypes = partsDB.PrinterTypes;
            m_families = partsDB.Families;
            m_tapeColors = partsDB.TapeColors;
            m_ribbonColors = partsDB.RibbonColors;
        }

        public static MetaPartsDatabase LoadMetaDB(String uri)
        {
            PartsDatabase pd = new PartsDatabase();
            pd.LoadMetaXml(uri);
            return new MetaPartsDatabase(pd);
        }

      

        /// <summary>
        /// Null, empty or whitespace names return null before the helper is called. Other names are
        /// converted to their parts-database key, and that key is matched against each Name
        /// ignoring case, so "abc" and "ABC" select the same entry.
        /// </summary>
        public PrinterTypeInfo GetPrinterTypeInfoByName(string printerName)
        {
            PrinterTypeInfo retval = null;
            string key = printerName;
            if (String.IsNullOrWhiteSpace(printerName))
                return null;

            key = PartsDbHelpers.GetThePartsDatabaseKeyForThisName(printerName);
            
            foreach (PrinterTypeInfo p in PrinterTypes)
            {
                if (String.Compare(p.Name, key, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    retval = p;
                    break;
                }
            }

            return retval;
        }

        /// <summary>
        /// Matches on exact Guid equality; if two entries share an id, the earlier one wins.
        /// </summary>
        public PrinterTypeInfo GetPrinterTypeInfoById(Guid id)
        {
            PrinterTypeInfo retval = null;
            foreach(PrinterTypeInfo pti in PrinterTypes)
            {
                if(pti.Id == id)
                {
                    retval = pti;
                    break;                    
                }
            }

            return retval;
        }

    }

}
