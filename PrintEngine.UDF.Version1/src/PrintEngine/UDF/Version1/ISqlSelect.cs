/*
 * Builds a SQL select statement from a table name and column names; implementations are also
 * cloneable and serializable.
 */
using System;
using System.Collections.Generic;

namespace PrintEngine.UDF.Version1
{
    public interface ISqlSelect : ICloneable, IUdfSerializable
    {
        string GetSqlSelectStatement(string tableName, IEnumerable<string> columnNames);
    }
}
