/*
 * Builds SQL Server or Oracle connection strings from a static connection-info object and runs the
 * service's database reads and writes through the connections it opens. ReadDBConfigFile fills
 * that static object from a plain or machine-GUID-encrypted XML file. Every query method switches
 * on the object's ConnectionType, so ReadDBConfigFile must be called first. Instance methods keep
 * their connection in mSQLConnection and static ones in a local, and most close and dispose it in
 * a finally block. InsertIntoDatabase filters event log entries into the DataSet built by
 * createtheDataset and bulk-copies them, while the rest call stored procedures or short queries.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.OracleClient;
using System.Xml;
using System.IO;
using WelneBex;
using BLPNASFilerHelper;
using LannoVia;
using System.Text;
using Welvatec.LTAuditor.NASFiler.BLPNASLogger;
using System.Collections;
using System.Security.Cryptography;

namespace BrateVio
{
    using System.Diagnostics;
    using System.Windows.Forms;

    /// <summary>
    /// This class is used for creating the connection for Oracle or SQL server database.
    /// It reads the settings from the database config file and also check if it is encrypded 
    /// or not and if encrypted then decrypt it and create the connection
    /// </summary>
    public partial class BLBDBInfoConfig
    {
        #region Fields
        /// <summary>
        /// Key bytes shared by GetEncryptedString and GetDecryptedString. Anything encrypted with
        /// them, such as the cisPassword values that GetCommonSettingsFromDB decrypts, can be read
        /// back only while this array is unchanged. RijndaelManaged accepts keys of 16, 24 or 32
        /// bytes, so the ASCII string must have one of those lengths or CreateEncryptor and
        /// CreateDecryptor throw.
        /// </summary>
        private static byte[] mbyteKey = Encoding.ASCII.GetBytes("<ENCRYPTION-KEY>");
        /// <summary>
        /// Initialization vector paired with mbyteKey. It must be identical for encryption and
        /// decryption. With RijndaelManaged's default 128-bit block size it must be exactly 16
        /// bytes.
        /// </summary>
        private static byte[] mbyteIV = Encoding.ASCII.GetBytes("NETAPPSRVCONNECT");
        /// <summary>
        /// Scratch buffer holding the input bytes of the latest encrypt or decrypt call. It is
        /// static, so both helpers and all their callers write the same field.
        /// </summary>
        private static byte[] mbyteInputByteArray;
        /// <summary>
        /// Single shared algorithm object. Both helpers create a fresh transform from it on each
        /// call and use its defaults of CBC mode and PKCS7 padding.
        /// </summary>
        private static RijndaelManaged mudoRijndaelManaged = new RijndaelManaged();
        /// <summary>
        /// Connection used by the instance methods. Each stores what OpenConnection returns here,
        /// and the methods with a finally block close, dispose and null it there, so a later call
        /// starts by overwriting it.
        /// </summary>
        private IDbConnection mSQLConnection;
        /// <summary>
        /// Connection settings loaded by ReadDBConfigFile, holding either a BLMDBConSQL or a
        /// BLMDBConOra. The query methods cast it to BLMDBConSQL in their SQL_SERVER branch, which
        /// relies on ConnectionType agreeing with the object's actual class. It is static, so every
        /// instance shares the settings loaded last.
        /// </summary>
        private static BLMDBConInfo mudoBLMDBConInfo;
        private static NASTraceLog udoTraceListener = null;
        /// <summary>
        /// Staging set for InsertIntoDatabase. It is built on that method's first call by
        /// createtheDataset and emptied of rows at the end of each call, so the schema is reused.
        /// </summary>
        private DataSet ldstemp;
        #endregion
        #region Constructor
        /// <summary>
        /// Runs once before the class is first used and attaches a NASTraceLog writing to
        /// NADBLog.txt to the global Trace.Listeners collection. Every method then logs through
        /// udoTraceListener.WriteLine, passing a NASAppSettings log flag as the first argument.
        /// </summary>
        static BLBDBInfoConfig()
        {
            udoTraceListener = new NASTraceLog("NADBLog.txt");
            Trace.Listeners.Add(udoTraceListener);
        }
        #endregion

        #region Methods

        /// <summary>
        /// This method is used for open the database connection .
        /// </summary>
        public static IDbConnection OpenConnection(BLMDBConInfo pudoConnInfo)
        {
            // Chooses the provider from pudoConnInfo.ConnectionType: SQL_SERVER casts to
            // BLMDBConSQL, and any other value is treated as Oracle and cast to BLMDBConOra. A
            // mismatch therefore throws InvalidCastException before any try block. The returned
            // connection is already open and the caller owns it and closes it. Open failures are
            // logged and rethrown, which is why every caller wraps this call in its own try.
            udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_DB, "BLBDBInfoConfig ::OpenConnection: Enter into the Method OpenConnection");

            StringBuilder udoSBuilder = null;
            SqlConnection udoSQLConnection = null;
            OracleConnection udoOracleConnection = null;

            // For a SQL Server entry with ServerName "db1", DatabaseName "Audit" and trusted type,
            // the builder ends as "Server=db1; Database=Audit; Integrated Security=SSPI". With SQL
            // authentication it ends "...; User ID=u; Password=p" instead.
            udoSBuilder = new StringBuilder();

            if (pudoConnInfo.ConnectionType == TELLENOREnumDBType.SQL_SERVER)
            {
                udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_DB, "BLBDBInfoConfig ::OpenConnection: Connection type is sql server 2005");

                BLMDBConSQL ludoDBConSQL = null;
                ludoDBConSQL = (BLMDBConSQL)pudoConnInfo;
                udoSBuilder.Append("Server=");
                udoSBuilder.Append(ludoDBConSQL.ServerName);
                udoSBuilder.Append("; Database=");
                udoSBuilder.Append(ludoDBConSQL.DatabaseName);
                // Only enmTrusted selects Windows integrated authentication and leaves the
                // credentials out. Every other enumConType value appends UserName and Password as
                // stored.
                if (ludoDBConSQL.ConnectionType == BLMDBConSQL.enumConType.enmTrusted)
                {
                    udoSBuilder.Append("; Integrated Security=SSPI");

                    udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_DB, "BLBDBInfoConfig ::OpenConnection:connection type is trusted");
                }
                else
                {
                    udoSBuilder.Append("; User ID=");
                    udoSBuilder.Append(ludoDBConSQL.UserName);
                    udoSBuilder.Append("; Password=");
                    udoSBuilder.Append(ludoDBConSQL.Password);
                }

                try
                {
                    udoSQLConnection = new SqlConnection(udoSBuilder.ToString());
                    udoSQLConnection.Open();

                    udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_DB, "BLBDBInfoConfig ::OpenConnection:Successfully open the sql Connection");
                    return udoSQLConnection;

                }
                catch (Exception outerEx)
                {
                    // The static EventLog.WriteEntry uses its first argument as the event source
                    // and 4071 as the event ID. SQL Server open failures therefore reach the
                    // Windows event log as well as the trace file, while the Oracle branch below
                    // writes only the trace.
                    EventLog.WriteEntry("BLBDBInfoConfig :: OpenConnection", "Error opening Sql Connection Exception: " + outerEx.ToString(), EventLogEntryType.Error, 4071);

                    udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_DB, "BLBDBInfoConfig ::OpenConnection:Error opening Sql Connection.Exception: " + outerEx.ToString());

                    // Rethrown so callers can react. InsertIntoDatabase, the bulk-insert methods
                    // and the getters catch it and return early with their failure value.
                    throw outerEx;
                }
            }
            else
            {
                udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_DB, "BLBDBInfoConfig ::OpenConnection: Connection type is Oracle");

                BLMDBConOra ludoDBConOra = null;
                ludoDBConOra = (BLMDBConOra)pudoConnInfo;

                // Oracle strings take the form "user id=U;data source=H;password=P", with
                // HostString as the data source name.
                udoSBuilder.Append("user id=");
                udoSBuilder.Append(ludoDBConOra.UserName);
                udoSBuilder.Append(";data source=");
                udoSBuilder.Append(ludoDBConOra.HostString);
                udoSBuilder.Append(";password=");
                udoSBuilder.Append(ludoDBConOra.Password);
                try
                {
                    udoOracleConnection = new OracleConnection(udoSBuilder.ToString());
                    udoOracleConnection.Open();

                    // Sets the session's NLS_DATE_FORMAT right after opening, so dates converted
                    // implicitly to or from text on this connection use two-digit month, two-digit
                    // day and four-digit year. The setting lasts only for this session, so it is
                    // reapplied on every Oracle connection returned. If it fails, the exception
                    // goes to the same catch as a failed open and is rethrown.
                    string lstrNVQuery = "ALTER SESSION SET NLS_DATE_FORMAT = \"MM-DD-YYYY\"";
                    OracleCommand ludoCommand = new OracleCommand(lstrNVQuery);
                    ludoCommand.Connection = udoOracleConnection;
                    ludoCommand.ExecuteNonQuery();

                    udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_DB, "BLBDBInfoConfig ::OpenConnection:Successfully open the Oracle Connection");
                    return udoOracleConnection;
                }
                catch (Exception outerEx)
                {
                    udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_DB, "BLBDBInfoConfig ::OpenConnection:Error opening Oracle Connection.Exception: " + outerEx.ToString());

                    throw outerEx;
                }
            }
        }

        /// <summary>
        /// This method is used for Reading the database config file and set the settings 
        /// into the Database Connection Info object
        /// </summary>
        public static bool ReadDBConfigFile(string strFileNameWithPath, bool IsUnencripted)
        {
            // Fills the static mudoBLMDBConInfo from a config file and reports whether a usable
            // MSSQL or ORA element was found. With IsUnencripted false it reads a machine GUID
            // from MachineID.xml beside the file and uses it to decrypt a .cfg file; otherwise it
            // loads the named file as plain XML. Every failure is logged and swallowed and gives
            // false. Several failure paths also replace the static with the empty BLMDBConSQL
            // created here.
            udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_DB, "BLBDBInfoConfig ::ReadFile: Enter into the Method ReadFile.IsUnencripted:" + IsUnencripted);

            bool lblnResult = false;
            XmlDocument udoXmlDocument = new XmlDocument();
            XmlElement udoXmlElement = null;
            XmlElement udoXmlRootElement = null;
            XmlTextReader udoXmlTextReader = null;
            BLMDBConSQL udoConSQL = new BLMDBConSQL();
            BLMDBConOra udoConOra = new BLMDBConOra();
            BLDMachineIDFile udoMachineIDFile = new BLDMachineIDFile();
            string lstrFilePath = null;
            Guid ludoEncryptionKey = new Guid();

            try
            {
                if (!IsUnencripted)
                {
                    // The key file and the .cfg file are both looked for in the directory of
                    // strFileNameWithPath.
                    lstrFilePath = Path.GetDirectoryName(strFileNameWithPath);

                    try
                    {
                        udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_DB, "BLBDBInfoConfig ::ReadFile: Reading file from path:" + lstrFilePath);

                        // A failed read is logged, the static is reset to the empty SQL settings,
                        // and processing still continues to the decryption attempt.
                        udoMachineIDFile.Read(lstrFilePath + "\\\\MachineID.xml");
                    }
                    catch (Exception ex)
                    {
                        EventLog.WriteEntry("BLBDBInfoConfig :: ReadFile", "Error reading machineID file:" + ex.Message, EventLogEntryType.Error, 4071);

                        mudoBLMDBConInfo = udoConSQL;
                        udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_DB, "BLBDBInfoConfig ::ReadFile: Error Reading file Error:" + ex.Message);
                    }

                    // Every TELLENORMachineIDSection is tried in turn, and each one whose
                    // MachineGuid parses overwrites the key, so with several sections the last
                    // parsable one wins. A section that fails to parse only resets the static and
                    // keeps the key from earlier sections.
                    foreach (ISection udoSection in udoMachineIDFile.Sections)
                    {
                        if (udoSection is TELLENORMachineIDSection)
                        {
                            TELLENORMachineIDSection ludoMachineIDSection = (TELLENORMachineIDSection)udoSection;
                            try
                            {
                                ludoEncryptionKey = new Guid(ludoMachineIDSection.MachineGuid);
                            }
                            catch (Exception ex)
                            {
                                mudoBLMDBConInfo = udoConSQL;
                                
                            }
                        }
                    }
                    // The key starts as new Guid(), which equals Guid.Empty, and stays so when no
                    // section supplied a parsable GUID. That case resets the static to the empty
                    // SQL settings but does not skip the decryption below.
                    if (ludoEncryptionKey.CompareTo(Guid.Empty) == 0)
                    {
                        mudoBLMDBConInfo = udoConSQL;
                    }

                    ////check for extension of the file 
                    if (Path.GetExtension(strFileNameWithPath).ToUpper() == ".XML")
                    {
                        // A name with an .xml extension in any letter case is swapped for the .cfg
                        // file of the same base name in the same directory. For example,
                        // "C:\Cfg\DB.xml" becomes "C:\Cfg\DB.cfg". Any other extension is
                        // decrypted as given.
                        strFileNameWithPath = lstrFilePath + "\\" + Path.GetFileNameWithoutExtension(strFileNameWithPath) + ".cfg";
                    }

                    try
                    {
                        // On failure udoXmlDocument keeps the empty document created at the top,
                        // so neither element lookup below matches and the method returns false.
                        udoXmlDocument = PELNETORijndaelProvider.DecryptFile(strFileNameWithPath, ludoEncryptionKey);
                    }
                    catch (Exception ex)
                    {

                        EventLog.WriteEntry("BLBDBInfoConfig :: ReadFile", "Error while decryption:" + ex.Message, EventLogEntryType.Error, 4071);

                        mudoBLMDBConInfo = udoConSQL;

                        udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_DB, "BLBDBInfoConfig :: ReadFile: Error decrypting the file Error:" + ex.Message);
                    }
                }
                else
                {
                    udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_DB, "BLBDBInfoConfig ::ReadFile: File is not encrypted");

                    //load from the unencrypted file
                    udoXmlTextReader = new XmlTextReader(strFileNameWithPath);
                    // A null XmlResolver stops the reader from fetching external DTDs or entities
                    // referenced by the file.
                    udoXmlTextReader.XmlResolver = null;
                    try
                    {
                        // Moves the reader onto the first node. XmlDocument.Load then takes that
                        // node and its following top-level siblings, which is the whole document.
                        // A failure here only nulls the static, and the Load that follows decides
                        // the outcome.
                        udoXmlTextReader.Read();
                    }
                    catch (Exception ex)
                    {
                        mudoBLMDBConInfo = null;
                    }
                    try
                    {
                        udoXmlDocument.Load(udoXmlTextReader);
                    }
                    catch (Exception ex)
                    {
                        mudoBLMDBConInfo = udoConSQL;
                    }
                    udoXmlTextReader.Close();
                }

                // SelectSingleNode on the document selects a top-level element, so the file's root
                // element must be named MSSQL or ORA. Any other root, or an empty document, leaves
                // the result false.
                udoXmlElement = (XmlElement)udoXmlDocument.SelectSingleNode("MSSQL");

                if (udoXmlElement != null)
                {
                    // A missing ServerName, Database or ConnectionType child makes
                    // SelectSingleNode return null, and the InnerText access throws. The outer
                    // catch then logs it and returns false before the static is assigned.
                    udoConSQL.ServerName = udoXmlElement.SelectSingleNode("ServerName").InnerText;
                    udoConSQL.DatabaseName = udoXmlElement.SelectSingleNode("Database").InnerText;

                    // The enum member name is compared as text, so only a ConnectionType of
                    // exactly "enmSQL" selects SQL authentication and reads UserName and Password.
                    // Any other text, including "enmTrusted" or an empty value, gives trusted
                    // mode, and those two children are never read.
                    if (udoXmlElement.SelectSingleNode("ConnectionType").InnerText == BLMDBConSQL.enumConType.enmSQL.ToString())
                    {
                        udoConSQL.ConnectionType = BLMDBConSQL.enumConType.enmSQL;
                        udoConSQL.UserName = udoXmlElement.SelectSingleNode("UserName").InnerText;
                        udoConSQL.Password = udoXmlElement.SelectSingleNode("Password").InnerText;
                    }
                    else
                    {
                        udoConSQL.ConnectionType = BLMDBConSQL.enumConType.enmTrusted;
                    }
                    mudoBLMDBConInfo = udoConSQL;
                    lblnResult = true;
                }
                // Checked after MSSQL, but a document has a single root, so at most one of the two
                // lookups can match. ORA needs HostString, UserName and Password children, and a
                // missing one throws into the outer catch.
                udoXmlElement = (XmlElement)udoXmlDocument.SelectSingleNode("ORA");
                if (udoXmlElement != null)
                {
                    udoConOra.HostString = udoXmlElement.SelectSingleNode("HostString").InnerText;
                    udoConOra.UserName = udoXmlElement.SelectSingleNode("UserName").InnerText;
                    udoConOra.Password = udoXmlElement.SelectSingleNode("Password").InnerText;
                    mudoBLMDBConInfo = udoConOra;
                    lblnResult = true;
                }

                udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_DB, "BLBDBInfoConfig ::ReadFile:Successfully read from the file");
            }
            catch (Exception ex)
            {
                EventLog.WriteEntry("BLBDBInfoConfig :: ReadFile", ex.Message, EventLogEntryType.Error, 4071);

                udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_DB, "BLBDBInfoConfig :: ReadFile: Error reading from file:Error:" + ex.Message);
            }
            return lblnResult;
        }

        /// <summary>
        /// This function is for inserting the event log enteries into the database.
        /// </summary>
        /// <param name="pArrEventLogEntryList">It is an arraylist of entries which is going to record into the DB</param>
        public void
        InsertIntoDatabase(ArrayList pArrEventLogEntryList, int pintFileSystemID, WelneBex.NASEnumCFSType enmNASType, int pintDeviceId, string pstrMachineName)
        {
            // Builds the staging DataSet on the first call for this instance. Later calls reuse it
            // after the previous call's finally has cleared its rows.
            if (ldstemp == null)
                createtheDataset();
            udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_DB, "BLBDBInfoConfig ::InsertIntoDatabase: Enter into the Method InsertIntoDatabase");
            BLMDBConInfo udoConInfo = null;
            SqlBulkCopy udoBulkCopy = null;
            TELLENOREventLogEntry udoPreviousEventLogEntry = null;

            try
            {
                // Keeps entries for pstrMachineName with event ID 560 or 563 and enough
                // replacement strings, skips consecutive duplicates, stages one row each and sends
                // them in a single SqlBulkCopy. Errors at any step are logged and end the call
                // without rethrowing.
                switch (mudoBLMDBConInfo.ConnectionType)
                {
                    case TELLENOREnumDBType.SQL_SERVER:
                        {
                            BLMDBConSQL udoDBConInfo = (BLMDBConSQL)mudoBLMDBConInfo;

                            SqlCommand udoCommand = new SqlCommand();

                            try
                            {
                                mSQLConnection = OpenConnection(udoDBConInfo);
                                udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_DB, "BLBDBInfoConfig ::InsertIntoDatabase: Successfully open the sql connection");
                            }
                            catch (Exception ex)
                            {
                                udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_DB, "BLBDBInfoConfig ::InsertIntoDatabase: Error while opening the connection:Error:" + ex.Message);

                                // An open failure ends the call here. The finally still runs and
                                // clears the staged rows.
                                return;
                            }
                            try
                            {
                                udoBulkCopy = new SqlBulkCopy((SqlConnection)mSQLConnection);
                                // Each device has its own destination table, so pintDeviceId 7
                                // writes to "dbo.tbldatEventLog7". With no ColumnMappings,
                                // SqlBulkCopy matches source and destination columns by position,
                                // so the column order fixed in createtheDataset must match that
                                // table's column order.
                                udoBulkCopy.DestinationTableName = "dbo.tbldatEventLog" + pintDeviceId.ToString();

                                // Sorts the caller's list in place using the entries' own
                                // IComparable implementation, so the caller sees the reordered
                                // list. Duplicate detection below compares only neighbours in this
                                // order.
                                pArrEventLogEntryList.Sort();

                                foreach (TELLENOREventLogEntry udoEventLogEntry in pArrEventLogEntryList)
                                {
                                    // Machine names are compared case-insensitively, so "filer01"
                                    // matches "FILER01". Entries for other machines are skipped
                                    // without becoming the previous entry.
                                    if (udoEventLogEntry.MachineName.ToUpper() == pstrMachineName.ToUpper())
                                    {
                                        // For the count check, a BDCCelerra entry needs more than
                                        // 13 strings (at least 14, read up to index 13), and any
                                        // other type needs more than 14 (at least 15, read up to
                                        // index 14). A non-BDCCelerra entry with 14 strings is
                                        // therefore skipped. Event ID 5600 does not match "560",
                                        // because whole split items are compared.
                                        string lstrEvents = "560,563";
                                        // Whole ids only, and only entries holding every string read below.
                                        if (Array.IndexOf(lstrEvents.Split(','), udoEventLogEntry.EventId.ToString().Trim()) >= 0
                                            && udoEventLogEntry.ReplacementStrings.Length > (enmNASType == NASEnumCFSType.BDCCelerra ? 13 : 14))
                                        {
                                            // A row is staged only when this entry differs from
                                            // the previous accepted entry. Either way this entry
                                            // becomes the previous one at the end of the block, so
                                            // a run of three identical entries stages one row.
                                            if (!SameAsPreviousEvent(udoPreviousEventLogEntry, udoEventLogEntry))
                                            {
                                                DataRow ludoNewRow = ldstemp.Tables[0].NewRow();
                                                // The entry's TimeGenerated is converted to UTC
                                                // before staging.
                                                ludoNewRow["eldGeneratedDateTime"] = udoEventLogEntry.TimeGenerated.ToUniversalTime();
                                                ludoNewRow["eldIndividualSetID"] = pintFileSystemID;
                                                ludoNewRow["eldEvtID"] = udoEventLogEntry.EventId;
                                                ludoNewRow["eldFileName1"] = udoEventLogEntry.ReplacementStrings[2].ToString();
                                                // The replacement-string layout differs by source
                                                // type. For BDCCelerra, user, domain, node address
                                                // and accesses come from indexes 7, 8, 10 and 13;
                                                // for other types they come from 10, 11, 12 and 14.
                                                // The file name is index 2 for both.
                                                if (enmNASType == NASEnumCFSType.BDCCelerra)
                                                {
                                                    ludoNewRow["eldUserName"] = udoEventLogEntry.ReplacementStrings[7].ToString();
                                                    ludoNewRow["eldNodeAddress"] = udoEventLogEntry.ReplacementStrings[10].ToString();
                                                    ludoNewRow["eldDomainName"] = udoEventLogEntry.ReplacementStrings[8].ToString();
                                                    ludoNewRow["eldAccesses"] = udoEventLogEntry.ReplacementStrings[13].ToString();
                                                }
                                                else
                                                {
                                                    ludoNewRow["eldUserName"] = udoEventLogEntry.ReplacementStrings[10].ToString();
                                                    ludoNewRow["eldNodeAddress"] = udoEventLogEntry.ReplacementStrings[12].ToString();
                                                    ludoNewRow["eldDomainName"] = udoEventLogEntry.ReplacementStrings[11].ToString();
                                                    ludoNewRow["eldAccesses"] = udoEventLogEntry.ReplacementStrings[14].ToString();
                                                    // When the accesses text contains WRITE_OWNER
                                                    // (case-sensitive), CheckForOwnershipEvent also
                                                    // writes a separate Windows event log entry. That
                                                    // call strips "\*" from ReplacementStrings[2] in
                                                    // place after eldFileName1 was already taken. This
                                                    // entry then serves as the previous one in the next
                                                    // duplicate comparison.
                                                    if (udoEventLogEntry.ReplacementStrings.Length >= 14 && ContainsSubstring(udoEventLogEntry.ReplacementStrings[14].ToString(), "WRITE_OWNER"))
                                                        CheckForOwnershipEvent(udoEventLogEntry);
                                                }

                                                ludoNewRow["eldMachineName"] = udoEventLogEntry.MachineName;
                                                ludoNewRow["eldUserSIDValue"] = udoEventLogEntry.UserSid.ToString();
                                                ludoNewRow["eldEntryType"] = udoEventLogEntry.EntryType.ToString();

                                                // Rows accumulate in memory until the loop ends, and
                                                // nothing reaches the server before WriteToServer.
                                                ldstemp.Tables[0].Rows.Add(ludoNewRow);
                                            }
                                            udoPreviousEventLogEntry = udoEventLogEntry;
                                        }
                                    }
                                }
                                // All staged rows are written in one operation. If it throws, the
                                // error is logged and the method returns, and the finally still
                                // clears the rows, so nothing from this call is retried.
                                udoBulkCopy.WriteToServer(ldstemp.Tables[0]);
                            }
                            catch (Exception ex)
                            {
                                udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_DB, "BLBDBInfoConfig ::InsertIntoDatabase: Error while updating the database:Error:" + ex.Message);
                                return;
                            }

                            udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_DB, "BLBDBInfoConfig ::InsertIntoDatabase: Successfully update the database.");

                            break;
                        }
                    case TELLENOREnumDBType.ORACLE:
                        {
                            break;
                        }
                    default:
                        break;
                }
            }
            catch (Exception e)
            {
                udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_DB, "BLBDBInfoConfig ::InsertIntoDatabase: Error:" + e.Message);
            }
            finally
            {
                udoConInfo = null;

                // Cleanup runs on every exit. The connection is closed when open, then disposed
                // and nulled. The staged rows are cleared so the next call starts empty, and the
                // bulk copy object is closed.
                if (mSQLConnection != null && mSQLConnection.State != ConnectionState.Closed)
                    mSQLConnection.Close();

                if (mSQLConnection != null)
                    mSQLConnection.Dispose();
                mSQLConnection = null;
                ldstemp.Tables[0].Rows.Clear();
                if (udoBulkCopy != null)
                    udoBulkCopy.Close();
                udoBulkCopy = null;
            }
            udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_DB, "BLBDBInfoConfig ::InsertIntoDatabase:Exit from the method InsertIntoDatabase.");
        }

        private void CheckForOwnershipEvent(TELLENOREventLogEntry ludoTELLENOREventLogEntry)
        {
            // Writes one extra entry to the Windows event log under source NASAUDITING. The
            // instance starts with ID 257, category 1 and type Information, but InstanceId becomes
            // 265 and EntryType is replaced by the audit result before WriteEvent. Nine insertion
            // strings go out: index 0 is a formatted text block, and indexes 1 to 8 hold the
            // individual fields.
            EventInstance lEvtInstance = new EventInstance(257, 1, EventLogEntryType.Information);
            EventLog ldoEventLog = new EventLog();
            StringBuilder ludoStringBuilder = new StringBuilder();
            string lstrFileName = string.Empty;
            try
            {
                ldoEventLog.Source = "NASAUDITING";
                // Replace removes every "\*" in the path, not only the trailing one that was
                // checked, so "D:\sh\dir\*" becomes "D:\sh\dir". The change is written back into
                // the entry itself, so later readers of ReplacementStrings[2] see the shortened
                // path.
                if (ludoTELLENOREventLogEntry.ReplacementStrings[2].ToString().EndsWith("\\*") == true)
                {
                    ludoTELLENOREventLogEntry.ReplacementStrings[2] = ludoTELLENOREventLogEntry.ReplacementStrings[2].ToString().Replace("\\*", "");
                }
                lstrFileName = ludoTELLENOREventLogEntry.ReplacementStrings[2];
                lEvtInstance.InstanceId = 265;

                // Compares the entry type's name in lower case. "SuccessAudit" gives a success
                // audit, and every other type, including Information or Error, is logged as a
                // failure audit.
                if (ludoTELLENOREventLogEntry.EntryType.ToString().ToLower() == "successaudit")
                {
                    lEvtInstance.EntryType = EventLogEntryType.SuccessAudit;
                }
                else
                {
                    lEvtInstance.EntryType = EventLogEntryType.FailureAudit;
                }
                string[] lstrStringToAppend = new string[9];
                // The UTC time goes out as text in the current culture's format. The block below
                // parses it back with Convert.ToDateTime, giving an Unspecified DateTime that
                // ToLocalTime treats as UTC, so the block shows local time. For an event at
                // 10:00:00 local on a UTC+2 host, index 1 holds 08:00:00 and the block shows
                // 10:00:00. Fractions of a second are lost.
                lstrStringToAppend[1] = ludoTELLENOREventLogEntry.TimeGenerated.ToUniversalTime().ToString();
                lstrStringToAppend[2] = lstrFileName;
                // This event has no new file name, so a fixed "-" fills that slot. Indexes 4, 5
                // and 8 take strings 10, 12 and 11, the same user, node and domain positions
                // InsertIntoDatabase uses for non-BDCCelerra entries.
                lstrStringToAppend[3] = "-";
                lstrStringToAppend[4] = ludoTELLENOREventLogEntry.ReplacementStrings[10].ToString().Trim();
                lstrStringToAppend[5] = ludoTELLENOREventLogEntry.ReplacementStrings[12].ToString();
                lstrStringToAppend[6] = ludoTELLENOREventLogEntry.MachineName.ToString();
                lstrStringToAppend[7] = ludoTELLENOREventLogEntry.UserSid.ToString();
                lstrStringToAppend[8] = ludoTELLENOREventLogEntry.ReplacementStrings[11].ToString().Trim();

                ludoStringBuilder.AppendLine();
                ludoStringBuilder.AppendLine("Cellera Data: TakeOwnership");
                ludoStringBuilder.AppendLine();
                ludoStringBuilder.AppendLine("    Generated Time:         " + Convert.ToDateTime(lstrStringToAppend[1]).ToLocalTime());
                ludoStringBuilder.AppendLine("    File Name:          " + lstrStringToAppend[2]);
                ludoStringBuilder.AppendLine("    New File Name:          " + lstrStringToAppend[3]);
                ludoStringBuilder.AppendLine("    User Name:          " + lstrStringToAppend[4]);
                ludoStringBuilder.AppendLine("    Node Address:          " + lstrStringToAppend[5]);
                ludoStringBuilder.AppendLine("    Server Name:          " + lstrStringToAppend[6]);
                ludoStringBuilder.AppendLine("    User SID:          " + lstrStringToAppend[7]);
                ludoStringBuilder.AppendLine("    Domain Name:          " + lstrStringToAppend[8]);
                // Slot 0 is filled last because it carries the whole text block built from slots 1
                // to 8.
                lstrStringToAppend[0] = ludoStringBuilder.ToString();

                ludoStringBuilder.Remove(0, ludoStringBuilder.Length);
                ldoEventLog.WriteEvent(lEvtInstance, lstrStringToAppend);
            }

            catch (Exception outerEx)
            {
                // Any failure, such as an index outside ReplacementStrings or a failed log write,
                // is only logged, so the insert loop goes on with the next entry.
                udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_EVT, "CelerraEvtReader :: ReportFileAccessFailureEvents : Error - " + outerEx.Message);
            }
        }

        /// <summary>
        /// Uses the culture-sensitive, case-sensitive String.IndexOf. "Read WRITE_OWNER" contains
        /// "WRITE_OWNER" but "write_owner" does not. An empty substring always matches at position
        /// 0, and a null strString throws.
        /// </summary>
        protected bool ContainsSubstring(string strString, string strSubString)
        {
            if (strString.IndexOf(strSubString) != -1)
                return true;
            else
                return false;
        }

        /// <summary>
        /// This function does bulk insert of the filer data into the database.
        /// </summary>
        public bool BulkInsertFilerData(string strFilerDataFilePath, int pintDeviceId)
        {
            // Runs the stored procedure usys_BulkInsertFilerData with the file path and device ID
            // and leaves the load itself to the procedure. It returns false when the connection
            // cannot be opened or the procedure throws. Otherwise it returns true, including when
            // the configured type is not SQL_SERVER and nothing runs.
            udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_DB, "BLBDBInfoConfig ::BulkInsertFilerData: Enter into the method BulkInsertFilerData.");

            BLMDBConInfo udoConInfo = null;

            try
            {
                switch (mudoBLMDBConInfo.ConnectionType)
                {
                    case TELLENOREnumDBType.SQL_SERVER:
                        {
                            BLMDBConSQL udoDBConInfo = (BLMDBConSQL)mudoBLMDBConInfo;

                            SqlCommand udoCommand = new SqlCommand();

                            try
                            {
                                mSQLConnection = OpenConnection(udoDBConInfo);
                                udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_DB, "BLBDBInfoConfig ::BulkInsertFilerData: Successfully open the connection.");
                            }
                            catch (Exception ex)
                            {
                                udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_DB, "BLBDBInfoConfig ::BulkInsertFilerData: Error while opening the connection:Error:" + ex.Message);

                                return false;
                            }
                            try
                            {
                                udoCommand.CommandType = CommandType.StoredProcedure;
                                udoCommand.CommandText = "usys_BulkInsertFilerData";
                                udoCommand.Connection = (SqlConnection)mSQLConnection;
                                // AddWithValue infers the SQL type from the .NET value, so the
                                // path is sent as nvarchar text and the device ID as int.
                                udoCommand.Parameters.AddWithValue("@dataFilePath", strFilerDataFilePath);
                                udoCommand.Parameters.AddWithValue("@DeviceID", pintDeviceId);
                                // Runs with the default 30-second command timeout, so a load that
                                // takes longer throws and the method returns false.
                                udoCommand.ExecuteNonQuery();

                                udoCommand.Dispose();
                                udoCommand = null;
                            }
                            catch (Exception ex)
                            {
                                udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_DB, "BLBDBInfoConfig ::BulkInsertFilerData: Error while bulk insert:Error:" + ex.Message);

                                return false;
                            }
                            break;
                        }
                    case TELLENOREnumDBType.ORACLE:
                        {
                            break;
                        }
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_DB, "BLBDBInfoConfig ::BulkInsertFilerData: Error while bulk insert:Error:" + ex.Message);

                return false;
            }
            finally
            {
                // This cleanup also runs after the return statements above, because finally
                // executes before control leaves the method.
                udoConInfo = null;
                if (mSQLConnection != null)
                {
                    mSQLConnection.Close();
                    mSQLConnection.Dispose();
                }
                mSQLConnection = null;
            }
            udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_DB, "BLBDBInfoConfig :: BulkInsertFilerData : Exit from the method BulkInsertFilerData.");

            return true;
        }



        /// <summary>
        /// This function does bulk insert of the event data into the database.
        /// </summary>
        public bool BulkInsertEvtData(string strFilerDataFilePath, int pintDeviceId)
        {
            // Follows the same flow as BulkInsertFilerData but calls usys_BulkInsertEvtData with
            // the same two parameters. A connect or execution failure returns false, and the
            // finally releases the connection.
            udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_DB, "BLBDBInfoConfig ::BulkInsertEvtData: Enter into the method BulkInsertEvtData.");

            BLMDBConInfo udoConInfo = null;

            try
            {
                switch (mudoBLMDBConInfo.ConnectionType)
                {
                    case TELLENOREnumDBType.SQL_SERVER:
                        {
                            BLMDBConSQL udoDBConInfo = (BLMDBConSQL)mudoBLMDBConInfo;

                            SqlCommand udoCommand = new SqlCommand();

                            try
                            {
                                mSQLConnection = OpenConnection(udoDBConInfo);
                                udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_DB, "BLBDBInfoConfig ::BulkInsertEvtData: Successfully open the connection.");
                            }
                            catch (Exception ex)
                            {
                                udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_DB, "BLBDBInfoConfig ::BulkInsertEvtData: Error while opening the connection:Error:" + ex.Message);

                                return false;
                            }
                            try
                            {
                                udoCommand.CommandType = CommandType.StoredProcedure;
                                udoCommand.CommandText = "usys_BulkInsertEvtData";
                                udoCommand.Connection = (SqlConnection)mSQLConnection;
                                udoCommand.Parameters.AddWithValue("@dataFilePath", strFilerDataFilePath);
                                udoCommand.Parameters.AddWithValue("@DeviceID", pintDeviceId);

                                udoCommand.ExecuteNonQuery();
                                udoCommand.Dispose();
                                udoCommand = null;
                            }
                            catch (Exception ex)
                            {
                                udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_DB, "BLBDBInfoConfig ::BulkInsertEvtData: Error while bulk insert:Error:" + ex.Message);

                                return false;
                            }
                            break;
                        }
                    case TELLENOREnumDBType.ORACLE:
                        {
                            break;
                        }
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_DB, "BLBDBInfoConfig ::BulkInsertEvtData: Error while bulk insert:Error:" + ex.Message);

                return false;
            }
            finally
            {
                udoConInfo = null;
                if (mSQLConnection != null)
                {
                    mSQLConnection.Close();
                    mSQLConnection.Dispose();
                }
                mSQLConnection = null;
            }
            udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_DB, "BLBDBInfoConfig :: BulkInsertEvtData : Exit from the method BulkInsertEvtData.");

            return true;
        }

        /// <summary>
        /// This method is for deleting the old watcher and event records of a device from the database.
        /// </summary>
        public void DeleteOldRecordsFromDatabase(int pintDeviceId)
        {
            // Runs usys_DeleteOldWatcherAndEvtRecords for pintDeviceId. A connection failure is
            // reported through a modal MessageBox rather than the trace log, so the calling thread
            // waits until the dialog is dismissed. A failing procedure is caught by the outer
            // handler and only logged.
            udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_DB, "BLBDBInfoConfig :: DeleteOldRecordsFromDatabase : Enter into the method.");

            BLMDBConInfo udoConInfo = null;

            try
            {
                switch (mudoBLMDBConInfo.ConnectionType)
                {
                    case TELLENOREnumDBType.SQL_SERVER:
                        {
                            BLMDBConSQL udoDBConInfo = (BLMDBConSQL)mudoBLMDBConInfo;
                            SqlCommand udoCommand = new SqlCommand();

                            try
                            {
                                mSQLConnection = OpenConnection(udoDBConInfo);
                            }
                            catch (Exception ex)
                            {
                                MessageBox.Show("An error occured while connecting to the database; please ensure the database is online" + "\r" + "\n" + "and the credentials supplied are correct");
                                return;
                            }
                            udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_DB, "BLBDBInfoConfig :: DeleteOldRecordsFromDatabase : Successfully open the sql connection.");

                            udoCommand.CommandType = CommandType.StoredProcedure;
                            udoCommand.CommandText = "usys_DeleteOldWatcherAndEvtRecords";
                            udoCommand.Parameters.Add(new SqlParameter("@DeviceID", pintDeviceId));

                            udoCommand.Connection = (SqlConnection)mSQLConnection;
                            udoCommand.ExecuteNonQuery();
                            udoCommand.Dispose();
                            udoCommand = null;
                            udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_DB, "BLBDBInfoConfig :: DeleteOldRecordsFromDatabase : Successfully deleted the records.");

                            break;
                        }
                    case TELLENOREnumDBType.ORACLE:
                        {
                            break;
                        }

                    default:
                        break;
                }

            }
            catch (Exception ex)
            {
                udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_DB, "BLBDBInfoConfig :: DeleteOldRecordsFromDatabase : Error in method:Error:" + ex.Message);
            }
            finally
            {
                udoConInfo = null;
                if (mSQLConnection != null)
                {
                    mSQLConnection.Close();
                    mSQLConnection.Dispose();
                }
                mSQLConnection = null;
            }
            udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_DB, "BLBDBInfoConfig :: DeleteOldRecordsFromDatabase : Exit from the method.");
        }

        /// <summary>
        /// This method is for getting the matched records of a device from the database.
        /// </summary>
        public DataSet GetMatchRecordsFromDB(int pintDeviceId)
        {
            // Fills a DataSet from usys_GetMatchedRecord for the device and returns it. Connection
            // or query failures return null, and a type other than SQL_SERVER returns an empty
            // DataSet. Each result set from the procedure becomes its own table, named Table,
            // Table1 and so on.
            udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_DB, "BLBDBInfoConfig :: GetMatchRecordsFromDB : Enter the method.");

            DataSet ludoDataSetToFill = new DataSet();
            BLMDBConInfo udoConInfo = null;

            try
            {
                switch (mudoBLMDBConInfo.ConnectionType)
                {
                    case TELLENOREnumDBType.SQL_SERVER:
                        {
                            BLMDBConSQL udoDBConInfo = (BLMDBConSQL)mudoBLMDBConInfo;
                            SqlCommand udoCommand = new SqlCommand();
                            try
                            {
                                mSQLConnection = OpenConnection(udoDBConInfo);
                            }
                            catch (Exception ex)
                            {
                                udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_DB, "BLBDBInfoConfig :: GetMatchRecordsFromDB : Error:" + ex.Message);

                                return null;
                            }
                            udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_DB, "BLBDBInfoConfig :: GetMatchRecordsFromDB : Successfully open the connection.");

                            udoCommand.CommandType = CommandType.StoredProcedure;
                            udoCommand.CommandText = "usys_GetMatchedRecord";
                            udoCommand.Parameters.Add(new SqlParameter("@DeviceID", pintDeviceId));

                            udoCommand.Connection = (SqlConnection)mSQLConnection;
                            SqlDataAdapter ludoAdapter = new SqlDataAdapter(udoCommand);
                            // Turning off EnforceConstraints keeps Fill from throwing
                            // ConstraintException if the returned rows break a constraint in the
                            // set's schema.
                            ludoDataSetToFill.EnforceConstraints = false;
                            ludoAdapter.Fill(ludoDataSetToFill);

                            udoCommand.Dispose();
                            udoCommand = null;

                            udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_DB, "BLBDBInfoConfig :: GetMatchRecordsFromDB : Successfully matched the records.");

                            break;
                        }
                    case TELLENOREnumDBType.ORACLE:
                        {

                            break;
                        }
                    default:
                        break;
                }
                return ludoDataSetToFill;
            }
            catch (Exception ex)
            {
                udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_DB, "BLBDBInfoConfig :: GetMatchRecordsFromDB : Error in method:Error:" + ex.Message);
                return null;
            }
            finally
            {
                // Setting the local to null here does not affect the caller, because the return
                // value was evaluated before finally runs.
                ludoDataSetToFill = null;
                udoConInfo = null;
                if (mSQLConnection != null)
                {
                    mSQLConnection.Close();
                    mSQLConnection.Dispose();
                }
                mSQLConnection = null;
            }
        }

        /// <summary>
        /// This method is for getting schema of the tbldatEventLog table
        /// </summary>
        public DataSet GettbldatEventLogSchema()
        {
            // Reads only the column schema of tbldatEventLog. FillSchema with SchemaType.Source
            // adds a table named "Table" with the source's columns, types and primary key but no
            // rows. Returns null when the connection or query fails.
            udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_DB, "BLBDBInfoConfig :: GettbldatEventLogSchema : Enter the method.");
            BLMDBConInfo udoConInfo = null;
            DataSet ludoDataSetToFill = new DataSet();
            try
            {
                switch (mudoBLMDBConInfo.ConnectionType)
                {
                    case TELLENOREnumDBType.SQL_SERVER:
                        {
                            BLMDBConSQL udoDBConInfo = (BLMDBConSQL)mudoBLMDBConInfo;
                            SqlCommand udoCommand = new SqlCommand();
                            try
                            {
                                mSQLConnection = OpenConnection(udoDBConInfo);
                            }
                            catch (Exception ex)
                            {
                                udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_DB, "BLBDBInfoConfig :: GettbldatEventLogSchema :Error:" + ex.Message);

                                return null;
                            }

                            udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_DB, "BLBDBInfoConfig :: GettbldatEventLogSchema : Successfully open the connection.");

                            udoCommand.CommandType = CommandType.Text;
                            udoCommand.CommandText = "select * from tbldatEventLog";

                            udoCommand.Connection = (SqlConnection)mSQLConnection;
                            SqlDataAdapter ludoAdapter = new SqlDataAdapter(udoCommand);
                            ludoAdapter.FillSchema(ludoDataSetToFill, SchemaType.Source);

                            udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_DB, "BLBDBInfoConfig :: GettbldatEventLogSchema : Successfully fetch the schema.");

                            break;
                        }
                    case TELLENOREnumDBType.ORACLE:
                        {

                            break;
                        }
                    default:
                        break;
                }
                return ludoDataSetToFill;
            }
            catch (Exception ex)
            {
                udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_DB, "BLBDBInfoConfig :: GettbldatEventLogSchema : Error in method:Error:" + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// This method get all the NAS settings from the database .
        /// </summary>
        public static ArrayList GetCommonSettingsFromDB()
        {
            // Loads settings in two stages over one local connection. usys_GetCommonSettings fills
            // the static NASAppSettings values from its first row, then usys_GetIndividualSettings
            // yields one NASSettings per row, returned in row order as an ArrayList. A failure in
            // the first stage leaves the static settings unchanged, and a failure in the second
            // returns null.
            udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_DB, "BLBDBInfoConfig :: ReadLocalSettingsFile : Enter the method ReadLocalSettingsFile");

            DataTable ludoDataTable = new DataTable();
            DataTable ludoDataTable1 = new DataTable();
            NASSettings udoFilerSettings = null;
            BLMDBConInfo udoConInfo = null;
            IDbConnection mudoSQLConnection = null;
            ArrayList larrNasSetting = new ArrayList();
            try
            {
                switch (mudoBLMDBConInfo.ConnectionType)
                {
                    case TELLENOREnumDBType.SQL_SERVER:
                        {
                            BLMDBConSQL udoDBConInfo = (BLMDBConSQL)mudoBLMDBConInfo;
                            SqlCommand udoCommand = new SqlCommand();
                            try
                            {
                                mudoSQLConnection = OpenConnection(udoDBConInfo);
                            }
                            catch (Exception ex)
                            {
                                // An open failure is only logged, and execution continues with a
                                // null connection. Both Fill calls then throw, the static settings
                                // stay as they were, and the method returns null.
                                udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_DB, "BLBDBInfoConfig :: ReadLocalSettingsFile : Error:" + ex.Message);
                            }
                            udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_DB, "BLBDBInfoConfig :: ReadLocalSettingsFile : Successfully open the connection.");

                            udoCommand.CommandType = CommandType.StoredProcedure;
                            udoCommand.CommandText = "usys_GetCommonSettings";

                            udoCommand.Connection = (SqlConnection)mudoSQLConnection;
                            SqlDataAdapter ludoAdapter = new SqlDataAdapter(udoCommand);
                            ludoAdapter.Fill(ludoDataTable);
                            udoCommand.Dispose();
                            udoCommand = null;
                            udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_DB, "BLBDBInfoConfig :: ReadLocalSettingsFile : Successfully read the local settings from db.");
                            break;
                        }
                    case TELLENOREnumDBType.ORACLE:
                        {

                            break;
                        }
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_DB, "BLBDBInfoConfig :: ReadLocalSettingsFile : Error in method:Error:" + ex.Message);
                ludoDataTable = null;
            }
            try
            {

                if (ludoDataTable != null)
                    if (ludoDataTable.Rows.Count > 0)
                    {
                        // Values are assigned one by one from row 0 only. A DBNull or
                        // unconvertible value throws at that column, leaving the earlier settings
                        // updated and the later ones unchanged. NAS_LOG_FOR_DB is among them, so
                        // later trace calls pass the database value.
                        NASAppSettings.NAS_LOG_FOR_SERVICE = Convert.ToBoolean(ludoDataTable.Rows[0]["ccsLogForService"]);
                        NASAppSettings.NAS_LOG_FOR_WATCHER = Convert.ToBoolean(ludoDataTable.Rows[0]["ccsLogForWatcher"]);
                        NASAppSettings.NAS_LOG_FOR_EVT = Convert.ToBoolean(ludoDataTable.Rows[0]["ccsLogForEVT"]);
                        NASAppSettings.NAS_LOG_FOR_DB = Convert.ToBoolean(ludoDataTable.Rows[0]["ccsLogForDB"]);
                        NASAppSettings.NAS_LOG_LIFE_CYCLE = Convert.ToInt32(ludoDataTable.Rows[0]["ccsLogLifeCycle"]);
                        NASAppSettings.NAS_ARCHIVE_UNMATCHED_RECORDS = Convert.ToInt32(ludoDataTable.Rows[0]["ccsArchiveUnmatchedInterval"]);
                        NASAppSettings.NAS_DELETE_UNMATCHED_RECORDS = Convert.ToInt32(ludoDataTable.Rows[0]["ccsDeleteUnmatchedInterval"]);
                        NASAppSettings.NAS_THRESHOLD_FOR_WATCHER_PROCESS = Convert.ToInt64(ludoDataTable.Rows[0]["ccsFileWatcherThreshold"]);
                        NASAppSettings.NAS_THRESHOLD_FOR_EVT_RECORDS = Convert.ToInt64(ludoDataTable.Rows[0]["ccsEvtLogReaderThreshold"]);
                    }

                udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_DB, "BLBDBInfoConfig :: ReadLocalSettingsFile : successfully set all netapp local settings");
            }
            catch (Exception ex)
            {
                udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_DB, "BLBDBInfoConfig :: ReadLocalSettingsFile : Error while reading the netappp local settings :Error:" + ex.Message);

            }
            finally
            {
               
                ludoDataTable = null;
            }

            try
            {
                SqlCommand udoCommand = new SqlCommand();

                udoCommand.CommandType = CommandType.StoredProcedure;
                udoCommand.CommandText = "usys_GetIndividualSettings";

                // Reuses the connection opened for the first stage, which stays open until this
                // block's finally.
                udoCommand.Connection = (SqlConnection)mudoSQLConnection;
                SqlDataAdapter ludoAdapter = new SqlDataAdapter(udoCommand);
                ludoAdapter.Fill(ludoDataTable1);
                if (ludoDataTable1 != null)
                    foreach (DataRow ludoDataRow in ludoDataTable1.Rows)
                    {
                        udoFilerSettings = new NASSettings();
                        udoFilerSettings.mintFilerSystemId = Convert.ToInt32(ludoDataRow["cisIndividualSetID"]);
                        udoFilerSettings.mstrIPAddress = Convert.ToString(ludoDataRow["cisIPAddress"]);
                        udoFilerSettings.mstrMachineName = Convert.ToString(ludoDataRow["cisMachineName"]);
                        udoFilerSettings.mintMajorVersion = Convert.ToInt32(ludoDataRow["cisMajorVersion"]);
                        udoFilerSettings.mintMinorVersion = Convert.ToInt32(ludoDataRow["cisMinorVersion"]);
                        udoFilerSettings.mintMatchTimeDifference = Convert.ToInt32(ludoDataRow["cisMatchTimeDiff"]);
                        udoFilerSettings.mstrUserName = Convert.ToString(ludoDataRow["cisUserName"]);
                        // Passwords are stored encrypted and are decrypted here with
                        // GetDecryptedString. A value that is not valid base64, or was not
                        // encrypted with this class's key, throws, and the catch then discards the
                        // whole list rather than just this row.
                        udoFilerSettings.mstrPassword = GetDecryptedString(Convert.ToString(ludoDataRow["cisPassword"]));
                        udoFilerSettings.mintEventReaderDelay = Convert.ToInt32(ludoDataRow["cisEventReaderDelay"]);
                        udoFilerSettings.mstrEvtLogPath = Convert.ToString(ludoDataRow["cisEvtLogPath"]);
                        // The file-system name is upper-cased and parsed ignoring case, so
                        // "bdccelerra" maps to NASEnumCFSType.BDCCelerra. A name with no matching
                        // member throws ArgumentException, which likewise returns null for all
                        // filers.
                        udoFilerSettings.menmType = (WelneBex.NASEnumCFSType)Enum.Parse(typeof(WelneBex.NASEnumCFSType), ludoDataRow["cfsFileSystemName"].ToString().ToUpper(), true);
                        udoFilerSettings.mstrClassId = Convert.ToString(ludoDataRow["cfsBEClassID"]);
                        udoFilerSettings.mstrDllName = Convert.ToString(ludoDataRow["cfsBEDll"]);
                        udoFilerSettings.mintDeviceId = Convert.ToInt32(ludoDataRow["cisDeviceID"]);
                        larrNasSetting.Add(udoFilerSettings);
                    }
                return larrNasSetting;
            }
            catch (Exception ex)
            {
                udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_DB, "BLBDBInfoConfig :: ReadLocalSettingsFile : Error in method:Error:" + ex.Message);
                return null;
            }
            finally
            {
                udoConInfo = null;
                if (mudoSQLConnection != null)
                {
                    mudoSQLConnection.Close();
                    mudoSQLConnection.Dispose();
                }
                mudoSQLConnection = null;
            }
        }

        /// <summary>
        /// This method is used for getting the Shared path list from the Database.
        /// And it is used for populating the Shared path collection of the given settings.
        /// </summary>
        /// <param name="pudoCFSSettings">settings whose shared path collection is filled</param>
        public static void FillSharedPathCollectionFromDB(NASSettings pudoCFSSettings)
        {
            // Reloads the shared-path mapping for one filer. usys_GetSharedPathList is called with
            // its mintFilerSystemId and the connection is released. Each row's csplSharedPath is
            // then added with its csplMountPoint as value.
            udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_DB, "BLBDBInfoConfig :: FillSharedPathCollectionFromDB : Enter the method");

            DataTable ludoDataTable = new DataTable();
            BLMDBConInfo udoConInfo = null;
            IDbConnection mudoSQLConnection = null;
            try
            {
                switch (mudoBLMDBConInfo.ConnectionType)
                {
                    case TELLENOREnumDBType.SQL_SERVER:
                        {
                            BLMDBConSQL udoDBConInfo = (BLMDBConSQL)mudoBLMDBConInfo;
                            SqlCommand udoCommand = new SqlCommand();
                            try
                            {
                                // An open failure is logged and the code goes on with a null
                                // connection. The Fill then throws, the outer catch nulls the
                                // table, and the collection is left untouched.
                                mudoSQLConnection = OpenConnection(udoDBConInfo);
                            }
                            catch (Exception ex)
                            {
                                udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_DB, "BLBDBInfoConfig :: FillSharedPathCollectionFromDB : Error:" + ex.Message);
                            }
                            udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_DB, "BLBDBInfoConfig :: FillSharedPathCollectionFromDB : Successfully open the connection.");

                            udoCommand.CommandType = CommandType.StoredProcedure;
                            udoCommand.CommandText = "usys_GetSharedPathList";

                            udoCommand.Connection = (SqlConnection)mudoSQLConnection;
                            udoCommand.Parameters.AddWithValue("@FilerSystemID", pudoCFSSettings.mintFilerSystemId);
                            SqlDataAdapter ludoAdapter = new SqlDataAdapter(udoCommand);
                            ludoAdapter.Fill(ludoDataTable);
                            udoCommand.Dispose();
                            udoCommand = null;
                            udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_DB, "BLBDBInfoConfig :: FillSharedPathCollectionFromDB : Successfully read the shared path settings from db.");
                            break;
                        }
                    case TELLENOREnumDBType.ORACLE:
                        {

                            break;
                        }
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_DB, "BLBDBInfoConfig :: FillSharedPathCollectionFromDB : Error in method:Error:" + ex.Message);

                ludoDataTable = null;
            }
            finally
            {
                udoConInfo = null;
                if (mudoSQLConnection != null)
                {
                    mudoSQLConnection.Close();
                    mudoSQLConnection.Dispose();
                }
                mudoSQLConnection = null;
            }
            try
            {
                //shared folder list
                if (ludoDataTable != null)
                    if (ludoDataTable.Rows.Count > 0)
                    {
                        // The collection is cleared only when rows came back, so an empty result
                        // or a failed query keeps the previous mapping. If the collection rejects
                        // a duplicate shared path, the exception stops the loop with the
                        // collection cleared and partly refilled.
                        pudoCFSSettings.mNASSharedPathDictionary.Clear();
                        foreach (DataRow ludoDataRow in ludoDataTable.Rows)
                        {
                            pudoCFSSettings.mNASSharedPathDictionary.Add(ludoDataRow["csplSharedPath"].ToString(), ludoDataRow["csplMountPoint"].ToString());

                        }

                    }
                    else
                    {
                        udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_DB, "BLBDBInfoConfig :: FillSharedPathCollectionFromDB : No Rows Found in shared path settings table.");
                    }
                udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_DB, "BLBDBInfoConfig :: FillSharedPathCollectionFromDB : Successfully added into the collection");
            }
            catch (Exception ex)
            {
                udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_DB, "BLBDBInfoConfig :: FillSharedPathCollectionFromDB : Error while filling collection:Error:" + ex.Message);
            }
            finally
            {
                ludoDataTable = null;
            }
            udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_DB, "BLBDBInfoConfig :: FillSharedPathCollectionFromDB : Exit from the method");
        }

        /// <summary>
        /// Encrypt the Given string using RijndaelManaged encryption algorithm.
        /// </summary>
        /// <param name="pstrEncrypUserPass">string to be encrypted.</param>
        public static string GetEncryptedString(string pstrEncrypUserPass)
        {
            // Encrypts the UTF-8 bytes with the static key and IV and returns them as base64.
            // PKCS7 pads to whole 16-byte blocks, so a 5-byte input gives 16 bytes and 24 base64
            // characters. A 16-byte input gets a full padding block, giving 32 bytes and 44
            // characters. A null input throws from GetBytes.
            mbyteInputByteArray = Encoding.UTF8.GetBytes(pstrEncrypUserPass);
            ICryptoTransform ludoEncryptTransform = mudoRijndaelManaged.CreateEncryptor(mbyteKey, mbyteIV);
            try
            {
                MemoryStream ludoMemStreamEncrypt = new MemoryStream();
                CryptoStream ludoCryptoStreamEncrypt = new CryptoStream(ludoMemStreamEncrypt, ludoEncryptTransform, CryptoStreamMode.Write);
                ludoCryptoStreamEncrypt.Write(mbyteInputByteArray, 0, mbyteInputByteArray.Length);
                // FlushFinalBlock writes the padded last block, and reading the stream without it
                // would miss the final bytes.
                ludoCryptoStreamEncrypt.FlushFinalBlock();
                return Convert.ToBase64String(ludoMemStreamEncrypt.ToArray());
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Decrypt the encrypted string using RijndaelManaged encryption algorithm.
        /// </summary>
        /// <param name="pstrDecrypUserPass">string to be Decrypted.</param>
        public static string GetDecryptedString(string pstrDecrypUserPass)
        {
            // Reverses GetEncryptedString: base64 decoding, decryption with the same key and IV,
            // then ASCII decoding of the result. Input that is not base64 throws FormatException.
            // Data encrypted under another key or IV usually fails the padding check at
            // FlushFinalBlock with CryptographicException, and both exceptions propagate to the
            // caller.
            mbyteInputByteArray = new Byte[pstrDecrypUserPass.Length];
            ICryptoTransform ludoDecryptTransform = mudoRijndaelManaged.CreateDecryptor(mbyteKey, mbyteIV);
            try
            {
                mbyteInputByteArray = Convert.FromBase64String(pstrDecrypUserPass);
                MemoryStream ludoMemStreamDecrypt = new MemoryStream();
                CryptoStream ludoCryptoStreamDecrypt = new CryptoStream(ludoMemStreamDecrypt, ludoDecryptTransform, CryptoStreamMode.Write);
                ludoCryptoStreamDecrypt.Write(mbyteInputByteArray, 0, mbyteInputByteArray.Length);
                ludoCryptoStreamDecrypt.FlushFinalBlock();
                ASCIIEncoding lASCIIEncoding = new ASCIIEncoding();
                return lASCIIEncoding.GetString(ludoMemStreamDecrypt.ToArray());
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private bool SameAsPreviousEvent(TELLENOREventLogEntry udoPreviousEventLogEntry, TELLENOREventLogEntry udoEventLogEntry)
        {
            // Reports whether an entry duplicates the previous accepted one: SID, file name at
            // index 2, machine name, time to the whole second and entry type must all be equal.
            // With no previous entry, or if any comparison throws, it returns false and the entry
            // is kept.
            if (udoPreviousEventLogEntry == null || udoEventLogEntry == null)
                return false;
            try
            {

                if (udoPreviousEventLogEntry.UserSid.CompareTo(udoEventLogEntry.UserSid) == 0)
                {
                    if (udoPreviousEventLogEntry.ReplacementStrings[2].CompareTo(udoEventLogEntry.ReplacementStrings[2]) == 0)
                    {
                        if (udoPreviousEventLogEntry.MachineName.CompareTo(udoEventLogEntry.MachineName) == 0)
                        {
                            // Times are compared as text formatted to the second, so 10:00:05.100
                            // and 10:00:05.900 count as equal, while 10:00:05.900 and 10:00:06.100
                            // do not. Both sides use the same culture, so the culture's date
                            // separator does not change the result.
                            if (udoPreviousEventLogEntry.TimeGenerated.ToString("MM/dd/yyyy HH:mm:ss").CompareTo(udoEventLogEntry.TimeGenerated.ToString("MM/dd/yyyy HH:mm:ss")) == 0)
                            {
                                if (udoPreviousEventLogEntry.EntryType.ToString().CompareTo(udoEventLogEntry.EntryType.ToString()) == 0)
                                {
                                    udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_DB, "BLBDBInfoConfig :: SameAsPreviousEvent : For file name: "
                                                                                           + udoEventLogEntry.ReplacementStrings[2].ToString()
                                                                                           + "and generated time: "
                                                                                           + udoEventLogEntry.TimeGenerated.ToString("MM/dd/yyyy HH:mm:ss")
                                                                                           + "this Event is same as previous Event.");
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// This method gets the number of days to keep the event files
        /// </summary>
        public int GetEvtThreshold(string mstrIpAddress)
        {
            // Reads cisDaysToKeepEvtFiles for the filer whose cisIPAddress equals mstrIpAddress.
            // No matching row gives 0, and several matching rows give the first row's value. A
            // DBNull value makes Convert.ToInt32 throw, which is logged and also gives 0. A failed
            // connection returns 0 too, so callers cannot tell a stored 0 from a failure.
            udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_DB, "BLBDBInfoConfig ::GetEvtThreshold: Enter into the method GetEvtThreshold.");

            BLMDBConInfo udoConInfo = null;
            int days = 0;

            try
            {
                switch (mudoBLMDBConInfo.ConnectionType)
                {
                    case TELLENOREnumDBType.SQL_SERVER:
                        {
                            BLMDBConSQL udoDBConInfo = (BLMDBConSQL)mudoBLMDBConInfo;

                            SqlCommand udoCommand = new SqlCommand();

                            try
                            {
                                mSQLConnection = OpenConnection(udoDBConInfo);
                                udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_DB, "BLBDBInfoConfig ::GetEvtThreshold: Successfully open the connection.");
                            }
                            catch (Exception ex)
                            {
                                udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_DB, "BLBDBInfoConfig ::GetEvtThreshold: Error while opening the connection:Error:" + ex.Message);

                                return 0;
                            }
                            try
                            {
                                udoCommand.CommandType = CommandType.Text;
                                // The address is bound as the @IpAddress parameter, so it is
                                // matched as a value rather than spliced into the SQL text.
                                udoCommand.CommandText = "Select cisDaysToKeepEvtFiles from tblsysCfgIndividualSet where cisIPAddress = @IpAddress";
                                udoCommand.Parameters.Add(new SqlParameter("@IpAddress", mstrIpAddress));

                                udoCommand.Connection = (SqlConnection)mSQLConnection;
                                days = udoCommand.ExecuteScalar() == null ? 0 : Convert.ToInt32(udoCommand.ExecuteScalar());

                                udoCommand.Dispose();
                                udoCommand = null;
                            }
                            catch (Exception ex)
                            {
                                udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_DB, "BLBDBInfoConfig ::GetEvtThreshold: Error while getting event files threshold value:Error:" + ex.Message);
                            }
                            break;
                        }
                    case TELLENOREnumDBType.ORACLE:
                        {
                            break;
                        }
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_DB, "BLBDBInfoConfig ::GetEvtThreshold: Error while getting event files threshold value:Error:" + ex.Message);

                return 0;
            }
            finally
            {
                udoConInfo = null;
                if (mSQLConnection != null)
                {
                    mSQLConnection.Close();
                    mSQLConnection.Dispose();
                }
                mSQLConnection = null;
            }
            udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_DB, "BLBDBInfoConfig :: GetEvtThreshold : Exit from the method GetEvtThreshold.");

            return days;
        }

        /// <summary>
        /// This method gets the Reader thread sleep interval value
        /// </summary>
        public int GetReaderThreadSleepIntervalInMilliseconds(string mstrIpAddress)
        {
            // Performs the same lookup as GetEvtThreshold, but for
            // cisReaderThreadSleepIntervalInMilliseconds. No row, DBNull or any failure yields 0.
            udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_DB, "BLBDBInfoConfig ::GetReaderThreadSleepIntervalInMilliseconds: Enter into the method GetReaderThreadSleepIntervalInMilliseconds.");

            BLMDBConInfo udoConInfo = null;
            int sleepInterval = 0;

            try
            {
                switch (mudoBLMDBConInfo.ConnectionType)
                {
                    case TELLENOREnumDBType.SQL_SERVER:
                        {
                            BLMDBConSQL udoDBConInfo = (BLMDBConSQL)mudoBLMDBConInfo;

                            SqlCommand udoCommand = new SqlCommand();

                            try
                            {
                                mSQLConnection = OpenConnection(udoDBConInfo);
                                udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_DB, "BLBDBInfoConfig ::GetReaderThreadSleepIntervalInMilliseconds: Successfully open the connection.");
                            }
                            catch (Exception ex)
                            {
                                udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_DB, "BLBDBInfoConfig ::GetReaderThreadSleepIntervalInMilliseconds: Error while opening the connection:Error:" + ex.Message);

                                return 0;
                            }
                            try
                            {
                                udoCommand.CommandType = CommandType.Text;
                                udoCommand.CommandText = "Select cisReaderThreadSleepIntervalInMilliseconds from tblsysCfgIndividualSet where cisIPAddress = @IpAddress";
                                udoCommand.Parameters.Add(new SqlParameter("@IpAddress", mstrIpAddress));

                                udoCommand.Connection = (SqlConnection)mSQLConnection;
                                sleepInterval = udoCommand.ExecuteScalar() == null ? 0 : Convert.ToInt32(udoCommand.ExecuteScalar());

                                udoCommand.Dispose();
                                udoCommand = null;
                            }
                            catch (Exception ex)
                            {
                                udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_DB, "BLBDBInfoConfig ::GetReaderThreadSleepIntervalInMilliseconds: Error while getting event files threshold value:Error:" + ex.Message);
                            }
                            break;
                        }
                    case TELLENOREnumDBType.ORACLE:
                        {
                            break;
                        }
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_DB, "BLBDBInfoConfig ::GetReaderThreadSleepIntervalInMilliseconds: Error while getting event files threshold value:Error:" + ex.Message);

                return 0;
            }
            finally
            {
                udoConInfo = null;
                if (mSQLConnection != null)
                {
                    mSQLConnection.Close();
                    mSQLConnection.Dispose();
                }
                mSQLConnection = null;
            }
            udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_DB, "BLBDBInfoConfig :: GetReaderThreadSleepIntervalInMilliseconds : Exit from the method GetReaderThreadSleepIntervalInMilliseconds.");

            return sleepInterval;
        }

        /// <summary>
        /// This method gets the Reader thread while loop sleep interval value
        /// </summary>
        public int GetReaderThreadWhileLoopSleepIntervalInMilliseconds(string mstrIpAddress)
        {
            // Performs the same lookup again for
            // cisReaderThreadWhileLoopSleepIntervalInMilliseconds, returning 0 for a missing row,
            // a null value or any error.
            udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_DB, "BLBDBInfoConfig :: GetReaderThreadWhileLoopSleepIntervalInMilliseconds : Enter into the method GetReaderThreadWhileLoopSleepIntervalInMilliseconds.");

            BLMDBConInfo udoConInfo = null;
            int sleepInterval = 0;

            try
            {
                switch (mudoBLMDBConInfo.ConnectionType)
                {
                    case TELLENOREnumDBType.SQL_SERVER:
                        {
                            BLMDBConSQL udoDBConInfo = (BLMDBConSQL)mudoBLMDBConInfo;

                            SqlCommand udoCommand = new SqlCommand();

                            try
                            {
                                mSQLConnection = OpenConnection(udoDBConInfo);
                                udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_DB, "BLBDBInfoConfig :: GetReaderThreadWhileLoopSleepIntervalInMilliseconds : Successfully open the connection.");
                            }
                            catch (Exception ex)
                            {
                                udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_DB, "BLBDBInfoConfig :: GetReaderThreadWhileLoopSleepIntervalInMilliseconds : Error while opening the connection:Error:" + ex.Message);

                                return 0;
                            }
                            try
                            {
                                udoCommand.CommandType = CommandType.Text;
                                udoCommand.CommandText = "Select cisReaderThreadWhileLoopSleepIntervalInMilliseconds from tblsysCfgIndividualSet where cisIPAddress = @IpAddress";
                                udoCommand.Parameters.Add(new SqlParameter("@IpAddress", mstrIpAddress));

                                udoCommand.Connection = (SqlConnection)mSQLConnection;
                                sleepInterval = udoCommand.ExecuteScalar() == null ? 0 : Convert.ToInt32(udoCommand.ExecuteScalar());

                                udoCommand.Dispose();
                                udoCommand = null;
                            }
                            catch (Exception ex)
                            {
                                udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_DB, "BLBDBInfoConfig :: GetReaderThreadWhileLoopSleepIntervalInMilliseconds : Error while getting event files threshold value:Error:" + ex.Message);
                            }
                            break;
                        }
                    case TELLENOREnumDBType.ORACLE:
                        {
                            break;
                        }
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_DB, "BLBDBInfoConfig :: GetReaderThreadWhileLoopSleepIntervalInMilliseconds : Error while getting event files threshold value:Error:" + ex.Message);

                return 0;
            }
            finally
            {
                udoConInfo = null;
                if (mSQLConnection != null)
                {
                    mSQLConnection.Close();
                    mSQLConnection.Dispose();
                }
                mSQLConnection = null;
            }
            udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_DB, "BLBDBInfoConfig :: GetReaderThreadWhileLoopSleepIntervalInMilliseconds : Exit from the method GetReaderThreadSleepIntervalInMilliseconds.");

            return sleepInterval;
        }

        public void createtheDataset()
        {
            // Replaces ldstemp with a fresh set, discarding any staged rows. The single table gets
            // twelve columns in a fixed order that SqlBulkCopy in InsertIntoDatabase maps by
            // position, so reordering them changes which destination column receives each value.
            ldstemp = new DataSet();
            DataTable ldttemp = new DataTable();
            DataColumn ldcIndividualSetID = new DataColumn();
            DataColumn ldcGeneratedDateTime = new DataColumn();
            DataColumn ldcEvtID = new DataColumn();
            DataColumn ldcFileName1 = new DataColumn();
            DataColumn ldcUserName = new DataColumn();
            DataColumn ldcNodeAddress = new DataColumn();
            DataColumn ldcMachineName = new DataColumn();
            DataColumn ldcUserSIDValue = new DataColumn();
            DataColumn ldcDomainName = new DataColumn();
            DataColumn ldcEntryType = new DataColumn();
            DataColumn ldcAccesses = new DataColumn();

            // eldEventLogID comes first, but InsertIntoDatabase never sets it, so every staged row
            // sends DBNull in that position.
            DataColumn ldcEventLogID = new DataColumn();
            ldcEventLogID.ColumnName = "eldEventLogID";

            ldcIndividualSetID.ColumnName = "eldIndividualSetID";
            ldcGeneratedDateTime.ColumnName = "eldGeneratedDateTime";
            ldcEvtID.ColumnName = "eldEvtID";
            ldcFileName1.ColumnName = "eldFileName1";
            ldcUserName.ColumnName = "eldUserName";
            ldcNodeAddress.ColumnName = "eldNodeAddress";
            ldcMachineName.ColumnName = "eldMachineName";
            ldcUserSIDValue.ColumnName = "eldUserSIDValue";
            ldcDomainName.ColumnName = "eldDomainName";
            ldcEntryType.ColumnName = "eldEntryType";
            ldcAccesses.ColumnName = "eldAccesses";
            // Only four columns get explicit types. The rest keep DataColumn's default type of
            // string, which matches the ToString values stored into them. eldIndividualSetID is
            // Int64, so the int file-system ID is widened when assigned.
            ldcIndividualSetID.DataType = typeof(Int64);
            ldcEventLogID.DataType = typeof(Int64);
            ldcGeneratedDateTime.DataType = typeof(DateTime);
            ldcEvtID.DataType = typeof(int);
            ldstemp.DataSetName = "ldstemp";
            ldstemp.Tables.AddRange(new DataTable[] { ldttemp });
            ldttemp.Columns.AddRange(new DataColumn[] { ldcEventLogID, ldcIndividualSetID, ldcGeneratedDateTime, ldcEvtID, ldcFileName1, ldcUserName, ldcNodeAddress, ldcMachineName, ldcUserSIDValue, ldcDomainName, ldcEntryType, ldcAccesses });

            // The table name applies only within the DataSet; the bulk copy target comes from
            // DestinationTableName.
            ldttemp.TableName = "Table1";
        }

        public static bool IsAbletoConnectToDB()
        {
            // Reports whether a connection can be opened with the current settings by opening one
            // and closing it at once. An open failure, or an unset static that throws on
            // ConnectionType, returns false. For any ConnectionType other than SQL_SERVER nothing
            // is tried and true is returned.
            BLMDBConInfo udoConInfo = null;
            IDbConnection mudoSQLConnection = null;

            try
            {
                switch (mudoBLMDBConInfo.ConnectionType)
                {
                    case TELLENOREnumDBType.SQL_SERVER:
                        {
                            BLMDBConSQL udoDBConInfo = (BLMDBConSQL)mudoBLMDBConInfo;
                            SqlCommand udoCommand = new SqlCommand();
                            try
                            {
                                mudoSQLConnection = OpenConnection(udoDBConInfo);
                                mudoSQLConnection.Close();
                            }
                            catch (Exception ex)
                            {
                                udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_DB, "BLBDBInfoConfig :: IsAbletoConnectToDB : Error:" + ex.Message);
                                mudoSQLConnection = null;
                                return false;
                            }
                            break;
                        }
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                mudoSQLConnection = null;
                return false;
            }

            return true;
        }
        #endregion

    }
}
