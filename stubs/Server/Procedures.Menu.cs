// Part of the stand-in for the back-end server: the home screen's tiles and banners (MenuGrid).
using System.Collections.Generic;
using System.Linq;

namespace TalreVio.Server
{
    public static partial class Procedures
    {
        // EXEC SP_Permission_Mobile_Lag '<NO_COMP>','<NO_USER>','<menuid>','<language>' -> the Mobile_Menu nodes under
        // menuid ('' = the root), by SortNo: MenuID, Name (Mobile_Language SYS_MENU in that language, else the node's
        // or the program's name), ProType (empty for a group), Icon, ListIcon, ClickUrl, BackgroundColor when set, and
        // Count or CountSql (the tile reads Count whenever the row has it). A program is listed when the user has a
        // Mobile_Permission row for it, a group when it lists something, a link tile always.
        public static List<Row> SP_Permission_Mobile_Lag(Db db, string[] args)
        {
            string user = args.ElementAtOrDefault(1) ?? string.Empty;
            string lang = args.ElementAtOrDefault(3) ?? string.Empty;
            bool translated = db.Query("SELECT name FROM pragma_table_info('Mobile_Language')").Any(c => c.Text("name") == lang);
            var tiles = new List<Row>();
            foreach (Row n in MenuNodes(db, args.ElementAtOrDefault(2) ?? string.Empty, translated ? lang : null))
            {
                if (!MenuListed(db, user, n)) continue;
                var tile = new Row();
                foreach (string column in new[] { "MenuID", "Name", "ProType", "Icon", "ListIcon", "ClickUrl" }) tile[column] = n.Text(column);
                if (!string.IsNullOrEmpty(n.Text("BackgroundColor"))) tile["BackgroundColor"] = n.Text("BackgroundColor");
                if (string.IsNullOrWhiteSpace(n.Text("CountSql"))) tile["Count"] = n.Text("Count") ?? "0";
                else tile["CountSql"] = n.Text("CountSql");
                tiles.Add(tile);
            }
            return tiles;
        }

        static List<Row> MenuNodes(Db db, string parent, string lang)
        {
            string name = lang == null ? "IFNULL(m.Name,p.ProName)" : "IFNULL(NULLIF(l.\"" + lang + "\",''),IFNULL(m.Name,p.ProName))";
            return db.Query("SELECT m.MenuID," + name + " AS Name,IFNULL(p.ProType,'') AS ProType,IFNULL(m.Icon,p.Icon) AS Icon,"
                + "IFNULL(m.ListIcon,p.ListIcon) AS ListIcon,m.ClickUrl,m.BackgroundColor,m.Count,IFNULL(m.CountSql,p.CountSql) AS CountSql "
                + "FROM Mobile_Menu m LEFT JOIN Mobile_ProgramSettings p ON p.ProID=m.MenuID "
                + "LEFT JOIN Mobile_Language l ON l.ProID=m.MenuID AND l.PageID='SYS_MENU' AND l.Field='SYS_MENU' "
                + "WHERE IFNULL(m.ParentID,'')=@0 ORDER BY m.SortNo", parent);
        }

        static bool MenuListed(Db db, string user, Row node)
        {
            if (node.Text("ProType") != string.Empty)
            {
                return db.First("SELECT 1 FROM Mobile_Permission WHERE USERID=@0 AND ProID=@1", user, node.Text("MenuID")) != null;
            }
            return !string.IsNullOrWhiteSpace(node.Text("ClickUrl")) || MenuNodes(db, node.Text("MenuID"), null).Any(c => MenuListed(db, user, c));
        }

        // EXEC SP_ShowAD '<NO_COMP>' -> the company's banners showing today, by NO_SEQ: NO_SEQ, GN_TITLE, GN_FILE1 (image
        // file GUID), GN_URL (opened on a tap, its @@x#r@@ taken from the row).
        public static List<Row> SP_ShowAD(Db db, string[] args)
        {
            return db.Query("SELECT NO_SEQ,GN_TITLE,GN_FILE1,GN_URL FROM SY0_AD WHERE NO_COMP=@0 AND IFNULL(DT_START,'')<=@1 "
                + "AND IFNULL(DT_END,'9999/12/31')>=@1 ORDER BY NO_SEQ", args.ElementAtOrDefault(0) ?? string.Empty,
                System.DateTime.Now.ToString("yyyy/MM/dd"));
        }
    }
}
