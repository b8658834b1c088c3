// Part of the stand-in for the back-end server: translates the app's T-SQL into SQLite.
using System;
using System.Collections.Generic;
using System.Linq;

namespace TalreVio.Server
{
    // Only what the app's statements need (reference/server.md §3). The text is split into tokens
    // (strings and comments are never touched), each pass below rewrites one T-SQL feature:
    // N'..', [name], dbo., ISNULL/LEN/SUBSTRING, GETDATE(), '+' on strings, INSERT without INTO,
    // TOP n, CONVERT/CAST. A later feature is one more pass added to Translate.
    public static class Sql
    {
        public enum Kind { Space, Comment, String, Name, Word, Number, Symbol }

        public class Token
        {
            public Kind Kind;
            public string Text;

            public Token(Kind kind, string text)
            {
                Kind = kind;
                Text = text;
            }

            public bool Is(string word)
            {
                return Kind == Kind.Word && string.Equals(Text, word, StringComparison.OrdinalIgnoreCase);
            }

            public bool IsSymbol(string s)
            {
                return Kind == Kind.Symbol && Text == s;
            }

            public override string ToString()
            {
                return Text;
            }
        }

        // T-SQL functions that SQLite has under another name.
        static readonly Dictionary<string, string> Renamed = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "ISNULL", "IFNULL" },
            { "LEN", "LENGTH" },
            { "SUBSTRING", "SUBSTR" },
        };

        // Dates are kept as text in the app's own format, which Json.NET leaves alone and Convert.ToDateTime reads.
        public const string Now = "strftime('%Y/%m/%d %H:%M:%S','now','localtime')";

        // db: where table-valued fn_x(...) in FROM takes its rows (Procedures); without it they stay.
        public static string Translate(string tsql, Db db = null)
        {
            List<Token> t = Lex(tsql);
            Schema(t);
            if (db != null) TableFunctions(t, db);
            Functions(t);
            Concat(t);
            InsertInto(t);
            Top(t);
            Convert(t);
            return string.Concat(t.Select(x => x.Text));
        }

        #region lexer
        // N'..' becomes '..' and [name] becomes "name" as they are read.
        public static List<Token> Lex(string s)
        {
            var list = new List<Token>();
            int i = 0;
            while (i < s.Length)
            {
                char c = s[i];
                int start = i;
                if (char.IsWhiteSpace(c))
                {
                    while (i < s.Length && char.IsWhiteSpace(s[i])) i++;
                    list.Add(new Token(Kind.Space, s.Substring(start, i - start)));
                }
                else if (c == '-' && At(s, i + 1) == '-')
                {
                    while (i < s.Length && s[i] != '\n') i++;
                    list.Add(new Token(Kind.Comment, s.Substring(start, i - start)));
                }
                else if (c == '/' && At(s, i + 1) == '*')
                {
                    int end = s.IndexOf("*/", i + 2, StringComparison.Ordinal);
                    i = end < 0 ? s.Length : end + 2;
                    list.Add(new Token(Kind.Comment, s.Substring(start, i - start)));
                }
                else if (c == '\'' || ((c == 'N' || c == 'n') && At(s, i + 1) == '\''))
                {
                    if (c != '\'')
                    {
                        start = ++i;    // N'..' is read as '..'
                    }
                    for (i++; i < s.Length; i++)
                    {
                        if (s[i] != '\'') continue;
                        if (At(s, i + 1) != '\'')
                        {
                            i++;
                            break;
                        }
                        i++;            // '' inside the literal
                    }
                    list.Add(new Token(Kind.String, s.Substring(start, i - start)));
                }
                else if (c == '[' || c == '"')
                {
                    char close = c == '[' ? ']' : '"';
                    // The name ends at its first closing bracket, so "]]", which SQL Server reads
                    // as one "]" inside a bracketed name, is not handled.
                    int end = s.IndexOf(close, i + 1);
                    i = end < 0 ? s.Length : end + 1;
                    string name = s.Substring(start + 1, Math.Max(0, i - start - 2));
                    list.Add(new Token(Kind.Name, "\"" + name.Replace("\"", "\"\"") + "\""));
                }
                else if (char.IsLetter(c) || c == '_' || c == '@' || c == '#')
                {
                    while (i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] == '_' || s[i] == '@' || s[i] == '#' || s[i] == '$')) i++;
                    list.Add(new Token(Kind.Word, s.Substring(start, i - start)));
                }
                else if (char.IsDigit(c))
                {
                    while (i < s.Length && (char.IsDigit(s[i]) || s[i] == '.')) i++;
                    list.Add(new Token(Kind.Number, s.Substring(start, i - start)));
                }
                else
                {
                    i++;
                    list.Add(new Token(Kind.Symbol, c.ToString()));
                }
            }
            return list;
        }

        static char At(string s, int i)
        {
            return i < s.Length ? s[i] : '\0';
        }

        // Index of the next token that is not space or comment, or -1.
        public static int Next(List<Token> t, int i)
        {
            for (i++; i < t.Count; i++)
            {
                if (t[i].Kind != Kind.Space && t[i].Kind != Kind.Comment) return i;
            }
            return -1;
        }

        static int Prev(List<Token> t, int i)
        {
            for (i--; i >= 0; i--)
            {
                if (t[i].Kind != Kind.Space && t[i].Kind != Kind.Comment) return i;
            }
            return -1;
        }

        // Index of the ')' that closes the '(' at open, or -1.
        static int Close(List<Token> t, int open)
        {
            int depth = 0;
            for (int i = open; i < t.Count; i++)
            {
                if (t[i].IsSymbol("(")) depth++;
                else if (t[i].IsSymbol(")") && --depth == 0) return i;
            }
            return -1;
        }

        // The text of a string literal.
        public static string Unquote(string literal)
        {
            return literal.Substring(1, literal.Length - 2).Replace("''", "'");
        }
        #endregion

        #region passes
        // dbo.X -> X
        static void Schema(List<Token> t)
        {
            for (int i = t.Count - 2; i >= 0; i--)
            {
                bool dbo = t[i].Is("dbo") || (t[i].Kind == Kind.Name && t[i].Text.Equals("\"dbo\"", StringComparison.OrdinalIgnoreCase));
                if (dbo && t[i + 1].IsSymbol(".")) t.RemoveRange(i, 2);
            }
        }

        // ISNULL( -> IFNULL( ..., GETDATE() -> the local time as text
        static void Functions(List<Token> t)
        {
            for (int i = 0; i < t.Count; i++)
            {
                int open = Next(t, i);
                if (t[i].Kind != Kind.Word || open < 0 || !t[open].IsSymbol("(")) continue;
                string name;
                if (Renamed.TryGetValue(t[i].Text, out name))
                {
                    // SQLite's LENGTH counts trailing spaces and SQL Server's LEN does not, so
                    // LEN('ab ') gives 3 here, not 2.
                    t[i].Text = name;
                }
                else if (t[i].Is("GETDATE"))
                {
                    int close = Close(t, open);
                    if (close < 0) continue;
                    t.RemoveRange(i + 1, close - i);
                    // GETDATE() becomes local time as 'yyyy/MM/dd HH:mm:ss' text, where SQL Server
                    // returns a datetime value.
                    t[i].Text = Now;
                }
            }
        }

        // '+' beside a string literal joins strings: 'a'+b -> 'a'||b
        static void Concat(List<Token> t)
        {
            for (int i = 0; i < t.Count; i++)
            {
                if (!t[i].IsSymbol("+")) continue;
                int p = Prev(t, i), n = Next(t, i);
                // Only a '+' beside a string literal becomes '||'. Between two columns it stays
                // '+', which SQLite treats as numeric addition, while SQL Server joins string
                // columns.
                if ((p >= 0 && t[p].Kind == Kind.String) || (n >= 0 && t[n].Kind == Kind.String)) t[i].Text = "||";
            }
        }

        // INSERT T(...) -> INSERT INTO T(...)
        static void InsertInto(List<Token> t)
        {
            for (int i = 0; i < t.Count; i++)
            {
                int n = Next(t, i);
                if (t[i].Is("INSERT") && n >= 0 && !t[n].Is("INTO")) t[i].Text = "INSERT INTO";
            }
        }

        // SELECT [DISTINCT] TOP n ... -> SELECT [DISTINCT] ... LIMIT n (at the end of that SELECT)
        static void Top(List<Token> t)
        {
            for (int i = 0; i < t.Count; i++)
            {
                if (!t[i].Is("SELECT")) continue;
                int top = Next(t, i);
                if (top >= 0 && (t[top].Is("DISTINCT") || t[top].Is("ALL"))) top = Next(t, top);
                if (top < 0 || !t[top].Is("TOP")) continue;
                int n = Next(t, top), last = n;
                if (n >= 0 && t[n].IsSymbol("("))
                {
                    last = Close(t, n);
                    n = Next(t, n);
                }
                // A count that is not a plain number, such as TOP (@n), leaves the statement
                // unchanged, though SQL Server accepts a variable there.
                if (n < 0 || t[n].Kind != Kind.Number) continue;
                string count = t[n].Text;
                t.RemoveRange(top, last - top + 1);
                int end = top, depth = 0;
                for (; end < t.Count; end++)
                {
                    if (t[end].IsSymbol("(")) depth++;
                    else if (t[end].IsSymbol(")") && depth-- == 0) break;
                    else if (t[end].IsSymbol(";") && depth == 0) break;
                }
                while (end > top && (t[end - 1].Kind == Kind.Space || t[end - 1].Kind == Kind.Comment)) end--;
                // LIMIT goes at the end of the statement or of the enclosing parentheses, so with
                // UNION it limits the whole result, while SQL Server's TOP limits only its own
                // SELECT. For example, "SELECT TOP 1 a FROM T UNION SELECT b FROM U" ends in
                // "LIMIT 1".
                t.Insert(end, new Token(Kind.Word, " LIMIT " + count + " "));
            }
        }

        // CONVERT(type, x[, style]) and CAST(x AS type) with SQLite types; the date styles the app's
        // formats use work on dates kept as 'yyyy/MM/dd HH:mm:ss' text. Innermost first.
        static void Convert(List<Token> t)
        {
            for (int i = t.Count - 1; i >= 0; i--)
            {
                int open = Next(t, i);
                if (open < 0 || !t[open].IsSymbol("(") || !(t[i].Is("CONVERT") || t[i].Is("CAST"))) continue;
                int close = Close(t, open);
                if (close < 0) continue;
                List<List<Token>> args = Split(t.GetRange(open + 1, close - open - 1));
                string text;
                if (t[i].Is("CAST"))
                {
                    List<Token> a = args[0];
                    int asAt = a.FindLastIndex(x => x.Is("AS"));
                    if (asAt < 0) continue;
                    text = "CAST(" + Join(a.Take(asAt)) + " AS " + Type(Join(a.Skip(asAt + 1))) + ")";
                }
                else
                {
                    if (args.Count < 2) continue;
                    string x = Join(args[1]), style = args.Count > 2 ? Join(args[2]).Trim() : string.Empty;
                    string type = Type(Join(args[0]));
                    switch (style)
                    {
                        case "111": text = "substr(" + x + ",1,10)"; break;                     // yyyy/MM/dd
                        case "112": text = "replace(substr(" + x + ",1,10),'/','')"; break;     // yyyyMMdd
                        case "23": text = "replace(substr(" + x + ",1,10),'/','-')"; break;     // yyyy-MM-dd
                        case "120": text = "replace(substr(" + x + ",1,19),'/','-')"; break;    // yyyy-MM-dd HH:mm:ss
                        case "108": text = "substr(" + x + ",12,8)"; break;                     // HH:mm:ss
                        // Any other style is dropped and the value is only cast, whereas SQL
                        // Server formats by the style, for example 101 as mm/dd/yyyy.
                        default: text = "CAST(" + x + " AS " + type + ")"; break;
                    }
                }
                t.RemoveRange(i + 1, close - i);
                t[i] = new Token(Kind.Word, text);
            }
        }

        // FROM/JOIN fn_x('a','b') -> (SELECT 'v' AS "c", ... UNION ALL ...): the rows of Procedures.fn_x
        static void TableFunctions(List<Token> t, Db db)
        {
            for (int i = 0; i < t.Count; i++)
            {
                int p = Prev(t, i), open = Next(t, i);
                if (t[i].Kind != Kind.Word || p < 0 || !(t[p].Is("FROM") || t[p].Is("JOIN")) || open < 0 || !t[open].IsSymbol("(")) continue;
                int close = Close(t, open);
                if (close < 0) continue;
                var args = new List<string>();
                foreach (List<Token> a in Split(t.GetRange(open + 1, close - open - 1)))
                {
                    Token v = a.FirstOrDefault(x => x.Kind != Kind.Space && x.Kind != Kind.Comment);
                    if (v != null) args.Add(v.Kind == Kind.String ? Unquote(v.Text) : v.Is("NULL") ? null : v.Text);
                }
                List<Row> rows = Procedures.Exec(db, t[i].Text, args);
                if (rows == null) continue;
                string select = rows.Count == 0 ? "SELECT NULL WHERE 0" : string.Join(" UNION ALL ", rows.Select(r =>
                    "SELECT " + string.Join(",", r.Select(c => Literal(c.Value) + " AS \"" + c.Key.Replace("\"", "\"\"") + "\""))));
                t.RemoveRange(i + 1, close - i);
                t[i] = new Token(Kind.Word, "(" + select + ")");
            }
        }

        static string Literal(object v)
        {
            if (v == null) return "NULL";
            if (v is string s) return "'" + s.Replace("'", "''") + "'";
            return System.Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture);
        }

        // SQLite type for a T-SQL type name.
        static string Type(string tsql)
        {
            string s = tsql.Trim().ToLowerInvariant();
            int paren = s.IndexOf('(');
            // The length is dropped, so CONVERT(varchar(10), x) keeps all of the text, while SQL
            // Server cuts it to 10 characters.
            if (paren >= 0) s = s.Substring(0, paren).Trim();
            switch (s)
            {
                case "int": case "bigint": case "smallint": case "tinyint": case "bit": return "INTEGER";
                // Exact types such as decimal and money become REAL, a binary floating type, so
                // values can lose the exactness they keep in SQL Server.
                case "decimal": case "numeric": case "money": case "float": case "real": return "REAL";
                default: return "TEXT";
            }
        }

        // Arguments of a call, split at its top-level commas.
        static List<List<Token>> Split(List<Token> inner)
        {
            var args = new List<List<Token>> { new List<Token>() };
            int depth = 0;
            foreach (Token x in inner)
            {
                if (x.IsSymbol("(")) depth++;
                if (x.IsSymbol(")")) depth--;
                if (x.IsSymbol(",") && depth == 0) args.Add(new List<Token>());
                else args[args.Count - 1].Add(x);
            }
            return args;
        }

        static string Join(IEnumerable<Token> t)
        {
            return string.Concat(t.Select(x => x.Text));
        }
        #endregion

        #region EXEC
        // EXEC name 'a', N'b', 3, NULL -> name and the argument values; false when sql is no EXEC.
        public static bool ParseExec(string sql, out string name, out List<string> args)
        {
            name = null;
            args = new List<string>();
            List<Token> t = Lex(sql);
            Schema(t);
            int i = Next(t, -1);
            if (i < 0 || !(t[i].Is("EXEC") || t[i].Is("EXECUTE"))) return false;
            i = Next(t, i);
            if (i < 0) return false;
            name = t[i].Kind == Kind.Name ? t[i].Text.Trim('"') : t[i].Text;
            for (i = Next(t, i); i >= 0; i = Next(t, i))
            {
                Token x = t[i];
                if (x.IsSymbol(",") || x.IsSymbol(";")) continue;
                if (x.Kind == Kind.Word && x.Text.StartsWith("@"))
                {
                    // A named argument counts by its place, while SQL Server binds @name = value
                    // to the parameter of that name in any order.
                    i = Next(t, i);   // @name = value: the value counts by its place
                    continue;
                }
                if (x.Kind == Kind.String) args.Add(Unquote(x.Text));
                else if (x.Is("NULL")) args.Add(null);
                else if (x.IsSymbol("-"))
                {
                    i = Next(t, i);
                    args.Add("-" + t[i].Text);
                }
                else args.Add(x.Text);
            }
            return true;
        }
        #endregion
    }
}
