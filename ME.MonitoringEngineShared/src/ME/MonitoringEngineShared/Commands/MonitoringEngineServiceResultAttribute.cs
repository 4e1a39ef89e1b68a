/*
 * Marker attribute, allowed only on classes and carrying no data; the result classes here carry
 * it.
 */
using System;

namespace ME.MonitoringEngineShared.Commands;

[AttributeUsage(AttributeTargets.Class)]
public class MonitoringEngineServiceResultAttribute : Attribute
{
    public MonitoringEngineServiceResultAttribute()
    {
    }
}
