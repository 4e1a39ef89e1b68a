/*
 * Describes a date-time data item with an expression, a fixed value, and flags that choose a
 * custom format or a custom value.
 */
using System;
using PrintEngine.UDF.Databinding.DateTimeData;

namespace PrintEngine.UDF.Version1
{
    public interface IDateTimeDataItem : IDataItem
    {
        DateTimeExpression Expression { get; set; }
        DateTime DateTimeValue { get; set; }
        bool UseCustomFormat { get; set; }
        bool UseCustomDateTimeValue { get; set; }
    }
}
