/*
 * Converts a store from the obsolete data-store namespace into a given design.
 */
using PrintEngine.UDF.Obsolete.DataStore;

namespace PrintEngine.UDF
{
    public interface IDataStoreLegacyConverter
    {
        void Convert(StoreBase store, Design design);
    }
}
