/*
 * Message box context whose SaveAsync reports success as a bool.
 */
using System.Threading.Tasks;

namespace TELRALOR.Common.Interfaces.UI;

public interface ISaver : IMessageContext
{
   Task<bool> SaveAsync();
}
