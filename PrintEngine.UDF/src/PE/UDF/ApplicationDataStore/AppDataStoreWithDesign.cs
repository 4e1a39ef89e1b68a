using PrintEngine.UDF;
using System;

namespace PE.UDF.ApplicationDataStore
{
    /// <summary>
    /// Base für ApplicationData, die das Design benötigen (z. B. Graphik-Picklist
    /// und RFID-Daten pro LabelContent).
    /// </summary>
    public class AppDataStoreWithDesign : ApplicationData
    {
        /// <summary>
        /// Static, so every store instance reads and writes against the same design; it must be set
        /// before a save or load, or the picklist and RFID data are skipped.
        /// </summary>
        public static Design Design { get; set; }

        public AppDataStoreWithDesign(Guid id) : base(id)
        {
        }
    }
}
