/*
 * Inlet settings for watching a folder: paths for incoming, succeeded and failed files, a file
 * filter, and text-delimited and Excel reader settings. Clone copies the object, then gives the
 * clone its own copies of both settings objects, keeping null as null.
 */
using System;

namespace SolriVia.Config
{
    public class WatchFolderFileInletConfigDto : InletConfigDtoBase
    {
        public override Type StepType => typeof(WatchFolderFileInletConfigDto);
        

        public string WatchFolderPath { get; set; }

        public string SuccessFolderPath { get; set; }

        public string ErrorFolderPath { get; set; }

        public string WatchFileFilter { get; set; }

        public TextDelimitedAdapterSettingsDto AdapterSettings { get; set; }

        public ExcelDataReaderAdapterDto ExcelAdapterSettings { get; set; }


        public override InletConfigDtoBase Clone()
        {
            var clone = (WatchFolderFileInletConfigDto)this.MemberwiseClone();
            clone.AdapterSettings = AdapterSettings?.Clone();
            clone.ExcelAdapterSettings = ExcelAdapterSettings?.Clone();
            return clone;
        }

    }
}
