/*
 * Marks a type initialized asynchronously through InitializeAsync after construction.
 */
using System.Threading.Tasks;

namespace TELRALOR.Common.Interfaces.UI
{
   public interface IInitializer
   {
      Task InitializeAsync();
   }
}
