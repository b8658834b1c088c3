// Part of the stand-in for the back-end server: the procedures of a company's look, read after it is chosen (Activity1.Logo).
using System.Collections.Generic;
using System.Linq;

namespace TalreVio.Server
{
    public static partial class Procedures
    {
        // EXEC SP_Mobile_Theme '<type>','<NO_COMP>' -> AppTheme, AppTitleTheme, AppBtnTheme, AppMenuFontTheme ("a,r,g,b"), GN_PATH (background file GUID)
        public static List<Row> SP_Mobile_Theme(Db db, string[] args)
        {
            return db.Query("SELECT AppTheme,AppTitleTheme,AppBtnTheme,AppMenuFontTheme,GN_PATH FROM Mobile_Theme WHERE SC_TYPE=@0 AND NO_COMP=@1",
                args.ElementAtOrDefault(0), args.ElementAtOrDefault(1));
        }

        // EXEC SP_GetAppImg '<NO_COMP>','<kind>' ('05' sign-in background, '06' menu logo) -> GN_PATH (file GUID)
        public static List<Row> SP_GetAppImg(Db db, string[] args)
        {
            return db.Query("SELECT GN_PATH FROM SY0_APPIMG WHERE NO_COMP=@0 AND SC_TYPE=@1", args.ElementAtOrDefault(0), args.ElementAtOrDefault(1));
        }
    }
}
