/*
 * Abstract base for inlet settings, requiring each subclass to report a StepType and return its
 * own clone.
 */
using System;
using System.Xml.Serialization;

namespace SolriVia.Config
{
    /// <summary>
    /// Lets XmlSerializer write and read a WatchFolderFileInletConfigDto where this base type is
    /// declared.
    /// </summary>
    [XmlInclude(typeof(WatchFolderFileInletConfigDto))]
    public abstract class InletConfigDtoBase : ICloneable
    {
        public abstract Type StepType { get; }

        public abstract InletConfigDtoBase Clone();

        object ICloneable.Clone()
        {
            return Clone();
        }
    }
}
