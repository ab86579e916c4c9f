// SQL Server stand-in (stubs/SqlServer): stands in for SQL Server's TDS token and data type encoding: the tokens
// it answers with (COLMETADATA, ROW, DONE*, ERROR, ENVCHANGE, LOGINACK, RETURNSTATUS, RETURNVALUE) and the TYPE_INFO
// and values of the types SqlClient sends as parameters and the engine returns as columns (TDS 7.4, little-endian).
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Globalization;
using System.IO;
using System.Text;

namespace SqlServerStandIn
{
    /// <summary>Builds one reply message (a token stream).</summary>
    internal class TdsBuffer
    {
        /// <summary>The server collation: SQL_Latin1_General_CP1_CI_AS (LCID 1033, sort id 52, code page 1252).</summary>
        internal static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

        private readonly MemoryStream data = new MemoryStream();

        public byte[] ToArray() { return data.ToArray(); }

        public void Byte(int value) { data.WriteByte((byte)value); }
        public void Bytes(byte[] value) { data.Write(value, 0, value.Length); }
        public void UShort(int value) { Byte(value); Byte(value >> 8); }
        public void Int(int value) { Bytes(BitConverter.GetBytes(value)); }
        public void Long(long value) { Bytes(BitConverter.GetBytes(value)); }

        /// <summary>B_VARCHAR: length in characters (one byte), then UCS-2.</summary>
        public void BVarChar(string value)
        {
            value = value ?? "";
            Byte(value.Length);
            Bytes(Encoding.Unicode.GetBytes(value));
        }

        /// <summary>US_VARCHAR: length in characters (two bytes), then UCS-2.</summary>
        public void UsVarChar(string value)
        {
            UShort(value.Length);
            Bytes(Encoding.Unicode.GetBytes(value));
        }

        public void Done(byte token, ushort status, ushort command, long rowCount)
        {
            Byte(token);
            UShort(status);
            UShort(command);
            Long(rowCount);
        }

        public void Error(SqlError error)
        {
            string message = error.Message.Length > 4000 ? error.Message.Substring(0, 4000) : error.Message;
            Byte(0xAA);
            UShort(4 + 1 + 1 + 2 + message.Length * 2 + 1 + 1 + 4);
            Int(error.Number);
            Byte(error.State);
            Byte(error.Class);
            UsVarChar(message);
            BVarChar(""); // server name (SqlClient shows its own)
            BVarChar(""); // procedure name
            // The line number is always 1 here, while SQL Server sends the line of the batch or
            // procedure where the error was raised.
            Int(1); // line number
        }

        public void EnvChange(byte type, string newValue, string oldValue)
        {
            Byte(0xE3);
            UShort(3 + newValue.Length * 2 + oldValue.Length * 2);
            Byte(type);
            BVarChar(newValue);
            BVarChar(oldValue);
        }

        public void EnvChangeBytes(byte type, byte[] newValue, byte[] oldValue)
        {
            Byte(0xE3);
            UShort(3 + newValue.Length + oldValue.Length);
            Byte(type);
            Byte(newValue.Length);
            Bytes(newValue);
            Byte(oldValue.Length);
            Bytes(oldValue);
        }

        /// <summary>LOGINACK: T-SQL interface, TDS 7.4 (0x74000004, what SqlClient asks for), program name and version.</summary>
        public void LoginAck()
        {
            const string program = "SQL Server stand-in";
            Byte(0xAD);
            UShort(1 + 4 + 1 + program.Length * 2 + 4);
            Byte(1);
            Bytes(new byte[] { 0x74, 0x00, 0x00, 0x04 });
            BVarChar(program);
            // The version bytes are fixed here, while SQL Server reports its own build in
            // LOGINACK.
            Bytes(new byte[] { 11, 0, 0x0B, 0xB8 });
        }

        /// <summary>One engine result: COLMETADATA + ROWs + DONE(count), or only DONE(count) for a row count.</summary>
        public void Result(SqlResult result, byte doneToken)
        {
            if (result.Columns != null && result.Columns.Count > 0)
            {
                TdsType[] types = new TdsType[result.Columns.Count];
                Byte(0x81);
                UShort(types.Length);
                for (int i = 0; i < types.Length; i++)
                {
                    types[i] = TdsType.ForColumn(result.Columns[i], result.Rows, i);
                    Int(0); // user type
                    // Every column is flagged nullable with user type 0, while SQL Server sets
                    // these flags from each column's real nullability and type.
                    UShort(0x0001); // nullable
                    types[i].WriteInfo(this);
                    BVarChar(result.Columns[i].Name);
                }
                foreach (object[] row in result.Rows)
                {
                    Byte(0xD1);
                    for (int i = 0; i < types.Length; i++)
                        types[i].WriteValue(this, row[i]);
                }
                Done(doneToken, TdsConnection.DoneMore | TdsConnection.DoneCount, 0xC1, result.Rows.Count);
            }
            else if (result.RowsAffected >= 0)
                Done(doneToken, TdsConnection.DoneMore | TdsConnection.DoneCount, 0xC3, result.RowsAffected);
        }

