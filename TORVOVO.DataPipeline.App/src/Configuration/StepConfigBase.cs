/*
 * Base for step settings; ICloneable.Clone forwards to each subclass's typed Clone.
 */
using System;

namespace TORVOVO.DataPipeline.App.Configuration
{
    public abstract class StepConfigBase : ICloneable
    {
        public abstract StepConfigBase Clone();

        object ICloneable.Clone()
        {
            return Clone();
        }
    }
}
