using System.Collections.Generic;
using PrintEngine.UDF.Databinding;
using PrintEngine.UDF.Databinding.SerializedData;

namespace SolriVia
{
	/// <summary>
	/// Puts saved counter values back into a counter scheme (CounterInTemplateXML).
	/// </summary>
	internal static class UdfDataSchemeCounterExtensions
	{
		/// <summary>
		/// With raiseCounterUpdateEvent the scheme's counter table is rebuilt before the values are
		/// set, so that what is bound to it is brought up to date; keys are the counters' indexes.
		/// </summary>
		internal static void RestoreCounterCurrentValues(this UdfDataScheme udfDataScheme, List<KeyValuePair<int, string>> currentValues, bool raiseCounterUpdateEvent)
		{
			CounterHelper.RestoreCounterCurrentValues(udfDataScheme, currentValues, raiseCounterUpdateEvent);
		}
	}
}
