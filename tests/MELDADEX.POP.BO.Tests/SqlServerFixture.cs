using System;
using System.Diagnostics;
using System.IO;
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
