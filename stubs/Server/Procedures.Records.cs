// Part of the stand-in for the back-end server: the program rights of a user (lists and forms).
using System.Collections.Generic;

namespace TalreVio.Server
{
    public static partial class Procedures
    {
        static readonly string[] Rights = { "YN_ADD", "YN_UPD", "YN_DEL", "YN_REV", "YN_DADD", "YN_DUPD", "YN_DDEL" };

        // Table-valued, in FROM: select * from fn_getUserProPermissions('<user>','<proid>') -> one row of
        // Y/N rights from Mobile_Permission, all 'N' for a user without a row (Permission reads [0]).
        public static List<Row> fn_getUserProPermissions(Db db, string[] args)
        {
            Row found = db.First("SELECT * FROM Mobile_Permission WHERE USERID=@0 AND ProID=@1",
                args.Length > 0 ? args[0] ?? string.Empty : string.Empty, args.Length > 1 ? args[1] ?? string.Empty : string.Empty);
            var row = new Row();
            foreach (string right in Rights)
            {
                row[right] = found != null && found.Text(right) == "Y" ? "Y" : "N";
            }
            return new List<Row> { row };
        }
    }
}
