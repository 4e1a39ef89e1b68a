using System.Threading.Tasks;
using TELRALOR.Common.Objects.Calculator;
using TELRALOR.Common.Objects.Events.Args;

namespace TELRALOR.Common.Interfaces.Services
{
    /// <summary>
    /// Works out and stores the cost of finished print jobs.
    /// </summary>
    public interface IPrintCalculatorService
    {
        Task<Calculation> CalculateAsync(PrintJobCompleteEventArgs args);
    }
}
