// Part of the stand-in for the back-end server: the records of a program (lists, queries, the form's writes).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.Data.Sqlite;
using Newtonsoft.Json;

namespace TalreVio.Server
{
    // A program is its Mobile_ProgramSettings row (TableName for Head, BodyTableName for Body) and its
    // Mobile_FieldSettings rows by page: IsKey fields pick the row, the Query page's QueryType the filter.
    public static partial class Modes
    {
        static readonly string[] QueryTypes = { "None", "Equal", "Between", "UnEqual", "Like", "NotLike", "In" };

        // sql, pageSize, pageIndex (from 1) -> that page of the rows, always a JSON array (DBHelper.Paging2).
        public static object Paging(Call c)
        {
            string sql = (c["sql"] ?? string.Empty).Trim().TrimEnd(';');
            int size, index;
            if (!int.TryParse(c["pageSize"], out size) || size < 1) size = 20;
            if (!int.TryParse(c["pageIndex"], out index) || index < 1) index = 1;
            try
            {
                string name;
                List<string> args;
                if (Sql.ParseExec(sql, out name, out args)) return Db.Json(Exec(c.Db, name, args).Skip((index - 1) * size).Take(size).ToList());
                return Db.Json(c.Db.Query("SELECT * FROM (" + Sql.Translate(sql, c.Db) + ") LIMIT @0 OFFSET @1", size, (index - 1) * size));
            }
            catch (SqliteException ex)
            {
                Failed(sql, ex);
                return "[]";
            }
        }

        // proid, pageid, values (JSON) -> the list's SELECT as plain text: the page's table with a <Field>_text
        // column per Selector/ComboBox, filtered by the Query fields that are its columns (Head) or by the Head
        // values that Mobile_FieldMap ties to the Body, ordered by the fields' OrderBy.
        public static object QuerySqlBuilder(Call c)
        {
            string proid = c["proid"] ?? string.Empty, pageid = c["pageid"] ?? "Head";
            string table = TableOf(c.Db, proid, pageid);
            if (string.IsNullOrEmpty(table))
            {
                Handler.Log("QuerySqlBuilder", "no table for " + proid + "/" + pageid);
                return string.Empty;
            }
            var values = JsonConvert.DeserializeObject<Dictionary<string, string>>(c["values"] ?? "{}") ?? new Dictionary<string, string>();
            var columns = new List<string> { "t.*" };
            var order = new List<string>();
            foreach (Row f in Fields(c.Db, proid, pageid))
            {
                string field = f.Text("Field");
                if (f.Text("IsVirtualField") == "1") columns.Add("NULL AS " + Name(field));
                string type = f.Text("ControlType");
                string vf = f.Text("ValueField"), df = f.Text("DisplayField"), script = f.Text("SqlScript"), source = f.Text("TableName");
                if ((type == "Selector" || type == "ComboBox" || type == "CustSelector") && !string.IsNullOrEmpty(vf) && !string.IsNullOrEmpty(df))
                {
                    string from = !string.IsNullOrWhiteSpace(script) && !script.Contains("@@") ? "(" + script + ")" : string.IsNullOrEmpty(source) ? null : Name(source);
                    if (from != null) columns.Add("(SELECT s." + Name(df) + " FROM " + from + " s WHERE s." + Name(vf) + "=t." + Name(field) + " LIMIT 1) AS " + Name(field + "_text"));
                }
                string by = f.Text("OrderBy");
                if (by == "Asc" || by == "1") order.Add("t." + Name(field));
                if (by == "Desc" || by == "2") order.Add("t." + Name(field) + " DESC");
            }
            var where = new List<string>();
            if (pageid == "Head")
            {
                HashSet<string> real = Columns(c.Db, table);
                foreach (Row q in Fields(c.Db, proid, "Query"))
                {
                    if (q.Text("IsVirtualField") != "1" && real.Contains(q.Text("Field") ?? string.Empty)) where.AddRange(Conditions(q, values));
                }
            }
            else
            {
                foreach (Row m in c.Db.Query("SELECT * FROM Mobile_FieldMap WHERE ProID=@0 AND \"To\"=@1 AND IFNULL(IsOnlyValueTran,'')<>'1'", proid, pageid))
                {
                    where.Add("t." + Name(m.Text("Field2")) + "=" + Literal(Get(values, m.Text("Field1"))));
                }
            }
            return "SELECT " + string.Join(",", columns) + " FROM " + Name(table) + " t"
                + (where.Count > 0 ? " WHERE " + string.Join(" AND ", where) : string.Empty)
                + (order.Count > 0 ? " ORDER BY " + string.Join(",", order) : string.Empty);
        }

