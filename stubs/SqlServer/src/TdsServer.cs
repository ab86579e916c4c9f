// SQL Server stand-in (stubs/SqlServer): stands in for the network side of Microsoft SQL Server, the TDS 7.4
// protocol as the framework's own SqlClient (Mono's System.Data) speaks it: pre-login without encryption, login
// with a SQL login, SQL batches, RPC calls (stored procedures and sp_executesql), transaction manager requests and
// attention. The statements themselves go to the engine (SqlEngine*.cs). Only what SqlClient and the project use.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SqlServerStandIn
{
    /// <summary>Listens on one address and port; each connection is served on its own thread.</summary>
    public class TdsServer
    {
        private readonly SqlEngine engine;
        private readonly TcpListener listener;
        private int lastSpid = 50;
        private long lastTransactionId;

        public TdsServer(SqlEngine engine, IPAddress address, int port)
        {
            this.engine = engine;
            listener = new TcpListener(address, port);
        }

        /// <summary>The port listened on (the one given, or the one the system chose for port 0).</summary>
        public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

        public void Start()
        {
            listener.Start();
            Thread acceptThread = new Thread(AcceptLoop);
            acceptThread.IsBackground = true;
            acceptThread.Start();
        }

        public void Stop()
        {
            listener.Stop();
        }

        private void AcceptLoop()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return; // listener stopped
                }
                TdsConnection connection = new TdsConnection(engine, client, Interlocked.Increment(ref lastSpid), this);
                Thread thread = new Thread(connection.Run);
                thread.IsBackground = true;
                thread.Start();
            }
        }

        /// <summary>A new 8-byte transaction descriptor, unique on this server (0 means none).</summary>
        internal long NewTransactionId()
        {
            return Interlocked.Increment(ref lastTransactionId);
        }
    }

    /// <summary>One client connection: reads its TDS messages and answers each with a token stream.</summary>
    internal class TdsConnection
    {
        // TDS message types (packet header byte 0).
        private const byte SqlBatchMessage = 0x01, RpcMessage = 0x03, ReplyMessage = 0x04, AttentionMessage = 0x06,
            Login7Message = 0x10, TransactionManagerMessage = 0x0E, PreLoginMessage = 0x12;
        // DONE status bits.
        internal const ushort DoneFinal = 0x00, DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10, DoneAttention = 0x20;
        // ENVCHANGE types.
        private const byte EnvDatabase = 1, EnvPacketSize = 4, EnvCollation = 7, EnvBeginTransaction = 8,
            EnvCommitTransaction = 9, EnvRollbackTransaction = 10;
        /// <summary>Well-known RPC ProcIDs SqlClient sends instead of a name.</summary>
        private const int ProcIdExecuteSql = 10;

        private readonly SqlEngine engine;
        private readonly TcpClient client;
        private readonly int spid;
        private readonly TdsServer server;
        private NetworkStream stream;
        private int packetSize = 4096;
        private SqlSession session;
        private string userName;
        private string loginDatabase;
        private long transactionId;

        internal TdsConnection(SqlEngine engine, TcpClient client, int spid, TdsServer server)
        {
            this.engine = engine;
            this.client = client;
            this.spid = spid;
            this.server = server;
        }

        public void Run()
        {
            try
            {
                stream = client.GetStream();
                while (true)
                {
                    byte type, status;
                    byte[] message = ReadMessage(out type, out status);
                    if (message == null)
                        return;
                    if (session == null && type != PreLoginMessage && type != Login7Message)
                        return; // nothing but the handshake before login
                    if ((status & 0x08) != 0)
                        ResetConnection();
                    switch (type)
                    {
                        case PreLoginMessage: PreLogin(); break;
                        case Login7Message: if (!Login(message)) return; break;
                        case SqlBatchMessage: SqlBatch(message); break;
                        case RpcMessage: Rpc(message); break;
                        case TransactionManagerMessage: TransactionRequest(message); break;
                        case AttentionMessage: Attention(); break;
                        default: return;
                    }
                }
            }
            catch (IOException) { }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
            catch (Exception e)
            {
                Console.Error.WriteLine("SqlServer stand-in: connection {0} ended: {1}", spid, e);
            }
            finally
            {
                if (session != null)
                    session.Dispose();
                client.Close();
            }
        }

        #region Messages
        /// <summary>Reads one message (all packets up to end-of-message); null when the client has gone.</summary>
        private byte[] ReadMessage(out byte type, out byte status)
        {
            type = 0;
            status = 0;
            MemoryStream message = new MemoryStream();
            byte[] header = new byte[8];
            bool first = true;
            while (true)
            {
                if (!ReadFully(header, 8))
                    return null;
                if (first)
                {
                    type = header[0];
                    status = header[1];
                    first = false;
                }
                int length = (header[2] << 8) | header[3];
                byte[] data = new byte[Math.Max(0, length - 8)];
                if (!ReadFully(data, data.Length))
                    return null;
                message.Write(data, 0, data.Length);
                if ((header[1] & 0x01) != 0)
                    return message.ToArray();
            }
        }

        private bool ReadFully(byte[] buffer, int count)
        {
            int done = 0;
            while (done < count)
            {
                int read = stream.Read(buffer, done, count - done);
                if (read <= 0)
                    return false;
                done += read;
            }
            return true;
        }

        /// <summary>Sends a reply message split into packets of the negotiated size.</summary>
        private void Send(TdsBuffer reply)
        {
            byte[] data = reply.ToArray();
            int offset = 0;
            byte packetId = 1;
            do
            {
                int chunk = Math.Min(packetSize - 8, data.Length - offset);
                bool last = offset + chunk >= data.Length;
                byte[] packet = new byte[chunk + 8];
                packet[0] = ReplyMessage;
                packet[1] = (byte)(last ? 0x01 : 0x00);
                packet[2] = (byte)((chunk + 8) >> 8);
                packet[3] = (byte)(chunk + 8);
                packet[4] = (byte)(spid >> 8);
                packet[5] = (byte)spid;
                packet[6] = packetId++;
                Buffer.BlockCopy(data, offset, packet, 8, chunk);
                stream.Write(packet, 0, packet.Length);
                offset += chunk;
            } while (offset < data.Length);
            stream.Flush();
        }

        /// <summary>Skips the ALL_HEADERS block (total length first) that starts batch, RPC and TM requests.</summary>
        private static int SkipAllHeaders(byte[] message)
        {
            return message.Length >= 4 ? BitConverter.ToInt32(message, 0) : 0;
        }
        #endregion

        #region Pre-login and login
        /// <summary>Answers PRELOGIN: version, ENCRYPT_NOT_SUP (no TLS at all), no MARS.</summary>
        private void PreLogin()
        {
            TdsBuffer reply = new TdsBuffer();
            // Option table: token, offset (big-endian), length (big-endian); 3 options + terminator = 16 bytes.
            reply.Bytes(new byte[] { 0x00, 0, 16, 0, 6, 0x01, 0, 22, 0, 1, 0x04, 0, 23, 0, 1, 0xFF });
            // The fixed version is reported whatever client connects. A real server reports its
            // own build here.
            reply.Bytes(new byte[] { 11, 0, 0x0B, 0xB8, 0, 0 }); // version 11.0.3000
            reply.Byte(2); // ENCRYPT_NOT_SUP
            reply.Byte(0); // MARS off
            Send(reply);
        }

        /// <summary>Checks LOGIN7 (SQL login only) and opens a session on its database; false closes the connection.</summary>
        private bool Login(byte[] message)
        {
            int requestedPacketSize = BitConverter.ToInt32(message, 8);
            bool integratedSecurity = (message[25] & 0x80) != 0 || BitConverter.ToUInt16(message, 80) > 0;
            userName = LoginString(message, 40);
            string password = LoginPassword(message, 44);
            loginDatabase = LoginString(message, 68);
            if (loginDatabase.Length == 0)
                loginDatabase = "master";

            TdsBuffer reply = new TdsBuffer();
            if (integratedSecurity)
            {
                // No Windows domain here: integrated security cannot be checked (README).
                reply.Error(new SqlError(18452, 14, "Login failed. The login is from an untrusted domain and cannot be used with Windows authentication."));
                reply.Done(0xFD, DoneError, 0, 0);
                Send(reply);
                return false;
            }
            try
            {
                if (!engine.CheckLogin(userName, password))
                    throw LoginFailed();
                session = engine.OpenSession(loginDatabase);
            }
            catch (Exception e)
            {
                SqlError error = AsSqlError(e);
                reply.Error(error);
                if (error.Number != 18456)
                    reply.Error(LoginFailed());
                reply.Done(0xFD, DoneError, 0, 0);
                Send(reply);
                return false;
            }

            int oldPacketSize = packetSize;
            packetSize = Math.Max(512, Math.Min(32767, requestedPacketSize == 0 ? 4096 : requestedPacketSize));
            reply.EnvChange(EnvDatabase, session.Database, "master");
            reply.EnvChangeBytes(EnvCollation, TdsBuffer.Collation, new byte[0]);
            reply.LoginAck();
            reply.EnvChange(EnvPacketSize, packetSize.ToString(), oldPacketSize.ToString());
            reply.Done(0xFD, DoneFinal, 0, 0);
            int negotiated = packetSize;
            packetSize = oldPacketSize; // the login reply still goes out in the old packet size
            Send(reply);
            packetSize = negotiated;
            return true;
        }

        private SqlError LoginFailed()
        {
            SqlError error = new SqlError(18456, 14, "Login failed for user '" + userName + "'.");
            return error;
        }

        private static string LoginString(byte[] message, int field)
        {
            int offset = BitConverter.ToUInt16(message, field);
            int chars = BitConverter.ToUInt16(message, field + 2);
            return Encoding.Unicode.GetString(message, offset, chars * 2);
        }

        /// <summary>LOGIN7 sends the password with each byte's nibbles swapped and XORed with 0xA5.</summary>
        private static string LoginPassword(byte[] message, int field)
        {
            int offset = BitConverter.ToUInt16(message, field);
            int chars = BitConverter.ToUInt16(message, field + 2);
            byte[] plain = new byte[chars * 2];
            for (int i = 0; i < plain.Length; i++)
            {
                int b = message[offset + i] ^ 0xA5;
                plain[i] = (byte)(((b & 0x0F) << 4) | (b >> 4));
            }
            return Encoding.Unicode.GetString(plain);
        }

        /// <summary>A pooled connection handed out again: back to the login's database, open transaction rolled back.</summary>
        private void ResetConnection()
        {
            // The session is replaced only when a transaction is open or the database differs from
            // the login's. Otherwise the session carries over unchanged, whereas SQL Server clears
            // session state on every reset.
            if (session.InTransaction || !string.Equals(session.Database, loginDatabase, StringComparison.OrdinalIgnoreCase))
            {
                session.Dispose();
                session = null;
                session = engine.OpenSession(loginDatabase);
                transactionId = 0;
            }
        }
        #endregion

        #region Requests
        private void SqlBatch(byte[] message)
        {
            int offset = SkipAllHeaders(message);
            string sql = Encoding.Unicode.GetString(message, offset, message.Length - offset);
            TdsBuffer reply = new TdsBuffer();
            bool wasInTransaction = session.InTransaction;
            string database = session.Database;
            SqlError error = null;
            try
            {
                foreach (SqlResult result in session.ExecuteBatch(sql))
                    reply.Result(result, 0xFD);
            }
            catch (Exception e)
            {
                error = AsSqlError(e);
            }
            SessionChanges(reply, wasInTransaction, database, EnvCommitTransaction);
            if (error != null)
                reply.Error(error);
            reply.Done(0xFD, error != null ? DoneError : DoneFinal, 0, 0);
            Send(reply);
        }

        /// <summary>One or more RPC calls (separated by 0x80/0xFF): name or ProcID, option flags, parameters.</summary>
        private void Rpc(byte[] message)
        {
            TdsReader reader = new TdsReader(message, SkipAllHeaders(message));
            TdsBuffer reply = new TdsBuffer();
            while (true)
            {
                string name;
                int nameLength = reader.UShort();
                if (nameLength == 0xFFFF)
                {
                    int procId = reader.UShort();
                    // Only ProcID 10 is known here. Other well-known ProcIDs, such as sp_prepare
                    // or sp_execute, become "#n" names that Procedure rejects with error 2812. SQL
                    // Server runs those procedures.
                    name = procId == ProcIdExecuteSql ? "sp_executesql" : "#" + procId;
                }
                else
                    name = reader.Unicode(nameLength);
                reader.UShort(); // option flags
                List<SqlParameterValue> parameters = new List<SqlParameterValue>();
                List<TdsType> types = new List<TdsType>();
                while (!reader.AtEnd && reader.Peek() != 0x80 && reader.Peek() != 0xFF)
                {
                    SqlParameterValue parameter = new SqlParameterValue();
                    parameter.Name = reader.Unicode(reader.Byte());
                    if (parameter.Name.Length == 0 && name == "sp_executesql" && parameters.Count < 2)
                        parameter.Name = parameters.Count == 0 ? "@stmt" : "@params";
                    parameter.IsOutput = (reader.Byte() & 0x01) != 0;
                    TdsType type = TdsType.Read(reader);
                    parameter.Type = type.ColumnType;
                    parameter.Value = type.ReadValue(reader);
                    parameters.Add(parameter);
                    types.Add(type);
                }
                bool more = !reader.AtEnd;
                if (more)
                    reader.Byte();
                Procedure(reply, name, parameters, types, more);
                if (!more)
                    break;
            }
            Send(reply);
        }

        private void Procedure(TdsBuffer reply, string name, List<SqlParameterValue> parameters, List<TdsType> types, bool more)
        {
            bool wasInTransaction = session.InTransaction;
            string database = session.Database;
            SqlError error = null;
            try
            {
                if (name.StartsWith("#"))
                    throw new SqlError(2812, 16, "Could not find stored procedure '" + name + "'.");
                SqlProcedureResult result = session.ExecuteProcedure(name, parameters);
                foreach (SqlResult set in result.Results)
                    reply.Result(set, 0xFF);
                reply.ReturnStatus(result.ReturnStatus);
                foreach (SqlParameterValue output in result.OutputParameters)
                {
                    int ordinal = parameters.FindIndex(p => string.Equals(p.Name, output.Name, StringComparison.OrdinalIgnoreCase));
                    TdsType type = ordinal >= 0 ? types[ordinal] : TdsType.ForParameter(output);
                    reply.ReturnValue(ordinal < 0 ? 0 : ordinal, output.Name, type, output.Value);
                }
            }
            catch (Exception e)
            {
                error = AsSqlError(e);
            }
            SessionChanges(reply, wasInTransaction, database, EnvCommitTransaction);
            if (error != null)
                reply.Error(error);
            reply.Done(0xFE, (ushort)((error != null ? DoneError : DoneFinal) | (more ? DoneMore : 0)), 0, 0);
        }

        /// <summary>Transaction manager request: 5 begin, 7 commit, 8 rollback (SqlTransaction's calls).</summary>
        private void TransactionRequest(byte[] message)
        {
            TdsReader reader = new TdsReader(message, SkipAllHeaders(message));
            // Only the request type is read. A begin request's isolation level and transaction
            // name are ignored here, unlike SQL Server. Save points and the distributed
            // transaction requests fall to the default case with error 40000.
            int request = reader.UShort();
            TdsBuffer reply = new TdsBuffer();
            bool wasInTransaction = session.InTransaction;
            SqlError error = null;
            try
            {
                switch (request)
                {
                    case 5: session.BeginTransaction(); break;
                    case 7: session.Commit(); break;
                    case 8: session.Rollback(); break;
                    default: throw new SqlError(40000, 16, "Transaction request " + request + " is not supported.");
                }
            }
            catch (Exception e)
            {
                error = AsSqlError(e);
            }
            SessionChanges(reply, wasInTransaction, session.Database, request == 8 ? EnvRollbackTransaction : EnvCommitTransaction);
            if (error != null)
                reply.Error(error);
            reply.Done(0xFD, error != null ? DoneError : DoneFinal, 0, 0);
            Send(reply);
        }

        /// <summary>The client cancelled: acknowledge with DONE(ATTN); the request before it has been answered already.</summary>
        private void Attention()
        {
            TdsBuffer reply = new TdsBuffer();
            reply.Done(0xFD, DoneAttention, 0, 0);
            Send(reply);
        }

        /// <summary>ENVCHANGE tokens for what a request changed in the session: transaction begun/ended, database.</summary>
        private void SessionChanges(TdsBuffer reply, bool wasInTransaction, string database, byte endType)
        {
            if (!wasInTransaction && session.InTransaction)
            {
                transactionId = server.NewTransactionId();
                reply.EnvChangeBytes(EnvBeginTransaction, BitConverter.GetBytes(transactionId), new byte[0]);
            }
            else if (wasInTransaction && !session.InTransaction)
            {
                reply.EnvChangeBytes(endType, new byte[0], BitConverter.GetBytes(transactionId));
                transactionId = 0;
            }
            if (!string.Equals(database, session.Database, StringComparison.Ordinal))
                reply.EnvChange(EnvDatabase, session.Database, database);
        }

        /// <summary>Engine errors go out as they are; anything else as a general error, and on the console.</summary>
        private SqlError AsSqlError(Exception e)
        {
            SqlError error = e as SqlError;
            if (error != null)
                return error;
            Console.Error.WriteLine("SqlServer stand-in: connection {0}: {1}", spid, e);
            return new SqlError(50000, 16, e.Message);
        }
        #endregion
    }
}
