// SQL Server stand-in (stubs/SqlServer), engine part: reads the T-SQL that the project sends (Database/*.sql and
// the code's inline SQL) into tokens and translates a statement into SQLite's dialect, plus the few T-SQL
// functions that SQLite lacks (DATEDIFF, DATEADD, GETUTCDATE, CONVERT to datetime, LEFT; UPPER, REPLACE, ABS,
// MIN and MAX are SQLite's own). Not a T-SQL parser: only the constructs the project's SQL uses.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
    internal enum TokenKind { Word, Quoted, String, Number, Variable, Symbol }

    internal class Token
    {
        public TokenKind Kind;
        /// <summary>Word, Quoted, Variable: the name (Variable with '@'); String: the value; others: the text.</summary>
        public string Text;
        /// <summary>Offset of the token in the text it was read from.</summary>
        public int Start;

        public bool Is(string word)
        {
            return (Kind == TokenKind.Word || Kind == TokenKind.Symbol) && string.Equals(Text, word, StringComparison.OrdinalIgnoreCase);
        }

        public bool IsName { get { return Kind == TokenKind.Word || Kind == TokenKind.Quoted; } }
    }

    internal static class SqlText
    {
        /// <summary>Splits T-SQL into tokens; comments and white space are dropped.</summary>
        public static List<Token> Tokenize(string sql)
        {
            List<Token> tokens = new List<Token>();
            int i = 0;
            while (i < sql.Length)
            {
                char c = sql[i];
                if (char.IsWhiteSpace(c)) { i++; continue; }
                if (c == '-' && i + 1 < sql.Length && sql[i + 1] == '-')
                {
                    while (i < sql.Length && sql[i] != '\n') i++;
                    continue;
                }
                if (c == '/' && i + 1 < sql.Length && sql[i + 1] == '*')
                {
                    int end = sql.IndexOf("*/", i + 2, StringComparison.Ordinal);
                    i = end < 0 ? sql.Length : end + 2;
                    continue;
                }
                Token token = new Token { Start = i };
                if (c == '\'' || ((c == 'N' || c == 'n') && i + 1 < sql.Length && sql[i + 1] == '\''))
                {
                    if (c != '\'') i++;
                    StringBuilder value = new StringBuilder();
                    i++;
                    while (true)
                    {
                        if (i >= sql.Length)
                            throw new SqlError(105, 15, "Unclosed quotation mark after the character string '" + value + "'.");
                        if (sql[i] == '\'')
                        {
                            if (i + 1 < sql.Length && sql[i + 1] == '\'') { value.Append('\''); i += 2; continue; }
                            i++;
                            break;
                        }
                        value.Append(sql[i++]);
                    }
                    token.Kind = TokenKind.String;
                    token.Text = value.ToString();
                }
                else if (c == '[' || c == '"')
                {
                    char close = c == '[' ? ']' : '"';
                    StringBuilder name = new StringBuilder();
                    i++;
                    while (i < sql.Length)
                    {
                        if (sql[i] == close)
                        {
                            if (i + 1 < sql.Length && sql[i + 1] == close) { name.Append(close); i += 2; continue; }
                            break;
                        }
                        name.Append(sql[i++]);
                    }
                    i++;
                    token.Kind = TokenKind.Quoted;
                    token.Text = name.ToString();
                }
                else if (char.IsDigit(c))
                {
                    int start = i;
                    while (i < sql.Length && (char.IsDigit(sql[i]) || sql[i] == '.')) i++;
                    token.Kind = TokenKind.Number;
                    token.Text = sql.Substring(start, i - start);
                }
                else if (char.IsLetter(c) || c == '_' || c == '#' || c == '@')
                {
                    int start = i;
                    i++;
                    while (i < sql.Length && (char.IsLetterOrDigit(sql[i]) || sql[i] == '_' || sql[i] == '#' || sql[i] == '@' || sql[i] == '$')) i++;
                    token.Text = sql.Substring(start, i - start);
                    token.Kind = c == '@' ? TokenKind.Variable : TokenKind.Word;
                }
                else
                {
                    string two = i + 1 < sql.Length ? sql.Substring(i, 2) : "";
                    token.Kind = TokenKind.Symbol;
                    token.Text = two == "<=" || two == ">=" || two == "<>" || two == "!=" ? two : c.ToString();
                    i += token.Text.Length;
                }
                tokens.Add(token);
            }
            return tokens;
        }

        /// <summary>A table or procedure name: [dbo].[x], dbo.x or x; returns the last part, index moved past it.</summary>
        public static string ReadName(List<Token> t, ref int i)
        {
            string name = t[i].Text;
            i++;
            while (i + 1 < t.Count && t[i].Is(".") && t[i + 1].IsName)
            {
                name = t[i + 1].Text;
                i += 2;
            }
            return name;
        }

        /// <summary>Name of a procedure as a caller writes it: "dbo.x", "[dbo].[x]" or "x".</summary>
        public static string ObjectName(string name)
        {
            List<Token> t = Tokenize(name);
            int i = 0;
            return t.Count == 0 ? name : ReadName(t, ref i);
        }

        /// <summary>A type as declared, e.g. "nvarchar(50)", starting at t[i]; index moved past it.</summary>
        public static string ReadType(List<Token> t, ref int i)
        {
            StringBuilder type = new StringBuilder(t[i].Text.ToLowerInvariant());
            i++;
            if (i < t.Count && t[i].Is("("))
            {
                while (i < t.Count && !t[i].Is(")"))
                    type.Append(t[i++].Text.ToLowerInvariant());
                type.Append(')');
                i++;
            }
            return type.ToString();
        }

        /// <summary>What SQL Server declares for a type name (SQLite keeps a column's declared type).</summary>
        public static SqlColumn ColumnOfType(string name, string declaredType)
        {
            SqlColumn column = new SqlColumn { Name = name, Type = SqlColumnType.NVarChar, Length = 4000 };
            string type = (declaredType ?? "").Trim().ToLowerInvariant();
            int paren = type.IndexOf('(');
            string baseType = paren < 0 ? type : type.Substring(0, paren).Trim();
            switch (baseType)
            {
                case "bigint": column.Type = SqlColumnType.BigInt; break;
                case "int": case "integer": column.Type = SqlColumnType.Int; break;
                case "smallint": column.Type = SqlColumnType.SmallInt; break;
                case "tinyint": column.Type = SqlColumnType.TinyInt; break;
                case "bit": column.Type = SqlColumnType.Bit; break;
                case "datetime": case "smalldatetime": case "date": column.Type = SqlColumnType.DateTime; break;
                case "float": case "real": case "decimal": case "numeric": case "money": column.Type = SqlColumnType.Float; break;
                case "uniqueidentifier": column.Type = SqlColumnType.UniqueIdentifier; break;
                case "varbinary": case "binary": case "image": column.Type = SqlColumnType.VarBinary; column.Length = -1; break;
                case "": return null;
                default:
                    if (paren > 0)
                    {
                        string length = type.Substring(paren + 1).TrimEnd(')').Trim();
                        int n;
                        column.Length = length == "max" ? -1 : int.TryParse(length, out n) ? n : 4000;
                    }
                    break;
            }
            return column;
        }

        /// <summary>A value as the declared type holds it (parameters and variables of procedures).</summary>
        public static object ConvertTo(SqlColumn type, object value)
        {
            if (value == null || value is DBNull)
                return DBNull.Value;
            try
            {
                switch (type.Type)
                {
                    case SqlColumnType.BigInt: return Convert.ToInt64(value, CultureInfo.InvariantCulture);
                    case SqlColumnType.Int: return Convert.ToInt32(value, CultureInfo.InvariantCulture);
                    case SqlColumnType.SmallInt: return Convert.ToInt16(value, CultureInfo.InvariantCulture);
                    case SqlColumnType.TinyInt: return Convert.ToByte(value, CultureInfo.InvariantCulture);
                    case SqlColumnType.Bit:
                        string text = value as string;
                        if (text != null)
                            return text == "1" || string.Equals(text, "true", StringComparison.OrdinalIgnoreCase);
                        return Convert.ToBoolean(value, CultureInfo.InvariantCulture);
                    case SqlColumnType.DateTime:
                        return value is DateTime ? value : Functions.ParseDate(Convert.ToString(value, CultureInfo.InvariantCulture));
                    case SqlColumnType.Float: return Convert.ToDouble(value, CultureInfo.InvariantCulture);
                    case SqlColumnType.NVarChar:
                        if (value is bool) return (bool)value ? "1" : "0";
                        return Convert.ToString(value, CultureInfo.InvariantCulture);
                    default: return value;
                }
            }
            catch (FormatException)
            {
                throw new SqlError(245, 16, "Conversion failed when converting the value '" + value + "' to data type " + type.Type.ToString().ToLowerInvariant() + ".");
            }
        }

        /// <summary>A .NET value as SQLite stores it: bit as 0/1, datetime as sortable text.</summary>
        public static object ToSqlite(object value)
        {
            if (value is bool) return (bool)value ? 1L : 0L;
            if (value is DateTime) return Functions.FormatDate((DateTime)value);
            if (value is Guid) return value.ToString();
            return value ?? DBNull.Value;
        }
    }

    /// <summary>Turns one statement's tokens into SQLite text; the variables it uses are bound by the caller.</summary>
    internal class Translator
    {
        private readonly Func<string, bool> objectExists;
        private readonly Func<string, bool> isStringVariable;
        public readonly List<string> Variables = new List<string>();

        public Translator(Func<string, bool> objectExists, Func<string, bool> isStringVariable)
        {
            this.objectExists = objectExists;
            this.isStringVariable = isStringVariable;
        }

        public static string ParameterName(string variable)
        {
            return "@" + variable.Substring(1).ToLowerInvariant();
        }

        public string Translate(List<Token> t, int from, int to)
        {
            StringBuilder sql = new StringBuilder();
            bool glue = true;
            for (int i = from; i < to; i++)
            {
                Token token = t[i];
                string text;
                bool call = i + 1 < to && t[i + 1].Is("(");
                if (token.IsName && token.Text.Equals("dbo", StringComparison.OrdinalIgnoreCase) && i + 2 < to && t[i + 1].Is(".") && t[i + 2].IsName)
                {
                    i++;
                    continue;
                }
                if (token.Kind == TokenKind.Word && call && IsFunction(token.Text, "DATEDIFF", "DATEADD", "CONVERT") && i + 3 < to)
                {
                    // The first argument is a date part or a type name: passed on as text.
                    int j = i + 2;
                    string first = SqlText.ReadType(t, ref j);
                    text = "TSQL_" + token.Text.ToUpperInvariant() + "('" + first + "'";
                    i = j - 1;
                    if (j < to && t[j].Is(",")) { text += ","; i = j; }
                }
                else if (token.Kind == TokenKind.Word && call && IsFunction(token.Text, "OBJECT_ID") && i + 3 < to && t[i + 2].Kind == TokenKind.String)
                {
                    // OBJECT_ID gives 1 for any object the callback reports as existing, and NULL
                    // otherwise. SQL Server instead returns the object's own id number. Here only
                    // a NULL test tells the same as on SQL Server.
                    text = objectExists(SqlText.ObjectName(t[i + 2].Text)) ? "1" : "NULL";
                    i += 3;
                    while (i < to && !t[i].Is(")")) i++;
                }
                else if (token.Kind == TokenKind.Word && call && IsFunction(token.Text, "SCOPE_IDENTITY"))
                {
                    text = "@__scope_identity";
                    Variables.Add("@__scope_identity");
                    i += 2;
                }
                else if (token.Kind == TokenKind.Word && call && IsFunction(token.Text, "GETUTCDATE", "LEFT"))
                    text = "TSQL_" + token.Text.ToUpperInvariant();
                else if (token.Kind == TokenKind.Word && token.Text.StartsWith("#"))
                    text = "\"" + token.Text + "\"";
                else if (token.Kind == TokenKind.Quoted)
                    text = "\"" + token.Text.Replace("\"", "\"\"") + "\"";
                else if (token.Kind == TokenKind.String)
                    text = "'" + token.Text.Replace("'", "''") + "'";
                else if (token.Kind == TokenKind.Variable)
                {
                    text = ParameterName(token.Text);
                    Variables.Add(token.Text);
                }
                else if (token.Is("+") && (IsText(t, i - 1, from, to) || IsText(t, i + 1, from, to)))
                    text = "||";
                else
                    text = token.Text;
                bool dot = token.Is(".");
                if (!glue && !dot)
                    sql.Append(' ');
                sql.Append(text);
                glue = dot;
            }
            return sql.ToString();
        }

        private static bool IsFunction(string name, params string[] names)
        {
            foreach (string n in names)
                if (string.Equals(name, n, StringComparison.OrdinalIgnoreCase))
                    return true;
            return false;
        }

        /// <summary>'+' beside a string literal or a character variable joins strings, as in T-SQL.</summary>
        private bool IsText(List<Token> t, int i, int from, int to)
        {
            if (i < from || i >= to) return false;
            return t[i].Kind == TokenKind.String || (t[i].Kind == TokenKind.Variable && isStringVariable(t[i].Text));
        }
    }

    /// <summary>The T-SQL functions the project's SQL calls that SQLite does not have; dates are kept as sortable text.</summary>
    internal static class Functions
    {
        public const string DateFormat = "yyyy-MM-dd HH:mm:ss.fff";

        public static void Register()
        {
            SqliteFunction.RegisterFunction(typeof(DateDiff));
            SqliteFunction.RegisterFunction(typeof(DateAdd));
            SqliteFunction.RegisterFunction(typeof(GetUtcDate));
            SqliteFunction.RegisterFunction(typeof(ConvertTo));
            SqliteFunction.RegisterFunction(typeof(Left));
        }

        public static string FormatDate(DateTime value)
        {
            return value.ToString(DateFormat, CultureInfo.InvariantCulture);
        }

        public static DateTime ParseDate(string text)
        {
            return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces);
        }

        private static bool TryDate(object value, out DateTime date)
        {
            date = DateTime.MinValue;
            if (value is DateTime) { date = (DateTime)value; return true; }
            string text = value as string;
            return text != null && DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out date);
        }

        private static bool TryLong(object value, out long number)
        {
            number = 0;
            if (value == null || value is DBNull) return false;
            try { number = Convert.ToInt64(value, CultureInfo.InvariantCulture); return true; }
            catch (Exception) { return false; }
        }

        /// <summary>
        /// Only the day, hour, minute and second parts are known here. Any other part, such as
        /// year, quarter, month or week, is counted in milliseconds. SQL Server handles each of
        /// those parts in its own unit.
        /// </summary>
        private static TimeSpan Unit(object part)
        {
            switch (Convert.ToString(part).ToLowerInvariant())
            {
                case "day": case "dd": case "d": return TimeSpan.FromDays(1);
                case "hour": case "hh": return TimeSpan.FromHours(1);
                case "minute": case "mi": case "n": return TimeSpan.FromMinutes(1);
                case "second": case "ss": case "s": return TimeSpan.FromSeconds(1);
                default: return TimeSpan.FromMilliseconds(1);
            }
        }

        /// <summary>DATEDIFF(part, start, end): boundaries of the part crossed from start to end.</summary>
        [SqliteFunction(Name = "TSQL_DATEDIFF", Arguments = 3, FuncType = FunctionType.Scalar)]
        private class DateDiff : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                DateTime start, end;
                if (!TryDate(args[1], out start) || !TryDate(args[2], out end))
                    return DBNull.Value;
                long unit = Unit(args[0]).Ticks;
                // Ticks count from midnight at the start of year 1, so whole-unit division lands
                // on part boundaries. For example, 23:59 one day to 00:01 the next gives 1 for day
                // and 2 for minute.
                return end.Ticks / unit - start.Ticks / unit;
            }
        }

        /// <summary>DATEADD(part, number, date).</summary>
        [SqliteFunction(Name = "TSQL_DATEADD", Arguments = 3, FuncType = FunctionType.Scalar)]
        private class DateAdd : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                DateTime date;
                long number;
                if (!TryLong(args[1], out number) || !TryDate(args[2], out date))
                    return DBNull.Value;
                return FormatDate(date.AddTicks(Unit(args[0]).Ticks * number));
            }
        }

        [SqliteFunction(Name = "TSQL_GETUTCDATE", Arguments = 0, FuncType = FunctionType.Scalar)]
        private class GetUtcDate : SqliteFunction
        {
            public override object Invoke(object[] args) { return FormatDate(DateTime.UtcNow); }
        }

        /// <summary>CONVERT(type, value [, style]): to datetime (style 101: mm/dd/yyyy [hh:mi:ss]) or to a number or text.</summary>
        [SqliteFunction(Name = "TSQL_CONVERT", Arguments = -1, FuncType = FunctionType.Scalar)]
        private class ConvertTo : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                if (args.Length < 2 || args[1] == null || args[1] is DBNull)
                    return DBNull.Value;
                SqlColumn type = SqlText.ColumnOfType("", Convert.ToString(args[0]));
                if (type != null && type.Type == SqlColumnType.DateTime && args[1] is string)
                {
                    string text = ((string)args[1]).Trim();
                    DateTime date;
                    // The optional style argument is never read. The text is tried as
                    // month/day/year first whatever style is given, then with the invariant
                    // culture. In SQL Server the style picks the format.
                    string[] formats = { "MM/dd/yyyy HH:mm:ss", "MM/dd/yyyy H:mm:ss", "MM/dd/yyyy HH:mm", "MM/dd/yyyy" };
                    if (DateTime.TryParseExact(text, formats, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out date)
                        || DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out date))
                        return FormatDate(date);
                    // Text that cannot be read as a date gives NULL here. SQL Server's CONVERT
                    // raises a conversion error for such text.
                    return DBNull.Value;
                }
                try
                {
                    return type == null ? args[1] : SqlText.ToSqlite(SqlText.ConvertTo(type, args[1]));
                }
                catch (Exception)
                {
                    // Any failed conversion gives NULL here, as TRY_CONVERT would. SQL Server's
                    // CONVERT raises an error instead.
                    return DBNull.Value;
                }
            }
        }

        /// <summary>LEFT(text, n).</summary>
        [SqliteFunction(Name = "TSQL_LEFT", Arguments = 2, FuncType = FunctionType.Scalar)]
        private class Left : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                long n;
                if (args[0] == null || args[0] is DBNull || !TryLong(args[1], out n))
                    return DBNull.Value;
                string text = Convert.ToString(args[0], CultureInfo.InvariantCulture);
                // A negative length gives an empty string here. SQL Server's LEFT raises an
                // invalid length error for it.
                return n >= text.Length ? text : text.Substring(0, (int)Math.Max(0, n));
            }
        }
    }
}