        // The filter of one Query field from the submitted values; an empty value filters nothing.
        static IEnumerable<string> Conditions(Row q, Dictionary<string, string> values)
        {
            string field = q.Text("Field"), type = q.Text("QueryType") ?? string.Empty;
            int n;
            if (int.TryParse(type, out n) && n >= 0 && n < QueryTypes.Length) type = QueryTypes[n];
            string col = "t." + Name(field);
            if (type == "Between")
            {
                string b = Get(values, field + "_b"), e = Get(values, field + "_e");
                if (b.Length > 0) yield return col + ">=" + Literal(b);
                if (e.Length > 0) yield return col + "<=" + Literal(e);
                yield break;
            }
            string v = Get(values, field);
            if (v.Length == 0) yield break;
            switch (type)
            {
                case "Equal": yield return col + "=" + Literal(v); break;
                case "UnEqual": yield return col + "<>" + Literal(v); break;
                case "Like": yield return col + " LIKE " + Literal("%" + v + "%"); break;
                case "NotLike": yield return col + " NOT LIKE " + Literal("%" + v + "%"); break;
                case "In": yield return col + " IN (" + string.Join(",", v.Split(',').Select(Literal)) + ")"; break;
            }
        }

        // proid, pageid, json = [ {field: value, ..., "__RowState": "ins"|"upd"|"del"} ] -> "" when written,
        // else the reason as text (ProgramSettings shows it). Keys that are no column of the table
        // (<Field>_text, __RowState, virtual fields) are left out; IsKey fields pick the row of upd/del.
        public static object UpdateDatas(Call c)
        {
            string proid = c["proid"] ?? string.Empty, pageid = c["pageid"] ?? "Head";
            string table = TableOf(c.Db, proid, pageid);
            if (string.IsNullOrEmpty(table)) return "找不到程式設定：" + proid + "/" + pageid;
            HashSet<string> columns = Columns(c.Db, table);
            List<Row> fields = Fields(c.Db, proid, pageid);
            var virtuals = new HashSet<string>(fields.Where(f => f.Text("IsVirtualField") == "1").Select(f => f.Text("Field")), StringComparer.OrdinalIgnoreCase);
            var keys = fields.Where(f => f.Text("IsKey") == "1" && columns.Contains(f.Text("Field"))).Select(f => f.Text("Field")).ToList();
            var rows = JsonConvert.DeserializeObject<List<Dictionary<string, string>>>(c["json"] ?? "[]") ?? new List<Dictionary<string, string>>();
            try
            {
                foreach (var data in rows)
                {
                    string state = Get(data, "__RowState");
                    var cols = data.Keys.Where(k => columns.Contains(k) && !virtuals.Contains(k)).ToList();
                    var args = new List<object>();
                    Func<string, string> arg = k =>
                    {
                        args.Add(string.IsNullOrEmpty(Get(data, k)) ? null : data[k]);
                        return "@" + (args.Count - 1);
                    };
                    if (state == "ins")
                    {
                        if (cols.Count == 0) return "沒有可寫入的欄位";
                        c.Db.Execute("INSERT INTO " + Name(table) + " (" + string.Join(",", cols.Select(Name)) + ") VALUES ("
                            + string.Join(",", cols.Select(arg)) + ")", args.ToArray());
                        continue;
                    }
                    if (keys.Count == 0) return "沒有設定主鍵欄位（IsKey）";
                    string set = string.Join(",", cols.Where(k => !keys.Contains(k, StringComparer.OrdinalIgnoreCase)).Select(k => Name(k) + "=" + arg(k)));
                    string match = string.Join(" AND ", keys.Select(k => Name(k) + "=" + arg(k)));
                    int changed;
                    if (state == "upd")
                    {
                        if (set.Length == 0) continue;
                        changed = c.Db.Execute("UPDATE " + Name(table) + " SET " + set + " WHERE " + match, args.ToArray());
                    }
                    else if (state == "del")
                    {
                        changed = c.Db.Execute("DELETE FROM " + Name(table) + " WHERE " + match, args.ToArray());
                    }
                    else
                    {
                        return "不明的資料狀態：" + state;
                    }
                    if (changed == 0) return "找不到這筆資料（" + string.Join(",", keys.Select(k => Get(data, k))) + "）";
                }
            }
            catch (SqliteException ex)
            {
                Handler.Log("UpdateDatas", ex.Message);
                // as SQL Server words it: the app's offline sync looks for "PRIMARY KEY constraint"
                if (ex.SqliteExtendedErrorCode == 1555) return "Violation of PRIMARY KEY constraint 'PK_" + table + "'. Cannot insert duplicate key in object 'dbo." + table + "'.";
                return ex.Message;
            }
            return string.Empty;
        }

