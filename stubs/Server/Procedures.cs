// Part of the stand-in for the back-end server: the stored procedures and functions the app calls, from its tables.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace TalreVio.Server
{
    // One method per procedure or function, named as the app calls it:
    //   EXEC SP_x 'a','b'        -> public static List<Row> SP_x(Db db, string[] args)
    //   SELECT dbo.fn_x('a')     -> public static string fn_x(Db db, string a, ...), an SQLite function
    //   FROM fn_x('a','b')       -> public static List<Row> fn_x(Db db, string[] args), its rows put there by Sql.Translate
    public static partial class Procedures
    {
        static readonly Dictionary<string, MethodInfo> Methods = typeof(Procedures)
            .GetMethods(BindingFlags.Public | BindingFlags.Static)
            .Where(m => m.GetParameters().Length > 0 && m.GetParameters()[0].ParameterType == typeof(Db))
            .ToDictionary(m => m.Name, StringComparer.OrdinalIgnoreCase);

        // Makes every scalar fn_ method an SQLite function of the connection.
        public static void Register(Db db)
        {
            foreach (MethodInfo m in Methods.Values.Where(m => m.ReturnType == typeof(string)))
            {
                int count = m.GetParameters().Length - 1;
                db.Connection.CreateFunction(m.Name, (object[] args) =>
                {
                    var values = new object[count + 1];
                    values[0] = db;
                    for (int i = 0; i < count && i < args.Length; i++)
                    {
                        values[i + 1] = args[i] == null ? null : Convert.ToString(args[i], System.Globalization.CultureInfo.InvariantCulture);
                    }
                    return (string)m.Invoke(null, values);
                });
            }
        }

        // Rows of EXEC name args, or null when the procedure is not known.
        public static List<Row> Exec(Db db, string name, List<string> args)
        {
            MethodInfo m;
            if (!Methods.TryGetValue(name, out m) || m.ReturnType != typeof(List<Row>)) return null;
            return (List<Row>)m.Invoke(null, new object[] { db, args.ToArray() });
        }

        #region functions
        // 'Y' while the user exists and is not stopped, else 'N' (UserDatas.Load drops a saved sign-in on 'N').
        public static string fn_ChkUserValid(Db db, string userId)
        {
            Row user = db.First("SELECT YN_STOP FROM USERS WHERE USERID=@0", userId ?? string.Empty);
            return user != null && user.Text("YN_STOP") != "Y" ? "Y" : "N";
        }
        #endregion
    }
}
