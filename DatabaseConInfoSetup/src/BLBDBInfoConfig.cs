/*
 * Builds a SQL Server connection string from BLMDBConSQL settings, opens it into objSqlCnn, then
 * runs CREATE DATABASE or a script file over that same connection. OpenConnection must succeed
 * first, since CreateDatabase and ExtecuteDBScript use objSqlCnn as they find it, and
 * CloseConnection ends it. ReadDBScript turns every GO line into a bare GO between newlines, and
 * ExtecuteDBScript splits on that to send each batch as its own command.
 */
using System;
using System.Data;
using System.Text;
using System.IO;
using System.Data.SqlClient;
using System.Text.RegularExpressions;
namespace DatabaseConInfoSetup
{
    public class BLBDBInfoConfig
    {
        #region private variables........................
        private IDbConnection mSQLConnection;
        /// <summary>
        /// Shared by every command method; OpenConnection assigns it and it stays open between
        /// calls until CloseConnection.
        /// </summary>
        SqlConnection objSqlCnn = null;
        private static BLMDBConInfo mudoBLMDBConInfo;
        #endregion

        static BLBDBInfoConfig()
        {
        }

        #region Database connection related functions........................
        public void OpenConnection(BLMDBConInfo pudoConnInfo)
        {
            StringBuilder objConnectionString = null;
            objConnectionString = new StringBuilder();
            BLMDBConSQL objBLMDBConSQL = null;
            // Any other BLMDBConInfo subclass throws InvalidCastException here; a null argument
            // passes the cast and fails on the next line.
            objBLMDBConSQL = (BLMDBConSQL)pudoConnInfo;
            objConnectionString.Append("Server=");
            objConnectionString.Append(objBLMDBConSQL.ServerName);
            objConnectionString.Append("; Database=");
            objConnectionString.Append(objBLMDBConSQL.DatabaseName);

            // This reads BLMDBConSQL's own enumConType, not the base database type: enmTrusted
            // gives "Server=S; Database=D; Integrated Security=SSPI", any other value, including
            // an unset 0, adds "User ID=U; Password=P" instead.
            if (objBLMDBConSQL.ConnectionType == BLMDBConSQL.enumConType.enmTrusted)
            {
                objConnectionString.Append("; Integrated Security=SSPI");
            }
            else
            {
                objConnectionString.Append("; User ID=");
                objConnectionString.Append(objBLMDBConSQL.UserName);
                objConnectionString.Append("; Password=");
                objConnectionString.Append(objBLMDBConSQL.Password);
            }
            try
            {
                objSqlCnn = new SqlConnection(objConnectionString.ToString());
                objSqlCnn.Open();
            }
            catch (SqlException exc)
            {
                throw exc;
            }
        }

        public void CloseConnection()
        {
            // objSqlCnn is still null if OpenConnection was never called or the connection string
            // was rejected.
            if (objSqlCnn != null && objSqlCnn.State == System.Data.ConnectionState.Open)
            {
                objSqlCnn.Close();
            }
        }
        #endregion

        #region Database management functions
        public bool CreateDatabase(string pstrDatabaseName)
        {
            SqlCommand objCmd = new SqlCommand();
            try
            {
                // Bracket-quoting with ] doubled keeps the name a single identifier, e.g. a]b
                // becomes CREATE DATABASE [a]]b]; null is treated as empty.
                string strSQLCreateDb = "CREATE DATABASE [" + (pstrDatabaseName ?? string.Empty).Replace("]", "]]") + "]";
                objCmd.CommandText = strSQLCreateDb;
                objCmd.CommandType = CommandType.Text;
                objCmd.Connection = objSqlCnn;
                objCmd.ExecuteScalar();
                return true;
            }
            catch (SqlException exc)
            {
                throw exc;
            }
            finally
            {
                objCmd.Dispose();
                objCmd = null;
            }

        }

        public bool ExtecuteDBScript(string strDBcriptPath)
        {
            SqlCommand objCmd = new SqlCommand();
            StringBuilder strDBScript = null;

            try
            {
                // ReadDBScript returns null when the file cannot be read; the ToString call below
                // then throws NullReferenceException, which the SqlException handler does not
                // catch.
                strDBScript = ReadDBScript(strDBcriptPath);
                objCmd.Connection = objSqlCnn;
                objCmd.CommandType = CommandType.Text;
                string[] strDBScriptAsArray = Regex.Split(strDBScript.ToString(), System.Environment.NewLine + "GO" + System.Environment.NewLine, RegexOptions.IgnoreCase);
                for (int i = 0; i < strDBScriptAsArray.Length; i++)
                {
                    string strIndScript = strDBScriptAsArray[i];
                    // Empty pieces appear when GO is the script's first line or two GO lines
                    // follow each other; they are skipped rather than sent.
                    if (strIndScript.Length > 0)
                    {
                        objCmd.CommandText = strIndScript;
                        // Batches run in file order; a failing batch raises SqlException, earlier
                        // batches stay applied and later ones are not run.
                        objCmd.ExecuteScalar();
                    }
                }
                return true;
            }
            catch (SqlException exc)
            {
                throw exc;
            }
            finally
            {
                strDBScript = null;
                objCmd.Dispose();
                objCmd = null;
            }
        }

        /// <summary>
        /// Reads the whole script and re-emits it line by line; any exception, such as a missing
        /// file, yields null instead of propagating.
        /// </summary>
        private System.Text.StringBuilder ReadDBScript(string strDBScriptPath)
        {
            StreamReader objStreamReader = null;
            StringBuilder objStringBuilder = new StringBuilder("");
            try
            {
                objStreamReader = new StreamReader(strDBScriptPath);
                objStringBuilder.Append(objStreamReader.ReadToEnd());
                string[] strScript_s = Regex.Split(objStringBuilder.ToString(), Environment.NewLine, RegexOptions.IgnoreCase);
                objStringBuilder = new StringBuilder();
                foreach (string strScript in strScript_s)
                {
                    // A GO line with blanks around it (spaces, tabs, the CR of a CRLF file) is
                    // passed on as a bare GO, so that the split pattern finds it.
                    if (strScript.Trim().ToUpper() == "GO")
                    {
                        objStringBuilder.Append(Environment.NewLine + "GO" + Environment.NewLine);
                        continue;
                    }
                    // Wrapping each line gives every GO, even at the file's start or end, a
                    // NewLine on both sides: lines A, GO, B become NL A NL NL GO NL NL B NL, split
                    // into NL A NL and NL B NL.
                    objStringBuilder.Append(Environment.NewLine + strScript + Environment.NewLine);
                }
                return objStringBuilder;
            }
            catch (Exception)
            {
                return null;
            }
            finally
            {
                if (objStreamReader != null)
                {
                    objStreamReader.Close();
                }
            }
        }
        #endregion
    }
}
