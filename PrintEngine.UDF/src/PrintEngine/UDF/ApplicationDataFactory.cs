/*
 * Builds the ApplicationData subclass for one DataId on behalf of the registry.
 */
using System;

namespace PrintEngine.UDF
{
    public abstract class ApplicationDataFactory
    {
        public abstract Guid DataId { get; }

        public abstract ApplicationData Create();
    }
}
