// Written for the build: creates a print processor from its id through the type names that
// Constants.PrintProcessors maps the ids to.
using System;
using PrintEngine.Common.Framework;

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
    }
}
