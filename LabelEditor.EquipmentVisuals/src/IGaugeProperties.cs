using System;
using PrintEngine.LabelProperties;

namespace LabelEditor.EquipmentVisuals
{
    /// <summary>
    /// A snapshot of gauge settings that a property holder edits and writes to entities.
    /// </summary>
    public interface IGaugeProperties : IEntityProperties, ICloneable
    {
    }
}
