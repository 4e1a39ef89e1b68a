using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace PrintEngine.UDF.Databinding.SerializedData
{
    [Serializable()]
    public class SerializedCounters : Collection<SerializedCounter>, ICloneable, IUdfSerializable
    {
        #region ICloneable Members

        object ICloneable.Clone()
        {
            return Clone();
        }

        /// <summary>
        /// Creates a clone.
        /// </summary>
        public virtual SerializedCounters Clone()
        {
            var clone = new SerializedCounters();

            foreach (var c in this) clone.Add(c.Clone());

            return clone;
        }

        #endregion
        #region IUdfSerializable Members

        public virtual void Deserialize(UdfBinaryReader reader, UdfSerializationContext context)
        {
            Clear();
            var count = reader.ReadInt32();
            for (var i = 0; i < count; i++)
            {
                var item = new SerializedCounter();
                item.Deserialize(reader, context);
                Add(item);
            }
        }

        public virtual void Serialize(UdfBinaryWriter writer, UdfSerializationContext context)
        {
            writer.Write(Count);
            foreach (var item in this)
            {
                item.Serialize(writer,context);
            }
        }

        #endregion

		/// <summary>
		/// Resets the counter values of the individual counters to default.
		/// </summary>
		public void ResetCounterValues()
		{
			foreach (var currentCounter in this)
			{
				currentCounter.CurrentValue = currentCounter.StartValue;
			}
		}

		/// <summary>
		/// Gets all of the counters in this object, sorted by counter priority.
		/// </summary>
		public System.Collections.Generic.IEnumerable<SerializedCounter> GetCountersByPriority()
		{
			// The comparer never returns 0, so equal priorities do not throw a duplicate-key
			// error. Their relative order is not guaranteed, though.
			var counterList = new SortedList<SerializedCounter, SerializedCounter>(new SerializedCounterPriorityComparer());
			foreach (var counter in this)
			{
				counterList.Add(counter, counter);
			}
			return counterList.Values;
		}

		/// <summary>
		/// Gets all of the counters in this object, sorted by the index of the counter (increasing).
		/// </summary>
		public System.Collections.Generic.IEnumerable<SerializedCounter> GetCountersByOrder()
		{
			// Returns the live collection, so collection order is the display order of the
			// counters.
			return this;
		}
	}


	internal class SerializedCounterPriorityComparer : System.Collections.Generic.IComparer<SerializedCounter>
	{

		#region IComparer Members
		public int Compare(SerializedCounter x, SerializedCounter y)
		{
			// Subtraction can overflow for priorities near int.MinValue or int.MaxValue.
			int comparison = x.Priority - y.Priority;	//	compare the priorities, don't use CompareTo so as to avoid careless mistakes in future
			// Returning -1 on ties keeps SortedList.Add from treating two counters as the same
			// key.
			return (comparison) != 0 ? comparison : -1;	//	make sure two counters are never equal
		}
		#endregion

	}
}
