// SQL Server stand-in (stubs/SqlServer): the contract between the TDS front end (TdsServer*.cs) and the
// storage engine (SqlEngine*.cs), which runs the project's T-SQL on SQLite through Mono.Data.Sqlite.
// Not SQL Server: only what the project's own SQL and its schema script use.
using System;
using System.Collections.Generic;

namespace SqlServerStandIn
{
    /// <summary>The column types the stand-in sends; the front end maps each to its TDS type.</summary>
    public enum SqlColumnType { Int, BigInt, Bit, DateTime, NVarChar, Float, Decimal, UniqueIdentifier, SmallInt, TinyInt, VarBinary }

    public class SqlColumn
    {
        public string Name;
        public SqlColumnType Type;
        /// <summary>Declared length in characters for NVarChar (-1 = max), bytes for VarBinary.</summary>
        public int Length;
    }

    /// <summary>A parameter of an RPC call (or of sp_executesql), name with '@', value as .NET object (DBNull for NULL).</summary>
    public class SqlParameterValue
    {
        public string Name;
        public SqlColumnType Type;
        public object Value;
        public bool IsOutput;
    }

    /// <summary>One item of a batch's answer: a row set (Columns not null) or a plain "n rows affected".</summary>
    public class SqlResult
    {
        public List<SqlColumn> Columns;
        public List<object[]> Rows = new List<object[]>();
        /// <summary>-1 when no count is to be sent.</summary>
        public int RowsAffected = -1;
    }

    /// <summary>What a procedure call answers: its result sets, return status and output parameter values.</summary>
    public class SqlProcedureResult
    {
        public List<SqlResult> Results = new List<SqlResult>();
        public int ReturnStatus;
        public List<SqlParameterValue> OutputParameters = new List<SqlParameterValue>();
    }

    /// <summary>An error the front end sends as an ERROR token with SQL Server's number, class and state.</summary>
    public class SqlError : Exception
    {
        public int Number;
        public byte Class;
        public byte State = 1;

        public SqlError(int number, byte severity, string message) : base(message)
        {
            Number = number;
            Class = severity;
        }
    }
}
