/*
 * Keeps one SQL Server connection profile in an XML file and uses that profile to read, save and
 * delete filer settings in a database. Unless the caller asks for plain XML, the file is encrypted
 * with a GUID taken from a MachineID.xml in the same folder. ReadFile and WriteFile handle the
 * file side, and ReadFile also puts a fully parsed profile into the shared mudoBLMDBConInfo field,
 * which every database method switches on. InsertUpdateNASLocalSettings calls ReadFile itself when
 * that field is null, while the other database methods need it set beforehand. Each database
 * method keeps its connection in the shared mSQLConnection field and closes, disposes and clears
 * it in finally, so two of these calls must not run at the same time.
 */
using System;
using System.Data;
using System.IO;
using System.Xml;
using System.Data.SqlClient;
using System.Windows.Forms;
using System.Collections;
using WelneBex;
using System.Text;
using System.Collections.Generic;

namespace BrateVio
{
    #region info config

    /// <summary>
    /// Reads and write database connection information to and from 
    /// configuration file for specific database
    /// </summary>
    /// <remarks>
    /// <para>
    /// <c>BLBDBInfoConfig</c> is a class that handles the read 
    /// and write operations on database configuration file.
    /// The application in which you have to read/write the connection 
    /// details objects should  inherit the
    /// <see cref="BrateVio.BLMDBConInfo">
    /// BrateVio.BLMDBConInfo Class</see>
    /// </para>
    /// </remarks>
    public partial class BLBDBInfoConfig
    {
        /// <summary>
        /// Read database setting from configuration file
        /// </summary>
        /// <param name="strFileNameWithPath">
        /// String full filename with full path of existing configuration file
        /// </param>
        /// <param name="IsUnencripted">
        /// is <c>true</c> if the configuration file is unencrypted otherwise <c>false</c>
        /// </param>
        /// <returns>
        /// Object of database info
        /// </returns>
        /// <remarks>
        /// <para>
        /// <c>ReadFile</c> decrypts the encrypted file using the machine ID
        /// as key and reads the database settings from it.
        /// </para>
        /// </remarks>
        public static BLMDBConSQL ReadFile(string strFileNameWithPath, bool IsUnencripted)
        {
            // The plain branch fills this document by Load, and the encrypted branch replaces it
            // with the result of DecryptFile.
            System.Xml.XmlDocument xmlDocument = new System.Xml.XmlDocument();
            System.Xml.XmlElement xmlElement = null;
            System.Xml.XmlTextReader xmlTextReader = null;
            // This instance is what the method returns on every path, so callers get an object and
            // never null. It keeps its default values when the file can't be read or has no MSSQL
            // root.
            BLMDBConSQL ludoDBconInfo = new BLMDBConSQL();

            // Holds the sections parsed from MachineID.xml. The GUID for decryption comes from one
            // of those sections.
            BLDMachineIDFile xmlMID = new BLDMachineIDFile();
            string dirNameWithoutFile = null;
            // new Guid() starts out equal to Guid.Empty, and it keeps that value unless a machine
            // ID section parses below.
            System.Guid machId = new Guid();

            // The empty catch at the end swallows every error, including a missing child element
            // in the XML. The caller then gets whatever the instance holds at that point.
            try
            {
                // With IsUnencripted true, the named file is parsed as XML as it stands. Otherwise
                // a .cfg file is decrypted with the machine GUID.
                if (IsUnencripted)
                {
                    //Reading the datbase connection values from xml file
                    xmlTextReader = new System.Xml.XmlTextReader(strFileNameWithPath);
                    // With no resolver, the reader fetches no DTD or other external resource that
                    // the file refers to.
                    xmlTextReader.XmlResolver = null;
                    try
                    {
                        // A failure here sets the shared profile to null, but the method still
                        // goes on to Load.
                        xmlTextReader.Read();
                    }
                    catch
                    {
                        mudoBLMDBConInfo = null;
                    }
                    try
                    {
                        // If Load fails, the shared profile points at the still-empty instance and
                        // the document stays empty, so the MSSQL lookup below finds nothing.
                        xmlDocument.Load(xmlTextReader);
                    }
                    catch
                    {
                        mudoBLMDBConInfo = ludoDBconInfo;
                    }
                    xmlTextReader.Close();
                }
                else
                {
                    // MachineID.xml is looked for in the same folder as the configuration file.
                    dirNameWithoutFile = System.IO.Path.GetDirectoryName(strFileNameWithPath);
                    try
                    {
                        // A read failure doesn't end the method. It only points the shared profile
                        // at the empty instance and carries on.
                        xmlMID.Read(dirNameWithoutFile + @"\\" + "MachineID.xml");
                    }
                    catch
                    {
                        mudoBLMDBConInfo = ludoDBconInfo;
                    }
                    // Only TELLENORMachineIDSection entries count. Each parsable GUID overwrites
                    // machId, so with several such sections the last valid one is used.
                    foreach (ISection section in xmlMID.Sections)
                    {
                        if (section is TELLENORMachineIDSection)
                        {
                            TELLENORMachineIDSection mid = (TELLENORMachineIDSection)section;
                            try
                            {
                                // new Guid(string) throws on text that isn't a GUID. The catch
                                // then keeps the earlier machId value.
                                machId = new Guid(mid.MachineGuid);
                            }
                            catch
                            {
                                mudoBLMDBConInfo = ludoDBconInfo;
                            }
                        }
                    }
                    // A missing GUID doesn't stop the method: decryption below still runs with
                    // whatever machId holds.
                    if (machId.CompareTo(Guid.Empty) == 0)
                    {
                        mudoBLMDBConInfo = ludoDBconInfo;
                    }

                    // The extension test ignores case because of ToUpper. For example,
                    // C:\App\Config\DBConfig.xml becomes C:\App\Config\DBConfig.cfg, while a name
                    // that already ends in .cfg, or in any other extension, is used as given.
                    if (System.IO.Path.GetExtension(strFileNameWithPath).ToUpper() == ".XML")
                    {
                        strFileNameWithPath = dirNameWithoutFile + @"\" + System.IO.Path.GetFileNameWithoutExtension(strFileNameWithPath) + ".cfg";  
                    }

                    // A file that does not decrypt gives the empty instance without keeping it, so
                    // a profile read before stays in use, and none stays null for
                    // InsertUpdateNASLocalSettings to read the file again.
                    try
                    {
                        xmlDocument = PELNETORijndaelProvider.DecryptFile(strFileNameWithPath, machId);
                    }
                    catch
                    {
                        return ludoDBconInfo;
                    }

                }

                // The path is resolved from the document node, so it only matches a root element
                // named MSSQL. Any other root leaves the instance empty and the shared profile
                // unchanged.
                xmlElement = (System.Xml.XmlElement)xmlDocument.SelectSingleNode("MSSQL");
                if (xmlElement != null)
                {

                    // If a child element is missing, SelectSingleNode returns null and InnerText
                    // throws. The outer catch then returns a partly filled instance and leaves the
                    // shared field as it was.
                    ludoDBconInfo.ServerName = xmlElement.SelectSingleNode("ServerName").InnerText;
                    ludoDBconInfo.DatabaseName = xmlElement.SelectSingleNode("Database").InnerText;
                    // The text is compared with the enum member's name, which is the form
                    // WriteFile stores. Any other text, including the same name in a different
                    // case, counts as trusted, and then user name and password are not read.
                    if (xmlElement.SelectSingleNode("ConnectionType").InnerText == (BLMDBConSQL.enumConType.enmSQL).ToString())
                    {
                        ludoDBconInfo.ConnectionType = BLMDBConSQL.enumConType.enmSQL;
                        ludoDBconInfo.UserName = xmlElement.SelectSingleNode("UserName").InnerText;
                        ludoDBconInfo.Password = xmlElement.SelectSingleNode("Password").InnerText;
                    }
                    else
                    {
                        ludoDBconInfo.ConnectionType = BLMDBConSQL.enumConType.enmTrusted;
                    }
                    // The shared profile is replaced only here, after the MSSQL element parsed
                    // without error.
                    mudoBLMDBConInfo = ludoDBconInfo;
                }
            }
            catch
            {
            }
             return ludoDBconInfo;
         }

