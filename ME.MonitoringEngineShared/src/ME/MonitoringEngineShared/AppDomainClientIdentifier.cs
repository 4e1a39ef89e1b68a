/*
 * Identifies a client session by a Guid paired with a decimal number, and gives it value equality
 * and JSON conversion. The ==, != and Equals members all go through the shared
 * AppDomainClientIdentifierComparer.Instance, which compares both fields. The hash code is the
 * hash of the "guid:number" string and is computed once, then reused. Serialize and Create turn an
 * instance into JSON bytes and back, using helpers from the SerializedJsonObjectBase base class.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace ME.MonitoringEngineShared
{
    /// <summary>
    /// Equality rule shared by the operators and Equals. Two nulls are equal; a null and a non-null
    /// are not.
    /// </summary>
    public class AppDomainClientIdentifierComparer : IEqualityComparer<AppDomainClientIdentifier>
    {
        public static readonly AppDomainClientIdentifierComparer Instance = new AppDomainClientIdentifierComparer();

        #region IEqualityComparer<AppDomainClientIdentifier> Members

        public bool Equals(AppDomainClientIdentifier x, AppDomainClientIdentifier y)
        {
            // The casts to object are required here. Without them, == would call the overloaded
            // operator, which calls back into this method and recurses without end.
            bool bothXandYareNull = (object)x == null && (object)y == null;
            if (bothXandYareNull)
            {
                return true;
            }

            bool eitherXorYisNull = (object)x == null || (object)y == null;
            if (eitherXorYisNull)
            {
                return false;
            }

#pragma warning disable CA1062 // Validate arguments of public methods
            // Both parts must match. The same Guid with session numbers 1 and 2 gives two
            // different identifiers.
            return (x.SessionGuid == y.SessionGuid && x.SessionNumber == y.SessionNumber);
        }

        public int GetHashCode(AppDomainClientIdentifier x)
        {
            // A null identifier hashes to 0, so it can be used as a key in a dictionary that takes
            // this comparer.
            if ((object)x == null)
            {
                return 0;
            }

            return x.HashCode;
        }

        #endregion
    }

    [DataContract]
    public class AppDomainClientIdentifier : SerializedJsonObjectBase<AppDomainClientIdentifier>
    {
        public AppDomainClientIdentifier(Guid sessionGuid, decimal sessionNumber)
        {
            SessionGuid = sessionGuid;
            SessionNumber = sessionNumber;
        }

        public static AppDomainClientIdentifier Create(byte[] appDomainClientIdentifierAsJson)
        {
            return DeserializeFromJson(appDomainClientIdentifierAsJson);
        }

        public static bool operator ==(AppDomainClientIdentifier x, AppDomainClientIdentifier y)
        {
            return AppDomainClientIdentifierComparer.Instance.Equals(x, y);
        }

        public static bool operator !=(AppDomainClientIdentifier x, AppDomainClientIdentifier y)
        {
            return !(x == y);
        }

        [DataMember]
        public Guid SessionGuid { get; private set; }

        [DataMember]
        public decimal SessionNumber { get; private set; }

        public int HashCode
        {
            get
            {
                // The hash is computed on the first read and cached from then on. For Guid g and
                // number 5, it is the hash of the string "g:5".
                if (_hashCode == null)
                {
                    _hashCode = ToString().GetHashCode();
                }
                return _hashCode.Value;
            }
        }

        private int? _hashCode;

        public override bool Equals(object x)
        {
            AppDomainClientIdentifier asAppSessionIdentifier = x as AppDomainClientIdentifier;
            // The "as" cast gives null for a null argument or one of another type. Since this
            // instance is not null, the comparison then returns false.
            return this == asAppSessionIdentifier;
        }

        public override string ToString()
        {
            return SessionGuid.ToString() + ':' + SessionNumber.ToString();
        }

        public override int GetHashCode()
        {
            return HashCode;
        }

        public Byte[] Serialize()
        {
            return SerializeToJson(this);
        }
    }
}
