/*
 * Runs queries two ways. Online, it sends SQL text through HttpRequest and turns the returned JSON
 * into lists of string dictionaries. Offline, it queries one local SQLite file held in the static
 * db field. The params overloads format their arguments into the SQL with String.Format and call
 * the plain overload, and the single-row and scalar helpers take the first row or first column
 * from the list-returning ones. The offline methods need InitDBLite to have opened db first, and
 * they log failures through Common.WriteError instead of throwing.
 */
using Android.App;
using Android.Content;
using Android.Database.Sqlite;
using Android.Widget;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace TalreVio
{
    class DBHelper
    {
        #region OnLine
        /// <summary>
        /// Placeholders such as {0} are filled by String.Format, so literal braces in the SQL must
        /// be doubled.
        /// </summary>
        public static List<Dictionary<string, string>> GetDataList(string sqlStr, params object[] args)
        {
            var sql = String.Format(sqlStr, args);
            return GetDataList(sql);
        }

        public static List<Dictionary<string, string>> GetDataList(string sqlStr)
        {
            string json = null;
            // A failed request is only logged, so network errors and empty replies both give an
            // empty list.
            try
            {
                json = HttpRequest.GetDataTable(sqlStr);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
            // The length check treats "[]" (two characters) as no data without parsing it.
            if (!String.IsNullOrWhiteSpace(json) && json.Length >= 3)
            {
                return JsonToList(json);
            }
            else
            {
                return new List<Dictionary<string, string>>();
            }
        }

        public static List<Dictionary<string, string>> JsonToList(String json)
        {
            try
            {
                // A JSON null literal deserializes to null and is replaced by an empty list;
                // malformed text reaches the catch and also gives an empty list, so callers never
                // get null here.
                return JsonConvert.DeserializeObject<List<Dictionary<string, string>>>(json) ?? new List<Dictionary<string, string>>();
            }
            catch
            {
                Console.WriteLine("转换Json失败:" + json);
                return new List<Dictionary<string, string>>();
            }
        }

        public static Dictionary<string, string> GetData(string sqlStr, Dictionary<string, string> datas)
        {
            // ProgramSettings.FormatFieldSign fills the SQL from the datas dictionary instead of
            // from positional arguments.
            var sql = ProgramSettings.FormatFieldSign(sqlStr, datas);
            return GetData(sql);
        }

        public static Dictionary<string, string> GetData(string sqlStr, params object[] args)
        {
            var st = String.Format(sqlStr, args);
            return GetData(st);
        }

        public static Dictionary<string, string> GetData(string sqlStr)
        {
            var rows = GetDataList(sqlStr);
            if (rows != null && rows.Count != 0)
            {
                return rows[0];
            }
            // Null, not an empty dictionary, signals that there are no rows.
            return null;
        }

        public static System.Data.DataTable JsonToDataTable(string json)
        {

            // Columns come from the first row's keys only. A later row with a key the first row
            // lacks makes row[k] throw, so all rows must share the first row's keys. An input of
            // "[]" gives a table with no columns and no rows.
            List<Dictionary<string, string>> datas = json.Length > 2 ? JsonToList(json) : new List<Dictionary<string, string>>() { };
            var result = new System.Data.DataTable();
            if (datas.Count > 0)
            {
                foreach (var col in datas[0].Keys)
                {
                    result.Columns.Add(col);
                }
            }

            foreach (var item in datas)
            {
                var row = result.NewRow();
                foreach (var k in item.Keys)
                {
                    row[k] = item[k];
                }
                result.Rows.Add(row);
            }

            return result;
        }

        public static List<Dictionary<string, string>> Paging2(string sqlStr, int pageSize, int pageIndex, params object[] args)
        {
            return Paging2(String.Format(sqlStr, args), pageSize, pageIndex);
        }

        public static List<Dictionary<string, string>> Paging2(string sqlStr, int pageSize, int pageIndex)
        {
            var json = GetJson(sqlStr, pageSize, pageIndex);
            return JsonToList(json);
        }

        /// <summary>
        /// Retries HttpRequest.Paging with one counter shared by null replies and exceptions. Four
        /// null replies in a row return null, and a fourth exception is rethrown after three were
        /// logged. Mixed failures count together: three logged exceptions followed by a null reply
        /// return null.
        /// </summary>
        static string GetJson(string sqlStr, int pageSize, int pageIndex)
        {
            string json = null;
            var count = 0;
            while (json == null)
            {
                try
                {
                    json = HttpRequest.Paging(sqlStr, pageSize, pageIndex);
                    // 請求沒有回覆 (null) 也算一次失敗：重試過後不再等，當作沒有資料
                    if (json == null && count++ >= 3) return null;
                }
                catch (Exception e)
                {
                    if (count++ < 3)
                    {
                        Console.WriteLine(e);
                    }
                    else
                    {
                        throw e;
                    }
                }
            }
            return json;
        }

        public static int ExecuteSql(string sqlStr, params object[] args)
        {
            var sql = String.Format(sqlStr, args);
            return ExecuteSql(sql);
        }

        public static int ExecuteSql(string sqlStr)
        {
            // Returns whatever count HttpRequest.ExecuteSql reports; unlike the query methods,
            // errors are not caught here.
            return HttpRequest.ExecuteSql(sqlStr);
        }

        public static string ExecuteScalar(String sqlStr, params object[] args)
        {
            String sql = String.Format(sqlStr, args);
            return ExecuteScalar(sql);

        }

        public static string ExecuteScalar(String sqlStr)
        {
            var row = GetData(sqlStr);
            if (row != null)
            {
                // Reads the value under the first key the row enumerates, so the query should
                // return the wanted column first.
                return row[row.Keys.First()];
            }
            return null;
        }
        #endregion


        /// <summary>
        /// Shared by every offline method and null until InitDBLite opens a file. A call that
        /// reaches db.ExecSQL or RawQuery while it is null ends in that method's catch.
        /// </summary>
        static SQLiteDatabase db;
        #region OffLine
        /// <summary>
        /// Opens the local database, creating the UploadFile and Thumbnail tables only when the
        /// file does not exist yet; an existing file is opened read-write as it is. Existence is
        /// checked before the permission check. Without storage permission it only shows a toast
        /// and leaves db unchanged.
        /// </summary>
        public static void InitDBLite(Activity c, string dataBaseName = "welretra.db")
        {
            try
            {
                string filePath = Settings.FilePath(c, null, dataBaseName);
                var exist = File.Exists(filePath);

                if (!Common.VerifyStoragePermissions(c))
                {
                    MessageBox.Toast(c, Resource.String.IsNotPermission);
                    return;
                }
                else if (!exist)
                {

                    db = SQLiteDatabase.OpenOrCreateDatabase(filePath, null);
                    db.ExecSQL("CREATE TABLE " +
                        "IF NOT EXISTS UploadFile " +
                        "(Guid VARCHAR,Path VARCHAR);");
                    db.ExecSQL("CREATE TABLE " +
                        "IF NOT EXISTS Thumbnail " +
                        "(Guid VARCHAR,Path VARCHAR);");

                }
                else
                {
                    db = SQLiteDatabase.OpenDatabase(filePath, null, DatabaseOpenFlags.OpenReadwrite);
                }
            }
            catch (Exception e)
            {
                // Any failure is shown to the user in a dialog instead of being rethrown.
                MessageBox.Show(c, "", e.ToString());
            }
        }

        public static void ExecuteSqlLite(String sqlStr, params object[] args)
        {
            var st = String.Format(sqlStr, args);
            ExecuteSqlLite(st);
        }

        public static void ExecuteSqlLite(String sqlStr)
        {
            try
            {
                // Errors are logged and swallowed, so callers get no signal that a statement
                // failed.
                db.ExecSQL(sqlStr);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                Common.WriteError(e.ToString());
            }
        }

        public static string ExecuteScalarLite(String sqlStr, params object[] args)
        {
            String sql = String.Format(sqlStr, args);
            return ExecuteScalarLite(sql);
        }

        public static string ExecuteScalarLite(String sqlStr)
        {
            // Uses the same first-column rule as ExecuteScalar on the local query, and gives null
            // when the query fails or returns no rows.
            var row = GetDataLite(sqlStr);
            if (row != null)
            {
                return row[row.Keys.First()];
            }
            return null;
        }

        public static System.Data.DataTable GetDataTableLite(string sqlStr, params object[] args)
        {
            var st = String.Format(sqlStr, args);
            return GetDataTableLite(st);
        }

        public static System.Data.DataTable GetDataTableLite(string sqlStr)
        {
            // Every cell is read with GetString, so the table holds text whatever the SQLite
            // column type. If the query fails, the returned table may be empty or partly filled.
            var table = new System.Data.DataTable();
            try
            {
                var cursor = db.RawQuery(sqlStr, null);
                foreach (var name in cursor.GetColumnNames())
                {
                    table.Columns.Add(name);
                }
                while (cursor.MoveToNext())
                {
                    object[] cell = new object[cursor.ColumnCount];
                    for (int i = 0; i < cursor.ColumnCount; i++)
                    {
                        cell[i] = cursor.GetString(i);
                    }
                    table.Rows.Add(cell);
                }
                cursor.Close();
                cursor.Dispose();
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                Common.WriteError(e.ToString());
            }
            return table;
        }

        public static System.Data.DataRow GetDataRowLite(string sqlStr, params object[] args)
        {
            var st = String.Format(sqlStr, args);
            return GetDataRowLite(st);
        }

        public static System.Data.DataRow GetDataRowLite(string sqlStr)
        {
            try
            {
                var dt = GetDataTableLite(sqlStr);
                // Null when no row matches.
                return dt.Rows.Count > 0 ? dt.Rows[0] : null;
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                Common.WriteError(e.ToString());
                return null;
            }
        }

        public static List<Dictionary<string, string>> GetDataListLite(string sqlStr, params object[] args)
        {
            var sql = String.Format(sqlStr, args);
            return GetDataListLite(sql);
        }

        /// <summary>
        /// Rewrites two SQL Server forms for SQLite before running: a top clause moves to a
        /// trailing LIMIT, and getdate() becomes the local current time. Unlike GetDataTableLite,
        /// this method returns null, not an empty result, when anything fails.
        /// </summary>
        public static List<Dictionary<string, string>> GetDataListLite(string sql)
        {
            try
            {
                var match = Regex.Match(sql, @"(?i)top \d*");
                if (match.Success)
                {
                    // Example: "select top 5 * from UploadFile" matches "top 5", and Substring(4)
                    // keeps "5", giving "select  * from UploadFile LIMIT 5". Only the first match
                    // is read, but Replace removes every occurrence of that exact text.
                    sql = sql.Replace(match.Value, String.Empty) + " LIMIT " + match.Value.Substring(4);
                }
                match = Regex.Match(sql, @"(?i)getdate[()]*");
                if (match.Success)
                {
                    // The pattern also takes any parentheses after getdate, so "getdate()" is
                    // replaced whole by the SQLite expression.
                    sql = sql.Replace(match.Value, "datetime(CURRENT_TIMESTAMP, 'localtime')");
                }

                var cursor = db.RawQuery(sql, null);
                var result = new List<Dictionary<string, string>>();
                var names = new List<string>();
                foreach (var name in cursor.GetColumnNames())
                {
                    names.Add(name);
                }
                while (cursor.MoveToNext())
                {
                    var dic = new Dictionary<string, string>();
                    for (int i = 0; i < cursor.ColumnCount; i++)
                    {
                        // Keys are the cursor's column names, so two result columns with the same
                        // name make Add throw and the method return null.
                        dic.Add(names[i], cursor.GetString(i));
                    }
                    result.Add(dic);
                }
                cursor.Close();
                cursor.Dispose();
                return result;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
                Common.WriteError(e.ToString());
                return null;
            }
        }

        public static Dictionary<string, string> GetDataLite(string sqlStr, params object[] args)
        {
            var st = String.Format(sqlStr, args);
            return GetDataLite(st);
        }

        public static Dictionary<string, string> GetDataLite(string sqlStr)
        {
            // Returns the first row, or null both for no rows and for a failed query.
            var data = GetDataListLite(sqlStr);
            if (data != null && data.Count != 0)
            {
                return data[0];
            }
            return null;
        }

        #endregion
    }
}