        // field, tableName, date (yyyy/MM/dd), sign[, sign2] -> the next number sign+yyyyMMdd+sign2+nnn after
        // those already in the table (asked again before the insert, so it is not taken here).
        public static object GetAutoID(Call c)
        {
            string table = c["tableName"] ?? string.Empty, field = c["field"] ?? string.Empty;
            if (!Columns(c.Db, table).Contains(field))
            {
                Handler.Log("GetAutoID", "no column " + table + "." + field);
                return string.Empty;
            }
            DateTime date;
            if (!DateTime.TryParse(c["date"], CultureInfo.InvariantCulture, DateTimeStyles.None, out date)) date = DateTime.Now;
            string prefix = (c["sign"] ?? string.Empty) + date.ToString("yyyyMMdd") + (c["sign2"] ?? string.Empty);
            int last = 0, n;
            foreach (Row r in c.Db.Query("SELECT " + Name(field) + " AS v FROM " + Name(table) + " WHERE substr(" + Name(field) + ",1,@1)=@0", prefix, prefix.Length))
            {
                if (int.TryParse(r.Text("v").Substring(prefix.Length), out n) && n > last) last = n;
            }
            return prefix + (last + 1).ToString("000");
        }

        // sql with @p1, @p2, ... and pars = the values joined by '|' -> the number of rows changed, as text.
        public static object ExecuteCommand(Call c)
        {
            string sql = c["sql"] ?? string.Empty;
            string[] pars = (c["pars"] ?? string.Empty).Split('|');
            try
            {
                List<Sql.Token> t = Sql.Lex(Sql.Translate(sql));
                foreach (Sql.Token x in t)
                {
                    int n;
                    if (x.Kind == Sql.Kind.Word && x.Text.StartsWith("@p", StringComparison.OrdinalIgnoreCase) && int.TryParse(x.Text.Substring(2), out n) && n >= 1)
                    {
                        x.Text = "@" + (n - 1);
                    }
                }
                return c.Db.Execute(string.Concat(t.Select(x => x.Text)), pars.Cast<object>().ToArray()).ToString();
            }
            catch (SqliteException ex)
            {
                Failed(sql, ex);
                return "0";
            }
        }