        public void ReturnStatus(int status)
        {
            Byte(0x79);
            Int(status);
        }

        /// <summary>RETURNVALUE of an output parameter, sent with the type the client declared for it.</summary>
        public void ReturnValue(int ordinal, string name, TdsType type, object value)
        {
            Byte(0xAC);
            UShort(ordinal);
            BVarChar(name);
            Byte(0x01); // output parameter
            Int(0); // user type
            UShort(0x0001); // nullable
            type.WriteInfo(this);
            type.WriteValue(this, value);
        }
    }

    /// <summary>Reads a request message.</summary>
    internal class TdsReader
    {
        private readonly byte[] data;
        private int position;

        public TdsReader(byte[] data, int position)
        {
            this.data = data;
            this.position = position;
        }

        public bool AtEnd { get { return position >= data.Length; } }
        public byte Peek() { return data[position]; }
        public byte Byte() { return data[position++]; }
        public int UShort() { position += 2; return BitConverter.ToUInt16(data, position - 2); }
        public int Int() { position += 4; return BitConverter.ToInt32(data, position - 4); }
        public long Long() { position += 8; return BitConverter.ToInt64(data, position - 8); }

        public byte[] Bytes(int count)
        {
            byte[] result = new byte[count];
            Buffer.BlockCopy(data, position, result, 0, count);
            position += count;
            return result;
        }

        public string Unicode(int chars) { return Encoding.Unicode.GetString(Bytes(chars * 2)); }
    }

    /// <summary>A TDS TYPE_INFO: the type byte with its length, precision/scale and collation.</summary>
    internal class TdsType
    {
        private const byte IntN = 0x26, BitN = 0x68, FloatN = 0x6D, MoneyN = 0x6E, DateTimeN = 0x6F, DecimalN = 0x6A,
            NumericN = 0x6C, Guid = 0x24, Date = 0x28, DateTime2 = 0x2A, NVarChar = 0xE7, NChar = 0xEF,
            VarChar = 0xA7, Char = 0xAF, VarBinary = 0xA5, Binary = 0xAD, NText = 0x63, Text = 0x23, Image = 0x22;
        private const int Max = 0xFFFF;
        private static readonly DateTime Base1900 = new DateTime(1900, 1, 1);
        private static readonly Encoding Ansi = Encoding.GetEncoding(1252);

        private byte type;
        private int maxLength;
        private byte precision;
        private byte scale;
        private byte[] collation;

        #region Type info
        public static TdsType Read(TdsReader reader)
        {
            TdsType t = new TdsType();
            t.type = reader.Byte();
            switch (t.type)
            {
                case IntN: case BitN: case FloatN: case MoneyN: case DateTimeN: case Guid:
                    t.maxLength = reader.Byte();
                    break;
                case DecimalN: case NumericN:
                    t.maxLength = reader.Byte();
                    t.precision = reader.Byte();
                    t.scale = reader.Byte();
                    break;
                case DateTime2:
                    t.scale = reader.Byte();
                    break;
                case Date:
                    break;
                case NVarChar: case NChar: case VarChar: case Char:
                    t.maxLength = reader.UShort();
                    t.collation = reader.Bytes(5);
                    break;
                case VarBinary: case Binary:
                    t.maxLength = reader.UShort();
                    break;
                case NText: case Text:
                    t.maxLength = reader.Int();
                    t.collation = reader.Bytes(5);
                    break;
                case Image:
                    t.maxLength = reader.Int();
                    break;
                // Only the type bytes listed above are accepted, and any other raises error 8009.
                // SQL Server also accepts types such as time, datetimeoffset, xml, sql_variant and
                // table-valued parameters.
                default:
                    throw new SqlError(8009, 16, string.Format("The incoming TDS RPC protocol stream is incorrect: data type 0x{0:X2} is not supported.", t.type));
            }
            return t;
        }

