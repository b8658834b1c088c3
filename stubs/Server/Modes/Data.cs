// Part of the stand-in for the back-end server: the app's SQL run on the SQLite data (GetDataTable, ExecuteSql).
using System;
using System.Collections.Generic;
using Microsoft.Data.Sqlite;

namespace TalreVio.Server
{
    public static partial class Modes
    {
        // sql -> rows JSON (DBHelper.GetDataList / JsonToList); "[]" on failure, as the callers need a list.
        public static object GetDataTable(Call c)
        {
            try
            {
                return Db.Json(Select(c.Db, c["sql"] ?? string.Empty));
            }
            catch (SqliteException ex)
            {
                Failed(c["sql"], ex);
                return "[]";
            }
        }

        // sql -> the number of rows changed, as text (HttpRequest.ExecuteSql: Convert.ToInt32); "0" on failure.
        public static object ExecuteSql(Call c)
        {
            string sql = c["sql"] ?? string.Empty;
            try
            {
                string name;
                List<string> args;
                if (Sql.ParseExec(sql, out name, out args)) return Exec(c.Db, name, args).Count.ToString();
                return c.Db.Execute(Sql.Translate(sql)).ToString();
            }
            catch (SqliteException ex)
            {
                Failed(sql, ex);
                return "0";
            }
        }

        // Rows of a SELECT or an EXEC.
        static List<Row> Select(Db db, string sql)
        {
            string name;
            List<string> args;
            if (Sql.ParseExec(sql, out name, out args)) return Exec(db, name, args);
            return db.Query(Sql.Translate(sql, db));
        }

        static List<Row> Exec(Db db, string name, List<string> args)
        {
            List<Row> rows = Procedures.Exec(db, name, args);
            if (rows == null)
            {
                Handler.Log("EXEC", "no such procedure yet: " + name);
                return new List<Row>();
            }
            return rows;
        }

        static void Failed(string sql, Exception ex)
        {
            Handler.Log("SQL", ex.Message + " | " + sql + " | as SQLite: " + Sql.Translate(sql ?? string.Empty));
        }
    }
}
