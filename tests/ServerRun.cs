// Test helper: the server stand-in, in the test process, on a free port with a fresh database from seed.sql.
using System;
using System.IO;
using Microsoft.AspNetCore.Builder;

namespace Tests
{
    public sealed class ServerRun : IDisposable
    {
        readonly WebApplication _App;
        readonly string _Db;

        // The Mobile2.ashx address the app is pointed at.
        public string Url { get; private set; }

        public ServerRun()
        {
            _Db = Path.Combine(Path.GetTempPath(), "talrevio-server-" + Guid.NewGuid().ToString("N") + ".db");
            _App = TalreVio.Server.Program.Start(0, _Db);
            Url = TalreVio.Server.Program.Address(_App) + "login/Handler/Mobile2.ashx";
        }

        // Runs a device script against this server.
        public DeviceRun Device(string script, string dataDir = null)
        {
            return DeviceRun.Start(script, Url, dataDir);
        }

        // Changes the server's data behind the app's back (e.g. stops a user).
        public void Sql(string sql)
        {
            using var connection = new Microsoft.Data.Sqlite.SqliteConnection("Data Source=" + _Db);
            connection.Open();
            using var command = connection.CreateCommand();
            command.CommandText = sql;
            command.ExecuteNonQuery();
        }

        // What the server's data holds now (the first column of the first row).
        public string Scalar(string sql)
        {
            using var connection = new Microsoft.Data.Sqlite.SqliteConnection("Data Source=" + _Db);
            connection.Open();
            using var command = connection.CreateCommand();
            command.CommandText = sql;
            return Convert.ToString(command.ExecuteScalar());
        }

        public void Dispose()
        {
            _App.StopAsync().Wait();
            Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
            File.Delete(_Db);
            if (Directory.Exists(_Db + ".files"))
            {
                Directory.Delete(_Db + ".files", true);
            }
        }
    }
}
