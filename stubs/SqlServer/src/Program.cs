// SQL Server stand-in (stubs/SqlServer): the program that stands in for the SQL Server service. It listens on
// 127.0.0.1 (port SQLSERVER_PORT, default 1433) and keeps its databases in SQLSERVER_DATA (see README).
//   mono SqlServer.exe [--port N] [--data folder]
//   mono SqlServer.exe [--data folder] --add-login user password
using System;
using System.IO;
using System.Net;
using System.Threading;

namespace SqlServerStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string portSetting = Environment.GetEnvironmentVariable("SQLSERVER_PORT");
            int port = string.IsNullOrEmpty(portSetting) ? 1433 : int.Parse(portSetting);
            string dataFolder = Environment.GetEnvironmentVariable("SQLSERVER_DATA");
            if (string.IsNullOrEmpty(dataFolder))
                dataFolder = "SqlData";
            string addUser = null, addPassword = null;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--port" && i + 1 < args.Length)
                    port = int.Parse(args[++i]);
                else if (args[i] == "--data" && i + 1 < args.Length)
                    dataFolder = args[++i];
                else if (args[i] == "--add-login" && i + 2 < args.Length)
                {
                    addUser = args[++i];
                    addPassword = args[++i];
                }
                else
                {
                    Console.Error.WriteLine("usage: SqlServer.exe [--port N] [--data folder] [--add-login user password]");
                    return 2;
                }
            }
            dataFolder = Path.GetFullPath(dataFolder);
            Directory.CreateDirectory(dataFolder);
            SqlEngine engine = new SqlEngine(dataFolder);
            if (addUser != null)
            {
                engine.AddLogin(addUser, addPassword);
                Console.WriteLine("Login '{0}' added in {1}", addUser, dataFolder);
                return 0;
            }
            // The listener binds to the loopback address only, so unlike the service it imitates,
            // it takes no connections from other machines.
            TdsServer server = new TdsServer(engine, IPAddress.Loopback, port);
            server.Start();
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:{0}, data in {1}", server.Port, dataFolder);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
