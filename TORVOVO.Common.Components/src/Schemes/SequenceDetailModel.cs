// Written for the build: one element of a sequence scheme, as the load-scheme window previews it.
using PrintEngine.UDF.Enumerations;

namespace TORVOVO.Common.Components.Schemes
{
    public class SequenceDetailModel
    {
        public BaseSequenceType DataType { get; set; }

        public string StartValue { get; set; }

        public int StepValue { get; set; }

        public string EndValue { get; set; }

        public string Priority { get; set; }
    }
}
