// SQL Server stand-in (stubs/SqlServer), engine part: stands in for SQL Server's databases and SQL logins.
// Each database is one SQLite file <name>.db in the data folder (master.db is always there), opened through
// Mono.Data.Sqlite. The SQL logins are the lines "user:password" of the file "logins" in the data folder
// (AddLogin writes one; `SqlServer.exe --add-login user password`). Login names are compared case-insensitively,
// passwords exactly, as SQL Server does.
using System;
using System.Collections.Generic;
using System.IO;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
    public class SqlEngine
    {
        private readonly string dataFolder;
        private readonly object gate = new object();

        static SqlEngine()
        {
            Functions.Register();
        }

        public SqlEngine(string dataFolder)
        {
            this.dataFolder = Path.GetFullPath(dataFolder);
            Directory.CreateDirectory(this.dataFolder);
            if (FindFile("master") == null)
                OpenFile(Path.Combine(this.dataFolder, "master.db")).Dispose();
        }

        private string LoginsFile { get { return Path.Combine(dataFolder, "logins"); } }

        /// <summary>True when the logins file holds this user with this password.</summary>
        public bool CheckLogin(string user, string password)
        {
            lock (gate)
            {
                if (!File.Exists(LoginsFile))
                    return false;
                foreach (string line in File.ReadAllLines(LoginsFile))
                {
                    int colon = line.IndexOf(':');
                    if (colon > 0 && string.Equals(line.Substring(0, colon), user, StringComparison.OrdinalIgnoreCase))
                        return line.Substring(colon + 1) == (password ?? "");
                }
                return false;
            }
        }

        /// <summary>Adds a SQL login to the logins file, or gives an existing one this password.</summary>
        public void AddLogin(string user, string password)
        {
            lock (gate)
            {
                List<string> lines = new List<string>();
                if (File.Exists(LoginsFile))
                    foreach (string line in File.ReadAllLines(LoginsFile))
                        if (!line.StartsWith(user + ":", StringComparison.OrdinalIgnoreCase))
                            lines.Add(line);
                lines.Add(user + ":" + password);
                File.WriteAllLines(LoginsFile, lines.ToArray());
            }
        }

        /// <summary>A connection's session in a database (null or empty: master).</summary>
        public SqlSession OpenSession(string database)
        {
            if (string.IsNullOrEmpty(database))
                database = "master";
            SqliteConnection connection = Open(database);
            if (connection == null)
                throw new SqlError(4060, 11, "Cannot open database \"" + database + "\" requested by the login. The login failed.");
            return new SqlSession(this, DatabaseName(database), connection);
        }

        /// <summary>The database's name as it was created, or null.</summary>
        internal string DatabaseName(string database)
        {
            string file = FindFile(database);
            return file == null ? null : Path.GetFileNameWithoutExtension(file);
        }

        /// <summary>An open connection to the database, or null if there is no such database.</summary>
        internal SqliteConnection Open(string database)
        {
            string file = FindFile(database);
            return file == null ? null : OpenFile(file);
        }

        /// <summary>CREATE DATABASE: a new SQLite file.</summary>
        internal void CreateDatabase(string database)
        {
            if (database.Length == 0 || database.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || database.StartsWith("."))
                throw new SqlError(1038, 15, "An object or column name is missing or empty or is not valid.");
            lock (gate)
            {
                if (FindFile(database) != null)
                    throw new SqlError(1801, 16, "Database '" + database + "' already exists. Choose a different database name.");
                OpenFile(Path.Combine(dataFolder, database + ".db")).Dispose();
            }
        }

        private string FindFile(string database)
        {
            foreach (string file in Directory.GetFiles(dataFolder, "*.db"))
                if (string.Equals(Path.GetFileNameWithoutExtension(file), database, StringComparison.OrdinalIgnoreCase))
                    return file;
            return null;
        }

        private static SqliteConnection OpenFile(string file)
        {
            // Several sessions share a file: in WAL mode readers do not block the writer, a writer waits for another.
            // (Mono.Data.Sqlite sets the connection string's journal mode, "Delete" if none, on every open.)
            SqliteConnection connection = new SqliteConnection("Data Source=" + file + ";Version=3;Journal Mode=WAL");
            connection.Open();
            using (SqliteCommand command = connection.CreateCommand())
            {
                command.CommandText = "PRAGMA busy_timeout = 30000;"
                    + " CREATE TABLE IF NOT EXISTS __procedures (name TEXT PRIMARY KEY COLLATE NOCASE, definition TEXT);"
                    + " CREATE TABLE IF NOT EXISTS __identity (tbl TEXT PRIMARY KEY COLLATE NOCASE, col TEXT, last INTEGER, increment INTEGER);";
                command.ExecuteNonQuery();
            }
            return connection;
        }
    }
}
