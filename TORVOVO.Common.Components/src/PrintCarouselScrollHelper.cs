// Written for the build: what the print page does when a direct print job ends before it is sent
// (the J7300's low-memory stop): the print processor's wait for the job's completion is released
// (IsPrintJobComplete, which the processor consumes), and the end of the design's job is logged.
using log4net;
using PrintEngine.Printing;

namespace TORVOVO.Common.Components
{
    public static class CarouselScrollHelper
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(CarouselScrollHelper));

        public static void PrintJobCompleted(IPrintProcessor printProcessor, LabelDesignFile designFile)
        {
            if (printProcessor != null)
                printProcessor.IsPrintJobComplete = true;

            Log.InfoFormat("Print job of {0} ended.", designFile?.FilePath ?? "an unsaved design");
        }
    }
}
