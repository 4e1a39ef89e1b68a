// Written for the build: creates a print processor from its id through the type names that
// Constants.PrintProcessors maps the ids to, or for a region and printer through the selector of the
// printer's print method.
using System;
using PrintEngine.Common.Framework;
using PrintEngine.Common.Framework.DiscoveryAndCommunication;
using PrintEngine.PrinterServices;
using PrintEngine.UDF;

namespace PrintEngine.Printing
{
    public static class PrintProcessorFactory
    {
        public static IPrintProcessor CreateProcessor(Guid processorTypeId)
        {
            string typeName;
            if (!Constants.PrintProcessors.TryGetValue(processorTypeId, out typeName))
                throw new ArgumentException("Unknown print processor " + processorTypeId, nameof(processorTypeId));
            Type type = Type.GetType(typeName, true);
            return (IPrintProcessor)Activator.CreateInstance(type);
        }

        /// <summary>
        /// The processor that the printer's print method picks for the region; null when the
        /// printer has no print-method interaction or selector.
        /// </summary>
        public static IPrintProcessor CreateProcessor(Region printRegion, IPrinter printer)
        {
            IPrintMethodInteraction interaction = printer?.IPrintMethodInteraction;
            IPrintProcessorSelector selector = interaction?.GetPrintProcessorSelector();
            if (selector == null)
                return null;
            return CreateProcessor(selector.GetPrintProcessorID(printRegion, printer));
        }
    }
}
