/*
 * Holds one step of a date/time progression, a numeric amount and a unit, and applies it to a
 * DateTime; DateTimeDataAdapter applies its list of these after each generated row.
 */
using System;
using PrintEngine.Common;

namespace PrintEngine.UDF.Databinding.DateTimeData
{
    [Serializable]
    public class DateTimeIncrement : IUdfSerializable, ICloneable
    {
        private double _dateTimeStep;
        private DateTimeUnits _dateTimeUnit;
        readonly object _lockObj = new object();

        public double DateTimeStep
        {
            get 
            {
                lock (_lockObj)
                {
                    return _dateTimeStep;
                }
            }
            set 
            {
                lock (_lockObj)
                {
                    if (_dateTimeStep != value)
                    {
                        _dateTimeStep = value;
                    }
                }
            }
        }

        public DateTimeUnits DateTimeUnit
        {
            get
            {
                lock (_lockObj)
                {
                    return _dateTimeUnit;
                }
            }
            set
            {
                lock (_lockObj)
                {
                    if (_dateTimeUnit != value)
                    {
                        _dateTimeUnit = value;
                    }
                }
            }
        }

        /// <summary>
        /// Adds _dateTimeStep in units of _dateTimeUnit. Fractions carry through for seconds up to
        /// weeks, so a 1.5 week step adds 10.5 days, but months and years cast the step to int, so
        /// 1.7 becomes 1 and -1.7 becomes -1. A unit value not listed, which Deserialize can
        /// produce by casting any int, returns the input unchanged.
        /// </summary>
        public DateTime AddStepToDateTime(DateTime dateTimeToAddValue)
        {
            switch (_dateTimeUnit)
            {
                case DateTimeUnits.Seconds:
                    {
                        return dateTimeToAddValue.AddSeconds(_dateTimeStep);
                    }
                case DateTimeUnits.Minutes:
                    {
                        return dateTimeToAddValue.AddMinutes(_dateTimeStep);
                    }
                case DateTimeUnits.Hours:
                    {
                        return dateTimeToAddValue.AddHours(_dateTimeStep);
                    }
                case DateTimeUnits.Days:
                    {
                        return dateTimeToAddValue.AddDays(_dateTimeStep);
                    }
                case DateTimeUnits.Weeks:
                    {
                        return dateTimeToAddValue.AddDays(_dateTimeStep * 7);
                    }
                case DateTimeUnits.Months:
                    {
                        return dateTimeToAddValue.AddMonths((int)_dateTimeStep);
                    }
                case DateTimeUnits.Years:
                    {
                        return dateTimeToAddValue.AddYears((int)_dateTimeStep);
                    }
                default:
                    return dateTimeToAddValue;
            }
        }

        public object Clone()
        {
            DateTimeIncrement copy = new DateTimeIncrement();
            copy.DateTimeStep = _dateTimeStep;
            copy.DateTimeUnit = _dateTimeUnit;
            return copy;
        }

        /// <summary>
        /// Reads the step as a double, then the unit as an int, the order Serialize writes them.
        /// </summary>
        public void Deserialize(UdfBinaryReader reader, UdfSerializationContext context)
        {
            _dateTimeStep = reader.ReadDouble();
            _dateTimeUnit = (DateTimeUnits)reader.ReadInt32();
        }

        public void Serialize(UdfBinaryWriter writer, UdfSerializationContext context)
        {
            writer.Write(_dateTimeStep);
            writer.Write((int)_dateTimeUnit);
        }
    }
}
