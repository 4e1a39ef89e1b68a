using System;
using System.Collections.Generic;
using System.Linq;
using PrintEngine.UDF.Databinding.SerializedData;

namespace PrintEngine.UDF.Databinding.SerializedData
{
    /// <summary>
    /// Contains helper methods for Counter classes.
    /// </summary>
    public static class CounterHelper
    {
        /// <summary>
        /// Increments the specified collection of serialized counters.
        /// </summary>
        /// <param name="counters">The counters.</param>
        /// <param name="numberOfSteps">The number by which to increment.</param>
        internal static void Increment(IEnumerable<SerializedCounter> counters, int numberOfSteps)
        {
            // The overflow carries from a lower-priority counter into the next one, like a carry
            // between digits. Counters must be passed in priority order.
            var overflow = numberOfSteps;
            foreach (var current in counters)
            {
                // An independent counter (Priority 0) always gets the full step count and never
                // takes a carry from earlier counters.
                if (current.IsIndependent) overflow = numberOfSteps;
                // Once no carry remains, the later counters are left unchanged.
                if (overflow == 0) break;
                Increment(current, ref overflow);
                // An independent counter never passes its own carry on. The next counter gets the
                // full step count again.
                if (current.IsIndependent) overflow = numberOfSteps;
            }
        }

        /// <summary>
        /// Increments the specified counter.
        /// </summary>
        /// <param name="counter">The counter.</param>
        /// <param name="overflow">The remainder.</param>
        internal static void Increment(SerializedCounter counter, ref int overflow)
        {
            // Without bounds the counter never wraps, so it takes the whole step and leaves no
            // carry.
            if (!counter.HasBounds)
            {
                counter.CurrentValue = StringMath.Increment(counter.CurrentValue, counter.GetSignedStep() * overflow, counter.GetBaseSequence());
                overflow = 0;
            }
            else counter.CurrentValue = StringMath.Increment(counter.CurrentValue, counter.GetSignedStep() * overflow, counter.GetMinimum(), counter.GetMaximum(), counter.GetBaseSequence(), ref overflow);
            // Left-pads with '0' to keep leading zeroes. For example, start value "007" reaching
            // "8" becomes "008".
            if (counter.CurrentValue.Length < counter.GetMinimumLength()) counter.CurrentValue = new string('0', counter.GetMinimumLength() - counter.CurrentValue.Length) + counter.CurrentValue;
        }

        public static List<KeyValuePair<int, string>> GetCounterCurrentValues(UdfDataScheme udfDataScheme)
        {
            var returnData = new List<KeyValuePair<int, string>>();
            var dataAdapter = udfDataScheme.DataAdapter as SerializedCounterDataAdapter;
            if (dataAdapter != null)
            {
                returnData = dataAdapter
                    .Counters
                    .Select(counter => new KeyValuePair<int, string>(dataAdapter.Counters.IndexOf(counter), counter.CurrentValue))
                    .ToList();
            }
            return returnData;
        }


        /// <summary>
        /// Restores the counter current values.
        /// </summary>
        /// <param name="udfDataScheme">The UDF data scheme.</param>
        /// <param name="currentValues">The current values.</param>
        /// <param name="isResetTable">If true the udfDataScheme's counter data table will be reset thus discarding
        /// any counter values it may have.</param>
        public static void RestoreCounterCurrentValues(UdfDataScheme udfDataScheme, List<KeyValuePair<int, string>> currentValues, bool isResetTable)
        {
            var dataAdapter = udfDataScheme.DataAdapter as SerializedCounterDataAdapter;
            if (dataAdapter != null)
            {
                if (isResetTable)
                {
                    // Resetting first sets every counter back to its start value, so the saved
                    // values below override that reset.
                    dataAdapter.ResetCounter();
                    dataAdapter.GetDataTable(dataAdapter.CounterTable.TableInfo, udfDataScheme);
                }
                foreach (var kvp in currentValues)
                {
                    // The keys must be valid indexes into the current Counters collection, or
                    // ElementAt throws.
                    var counter = dataAdapter.Counters.ElementAt(kvp.Key);
                    counter.CurrentValue = kvp.Value;
                }
            }
        }


        public static void RestoreCounterCurrentValues(UdfDataScheme udfDataScheme, List<KeyValuePair<int, string>> currentValues)
        {
            RestoreCounterCurrentValues(udfDataScheme, currentValues, true);
        }
    }
}