        public void WriteInfo(TdsBuffer buffer)
        {
            if (type == NText || type == Text || type == Image)
            {
                // Only reached for output parameters: answered as the (max) type of the same kind.
                type = type == Image ? VarBinary : type == Text ? VarChar : NVarChar;
                maxLength = Max;
            }
            buffer.Byte(type);
            switch (type)
            {
                case DecimalN: case NumericN:
                    buffer.Byte(17);
                    buffer.Byte(precision);
                    buffer.Byte(scale);
                    break;
                case DateTime2:
                    buffer.Byte(scale);
                    break;
                case Date:
                    break;
                case NVarChar: case NChar: case VarChar: case Char:
                    buffer.UShort(maxLength);
                    buffer.Bytes(collation ?? TdsBuffer.Collation);
                    break;
                case VarBinary: case Binary:
                    buffer.UShort(maxLength);
                    break;
                default:
                    buffer.Byte(maxLength);
                    break;
            }
        }

        /// <summary>The engine's name for this type.</summary>
        public SqlColumnType ColumnType
        {
            get
            {
                switch (type)
                {
                    case IntN: return maxLength == 1 ? SqlColumnType.TinyInt : maxLength == 2 ? SqlColumnType.SmallInt : maxLength == 4 ? SqlColumnType.Int : SqlColumnType.BigInt;
                    case BitN: return SqlColumnType.Bit;
                    case FloatN: return SqlColumnType.Float;
                    case MoneyN: case DecimalN: case NumericN: return SqlColumnType.Decimal;
                    case DateTimeN: case DateTime2: case Date: return SqlColumnType.DateTime;
                    case Guid: return SqlColumnType.UniqueIdentifier;
                    case VarBinary: case Binary: case Image: return SqlColumnType.VarBinary;
                    default: return SqlColumnType.NVarChar;
                }
            }
        }

        /// <summary>The TDS type a result column goes out as; decimal scale and string length follow the values.</summary>
        public static TdsType ForColumn(SqlColumn column, List<object[]> rows, int ordinal)
        {
            TdsType t = new TdsType();
            switch (column.Type)
            {
                case SqlColumnType.Int: t.type = IntN; t.maxLength = 4; break;
                case SqlColumnType.BigInt: t.type = IntN; t.maxLength = 8; break;
                case SqlColumnType.SmallInt: t.type = IntN; t.maxLength = 2; break;
                case SqlColumnType.TinyInt: t.type = IntN; t.maxLength = 1; break;
                case SqlColumnType.Bit: t.type = BitN; t.maxLength = 1; break;
                case SqlColumnType.Float: t.type = FloatN; t.maxLength = 8; break;
                case SqlColumnType.DateTime: t.type = DateTimeN; t.maxLength = 8; break;
                case SqlColumnType.UniqueIdentifier: t.type = Guid; t.maxLength = 16; break;
                case SqlColumnType.Decimal:
                    t.type = DecimalN;
                    // Decimal columns always go out with precision 38, and the scale is the
                    // largest one found among the values. SQL Server sends the column's declared
                    // precision and scale instead.
                    t.precision = 38;
                    foreach (object[] row in rows)
                        if (!IsNull(row[ordinal]))
                            t.scale = Math.Max(t.scale, (byte)((decimal.GetBits(ToDecimal(row[ordinal]))[3] >> 16) & 0xFF));
                    break;
                case SqlColumnType.VarBinary:
                    t.type = VarBinary;
                    t.maxLength = Length(column.Length, rows, ordinal, 8000, v => ((byte[])v).Length);
                    break;
                default:
                    // Any other column type, including what SQL Server would send as varchar or
                    // char, goes out as nvarchar. Its length is widened to the longest value
                    // rather than the declared size.
                    t.type = NVarChar;
                    t.maxLength = Length(column.Length, rows, ordinal, 4000, v => ToText(v).Length);
                    if (t.maxLength != Max)
                        t.maxLength *= 2;
                    break;
            }
            return t;
        }

        /// <summary>For an output parameter the client did not send (the engine named another one).</summary>
        public static TdsType ForParameter(SqlParameterValue parameter)
        {
            SqlColumn column = new SqlColumn();
            column.Type = parameter.Type;
            return ForColumn(column, new List<object[]> { new object[] { parameter.Value } }, 0);
        }

