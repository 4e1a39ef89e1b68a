/*
 * Enumerates SQL dialects SqlServer, Oracle and Other, implicitly numbered 0 to 2.
 */
namespace PrintEngine.UDF.Version1
{
    public enum FieldSQLQueryNotation
    {
        SqlServer,
        Oracle,
        Other
    }

}
