// SQL Server stand-in (stubs/SqlServer), engine part: stands in for a SQL Server connection's session. It runs
// the project's T-SQL on the database's SQLite file: batches statement by statement (IF/ELSE, BEGIN/END, DECLARE,
// SET, EXEC (@sql), CREATE/DROP PROCEDURE, CREATE DATABASE, USE, CREATE TABLE with IDENTITY, BULK INSERT; every
// other statement translated to SQLite), stored procedures kept as their text in the database file and run with
// their parameters bound, sp_executesql, and transactions as SQLite transactions. Result columns carry the types
// the tables declare. Only the constructs Database/*.sql and the code's inline SQL use.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
    /// <summary>
    /// Runs a session's T-SQL against SQLite. The front-end calls go through Guard, which turns a
    /// SqliteException into a SqlError. A batch, or a stored procedure's saved text on each call,
    /// is tokenized into a Code. Run then walks it statement by statement: StatementEnd finds where
    /// each statement ends, and Execute either handles the statement itself or translates it and
    /// binds the Scope's variables as SQLite parameters. The session keeps its connection, SET
    /// NOCOUNT, last identity and open transaction across calls, while each batch, EXEC (...) and
    /// procedure call gets a fresh Scope.
    /// </summary>
    public class SqlSession : IDisposable
    {
        /// <summary>A text and its tokens; a procedure's body or a batch.</summary>
        private class Code
        {
            public readonly string Text;
            public readonly List<Token> T;
            public Code(string text) { Text = text; T = SqlText.Tokenize(text); }
        }

        private class Variable
        {
            public SqlColumn Type;
            public object Value = DBNull.Value;
        }

        /// <summary>The variables of a batch or a procedure call, and its SET NOCOUNT.</summary>
        private class Scope
        {
            public readonly Dictionary<string, Variable> Variables = new Dictionary<string, Variable>(StringComparer.OrdinalIgnoreCase);
            public bool NoCount;
            public Scope(bool noCount) { NoCount = noCount; }

            public void Declare(string name, SqlColumn type, object value)
            {
                if (Variables.ContainsKey(name))
                    throw new SqlError(134, 15, "The variable name '" + name + "' has already been declared. Variable names must be unique within a query batch or stored procedure.");
                Variables[name] = new Variable { Type = type, Value = SqlText.ConvertTo(type, value) };
            }

            public Variable Get(string name)
            {
                Variable variable;
                if (!Variables.TryGetValue(name, out variable))
                    throw new SqlError(137, 15, "Must declare the scalar variable \"" + name + "\".");
                return variable;
            }
        }

        private static readonly HashSet<string> StatementWords = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "SELECT", "INSERT", "UPDATE", "DELETE", "BEGIN", "END", "ELSE", "SET", "DECLARE", "DROP", "CREATE",
            "EXEC", "EXECUTE", "IF", "BULK", "USE"
        };

        private readonly SqlEngine engine;
        private SqliteConnection connection;
        private bool noCount;
        private object scopeIdentity = DBNull.Value;

        internal SqlSession(SqlEngine engine, string database, SqliteConnection connection)
        {
            this.engine = engine;
            this.connection = connection;
            Database = database;
        }

        public string Database { get; private set; }

        public bool InTransaction { get; private set; }

        #region Calls of the front end
        public List<SqlResult> ExecuteBatch(string sql)
        {
            List<SqlResult> results = new List<SqlResult>();
            Scope scope = new Scope(noCount);
            Guard(() => Run(new Code(sql), 0, -1, scope, results, true));
            return results;
        }

        public SqlProcedureResult ExecuteProcedure(string name, List<SqlParameterValue> parameters)
        {
            SqlProcedureResult result = new SqlProcedureResult();
            string procedure = SqlText.ObjectName(name);
            Guard(() =>
            {
                if (string.Equals(procedure, "sp_executesql", StringComparison.OrdinalIgnoreCase))
                    ExecuteSql(parameters, result.Results);
                else
                    CallProcedure(procedure, parameters, result.Results);
            });
            return result;
        }

        public void BeginTransaction()
        {
            // A second BeginTransaction while one is open changes nothing, and a single Commit or
            // Rollback then ends it. In SQL Server, a nested BEGIN TRANSACTION raises @@TRANCOUNT
            // and each COMMIT lowers it by one.
            if (!InTransaction)
                Guard(() => NonQuery("BEGIN IMMEDIATE"));
            InTransaction = true;
        }

        public void Commit()
        {
            // Commit and Rollback with no open transaction do nothing here, whereas SQL Server's
            // COMMIT TRANSACTION and ROLLBACK TRANSACTION raise errors 3902 and 3903.
            if (InTransaction)
                Guard(() => NonQuery("COMMIT"));
            InTransaction = false;
        }

        public void Rollback()
        {
            if (InTransaction)
                Guard(() => NonQuery("ROLLBACK"));
            InTransaction = false;
        }

        public void Dispose()
        {
            if (connection == null)
                return;
            if (InTransaction)
                Rollback();
            connection.Dispose();
            connection = null;
        }
        #endregion

        #region Statements
        /// <summary>Runs the statements of c from index from to index to (-1: the end).</summary>
        private void Run(Code c, int from, int to, Scope scope, List<SqlResult> results, bool batch)
        {
            if (to < 0)
                to = c.T.Count;
            int i = from;
            while ((i = SkipSemicolons(c.T, i, to)) < to)
                i = Execute(c, i, to, scope, results, batch);
        }

        private static int SkipSemicolons(List<Token> t, int i, int to)
        {
            while (i < to && t[i].Is(";"))
                i++;
            return i;
        }

        /// <summary>Index just past the statement that starts at t[i].</summary>
        private static int StatementEnd(List<Token> t, int i, int to)
        {
            if (t[i].Is("BEGIN"))
            {
                int j = i + 1;
                while ((j = SkipSemicolons(t, j, to)) < to && !t[j].Is("END"))
                    j = StatementEnd(t, j, to);
                if (j >= to)
                    throw Syntax(t, to);
                return j + 1;
            }
            if (t[i].Is("IF"))
            {
                int j = StatementEnd(t, ConditionEnd(t, i + 1, to), to);
                int k = SkipSemicolons(t, j, to);
                return k < to && t[k].Is("ELSE") ? StatementEnd(t, k + 1, to) : j;
            }
            // CREATE PROCEDURE takes the rest of the batch from wherever it stands, so other
            // statements may come before it. SQL Server gives error 111 unless it is the batch's
            // first statement.
            if (t[i].Is("CREATE") && i + 1 < to && (t[i + 1].Is("PROCEDURE") || t[i + 1].Is("PROC")))
                return to;
            int depth = 0, cases = 0;
            for (int j = i; j < to; j++)
            {
                if (t[j].Is("(")) depth++;
                else if (t[j].Is(")")) depth--;
                else if (t[j].Is("CASE")) cases++;
                else if (depth == 0 && t[j].Is(";")) return j + 1;
                else if (t[j].Is("END") && cases > 0) cases--;
                else if (depth == 0 && j > i && (t[j].Is("END") || t[j].Is("ELSE"))) return j;
            }
            return to;
        }

        /// <summary>End of an IF condition: the first statement word outside parentheses.</summary>
        private static int ConditionEnd(List<Token> t, int i, int to)
        {
            int depth = 0;
            for (int j = i; j < to; j++)
            {
                if (t[j].Is("(")) depth++;
                else if (t[j].Is(")")) depth--;
                else if (depth == 0 && j > i && t[j].Kind == TokenKind.Word && StatementWords.Contains(t[j].Text)) return j;
            }
            throw Syntax(t, to);
        }

        private static SqlError Syntax(List<Token> t, int i)
        {
            return new SqlError(102, 15, i < t.Count ? "Incorrect syntax near '" + t[i].Text + "'." : "Incorrect syntax near the end of the batch.");
        }

        /// <summary>Runs the statement at t[i]; returns the index past it.</summary>
        private int Execute(Code c, int i, int to, Scope scope, List<SqlResult> results, bool batch)
        {
            List<Token> t = c.T;
            int end = StatementEnd(t, i, to);
            int last = end > i && t[end - 1].Is(";") ? end - 1 : end;
            Token next = i + 1 < to ? t[i + 1] : new Token { Kind = TokenKind.Symbol, Text = "" };
            if (t[i].Is("IF"))
            {
                int thenStart = ConditionEnd(t, i + 1, to);
                int thenEnd = StatementEnd(t, thenStart, to);
                int k = SkipSemicolons(t, thenEnd, to);
                bool hasElse = k < to && t[k].Is("ELSE");
                if (Condition(t, i + 1, thenStart, scope))
                    Execute(c, thenStart, to, scope, results, batch);
                else if (hasElse)
                    Execute(c, k + 1, to, scope, results, batch);
            }
            else if (t[i].Is("BEGIN"))
                Run(c, i + 1, end - 1, scope, results, batch);
            else if (t[i].Is("DECLARE"))
            {
                for (int j = i + 1; j < last; j++)
                {
                    string name = t[j++].Text;
                    if (t[j].Is("AS")) j++;
                    scope.Declare(name, SqlText.ColumnOfType(name, SqlText.ReadType(t, ref j)), DBNull.Value);
                    // DECLARE takes no initial value here: after the type only a comma may follow,
                    // so "DECLARE @x int = 1", which SQL Server accepts, is a syntax error.
                    if (j < last && !t[j].Is(",")) throw Syntax(t, j);
                }
            }
            else if (t[i].Is("SET") && next.Kind == TokenKind.Variable && i + 2 < last && t[i + 2].Is("="))
            {
                Variable variable = scope.Get(next.Text);
                variable.Value = SqlText.ConvertTo(variable.Type, Scalar(t, i + 3, last, scope));
            }
            else if (t[i].Is("SET"))
            {
                // SET NOCOUNT ON|OFF; the other SET options SqlClient may send change nothing here.
                if (next.Is("NOCOUNT"))
                {
                    scope.NoCount = i + 2 < last && t[i + 2].Is("ON");
                    if (batch)
                        noCount = scope.NoCount;
                }
            }
            else if ((t[i].Is("EXEC") || t[i].Is("EXECUTE")) && next.Is("("))
            {
                object sql = Scalar(t, i + 2, last - 1, scope);
                Run(new Code(Convert.ToString(sql, CultureInfo.InvariantCulture)), 0, -1, new Scope(scope.NoCount), results, false);
            }
            else if (t[i].Is("CREATE") && (next.Is("PROCEDURE") || next.Is("PROC")))
                CreateProcedure(c.Text.Substring(t[i].Start));
            else if (t[i].Is("CREATE") && next.Is("DATABASE"))
                engine.CreateDatabase(t[i + 2].Text);
            else if (t[i].Is("CREATE") && next.Is("TABLE"))
                CreateTable(t, i, last, scope);
            else if (t[i].Is("DROP") && (next.Is("PROCEDURE") || next.Is("PROC")))
            {
                int j = i + 2;
                string name = SqlText.ReadName(t, ref j);
                if (NonQuery("DELETE FROM __procedures WHERE name = @name", "@name", name) == 0)
                    throw new SqlError(3701, 11, "Cannot drop the procedure '" + name + "', because it does not exist or you do not have permission.");
            }
            else if (t[i].Is("USE"))
                Use(t[i + 1].Text);
            else if (t[i].Is("BULK"))
                BulkInsert(t, i, last, scope, results);
            else
                Statement(t, i, last, scope, results);
            return end;
        }

        private Translator NewTranslator(Scope scope)
        {
            return new Translator(ObjectExists, name =>
            {
                Variable variable;
                return scope.Variables.TryGetValue(name, out variable) && variable.Type.Type == SqlColumnType.NVarChar;
            });
        }

        /// <summary>SELECT, INSERT, UPDATE, DELETE, CREATE INDEX, DROP TABLE: translated and run by SQLite; SCOPE_IDENTITY() after an INSERT.</summary>
        private void Statement(List<Token> t, int i, int last, Scope scope, List<SqlResult> results)
        {
            Translator translator = NewTranslator(scope);
            string sql = translator.Translate(t, i, last);
            using (SqliteCommand command = Command(sql, translator.Variables, scope))
            {
                if (t[i].Is("SELECT"))
                {
                    using (SqliteDataReader reader = command.ExecuteReader())
                        results.Add(Read(reader));
                    return;
                }
                int count = command.ExecuteNonQuery();
                if (!scope.NoCount && (t[i].Is("INSERT") || t[i].Is("UPDATE") || t[i].Is("DELETE")))
                    results.Add(new SqlResult { RowsAffected = count });
            }
            if (t[i].Is("INSERT"))
            {
                int j = i + 1;
                if (t[j].Is("INTO")) j++;
                // scopeIdentity is one value for the whole session, read back from __identity
                // after any INSERT into a table that has a row there. SQL Server's
                // SCOPE_IDENTITY() is kept per scope, so inserts made inside a called procedure do
                // not change the caller's value, as they do here.
                object identity = ScalarOf("SELECT last FROM __identity WHERE tbl = @name", "@name", SqlText.ReadName(t, ref j));
                if (!(identity is DBNull))
                    scopeIdentity = identity;
            }
        }

        /// <summary>The value of an expression: SET @x = ..., EXEC (...).</summary>
        private object Scalar(List<Token> t, int from, int to, Scope scope)
        {
            Translator translator = NewTranslator(scope);
            string sql = "SELECT " + translator.Translate(t, from, to);
            using (SqliteCommand command = Command(sql, translator.Variables, scope))
            {
                object value = command.ExecuteScalar();
                return value ?? DBNull.Value;
            }
        }

        private bool Condition(List<Token> t, int from, int to, Scope scope)
        {
            Translator translator = NewTranslator(scope);
            string sql = "SELECT CASE WHEN (" + translator.Translate(t, from, to) + ") THEN 1 ELSE 0 END";
            using (SqliteCommand command = Command(sql, translator.Variables, scope))
                return Convert.ToInt64(command.ExecuteScalar()) == 1;
        }

        private SqliteCommand Command(string sql, List<string> variables, Scope scope)
        {
            SqliteCommand command = new SqliteCommand(sql, connection);
            HashSet<string> bound = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (string name in variables)
            {
                if (!bound.Add(name))
                    continue;
                object value = name == "@__scope_identity" ? scopeIdentity : scope.Get(name).Value;
                command.Parameters.AddWithValue(Translator.ParameterName(name), SqlText.ToSqlite(value));
            }
            return command;
        }

        /// <summary>A result set with the columns' declared types (an expression's type follows its values).</summary>
        private static SqlResult Read(SqliteDataReader reader)
        {
            SqlResult result = new SqlResult { Columns = new List<SqlColumn>() };
            for (int i = 0; i < reader.FieldCount; i++)
                result.Columns.Add(SqlText.ColumnOfType(reader.GetName(i), reader.GetDataTypeName(i)));
            while (reader.Read())
            {
                object[] row = new object[reader.FieldCount];
                for (int i = 0; i < row.Length; i++)
                {
                    try { row[i] = reader.GetValue(i); }
                    catch (Exception) { row[i] = DBNull.Value; }
                }
                result.Rows.Add(row);
            }
            for (int i = 0; i < result.Columns.Count; i++)
            {
                if (result.Columns[i] == null)
                    result.Columns[i] = TypeOfValues(reader.GetName(i), result.Rows, i);
                foreach (object[] row in result.Rows)
                    row[i] = SqlText.ConvertTo(result.Columns[i], row[i]);
            }
            return result;
        }

        private static SqlColumn TypeOfValues(string name, List<object[]> rows, int i)
        {
            string type = "nvarchar(4000)";
            foreach (object[] row in rows)
            {
                if (row[i] is long || row[i] is int)
                {
                    long value = Convert.ToInt64(row[i]);
                    if (value < int.MinValue || value > int.MaxValue) return SqlText.ColumnOfType(name, "bigint");
                    type = "int";
                }
                else if (!(row[i] is DBNull)) return SqlText.ColumnOfType(name, "nvarchar(4000)");
            }
            return SqlText.ColumnOfType(name, type);
        }
        #endregion

        #region Databases, tables and bulk loads
        private bool ObjectExists(string name)
        {
            return !(ScalarOf("SELECT 1 FROM sqlite_master WHERE type = 'table' AND name = @name COLLATE NOCASE"
                + " UNION ALL SELECT 1 FROM __procedures WHERE name = @name", "@name", name) is DBNull);
        }

        /// <summary>
        /// USE changes the session's database for good, also inside EXEC (...) and stored
        /// procedures. SQL Server does not allow USE in a procedure and returns to the former
        /// database when an EXEC (...) ends.
        /// </summary>
        private void Use(string database)
        {
            SqliteConnection other = engine.Open(database);
            if (other == null)
                throw new SqlError(911, 16, "Database '" + database + "' does not exist. Make sure that the name is entered correctly.");
            connection.Dispose();
            connection = other;
            Database = engine.DatabaseName(database);
        }

        /// <summary>CREATE TABLE; an IDENTITY(seed, increment) column is filled by a trigger from the __identity row.</summary>
        private void CreateTable(List<Token> t, int i, int last, Scope scope)
        {
            int j = i + 2;
            string table = SqlText.ReadName(t, ref j);
            List<Token> kept = new List<Token>();
            string identityColumn = null;
            long seed = 1, increment = 1;
            int depth = 0, columnStart = 0;
            for (int k = i; k < last; k++)
            {
                if (t[k].Is("(")) depth++;
                if (t[k].Is(")")) depth--;
                if ((depth == 1 && t[k].Is("(")) || (depth == 1 && t[k].Is(",")))
                    columnStart = kept.Count + 1;
                if (depth == 1 && t[k].Is("IDENTITY"))
                {
                    identityColumn = kept[columnStart].Text;
                    if (k + 1 < last && t[k + 1].Is("("))
                    {
                        seed = long.Parse(t[k + 2].Text, CultureInfo.InvariantCulture);
                        increment = long.Parse(t[k + 4].Text, CultureInfo.InvariantCulture);
                        k += 5;
                    }
                    continue;
                }
                // The trigger sets the identity after the row is in: its column has to take NULL first.
                if (depth == 1 && identityColumn != null && columnStart < kept.Count && kept[columnStart].Text == identityColumn
                    && t[k].Is("NOT") && k + 1 < last && t[k + 1].Is("NULL"))
                {
                    k++;
                    continue;
                }
                kept.Add(t[k]);
            }
            string sql = NewTranslator(scope).Translate(kept, 0, kept.Count);
            if (table.StartsWith("#"))
                sql = "CREATE TEMP TABLE" + sql.Substring("CREATE TABLE".Length);
            NonQuery(sql);
            if (identityColumn == null)
                return;
            NonQuery("INSERT OR REPLACE INTO __identity (tbl, col, last, increment) VALUES (@name, @col, @last, @increment)",
                "@name", table, "@col", identityColumn, "@last", seed - increment, "@increment", increment);
            string quoted = "\"" + table.Replace("\"", "\"\"") + "\"", column = "\"" + identityColumn.Replace("\"", "\"\"") + "\"";
            string literal = "'" + table.Replace("'", "''") + "'";
            // The trigger fills the column only when the row gives it NULL, so an explicit value
            // is kept. SQL Server refuses such a value (error 544) unless IDENTITY_INSERT is ON.
            NonQuery("CREATE TRIGGER \"" + table.Replace("\"", "\"\"") + "__identity\" AFTER INSERT ON " + quoted
                + " FOR EACH ROW WHEN NEW." + column + " IS NULL BEGIN"
                + " UPDATE __identity SET last = last + increment WHERE tbl = " + literal + ";"
                + " UPDATE " + quoted + " SET " + column + " = (SELECT last FROM __identity WHERE tbl = " + literal + ") WHERE rowid = NEW.rowid;"
                + " END");
        }

        /// <summary>BULK INSERT table FROM 'file' WITH (FIELDTERMINATOR = '..', ROWTERMINATOR = '..'): a character data file.</summary>
        private void BulkInsert(List<Token> t, int i, int last, Scope scope, List<SqlResult> results)
        {
            int j = i + 2;
            string table = SqlText.ReadName(t, ref j);
            if (!t[j].Is("FROM") || t[j + 1].Kind != TokenKind.String)
                throw Syntax(t, j);
            string file = t[j + 1].Text;
            string fieldTerminator = "\t";
            for (int k = j + 2; k + 2 < last; k++)
                if (t[k].Is("FIELDTERMINATOR") && t[k + 1].Is("=") && t[k + 2].Kind == TokenKind.String)
                    fieldTerminator = t[k + 2].Text.Replace("\\t", "\t");
            // The rows end in '\n' (SQL Server reads it as CR LF): lines of either ending are taken.
            string text;
            try
            {
                text = File.ReadAllText(file, Encoding.UTF8);
            }
            catch (Exception)
            {
                throw new SqlError(4860, 16, "Cannot bulk load. The file \"" + file + "\" does not exist or you don't have file access rights.");
            }
            List<string> columns = new List<string>();
            using (SqliteCommand command = new SqliteCommand("PRAGMA table_info(\"" + table.Replace("\"", "\"\"") + "\")", connection))
            using (SqliteDataReader reader = command.ExecuteReader())
                while (reader.Read())
                    columns.Add(Convert.ToString(reader["name"]));
            if (columns.Count == 0)
                throw new SqlError(208, 16, "Invalid object name '" + table + "'.");
            StringBuilder insert = new StringBuilder("INSERT INTO \"" + table.Replace("\"", "\"\"") + "\" VALUES (");
            for (int k = 0; k < columns.Count; k++)
                insert.Append(k == 0 ? "@p0" : ", @p" + k);
            insert.Append(')');
            int rows = 0;
            NonQuery("SAVEPOINT bulk_insert");
            try
            {
                using (SqliteCommand command = new SqliteCommand(insert.ToString(), connection))
                {
                    foreach (string line in text.Split('\n'))
                    {
                        string row = line.TrimEnd('\r');
                        if (row.Length == 0)
                            continue;
                        // The last column takes the rest of the line, terminators included.
                        string[] fields = row.Split(new[] { fieldTerminator }, columns.Count, StringSplitOptions.None);
                        if (fields.Length < columns.Count)
                            throw new SqlError(4832, 16, "Bulk load: An unexpected end of file was encountered in the data file.");
                        command.Parameters.Clear();
                        for (int k = 0; k < fields.Length; k++)
                            command.Parameters.AddWithValue("@p" + k, fields[k].Length == 0 ? (object)DBNull.Value : fields[k]);
                        command.ExecuteNonQuery();
                        rows++;
                    }
                }
                NonQuery("RELEASE bulk_insert");
            }
            catch
            {
                NonQuery("ROLLBACK TO bulk_insert");
                NonQuery("RELEASE bulk_insert");
                throw;
            }
            if (!scope.NoCount)
                results.Add(new SqlResult { RowsAffected = rows });
        }
        #endregion

        #region Procedures
        private void CreateProcedure(string definition)
        {
            List<Token> t = SqlText.Tokenize(definition);
            int j = 2;
            string name = SqlText.ReadName(t, ref j);
            if (ObjectExists(name))
                throw new SqlError(2714, 16, "There is already an object named '" + name + "' in the database.");
            // The definition is stored without its body being checked, so a syntax error in it
            // shows only when the procedure is called. SQL Server reports it at CREATE PROCEDURE.
            NonQuery("INSERT INTO __procedures (name, definition) VALUES (@name, @definition)", "@name", name, "@definition", definition);
        }

        /// <summary>Parameter declarations "@name type, ..." from t[j] up to AS or the end.</summary>
        private static List<SqlColumn> Declarations(List<Token> t, ref int j)
        {
            List<SqlColumn> declared = new List<SqlColumn>();
            while (j < t.Count && !t[j].Is("AS"))
            {
                if (t[j].Kind != TokenKind.Variable)
                {
                    j++;
                    continue;
                }
                string name = t[j++].Text;
                declared.Add(SqlText.ColumnOfType(name, SqlText.ReadType(t, ref j)));
            }
            return declared;
        }

        private void CallProcedure(string name, List<SqlParameterValue> parameters, List<SqlResult> results)
        {
            object definition = ScalarOf("SELECT definition FROM __procedures WHERE name = @name", "@name", name);
            if (definition is DBNull)
                throw new SqlError(2812, 16, "Could not find stored procedure '" + name + "'.");
            Code c = new Code((string)definition);
            int j = 2;
            string procedure = SqlText.ReadName(c.T, ref j);
            List<SqlColumn> declared = Declarations(c.T, ref j);
            Scope scope = new Scope(noCount);
            foreach (SqlParameterValue parameter in parameters)
                if (!declared.Exists(d => string.Equals(d.Name, parameter.Name, StringComparison.OrdinalIgnoreCase)))
                    throw new SqlError(8145, 16, parameter.Name + " is not a parameter for procedure " + procedure + ".");
            foreach (SqlColumn declaration in declared)
            {
                SqlParameterValue given = parameters.Find(p => string.Equals(p.Name, declaration.Name, StringComparison.OrdinalIgnoreCase));
                // Declarations skips defaults ("@x int = 1") and OUTPUT, so every declared
                // parameter has to be given and none is passed back, unlike SQL Server.
                if (given == null)
                    throw new SqlError(201, 16, "Procedure or function '" + procedure + "' expects parameter '" + declaration.Name + "', which was not supplied.");
                scope.Declare(declaration.Name, declaration, given.Value);
            }
            // The temporary tables a procedure creates are dropped when it ends, as in SQL Server.
            List<string> before = TemporaryTables();
            try
            {
                Run(c, j + 1, -1, scope, results, false);
            }
            finally
            {
                foreach (string table in TemporaryTables())
                    if (!before.Contains(table))
                        NonQuery("DROP TABLE temp.\"" + table.Replace("\"", "\"\"") + "\"");
            }
        }

        private List<string> TemporaryTables()
        {
            List<string> tables = new List<string>();
            using (SqliteCommand command = new SqliteCommand("SELECT name FROM sqlite_temp_master WHERE type = 'table'", connection))
            using (SqliteDataReader reader = command.ExecuteReader())
                while (reader.Read())
                    tables.Add(reader.GetString(0));
            return tables;
        }

        /// <summary>sp_executesql @stmt, @params, values: the statement with its declared parameters bound.</summary>
        private void ExecuteSql(List<SqlParameterValue> parameters, List<SqlResult> results)
        {
            if (parameters.Count == 0)
                throw new SqlError(201, 16, "Procedure or function 'sp_executesql' expects parameter '@statement', which was not supplied.");
            Scope scope = new Scope(noCount);
            if (parameters.Count > 1 && parameters[1].Value is string)
            {
                List<Token> t = SqlText.Tokenize((string)parameters[1].Value);
                int j = 0;
                foreach (SqlColumn declaration in Declarations(t, ref j))
                {
                    SqlParameterValue given = parameters.FindLast(p => string.Equals(p.Name, declaration.Name, StringComparison.OrdinalIgnoreCase));
                    // A parameter declared in the second argument but not given is bound as NULL
                    // here, where SQL Server's sp_executesql raises error 8178.
                    scope.Declare(declaration.Name, declaration, given != null ? given.Value : DBNull.Value);
                }
            }
            Run(new Code(Convert.ToString(parameters[0].Value)), 0, -1, scope, results, false);
        }
        #endregion

        #region SQLite helpers
        private int NonQuery(string sql, params object[] parameters)
        {
            using (SqliteCommand command = new SqliteCommand(sql, connection))
            {
                for (int i = 0; i + 1 < parameters.Length; i += 2)
                    command.Parameters.AddWithValue((string)parameters[i], parameters[i + 1]);
                return command.ExecuteNonQuery();
            }
        }

        private object ScalarOf(string sql, params object[] parameters)
        {
            using (SqliteCommand command = new SqliteCommand(sql, connection))
            {
                for (int i = 0; i + 1 < parameters.Length; i += 2)
                    command.Parameters.AddWithValue((string)parameters[i], parameters[i + 1]);
                return command.ExecuteScalar() ?? DBNull.Value;
            }
        }

        /// <summary>SQLite's errors as the SQL Server errors they stand for.</summary>
        private static void Guard(Action action)
        {
            try
            {
                action();
            }
            catch (SqliteException e)
            {
                string message = e.Message.Replace("\r", " ").Replace("\n", " ");
                string detail = message.Substring(message.LastIndexOf(':') + 1).Trim();
                if (message.Contains("no such table"))
                    throw new SqlError(208, 16, "Invalid object name '" + detail + "'.");
                if (message.Contains("no such column"))
                    throw new SqlError(207, 16, "Invalid column name '" + detail + "'.");
                // Every UNIQUE failure becomes error 2627 with the primary key message, while SQL
                // Server reports a duplicate in a unique index as error 2601.
                if (message.Contains("UNIQUE constraint failed"))
                    throw new SqlError(2627, 14, "Violation of PRIMARY KEY constraint. Cannot insert duplicate key (" + detail + ").");
                if (message.Contains("NOT NULL constraint failed"))
                    throw new SqlError(515, 16, "Cannot insert the value NULL into column '" + detail + "'; column does not allow nulls.");
                if (message.Contains("already exists"))
                    throw new SqlError(2714, 16, "There is already an object named '"
                        + System.Text.RegularExpressions.Regex.Match(message, "(\\w+) \"?([^\" ]+)\"? already exists").Groups[2].Value + "' in the database.");
                if (message.Contains("syntax error"))
                    throw new SqlError(102, 15, "Incorrect syntax: " + message);
                throw new SqlError(50000, 16, message);
            }
        }
        #endregion
    }
}
