/*
 * Defines three immutable lookup keys: a component name, a group name, and a property key that
 * combines both with an identifier string. Each key overrides equality with ordinal string
 * comparison and caches a hash of its ToString text, which stays valid because every member is set
 * only in the constructor. PropertyKey also builds a compound group:identifier string and, by
 * match method, decides how loosely Matches accepts a component and compound key pair.
 */
namespace ME.MonitoringEngineShared;

public class ComponentKey
{
    private int? _hash;
        
    public ComponentKey(string component)
    {
        Component = component;
    }
        
    public string Component { get; private set; }

    /// <summary>
    /// Unlike Equals, this comparison ignores case: a key for "Printer" matches "printer" yet does
    /// not equal a key built from "printer".
    /// </summary>
    public bool Matches(string component)
    {
        return string.Compare(Component, component, true) == 0;
    }

    public override string ToString()
    {
        return Component;
    }

    public override int GetHashCode()
    {
        if (_hash == null)
        {
            // A null Component makes ToString return null, so hashing throws
            // NullReferenceException; keys that get hashed need non-null names.
            _hash = ToString().GetHashCode();
        }

        return _hash.Value;
    }

    public override bool Equals(object x)
    {
        if (x == null)
        {
            return false;

        }
        else if (!(x is ComponentKey))
        {
            return false;
        }

        // Ordinal, case-sensitive comparison; a subclass instance with the same Component also
        // counts as equal.
        return Component == (x as ComponentKey).Component;
    }
    public static bool operator ==(ComponentKey x, ComponentKey y)
    {
        // Casting to object avoids calling this operator again; two nulls are equal, and a null
        // and a non-null are not.
        if ((object)x == null)
        {
            return (object)y == null;
        }
        return x.Equals(y);
    }

    public static bool operator !=(ComponentKey x, ComponentKey y)
    {
        return !(x == y);
    }
}


public class GroupKey
{
    private int? _hash;

    public GroupKey(string group)
    {
        Group = group;
    }

    public string Group { get; private set; }

    public override string ToString()
    {
        return Group;
    }

    public override int GetHashCode()
    {
        if (_hash == null)
        {
            _hash = ToString().GetHashCode();
        }

        return _hash.Value;
    }

    public override bool Equals(object x)
    {
        if (x == null)
        {
            return false;

        }
        else if (!(x is GroupKey))
        {
            return false;
        }

        return Group == (x as GroupKey).Group;
    }

    public static bool operator ==(GroupKey x, GroupKey y)
    {
        if ((object)x == null)
        {
            return (object)y == null;
        }
        return x.Equals(y);
    }

    public static bool operator !=(GroupKey x, GroupKey y)
    {
        return !(x == y);
    }
}

public class PropertyKey
{
    private string _toString;
    private int? _hashCode;

    public PropertyKey(ComponentKey componentKey, GroupKey groupKey, string guid, MatchMethodType matchMethod = MatchMethodType.Standard)
    {
        ComponentKey = componentKey;
        GroupKey = groupKey;
        GUID = guid;


        MatchMethod = matchMethod;

        // CompoundKey must be set before InitializeMatchingKey runs, because its default branch
        // reads it; group "Status" and guid "abc" give "Status:abc".
        CompoundKey = GroupKey.Group + ":" + GUID;
        MatchingKey = InitializeMatchingKey(matchMethod);
    }

    /// <summary>
    /// With that example and component "Dev", Group gives ("Dev", "Status"), Identifier gives
    /// ("Dev", "abc"), and any other method gives ("Dev", "Status:abc").
    /// </summary>
    private (string, string) InitializeMatchingKey(MatchMethodType matchMethod)
    {
        if (matchMethod == MatchMethodType.Group)
        {
            return (ComponentKey.Component, GroupKey.Group);
        }
        else if (matchMethod == MatchMethodType.Identifier)
        {
            return (ComponentKey.Component, GUID);
        }
        else
        {
            return (ComponentKey.Component, CompoundKey);
        }
    }

    public GroupKey GroupKey { get; private set; }

    public ComponentKey ComponentKey { get; private set; }

    public string CompoundKey { get; private set; }

    public string GUID { get; private set; }

    public (string, string) MatchingKey { get; private set; }

    public MatchMethodType MatchMethod { get; private set; }
    
    /// <summary>
    /// Component ids compare case-sensitively for every method; Standard needs an exact compound
    /// key, while the other methods reject a null or blank one before testing.
    /// </summary>
    public bool Matches(string componentId, string compoundKey)
    {
        if (MatchMethod == MatchMethodType.Standard)
        {

            return ComponentKey.Component == componentId && CompoundKey == compoundKey;
        }

        if (string.IsNullOrWhiteSpace(compoundKey))
        {
            return false;
        }

        if (MatchMethod == MatchMethodType.Group)
        {

            // A prefix test: for group "Status", the compound key "Status:xyz" passes.
            return ComponentKey.Component == componentId && compoundKey.StartsWith(GroupKey.Group);
        }
        else
        {
            // Any other method looks for ":" plus the GUID anywhere in the key, so for guid "abc"
            // both "Status:abc" and "Other:abc" pass.
            return ComponentKey.Component == componentId && compoundKey.Contains(":" + GUID);
        }
    }

    public override bool Equals(object x)
    {
        if (x == null)
        {
            return false;
        }

        PropertyKey propertyKey = x as PropertyKey;
        if ((object)propertyKey == null)
        {
            return false;
        }

        // MatchMethod is ignored, so keys that differ only in match method are equal; this agrees
        // with GetHashCode, which hashes a ToString built from the same two parts.
        return ComponentKey == propertyKey.ComponentKey && CompoundKey == propertyKey.CompoundKey;
    }

    public override string ToString()
    {
        if (_toString == null)
        {
            _toString = ComponentKey.Component + ":" + CompoundKey;
        }

        return _toString;
    }

    public override int GetHashCode()
    {
        if (_hashCode == null)
        {
            _hashCode = ToString().GetHashCode();
        }

        return _hashCode.Value;
    }

    public static bool operator ==(PropertyKey x, PropertyKey y)
    {
        if ((object)x == null)
        {
            if ((object)y == null)
            {
                return true;
            }
            return false;
        }
        return x.Equals(y);
    }

    public static bool operator !=(PropertyKey x, PropertyKey y)
    {
        return !(x == y);
    }


}
