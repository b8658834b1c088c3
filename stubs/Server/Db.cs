// Part of the stand-in for the back-end server: the SQLite database, created from seed.sql.
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Data.Sqlite;
using Newtonsoft.Json;

namespace TalreVio.Server
{
    // One result row: columns in SELECT order, looked up without regard to case (as a DataTable does).
    public class Row : OrderedDictionary<string, object>
    {
        public Row() : base(StringComparer.OrdinalIgnoreCase)
        {
        }

        public string Text(string column)
        {
            object v;
            return TryGetValue(column, out v) && v != null ? Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture) : null;
        }
    }

    public class Db
    {
        public readonly SqliteConnection Connection;
        public readonly string Path;
        // Requests are served one at a time: the data stays consistent without busy retries.
        public readonly object Gate = new object();

        Db(string path)
        {
            Path = path;
            Connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = path, Pooling = false }.ToString());
        }

        // Opens FILE, creating it from the seed script when it does not exist.
        public static Db Open(string path, string seedPath)
        {
            bool create = !File.Exists(path);
            var db = new Db(path);
            db.Connection.Open();
            if (create)
            {
                try
                {
                    db.Execute(File.ReadAllText(seedPath));
                    FileStore.Seed(db);
                }
                catch
                {
                    db.Connection.Close();
                    SqliteConnection.ClearAllPools();
                    File.Delete(path);
                    throw;
                }
                Console.WriteLine("created " + path + " from " + seedPath);
            }
            Procedures.Register(db);
            return db;
        }

        // SQLite statement with parameters @0, @1, ...
        public List<Row> Query(string sql, params object[] args)
        {
            var rows = new List<Row>();
            using (SqliteCommand cmd = Command(sql, args))
            using (SqliteDataReader r = cmd.ExecuteReader())
            {
                while (r.Read())
                {
                    var row = new Row();
                    for (int i = 0; i < r.FieldCount; i++)
                    {
                        string name = r.GetName(i);
                        if (!row.ContainsKey(name)) row.Add(name, r.IsDBNull(i) ? null : r.GetValue(i));
                    }
                    rows.Add(row);
                }
            }
            return rows;
        }

        public Row First(string sql, params object[] args)
        {
            List<Row> rows = Query(sql, args);
            return rows.Count > 0 ? rows[0] : null;
        }

        public int Execute(string sql, params object[] args)
        {
            using (SqliteCommand cmd = Command(sql, args))
            {
                return cmd.ExecuteNonQuery();
            }
        }

        SqliteCommand Command(string sql, object[] args)
        {
            SqliteCommand cmd = Connection.CreateCommand();
            cmd.CommandText = sql;
            for (int i = 0; i < args.Length; i++)
            {
                cmd.Parameters.AddWithValue("@" + i, args[i] ?? DBNull.Value);
            }
            return cmd;
        }

        // Rows as the app reads them (DBHelper.JsonToList): an array of flat objects, as Json.NET writes a DataTable.
        public static string Json(List<Row> rows)
        {
            return JsonConvert.SerializeObject(rows);
        }
    }
}
