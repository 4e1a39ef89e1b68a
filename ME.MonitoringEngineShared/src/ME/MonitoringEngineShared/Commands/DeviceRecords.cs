/*
 * Defines device records whose identity is the pair Component and GUID. DeviceRecordIdComparer
 * compares that pair, and DeviceRecord's ==, !=, Equals and GetHashCode all route through it, so
 * ID, Value, Status and Version never affect equality. DeviceRecordExtensions checks a record's
 * Status against three fixed strings and takes an identifier from its GUID. CollectedDeviceRecords
 * pairs a ConnectionIdentifier with an array of records.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace ME.MonitoringEngineShared.Commands
{
  /// <summary>
  /// Device Record Identifier Comparer is used by the collection to compare
  /// the collected Device Records.
  /// </summary>
  public class DeviceRecordIdComparer : IEqualityComparer<DeviceRecord>
  {
    public static readonly DeviceRecordIdComparer Instance = new DeviceRecordIdComparer();

    public bool Equals(DeviceRecord x, DeviceRecord y)
    {
      // Casting to object makes == a reference check; DeviceRecord's own == calls back into this
      // method and would recurse without end.
      bool xNull = (object)x == null;
      bool yNull = (object)y == null;

      if (xNull && yNull) return true;
      if (xNull || yNull) return false;

      // String == is ordinal and case-sensitive, and two null Components (or two null GUIDs) count
      // as equal.
      return x.Component == y.Component && x.GUID == y.GUID;
    }

    public int GetHashCode(DeviceRecord x)
    {
      if ((object)x == null) return 0;
      // This stays consistent with Equals because equal pairs build the same string; unequal pairs
      // may collide, e.g. Component "a:b" with GUID "c" and Component "a" with GUID "b:c" both
      // hash the string "a:b:c".
      return x.HashCode;
    }
  }

  public static class DeviceRecordExtensions
  {
    public const string Successful = "Successful";
    public const string PropertyNotFound = "Property Not Found";
    public const string PropertyNoLongerAvailable = "Property No Longer Available";

    public static bool IsSuccess(this DeviceRecord deviceRecord)
    {
      // Extension methods can be called on a null reference, so each check returns false instead
      // of throwing.
      if ((object)deviceRecord == null) return false;
      return deviceRecord.Status == DeviceRecordExtensions.Successful;
    }

    public static bool IsNoLongerAvailable(this DeviceRecord deviceRecord)
    {
      if ((object)deviceRecord == null) return false;
      return deviceRecord.Status == DeviceRecordExtensions.PropertyNoLongerAvailable;
    }

    public static bool IsNotFound(this DeviceRecord deviceRecord)
    {
      if ((object)deviceRecord == null) return false;
      return deviceRecord.Status == DeviceRecordExtensions.PropertyNotFound;
    }

    public static string Identifier(this DeviceRecord deviceRecord)
    {
      if ((object)deviceRecord == null) return null;
      if (string.IsNullOrWhiteSpace(deviceRecord.GUID)) return null;
      string[] guidParts = deviceRecord.GUID.Split(':');
      // Only a GUID containing a colon yields a part: "abc:1:2" gives "abc", ":x" gives an empty
      // string, and "abc" gives null.
      if (guidParts.Length > 1)
      {
        return guidParts[0];
      }
      else
      {
        return null;
      }
    }
  } // end of class

  [DataContract]
  public class DeviceRecord
  {
    /// <summary>
    /// Filled on the first read of HashCode; it is not a DataMember, so each process computes its
    /// own, since string hash codes need not match across processes.
    /// </summary>
    private int? _hashCode = null;

    public DeviceRecord(string component, string guid, string id, string value, string status)
    {
      this.Version = 1;
      this.Component = component;
      this.GUID = guid;
      this.ID = id;
      this.Value = value;
      this.Status = status;
    }

    [DataMember]
    public string Component { get; private set; }

    [DataMember]
    public string GUID { get; private set; }

    [DataMember]
    public string ID { get; private set; }

    [DataMember]
    public string Value { get; private set; }

    [DataMember]
    public int Version { get; private set; }

    [DataMember]
    public string Status { get; private set; }

    public int HashCode
    {
      get
      {
        if (this._hashCode.HasValue != true)
        {
          this._hashCode = (this.Component + ":" + this.GUID).GetHashCode();
        }

        return this._hashCode.Value;
      }
    }

    public override int GetHashCode()
    {
      return this.HashCode;
    }

    public override bool Equals(object x)
    {
      // A non-DeviceRecord argument becomes null, and comparing this non-null record with null
      // returns false.
      DeviceRecord y = x as DeviceRecord;
      return this == y;
    }

    public override string ToString()
    {
      // Includes Value, which equality ignores, so two equal records can print differently.
      return this.Component + ":" + this.GUID + ":" + this.Value;
    }

    public static bool operator ==(DeviceRecord x, DeviceRecord y)
    {
      return DeviceRecordIdComparer.Instance.Equals(x, y);
    }

    public static bool operator !=(DeviceRecord x, DeviceRecord y)
    {
      return !(x == y);
    }
  }

  /// <summary>
  /// The Collected Device Records provides us with the array of the collected
  /// device records.
  /// </summary>
  [DataContract]
  public class CollectedDeviceRecords
  {
    public CollectedDeviceRecords(ConnectionIdentifier connectionRequestId, DeviceRecord[] deviceRecords)
    {
      this.Version = 1;
      this.ConnectionRequestId = connectionRequestId;
      this.DeviceRecords = deviceRecords;
    }

    /// <summary>
    /// Obtain the Request Identifier which was used to query the collected device
    /// records.
    /// </summary>
    [DataMember]
    public ConnectionIdentifier ConnectionRequestId { get; private set; }

    /// <summary>
    /// Contains the collection of Device Records that were collected and can be
    /// used to interact with the respond to device state.
    /// </summary>
    [DataMember]
    public DeviceRecord[] DeviceRecords { get; private set; }

    /// <summary>
    /// Version of the connection state
    /// </summary>
    [DataMember]
    public int Version { get; private set; }
  }
}