        /// <summary>
        /// Writes the database connection information to configuration file.
        /// </summary>
        /// <param name="udoDatabaseInfo">
        /// BLMDBConInfo object which holds the database vendor type according
        /// to the database it will write the connection information
        /// </param>
        /// <param name="strFileNameWithPath">
        /// String full filename with full path of existing configuration file
        /// </param>
        /// <returns>
        /// Object represent the database type  
        /// </returns>
        /// <remarks>
        /// <para>
        /// <c>WriteFile</c> saves the connection information to the
        /// configuration file.</para>
        /// </remarks>
        public object WriteFile(BLMDBConInfo udoDatabaseInfo, string strFileNameWithPath)
        {
            // The catch blocks below point the shared profile at this new, empty instance.
            BLMDBConSQL ludoDBconInfo = new BLMDBConSQL();

            BLDMachineIDFile xmlMID = new BLDMachineIDFile();
            System.Guid machId = new Guid();
            try
            {
                System.Xml.XmlDocument xmlDocument = new System.Xml.XmlDocument();
                System.Xml.XmlElement xmlElementMSSQL = null;
                System.Xml.XmlElement xmlElement = null;

                string pdirNameWithoutFile = null;
                // The folder is everything up to and including the last backslash. For example,
                // C:\App\Config\DBConfig.cfg gives C:\App\Config\.
                pdirNameWithoutFile = strFileNameWithPath.Substring(0, strFileNameWithPath.LastIndexOf("\\") + 1);

                // The folder is created when missing, so the encrypted file can be written into
                // it.
                if (!(System.IO.Directory.Exists(pdirNameWithoutFile)))
                {
                    System.IO.Directory.CreateDirectory(pdirNameWithoutFile);
                }

                if (System.IO.File.Exists(strFileNameWithPath))
                {
                    // The attributes are reset to Normal so that a read-only or hidden file can
                    // still be deleted. The old file is removed before the new one exists.
                    Microsoft.VisualBasic.FileSystem.SetAttr(strFileNameWithPath, Microsoft.VisualBasic.FileAttribute.Normal);
                    System.IO.File.Delete(strFileNameWithPath);
                }

                BLMDBConSQL ludoSQLConnInfo = null;
                // The check compares the runtime type name, so only an object whose class is named
                // exactly BLMDBConSQL gets an MSSQL element. For any other profile,
                // xmlElementMSSQL stays null when it reaches AppendChild.
                if ((Microsoft.VisualBasic.Information.TypeName(udoDatabaseInfo) == "BLMDBConSQL"))
                {
                    ludoSQLConnInfo = (BLMDBConSQL)udoDatabaseInfo;

                    xmlElementMSSQL = xmlDocument.CreateElement("MSSQL");

                    xmlElement = xmlDocument.CreateElement("ServerName");
                    xmlElement.InnerText = ludoSQLConnInfo.ServerName;
                    xmlElementMSSQL.AppendChild(xmlElement);

                    xmlElement = xmlDocument.CreateElement("Database");
                    xmlElement.InnerText = ludoSQLConnInfo.DatabaseName;
                    xmlElementMSSQL.AppendChild(xmlElement);

                    xmlElement = xmlDocument.CreateElement("ConnectionType");
                    // The enum member's name is written, and ReadFile later compares the stored
                    // text with that same name.
                    xmlElement.InnerText = Convert.ToString(ludoSQLConnInfo.ConnectionType);
                    xmlElementMSSQL.AppendChild(xmlElement);
                    // User name and password are stored only for SQL authentication. A trusted
                    // profile has just server, database and type.
                    if (ludoSQLConnInfo.ConnectionType == BLMDBConSQL.enumConType.enmSQL)
                    {
                        xmlElement = xmlDocument.CreateElement("UserName");
                        xmlElement.InnerText = ludoSQLConnInfo.UserName;
                        xmlElementMSSQL.AppendChild(xmlElement);
                        xmlElement = xmlDocument.CreateElement("Password");
                        xmlElement.InnerText = ludoSQLConnInfo.Password;
                        xmlElementMSSQL.AppendChild(xmlElement);
                    }
                }
                // The MSSQL element becomes the document root that ReadFile searches for.
                xmlDocument.AppendChild(xmlElementMSSQL);

                try
                {
                    xmlMID.Read(pdirNameWithoutFile + @"\\" + "MachineID.xml");
                }
                catch
                {
                    mudoBLMDBConInfo = ludoDBconInfo;
                }
                // GUIDs are chosen the same way as in ReadFile: the last parsable one in a
                // TELLENORMachineIDSection wins.
                foreach (ISection section in xmlMID.Sections)
                {
                    if (section is TELLENORMachineIDSection)
                    {
                        TELLENORMachineIDSection mid = (TELLENORMachineIDSection)section;
                        try
                        {
                            machId = new Guid(mid.MachineGuid);
                        }
                        catch
                        {
                            mudoBLMDBConInfo = ludoDBconInfo;
                        }
                    }
                }
                // As in ReadFile, a missing GUID doesn't stop the write.
                if (machId.CompareTo(Guid.Empty) == 0)
                {
                    mudoBLMDBConInfo = ludoDBconInfo;
                }

                try
                {
                    // The document is encrypted with machId. ReadFile can only decrypt it when it
                    // reads the same GUID from the MachineID.xml next to the file.
                    PELNETORijndaelProvider.EncryptFile(xmlDocument, strFileNameWithPath, machId);

                }
                catch
                {
                    // The old file is gone: the failure goes to the messages below.
                    throw;
                }

            }
            catch (System.ArgumentException)
            {
                // ArgumentException and UnauthorizedAccessException both show the permission
                // message, and any other exception shows its own text. No error reaches the
                // caller.
                MessageBox.Show("You do not have enough permissions to save the Database connection details, so the current Database connection details would not be saved for Login screen.", "LT Auditor+", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (System.UnauthorizedAccessException)
            {
                MessageBox.Show("You do not have enough permissions to save the Database connection details, so the current Database connection details would not be saved for Login screen.", "LT Auditor+", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message,"LT Auditor+",MessageBoxButtons.OK,MessageBoxIcon.Error);
            }
            // Null is returned whether or not the file was written. Success shows only as the
            // absence of an error message.
            return null;
        }

        /// <summary>
        /// Inserts the settings of NAS in SLS database.
        /// </summary>
        /// <param name="objSettings">
        /// <see cref="JALTETRA.LTAplus.Settings.Settings"/> class instance which contains the 
        /// new settings for NAS
        /// </param>
        /// <param name="IsUpdate">
        /// true to update the existing settings, false to insert new settings.
        /// </param>
        /// <returns>
        /// true if settings are committed else false.
        /// </returns>
        /// <remarks>
        /// <para>
        /// Connects to the database and adds the new settings to corresponding tables
        /// </para>
        /// <para>
        /// <c>InsertUpdateNASLocalSettings</c> makes entry into the database tables:
        /// IndividualSettings
        /// NetAppSharedPaths
        /// </para>
        /// </remarks>
        public Boolean InsertUpdateNASLocalSettings(Settings objSettings, Boolean IsUpdate)
        {
            BLMDBConInfo ludoDBConInfo = null;
            System.Data.SqlClient.SqlTransaction trnScope = null;
            Boolean blnMakeEntry = false;

            try
            {
                // Only this database method loads the profile by itself. For a startup folder of
                // C:\App\Bin it reads C:\App\Config\DBConfig.cfg, the parent folder plus Config,
                // through the encrypted branch of ReadFile.
                if (mudoBLMDBConInfo == null)
                {
                    string strAppPath = null;
                    string DBConfigFilePath = null;
                    strAppPath = System.Windows.Forms.Application.StartupPath;
                    DBConfigFilePath = strAppPath.Substring(0, strAppPath.LastIndexOf(Path.DirectorySeparatorChar, strAppPath.Length - 1)) + "\\Config\\DBConfig.cfg";
                    // The return value is dropped, and only the shared field set inside ReadFile
                    // is used. If that field is still null, the switch throws and the catch
                    // returns false.
                    BLBDBInfoConfig.ReadFile(DBConfigFilePath, false);
                }

                // Only the etypMSSQLServer2005 case does any work. Oracle and any other value
                // leave the result false.
                switch (mudoBLMDBConInfo.ConnectionType)
                {
                    case TELLENOREnumDBType.etypOracle:
                        break;
                    case TELLENOREnumDBType.etypMSSQLServer2005:
                        BLMDBConSQL ludoBLMDBConSQL;
                        // A shared profile of another class throws InvalidCastException here,
                        // which ends in the catch and returns false.
                        ludoBLMDBConSQL = (BLMDBConSQL)mudoBLMDBConInfo;
                        SqlCommand lcmdSQL = new SqlCommand();

                        try
                        {
                            mSQLConnection = BLBDBInfoConfig.OpenConnection(ludoBLMDBConSQL);
                            // The connection is opened when it isn't open already, since
                            // BeginTransaction below needs an open connection.
                            if (mSQLConnection.State != System.Data.ConnectionState.Open)
                            {
                                mSQLConnection.Open();
                            }
                        }
                        catch
                        {
                            // On a connection failure the method returns false before any
                            // transaction exists. The finally block still closes whatever
                            // connection was assigned.
                            MessageBox.Show("An error occured while connecting to the database; please ensure the database is online" + '\r' + '\n' + "and the credentials supplied are correct");
                            return false;
                        }

                        // Every write below runs in this one transaction. A failure at any step
                        // undoes the individual settings, the shared paths and the common settings
                        // together.
                        trnScope = (SqlTransaction)mSQLConnection.BeginTransaction();
                        lcmdSQL.Transaction = trnScope;

                        lcmdSQL.CommandType = CommandType.StoredProcedure;

                        // IsUpdate picks between the update and insert procedures. Only the update
                        // call is passed the existing set ID, further down.
                        if (IsUpdate)
                        {
                            lcmdSQL.CommandText = "usys_NASIndividualSettingsU";
                        }
                        else
                        {
                            lcmdSQL.CommandText = "usys_NASIndividualSettingsI";
                        }
                        lcmdSQL.Connection = (SqlConnection)mSQLConnection;

                        lcmdSQL.Parameters.AddWithValue("@cisIPAddress", objSettings.IpAddressCellera);
                        lcmdSQL.Parameters.AddWithValue("@cisMajorVersion", objSettings.MajorVersion);
                        lcmdSQL.Parameters.AddWithValue("@cisMinorVersion", objSettings.MinorVersion);
                        lcmdSQL.Parameters.AddWithValue("@cisUserName", objSettings.LocalUsername);
                        lcmdSQL.Parameters.AddWithValue("@cisPassword", objSettings.LocalPassword);
                        lcmdSQL.Parameters.AddWithValue("@cisMatchTimeDiff", objSettings.MatchTimeDiff);
                        lcmdSQL.Parameters.AddWithValue("@cisEventReaderDelay", objSettings.EventReaderDelay);
                        if (IsUpdate)
                        {
                            lcmdSQL.Parameters.AddWithValue("@cisIndividualSetID", objSettings.IndividualSetID);
                        }
                        lcmdSQL.Parameters.AddWithValue("@cisEvtLogPath", objSettings.EvtLogPath);

                        lcmdSQL.Parameters.AddWithValue("@cisMachineName", objSettings.MachineNameCellera);

                        lcmdSQL.Parameters.AddWithValue("@cisFilerSystemID", objSettings.FilerSystemID);

                        lcmdSQL.Parameters.AddWithValue("@cisDaysToKeepEvtFiles", objSettings.DaysToKeepEvtFiles);

                        lcmdSQL.Parameters.AddWithValue("@cisReaderThreadSleepIntervalInMilliseconds", objSettings.ReaderThreadSleepIntervalInMilliseconds);

                        lcmdSQL.Parameters.AddWithValue("@cisReaderThreadWhileLoopSleepIntervalInMilliseconds", objSettings.ReaderThreadWhileLoopSleepIntervalInMilliseconds);

                        // Auditing is sent as 1 on every insert and update.
                        lcmdSQL.Parameters.AddWithValue("@cisAuditing", 1);

                        lcmdSQL.ExecuteNonQuery();

                        // The insert procedure returns no ID, so a new filer's set ID, which its
                        // shared paths are keyed by, is read back by its address in the same
                        // transaction.
                        if (!IsUpdate)
                        {
                            lcmdSQL.Parameters.Clear();
                            lcmdSQL.CommandType = CommandType.Text;
                            lcmdSQL.CommandText = "Select cisIndividualSetID from tblsysCfgIndividualSet where cisIPAddress = @IpAddress";
                            lcmdSQL.Parameters.AddWithValue("@IpAddress", objSettings.IpAddressCellera);
                            // ExecuteScalar returns the first column of the first row, so if
                            // several filers share an address the first row returned decides. With
                            // no row it returns null, and Convert.ToInt64 turns null into 0.
                            objSettings.IndividualSetID = Convert.ToInt64(lcmdSQL.ExecuteScalar());
                        }

                        // A null list leaves the stored paths untouched. A non-null list, even an
                        // empty one, first deletes every path under this set ID and then inserts
                        // its entries, so it replaces what was stored.
                        if (objSettings.MountPointSettings !=null)
                        {
                            lcmdSQL.Parameters.Clear();
                            lcmdSQL.CommandType = CommandType.StoredProcedure;
                            lcmdSQL.CommandText = "usys_NetAppSharedPathD";
                            lcmdSQL.Connection = (SqlConnection)mSQLConnection;

                            lcmdSQL.Parameters.AddWithValue("@csplIndividualSetID", objSettings.IndividualSetID);


                            lcmdSQL.ExecuteNonQuery();


                            // The count is read again on each pass. Entries are inserted in list
                            // order, all under the same set ID.
                            for (int intCount = 0; intCount < objSettings.MountPointSettings.Count; intCount++)
                            {
                                lcmdSQL.Parameters.Clear();
                                lcmdSQL.CommandType = CommandType.StoredProcedure;
                                lcmdSQL.CommandText = "usys_NetAppSharedPathI";
                                lcmdSQL.Connection = (SqlConnection)mSQLConnection;

                                // Each entry has to be a string array as GetNASLocalSettings gives
                                // the rows: the set ID at [0], the shared path at [1] and the mount
                                // point at [2]. The paths are stored under this filer's set ID. Any
                                // other element type throws and rolls back the whole transaction.
                                string[] lstrSharedPathRow = (string[])objSettings.MountPointSettings[intCount];

                                lcmdSQL.Parameters.AddWithValue("@csplIndividualSetID", objSettings.IndividualSetID);
                                lcmdSQL.Parameters.AddWithValue("@SharedPath", lstrSharedPathRow[1]);
                                lcmdSQL.Parameters.AddWithValue("@MountPoint", lstrSharedPathRow[2]);

                                lcmdSQL.ExecuteNonQuery();
                            }

                        }
                        // Common settings go through the insert procedure on every save, whether
                        // IsUpdate is true or false.
                        lcmdSQL.Parameters.Clear();
                        lcmdSQL.CommandType = CommandType.StoredProcedure;
                        lcmdSQL.CommandText = "usys_NASCommonSettingsI";
                        lcmdSQL.Connection = (SqlConnection)mSQLConnection;

                        lcmdSQL.Parameters.AddWithValue("@ccsLogForService", objSettings.LogForService);
                        lcmdSQL.Parameters.AddWithValue("@ccsLogForEVT", objSettings.LogForEVT);
                        lcmdSQL.Parameters.AddWithValue("@ccsLogForWatcher", objSettings.LogForWatcher);
                        lcmdSQL.Parameters.AddWithValue("@ccsLogForDB", objSettings.LogForDB);
                        lcmdSQL.Parameters.AddWithValue("@ccsLogLifeCycle", objSettings.LogLifeCycle);
                        lcmdSQL.Parameters.AddWithValue("@ccsArchiveUnmatchedInterval", objSettings.ArchiveUnmatchedInterval);
                        lcmdSQL.Parameters.AddWithValue("@ccsDeleteUnmatchedInterval", objSettings.DeleteUnmatchedInterval);
                        lcmdSQL.Parameters.AddWithValue("@ccsEvtLogReaderThreshold", objSettings.EventLogReader);
                        lcmdSQL.Parameters.AddWithValue("@ccsFileWatcherThreshold", objSettings.FileWatcher);
                        lcmdSQL.ExecuteNonQuery();

                        

                        lcmdSQL.Dispose();
                        lcmdSQL = null;
                        // The commit happens only after every step succeeded, and only then does
                        // the result become true.
                        trnScope.Commit();
                        blnMakeEntry = true;

                        break;
                        
                }
            }
            catch
            {
                // Any failure after BeginTransaction rolls everything back. The exception is
                // swallowed and the method returns false.
                if (trnScope != null)
                {
                    trnScope.Rollback();
                }
            }
            finally
            {
                if (ludoDBConInfo != null)
                    ludoDBConInfo = null;

                // The connection is closed, disposed and cleared on every exit, so the next
                // database method starts from a null field.
                if (mSQLConnection != null)
                {
                    mSQLConnection.Close();
                    mSQLConnection.Dispose();
                    mSQLConnection = null;
                }
            }
            return blnMakeEntry;
        }

        /// <summary>
        /// Gets the settings of NAS from SLS database.
        /// </summary>
        /// <param name="MountPointSettings">
        /// Arraylist receiving the shared path and mount point settings of all NAS
        /// </param>
        /// <returns>
        /// List of the settings of all NAS.
        /// </returns>
        /// <remarks>
        /// <para>
        /// Connects to the SLS database and gets the NAS settings
        /// </para>
        /// <para>
        /// <c>GetNASLocalSettings</c> retrieves the NAS settings from:
        /// IndividualSettings       
        /// NetAppSharedPaths
        /// </para>
        /// </remarks>
        public List<Settings> GetNASLocalSettings(out ArrayList MountPointSettings)
        {
            // Both lists are created first, so the caller gets non-null collections even on an
            // early return or an error.
            MountPointSettings = new ArrayList();
            List<Settings> lobjSettingsList = new List<Settings>();
            Settings lobjSettings = null;
            BLMDBConInfo ludoDBConInfo = null;


            try
            {
                // With no shared profile this throws a NullReferenceException. The catch reports
                // it, and the lists come back empty.
                switch (mudoBLMDBConInfo.ConnectionType)
                {
                    case TELLENOREnumDBType.etypOracle:
                        break;
                    case TELLENOREnumDBType.etypMSSQLServer2005:
                        BLMDBConSQL ludoBLMDBConSQL;
                        ludoBLMDBConSQL = (BLMDBConSQL)mudoBLMDBConInfo;
                        SqlCommand lcmdSQL = new SqlCommand();

                        try
                        {
                            mSQLConnection = BLBDBInfoConfig.OpenConnection(ludoBLMDBConSQL);
                        }
                        catch
                        {
                            MessageBox.Show("An error occured while connecting to the database; please ensure the database is online" + '\r' + '\n' + "and the credentials supplied are correct");
                            return lobjSettingsList;
                        }
                        SqlDataReader lSQLReader;

                        lcmdSQL.CommandType = CommandType.StoredProcedure;

                        lcmdSQL.CommandText = "usys_NASIndividualSettingsS";

                        lcmdSQL.Connection = (SqlConnection)mSQLConnection;
                        
                        // The reads run without a transaction, one procedure after the other on
                        // the same connection.
                        lSQLReader = lcmdSQL.ExecuteReader();

                        while (lSQLReader.Read())
                        {
                            lobjSettings = new Settings();

                            // Column ordinals are fixed. A NULL or a value of another type in any
                            // of these columns throws, and the catch then ends the read with the
                            // filers added so far.
                            lobjSettings.IndividualSetID = lSQLReader.GetInt64(0);
                            lobjSettings.FilerSystemID = lSQLReader.GetInt32(1);
                            lobjSettings.IPAddress = lSQLReader.GetString(2);
                            lobjSettings.MachineName = lSQLReader.GetString(3);
                            // The save reads the address and name from these fields, so a filer read
                            // here is written back unchanged.
                            lobjSettings.IpAddressCellera = lobjSettings.IPAddress;
                            lobjSettings.MachineNameCellera = lobjSettings.MachineName;
                            lobjSettings.MajorVersion = lSQLReader.GetInt32(4);
                            lobjSettings.MinorVersion = lSQLReader.GetInt32(5);
                            lobjSettings.LocalUsername = lSQLReader.GetString(6);
                            lobjSettings.LocalPassword = lSQLReader.GetString(7);
                            lobjSettings.MatchTimeDiff = lSQLReader.GetInt32(8);
                            lobjSettings.EventReaderDelay = lSQLReader.GetInt32(9);
                            lobjSettings.EvtLogPath = lSQLReader.GetString(10);
                            lobjSettings.DaysToKeepEvtFiles = lSQLReader.GetInt32(11);
                            lobjSettings.ReaderThreadSleepIntervalInMilliseconds = lSQLReader.GetInt32(12);
                            lobjSettings.ReaderThreadWhileLoopSleepIntervalInMilliseconds = lSQLReader.GetInt32(13);

                            // Filer system IDs 1 and 2 map to two fixed type names. Any other ID
                            // leaves FilerType unset.
                            if (lobjSettings.FilerSystemID == 1)
                            {
                                lobjSettings.FilerType = "NetApp";
                            }
                            else if (lobjSettings.FilerSystemID == 2)
                            {
                                lobjSettings.FilerType = "Celerra";
                            }
                            lobjSettingsList.Add(lobjSettings);

                        }
                        // The first reader has to be closed before the command runs again, because
                        // a connection without multiple active result sets allows only one open
                        // reader.
                        lSQLReader.Close();

                        // The same command object is reused. Only the procedure name changes,
                        // since neither call has parameters.
                        lcmdSQL.CommandText = "usys_NetAppSharedPathS";

                        lSQLReader = lcmdSQL.ExecuteReader();

                        while (lSQLReader.Read())
                        {
                            // Each row becomes three strings, the shape InsertUpdateNASLocalSettings
                            // saves: the filer's set ID as text, the shared path and the mount point.
                            string[] lstrSharedPathRow = new string[3];

                            // Reading starts at ordinal 1, so column 0 of the result is not used.
                            // Ordinal 1 gives the set ID, stored as text.
                            lstrSharedPathRow[0] = lSQLReader.GetInt64(1).ToString();
                            lstrSharedPathRow[1] = lSQLReader.GetString(2);
                            lstrSharedPathRow[2] = lSQLReader.GetString(3);


                            // Rows for every filer end up in this one list and can only be told
                            // apart by the set ID text at [0].
                            MountPointSettings.Add(lstrSharedPathRow); 

                            lstrSharedPathRow = null;

                        }


                        lSQLReader.Close();
                        lcmdSQL = null;
                        break;
                }
            }
            catch (System.Exception ex)
            {
                // What was read so far is returned: the message says it is not complete.
                MessageBox.Show("An error occured while reading the settings from the database:" + '\r' + '\n' + ex.Message);
            }
            finally
            {
                if (ludoDBConInfo != null)
                    ludoDBConInfo = null;

                if (mSQLConnection != null)
                {
                    mSQLConnection.Close();
                    mSQLConnection.Dispose();
                    mSQLConnection = null;
                }
            }
            return lobjSettingsList;
        }

        /// <summary>
        /// Reads the common settings row into a new object. The object is returned with its
        /// defaults when the connection fails, when there is no row or when the shared profile is
        /// not an SQL Server one.
        /// </summary>
        public CommonSettings GetCommonSettings()
        {
            // This object is returned on every path. It keeps its defaults for any field not
            // reached before an error.
            CommonSettings pCommonSettingsObj = new CommonSettings();
            BLMDBConInfo ludoDBConInfo = null;
            try
            {
                switch (mudoBLMDBConInfo.ConnectionType)
                {
                    case TELLENOREnumDBType.etypOracle:
                        break;
                    case TELLENOREnumDBType.etypMSSQLServer2005:
                        BLMDBConSQL ludoBLMDBConSQL;
                        ludoBLMDBConSQL = (BLMDBConSQL)mudoBLMDBConInfo;
                        SqlCommand lcmdSQL = new SqlCommand();

                        try
                        {
                            mSQLConnection = BLBDBInfoConfig.OpenConnection(ludoBLMDBConSQL);
                        }
                        catch
                        {
                            MessageBox.Show("An error occured while connecting to the database; please ensure the database is online" + '\r' + '\n' + "and the credentials supplied are correct");
                            return pCommonSettingsObj;
                        }
                        SqlDataReader lSQLReader;

                        lcmdSQL.CommandType = CommandType.StoredProcedure;

                        lcmdSQL.CommandText = "usys_NASCommonSettingsS";

                        lcmdSQL.Connection = (SqlConnection)mSQLConnection;

                        lSQLReader = lcmdSQL.ExecuteReader();

                        // HasRows is taken before reading, so the caller can tell stored values
                        // apart from defaults when the procedure returns nothing.
                        pCommonSettingsObj.HasRows = lSQLReader.HasRows;

                        // If several rows come back, each one overwrites the fields of the
                        // previous one, so the last row's values remain.
                        while (lSQLReader.Read())
                        {
                            
                            pCommonSettingsObj.CommonSetID = lSQLReader.GetInt64(0);
                            // The ordinals must match the procedure's column order. A NULL in any
                            // column throws, and the catch keeps the fields set so far.
                            pCommonSettingsObj.LogForService = lSQLReader.GetBoolean(1);
                            pCommonSettingsObj.LogForEVT = lSQLReader.GetBoolean(2);
                            pCommonSettingsObj.LogForWatcher = lSQLReader.GetBoolean(3);
                            pCommonSettingsObj.LogForDB = lSQLReader.GetBoolean(4);
                            pCommonSettingsObj.LogLifeCycle = lSQLReader.GetInt64(5);
                            pCommonSettingsObj.ArchiveUnmatchedInterval = lSQLReader.GetInt32(6);
                            pCommonSettingsObj.DeleteUnmatchedInterval = lSQLReader.GetInt32(7);
                            pCommonSettingsObj.EventLogReader = lSQLReader.GetInt64(8);
                            pCommonSettingsObj.FileWatcher = lSQLReader.GetInt64(9);

                        }

                        lSQLReader.Close();
                        lcmdSQL = null;
                        break;
                }

            }
            catch (System.Exception ex)
            {
                // What was read so far is returned: the message says it is not complete.
                MessageBox.Show("An error occured while reading the settings from the database:" + '\r' + '\n' + ex.Message);
            }
            finally
            {

                if (ludoDBConInfo != null)
                    ludoDBConInfo = null;

                if (mSQLConnection != null)
                {
                    mSQLConnection.Close();
                    mSQLConnection.Dispose();
                    mSQLConnection = null;
                }
            }
            return pCommonSettingsObj;
        }
        /// <summary>
        /// Deletes a filer's individual settings and then its shared paths in one transaction.
        /// Unlike the other database methods it passes errors on to the caller: a connection
        /// failure shows a message and rethrows, and any other error is rethrown from the catch.
        /// The result is true after a commit and false when the profile is not an SQL Server one.
        /// </summary>
        public Boolean DeleteFileSystemSetting(long pIndividualSetID)
        {
            BLMDBConInfo ludoDBConInfo = null;
            System.Data.SqlClient.SqlTransaction trnScope = null;
            Boolean blnMakeEntry = false;

            try
            {
                switch (mudoBLMDBConInfo.ConnectionType)
                {
                    case TELLENOREnumDBType.etypOracle:
                        break;
                    case TELLENOREnumDBType.etypMSSQLServer2005:
                        BLMDBConSQL ludoBLMDBConSQL;
                        ludoBLMDBConSQL = (BLMDBConSQL)mudoBLMDBConInfo;
                        SqlCommand lcmdSQL = new SqlCommand();

                        try
                        {
                            mSQLConnection = BLBDBInfoConfig.OpenConnection(ludoBLMDBConSQL);
                        }
                        catch
                        {
                            MessageBox.Show("An error occured while connecting to the database; please ensure the database is online" + '\r' + '\n' + "and the credentials supplied are correct");
                            throw;
                        }
                        // The transaction is not committed on an error. SqlConnection rolls back a
                        // pending transaction when the connection is closed in finally.
                        trnScope = (SqlTransaction)mSQLConnection.BeginTransaction();
                        lcmdSQL.Transaction = trnScope;

                        lcmdSQL.CommandType = CommandType.StoredProcedure;

                        lcmdSQL.CommandText = "usys_NASIndividualSettingsD";

                        lcmdSQL.Connection = (SqlConnection)mSQLConnection;

                        lcmdSQL.Parameters.AddWithValue("@cisIndividualSetID", pIndividualSetID);

                        // The settings row is removed first and then its shared paths. Both steps
                        // share the transaction, so outside code sees either both deletions or
                        // neither.
                        lcmdSQL.ExecuteNonQuery();

                        lcmdSQL.Parameters.Clear();
                        lcmdSQL.CommandType = CommandType.StoredProcedure;
                        lcmdSQL.CommandText = "usys_NetAppSharedPathD";
                        lcmdSQL.Connection = (SqlConnection)mSQLConnection;

                        lcmdSQL.Parameters.AddWithValue("@csplIndividualSetID", pIndividualSetID);


                        lcmdSQL.ExecuteNonQuery();

                        lcmdSQL.Dispose();
                        lcmdSQL = null;

                        // Success is reported only after the commit.
                        trnScope.Commit();
                        blnMakeEntry = true;

                        break;
                }

              
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (ludoDBConInfo != null)
                    ludoDBConInfo = null;

                if (mSQLConnection != null)
                {
                    mSQLConnection.Close();
                    mSQLConnection.Dispose();
                    mSQLConnection = null;
                }
            }

            return blnMakeEntry;
        }

        /// <summary>
        /// Reads filer system ID and name pairs into a dictionary keyed by the ID as text, so ID 2
        /// becomes the key "2". On any error the pairs read so far are returned.
        /// </summary>
        public Dictionary<string, string> getFilerSystemNames()
        {
            // The dictionary is returned on every path, and it is empty when the connection fails
            // or the profile is not an SQL Server one.
            Dictionary<string, string> FilerSystemNamesList = new Dictionary<string, string>();
            BLMDBConInfo ludoDBConInfo = null;


            try
            {
                // Without a shared profile this throws, and the catch shows the error and returns
                // the empty dictionary.
                switch (mudoBLMDBConInfo.ConnectionType)
                {
                    case TELLENOREnumDBType.etypOracle:
                        break;
                    case TELLENOREnumDBType.etypMSSQLServer2005:
                        BLMDBConSQL ludoBLMDBConSQL;
                        ludoBLMDBConSQL = (BLMDBConSQL)mudoBLMDBConInfo;
                        SqlCommand lcmdSQL = new SqlCommand();

                        try
                        {
                            mSQLConnection = BLBDBInfoConfig.OpenConnection(ludoBLMDBConSQL);
                        }
                        catch
                        {
                            MessageBox.Show("An error occured while connecting to the database; please ensure the database is online" + '\r' + '\n' + "and the credentials supplied are correct");
                            return FilerSystemNamesList;
                        }
                        SqlDataReader lSQLReader;

                        lcmdSQL.CommandType = CommandType.StoredProcedure;

                        lcmdSQL.CommandText = "usys_NASGetFilerSystemNamesS";

                        lcmdSQL.Connection = (SqlConnection)mSQLConnection;

                        lSQLReader = lcmdSQL.ExecuteReader();

                        while (lSQLReader.Read())
                        {
                            // Dictionary.Add throws on a repeated ID. The catch then says so and
                            // returns the names gathered so far.
                            FilerSystemNamesList.Add(lSQLReader.GetInt32(0).ToString(), lSQLReader.GetString(1));
                        }
                        lSQLReader.Close();
                        lcmdSQL = null;
                        break;
                }
            }
            catch (System.Exception ex)
            {
                // What was read so far is returned: the message says it is not complete.
                MessageBox.Show("An error occured while reading the settings from the database:" + '\r' + '\n' + ex.Message);
            }
            finally
            {

                if (ludoDBConInfo != null)
                    ludoDBConInfo = null;

                if (mSQLConnection != null)
                {
                    mSQLConnection.Close();
                    mSQLConnection.Dispose();
                    mSQLConnection = null;
                }
            }
            return FilerSystemNamesList;
        }

    }
    #endregion
}
