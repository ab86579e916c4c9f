/*
 * Provides connection checks for the settings form. TestConnection opens and closes a SQL Server
 * connection built from a Settings, and NetAppConnectionTest makes one API call to a filer; each
 * returns false instead of throwing when anything fails.
 */
using System.Data.SqlClient;
using NetApp.Manage;

namespace NASUtility
{
    class Utility
    {
        #region "Test Connection"
        public bool TestConnection(BrateVio.Settings objSettings)
        {
            SqlConnectionStringBuilder objBuilder;
            SqlConnection objConnection = null;
            objBuilder = new SqlConnectionStringBuilder();
            // A null field becomes an empty string, so the builder never receives null.
            objBuilder.DataSource = objSettings.ServerName ?? string.Empty;
            objBuilder.InitialCatalog = objSettings.DBName ?? string.Empty;
            // ConnectionType 1 (enmTrusted) uses the Windows account and ignores the user fields;
            // any other value sends UserID and Password.
            if (objSettings.ConnectionType == (short)BrateVio.BLMDBConSQL.enumConType.enmTrusted)
            {
                objBuilder.IntegratedSecurity = true;
            }
            else
            {
                objBuilder.UserID = objSettings.UserName ?? string.Empty;
                objBuilder.Password = objSettings.Password ?? string.Empty;
            }
            try
            {
                objConnection = new SqlConnection(objBuilder.ToString());
                objConnection.Open();
                // Open throws when it fails, so when it returns normally the state is Open and the
                // method returns true.
                if (objConnection.State == System.Data.ConnectionState.Open)
                    return true;
                return false;
            }
            catch
            {
                return false;
            }
            finally
            {
                // Closes only a connection that opened; a failed Open leaves nothing to close.
                if ((objConnection != null) && objConnection.State == System.Data.ConnectionState.Open)
                {
                    objConnection.Close();
                }
            }

        }
        #endregion

        #region "Test Netapp Connection"
        public bool NetAppConnectionTest(string pstrIpAddress, int pintNetAppMajorVersion, int pintNetAppMinorVersion, string pstrUserName, string pstrPassword)
        {
            NaServer objNaServer = null;
            string[] arrIterators = new string[0];
            try
            {
                // Configured for HTTP on port 80 with login and password; the version numbers are
                // the ONTAPI version typed into the editor's fields.
                objNaServer = new NaServer( pstrIpAddress, pintNetAppMajorVersion, pintNetAppMinorVersion);
                objNaServer.ServerType = NaServer.SERVER_TYPE.FILER;
                objNaServer.DebugStyle = NaServer.DEBUG_STYLE.NA_PRINT_DONT_PARSE;
                objNaServer.Port = 80;
                objNaServer.TransportType = NaServer.TRANSPORT_TYPE.HTTP;
                objNaServer.Style = NaServer.AUTH_STYLE.LOGIN_PASSWORD;
                objNaServer.SetAdminUser(pstrUserName, pstrPassword);
                 // Success means only that this call returned without an exception, and its result
                 // is not read. Any failure, including a refused login, makes the method return
                 // false.
                 objNaServer.Invoke("cifs-share-list-iter-start", arrIterators);
                return true;
            }
            catch
            {
                return false;
            }
            finally
            {
                objNaServer = null;
            }
        
        }
        #endregion

        #region "Read From XML"
        public BrateVio.Settings  ReadFromXML(string XMLFilePath)
        {

            return new BrateVio.Settings();
        }
       
        #endregion
        #region "Write To XML"
        public void WriteToXML(string XMLFilePath)
        {

        }
        #endregion

    }
}
