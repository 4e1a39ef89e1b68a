using TELRALOR.Common.Data;

namespace TELRALOR.Common.Objects.Calculator
{
    /// <summary>
    /// The costs worked out for one finished print job, stored as a print audit.
    /// </summary>
    public class Calculation : PrintAudit
    {
    }
}