        // type=RefreshCurrentData, proid, pageid, json and qs (both Common.Encrypt'ed: the form's values and
        // the list's SQL) -> the list's row of that record again, found by the page's IsKey fields.
        // type=GetText, proid, pageid, field -> the SQL of the selector's row of the form's value, encrypted
        // (iSelector.SetText decrypts it, puts in the form's values and reads DisplayField of its first row).
        public static object SplicingSql(Call c)
        {
            if (c["type"] == "GetText") return GetText(c);
            if (c["type"] != "RefreshCurrentData")
            {
                Handler.Log("SplicingSql", "no such type yet: " + c["type"]);
                return string.Empty;
            }
            string qs = null;
            try
            {
                var data = JsonConvert.DeserializeObject<Dictionary<string, string>>(Crypto.Decrypt(c["json"] ?? string.Empty, Crypto.EnvelopeKey));
                qs = Crypto.Decrypt(c["qs"] ?? string.Empty, Crypto.EnvelopeKey).Trim().TrimEnd(';');
                var keys = Fields(c.Db, c["proid"] ?? string.Empty, c["pageid"] ?? "Head").Where(f => f.Text("IsKey") == "1").Select(f => f.Text("Field")).ToList();
                if (keys.Count == 0) return "[]";
                string match = string.Join(" AND ", keys.Select((k, i) => "q." + Name(k) + "=@" + i));
                return Db.Json(c.Db.Query("SELECT * FROM (" + Sql.Translate(qs, c.Db) + ") q WHERE " + match, keys.Select(k => (object)Get(data, k)).ToArray()));
            }
            catch (Exception ex) when (ex is SqliteException || ex is FormatException || ex is System.Security.Cryptography.CryptographicException)
            {
                Failed(qs, ex);
                return "[]";
            }
        }

        // The field's SqlScript (else SELECT ValueField,DisplayField FROM TableName), narrowed to the row of its value.
        static string GetText(Call c)
        {
            string field = c["field"] ?? string.Empty;
            Row f = Fields(c.Db, c["proid"] ?? string.Empty, c["pageid"] ?? "Head").FirstOrDefault(r => string.Equals(r.Text("Field"), field, StringComparison.OrdinalIgnoreCase));
            string vf = f == null ? null : f.Text("ValueField"), script = f == null ? null : f.Text("SqlScript");
            if (string.IsNullOrWhiteSpace(script) && f != null && !string.IsNullOrEmpty(vf) && !string.IsNullOrEmpty(f.Text("DisplayField")) && !string.IsNullOrEmpty(f.Text("TableName")))
            {
                script = "SELECT " + vf + "," + f.Text("DisplayField") + " FROM " + f.Text("TableName");
            }
            if (string.IsNullOrWhiteSpace(script) || string.IsNullOrEmpty(vf))
            {
                Handler.Log("SplicingSql", "GetText: no source for " + c["proid"] + "/" + c["pageid"] + "/" + field);
                return string.Empty;
            }
            return Crypto.Encrypt("SELECT * FROM (" + script.Trim().TrimEnd(';') + ") t WHERE t." + Name(vf) + "='@@" + field + "#r@@'", Crypto.TextKey);
        }

        #region program settings
        static string TableOf(Db db, string proid, string pageid)
        {
            Row pro = db.First("SELECT TableName, BodyTableName FROM Mobile_ProgramSettings WHERE ProID=@0", proid);
            return pro == null ? null : pro.Text(pageid == "Head" ? "TableName" : "BodyTableName");
        }

        static List<Row> Fields(Db db, string proid, string pageid)
        {
            return db.Query("SELECT * FROM Mobile_FieldSettings WHERE ProID=@0 AND PageID=@1 ORDER BY SortNo", proid, pageid);
        }

        static HashSet<string> Columns(Db db, string table)
        {
            return new HashSet<string>(db.Query("SELECT name FROM pragma_table_info(@0)", table).Select(r => r.Text("name")), StringComparer.OrdinalIgnoreCase);
        }

        static string Get(Dictionary<string, string> values, string key)
        {
            string v;
            return key != null && values.TryGetValue(key, out v) && v != null ? v : string.Empty;
        }

        static string Name(string name)
        {
            return "\"" + (name ?? string.Empty).Replace("\"", "\"\"") + "\"";
        }

        static string Literal(string value)
        {
            return "'" + (value ?? string.Empty).Replace("'", "''") + "'";
        }
        #endregion
    }
}