        /// <summary>Declared length, widened to the longest value; Max (PLP) above the limit or for -1.</summary>
        private static int Length(int declared, List<object[]> rows, int ordinal, int limit, Func<object, int> length)
        {
            int longest = Math.Max(1, declared);
            foreach (object[] row in rows)
                if (!IsNull(row[ordinal]))
                    longest = Math.Max(longest, length(row[ordinal]));
            return declared == -1 || longest > limit ? Max : longest;
        }
        #endregion

        #region Values
        public object ReadValue(TdsReader reader)
        {
            switch (type)
            {
                case NVarChar: case NChar: case VarChar: case Char: case VarBinary: case Binary:
                    {
                        byte[] bytes;
                        if (maxLength == Max)
                            bytes = ReadPlp(reader);
                        else
                        {
                            int length = reader.UShort();
                            bytes = length == 0xFFFF ? null : reader.Bytes(length);
                        }
                        return Decode(bytes);
                    }
                case NText: case Text: case Image:
                    {
                        int length = reader.Int();
                        return Decode(length == -1 ? null : reader.Bytes(length));
                    }
            }
            int size = reader.Byte();
            if (size == 0)
                return DBNull.Value;
            byte[] value = reader.Bytes(size);
            switch (type)
            {
                case IntN:
                    return size == 1 ? (object)value[0] : size == 2 ? (object)BitConverter.ToInt16(value, 0) : size == 4 ? (object)BitConverter.ToInt32(value, 0) : BitConverter.ToInt64(value, 0);
                case BitN:
                    return value[0] != 0;
                case FloatN:
                    return size == 4 ? BitConverter.ToSingle(value, 0) : BitConverter.ToDouble(value, 0);
                case MoneyN:
                    return (size == 4 ? BitConverter.ToInt32(value, 0) : ((long)BitConverter.ToInt32(value, 0) << 32) | BitConverter.ToUInt32(value, 4)) / 10000m;
                case DateTimeN:
                    if (size == 4)
                        return Base1900.AddDays(BitConverter.ToUInt16(value, 0)).AddMinutes(BitConverter.ToUInt16(value, 2));
                    return Base1900.AddDays(BitConverter.ToInt32(value, 0)).AddTicks((long)Math.Round(BitConverter.ToUInt32(value, 4) * (TimeSpan.TicksPerSecond / 300.0)));
                case DecimalN: case NumericN:
                    {
                        int[] magnitude = new int[4];
                        for (int i = 0; i < (size - 1) / 4; i++)
                            magnitude[i] = BitConverter.ToInt32(value, 1 + i * 4);
                        return new SqlDecimal(precision, scale, value[0] == 1, magnitude).Value;
                    }
                case Guid:
                    return new System.Guid(value);
                case Date:
                    return new DateTime(DateDays(value, 0) * TimeSpan.TicksPerDay);
                default: // DateTime2: time in 10^-scale seconds (3 to 5 bytes), then days since 0001-01-01 (3 bytes)
                    {
                        long units = 0;
                        for (int i = size - 4; i >= 0; i--)
                            units = (units << 8) | value[i];
                        for (int i = scale; i < 7; i++)
                            units *= 10;
                        return new DateTime(DateDays(value, size - 3) * TimeSpan.TicksPerDay + units);
                    }
            }
        }

        private static long DateDays(byte[] value, int offset)
        {
            return value[offset] | (value[offset + 1] << 8) | (value[offset + 2] << 16);
        }

        private static byte[] ReadPlp(TdsReader reader)
        {
            if (reader.Long() == -1)
                return null;
            MemoryStream bytes = new MemoryStream();
            for (int chunk = reader.Int(); chunk != 0; chunk = reader.Int())
                bytes.Write(reader.Bytes(chunk), 0, chunk);
            return bytes.ToArray();
        }

        private object Decode(byte[] bytes)
        {
            if (bytes == null)
                return DBNull.Value;
            switch (type)
            {
                case VarBinary: case Binary: case Image: return bytes;
                case VarChar: case Char: case Text: return Ansi.GetString(bytes);
                default: return Encoding.Unicode.GetString(bytes);
            }
        }

