using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using MELDADEX.RMSPOP.Common;
using Xunit;

namespace MELDADEX.POP.BO.Tests {
    /// <summary>
    /// Starts the SQL Server replacement (stubs/SqlServer) once per test run on a free loopback port, in a
    /// fresh data folder, and stops it at the end. Each test class asks for its own database.
    /// </summary>
    public sealed class SqlServerFixture : IDisposable {
        private readonly Process server;
        private readonly string dataDir;
        private readonly int port;

        public SqlServerFixture() {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(root, "stubs", "SqlServer")))
                root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
            string dll = Path.Combine(root, "stubs", "SqlServer", "bin", "Debug", "net10.0", "SqlServer.dll");
            dataDir = Path.Combine(Path.GetTempPath(), "popbo-tests-" + Guid.NewGuid().ToString("N"));
            var info = new ProcessStartInfo("dotnet", $"\"{dll}\" --port 0 --data \"{dataDir}\"") {
                UseShellExecute = false, RedirectStandardOutput = true
            };
            server = Process.Start(info);
            string line = server.StandardOutput.ReadLine();
            port = int.Parse(line.Substring(line.LastIndexOf(':') + 1));
        }

        /// <summary>The connection string of a fresh database named after the test class.</summary>
        public string ConnectionString(string database) {
            return $"Server=127.0.0.1,{port};Initial Catalog={database};User ID=sa;Password=sa;Encrypt=false";
        }

        /// <summary>Runs one statement of a test's setup and gives the first value it returns.</summary>
        public static object Exec(string connectionString, string sql) {
            using (var cn = new SqlConnection(connectionString)) {
                cn.Open();
                return new SqlCommand(sql, cn).ExecuteScalar();
            }
        }

        /// <summary>A business rule for store 1, logged on as the built-in administrator, as the host program does it.</summary>
        public static BusinessRule LogOn(string connectionString, bool init = true) {
            var br = new BusinessRule(new SessionRMS { ConnectionString = connectionString, Store = new recStore { ID = 1 } });
            br.LogonRequired();
            br.Logon();
            if (init) Assert.True(br.Init());
            return br;
        }

        public void Dispose() {
            if (!server.HasExited) server.Kill();
            server.Dispose();
            try { Directory.Delete(dataDir, true); } catch (IOException) { }
        }
    }

    [CollectionDefinition("SqlServer")]
    public class SqlServerCollection : ICollectionFixture<SqlServerFixture> {
    }
}
