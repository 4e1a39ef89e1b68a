/*
 * Receives a URI that the implementer acts on asynchronously.
 */
using System;
using System.Threading.Tasks;

namespace TELRALOR.Common.Interfaces.UI
{
   public interface IUriReporter
   {
      Task ReportUri(Uri uri);
   }
}