        public void WriteValue(TdsBuffer buffer, object value)
        {
            bool isNull = IsNull(value);
            switch (type)
            {
                case NVarChar: case NChar: case VarChar: case Char: case VarBinary: case Binary:
                    {
                        byte[] bytes = isNull ? null : type == VarBinary || type == Binary ? (byte[])value
                            : (type == VarChar || type == Char ? Ansi : Encoding.Unicode).GetBytes(ToText(value));
                        if (maxLength == Max)
                        {
                            buffer.Long(bytes == null ? -1 : bytes.Length);
                            if (bytes == null)
                                return;
                            if (bytes.Length > 0)
                            {
                                buffer.Int(bytes.Length);
                                buffer.Bytes(bytes);
                            }
                            buffer.Int(0);
                        }
                        else
                        {
                            buffer.UShort(bytes == null ? 0xFFFF : bytes.Length);
                            if (bytes != null)
                                buffer.Bytes(bytes);
                        }
                        return;
                    }
            }
            if (isNull)
            {
                buffer.Byte(0);
                return;
            }
            switch (type)
            {
                case IntN:
                    buffer.Byte(maxLength);
                    byte[] integer = BitConverter.GetBytes(value is bool ? ((bool)value ? 1L : 0L) : Convert.ToInt64(value, CultureInfo.InvariantCulture));
                    buffer.Bytes(integer.Length == maxLength ? integer : SubArray(integer, maxLength));
                    break;
                case BitN:
                    buffer.Byte(1);
                    buffer.Byte(ToBoolean(value) ? 1 : 0);
                    break;
                case FloatN:
                    buffer.Byte(maxLength);
                    double number = Convert.ToDouble(value, CultureInfo.InvariantCulture);
                    buffer.Bytes(maxLength == 4 ? BitConverter.GetBytes((float)number) : BitConverter.GetBytes(number));
                    break;
                case MoneyN:
                    buffer.Byte(maxLength);
                    long money = (long)(ToDecimal(value) * 10000m);
                    if (maxLength == 8)
                        buffer.Int((int)(money >> 32));
                    buffer.Int((int)money);
                    break;
                case DateTimeN:
                    {
                        DateTime time = Convert.ToDateTime(value, CultureInfo.InvariantCulture);
                        int days = (time.Date - Base1900).Days;
                        long ticks300 = (long)Math.Round(time.TimeOfDay.Ticks * 300.0 / TimeSpan.TicksPerSecond);
                        if (ticks300 >= 300L * 86400)
                        {
                            days++;
                            ticks300 = 0;
                        }
                        buffer.Byte(8);
                        buffer.Int(days);
                        buffer.Int((int)ticks300);
                        break;
                    }
                case DecimalN: case NumericN:
                    {
                        SqlDecimal number2 = new SqlDecimal(ToDecimal(value));
                        number2 = SqlDecimal.AdjustScale(number2, scale - number2.Scale, true);
                        buffer.Byte(17);
                        buffer.Byte(number2.IsPositive ? 1 : 0);
                        foreach (int part in number2.Data)
                            buffer.Int(part);
                        break;
                    }
                case Guid:
                    buffer.Byte(16);
                    buffer.Bytes(value is System.Guid ? ((System.Guid)value).ToByteArray() : value is byte[] ? (byte[])value : new System.Guid(value.ToString()).ToByteArray());
                    break;
                default: // Date, DateTime2
                    {
                        DateTime time = Convert.ToDateTime(value, CultureInfo.InvariantCulture);
                        byte[] days = SubArray(BitConverter.GetBytes(time.Ticks / TimeSpan.TicksPerDay), 3);
                        if (type == Date)
                        {
                            buffer.Byte(3);
                            buffer.Bytes(days);
                            break;
                        }
                        long units = time.TimeOfDay.Ticks;
                        for (int i = scale; i < 7; i++)
                            units /= 10;
                        int timeLength = scale <= 2 ? 3 : scale <= 4 ? 4 : 5;
                        buffer.Byte(timeLength + 3);
                        buffer.Bytes(SubArray(BitConverter.GetBytes(units), timeLength));
                        buffer.Bytes(days);
                        break;
                    }
            }
        }

        private static byte[] SubArray(byte[] bytes, int count)
        {
            byte[] result = new byte[count];
            Buffer.BlockCopy(bytes, 0, result, 0, count);
            return result;
        }

        private static bool IsNull(object value)
        {
            return value == null || value is DBNull;
        }

        private static string ToText(object value)
        {
            return value as string ?? (value is DateTime ? ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture)
                : Convert.ToString(value, CultureInfo.InvariantCulture));
        }

        private static decimal ToDecimal(object value)
        {
            return Convert.ToDecimal(value, CultureInfo.InvariantCulture);
        }

        private static bool ToBoolean(object value)
        {
            string text = value as string;
            if (text != null)
                return text == "1" || text.Equals("true", StringComparison.OrdinalIgnoreCase);
            return Convert.ToInt64(value, CultureInfo.InvariantCulture) != 0;
        }
        #endregion
    }
}
