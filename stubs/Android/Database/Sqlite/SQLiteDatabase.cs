// Stand-in for Android.Database.Sqlite (Mono.Android): SQLiteDatabase over Microsoft.Data.Sqlite.
using System;
using System.IO;
using Microsoft.Data.Sqlite;

namespace Android.Database.Sqlite
{
    [Flags]
    public enum DatabaseOpenFlags
    {
        OpenReadwrite = 0,
        OpenReadonly = 1,
        NoLocalizedCollators = 16,
        CreateIfNecessary = 268435456
    }

    public class SQLiteDatabase : Java.Lang.Object
    {
        public interface ICursorFactory
        {
        }

        readonly SqliteConnection connection;
        readonly object gate = new object();

        SQLiteDatabase(string path, SqliteOpenMode mode)
        {
            Path = path;
            var cs = new SqliteConnectionStringBuilder { DataSource = path, Mode = mode, Pooling = false };
            connection = new SqliteConnection(cs.ToString());
            connection.Open();
        }

        public string Path { get; }
        public bool IsOpen { get { return connection.State == System.Data.ConnectionState.Open; } }

        /// <summary>
        /// The cursor factory is ignored here, in both open methods; every query yields a
        /// MatrixCursor.
        /// </summary>
        public static SQLiteDatabase OpenOrCreateDatabase(string path, ICursorFactory factory)
        {
            var dir = System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(path));
            Directory.CreateDirectory(dir);
            return new SQLiteDatabase(path, SqliteOpenMode.ReadWriteCreate);
        }

        public static SQLiteDatabase OpenDatabase(string path, ICursorFactory factory, DatabaseOpenFlags flags)
        {
            // NoLocalizedCollators has no effect here.
            var mode = (flags & DatabaseOpenFlags.CreateIfNecessary) != 0 ? SqliteOpenMode.ReadWriteCreate
                : (flags & DatabaseOpenFlags.OpenReadonly) != 0 ? SqliteOpenMode.ReadOnly : SqliteOpenMode.ReadWrite;
            return new SQLiteDatabase(path, mode);
        }

        public void ExecSQL(string sql)
        {
            lock (gate)
            {
                // Microsoft.Data.Sqlite runs every statement in the text, whereas Android's
                // execSQL runs a single statement.
                using (var cmd = connection.CreateCommand())
                {
                    cmd.CommandText = sql;
                    cmd.ExecuteNonQuery();
                }
            }
        }

        // Runs the query and reads all its rows into a cursor.
        public ICursor RawQuery(string sql, string[] selectionArgs)
        {
            lock (gate)
            {
                using (var cmd = connection.CreateCommand())
                {
                    cmd.CommandText = selectionArgs != null && selectionArgs.Length > 0 ? NumberArgs(sql) : sql;
                    if (selectionArgs != null)
                    {
                        for (int i = 0; i < selectionArgs.Length; i++)
                        {
                            cmd.Parameters.AddWithValue("?" + (i + 1), (object)selectionArgs[i] ?? DBNull.Value);
                        }
                    }
                    // All rows are read at once and the cursor keeps no link to the database,
                    // unlike Android's SQLiteCursor, which fills rows in windows as it moves.
                    using (var reader = cmd.ExecuteReader())
                    {
                        var names = new string[reader.FieldCount];
                        for (int i = 0; i < names.Length; i++)
                        {
                            names[i] = reader.GetName(i);
                        }
                        var cursor = new MatrixCursor(names);
                        while (reader.Read())
                        {
                            var row = new object[names.Length];
                            reader.GetValues(row);
                            cursor.AddRow(row);
                        }
                        return cursor;
                    }
                }
            }
        }

        // "?" -> "?1", "?2", ... outside quotes, so that the arguments bind in order
        static string NumberArgs(string sql)
        {
            var sb = new System.Text.StringBuilder();
            char quote = '\0';
            int n = 0;
            for (int i = 0; i < sql.Length; i++)
            {
                char c = sql[i];
                sb.Append(c);
                if (quote != '\0')
                {
                    if (c == quote) quote = '\0';
                }
                else if (c == '\'' || c == '"')
                {
                    quote = c;
                }
                else if (c == '?' && (i + 1 == sql.Length || !char.IsDigit(sql[i + 1])))
                {
                    sb.Append(++n);
                }
            }
            return sb.ToString();
        }

        public void Close()
        {
            lock (gate)
            {
                connection.Close();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                connection.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
