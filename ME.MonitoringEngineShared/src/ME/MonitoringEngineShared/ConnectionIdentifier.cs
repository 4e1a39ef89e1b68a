/*
 * Gives connection identifiers value equality on their GUID and number; ConnectionBehavior plays
 * no part in it. The comparer, the == and != operators and Equals(object) all use the same
 * comparer logic. Hash codes come from the "guid:number" text of ToString and are cached on first
 * use. Identifiers are converted to and from JSON through the shared serializer base.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace ME.MonitoringEngineShared
{
    public class ConnectionIdentifierComparer : IEqualityComparer<ConnectionIdentifier>
    {
        public static ConnectionIdentifierComparer Instance
        {
            get
            {
                return _instance;
            }
        }

        public bool Equals(ConnectionIdentifier x, ConnectionIdentifier y)
        {
            // Casting to object avoids calling the overloaded ==, which itself calls this method
            // and would recurse.
            var xIsNull = (object)x == null;
            var yIsNull = (object)y == null;
            if (xIsNull || yIsNull)
            {
                // Two nulls are equal; null and a non-null instance are not.
                return xIsNull && yIsNull;
            }

            return x.ConnectionGuid == y.ConnectionGuid && x.ConnectionNumber == y.ConnectionNumber;
        }

        public int GetHashCode(ConnectionIdentifier x)
        {
            // A null identifier hashes to 0.
            if (x == null)
            {
                return 0;
            }

            return x.HashCode;
        }

        /// <summary>
        /// Created once when the type is initialised; Instance returns this one object.
        /// </summary>
        public static readonly ConnectionIdentifierComparer _instance = new ConnectionIdentifierComparer();
    }

    [DataContract]
    public class ConnectionIdentifier : SerializedJsonObjectBase<ConnectionIdentifier>
    {
        public static ConnectionIdentifier Create(byte[] connectionIdentifierAsJsonBytes)
        {
            return SerializedJsonObjectBase<ConnectionIdentifier>.DeserializeFromJson(connectionIdentifierAsJsonBytes);
        }

        public static bool operator ==(ConnectionIdentifier x, ConnectionIdentifier y)
        {
            return ConnectionIdentifierComparer.Instance.Equals(x, y);
        }

        public static bool operator !=(ConnectionIdentifier x, ConnectionIdentifier y)
        {
            return !(ConnectionIdentifierComparer.Instance.Equals(x, y));
        }

        public ConnectionIdentifier(Guid connectionGuid, decimal connectionNumber, ConnectionBehavior connectionBehavior)
        {
            ConnectionGuid = connectionGuid;
            ConnectionNumber = connectionNumber;
            ConnectionBehavior = connectionBehavior;
        }

        [DataMember]
        public Guid ConnectionGuid { get; private set; }

        [DataMember]
        public decimal ConnectionNumber { get; private set; }

        [DataMember]
        public ConnectionBehavior ConnectionBehavior { get; private set; }

        /// <summary>
        /// Not a data member, so it starts empty on deserialised instances as well and is computed
        /// on first request.
        /// </summary>
        int? _hashCode;
        public int HashCode
        {
            get
            {
                if (!_hashCode.HasValue)
                {
                    // Hashes the ToString text, for example "<guid>:5" for connection number 5.
                    _hashCode = ToString().GetHashCode();
                }
                return _hashCode.Value;
            }
        }

        public byte[] Serialize()
        {
            return SerializedJsonObjectBase<ConnectionIdentifier>.SerializeToJson(this);
        }

        public override bool Equals(object x)
        {
            var other = x as ConnectionIdentifier;
            // A non-ConnectionIdentifier argument becomes null through the as cast, which this
            // non-null instance never equals.
            return this == other;
        }

        public override string ToString()
        {
            return string.Format("{0}:{1}", ConnectionGuid, ConnectionNumber);
        }

        public override int GetHashCode()
        {
            return HashCode;
        }
    }
}
